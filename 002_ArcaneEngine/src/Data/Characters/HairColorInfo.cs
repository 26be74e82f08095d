using Arcane.Engine.IO;

namespace Arcane.Engine.Data.Characters
{
    /// <summary>
    /// This represents a hair color data type.
    /// </summary>
    public sealed class HairColorInfo
    {
        /// <summary>
        /// ID of the hair color.
        /// </summary>
        public byte ID { get; private set; }

        /// <summary>
        /// Index of the hair color.
        /// </summary>
        public string Index { get; private set; }

        /// <summary>
        /// Name of the hair color.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Level of the grade of the hair color.
        /// </summary>
        public BodyShopGrade Grade { get; private set; }

        /// <summary>
        /// This is the constructor of the HairColorInfo data which is only called from the CharacterDataProvider.
        /// </summary>
        /// <param name="reader">SHNReader object to read.</param>
        public HairColorInfo(SHNReader reader)
        {
            // IndexName and Name are separate columns; the index is read alongside the display
            // name.
            ID = reader.GetByte("ID");
            Index = reader.GetString("IndexName");
            Name = reader.GetString("Name");
            // The grade byte is cast unchecked, so values outside BodyShopGrade survive as unnamed
            // enum values.
            Grade = (BodyShopGrade)reader.GetByte("Grade");
        }
    }
}

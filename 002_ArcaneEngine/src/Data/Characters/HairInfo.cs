using Arcane.Engine.IO;

namespace Arcane.Engine.Data.Characters
{
    /// <summary>
    /// This represents a hairstyle data type.
    /// </summary>
    public sealed class HairInfo
    {
        /// <summary>
        /// ID of the hairstyle.
        /// </summary>
        public byte ID { get; private set; }

        /// <summary>
        /// Index of the hairstyle.
        /// </summary>
        public string Index { get; private set; }

        /// <summary>
        /// Name of the hairstyle.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Level of the grade of the hairstyle.
        /// </summary>
        public BodyShopGrade Grade { get; private set; }

        /// <summary>
        /// This is the constructor of the HairInfo data which is only called from the CharacterDataProvider.
        /// </summary>
        /// <param name="reader">SHNReader object to read.</param>
        public HairInfo(SHNReader reader)
        {
            // Same layout as the hair color table except the display name column is HairName.
            ID = reader.GetByte("ID");
            Index = reader.GetString("IndexName");
            Name = reader.GetString("HairName");
            // The grade byte is cast unchecked, so values outside BodyShopGrade survive as unnamed
            // enum values.
            Grade = (BodyShopGrade)reader.GetByte("Grade");
        }
    }
}

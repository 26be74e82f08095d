using Arcane.Engine.IO;

namespace Arcane.Engine.Data.Characters
{
    /// <summary>
    /// This represents a face data type.
    /// </summary>
    public sealed class FaceInfo
    {
        /// <summary>
        /// ID of the face.
        /// </summary>
        public byte ID { get; private set; }

        /// <summary>
        /// Name of the face.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Level of the grade of the face.
        /// </summary>
        public BodyShopGrade Grade { get; private set; }

        /// <summary>
        /// This is the constructor of the FaceInfo data which is only called from the CharacterDataProvider.
        /// </summary>
        /// <param name="reader">SHNReader object to read.</param>
        public FaceInfo(SHNReader reader)
        {
            // The columns are looked up by name, so a renamed column in the table breaks loading
            // of every face.
            ID = reader.GetByte("ID");
            Name = reader.GetString("FaceName");
            // The raw byte is cast without a range check, so a grade value with no matching
            // BodyShopGrade member is kept as an unnamed enum value.
            Grade = (BodyShopGrade)reader.GetByte("Grade");
        }
    }
}

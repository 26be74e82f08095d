using System.Data;

namespace Arcane.Engine.IO
{
    /// <summary>
    /// A column of a binary table file, keeping the file's type code and byte length beside the
    /// DataColumn's CLR type.
    /// </summary>
    public sealed class SHNColumn : DataColumn
    {
        /// <summary>The type code stored in the file, which decides how many bytes a value takes.</summary>
        public uint SHNType { get; set; }

        /// <summary>The byte length stored in the file; fixed-width string columns read this many bytes.</summary>
        public int SHNLength { get; set; }
    }
}

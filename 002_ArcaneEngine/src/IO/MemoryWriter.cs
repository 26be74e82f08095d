using System;
using System.IO;
using System.Text;

namespace Arcane.Engine.IO
{
    /// <summary>
    /// The counterpart of <see cref="MemoryReader"/>: writes into a growing memory stream, and
    /// multi-byte values are written little-endian as BinaryWriter does.
    /// </summary>
    public sealed class MemoryWriter : IDisposable
    {
        /// <summary>Gets or sets the encoding used when writing strings.</summary>
        public Encoding Encoding { get; set; }
        public MemoryStream Stream { get; private set; }

        private BinaryWriter writer;

        public MemoryWriter(Encoding Encoding = null)
        {
            this.Encoding = Encoding ?? Encoding.UTF8;
            Stream = new MemoryStream();
            writer = new BinaryWriter(Stream);
        }
        public void Dispose()
        {
            if (writer != null) writer.Dispose();
            if (Stream != null) Stream.Dispose();

            Encoding = null;
            writer = null;
            Stream = null;
        }
        ~MemoryWriter()
        {
            Dispose();
        }

        public void WriteBytes(byte[] Value)
        {
            writer.Write(Value);
        }
        /// <summary>Returns a copy of everything written so far.</summary>
        public byte[] ToArray()
        {
            writer.Flush();
            return Stream.ToArray();
        }
    }
}

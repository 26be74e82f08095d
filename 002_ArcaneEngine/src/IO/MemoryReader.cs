/*
 * Reads typed values in sequence from a byte array through a BinaryReader, with each Read method
 * returning false instead of throwing when too few bytes remain. Before reading, each fixed-size
 * method compares Remaining (Length minus Position) with the byte size of its type. A failed
 * fixed-size read therefore leaves Position unchanged and its out value at a default. Strings are
 * decoded with the Encoding property. ReadString expects a 4-byte length prefix, while
 * ReadPaddedString reads a fixed-width field cut at the first zero byte.
 */
using System;
using System.IO;
using System.Text;

namespace Arcane.Engine.IO
{
    public sealed class MemoryReader : IDisposable
    {
        /// <summary>Gets or sets the encoding used when reading strings.</summary>
        public Encoding Encoding { get; set; }
        /// <summary>The length of this reader's <see cref="Stream"/> .</summary>
        public long Length { get { return Stream.Length; } }
        /// <summary>This reader's <see cref="Stream"/> position-indicator.</summary>
        public long Position { get { return Stream.Position; } }
        /// <summary>
        /// Gets <see cref="P:Length"/> - <see cref="P:Position"/> .
        /// </summary>
        public long Remaining { get { return (this.Length - this.Position); } }
        public MemoryStream Stream { get; private set; }

        private BinaryReader reader;

        /// <summary>
        /// A null Encoding falls back to UTF-8. The BinaryReader is bound to the same stream, so
        /// Position and Remaining reflect every read.
        /// </summary>
        public MemoryReader(byte[] Data, Encoding Encoding = null)
        {
            this.Encoding = Encoding ?? Encoding.UTF8;
            Stream = new MemoryStream(Data);
            reader = new BinaryReader(Stream);
        }
        /// <summary>
        /// The null checks let the finalizer call Dispose again after an explicit call without
        /// touching released objects.
        /// </summary>
        public void Dispose()
        {
            if (reader != null) reader.Dispose();
            if (Stream != null) Stream.Dispose();

            Encoding = null;
            reader = null;
            Stream = null;
        }
        ~MemoryReader()
        {
            Dispose();
        }

        /// <summary>
        /// Consumes exactly Length bytes but decodes only those before the first zero byte. For
        /// example, Length 8 over 'A','B',0,... returns "AB" and advances Position by 8. It returns
        /// an empty string and consumes nothing when Length is below 1 or fewer than Length bytes
        /// remain.
        /// </summary>
        public string ReadPaddedString(int Length)
        {
            byte[] _data;
            if (Length < 1 || !ReadBytes(Length, out _data)) return string.Empty;

            int i = 0;
            // Read all data
            while (i < Length)
            {
                if (_data[i] == 0)
                    break;

                i++;
            }

            return this.Encoding.GetString(_data, 0, i);
        }
        public bool ReadByte(out byte Value)
        {
            Value = 0;
            if (Remaining < 1) return false;

            Value = reader.ReadByte();
            return true;
        }
        public bool ReadSByte(out sbyte Value)
        {
            Value = 0;
            if (Remaining < 1) return false;

            Value = reader.ReadSByte();
            return true;
        }
        /// <summary>
        /// A Length of 0 passes the check and yields an empty array.
        /// </summary>
        public bool ReadBytes(int Length, out byte[] Value)
        {
            Value = null;
            if (Remaining < Length) return false;

            Value = reader.ReadBytes(Length);
            return true;
        }
        public bool ReadBool(out bool Value)
        {
            Value = false;
            if (Remaining < 1) return false;

            Value = reader.ReadBoolean();
            return true;
        }
        public bool ReadInt16(out Int16 Value)
        {
            Value = 0;
            if (Remaining < 2) return false;

            Value = reader.ReadInt16();
            return true;
        }
        public bool ReadInt32(out Int32 Value)
        {
            Value = 0;
            if (Remaining < 4) return false;

            Value = reader.ReadInt32();
            return true;
        }
        public bool ReadInt64(out Int64 Value)
        {
            Value = 0;
            if (Remaining < 8) return false;

            Value = reader.ReadInt64();
            return true;
        }
        public bool ReadUInt16(out UInt16 Value)
        {
            Value = 0;
            if (Remaining < 2) return false;

            Value = reader.ReadUInt16();
            return true;
        }
        public bool ReadUInt32(out UInt32 Value)
        {
            Value = 0;
            if (Remaining < 4) return false;

            Value = reader.ReadUInt32();
            return true;
        }
        public bool ReadUInt64(out UInt64 Value)
        {
            Value = 0;
            if (Remaining < 8) return false;

            Value = reader.ReadUInt64();
            return true;
        }
        public bool ReadFloat(out float Value)
        {
            Value = 0;
            if (Remaining < 4) return false;

            Value = reader.ReadSingle();
            return true;
        }
        public bool ReadDouble(out double Value)
        {
            Value = 0;
            if (Remaining < 8) return false;

            Value = reader.ReadDouble();
            return true;
        }
        /// <summary>
        /// A decimal occupies 16 bytes in BinaryReader's format, which is why the threshold is
        /// larger than for the other numeric reads.
        /// </summary>
        public bool ReadDecimal(out decimal Value)
        {
            Value = 0;
            if (Remaining < 16) return false;

            Value = reader.ReadDecimal();
            return true;
        }
        /// <summary>
        /// Reads a 4-byte little-endian length, then that many bytes. For example, a prefix of 3
        /// followed by "abc" gives "abc" and advances Position by 7. If the prefix is read but the
        /// body is short, it returns false with Position already 4 bytes on. A negative prefix
        /// passes the Remaining check, and BinaryReader.ReadBytes then throws.
        /// </summary>
        public bool ReadString(out string Value)
        {
            Value = null;
            int Length;
            if (!ReadInt32(out Length)) return false;

            byte[] _data;
            if (!ReadBytes(Length, out _data)) return false;

            Value = this.Encoding.GetString(_data);
            return true;
        }
        /// <summary>
        /// The 8 bytes are decoded with DateTime.FromBinary, which restores both ticks and Kind.
        /// When fewer than 8 bytes remain, Value stays DateTime.MinValue.
        /// </summary>
        public bool ReadDateTime(out DateTime Value)
        {
            Value = DateTime.MinValue;
            long _time = 0;
            if (!ReadInt64(out _time)) return false;

            Value = DateTime.FromBinary(_time);
            return true;
        }
    }
}

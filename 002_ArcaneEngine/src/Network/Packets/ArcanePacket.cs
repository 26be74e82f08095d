/*
 * Builds and parses packets over one MemoryStream that a BinaryWriter and a BinaryReader share, so
 * writes and reads move the same cursor. An outgoing packet starts with its opcode already
 * written. A received packet is copied in and its opcode read off, which leaves Position at the
 * start of the body. Each Read method checks Remaining first; on a shortage it returns false with
 * a default value and leaves the cursor unmoved, so handlers can stop at the first failed read.
 */
using System;
using System.IO;
using System.Text;

namespace Arcane.Engine.Network.Packets
{
    /// <summary>
    /// The packet of every connection: a 16-bit opcode (Header in the high byte, Type in the low
    /// byte) followed by the fields, little-endian. Fixed-length strings are zero-padded on write and
    /// cut at the first zero on read.
    /// </summary>
    public class ArcanePacket : PacketBase, iArcanePacket
    {
        private MemoryStream Stream;
        private BinaryWriter Writer;
        private BinaryReader Reader;

        public byte Header { get; private set; }
        public byte Type { get; private set; }
        public ushort OpCode { get; private set; }

        /// <summary>
        /// Length counts the two opcode bytes as well as the body.
        /// </summary>
        public override int Length { get { return (int)this.Stream.Length; } }
        public override int Position { get { return (int)this.Stream.Position; } }
        public override int Remaining { get { return this.Length - this.Position; } }
        public override string Key { get { return this.OpCode.ToString(); } }

        /// <summary>
        /// Starts an outgoing packet with its opcode.
        /// </summary>
        public ArcanePacket(byte Header, byte Type)
        {
            this.Header = Header;
            this.Type = Type;
            this.OpCode = GetOpCode(Header, Type);
            this.Stream = new MemoryStream();
            this.Writer = new BinaryWriter(this.Stream);
            this.Reader = new BinaryReader(this.Stream);
            // The opcode is written first so every field follows it: Header 3 and Type 15 give
            // 0x030F, stored as the bytes 0F 03.
            this.WriteUInt16(this.OpCode);
        }

        /// <summary>
        /// Wraps a received body and reads its opcode.
        /// </summary>
        public ArcanePacket(byte[] Data)
        {
            this.Stream = new MemoryStream();
            // The body is copied and the stream rewound so the opcode is read from byte 0. With
            // fewer than two bytes the read fails, and OpCode, Header and Type stay 0.
            this.Stream.Write(Data, 0, Data.Length);
            this.Stream.Position = 0;
            this.Writer = new BinaryWriter(this.Stream);
            this.Reader = new BinaryReader(this.Stream);
            ushort OpCode;
            this.ReadUInt16(out OpCode);
            this.OpCode = OpCode;
            // Splits the opcode back into the two bytes GetOpCode combined.
            this.Header = (byte)(OpCode >> 8);
            this.Type = (byte)OpCode;
        }

        public static ushort GetOpCode(byte Header, byte Type)
        {
            return (ushort)((Header << 8) | Type);
        }

        protected override void DisposeInternal()
        {
            // Only the stream holds data; the writer and reader just wrap it.
            this.Stream.Dispose();
        }

        /// <summary>
        /// Returns every byte, opcode included, whatever the current Position is.
        /// </summary>
        public override byte[] ToArray() { return this.Stream.ToArray(); }

        public override void WriteByte(byte Value) { this.Writer.Write(Value); }
        public override void WriteSByte(sbyte Value) { this.Writer.Write(Value); }
        public override void WriteBytes(byte[] Value) { this.Writer.Write(Value); }
        public override void WriteBytes(byte[] Value, int Offset, int Length) { this.Writer.Write(Value, Offset, Length); }
        public override void WriteInt16(short Value) { this.Writer.Write(Value); }
        public override void WriteInt32(int Value) { this.Writer.Write(Value); }
        public override void WriteInt64(long Value) { this.Writer.Write(Value); }
        public override void WriteUInt16(ushort Value) { this.Writer.Write(Value); }
        public override void WriteUInt32(uint Value) { this.Writer.Write(Value); }
        public override void WriteUInt64(ulong Value) { this.Writer.Write(Value); }
        public override void WriteBool(bool Value) { this.Writer.Write(Value); }

        /// <summary>
        /// Writes the string with a one-byte length before it.
        /// </summary>
        public override void WriteString(string Value)
        {
            // ASCII encodes one byte per character and turns any non-ASCII character into '?'.
            byte[] Bytes = Encoding.ASCII.GetBytes(Value);
            this.WriteByte((byte)Bytes.Length);
            this.WriteBytes(Bytes);
        }

        public override void WriteString(string Value, int Length)
        {
            // The zeroed buffer pads short values, and the Math.Min cut drops characters past
            // Length: "abc" at length 5 gives 61 62 63 00 00.
            byte[] Bytes = new byte[Length];
            Encoding.ASCII.GetBytes(Value, 0, Math.Min(Value.Length, Length), Bytes, 0);
            this.WriteBytes(Bytes);
        }

        public override void Fill(int Len, byte Value)
        {
            for (int i = 0; i < Len; i++)
                this.WriteByte(Value);
        }

        public override void WriteNulls(int Length) { this.WriteBytes(new byte[Length]); }

        public override void WriteHexAsBytes(string Hex)
        {
            // Spaces are dropped and each pair of digits becomes one byte. A trailing single digit
            // is ignored, and a non-hex pair makes Convert.ToByte throw.
            Hex = Hex.Replace(" ", "");
            for (int i = 0; i + 1 < Hex.Length; i += 2)
                this.WriteByte(Convert.ToByte(Hex.Substring(i, 2), 16));
        }

        public override bool ReadByte(out byte Value)
        {
            // Value is set before the check because an out parameter must be assigned on every
            // path.
            Value = 0;
            if (this.Remaining < 1) return false;
            Value = this.Reader.ReadByte();
            return true;
        }

        public override bool ReadSByte(out sbyte Value)
        {
            Value = 0;
            if (this.Remaining < 1) return false;
            Value = this.Reader.ReadSByte();
            return true;
        }

        public override bool ReadBytes(out byte[] Value, int Length)
        {
            Value = null;
            // A negative length fails the same way as a short one, instead of reaching
            // BinaryReader.
            if (Length < 0 || this.Remaining < Length) return false;
            Value = this.Reader.ReadBytes(Length);
            return true;
        }

        public override bool ReadInt16(out short Value)
        {
            Value = 0;
            if (this.Remaining < 2) return false;
            Value = this.Reader.ReadInt16();
            return true;
        }

        public override bool ReadInt32(out int Value)
        {
            Value = 0;
            if (this.Remaining < 4) return false;
            Value = this.Reader.ReadInt32();
            return true;
        }

        public override bool ReadInt64(out long Value)
        {
            Value = 0;
            if (this.Remaining < 8) return false;
            Value = this.Reader.ReadInt64();
            return true;
        }

        public override bool ReadUInt16(out ushort Value)
        {
            Value = 0;
            if (this.Remaining < 2) return false;
            Value = this.Reader.ReadUInt16();
            return true;
        }

        public override bool ReadUInt32(out uint Value)
        {
            Value = 0;
            if (this.Remaining < 4) return false;
            Value = this.Reader.ReadUInt32();
            return true;
        }

        public override bool ReadUInt64(out ulong Value)
        {
            Value = 0;
            if (this.Remaining < 8) return false;
            Value = this.Reader.ReadUInt64();
            return true;
        }

        public override bool ReadBool(out bool Value)
        {
            Value = false;
            if (this.Remaining < 1) return false;
            Value = this.Reader.ReadBoolean();
            return true;
        }

        /// <summary>
        /// Reads a string with a one-byte length before it.
        /// </summary>
        public override bool ReadString(out string Value)
        {
            Value = null;
            byte Length;
            if (this.Remaining < 1) return false;
            // The start position is kept so that a body which does not fit rewinds past the length
            // byte too, leaving the packet as it was.
            long Start = this.Stream.Position;
            // This read cannot fail, since one byte was just checked as remaining.
            this.ReadByte(out Length);
            if (!this.ReadString(out Value, Length))
            {
                this.Stream.Position = Start;
                return false;
            }
            return true;
        }

        public override bool ReadString(out string Value, int Length)
        {
            Value = null;
            byte[] Bytes;
            if (!this.ReadBytes(out Bytes, Length)) return false;
            // Always consumes Length bytes but keeps only those before the first zero. With no
            // zero, the whole field is the string.
            int End = Array.IndexOf(Bytes, (byte)0);
            Value = Encoding.ASCII.GetString(Bytes, 0, End < 0 ? Length : End);
            return true;
        }

        public override bool ReadSkip(int Length)
        {
            // Moves the cursor without reading, under the same bounds check as ReadBytes.
            if (Length < 0 || this.Remaining < Length) return false;
            this.Stream.Position += Length;
            return true;
        }
    }
}

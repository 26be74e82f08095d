/*
 * Defines a disposable packet buffer with typed write and read calls for bytes, 16, 32 and 64-bit
 * integers, booleans and strings. Length, Position and Remaining expose its size and read state,
 * and ToArray returns its bytes. Writes return nothing, while every read returns a Boolean and
 * passes the value back through an out parameter, so callers should check the result before using
 * the value.
 */
using System;

namespace Arcane.Engine.Network.Packets
{
    public interface iPacket : IDisposable
    {
        Int32 Length { get; }
        Int32 Position { get; }
        Int32 Remaining { get; }

        string Key { get; }

        Byte[] ToArray();

        void WriteByte(Byte Value);
        void WriteSByte(SByte Value);
        void WriteBytes(Byte[] Value);
        void WriteBytes(Byte[] Value, Int32 Offset, Int32 Length);
        void WriteInt16(Int16 Value);
        void WriteInt32(Int32 Value);
        void WriteInt64(Int64 Value);
        void WriteUInt16(UInt16 Value);
        void WriteUInt32(UInt32 Value);
        void WriteUInt64(UInt64 Value);
        void WriteBool(Boolean Value);

        void WriteString(String Value);
        /// <summary>
        /// This overload takes an explicit Length, unlike the one above.
        /// </summary>
        void WriteString(String Value, Int32 Length);

        /// <summary>
        /// Fill takes a count and a byte value; WriteNulls takes only a length.
        /// </summary>
        void Fill(Int32 Len, Byte Value);
        void WriteNulls(Int32 Length);

        /// <summary>
        /// Takes hexadecimal text rather than a byte array.
        /// </summary>
        void WriteHexAsBytes(String Hex);

        Boolean ReadByte(out Byte Value);
        Boolean ReadSByte(out SByte Value);
        Boolean ReadBytes(out Byte[] Value, Int32 Length);
        Boolean ReadInt16(out Int16 Value);
        Boolean ReadInt32(out Int32 Value);
        Boolean ReadInt64(out Int64 Value);
        Boolean ReadUInt16(out UInt16 Value);
        Boolean ReadUInt32(out UInt32 Value);
        Boolean ReadUInt64(out UInt64 Value);
        Boolean ReadBool(out Boolean Value);

        Boolean ReadString(out String Value);
        Boolean ReadString(out String Value, Int32 Length);

        /// <summary>
        /// ReadSkip takes a byte count and, like the reads, reports its result as a Boolean.
        /// </summary>
        Boolean ReadSkip(Int32 Length);
    }
}

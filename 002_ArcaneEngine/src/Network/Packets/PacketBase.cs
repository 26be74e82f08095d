/*
 * Declares the read and write surface every packet type must supply and provides the shared
 * disposal logic. Reads report success through a bool, with the value in an out parameter; writes
 * return nothing. Disposal runs the subclass's DisposeInternal at most once, whether Dispose or
 * the finalizer triggers it.
 */
using System;
using System.Threading;

namespace Arcane.Engine.Network.Packets
{
    /// <summary>
    /// Represents an abstract packet class,
    /// with a partial IPacket implementation.
    /// </summary>
    public abstract class PacketBase : iPacket, IDisposable
    {
        public abstract int Length { get; }
        public abstract int Position { get; }
        public abstract int Remaining { get; }
        public abstract string Key { get; }
        public abstract byte[] ToArray();
        public abstract void WriteByte(byte Value);
        public abstract void WriteSByte(sbyte Value);
        public abstract void WriteBytes(byte[] Value);
        public abstract void WriteBytes(byte[] Value, int Offset, int Length);
        public abstract void WriteInt16(short Value);
        public abstract void WriteInt32(int Value);
        public abstract void WriteInt64(long Value);
        public abstract void WriteUInt16(ushort Value);
        public abstract void WriteUInt32(uint Value);
        public abstract void WriteUInt64(ulong Value);
        public abstract void WriteBool(bool Value);
        public abstract void WriteString(string Value);
        public abstract void WriteString(string Value, int Length);
        public abstract void Fill(int Len, byte Value);
        public abstract void WriteNulls(int Length);
        public abstract void WriteHexAsBytes(string Hex);
        public abstract bool ReadByte(out byte Value);
        public abstract bool ReadSByte(out sbyte Value);
        public abstract bool ReadBytes(out byte[] Value, int Length);
        public abstract bool ReadInt16(out short Value);
        public abstract bool ReadInt32(out int Value);
        public abstract bool ReadInt64(out long Value);
        public abstract bool ReadUInt16(out ushort Value);
        public abstract bool ReadUInt32(out uint Value);
        public abstract bool ReadUInt64(out ulong Value);
        public abstract bool ReadBool(out bool Value);
        public abstract bool ReadString(out string Value);
        public abstract bool ReadString(out string Value, int Length);
        public abstract bool ReadSkip(int Length);

        /// <summary>
        /// Creates an instance of PacketBase.
        /// </summary>
        protected PacketBase() { }
        #region iPacket Disposable
        /// <summary>
        /// 0 while live and 1 once disposal has started; set only through CompareExchange.
        /// </summary>
        int IsDisposedInt;
        public void Dispose()
        {
            // Only the call that flips the flag from 0 to 1 runs DisposeInternal, so concurrent or
            // repeated calls do nothing.
            if (Interlocked.CompareExchange(ref IsDisposedInt, 1, 0) == 0)
            {
                DisposeInternal();
            }
        }
        /// <summary>
        /// Override to release resources; it can run on the finalizer thread when a packet is never
        /// disposed.
        /// </summary>
        protected virtual void DisposeInternal() { }
        /// <summary>
        /// If Dispose already ran, the flag is set and the finalizer does nothing more.
        /// </summary>
        ~PacketBase() { Dispose(); }
        #endregion iPacket Disposable
    }
}

/*
 * A disposable packet that adds a Header byte, a Type byte and a ushort OpCode.
 */
using System;

namespace Arcane.Engine.Network.Packets
{
    public interface iArcanePacket : iPacket, IDisposable
    {
        Byte Header { get; }
        Byte Type { get; }
        UInt16 OpCode { get; }
    }
}

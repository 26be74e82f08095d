/*
 * Base attribute for packet handlers: a derived attribute supplies a header byte and a type byte,
 * from which the combined OpCode is computed once. The handler's lookup key is that OpCode written
 * as a decimal string.
 */
using System;
using Arcane.Engine.Network.Packets;
using Arcane.Engine.Network.Sessions;
using Arcane.Engine.Game;

namespace Arcane.Engine.Network.Packets
{
    public abstract class ArcanePacketHandler : Attribute, iPacketHandler
    {
        public byte Header { get; private set; }
        public byte Type { get; private set; }
        public ushort OpCode { get; private set; }
        string iPacketHandler.Key { get { return OpCode.ToString(); } }
        protected ArcanePacketHandler(byte Header, byte Type)
        {
            this.Header = Header;
            this.Type = Type;
            this.OpCode = ArcanePacket.GetOpCode(Header, Type);
        }
    }
}

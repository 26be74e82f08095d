/*
 * Outgoing packet to game clients. There is one constructor per server opcode group, each writing
 * that group's header type and the opcode as bytes. The enum type chosen at the call site
 * therefore decides the header.
 */
using Arcane.Engine.Network.Packets;

namespace Arcane.World.Network
{
    public sealed class GamePacket : ArcanePacket
    {
        public GamePacket(GameOpCode.Server.H2 Type) : base((byte)InternalOpType.H2, (byte)Type)
        {
        }
        
        public GamePacket(GameOpCode.Server.H3 Type) : base((byte)InternalOpType.H3, (byte)Type)
        {
        }
        
        public GamePacket(GameOpCode.Server.H4 Type) : base((byte)InternalOpType.H4, (byte)Type)
        {
        }
        
        public GamePacket(GameOpCode.Server.H5 Type) : base((byte)InternalOpType.H5, (byte)Type)
        {
        }
        
        public GamePacket(GameOpCode.Server.H28 Type) : base((byte)InternalOpType.H28, (byte)Type)
        {
        }
        
        public GamePacket(GameOpCode.Server.H31 Type) : base((byte)InternalOpType.H31, (byte)Type)
        {
        }
    }
}

/*
 * Attribute marking handlers for game-client packets, with one constructor per client opcode group
 * across seven groups. Each stores the group's header type and the opcode as bytes.
 * GameClientManager passes this type's name to its PacketManager, and LoginManager marks its login
 * handler with it.
 */
using Arcane.Engine.Network.Packets;

namespace Arcane.World.Network
{
    public sealed class GamePacketHandler : ArcanePacketHandler
    {
        public GamePacketHandler(GameOpCode.Client.H2 Type) : base((byte)InternalOpType.H2, (byte)Type)
        {
        }
        
        public GamePacketHandler(GameOpCode.Client.H3 Type) : base((byte)InternalOpType.H3, (byte)Type)
        {
        }
        
        public GamePacketHandler(GameOpCode.Client.H4 Type) : base((byte)InternalOpType.H4, (byte)Type)
        {
        }
        
        public GamePacketHandler(GameOpCode.Client.H5 Type) : base((byte)InternalOpType.H5, (byte)Type)
        {
        }
        
        public GamePacketHandler(GameOpCode.Client.H22 Type) : base((byte)InternalOpType.H22, (byte)Type)
        {
        }
        
        public GamePacketHandler(GameOpCode.Client.H28 Type) : base((byte)InternalOpType.H28, (byte)Type)
        {
        }

        public GamePacketHandler(GameOpCode.Client.H31 Type) : base((byte)InternalOpType.H31, (byte)Type)
        {
        }
    }
}

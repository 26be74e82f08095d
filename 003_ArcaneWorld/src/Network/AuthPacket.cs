/*
 * Outgoing packet to the auth server: each constructor writes a world-side internal opcode's
 * header type and opcode as bytes.
 */
using static Arcane.Engine.Network.InternalOpCode.World;
using Arcane.Engine.Network.Packets;

namespace Arcane.World.Network
{
    public sealed class AuthPacket : ArcanePacket
    {
        public AuthPacket(H1 Type) : base((byte)InternalOpType.H1, (byte)Type)
        {
        }
        
        public AuthPacket(H2 Type) : base((byte)InternalOpType.H2, (byte)Type)
        {
        }
    }
}

/*
 * Attribute marking handlers for auth-server packets, storing the header type and opcode of an
 * auth-side internal opcode as bytes.
 */
using static Arcane.Engine.Network.InternalOpCode.Auth;
using Arcane.Engine.Network.Packets;

namespace Arcane.World.Network
{
    public sealed class AuthPacketHandler : ArcanePacketHandler
    {
        public AuthPacketHandler(H1 Type) : base((byte)InternalOpType.H1, (byte)Type)
        {
        }
        
        public AuthPacketHandler(H2 Type) : base((byte)InternalOpType.H2, (byte)Type)
        {
        }
    }
}

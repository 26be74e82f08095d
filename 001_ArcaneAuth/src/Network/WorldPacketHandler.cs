/*
 * Handler type for internal world packets. The chosen overload fixes the leading value to 1 or 2
 * to match the InternalOpCode.World enum passed. WorldClientManager builds its PacketManager from
 * this class's name.
 */
using System;
using Arcane.Engine.Network;
using Arcane.Engine.Network.Clients;
using Arcane.Engine.Network.Packets;

namespace Arcane.Auth.Network
{
    public sealed class WorldPacketHandler : ArcanePacketHandler
    {
        public WorldPacketHandler(InternalOpCode.World.H1 Type) : base((Byte)1, (Byte)Type) { }
        public WorldPacketHandler(InternalOpCode.World.H2 Type) : base((Byte)2, (Byte)Type) { }
    }
}

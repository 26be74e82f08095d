/*
 * Handler type for game client packets, keyed by the fixed value 3 plus a Client.H3 opcode.
 * GameClientManager builds its PacketManager from this class's name.
 */
using System;
using Arcane.Engine.Network;
using Arcane.Engine.Network.Clients;
using Arcane.Engine.Network.Packets;

namespace Arcane.Auth.Network
{
    public sealed class GamePacketHandler : ArcanePacketHandler
    {
        public GamePacketHandler(GameOpCode.Client.H3 Type) : base((byte)3, (byte)Type)
        { }
    }
}

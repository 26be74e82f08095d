using System;
using Arcane.Engine.Network;
using Arcane.Engine.Network.Packets;

namespace Arcane.Auth.Network
{
    /// <summary>
    /// A Game Server ArcanePacket implementation.
    /// </summary>
    public sealed class GamePacket : ArcanePacket
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="GamePacket"/> class.
        /// </summary>
        /// <param name="Type">The type.</param>
        public GamePacket(GameOpCode.Server.H3 Type) : base((byte)3, (byte)Type)
        { }
    }
}

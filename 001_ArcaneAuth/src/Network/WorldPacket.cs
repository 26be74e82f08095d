using System;
using Arcane.Engine;
using Arcane.Engine.Network;
using Arcane.Engine.Network.Packets;

namespace Arcane.Auth.Network
{
    /// <summary>
    /// Outgoing auth-to-world packet; the overload picks the header byte from the enum type.
    /// </summary>
    public sealed class WorldPacket : ArcanePacket
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="WorldPacket"/> class.
        /// </summary>
        /// <param name="Type">The type.</param>
        public WorldPacket(InternalOpCode.Auth.H1 Type) : base((Byte)1, (Byte)Type)
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="WorldPacket"/> class.
        /// </summary>
        /// <param name="Type">The type.</param>
        public WorldPacket(InternalOpCode.Auth.H2 Type) : base((Byte)2, (Byte)Type)
        { }
    }
}

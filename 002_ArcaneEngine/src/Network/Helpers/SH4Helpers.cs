using Arcane.Engine.Network.Packets;
using Arcane.Engine.Network.Clients;
using Arcane.Engine.Game;

namespace Arcane.Engine.Network.Helpers
{
    /// <summary>
    /// Helper methods for SH4 Packets.
    /// </summary>
    public static class SH4Helpers
    {
        /// <summary>
        /// Sends a connection error to our Client.
        /// </summary>
        /// <param name="Client">Our Client to send to.</param>
        /// <param name="Error">The error to send.</param>
        public static void SendConnectError(iClient Client, GameConnectError Error)
        {
            // The error's numeric value goes out as one unsigned 16-bit field. The packet is
            // disposed when Send returns.
            using (ArcanePacket Packet = new ArcanePacket(4, 2))
            {
                Packet.WriteUInt16((ushort)Error);
                Client.Send(Packet);
            }
        }
    }
}

/*
 * Answers a client's file hash check with an allow reply once the version check has set
 * IsAuthenticated; the packet body is not read, so every authenticated client gets true.
 */
using Arcane.Auth.Network;
using Arcane.Engine.Network.Clients;
using Arcane.Engine.Network.Packets;

namespace Arcane.Auth.Game.Authentication
{
    public static class FileManager
    {
        [GamePacketHandler(GameOpCode.Client.H3.FileHash)]
        public static void On_GameClient_FileHash(GameClient Client, iPacket Packet)
        {
            if (!Client.IsAuthenticated)
            {
                Client.Dispose();
                return;
            }

            using (GamePacket Response = new GamePacket(GameOpCode.Server.H3.FilecheckAllow))
            {
                Response.WriteBool(true);
                Client.Send(Response);
            }
        }
    }
}

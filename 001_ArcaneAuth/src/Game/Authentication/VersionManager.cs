/*
 * Checks the client's reported year and version against the constants 2006 and 6916; only an exact
 * match of both replies VersionAllowed and sets IsAuthenticated, which the file hash and login
 * handlers require.
 */
using System;
using Arcane.Auth.Network;
using Arcane.Engine.Network.Packets;

namespace Arcane.Auth.Game.Authentication
{
    public static class VersionManager
    {
        public const UInt16 ClientYear = 2006;
        public const UInt16 ClientVersion = 6916;

        [GamePacketHandler(GameOpCode.Client.H3.Version)]
        public static void On_GameClient_Version(GameClient Client, iPacket Packet)
        {
            UInt16 Year;
            UInt16 Version;

            if (!Packet.ReadUInt16(out Year) || !Packet.ReadUInt16(out Version))
            {
                Client.Dispose();
                return;
            }

            GamePacket Response;
            if (VersionManager.ClientYear == Year && VersionManager.ClientVersion == Version)
            {
                Response = new GamePacket(GameOpCode.Server.H3.VersionAllowed);
                Response.WriteUInt16(1);

                Client.IsAuthenticated = true;
            }
            else
            {
                Response = new GamePacket(GameOpCode.Server.H3.VersionIncorrect);
                // A mismatch, such as year 2006 with version 6915, gets VersionIncorrect with ten
                // null bytes and leaves the client unauthenticated.
                Response.WriteNulls(10);
            }

            using (Response)
                Client.Send(Response);
        }
    }
}

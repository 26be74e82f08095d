/*
 * Completes a player's entry into this world server and tracks when they leave. The login handler
 * reads an account ID from the client's packet and claims the pending handover the auth server
 * registered for that ID. It checks that the client's address matches the address recorded in that
 * handover. It then binds the account to the client and raises OnClientLogin, which
 * CharacterManager listens to. A dispose hook set at that point marks the account offline and
 * raises OnClientLogout.
 */
using System;
using Arcane.Engine.Game;
using Arcane.Engine.Game.Accounts;
using Arcane.Engine.Network.Clients;
using Arcane.Engine.Network.Helpers;
using Arcane.Engine.Network.Packets;
using Arcane.World.Game.Transfers;
using Arcane.World.Network;

namespace Arcane.World.Game.Authentication
{
    public static class LoginManager
    {
        public static event EventHandler<ClientEventArgs<GameClient>> OnClientLogin;

        public static event EventHandler<ClientEventArgs<GameClient>> OnClientLogout;

        [GamePacketHandler(GameOpCode.Client.H3.Login)]
        public static void On_GameClient_Login(GameClient Client, iPacket Packet)
        {
            AuthTransfer Transfer;
            long         ID;
            
            // The packet must hold 18 bytes, an 8-byte account ID and 56 more bytes; if any read
            // fails the connection is closed.
            if (! Packet.ReadSkip(18) ||
                ! Packet.ReadInt64(out ID) ||
                ! Packet.ReadSkip(56))
            {
                Client.Dispose();
                return;
            }
            
            // GetTransfer also removes the handover it finds, so one handover serves one login; a
            // repeat with the same ID gets the world connect error.
            if (! AuthTransferManager.GetTransfer(ID, out Transfer))
            {
                SH4Helpers.SendConnectError(Client, GameConnectError.World);
                return;
            }
            
            // Compared as strings, so the address text must match exactly what the auth server
            // sent.
            if (! Client.Session.RemoteIP.ToString().Equals(Transfer.ClientIP))
            {
                Client.Dispose();
                return;
            }

            Transfer.Account.IsOnline = true;

            Client.IsAuthenticated = true;
            Client.Account         = Transfer.Account;
            Client.World           = WorldManager.Instance;

            // Attached only after a successful login, so logout handling runs just for clients
            // that got this far.
            Client.OnDispose += On_GameClient_Dispose;

            // Copied to a local so a handler removed by another thread between the null check and
            // the call cannot leave a null delegate.
            var OnClientLogin = LoginManager.OnClientLogin;
            if (OnClientLogin != null)
                OnClientLogin(null, new ClientEventArgs<GameClient>(Client));
        }

        private static void On_GameClient_Dispose(object sender, ClientEventArgs<GameClient> args)
        {
            // A client disposed before it counts as logged in leaves the account state untouched.
            if (! args.Client.IsLoggedIn)
                return;
            
            args.Client.Account.IsOnline = false;
            AccountManager.UpdateAccountState(args.Client.Account);

            var OnClientLogout = LoginManager.OnClientLogout;
            if (OnClientLogout != null)
                OnClientLogout(null, new ClientEventArgs<GameClient>(args.Client));
        }
    }
}

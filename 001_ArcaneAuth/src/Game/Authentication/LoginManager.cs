/*
 * Handles the login packet and tracks logout. A login is accepted only after the version check
 * marked the client authenticated; the account is marked online, stamped with time and IP, saved,
 * attached to the client, and OnClientLogin fires, to which WorldManager responds with the world
 * list. When the client is later disposed, the account goes offline unless a world transfer is
 * under way, and OnClientLogout fires.
 */
using System;
using Arcane.Auth.Network;
using Arcane.Engine.Game.Accounts;
using Arcane.Engine.Network.Clients;
using Arcane.Engine.Network.Packets;

namespace Arcane.Auth.Game.Authentication
{
    public static class LoginManager
    {
        /// <summary>
        /// Event called when a client has logged in.
        /// </summary>
        public static event EventHandler<ClientEventArgs<GameClient>> OnClientLogin;
        /// <summary>
        /// Event called when a client has logged out.
        /// </summary>
        public static event EventHandler<ClientEventArgs<GameClient>> OnClientLogout;

        [GamePacketHandler(GameOpCode.Client.H3.Login)]
        public static void On_GameClient_Login(GameClient Client, iPacket Packet)
        {
            String Nickname, Password;

            // Nickname and password are each read with a limit of 32; a failed read, or a client
            // that skipped the version check, is disconnected.
            if (!Client.IsAuthenticated || !Packet.ReadString(out Nickname, 32) || !Packet.ReadString(out Password, 32))
            {
                Client.Dispose();
                return;
            }

            //  The account is looked up by the nickname the client sent, and its password must match.
            iAccount Account;
            if (!AccountManager.GetAccountByName(Nickname, out Account) || Account.Password != Password)
                throw new InvalidOperationException(String.Format("Wrong name or password for account '{0}'.", Nickname));

            // UpdateAccountState stores the online flag, login time and remote IP set on these
            // lines.
            Account.IsOnline = true;
            Account.LastLogin = AuthEngine.Instance.CurrentTime.Time;
            Account.LastIP = Client.Session.RemoteIP.ToString();
            AccountManager.UpdateAccountState(Account);

            Client.Account = Account;
            // Subscribing only here ties logout handling to clients that actually logged in.
            Client.OnDispose += On_GameClient_Dispose;

            if (OnClientLogin != null)
            {
                ClientEventArgs<GameClient> Args = new ClientEventArgs<GameClient>(Client);
                // Events are raised with a null sender; handlers take the client from the args.
                OnClientLogin(null, Args);
            }
        }

        private static void On_GameClient_Dispose(Object sender, ClientEventArgs<GameClient> args)
        {
            if (args.Client.IsLoggedIn)
            {
                //  Only update account state if client isn't transfering to a world.
                if (!args.Client.IsTransfering)
                {
                    args.Client.Account.IsOnline = false;
                    AccountManager.UpdateAccountState(args.Client.Account);
                }

                if (OnClientLogout != null)
                {
                    ClientEventArgs<GameClient> Args = new ClientEventArgs<GameClient>(args.Client);
                    OnClientLogout(null, Args);
                }
            }
        }
    }
}

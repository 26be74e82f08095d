/*
 * Keeps the handovers the auth server announces until the client arrives or the entry expires. The
 * auth server's GenerateClientTransfer packet names an account ID and address. The reply echoes
 * the ID with a success flag after a handover is stored both by account ID and in an expire
 * manager. Lookups by the login handler and expiries both go through FinishTransfer, which removes
 * an entry from both places. Of several concurrent attempts on one entry, only one succeeds.
 */
using System.Collections.Concurrent;
using Arcane.Engine.Game.Accounts;
using Arcane.Engine.Game.Objects;
using Arcane.Engine.Network.Packets;
using Arcane.World.Network;

namespace Arcane.World.Game.Transfers
{
    public static class AuthTransferManager
    {
        /// <summary>
        /// Keyed by account ID, so at most one handover is pending per account.
        /// </summary>
        private static ConcurrentDictionary<long, AuthTransfer> TransfersByAccountID;
        private static ExpireAbleManager    TransferManager;

        [GameStart(GameStartStep.DataLoad)]
        public static void OnGameStart()
        {
            TransfersByAccountID = new ConcurrentDictionary<long, AuthTransfer>();
            TransferManager      = new ExpireAbleManager(500);
        }

        public static bool GetTransfer(long AccountID, out AuthTransfer Transfer)
        {
            // FinishTransfer runs only if an entry was found, and returns true only for the caller
            // whose removal took it out.
            return TransfersByAccountID.TryGetValue(AccountID, out Transfer) && FinishTransfer(Transfer);
        }
        
        public static bool FinishTransfer(AuthTransfer Transfer)
        {
            // The out argument replaces Transfer with the stored entry, so the object taken out of
            // the expire manager is the one that was in the table.
            if (! TransfersByAccountID.TryRemove(Transfer.Account.ID, out Transfer))
                return false;
            
            TransferManager.RemoveObject(Transfer);
            return true;
        }

        [AuthPacketHandler(Arcane.Engine.Network.InternalOpCode.Auth.H2.GenerateClientTransfer)]
        public static void On_AuthClient_GenerateClientTransfer(AuthClient Client, iPacket Packet)
        {
            string IP;
            long ID;

            // An 8-byte account ID, then a string field of length 15, enough for a dotted IPv4
            // address; a short packet closes the auth connection.
            if (! Packet.ReadInt64(out ID) ||
                ! Packet.ReadString(out IP, 15))
            {
                Client.Dispose();
                return;
            }

            using (AuthPacket ResponsePacket = new AuthPacket(Arcane.Engine.Network.InternalOpCode.World.H2.ClientTransferResponse))
            {
                // Every reply starts with the requested ID so the auth server can match it,
                // followed by one success flag.
                ResponsePacket.WriteInt64(ID);

                iAccount Account;
                if (! AccountManager.GetAccountByID(ID, out Account))
                {
                    ResponsePacket.WriteBool(false);
                }
                else
                {
                    AuthTransfer Transfer;
                    // A newer handover for the same account replaces any pending one, which also
                    // leaves the expire manager so that its expiry cannot remove the newer one.
                    if (TransfersByAccountID.TryRemove(ID, out Transfer))
                        TransferManager.RemoveObject(Transfer);

                    Transfer = new AuthTransfer(Account, IP);
                    // Can still fail if another handover for the same ID was added between the
                    // removal above and this add; the reply then reports false.
                    if (TransfersByAccountID.TryAdd(ID, Transfer))
                    {
                        TransferManager.AddObject(Transfer);
                        ResponsePacket.WriteBool(true);
                    }
                    else
                    {
                        ResponsePacket.WriteBool(false);
                    }
                }

                Client.Send(ResponsePacket);
            }
        }
    }
}

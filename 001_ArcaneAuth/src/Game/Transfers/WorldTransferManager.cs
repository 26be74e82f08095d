/*
 * Coordinates world transfers: GenerateTransfer registers a WorldTransfer per account, adds it to
 * an expire manager and asks the world server to prepare the client; the world answers through
 * ClientTransferResponse. FinishTransfer is the single point that removes a transfer, and both the
 * response handler and the transfer's expiry go through it, so whichever removes the entry first
 * handles the outcome. On acceptance the client is flagged as transferring and sent the world's
 * address with the account ID as session ID.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Arcane.Auth.Game.Authentication;
using Arcane.Auth.Game.Worlds;
using Arcane.Auth.Network;
using Arcane.Engine;
using Arcane.Engine.Game;
using Arcane.Engine.Game.Objects;
using Arcane.Engine.Network.Helpers;
using Arcane.Engine.Network.Packets;

namespace Arcane.Auth.Game.Transfers
{
    public static class WorldTransferManager
    {
        /// <summary>
        /// Holds at most one pending transfer per account ID; owning the dictionary entry decides
        /// which caller handles a transfer.
        /// </summary>
        private static ConcurrentDictionary<Int64, WorldTransfer> TransfersByAccountID;

        private static ExpireAbleManager TransferManager;

        [GameStart(GameStartStep.EngineStart, 0)]
        public static void OnGameStart()
        {
            TransfersByAccountID = new ConcurrentDictionary<Int64, WorldTransfer>();

            TransferManager = new ExpireAbleManager(500);
        }

        public static Boolean GenerateTransfer(GameClient Client, World World)
        {
            try
            {
                WorldTransfer PreviousTransfer;
                //  A pending transfer for the account is replaced, and leaves the expire manager so that
                //  its expiry cannot remove the new one.
                if (TransfersByAccountID.TryRemove(Client.Account.ID, out PreviousTransfer))
                    TransferManager.RemoveObject(PreviousTransfer);

                WorldTransfer Transfer = new WorldTransfer(Client, World);
                // TryAdd can still fail if another thread registered a transfer for the same
                // account after the removal above; the caller then sends a connection error.
                if (TransfersByAccountID.TryAdd(Client.Account.ID, Transfer))
                {
                    TransferManager.AddObject(Transfer);

                    using (WorldPacket Packet = new WorldPacket(Engine.Network.InternalOpCode.Auth.H2.GenerateClientTransfer))
                    {
                        Packet.WriteInt64(Client.Account.ID);
                        // The client's remote IP goes to the world, written with a length of 15,
                        // alongside the account ID.
                        Packet.WriteString(Client.Session.RemoteIP.ToString(), 15);
                        World.Send(Packet);
                    }
                    return true;
                }
                return false;
            }
            catch (Exception e)
            {
                GameLog.Write(e, "Error generating world transfer:");
                return false;
            }
        }

        public static Boolean FinishTransfer(WorldTransfer Transfer)
        {
            // The out argument replaces Transfer with the instance that was stored under the
            // account ID.
            if (TransfersByAccountID.TryRemove(Transfer.AccountID, out Transfer))
            {
                TransferManager.RemoveObject(Transfer);
                return true;
            }
            return false;
        }

        [WorldPacketHandler(Engine.Network.InternalOpCode.World.H2.ClientTransferResponse)]
        public static void On_WorldClient_ClientTransferResponse(WorldClient Client, iPacket Packet)
        {
            Int64 AccountID;
            Boolean Accepted;
            
            if (!Client.IsAuthenticated || !Packet.ReadInt64(out AccountID) || !Packet.ReadBool(out Accepted))
            {
                Client.Dispose();
                return;
            }

            WorldTransfer Transfer;
            if (!TransfersByAccountID.TryGetValue(AccountID, out Transfer) || !FinishTransfer(Transfer))
                return;

            TransferManager.RemoveObject(Transfer);

            if (!Transfer.Client.IsDisposed)
            {
                if (!Accepted)
                {
                    SH4Helpers.SendConnectError(Transfer.Client, GameConnectError.CouldNotConnect);
                    return;
                }

                Transfer.Client.World = Transfer.World;
                // IsTransfering makes LoginManager leave the account online when this auth
                // connection is disposed.
                Transfer.Client.IsTransfering = true;
                // The account ID is sent as the login session ID, matching what the world received
                // in GenerateClientTransfer.
                Transfer.World.SendWorldIP(Transfer.Client, AccountID: AccountID);
            }
            Transfer.Dispose();
        }
    }
}

/*
 * Represents one pending hand-off of a logged-in client to a world server, keyed by the account ID
 * captured at construction.
 */
using System;
using Arcane.Auth.Game.Worlds;
using Arcane.Auth.Network;
using Arcane.Engine.Game;
using Arcane.Engine.Game.Transfers;
using Arcane.Engine.Network.Helpers;

namespace Arcane.Auth.Game.Transfers
{
    public sealed class WorldTransfer : ServerTransferBase<GameClient>
    {
        public Int64 AccountID
        {
            get;
            private set;
        }

        public World World
        {
            get;
            private set;
        }

        public WorldTransfer(GameClient Client, World World, TimeSpan? Timeout = null) : base(Client, Timeout)
        {
            this.World = World;
            this.AccountID = Client.Account.ID;
        }

        protected override void DisposeInternal()
        {
            this.World = null;
        }

        protected override void OnExpire(GameTime Now)
        {
            // FinishTransfer returns true only if an entry for this account was still registered,
            // so an expiry that loses the race with the world's response does nothing; otherwise
            // the client, if still connected, gets CouldNotConnect.
            if (WorldTransferManager.FinishTransfer(this))
            {
                if (!this.Client.IsDisposed && this.Client.Session.IsOpened)
                    SH4Helpers.SendConnectError(this.Client, GameConnectError.CouldNotConnect);
                this.Dispose();
            }
        }
    }
}

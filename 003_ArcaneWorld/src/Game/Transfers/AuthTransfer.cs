/*
 * A pending handover of an account from the auth server to this world server, holding the account
 * and the client address to expect. It is created with no client and an optional timeout. When it
 * expires it disposes itself only if it was still registered.
 */
using System;
using Arcane.Engine.Game.Accounts;
using Arcane.Engine.Game.Objects;
using Arcane.Engine.Game.Transfers;
using Arcane.World.Network;

namespace Arcane.World.Game.Transfers
{
    public sealed class AuthTransfer : ServerTransferBase<GameClient>
    {
        public iAccount Account { get; private set; }

        public string ClientIP { get; private set; }

        public AuthTransfer(iAccount Account, string ClientIP, TimeSpan? Timeout = null) : base(null, Timeout)
        {
            this.Account  = Account;
            this.ClientIP = ClientIP;
        }

        protected override void DisposeInternal()
        {
            Account  = null;
            ClientIP = null;
        }

        protected override void OnExpire(GameTime Now)
        {
            // FinishTransfer is false when a login or a newer handover already took it out, and
            // then it is not disposed here.
            if (AuthTransferManager.FinishTransfer(this))
                base.Dispose();
        }
    }
}

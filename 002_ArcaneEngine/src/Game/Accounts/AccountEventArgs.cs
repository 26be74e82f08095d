using System;

namespace Arcane.Engine.Game.Accounts
{
    public class AccountEventArgs : EventArgs
    {
        /// <summary>
        /// Gets/Sets the account of this event.
        /// </summary>
        public iAccount Account { get; private set; }

        /// <summary>
        /// Initializes new instance of AccountEventArgs
        /// </summary>
        public AccountEventArgs(iAccount Account)
        {
            // The account passed in is exposed unchanged to every event handler.
            this.Account = Account;
        }

        ~AccountEventArgs()
        {
            this.Account = null;
        }
    }
}

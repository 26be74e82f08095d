/*
 * Layers game state onto ClientBase. GameClientBase adds authentication, account, transfer and
 * world state, and clears the account and world on dispose. Its generic form hides Session and
 * OnDispose behind versions typed to the concrete client and session. InGameClient adds an object
 * id and a character collection, reached through an abstract accessor. The generic InGameClient
 * fills that accessor with a CharacterCollection that it owns and disposes. Each DisposeInternal
 * clears its own fields and then calls the base one, so the cleanup runs from the most derived
 * class down.
 */
using System;
using Arcane.Engine.Network.Sessions;
using Arcane.Engine.Game.Worlds;
using Arcane.Engine.Game.Accounts;

namespace Arcane.Engine.Network.Clients
{
    public abstract class GameClientBase : ClientBase, iGameClient
    {
        public bool IsAuthenticated { get; set; }
        public iAccount Account { get; set; }

        /// <summary>
        /// Derived from Account, so it turns false once DisposeInternal clears the account.
        /// </summary>
        public bool IsLoggedIn { get { return this.Account != null; } }

        public bool IsTransfering { get; set; }

        public iWorld World { get; set; }

        protected GameClientBase(iSession Session)
            : base(Session)
        {
        }

        protected override void DisposeInternal()
        {
            this.Account = null;
            this.World = null;
            base.DisposeInternal();
        }
    }

    public abstract class GameClientBase<pClientType, pSessionType> : GameClientBase, iGameClient<pClientType, pSessionType>
        where pClientType : GameClientBase<pClientType, pSessionType>
        where pSessionType : iSession<pSessionType>
    {
        /// <summary>
        /// Hides the base event; the sealed InvokeOnDispose below raises only this typed event, not
        /// handlers added through ClientBase's OnDispose.
        /// </summary>
        public new event EventHandler<ClientEventArgs<pClientType>> OnDispose;

        /// <summary>
        /// Kept next to the base Session: this typed copy is cleared in DisposeInternal, while
        /// ClientBase disposes and clears its own afterwards.
        /// </summary>
        public new pSessionType Session { get; private set; }

        protected GameClientBase(pSessionType Session)
            : base(Session)
        {
            this.Session = Session;
        }

        protected sealed override void InvokeOnDispose()
        {
            if (this.OnDispose != null)
            {
                // The pClientType constraint makes the concrete client derive from this class, so
                // the cast yields it when the client type names itself.
                ClientEventArgs<pClientType> Args = new ClientEventArgs<pClientType>(this as pClientType);
                this.OnDispose(this, Args);

                this.OnDispose = null;
            }
        }

        protected override void DisposeInternal()
        {
            this.Session = default(pSessionType);

            base.DisposeInternal();
        }
    }

    public abstract class InGameClient : GameClientBase, iInGameClient
    {
        public ushort ObjectID { get; set; }

        public Game.Characters.iCharacterCollection Characters
        {
            get { return this._Characters; }
        }

        /// <summary>
        /// Lets the non-generic Characters property return whatever typed collection a subclass
        /// supplies.
        /// </summary>
        protected abstract Game.Characters.iCharacterCollection _Characters { get; }

        protected InGameClient(iSession Session)
            : base(Session)
        {
        }

        protected override void DisposeInternal()
        {
            base.DisposeInternal();
        }
    }

    public abstract class InGameClient<pCharacterType, pClientType, pSessionType> : InGameClient, iInGameClient<pCharacterType, pClientType, pSessionType>
        where pCharacterType : Game.Characters.iCharacter<pCharacterType, pClientType, pSessionType>, new()
        where pClientType : InGameClient<pCharacterType, pClientType, pSessionType>
        where pSessionType : iSession<pSessionType>
    {
        public new event EventHandler<ClientEventArgs<pClientType>> OnDispose;

        public new pSessionType Session { get; private set; }

        public new Game.Characters.iCharacterCollection<pCharacterType, pClientType, pSessionType> Characters { get; private set; }

        protected sealed override Game.Characters.iCharacterCollection _Characters
        {
            get { return this.Characters; }
        }

        protected InGameClient(pSessionType Session)
            : base(Session)
        {
            this.Session = Session;
            // The client passes itself as owner while still in its constructor, before any
            // subclass constructor body has run.
            this.Characters = new Game.Characters.CharacterCollection<pCharacterType, pClientType, pSessionType>(this as pClientType);
        }

        protected sealed override void InvokeOnDispose()
        {
            if (this.OnDispose != null)
            {
                ClientEventArgs<pClientType> Args = new ClientEventArgs<pClientType>(this as pClientType);
                this.OnDispose(this, Args);

                this.OnDispose = null;
            }
        }

        protected override void DisposeInternal()
        {
            this.Session = default(pSessionType);

            // The collection is disposed and released before the base cleanup runs.
            this.Characters.Dispose();
            this.Characters = null;

            base.DisposeInternal();
        }
    }
}

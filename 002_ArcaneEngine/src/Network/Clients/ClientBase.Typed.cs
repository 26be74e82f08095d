using Arcane.Engine.Network.Sessions;

namespace Arcane.Engine.Network.Clients
{
    /// <summary>
    /// Provides a base class for all game clients.
    /// </summary>
    public abstract class ClientBase<pClientType, pSessionType> : ClientBase
        , iClient<pClientType, pSessionType>
        where pClientType : ClientBase<pClientType, pSessionType>
        where pSessionType : iSession<pSessionType>
    {
        #region Variables

        /// <summary>
        /// Gets the session.
        /// </summary>
        public pSessionType Session { get; private set; }

        #endregion
        #region Events

        private System.EventHandler<ClientEventArgs<pClientType>> _OnDispose;
        /// <summary>
        /// Occurs when the client gets disposed.
        /// </summary>
        public event System.EventHandler<ClientEventArgs<pClientType>> OnDispose
        {
            add
            {
                // Lock-free subscribe: CompareExchange swaps only if no other thread changed the
                // delegate in between, otherwise the loop retries.
                System.EventHandler<ClientEventArgs<pClientType>> Current = this._OnDispose;
                System.EventHandler<ClientEventArgs<pClientType>> Expected;
                do
                {
                    Expected = Current;
                    System.EventHandler<ClientEventArgs<pClientType>> Updated = (System.EventHandler<ClientEventArgs<pClientType>>)System.Delegate.Combine(Expected, value);
                    Current = System.Threading.Interlocked.CompareExchange(ref this._OnDispose, Updated, Expected);
                }
                while (Current != Expected);
            }
            remove
            {
                System.EventHandler<ClientEventArgs<pClientType>> Current = this._OnDispose;
                System.EventHandler<ClientEventArgs<pClientType>> Expected;
                do
                {
                    Expected = Current;
                    System.EventHandler<ClientEventArgs<pClientType>> Updated = (System.EventHandler<ClientEventArgs<pClientType>>)System.Delegate.Remove(Expected, value);
                    Current = System.Threading.Interlocked.CompareExchange<System.EventHandler<ClientEventArgs<pClientType>>>(ref this._OnDispose, Updated, Expected);
                }
                while (Current != Expected);
            }
        }

        #endregion

        /// <summary>
        /// The same session goes to the base class and is also kept here with its concrete type.
        /// </summary>
        protected ClientBase(pSessionType Session)
            :base(Session)
        {
            this.Session = Session;
        }

        /// <summary>
        /// Invokes OnDispose.
        /// </summary>
        protected sealed override void InvokeOnDispose()
        {
            // Handlers are taken out in one step and invoked once, so a second call does nothing
            // and disposed clients do not keep subscribers alive. The untyped handlers of the base
            // class run after them.
            System.EventHandler<ClientEventArgs<pClientType>> Handler = System.Threading.Interlocked.Exchange(ref this._OnDispose, null);
            if (Handler != null)
            {
                // The cast yields null if the deriving class passes a type other than itself as
                // pClientType.
                ClientEventArgs<pClientType> e = new ClientEventArgs<pClientType>(this as pClientType);
                Handler(this, e);
            }
            base.InvokeOnDispose();
        }

        /// <summary>
        /// Used while disposing.
        /// </summary>
        protected override void DisposeInternal()
        {
            // Cleared before the base disposal runs.
            this.Session = default(pSessionType);
            base.DisposeInternal();
        }
    }

    /// <summary>
    /// ClientEventArgs is a class used as argument for client events.
    /// </summary>
    public class ClientEventArgs : System.EventArgs
    {
        #region Variables

        /// <summary>
        /// Gets the client.
        /// </summary>
        public iClient Client { get; private set; }

        #endregion

        /// <summary>
        /// Initializes a new instance.
        /// </summary>
        public ClientEventArgs(iClient Client)
        {
            this.Client = Client;
        }

        ~ClientEventArgs()
        {
            this.Client = null;
        }
    }

    /// <summary>
    /// ClientEventArgs is a class used as argument for client events.
    /// </summary>
    public class ClientEventArgs<pClientType> : ClientEventArgs
        where pClientType : iClient
    {
        #region Variables

        /// <summary>
        /// Gets the client.
        /// </summary>
        public new pClientType Client { get; private set; }

        #endregion

        /// <summary>
        /// Initializes a new instance.
        /// </summary>
        public ClientEventArgs(pClientType Client)
            : base(Client)
        {
            // Hides the base property. Both refer to the same client, but reading through
            // ClientEventArgs gives only iClient.
            this.Client = Client;
        }
    }
}

/*
 * Base for a client bound to one session: sends go straight to the session, and Dispose tears down
 * once, in a fixed order: it raises OnDispose, runs the subclass hook DisposeInternal, then
 * disposes the session and clears the reference.
 */
using System;
using System.Threading;

using Arcane.Engine.Network.Sessions;
using Arcane.Engine.Network.Packets;

namespace Arcane.Engine.Network.Clients
{
    public abstract class ClientBase : iClient
    {
        public event EventHandler<ClientEventArgs> OnDispose;

        public iSession Session { get; private set; }
        
        public bool IsDisposed 
        {
            get { return this.IsDisposedInt > 0; }
        }

        private int IsDisposedInt;

        protected ClientBase(iSession Session)
        {
            this.Session = Session;
        }

        public void Dispose()
        {
            // The atomic flag swap makes repeated or concurrent calls, including the one from the
            // finalizer, run the teardown only once.
            if (Interlocked.CompareExchange(ref this.IsDisposedInt, 1, 0) == 0)
            {
                this.InvokeOnDispose();
                this.DisposeInternal();

                // Disposes the Session
                this.Session.Dispose();

                this.Session = null;
            }
        }

        protected virtual void InvokeOnDispose()
        {
            if (this.OnDispose != null)
            {
                ClientEventArgs Args = new ClientEventArgs(this);
                this.OnDispose(this, Args);

                // Handlers are dropped after firing so they are not kept referenced.
                this.OnDispose = null;
            }
        }

        protected virtual void DisposeInternal()
        { }

        ~ClientBase()
        {
            this.Dispose();
        }

        /// <summary>
        /// Only valid before Dispose, which sets Session to null.
        /// </summary>
        public void Send(byte[] Data)
        {
            this.Session.Send(Data);
        }

        public void Send(iPacket Packet)
        {
            this.Session.Send(Packet);
        }
    }
}

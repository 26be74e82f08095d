/*
 * Base class for a server transfer tied to one client that expires after a timeout. The
 * constructor fixes an expiry time from the engine clock. An expiry sweeper such as
 * ExpireAbleManager reads that time through iExpireAble and calls OnExpire. Dispose runs the
 * subclass cleanup once.
 */
using Arcane.Engine.Game.Objects;
using Arcane.Engine.Network.Clients;
using System;
using System.Threading;

namespace Arcane.Engine.Game.Transfers
{
    public abstract class ServerTransferBase<pClientType> : iServerTransfer, iExpireAble
        where pClientType : iGameClient
    {
        protected abstract void DisposeInternal();
        protected abstract void OnExpire(GameTime Now);

        public static readonly TimeSpan DefaultTimeout = TimeSpan.FromSeconds(30);

        private DateTime ExpireTime;
        private int IsDisposedInt;
        public pClientType Client { get; private set; }

        #region iServerTransfer
        iGameClient iServerTransfer.Client { get { return Client; } }
        #endregion

        #region iExpireAble
        DateTime iExpireAble.ExpireTime { get { return ExpireTime; } }
        #endregion

        /// <summary>Indicates whatever this object has been disposed or not.</summary>
        public bool IsDisposed { get { return IsDisposedInt > 0; } }


        protected ServerTransferBase(pClientType Client, TimeSpan? Timeout = null)
        {
            this.Client = Client;
            // Expiry is the engine's current time plus the timeout, or plus DefaultTimeout when
            // none is given, so a transfer created at time T expires at T + 30 s.
            this.ExpireTime = GameEngine.InternalInstance.CurrentTime.Time.Add(Timeout ?? DefaultTimeout);
        }

        /// <summary>Releases unmanaged and - optionally - managed resources</summary>
        public void Dispose()
        {
            // Only the first call changes IsDisposedInt from 0 to 1, so DisposeInternal runs once
            // even when explicit calls and the finalizer race. Once IsDisposed reads true,
            // ExpireAbleManager drops the object without calling OnExpire.
            if (Interlocked.CompareExchange(ref IsDisposedInt, 1, 0) == 0)
            {
                DisposeInternal();
                Client = default(pClientType);
            }
        }
        ~ServerTransferBase()
        {
            Dispose();
        }

        #region My Members
        /// <summary>
        /// The explicit interface member forwards to the protected abstract OnExpire, so the
        /// sweeper can reach it while other callers cannot.
        /// </summary>
        void iExpireAble.OnExpire(GameTime Now) { OnExpire(Now); }
        #endregion
    }
}

/*
 * Sessions that run packets through AES-256 in both directions, layered over ArcaneSession's
 * length framing, plus a generic subclass that exposes typed close and dispose events.
 */
using Arcane.Engine.Cryptography;
using System;

namespace Arcane.Engine.Network.Sessions
{
    public abstract class InternalSession : ArcaneSession
    {
        protected InternalSession()
            : base()
        {
            // Both flags are set here, unlike the decrypt-only XOR setup in FiestaSession.
            PacketCrypto = new AES256Crypto();
            PacketCrypto.UseDecryption = true;
            PacketCrypto.UseEncryption = true;
        }
    }

    public abstract class InternalSession<pSessionType> : InternalSession, iSession<pSessionType>, iSession
        where pSessionType : InternalSession<pSessionType>
    {
        public event EventHandler<SessionCloseEventArgs<pSessionType>> OnClose;
        public event EventHandler<SessionEventArgs<pSessionType>> OnDispose;

        protected sealed override void InvokeOnDispose()
        {
            if (OnDispose != null)
            {
                SessionEventArgs<pSessionType> Args = new SessionEventArgs<pSessionType>(this as pSessionType);
                OnDispose(this, Args);

                OnDispose = null;
            }

            base.InvokeOnDispose();
        }

        protected override void DisposeInternal()
        {
            // Close handlers are released before base disposal runs; OnDispose is cleared
            // separately when it fires.
            OnClose = null;

            base.DisposeInternal();
        }

        protected sealed override void InvokeOnClose(SessionCloseReason Reason)
        {
            if (OnClose != null)
            {
                // The as cast gives null if the runtime object is not a pSessionType, and handlers
                // then receive a null session.
                SessionCloseEventArgs<pSessionType> Args = new SessionCloseEventArgs<pSessionType>(this as pSessionType, Reason);
                OnClose(this, Args);
            }

            base.InvokeOnClose(Reason);
        }
    }
}

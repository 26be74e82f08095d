/*
 * Adds typed close and dispose events directly over SessionBase, without ArcaneSession's length
 * prefix or any cipher setup; each sealed hook raises its event with the session cast to
 * pSessionType, then calls the base hook.
 */
using System;

namespace Arcane.Engine.Network.Sessions
{
    public abstract class SessionBase<pSessionType> : SessionBase, iSession<pSessionType>, iSession
        where pSessionType : SessionBase<pSessionType>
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
            OnClose = null;

            base.DisposeInternal();
        }

        protected sealed override void InvokeOnClose(SessionCloseReason Reason)
        {
            if (OnClose != null)
            {
                // OnClose is not cleared here, only in DisposeInternal, so its handlers stay
                // subscribed after a close.
                SessionCloseEventArgs<pSessionType> Args = new SessionCloseEventArgs<pSessionType>(this as pSessionType, Reason);
                OnClose(this, Args);
            }

            base.InvokeOnClose(Reason);
        }
    }
}

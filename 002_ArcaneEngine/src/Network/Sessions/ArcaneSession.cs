/*
 * Frames outgoing data with a length prefix and adds typed close and dispose events. Each sealed
 * hook raises its own event first, then calls the base hook. A derived session should pass itself
 * as pSessionType, because the as cast yields null otherwise.
 */
using System;

namespace Arcane.Engine.Network.Sessions
{
    public abstract class ArcaneSession<pSessionType> : ArcaneSession, iSession<pSessionType>, iSession
        where pSessionType : ArcaneSession<pSessionType>
    {
        public event EventHandler<SessionCloseEventArgs<pSessionType>> OnClose;
        public event EventHandler<SessionEventArgs<pSessionType>> OnDispose;

        protected sealed override void InvokeOnDispose()
        {
            if (OnDispose != null)
            {
                SessionEventArgs<pSessionType> Args = new SessionEventArgs<pSessionType>(this as pSessionType);
                OnDispose(this, Args);

                // Handlers are dropped after one raise, so the session stops holding references to
                // its dispose listeners.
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
                SessionCloseEventArgs<pSessionType> Args = new SessionCloseEventArgs<pSessionType>(this as pSessionType, Reason);
                OnClose(this, Args);
            }

            base.InvokeOnClose(Reason);
        }
    }

    public abstract class ArcaneSession : SessionBase
    {
        protected ArcaneSession()
            : base()
        {

        }

        /// <summary>
        /// Prepends the payload length. Up to 255 bytes take one length byte: 10 bytes become 11,
        /// with byte 0 = 10. Longer payloads leave byte 0 at zero and write the length as two
        /// BitConverter bytes: 300 bytes become 303, with bytes 1-2 = 0x2C, 0x01 on a little-endian
        /// machine.
        /// </summary>
        protected override void PrepareBytesToSend(ref Byte[] Data)
        {
            Int32 DataLength = Data.Length;
            Byte[] PreparedData;

            //Prepare data
            if (DataLength <= Byte.MaxValue)
            {
                PreparedData = new Byte[Data.Length + 1];
                PreparedData[0] = (Byte)DataLength;
                Buffer.BlockCopy(Data, 0, PreparedData, 1, DataLength);
            }
            else
            {
                PreparedData = new Byte[Data.Length + 3];
                Buffer.BlockCopy(BitConverter.GetBytes((UInt16)DataLength), 0, PreparedData, 1, 2);
                Buffer.BlockCopy(Data, 0, PreparedData, 3, DataLength);
            }

            Data = PreparedData;

            base.PrepareBytesToSend(ref Data);
        }
    }
}

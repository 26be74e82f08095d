/*
 * Sessions that decrypt incoming packets with an XOR cipher on top of ArcaneSession's length
 * framing, and that can tell the peer the cipher's current table position; the generic subclass
 * adds the same typed close and dispose events as the other session bases.
 */
using System;
using Arcane.Engine.Cryptography;
using Arcane.Engine.Network.Packets;

namespace Arcane.Engine.Network.Sessions
{
    public abstract class FiestaSession : ArcaneSession
    {
        protected FiestaSession()
            : base()
        {
            // Only decryption is switched on here; the constructor does not enable encryption.
            PacketCrypto = new XORCrypto();
            PacketCrypto.UseDecryption = true;
        }

        /// <summary>
        /// Sends the XOR table position as a UInt16 in a SetTablePosition packet; the using block
        /// disposes the packet once Send returns.
        /// </summary>
        public void SendXorPosition()
        {
            using (ArcanePacket Packet = new ArcanePacket(PacketList.XorOperations, XorOperations.SetTablePosition))
            {
                Packet.WriteUInt16((PacketCrypto as XORCrypto).Position);

                this.Send(Packet);
            }
        }
    }

    public abstract class FiestaSession<pSessionType> : FiestaSession, iSession<pSessionType>, iSession
        where pSessionType : FiestaSession<pSessionType>
    {
        public event EventHandler<SessionCloseEventArgs<pSessionType>> OnClose;
        public event EventHandler<SessionEventArgs<pSessionType>> OnDispose;

        protected sealed override void InvokeOnDispose()
        {
            if (OnDispose != null)
            {
                SessionEventArgs<pSessionType> Args = new SessionEventArgs<pSessionType>(this as pSessionType);
                OnDispose(this, Args);

                // Cleared after firing so the same dispose handlers are not raised again through
                // this hook.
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
}

/*
 * Wraps a connected socket as a session that reads without pause into a fixed buffer slice, passes
 * each read to its packet parser, and sends queued byte arrays one at a time. Initialize must come
 * before Start: until then IsClosing is 1, so the session counts as closed and Close does nothing.
 * Receives form a chain, each completion starting the next until the session closes. Sends chain
 * the same way; IsSending keeps one send in flight, and SendOffset tracks how much of the queue
 * head has gone out. Close and Dispose each act only once, guarded by Interlocked flags.
 */
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Arcane.Engine.Cryptography;
using Arcane.Engine.Network.Packets;

namespace Arcane.Engine.Network.Sessions
{
    public abstract class SessionBase : iSession
    {
        public uint SessionID { get; private set; }
        public Socket RemoteSocket { get; private set; }
        public IPAddress RemoteIP { get; private set; }

        public iPacketParser PacketParser { get; private set; }
        public iCryptography PacketCrypto { get; set; }

        public bool IsInitialized { get; private set; }

        public event EventHandler<SessionCloseEventArgs> OnClose;
        private bool _IsOpened;
        public bool IsOpened
        {
            get
            {
                // Both conditions must hold. Close sets IsClosing to 1 through CompareExchange
                // before it clears _IsOpened, so checks see the session as closed as early as
                // possible.
                return (this.IsClosing == 0 && this._IsOpened);
            }
        }

        public event EventHandler<SessionEventArgs> OnDispose;
        private int IsDisposedInt;
        public bool IsDisposed
        {
            get
            {
                return (this.IsDisposedInt > 0);
            }
        }

        /// <summary>
        /// 0 while open, 1 before Initialize and after Close. It is swapped atomically so only one
        /// Close runs its body.
        /// </summary>
        private int IsClosing;

        private byte[] ReadBuffer;
        private int ReadOffset;
        private int ReadBufferSize;

        /// <summary>
        /// First-in, first-out queue of whole packets, already encrypted. The head item stays
        /// queued until all its bytes are sent.
        /// </summary>
        private ConcurrentQueue<byte[]> SendBuffer;
        private int SendOffset;
        /// <summary>
        /// 1 while a send chain is running; only the caller that changes it from 0 to 1 starts
        /// BeginSend.
        /// </summary>
        private int IsSending;
        
        protected SessionBase()
        {
            // Starts closed, so Close and Start do nothing before Initialize supplies a socket.
            this.IsClosing              = 1;
        }
        public void Dispose()
        {
            // Only the first call runs its body, whether it comes from user code or from the
            // finalizer.
            if (Interlocked.CompareExchange(ref this.IsDisposedInt, 1, 0) == 0)
            {
                // An open session is closed first, so OnClose fires and IsOpened turns false
                // before the socket and queue are dropped.
                Close();
                InvokeOnDispose();
                DisposeInternal();

                // The parser and socket exist only after Initialize, so a session never
                // initialized has neither to release.
                if (this.IsInitialized)
                {
                    this.PacketParser.Dispose();
                    this.RemoteSocket.Kill();
                }

                this.RemoteSocket       = null;
                this.RemoteIP           = null;

                this.PacketParser       = null;
                this.PacketCrypto       = null;

                this.ReadBuffer         = null;
                this.SendBuffer         = null;

                this.OnClose            = null;
            }
        }
        protected virtual void InvokeOnDispose()
        {
            if (this.OnDispose != null)
            {
                SessionEventArgs Args   = new SessionEventArgs(this);
                this.OnDispose(this, Args);
                // Cleared after firing, so subscribers are called once and are not kept alive by
                // the session.
                this.OnDispose          = null;
            }
        }
        protected virtual void DisposeInternal()
        {}
        /// <summary>
        /// If the session was never disposed, disposing from the finalizer also raises OnClose and
        /// OnDispose.
        /// </summary>
        ~SessionBase()
        {
            Dispose();
        }

        public void Initialize(uint SessionID, Socket RemoteSocket, iPacketParser PacketParser, byte[] ReadBuffer, int ReadOffset, int ReadBufferSize)
        {
            // A second Initialize call is ignored.
            if (!this.IsInitialized)
            {
                this.IsInitialized      = true;

                this.SessionID          = SessionID;
                this.RemoteSocket       = RemoteSocket;

                this.PacketParser       = PacketParser;

                this.ReadBuffer         = ReadBuffer;
                this.ReadOffset         = ReadOffset;
                this.ReadBufferSize     = ReadBufferSize;

                // RemoteEndPoint must be an IPEndPoint, as it is for a TCP socket, or the cast
                // throws.
                this.RemoteIP           = ((IPEndPoint)this.RemoteSocket.RemoteEndPoint).Address;

                this.SendBuffer         = new ConcurrentQueue<byte[]>();

                this._IsOpened          = true;
                // Set last, so the session reads as open only after every field above is ready.
                this.IsClosing          = 0;
            }
        }

        public virtual void Start()
        {
            // Returns without error on a closed or uninitialized session.
            if (!IsOpened)
                return;

            BeginReceive();
        }
        public void Close()
        {
            Close(SessionCloseReason.ServerClosed);
        }
        public void Close(SessionCloseReason Reason)
        {
            // Only the first Close changes the flag from 0 to 1. Later calls, and any call before
            // Initialize, do nothing.
            if (Interlocked.CompareExchange(ref this.IsClosing, 1, 0) == 0)
            {
                this._IsOpened              = false;

                this.RemoteSocket.ShutdownSafely(SocketShutdown.Both);
                // OnClose fires with the first reason given; reasons from later calls are dropped.
                InvokeOnClose(Reason);
            }
        }
        protected virtual void InvokeOnClose(SessionCloseReason Reason)
        {
            if(this.OnClose != null)
            {
                SessionCloseEventArgs Args       = new SessionCloseEventArgs(this, Reason);
                this.OnClose(this, Args);
            }
        }

        #region Read
        private void BeginReceive()
        {
            if (!IsOpened)
                return;

            try
            {
                SocketAsyncEventArgs Args       = new SocketAsyncEventArgs();
                Args.Completed                 += FinishReceive;
                // Every receive reuses the same slice of the shared read buffer. ParseNext copies
                // the bytes out before the next receive starts.
                Args.SetBuffer(this.ReadBuffer, ReadOffset, ReadBufferSize);

                // ReceiveAsync returns false when it completed synchronously; no Completed event
                // fires then, so the callback is queued to the thread pool. Calling it directly
                // would nest a call for each receive that completes at once.
                if(!RemoteSocket.ReceiveAsync(Args))
                {
                    ThreadPool.QueueUserWorkItem(State => FinishReceive(this, Args));
                }
            }
            catch (Exception e)
            {
                SocketLog.Write(e, "Error beginning receive:");
                Close(SessionCloseReason.ReadError);
            }
        }
        private void FinishReceive(object sender, SocketAsyncEventArgs args)
        {
            // Once the session is closed, the chain stops here: the args are released and no new
            // receive begins.
            if (!IsOpened)
            {
                args.Dispose();
                return;
            }

            try
            {
                int BytesRead               = args.BytesTransferred;
                // Zero bytes means the peer shut down its side, so the session closes with the
                // reason ClientClosed.
                if (BytesRead < 1)
                {
                    Close(SessionCloseReason.ClientClosed);
                    return;
                }
                if (this.PacketParser != null)
                {
                    this.PacketParser.ParseNext(this.ReadBuffer, this.ReadOffset, BytesRead);
                }
            }
            catch (Exception e)
            {
                SocketLog.Write(e, "Error finishing receive:");
                Close(SessionCloseReason.ReadError);
            }
            finally
            {
                args.Dispose();
                // Starts the next receive whether or not parsing succeeded. After a Close,
                // BeginReceive sees the session is closed and returns.
                BeginReceive();
            }
        }
        #endregion

        #region Send
        public void Send(iPacket Packet)
        {
            Send(Packet.ToArray());
        }
        public void Send(byte[] Data)
        {
            if (!IsOpened)
                return;

            try
            {
                // Each packet is encrypted as a whole before it is queued, and PrepareBytesToSend
                // may then change it.
                if (this.PacketCrypto != null && this.PacketCrypto.UseEncryption)
                {
                    this.PacketCrypto.Encrypt(ref Data, 0, Data.Length);
                }
                PrepareBytesToSend(ref Data);

                this.SendBuffer.Enqueue(Data);

                // Only the caller that changes IsSending from 0 to 1 starts the chain; other
                // callers rely on that chain to send their item.
                if (Interlocked.CompareExchange(ref this.IsSending, 1, 0) == 0)
                {
                    BeginSend();
                }
            }
            catch (Exception e)
            {
                SocketLog.Write(e, "Error sending bytes:");
                Close(SessionCloseReason.SendError);
            }
        }
        /// <summary>
        /// Hook for subclasses, which may replace Data with another array; the base version does
        /// nothing.
        /// </summary>
        protected virtual void PrepareBytesToSend(ref byte[] Data)
        {}

        private void BeginSend()
        {
            if (!IsOpened)
                return;

            try
            {
                byte[] Data;
                if (this.SendBuffer.TryPeek(out Data))
                {
                    SocketAsyncEventArgs Args   = new SocketAsyncEventArgs();
                    Args.Completed             += FinishSend;
                    // A partly sent item goes on from the first byte not yet sent.
                    Args.SetBuffer(Data, this.SendOffset, Data.Length - this.SendOffset);

                    // As with receives, a synchronous completion is handed to the thread pool.
                    if (!RemoteSocket.SendAsync(Args))
                    {
                        ThreadPool.QueueUserWorkItem(State => FinishSend(this, Args));
                    }
                }
                else
                {
                    // A packet enqueued after the empty queue was seen but before the flag was
                    // cleared found the flag set, so the queue is looked at once more.
                    Interlocked.Exchange(ref this.IsSending, 0);
                    if (!this.SendBuffer.IsEmpty && Interlocked.CompareExchange(ref this.IsSending, 1, 0) == 0)
                    {
                        BeginSend();
                    }
                }
            }
            catch (Exception e)
            {
                SocketLog.Write(e, "Error beginning send:");
                Close(SessionCloseReason.SendError);
            }
        }
        private void FinishSend(object sender, SocketAsyncEventArgs args)
        {
            if (!IsOpened)
            {
                args.Dispose();
                return;
            }

            try
            {
                int BytesSent               = args.BytesTransferred;
                // Zero bytes sent is treated as the peer having closed.
                if (BytesSent < 1)
                {
                    Close(SessionCloseReason.ClientClosed);
                    return;
                }
                byte[] Data;
                if (this.SendBuffer.TryPeek(out Data))
                {
                    // A partial send leaves the item queued, and the next BeginSend sends the rest.
                    this.SendOffset        += BytesSent;
                    if (this.SendOffset >= Data.Length)
                    {
                        this.SendOffset     = 0;
                        // Only a fully sent item is removed, and SendOffset resets for the next
                        // one. Example: for a 100-byte item with 60 bytes sent, the offset becomes
                        // 60 and the next send covers the last 40.
                        this.SendBuffer.TryDequeue(out Data);
                    }
                }
            }
            catch (Exception e)
            {
                SocketLog.Write(e, "Error finishing send:");
                Close(SessionCloseReason.SendError);
            }
            finally
            {
                args.Dispose();
                // Goes on to the rest of the item or the next one. When the queue is empty,
                // BeginSend clears IsSending.
                BeginSend();
            }
        }
        #endregion
    }
}

/*
 * A network session over one Socket, carrying a UInt32 ID, a packet parser and a settable packet
 * cipher. Initialize supplies the ID, socket, parser and a read buffer range; Start comes next.
 * Close may record a SessionCloseReason, and OnClose and OnDispose notify listeners.
 */
using System;
using System.Net;
using System.Net.Sockets;
using Arcane.Engine.Cryptography;
using Arcane.Engine.Network.Packets;

namespace Arcane.Engine.Network.Sessions
{
    public interface iSession
    {
        UInt32 SessionID { get; }
        Socket RemoteSocket { get; }
        IPAddress RemoteIP { get; }

        iPacketParser PacketParser { get; }
        iCryptography PacketCrypto { get; set; }

        Boolean IsInitialized { get; }

        event EventHandler<SessionCloseEventArgs> OnClose;

        Boolean IsOpened { get; }

        event EventHandler<SessionEventArgs> OnDispose;

        Boolean IsDisposed { get; }

        void Dispose();

        /// <summary>
        /// ReadBuffer, ReadOffset and ReadBufferSize together give the range of the buffer this
        /// session reads into.
        /// </summary>
        void Initialize(UInt32 SessionID, Socket RemoteSocket, iPacketParser PacketParser, Byte[] ReadBuffer, Int32 ReadOffset, Int32 ReadBufferSize);

        void Start();

        void Close();
        void Close(SessionCloseReason Reason);

        void Send(iPacket Packet);
        void Send(Byte[] Data);
    }

    /// <summary>
    /// The generic form retypes both events so handlers receive the concrete session type.
    /// </summary>
    public interface iSession<pSessionType> : iSession where pSessionType : iSession<pSessionType>
    {
        new event EventHandler<SessionCloseEventArgs<pSessionType>> OnClose;
        new event EventHandler<SessionEventArgs<pSessionType>> OnDispose;
    }
}

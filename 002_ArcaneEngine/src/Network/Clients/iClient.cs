using System;
using Arcane.Engine.Network.Packets;
using Arcane.Engine.Network.Sessions;

namespace Arcane.Engine.Network.Clients
{
    /// <summary>
    /// Client bound to a single Session; the typed subinterface narrows Session and OnDispose.
    /// </summary>
    public interface iClient
    {
        iSession Session { get; }

        /// <summary>
        /// Called when the client is disposed so the program can remove the client from all lists using it at once
        /// </summary>
        event System.EventHandler<ClientEventArgs> OnDispose;
        Boolean IsDisposed { get; }
        void Dispose();

        /// <summary>
        /// Sends data to the client
        /// </summary>
        /// <param name="Data">Data</param>
        void Send(Byte[] Data);

        /// <summary>
        /// Sends data to the client
        /// </summary>
        /// <param name="Packet">Packet</param>
        void Send(iPacket Packet);
    }

    /// <summary>
    /// Self-referencing generic form; the new Session and OnDispose hide the untyped members with
    /// typed ones.
    /// </summary>
    public interface iClient<pClientType, pSessionType> : iClient where pClientType : iClient<pClientType, pSessionType> where pSessionType : iSession<pSessionType>
    {
        new pSessionType Session { get; }
        new event System.EventHandler<ClientEventArgs<pClientType>> OnDispose;
    }
}

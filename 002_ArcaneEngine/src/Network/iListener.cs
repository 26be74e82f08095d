/*
 * A listening socket for sessions: Setup applies an iListenerConfig, events report connections and
 * disconnections, ConnectedSessions gives the count, and GetSessionByID looks up a session by its
 * UInt32 ID.
 */
using System;
using Arcane.Engine.Network.Config;
using Arcane.Engine.Network.Sessions;
using System.Net.Sockets;

namespace Arcane.Engine.Network
{
    public interface iListener
    {
        iListenerConfig Config { get; }
        Socket ListenSocket { get; }
        event EventHandler<SessionEventArgs> OnSessionConnected;
        event EventHandler<SessionEventArgs> OnSessionDisconnected;
        Int32 ConnectedSessions { get; }

        void Setup(iListenerConfig Config);

        Boolean GetSessionByID(UInt32 SessionID, out iSession Session);
    }

    /// <summary>
    /// Here pSessionType must only implement iSession; GetSessionByID becomes an overload because
    /// its out parameter has a different type.
    /// </summary>
    public interface iListener<pSessionType> : iListener where pSessionType : iSession
    {
        new event EventHandler<SessionEventArgs<pSessionType>> OnSessionConnected;
        new event EventHandler<SessionEventArgs<pSessionType>> OnSessionDisconnected;

        Boolean GetSessionByID(UInt32 SessionID, out pSessionType Session);
    }
}

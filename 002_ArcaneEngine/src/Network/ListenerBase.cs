/*
 * Accepts TCP connections on one configured IPv4 endpoint and turns each into a session of the
 * generic type, with its own packet parser, a session ID and a slice of a shared receive buffer.
 * Setup builds the shared state and binds the socket, but accepting only begins once the game
 * engine raises its startup-complete event. From then on, each finished accept arms the next one.
 * Session IDs, buffer blocks and the connected count are taken together under one lock and
 * released together when a session closes or is disposed. Subscribers hear about connects and
 * disconnects through both typed and untyped events.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Arcane.Engine.Network.Config;
using Arcane.Engine.Network.Packets;
using Arcane.Engine.Network.Sessions;
using Arcane.Engine.Tools;

namespace Arcane.Engine.Network
{
    /// <summary>
    /// Both type parameters need a parameterless constructor because FinishAccept creates a fresh
    /// session and a fresh parser for every accepted socket.
    /// </summary>
    public abstract class ListenerBase<pSessionType,
        pPacketParserType> : iListener<pSessionType>, iListener
        where pSessionType : Sessions.iSession, new()
        where pPacketParserType : Packets.iPacketParser, new()
    {
        #region Properties
        public iListenerConfig Config { get; private set; }
        public Socket ListenSocket { get; private set; }
        #endregion Properties
        #region Events
        /// <summary>
        /// Changed only through Interlocked, so the count stays right whether an accept callback
        /// raises it or a session cleanup lowers it.
        /// </summary>
        private int _ConnectedSessions = 0;
        public int ConnectedSessions
        {
            get { return _ConnectedSessions; }
        }
        public event EventHandler<SessionEventArgs<pSessionType>> OnSessionConnected;
        public event EventHandler<SessionEventArgs<pSessionType>> OnSessionDisconnected;

        /// <summary>
        /// These lists back the untyped iListener events. They are created in SetupStuff, so
        /// subscribing through the interface needs Setup to have run.
        /// </summary>
        List<EventHandler<SessionEventArgs>> OnSessionConnectedHandler;
        List<EventHandler<SessionEventArgs>> OnSessionDisconnectedHandler;

        event EventHandler<SessionEventArgs> iListener.OnSessionConnected
        {
            add { OnSessionConnectedHandler.Add(value); }
            remove { OnSessionConnectedHandler.Remove(value); }
        }
        event EventHandler<SessionEventArgs> iListener.OnSessionDisconnected
        {
            add { OnSessionDisconnectedHandler.Add(value); }
            remove { OnSessionDisconnectedHandler.Remove(value); }
        }
        #endregion Events
        #region Constructors
        protected ListenerBase()
        {
        }
        #region Setup
        /// <summary>
        /// Runs once: IsSetup is set before anything can fail, so a second call, or a call after a
        /// failed attempt, does nothing.
        /// </summary>
        public void Setup(iListenerConfig Config)
        {
            if (!IsSetup)
            {
                IsSetup = true;
                try
                {
                    // Config is stored first because SetupStuff and SetupSocket both read it.
                    this.Config = Config;

                    SetupStuff();
                    SetupSocket();

                    // Accepting waits until the engine finishes starting; if SetupSocket threw,
                    // this subscription is skipped and the listener never accepts.
                    GameEngine.InternalInstance.OnStartupComplete
                        += On_GameEngine_StartupComplete;

                    SocketLog.Write(SocketLogType.Normal,
                        "Listener '{0}:{1}' has been setup.",
                        Config.IP, Config.Port);
                }
                catch (Exception ex)
                {
                    SocketLog.Write(ex, "Error creating listener socket:");
                    SocketLog.Write(SocketLogType.Normal,
                        "Error setting up listener '{0}:{1}'.{2}" +
                        "See exception log for more informations.",
                        Config.IP, Config.Port, Environment.NewLine);
                }
            }
        }
        #region Setup Helpers
        bool IsSetup;
        IDManager IDManager;
        BufferManager BufferManager;
        /// <summary>
        /// Maps each live session to the offset of its buffer block, so ClearSession can return
        /// that block.
        /// </summary>
        ConcurrentDictionary<pSessionType, int> BufferManagerOffsets;
        void SetupStuff()
        {
            OnSessionConnectedHandler = new List<EventHandler<SessionEventArgs>>();
            OnSessionDisconnectedHandler = new List<EventHandler<SessionEventArgs>>();

            SessionsByID = new ConcurrentDictionary<uint, pSessionType>();
            IDManager = new IDManager();
            BufferManager = new BufferManager(
                Config.MaxConnections,
                BufferManager.DefaultBlockSize);//16 KiB
            BufferManager.Setup();
            BufferManagerOffsets = new ConcurrentDictionary<pSessionType, int>();

            ThreadLocker = new object();
        }
        /// <summary>
        /// IPv4 TCP only; if Bind or Listen throws, Setup catches and logs it.
        /// </summary>
        void SetupSocket()
        {
            ListenSocket = new Socket(AddressFamily.InterNetwork,
                SocketType.Stream, ProtocolType.Tcp);
            ListenSocket.Bind(new IPEndPoint(Config.IP, Config.Port));
            ListenSocket.Listen(Config.BackLog);
        }
        #endregion Setup Helpers
        #endregion Setup
        #endregion Constructors
        #region Session Methods
        /// <summary>
        /// Bridges the untyped interface to the typed lookup, giving null and false when the ID is
        /// unknown.
        /// </summary>
        bool iListener.GetSessionByID(uint SessionID, out iSession Session)
        {
            pSessionType Value;
            if (GetSessionByID(SessionID, out Value))
            {
                Session = Value;
                return true;
            }
            Session = null;
            return false;
        }
        public bool GetSessionByID(uint SessionID, out pSessionType Session)
        {
            return SessionsByID.TryGetValue(SessionID, out Session);
        }
        ConcurrentDictionary<uint, pSessionType> SessionsByID;
        #endregion Session Methods
        #region Listening
        #region Start Listening
        void On_GameEngine_StartupComplete(object sender, EventArgs args)
        {
            BeginAccept();

            SocketLog.Write(SocketLogType.Startup,
                "Listener '{0}:{1}' has been started.",
                Config.IP, Config.Port);
        }
        #endregion Start Listening
        #region Accepting and Finishing
        #region Accepting
        void BeginAccept()
        {
            // Once the engine stops running, no new accept is armed, which ends the accept loop.
            if (!GameEngine.InternalInstance.IsRunning) { return; }

            try
            {
                ListenSocket.BeginAccept(new AsyncCallback(FinishAccept), null);
            }
            catch (Exception ex)
            {
                SocketLog.Write(ex, "[{0}:{1}] Error beginning accept:",
                    Config.IP, Config.Port);
            }
        }
        #endregion Accepting
        #region Finishing
        /// <summary>
        /// The running check sits outside the try, so returning there skips the finally and stops
        /// the loop. Every other exit, including the early refusals inside the lock, re-arms
        /// through BeginAccept.
        /// </summary>
        void FinishAccept(IAsyncResult ar)
        {
            if (!GameEngine.InternalInstance.IsRunning) { return; }
            try
            {
                Socket AcceptedSocket = ListenSocket.EndAccept(ar);
                if (AcceptedSocket != null)
                {
                    #region Lock TL
                    // Taking the buffer block, the ID and a count slot under ThreadLocker keeps
                    // them consistent with ClearSession, which releases them under the same lock.
                    lock (this.ThreadLocker)
                    {
                        #region Make Connection Data
                        byte[] Buffer;
                        int Offset;
                        // Each failure path below gives back whatever was taken before it, in
                        // reverse order, then kills the socket.
                        if (!BufferManager.GetBlock(out Buffer, out Offset))
                        {
                            AcceptedSocket.Kill(); return;
                        }

                        uint SessionID;
                        if (!IDManager.GetFreeID(out SessionID))
                        {
                            BufferManager.FreeBlock(Offset);
                            AcceptedSocket.Kill(); return;
                        }

                        // The count is raised first and checked after. For example, with
                        // MaxConnections 100 and 100 already connected, Increment returns 101, so
                        // the count is lowered back to 100 and the connection is refused.
                        if (Interlocked.Increment(
                            ref _ConnectedSessions) > Config.MaxConnections)
                        {
                            Interlocked.Decrement(ref _ConnectedSessions);
                            IDManager.FreeID(SessionID);
                            BufferManager.FreeBlock(Offset);
                            AcceptedSocket.Kill(); return;
                        }

                        pSessionType Session = new pSessionType();
                        // TryAdd fails only if the ID is already present; in that case the count
                        // slot, ID and block taken for this connection are released.
                        if (SessionsByID.TryAdd(SessionID, Session))
                        {
                            BufferManagerOffsets.TryAdd(Session, Offset);

                            Session.OnClose += On_Session_Close;
                            Session.OnDispose += On_Session_Dispose;

                            // Each session gets its own parser, which is bound to the session
                            // before the session itself is initialized with it.
                            pPacketParserType PacketParser = new pPacketParserType();
                            PacketParser.Initialize(Session);

                            Session.Initialize(SessionID, AcceptedSocket,
                                PacketParser, Buffer, Offset, BufferManager.BlockSize);

                            // The derived class finishes the session before connect handlers see
                            // it.
                            FinalizeSession(Session);

                            InvokeOnSessionConnect(Session);
                        }
                        else
                        {
                            Interlocked.Decrement(ref _ConnectedSessions);
                            IDManager.FreeID(SessionID);
                            BufferManager.FreeBlock(Offset);
                        }
                        #endregion Make Connection Data
                    }
                    #endregion Lock TL
                }
            }
            catch (Exception ex)
            {
                SocketLog.Write(ex, "[{0}:{1}] Error finishing accept:",
                    Config.IP, Config.Port);
            }
            finally
            {
                BeginAccept();
            }
        }
        /// <summary>
        /// Called inside the lock, after Initialize and before the connect events fire.
        /// </summary>
        protected abstract void FinalizeSession(pSessionType Session);
        #endregion Finishing
        #region Sessions
        /// <summary>
        /// Close and dispose both route to ClearSession; whichever comes first does the cleanup,
        /// and the later one finds the ID already removed.
        /// </summary>
        void On_Session_Close(object sender, SessionCloseEventArgs args)
        {
            pSessionType Session = (pSessionType)args.Session;

            if (Session != null)
            {
                ClearSession(Session);
            }
        }
        void On_Session_Dispose(object sender, SessionEventArgs args)
        {
            pSessionType Session = (pSessionType)args.Session;

            if (Session != null)
            {
                ClearSession(Session);
            }
        }
        void ClearSession(pSessionType Session)
        {
            try
            {
                #region Lock TL
                lock (this.ThreadLocker)
                {
                    // Removing the entry gates all release work, so a repeated call for the same
                    // session does nothing more.
                    if (SessionsByID.TryRemove(Session.SessionID, out Session))
                    {
                        Interlocked.Decrement(ref _ConnectedSessions);

                        IDManager.FreeID(Session.SessionID);

                        int Offset;
                        if (BufferManagerOffsets.TryRemove(Session, out Offset))
                        {
                            BufferManager.FreeBlock(Offset);
                        }

                        // Disconnect handlers run before Dispose and, like connect handlers, run
                        // while ThreadLocker is held.
                        InvokeOnSessionDisconnect(Session);

                        // If Dispose raises OnDispose, it re-enters ClearSession on this thread.
                        // The lock is re-entrant and the entry is already gone, so nothing is
                        // released twice.
                        Session.Dispose();
                    }
                }
                #endregion Lock TL
            }
            catch (Exception ex)
            {
                SocketLog.Write(ex, "Error clearing session:");
            }
        }
        #endregion Sessions
        object ThreadLocker;
        #endregion Accepting and Finishing
        #region Events
        /// <summary>
        /// Fires the typed event first, then each handler added through the iListener interface,
        /// all with the same args object.
        /// </summary>
        void InvokeOnSessionConnect(pSessionType Session)
        {
            SessionEventArgs<pSessionType> args =
                new SessionEventArgs<pSessionType>(Session);
            if (OnSessionConnected != null)
            {
                OnSessionConnected(this, args);
            }
            for (int i = 0; i < OnSessionConnectedHandler.Count; i++)
            {
                OnSessionConnectedHandler[i](this, args);
            }
        }
        void InvokeOnSessionDisconnect(pSessionType Session)
        {
            SessionEventArgs<pSessionType> args =
                new SessionEventArgs<pSessionType>(Session);
            if (OnSessionDisconnected != null)
            {
                OnSessionDisconnected(this, args);
            }
            for (int i = 0; i < OnSessionDisconnectedHandler.Count; i++)
            {
                OnSessionDisconnectedHandler[i](this, args);
            }
        }
        #endregion Events
        #endregion Listening
    }
}

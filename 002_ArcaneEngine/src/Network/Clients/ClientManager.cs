/*
 * Keeps one client object per session id for a listener. The constructor subscribes to the
 * listener's connect and disconnect events. A connect asks the subclass to build a client, stores
 * it, finalizes it and raises OnClientConnected. A disconnect removes the client, raises
 * OnClientDisconnected, lets the subclass clear it and then disposes it.
 */
using System;
using System.Collections.Concurrent;
using Arcane.Engine.Network.Sessions;

namespace Arcane.Engine.Network.Clients
{
    public abstract class ClientManager<pClientType, pSessionType>
        where pClientType : iClient
        where pSessionType : iSession
    {
        public event EventHandler<ClientEventArgs<pClientType>> OnClientConnected;
        public event EventHandler<ClientEventArgs<pClientType>> OnClientDisconnected;

        /// <summary>
        /// Keyed by the session's SessionID; lookups from GetClientBySessionID read it without
        /// taking ThreadLocker.
        /// </summary>
        private ConcurrentDictionary<uint, pClientType> ClientsBySessionID;

        /// <summary>
        /// Create and remove both run under this lock, so the hooks and events for one session
        /// never interleave with another's.
        /// </summary>
        private object ThreadLocker;

        public iListener<pSessionType> Listener { get; private set; }
        public int ConnectedClients { get { return this.ClientsBySessionID.Count; } }

        protected ClientManager(iListener<pSessionType> Listener)
        {
            this.Listener = Listener;
            this.ClientsBySessionID = new ConcurrentDictionary<uint, pClientType>();
            this.ThreadLocker = new object();

            // Session 연결/ 연결해제 이벤트 등록
            Listener.OnSessionConnected += On_Listener_SessionConnected;
            Listener.OnSessionDisconnected += On_Listener_SessionDisconnected;
        }

        void On_Listener_SessionConnected(object sender, Sessions.SessionEventArgs<pSessionType> args)
        {
            this.CreateClient(args.Session);
        }

        void On_Listener_SessionDisconnected(object sender, Sessions.SessionEventArgs<pSessionType> args)
        {
            this.RemoveClient(args.Session);
        }

        /// <summary>
        /// Returning false makes CreateClient close the session and store nothing.
        /// </summary>
        protected abstract bool CreateClientObject(pSessionType Session, out pClientType Client);

        /// <summary>
        /// Called under the lock only after the client is in the map, so lookups by session id
        /// already find it.
        /// </summary>
        protected abstract void FinalizeClient(pClientType Client);

        /// <summary>
        /// Called after OnClientDisconnected and before the client is disposed.
        /// </summary>
        protected abstract void ClearClient(pClientType Client);

        public bool GetClientBySessionID(uint SessionID, out pClientType Client)
        {
            return this.ClientsBySessionID.TryGetValue(SessionID, out Client);
        }

        private void CreateClient(pSessionType Session)
        {
            pClientType Client;

            lock (this.ThreadLocker)
            {
                if (!this.CreateClientObject(Session, out Client))
                {
                    Session.Close();
                    return;
                }

                // If the session id is already present, the new client is not stored,
                // FinalizeClient is not called and no connect event is raised.
                if (this.ClientsBySessionID.TryAdd(Session.SessionID, Client))
                {
                    this.FinalizeClient(Client);

                    if (this.OnClientConnected != null)
                    {
                        ClientEventArgs<pClientType> Args = new ClientEventArgs<pClientType>(Client);
                        this.OnClientConnected(this, Args);
                    }
                }
            }
        }

        private void RemoveClient(pSessionType Session)
        {
            pClientType Client;

            lock (this.ThreadLocker)
            {
                // A session with no stored client, such as one that CreateClientObject rejected,
                // is ignored here.
                if (this.ClientsBySessionID.TryRemove(Session.SessionID, out Client))
                {
                    // The event fires before ClearClient and Dispose, so handlers still see a live
                    // client.
                    if (this.OnClientDisconnected != null)
                    {
                        ClientEventArgs<pClientType> Args = new ClientEventArgs<pClientType>(Client);
                        this.OnClientDisconnected(this, Args);
                    }

                    this.ClearClient(Client);
                    Client.Dispose();
                }
            }
        }
    }
}

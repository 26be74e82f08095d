/*
 * Models one configured world server on the auth side: its config, its reported status and the
 * current internal connection. A world server connection is bound through SetClient, after which
 * Send forwards packets to it and IsConnected and IsReady reflect its liveness. SendWorldIP tells
 * a game client the world's status, public address and an optional session ID.
 */
using System;
using Arcane.Auth.Network;
using Arcane.Engine.Game.Worlds;
using Arcane.Engine.Network.Clients;
using Arcane.Engine.Network.Config;
using Arcane.Engine.Network.Packets;

namespace Arcane.Auth.Game.Worlds
{
    public sealed class World : iWorld
    {
        private WorldClient Client;

        public WorldConfig Config
        {
            get;
            private set;
        }

        public WorldStatus Status
        {
            get;
            set;
        }

        WorldStatus iWorld.Status
        {
            get { return this.Status; }
        }

        public Boolean IsConnected
        {
            get { return this.Client != null && !this.Client.IsDisposed; }
        }

        private Boolean _IsReady;
        public Boolean IsReady
        {
            // Readiness also requires a live connection, so a disposed connection makes IsReady
            // false without resetting the flag.
            get { return this.IsConnected && this._IsReady; }
            set { this._IsReady = value; }
        }

        Boolean iWorld.IsReady
        {
            get { return this.IsReady; }
        }

        private Object ThreadLocker;
        public World(WorldConfig Config)
        {
            this.Config = Config;
            this.Status = WorldStatus.Offline;

            this.ThreadLocker = new Object();
        }

        public void SetClient(WorldClient NewClient)
        {
            lock (this.ThreadLocker)
            {
                // A replaced connection is disposed first; the world then starts over as not ready
                // and Initializing until the new server sends ServerReady.
                if (this.Client != null)
                    this.Client.Dispose();

                this.IsReady = false;
                this.Status = WorldStatus.Initializing;

                this.Client = NewClient;
                this.Client.World = this;
                this.Client.OnDispose += On_WorldClient_Dispose;
            }
            GameLog.Write(GameLogType.World, "World connected. Assigned ID '{0}'.", this.Config.WorldID);
        }

        private void On_WorldClient_Dispose(Object sender, ClientEventArgs<WorldClient> args)
        {
            // A disconnect is only logged; Status and the ready flag keep their values, while
            // IsConnected turns false through the disposed check.
            if (args.Client.IsAuthenticated)
                GameLog.Write(GameLogType.World, "World disconnected (ID: '{0}').", this.Config.WorldID);
        }

        public void Send(iPacket Packet)
        {
            // Packets sent while no server is connected are dropped.
            if (this.IsConnected)
                this.Client.Send(Packet);
        }

        public void SendWorldIP(GameClient Client, WorldStatus? Status = null, Int64? AccountID = null)
        {
            WorldStatus WorldStatus = Status ?? this.Status;
            // Without an account ID the session ID is 0, as when WorldManager sends only the
            // status of a world that is not open.
            Int64 LoginSessionID = AccountID ?? 0;
            using (GamePacket Packet = new GamePacket(GameOpCode.Server.H3.WorldServerIP))
            {
                Packet.WriteByte((Byte)WorldStatus);
                Packet.WriteString(this.Config.Game.IP, 16);
                Packet.WriteUInt16(this.Config.Game.Port);
                Packet.WriteInt64(LoginSessionID);
                Packet.WriteNulls(56);

                Client.Send(Packet);
            }
        }
    }
}

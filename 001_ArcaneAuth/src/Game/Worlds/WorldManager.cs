/*
 * Keeps the configured worlds and drives world selection. At engine start it builds one World per
 * configured entry, indexed by ID, game port and internal port, and subscribes to logins so each
 * logged-in client receives the world list. A world server that connects gets the first configured
 * world with no live connection; it then reports ready and later status changes. When a player
 * selects a world, an open status (Low, Medium, High) starts a transfer, while any other status
 * only sends the world's status and address back.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using Arcane.Auth.Game.Authentication;
using Arcane.Auth.Game.Transfers;

namespace Arcane.Auth.Game.Worlds
{
    using System;
    using System.Linq;
    using Arcane.Auth.Network;
    using Arcane.Engine;
    using Arcane.Engine.Game.Worlds;
    using Arcane.Engine.Network;
    using Arcane.Engine.Network.Clients;
    using Arcane.Engine.Network.Config;
    using Arcane.Engine.Network.Packets;

    public static class WorldManager
    {
        private static ConcurrentDictionary<Byte, iWorld> WorldsByID;
        private static ConcurrentDictionary<UInt16, iWorld> WorldsByGamePort;
        private static ConcurrentDictionary<UInt16, iWorld> WorldsByInternalPort;

        /// <summary>
        /// Keeps configuration order, which sets both the order of the list sent to clients and
        /// which world a connecting server is assigned.
        /// </summary>
        private static List<iWorld> WorldList;

        [GameStart(GameStartStep.EngineStart, 0)]
        public static void OnGameStart()
        {
            WorldsByID = new ConcurrentDictionary<Byte, iWorld>();
            WorldsByGamePort = new ConcurrentDictionary<UInt16, iWorld>();
            WorldsByInternalPort = new ConcurrentDictionary<UInt16, iWorld>();

            WorldList = new List<iWorld>();

            World TempWorld;
            foreach (WorldConfig Config in AuthEngine.ServerConfig.Worlds)
            {
                TempWorld = new World(Config);

                // Every ID, game port and internal port must be unique; the first duplicate
                // throws.
                if (!WorldsByID.TryAdd(Config.WorldID, TempWorld))
                    throw new InvalidOperationException(String.Format("Duplicate world id ({0}).", Config.WorldID));
                if (!WorldsByGamePort.TryAdd(Config.Game.Port, TempWorld))
                    throw new InvalidOperationException(String.Format("Duplicate world game port ({0}).", Config.Game.Port));
                if (!WorldsByInternalPort.TryAdd(Config.Internal.Port, TempWorld))
                    throw new InvalidOperationException(String.Format("Duplicate world internal port ({0}).", Config.Internal.Port));

                WorldList.Add(TempWorld);
            }
            GameLog.Write(GameLogType.ServerInformation, "Awaiting {0} worlds.{1}", WorldList.Count, Environment.NewLine);

            // Subscribed after the lists are filled, since the login handler sends the world list
            // built from WorldList.
            LoginManager.OnClientLogin += On_LoginManager_ClientLogin;
        }

        private static void On_LoginManager_ClientLogin(Object sender, ClientEventArgs<GameClient> args)
        {
            SendWorldList(args.Client, false);
        }

        private static void SendWorldList(GameClient Client, Boolean IsReSend)
        {
            using (GamePacket Response = new GamePacket(IsReSend ? GameOpCode.Server.H3.WorldlistResend : GameOpCode.Server.H3.WorldlistNew))
            {
                // The count is written as a single byte, followed per world by its ID, an empty
                // name field of length 16 and its status byte; with two worlds the body is 2, then
                // ID, name, status twice.
                Response.WriteByte((Byte)WorldManager.WorldList.Count);
                for (Int32 i = 0; i < WorldManager.WorldList.Count; i++)
                {
                    iWorld World = WorldManager.WorldList[i];

                    Response.WriteByte(World.Config.WorldID);
                    Response.WriteString("", 16);
                    Response.WriteByte((Byte)World.Status);
                }
                Client.Send(Response);
            }
        }

        [GamePacketHandler(GameOpCode.Client.H3.WorldReRequest)]
        public static void On_GameClient_WorldReRequest(GameClient Client, iPacket Packet)
        {
            if (!Client.IsLoggedIn)
            {
                Client.Dispose();
                return;
            }

            WorldManager.SendWorldList(Client, true);
        }

        [GamePacketHandler(GameOpCode.Client.H3.WorldSelect)]
        public static void On_GameClient_WorldSelect(GameClient Client, iPacket Packet)
        {
            Byte WorldID;

            if (!Client.IsLoggedIn || !Packet.ReadByte(out WorldID))
            {
                Client.Dispose();
                return;
            }

            iWorld World;

            //  World with that ID doesn't exist, or something is wrong with it.
            if (!WorldManager.WorldsByID.TryGetValue(WorldID, out World))
            {
                // An ID that is not configured gets CouldNotConnect without being disconnected.
                Engine.Network.Helpers.SH4Helpers.SendConnectError(Client, Engine.Game.GameConnectError.CouldNotConnect);
                return;
            }

            switch (World.Status)
            {
                case WorldStatus.Low:
                case WorldStatus.Medium:
                case WorldStatus.High:
                    {
                        // Only these statuses open a transfer; a false result covers both a lost
                        // race and an exception inside GenerateTransfer.
                        if (!WorldTransferManager.GenerateTransfer(Client, World as World))
                            Engine.Network.Helpers.SH4Helpers.SendConnectError(Client, Engine.Game.GameConnectError.CouldNotConnect);
                        break;
                    }
                // For example a world in Maintenance sends WorldServerIP with status Maintenance
                // and session ID 0, so the client is told the status without any transfer.
                case WorldStatus.Offline:
                case WorldStatus.Initializing:
                case WorldStatus.Loading:
                case WorldStatus.Ready:
                case WorldStatus.Hidden:
                case WorldStatus.Maintenance:
                default:
                    {
                        (World as World).SendWorldIP(Client);
                        break;
                    }
            }
        }

        [WorldPacketHandler(Engine.Network.InternalOpCode.World.H1.Authenticate)]
        public static void On_WorldClient_Authenticate(WorldClient Client, iPacket Packet)
        {
            using (WorldPacket Response = new WorldPacket(Engine.Network.InternalOpCode.Auth.H1.AuthenticationResponse))
            {
                // The lock serializes world server logins so two connections cannot claim the same
                // free world.
                lock (WorldManager.WorldList)
                {
                    // For configured IDs 1 and 2 with world 1 already connected, the new server is
                    // given world 2; when all are connected it gets false.
                    iWorld Available = WorldManager.WorldList.Find(w => !w.IsConnected);

                    if (Available == null)
                        Response.WriteBool(false);
                    else
                    {
                        // SetClient binds the connection before the reply is sent, so the world is
                        // already Initializing when the server reads its ID.
                        Response.WriteBool(true);
                        Response.WriteByte(Available.Config.WorldID);

                        (Available as World).SetClient(Client);
                    }
                }
                Client.Send(Response);
            }
        }

        [WorldPacketHandler(Engine.Network.InternalOpCode.World.H1.ServerReady)]
        public static void On_WorldClient_ServerReady(WorldClient Client, iPacket Packet)
        {
            if (!Client.IsAuthenticated)
            {
                Client.Dispose();
                return;
            }

            // Setting the status to Low makes the world selectable, since Low is one of the three
            // statuses that start a transfer.
            Client.World.IsReady = true;
            Client.World.Status = WorldStatus.Low;
        }

        [WorldPacketHandler(Engine.Network.InternalOpCode.World.H1.UpdateWorldStatus)]
        public static void On_WorldClient_UpdateWorldStatus(WorldClient Client, iPacket Packet)
        {
            Byte WorldStatus;
            if (!Client.IsAuthenticated || !Packet.ReadByte(out WorldStatus))
            {
                Client.Dispose();
                return;
            }

            // The byte is cast straight to WorldStatus; values outside Low, Medium and High,
            // including undefined ones, fall to WorldSelect's default branch.
            Client.World.Status = (Engine.Game.Worlds.WorldStatus)WorldStatus;
        }
    }
}

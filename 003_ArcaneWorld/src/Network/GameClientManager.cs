/*
 * Creates and retires game client objects for sessions accepted by GameListener. Each new client
 * takes an object ID from a pool of 50000, and creation fails once the pool is empty. Finalizing
 * hooks the client into the packet manager, then starts its session and sends the XOR position.
 * Clearing unhooks it and returns its ID to the pool.
 */
using System.Collections.Concurrent;
using Arcane.Engine.Network;
using Arcane.Engine.Network.Clients;
using Arcane.Engine.Network.Packets;

namespace Arcane.World.Network
{
    public sealed class GameClientManager : ClientManager<GameClient, GameSession>
    {
        public static PacketManager PacketManager { get; private set; }
        public static GameClientManager  Instance { get; private set; }

        private ConcurrentQueue<ushort> AvailableObjectIDs;

        /// <summary>
        /// Same start step as GameListener but with 1 where it has 0; this method reads
        /// GameListener.Instance.
        /// </summary>
        [GameStart(GameStartStep.PacketHandlers, 1)]
        public static void OnGameStart()
        {
            Instance      = new GameClientManager(GameListener.Instance);
            PacketManager = new PacketManager(typeof(GamePacketHandler).Name, 30);
        }

        private GameClientManager(iListener<GameSession> Listener) : base(Listener)
        {
            AvailableObjectIDs = new ConcurrentQueue<ushort>();
            // IDs 0 through 49999, so at most 50000 clients hold an ID at once.
            for (ushort ID = ushort.MinValue; ID < 50000; ID++)
                AvailableObjectIDs.Enqueue(ID);
        }

        protected override bool CreateClientObject(GameSession Session, out GameClient Client)
        {
            Client = null;

            ushort ObjectID;
            if (! AvailableObjectIDs.TryDequeue(out ObjectID))
            {
                GameLog.Write(GameLogType.Error, "Game client object ID overflow!");
                return false;
            }

            GameClient pGameClient = new GameClient(Session);
            pGameClient.ObjectID = ObjectID;
            
            Client = pGameClient;
            return true;
        }

        protected override void FinalizeClient(GameClient Client)
        {
            // Packet handling is attached before the session starts reading.
            PacketManager.HandleClient(Client);
            Client.Session.Start();
            Client.Session.SendXorPosition();
        }

        protected override void ClearClient(GameClient Client)
        {
            PacketManager.RevokeClient(Client);
            // The ID goes to the back of the queue and is reused only after the other free IDs.
            AvailableObjectIDs.Enqueue(Client.ObjectID);
        }
    }
}

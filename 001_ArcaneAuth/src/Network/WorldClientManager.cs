using Arcane.Engine.Network;
using Arcane.Engine.Network.Clients;
using Arcane.Engine.Network.Packets;

namespace Arcane.Auth.Network
{
    /// <summary>
    /// Accepts internal world server connections and routes their packets to WorldPacketHandler
    /// types.
    /// </summary>
    public sealed class WorldClientManager : ClientManager<WorldClient, WorldSession>
    {
        #region Static Variables
        public static PacketManager PacketManager { get; private set; }

        public static WorldClientManager Instance { get; private set; }
        #endregion

        #region Static functions

        /// <summary>
        /// Prepares the WorldClient class for execution.
        /// </summary>
        [GameStart(GameStartStep.Initialization, 1)]
        public static void OnGameStart()
        {
            // WorldListener's step is ordered 0, ahead of this step's 1, so its Instance is
            // already set.
            Instance = new WorldClientManager(WorldListener.Instance);
            // Handlers are looked up by the handler type's name.
            PacketManager = new PacketManager(typeof(WorldPacketHandler).Name, 30);
        }

        #endregion

        #region Constructors

        /// <summary>Initializes a new instance of the <see cref="ClientManager{TClient, TSession}" /> class.</summary>
        /// <param name="Listener">The listener.</param>
        private WorldClientManager(iListener<WorldSession> Listener) : base(Listener)
        { }

        #endregion

        #region Element creation

        /// <summary>Creates the client.</summary>
        /// <param name="Session">The session.</param>
        /// <param name="Client">The client.</param>
        /// <returns>
        /// <c>true</c> if the creation was successful, <c>false</c> otherwise.
        /// </returns>
        protected override bool CreateClientObject(WorldSession Session, out WorldClient Client)
        {
            // Construction cannot fail, so this always returns true.
            Client = new WorldClient(Session);

            return true;
        }

        protected override void FinalizeClient(WorldClient Client)
        {
            // Handlers are bound before Start so early packets are routed.
            PacketManager.HandleClient(Client);

            // Unlike player sessions, no encryption offset is sent to world servers.
            Client.Session.Start();
        }

        protected override void ClearClient(WorldClient Client)
        {
            PacketManager.RevokeClient(Client);
        }

        #endregion
    }
}

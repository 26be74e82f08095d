using Arcane.Engine.Config;
using Arcane.Engine.Network;
using Arcane.Engine.Network.Clients;
using Arcane.Engine.Network.Packets;

namespace Arcane.Auth.Network
{
    /// <summary>
    /// Accepts player connections from GameListener, wraps each session in a GameClient and routes
    /// its packets to GamePacketHandler types.
    /// </summary>
    public sealed class GameClientManager : ClientManager<GameClient, GameSession>
    {
        #region Static Variables
        public static PacketManager PacketManager { get; private set; }

        public static GameClientManager Instance { get; private set; }
        #endregion

        #region Static functions

        /// <summary>
        /// Prepares the GameClient class for execution.
        /// </summary>
        [GameStart(GameStartStep.Initialization, 1)]
        public static void OnGameStart()
        {
            // GameListener's Initialization step is ordered 0, ahead of this step's 1, so Instance
            // is already set here.
            Instance = new GameClientManager(GameListener.Instance);
            // The handler type's name selects the handlers to load; 30 is passed as given.
            PacketManager = new PacketManager(typeof(GamePacketHandler).Name, 30);
        }

        #endregion

        #region Constructors

        /// <summary>Initializes a new instance of the <see cref="ClientManager{TClient, TSession}" /> class.</summary>
        /// <param name="Listener">The listener.</param>
        private GameClientManager(iListener<GameSession> Listener) : base(Listener)
        { }

        #endregion

        #region Element creation

        /// <summary>Creates the client.</summary>
        /// <param name="Session">The session.</param>
        /// <param name="Client">The client.</param>
        /// <returns>
        /// <c>true</c> if the creation was successful, <c>false</c> otherwise.
        /// </returns>
        protected override bool CreateClientObject(GameSession Session, out GameClient Client)
        {
            // Construction cannot fail here, so the method always reports success.
            Client = new GameClient(Session);

            return true;
        }

        protected override void FinalizeClient(GameClient Client)
        {
            // Handlers are bound before the session starts, so no packet arrives without a route.
            PacketManager.HandleClient(Client);

            Client.Session.Start();
            // The encryption offset is sent only after Start, so a player session is running when
            // it goes out.
            Client.Session.SendXorPosition();
        }

        protected override void ClearClient(GameClient Client)
        {
            PacketManager.RevokeClient(Client);
        }

        #endregion
    }
}

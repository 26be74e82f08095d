/*
 * Creates the single listener for internal world-server connections. It is configured from
 * AuthServer.Internal and yields WorldSession objects.
 */
using Arcane.Engine.Config;
using Arcane.Engine.Network;
using Arcane.Engine.Network.Packets;

namespace Arcane.Auth.Network
{
    public sealed class WorldListener : ListenerBase<WorldSession, ArcanePacketParser>
    {
        #region Static Variables
        public static WorldListener Instance { get; private set; }
        #endregion

        #region Static functions
        [GameStart(GameStartStep.Initialization, 0)]
        public static void OnGameStart()
        {
            // WorldClientManager.OnGameStart, tagged step 1, hands Instance to its constructor, so
            // Instance must be set before it.
            Instance = new WorldListener();
            Instance.Setup(AuthEngine.ServerConfig.AuthServer.Internal);
        }

        #endregion

        protected override void FinalizeSession(WorldSession Session)
        { }
    }
}

/*
 * Creates the single listener for game client connections. It is configured from the
 * AuthServer.Game section of the server config and yields GameSession objects whose packets are
 * parsed by ArcanePacketParser.
 */
using System;
using Arcane.Engine.Config;
using Arcane.Engine.Network;
using Arcane.Engine.Network.Packets;

namespace Arcane.Auth.Network
{
    public sealed class GameListener : ListenerBase<GameSession, ArcanePacketParser>
    {
        #region Static Variables
        public static GameListener Instance { get; private set; }
        #endregion

        #region Static functions

        [GameStart(GameStartStep.Initialization, 0)]
        public static void OnGameStart()
        {
            GameLog.Write(GameLogType.Status, "Initializing listener...");
            // GameClientManager.OnGameStart, tagged step 1, passes Instance to its base
            // constructor, so Instance must be set here first.
            Instance = new GameListener();
            Instance.Setup(AuthEngine.ServerConfig.AuthServer.Game);
            GameLog.Write(GameLogType.Status, "Listener successfully setup.{0}", Environment.NewLine);
        }

        #endregion

        protected override void FinalizeSession(GameSession Session)
        { }
    }
}

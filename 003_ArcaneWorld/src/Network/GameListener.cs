/*
 * Listener for game client connections, parsing with ArcanePacketParser. It is created and set up
 * from the world's game config at the packet-handler start step, and GameClientManager then wraps
 * it. Sessions get no extra setup here.
 */
using System;
using Arcane.Engine.Network;
using Arcane.Engine.Network.Config;
using Arcane.Engine.Network.Packets;
using Arcane.Engine.Tools;

namespace Arcane.World.Network
{
    public sealed class GameListener : ListenerBase<GameSession, ArcanePacketParser>
    {
        public static GameListener Instance { get; private set; }

        [GameStart(GameStartStep.PacketHandlers, 0)]
        public static void OnGameStart()
        {
            GameLog.Write(GameLogType.Information, "Initializing listener...");
            Instance = new GameListener();
            Instance.Setup(WorldManager.Instance.Config.Game);
            GameLog.Write(GameLogType.Information, "Listener successfully setup.{0}", Environment.NewLine);
        }

        protected override void FinalizeSession(GameSession Session)
        {
        }
    }
}

/*
 * Connected game client typed to the world server's Character and GameSession; its disposal adds
 * nothing to the base cleanup.
 */
using Arcane.Engine.Network.Clients;
using Arcane.World.Game.Characters;

namespace Arcane.World.Network
{
    public sealed class GameClient : InGameClient<Character, GameClient, GameSession>
    {
        public GameClient(GameSession Session) : base(Session)
        {
        }

        protected override void DisposeInternal()
        {
            base.DisposeInternal();
        }
    }
}

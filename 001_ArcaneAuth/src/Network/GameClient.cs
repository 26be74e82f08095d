/*
 * Auth server game client bound to a GameSession; its dispose step defers entirely to the base
 * class, and handlers use its flags, account and world.
 */
using Arcane.Auth.Game.Authentication;
using Arcane.Auth.Game.Worlds;
using Arcane.Engine.Game.Accounts;
using Arcane.Engine.Network.Clients;

namespace Arcane.Auth.Network
{
    public sealed class GameClient : GameClientBase<GameClient, GameSession>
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

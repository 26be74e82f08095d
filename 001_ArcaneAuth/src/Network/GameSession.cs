/*
 * Session type for game client connections, shared by GameListener and GameClientManager; it adds
 * nothing to FiestaSession.
 */
using Arcane.Engine;
using Arcane.Engine.Config;
using Arcane.Engine.Network;
using Arcane.Engine.Network.Packets;
using Arcane.Engine.Network.Sessions;

namespace Arcane.Auth.Network
{
    public sealed class GameSession : FiestaSession<GameSession>
    {
        public GameSession()
        { }
    }
}

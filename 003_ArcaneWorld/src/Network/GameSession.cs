/*
 * Session type for game clients, using the session base unchanged.
 */
using Arcane.Engine.Network.Sessions;

namespace Arcane.World.Network
{
    public sealed class GameSession : FiestaSession<GameSession>
    {
    }
}

/*
 * Session type for the auth server link, using the internal-session base unchanged.
 */
using Arcane.Engine.Network.Sessions;

namespace Arcane.World.Network
{
    public sealed class AuthSession : InternalSession<AuthSession>
    {
    }
}

/*
 * Session type for internal world-server links, used by WorldListener and WorldClientManager; it
 * adds nothing to InternalSession.
 */
using Arcane.Engine.Network;
using Arcane.Engine.Network.Packets;
using Arcane.Engine.Network.Sessions;

namespace Arcane.Auth.Network
{
    public sealed class WorldSession : InternalSession<WorldSession>
    {
        public WorldSession()
        { }
    }
}

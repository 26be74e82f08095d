/*
 * Client object for the connection from the auth server; its disposal adds nothing to the base
 * class cleanup.
 */
using Arcane.Engine.Network.Clients;

namespace Arcane.World.Network
{
    public sealed class AuthClient : ClientBase<AuthClient, AuthSession>
    {
        public AuthClient(AuthSession Session) : base(Session)
        {
        }

        protected override void DisposeInternal()
        {
            base.DisposeInternal();
        }
    }
}

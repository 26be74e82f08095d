using System;
using Arcane.Auth.Game.Worlds;
using Arcane.Engine.Network;
using Arcane.Engine.Network.Clients;
using Arcane.Engine.Network.Sessions;

namespace Arcane.Auth.Network
{
    /// <summary>
    /// Connection from an internal world server, tied to a World once that server has identified
    /// itself.
    /// </summary>
    public sealed class WorldClient : ClientBase<WorldClient, WorldSession>
    {
        #region Elements

        /// <summary>
        /// Gets or sets the world.
        /// </summary>
        /// <value>The world.</value>
        public World World { get; set; }

        /// <summary>
        /// Derived from World rather than stored, so clearing World also clears authentication.
        /// </summary>
        public Boolean IsAuthenticated { get { return this.World != null; } }
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="WorldClient"/> class.
        /// </summary>
        /// <param name="Session">The session.</param>
        public WorldClient(WorldSession Session) : base(Session)
        { }

        #endregion

        #region Disposal

        /// <summary>
        /// Called when the object is being destroyed internally.
        /// </summary>
        protected override void DisposeInternal()
        {
            // Clearing World before base disposal leaves IsAuthenticated false during and after
            // teardown.
            this.World = null;

            base.DisposeInternal();
        }

        #endregion
    }
}

using System.Collections.Generic;

namespace Arcane.Engine.Network.Config
{
    /// <summary>
    /// Represents an Arcane server configuration.
    /// Used to setup servers.
    /// </summary>
    public sealed class ServerConfig
    {
        /// <summary>
        /// The config for our auth listener.
        /// </summary>
        public ListenerHolder AuthServer { get; set; }
        /// <summary>
        /// A list of our worlds.
        /// Holds Channels which are used as our Zone listeners.
        /// </summary>
        public List<WorldConfig> Worlds { get; set; }
    }
    /// <summary>
    /// Represents a world configured in an Arcane server.
    /// Used to setup servers.
    /// </summary>
    public sealed class WorldConfig : ListenerHolder
    {
        /// <summary>
        /// An unsigned 8-bit integer, our world's indentifier.
        /// Each world should have a unique WorldID.
        /// (0-255)
        /// </summary>
        public byte WorldID { get; set; }
        /// <summary>
        /// A list of channels that this world has.
        /// Channels represent listeners that client
        /// can connect to and play the game.
        /// </summary>
        public List<ZoneConfig> Zones { get; set; }
    }
    /// <summary>
    /// Represents a channel configured in an Arcane world.
    /// Used to setup servers.
    /// </summary>
    public sealed class ZoneConfig : ListenerHolder
    {
    }
}

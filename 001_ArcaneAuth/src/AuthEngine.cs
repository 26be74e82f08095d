/*
 * Boots the authentication server: Main creates the single AuthEngine, builds its engine
 * configuration from XML files and starts it. LoadConfig reads AuthConfig.xml from the start
 * directory, then the server, engine and game files that AuthConfig points to, and copies its
 * database and service settings into the engine configuration. The loaded AuthConfig and
 * ServerConfig stay in static properties that other code reads, such as WorldManager reading the
 * world list.
 */
using System.Xml.Serialization;
using Arcane.Auth.Config;
using Arcane.Auth.Game.Worlds;
using Arcane.Engine;
using Arcane.Engine.Config;
using Arcane.Engine.Network.Config;
using Arcane.Engine.Tools;

namespace Arcane.Auth
{
    public sealed class AuthEngine : GameEngine
    {
        private static void Main()
        {
            // Instance must be assigned before LoadConfig runs as the Setup argument, because
            // LoadConfig reads Instance.StartDirectory.
            Instance = new AuthEngine();
            Instance.Setup(LoadConfig());
            Instance.Start();
        }

        public AuthEngine() : base()
        {
        }

        private static iEngineConfig LoadConfig()
        {
            AuthEngine.AuthConfig = SerializationHelper.LoadFile<AuthConfig>(AuthEngine.Instance.StartDirectory + "AuthConfig.xml");
            AuthEngine.ServerConfig = SerializationHelper.LoadFile<ServerConfig>(AuthConfig.ServerConfig);

            EngineConfig Config = SerializationHelper.LoadFile<EngineConfig>(AuthConfig.EngineConfig);
            Config.Database = AuthConfig.Database;
            Config.Service = AuthConfig.Service;
            Config.Game = SerializationHelper.LoadFile<Arcane.Engine.Config.GameConfig>(AuthConfig.GameConfig);
            Config.Data = new DataConfig();

            return Config;
        }

        public new static AuthConfig AuthConfig
        {
            get;
            private set;
        }

        public new static ServerConfig ServerConfig
        {
            get;
            private set;
        }

        public new static AuthEngine Instance
        {
            get;
            private set;
        }
    }
}

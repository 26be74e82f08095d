/*
 * Entry point of the world server. Main creates the engine, builds its config and starts it. The
 * config is assembled from WorldConfig.xml and the server, engine and game files it points to. The
 * world file's database and service sections replace those from the engine file, and map, item and
 * character data loading is switched on.
 */
using Arcane.Engine;
using Arcane.Engine.Config;
using Arcane.Engine.Network.Config;
using Arcane.Engine.Tools;
using Arcane.World.Config;
using WorldConfig = Arcane.World.Config.WorldConfig;

namespace Arcane.World
{
    public sealed class WorldEngine : GameEngine
    {
        public static WorldConfig WorldConfig { get; private set; }
        public static ServerConfig ServerConfig { get; private set; }
        public static WorldEngine  Instance { get; private set; }
        
        private static void Main()
        {
            // Must come first: LoadConfig reads Instance.StartDirectory.
            Instance = new WorldEngine();
            Instance.Setup(LoadConfig());
            Instance.Start();
        }
        
        private static iEngineConfig LoadConfig()
        {
            WorldConfig  = SerializationHelper.LoadFile<WorldConfig>(Instance.StartDirectory + "WorldConfig.xml");
            ServerConfig = SerializationHelper.LoadFile<ServerConfig>(WorldConfig.ServerConfig);
            var EngineConfig = SerializationHelper.LoadFile<EngineConfig>(WorldConfig.EngineConfig);
            
            // Values from WorldConfig.xml override any database and service settings in the engine
            // config file.
            EngineConfig.Database = WorldConfig.Database;
            EngineConfig.Service  = WorldConfig.Service;
            EngineConfig.Game     = SerializationHelper.LoadFile<GameConfig>(WorldConfig.GameConfig);
            EngineConfig.Data     = new DataConfig()
            {
                LoadMapData       = true,
                LoadItemData      = true,
                LoadCharacterData = true
            };

            return EngineConfig;
        }
    }
}

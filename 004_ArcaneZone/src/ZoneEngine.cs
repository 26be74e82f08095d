/*
 * Starts the zone server: Main creates the single engine instance, builds an engine configuration
 * from ZoneConfig.xml and the files it names, hands it to Setup and then calls Start. The loaded
 * zone and server settings stay in static properties for later reads.
 */
#region

using Arcane.Engine;
using Arcane.Engine.Config;
using Arcane.Engine.Network.Config;
using Arcane.Engine.Tools;
using Arcane.Zone.Config;
using ZoneConfig = Arcane.Zone.Config.ZoneConfig;

#endregion

namespace Arcane.Zone
{
    public sealed class ZoneEngine : GameEngine
    {
        #region Properties
        /// <summary>
        /// Assigned only in LoadConfig, so it is null until Main has reached that call.
        /// </summary>
        public static ZoneConfig ZoneConfig { get; private set; }
        public static ServerConfig ServerConfig { get; private set; }

        public static ZoneEngine Instance { get; private set; }

        #endregion

        #region Methods

        private static void Main()
        {
            Instance = new ZoneEngine();
            // Instance must be assigned first, because LoadConfig reads Instance.StartDirectory.
            Instance.Setup(LoadConfig());
            Instance.Start();
        }

        private static iEngineConfig LoadConfig()
        {
            // The paths in this file are resolved by the ZoneConfig setters, so the next loads
            // receive the resolved paths.
            ZoneConfig = SerializationHelper.LoadFile<ZoneConfig>(Instance.StartDirectory + "ZoneConfig.xml");
            ServerConfig = SerializationHelper.LoadFile<ServerConfig>(ZoneConfig.ServerConfig);

            var engine = SerializationHelper.LoadFile<EngineConfig>(ZoneConfig.EngineConfig);
            engine.Database = ZoneConfig.Database;
            engine.Service = ZoneConfig.Service;
            engine.Game = SerializationHelper.LoadFile<GameConfig>(ZoneConfig.GameConfig);
            // Data settings are built in code rather than loaded, and all three load flags are set
            // to true.
            engine.Data = new DataConfig
                              {
                                  LoadMapData = true,
                                  LoadItemData = true,
                                  LoadCharacterData = true
                              };

            return engine;
        }

        #endregion
    }
}

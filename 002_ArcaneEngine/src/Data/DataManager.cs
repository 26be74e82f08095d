using Arcane.Engine.Data.Characters;
using Arcane.Engine.Data.Items;
using Arcane.Engine.Data.Maps;

namespace Arcane.Engine.Data
{
    /// <summary>
    /// This is the static management of the data provided with the client.
    /// It is not plugable but only initialized by the engine itself hence the name
    /// static at the top of the class which means data exists in one state always;
    /// </summary>
    public static class DataManager
    {
        #region Variables
        /// <summary>
        /// DataDirectory is the path to the Data folder which should contains the
        /// Shinefiles and World folder with .rsd and .tot files.
        /// </summary>
        public static string DataDirectory { get; private set; }

        /// <summary>
        /// WorldDirectory is the path to the world data files which contains .rsd and .tot files.
        /// </summary>
        public static string WorldDirectory { get; private set; }
        #endregion

        #region Functions
        #region [Internal functions]
        internal static void Initialize()
        {
            // The configured path is escaped with a backslash so the file names appended later
            // join onto it directly.
            DataDirectory = GameEngine.InternalInstance.Config.Game.GameData.ToEscapedString("\\");
            WorldDirectory = DataDirectory + @"World\";

            var Config = GameEngine.InternalInstance.Config.Data;
            // Item data is loaded after map data and before character data; item loading must
            // finish before anything that looks items up by id or index.
            if (Config.LoadMapData)
                MapDataProvider.Initialize();

            if (Config.LoadItemData)
                ItemDataProvider.Initialize();

            if (Config.LoadCharacterData)
            {
                // Both steps run in this order and only together; the second is never called
                // without the first.
                CharacterDataProvider.Initialize();
                CharacterDataProvider.InitializeDefaultCharacterData();
            }
        }
        #endregion
        #endregion
    }
}

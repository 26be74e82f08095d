using Arcane.Engine.IO;

namespace Arcane.Engine.Data.Maps
{
    /// <summary>
    /// This is the information of a map as it is provided from the client.
    /// </summary>
    public sealed class MapInfo
    {
        #region Variables
        /// <summary>
        /// The ID of the map.
        /// </summary>
        public ushort ID { get; private set; }

        /// <summary>
        /// The index name of the map, which the fields, the default character data and the
        /// characters' map refer to.
        /// </summary>
        public string Index { get; private set; }

        /// <summary>
        /// Defines the map is a kingdom map, which is not started as a normal map.
        /// </summary>
        public bool IsKingdomMap { get; private set; }
        #endregion

        #region Constructors
        /// <summary>
        /// This is the constructor for MapInfo which is called only from the MapDataProvider class while it is loading.
        /// </summary>
        /// <param name="reader">The SHNReader instance of the MapInfo.shn file to be read.</param>
        public MapInfo(SHNReader reader)
        {
            ID = reader.GetUInt16("ID");
            Index = reader.GetString("MapName");
            // Only a stored 1 marks a kingdom map.
            IsKingdomMap = reader.GetBoolFromByte("KingdomMap");
        }
        #endregion
    }
}

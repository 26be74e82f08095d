using System;
using System.Collections.Concurrent;
using Oblivion.Collections;

namespace Arcane.Engine.Data.Maps
{
    /// <summary>
    /// <para>Provides data relating to maps in-game.</para>
    /// </summary>
    public static class MapDataProvider
    {
        /// <summary>
        /// Internal collection of MapInfos by ID. Only contains maps that can be contained by a field.
        /// </summary>
        static ConcurrentDictionary<UInt16, MapInfo> MapInfosByID;

        /// <summary>
        /// Internal collection of MapInfos by index. Only contains maps that can be contained by a field.
        /// </summary>
        static ConcurrentDictionary<String, MapInfo> MapInfosByIndex;

        /// <summary>
        /// Internal collection of FieldInfos by Serial.
        /// </summary>
        static ConcurrentDictionary<UInt16, FieldInfo> FieldInfosBySerial;

        #region Get's / Set's / Properties (Public Structs ONLY)

        /// <summary>
        /// Gets/Sets a secure collection of FieldInfos for all fields in game.
        /// </summary>
        public static SecureCollection<FieldInfo> FieldInfos { get; private set; }

        /// <summary>
        /// Gets/Sets a secure collection of MapInfos for all maps in game.
        /// </summary>
        public static SecureCollection<MapInfo> MapInfos { get; private set; }

        #endregion

        /// <summary>
        /// Initialize the data from MapInfo.shn and field.txt.
        /// </summary>
        internal static void Initialize()
        {
            // Maps must load before fields, because field loading resolves each row's map through
            // MapInfosByIndex.
            EngineLog.Write(EngineLogType.Startup, "Initializing map data...");
            Int32 Warnings = 0;
            DateTime time = DateTime.Now;

            LoadMapInfos(ref Warnings);
            LoadFieldInfos(ref Warnings);

            TimeSpan totalTime = DateTime.Now - time;
            // Seconds and Milliseconds are TimeSpan components, not totals; 2.345 s prints as "2
            // secs. and 345ms.", and 0.120 s prints as "120ms.".
            EngineLog.Write(EngineLogType.Startup, "Map data initialized in {0}{1}ms. with {2} warnings.{3}", totalTime.Seconds > 0 ? String.Format("{0} secs. and ", totalTime.Seconds) : "", totalTime.Milliseconds, Warnings, Environment.NewLine);
        }

        /// <summary>
        /// Internal call for loading the MapInfo.shn.
        /// </summary>
        /// <param name="warnings">A reference to the warning count.</param>
        static void LoadMapInfos(ref Int32 warnings)
        {
            // Every collection is recreated here, so calling Initialize again replaces all
            // previously loaded maps rather than merging.
            MapInfos = new SecureCollection<MapInfo>();
            MapInfosByID = new ConcurrentDictionary<UInt16, MapInfo>();
            MapInfosByIndex = new ConcurrentDictionary<String, MapInfo>();

            using (Arcane.Engine.IO.SHNReader mapInfoShn = new IO.SHNReader(DataManager.DataDirectory + "MapInfo.shn"))
            {
                while (mapInfoShn.Read())
                {
                    MapInfo mapInfo = new MapInfo(mapInfoShn);
                    // On a duplicate ID the first row read wins and later rows are dropped.
                    if (!MapInfosByID.TryAdd(mapInfo.ID, mapInfo))
                    {
                        warnings++;
                        EngineLog.Write(EngineLogType.Warnings, "Duplicate map id found: " + mapInfo.ID);
                    }
                    else if (!MapInfosByIndex.TryAdd(mapInfo.Index, mapInfo))
                    {
                        warnings++;
                        EngineLog.Write(EngineLogType.Warnings, "Duplicate map index found: " + mapInfo.Index);
                        // Undo the ID entry added just above, so both dictionaries and MapInfos
                        // always hold the same set of maps. The first map with that index stays.
                        MapInfosByID.TryRemove(mapInfo.ID, out mapInfo);
                    }
                    else
                        MapInfos.Add(mapInfo);
                }
            }

            EngineLog.Write(EngineLogType.Startup, "- Loaded {0} maps", MapInfos.Count);
        }

        /// <summary>
        /// Internal call for loading the field.txt.
        /// </summary>
        /// <param name="warnings">A reference to the warning count.</param>
        static void LoadFieldInfos(ref Int32 warnings)
        {
            FieldInfos = new SecureCollection<FieldInfo>();
            // Collections are recreated, so reloading discards all earlier fields.
            FieldInfosBySerial = new ConcurrentDictionary<ushort, FieldInfo>();

            using (Arcane.Engine.IO.ShineTable fieldTxtFile = new IO.ShineTable(DataManager.WorldDirectory + "Field.txt"))
            using (Arcane.Engine.IO.AdvDataTableReader fieldListTable = new IO.AdvDataTableReader(fieldTxtFile.DataSet.Tables["FieldList"], true))
            {
                while (fieldListTable.Read())
                {
                    String mapIndexClient = fieldListTable.GetString("MapIDClient");
                    MapInfo mapInfo;

                    // Fields whose map is absent are skipped, including maps dropped above as
                    // duplicate IDs or indexes.
                    if (!MapInfosByIndex.TryGetValue(mapIndexClient, out mapInfo))
                    {
                        warnings++;
                        EngineLog.Write(EngineLogType.Warnings, "Can't find map for field info. Map index: '{0}'.", mapIndexClient);
                        continue;
                    }

                    FieldInfo fieldInfo = new FieldInfo(fieldListTable) { MapInfo = mapInfo };
                    MapInfo regenMapInfo;

                    // The regen city must also resolve to a loaded map, otherwise the field is not
                    // added at all.
                    if (!MapInfosByIndex.TryGetValue(fieldListTable.GetString("RegenCity"), out regenMapInfo))
                    {
                        warnings++;
                        EngineLog.Write(EngineLogType.Warnings, "Can't find regen map for field info. Map index: '{0}'.", mapIndexClient);
                        continue;
                    }

                    // Set regen map info
                    fieldInfo.RegenMap = regenMapInfo;

                    // On a duplicate serial the first field read wins, and FieldInfos only
                    // receives fields that entered the dictionary.
                    if (!FieldInfosBySerial.TryAdd(fieldInfo.Serial, fieldInfo))
                    {
                        warnings++;
                        EngineLog.Write(EngineLogType.Warnings, "Duplicate field serial found. Map Index: {0}, Serial: {1}", mapIndexClient, fieldInfo.Serial);
                        continue;
                    }
                    else
                        FieldInfos.Add(fieldInfo);
                }
            }

            EngineLog.Write(EngineLogType.Startup, "- Loaded {0} fields", FieldInfos.Count);
        }

        /// <summary>
        /// Gets MapInfo by the provided ID as out.
        /// </summary>
        /// <param name="MapID">The map id to search for.</param>
        /// <param name="MapInfo">The MapInfo out reference.</param>
        /// <returns></returns>
        public static Boolean GetMapInfoByID(UInt16 MapID, out MapInfo MapInfo)
        {
            // Until Initialize has run, the dictionaries are null and these lookups throw instead
            // of returning false.
            return MapInfosByID.TryGetValue(MapID, out MapInfo);
        }

        /// <summary>
        /// Gets MapInfo by the provided index as out.
        /// </summary>
        /// <param name="MapIndex">The map index to search for.</param>
        /// <param name="MapInfo">The MapInfo out reference.</param>
        /// <returns></returns>
        public static Boolean GetMapInfoByIndex(String MapIndex, out MapInfo MapInfo)
        {
            return MapInfosByIndex.TryGetValue(MapIndex, out MapInfo);
        }

        /// <summary>
        /// Gets FieldInfo by the provided serial as out.
        /// </summary>
        /// <param name="Serial">The serial to search for.</param>
        /// <param name="FieldInfo">The FieldInfo out reference.</param>
        /// <returns></returns>
        public static Boolean GetFieldInfoBySerial(UInt16 Serial, out FieldInfo FieldInfo)
        {
            return FieldInfosBySerial.TryGetValue(Serial, out FieldInfo);
        }
    }
}

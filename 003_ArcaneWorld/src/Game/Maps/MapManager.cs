/*
 * Owns every running map and the pool of instance IDs they use. At the data-load start step it
 * fills the pool with all 65536 ushort values and starts one normal map per field that is not a
 * kingdom map. StartMap takes an ID and registers the map by instance ID, map ID and map index.
 * StopMap undoes those entries and returns the ID. The two normal tables are what character
 * spawning looks maps up by.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Arcane.Engine.Data.Maps;
using Arcane.Engine.Game.Maps;

namespace Arcane.World.Game.Maps
{
    public static class MapManager
    {
        private static ConcurrentDictionary<ushort, Map>  MapsByInstanceID;
        private static ConcurrentDictionary<ushort, Map>  NormalMapsByID;
        private static ConcurrentDictionary<string, Map>  NormalMapsByIndex;
        /// <summary>
        /// Free instance IDs; StartMap takes from the front and StopMap returns to the back, so a
        /// freed ID is reused only after the rest of the queue.
        /// </summary>
        private static ConcurrentQueue<ushort> AvailableInstanceIDs;

        [GameStart(GameStartStep.DataLoad)]
        public static void OnGameStart()
        {
            MapsByInstanceID     = new ConcurrentDictionary<ushort, Map>();
            NormalMapsByID       = new ConcurrentDictionary<ushort, Map>();
            NormalMapsByIndex    = new ConcurrentDictionary<string, Map>();
            AvailableInstanceIDs = new ConcurrentQueue<ushort>();

            // ID <= ushort.MaxValue is always true, so the loop ends on wraparound: 0 is enqueued
            // and sets ZeroSeen, then 1..65535 follow, then ID++ wraps to 0 and the break fires,
            // leaving 65536 IDs.
            bool ZeroSeen = false;
            ushort ID;
            for (ID = ushort.MinValue; ID <= ushort.MaxValue; ID++)
            {
                if (ID == 0)
                {
                    if (ZeroSeen)
                        break;
                    
                    ZeroSeen = true;
                }
                
                AvailableInstanceIDs.Enqueue(ID);
            }

            int Started = 0;
            // Maps that fail to start are logged and skipped, so Started counts successes only.
            for (int i = 0; i < MapDataProvider.FieldInfos.Count; i++)
            {
                FieldInfo pFieldInfo = MapDataProvider.FieldInfos[i];
                if (pFieldInfo.MapInfo.IsKingdomMap)
                    continue;
                
                Map pMap;
                if (! StartMap(pFieldInfo, out pMap, false))
                {
                    GameLog.Write(GameLogType.Error, "Error starting normal map. See exception log for more informations.", new object[0]);
                    continue;
                }
                
                Started++;
            }

            GameLog.Write(GameLogType.Information, "Started {0} normal maps.{1}", Started, Environment.NewLine);
        }

        /// <summary>
        /// Both lookups see only normal maps, which exist only while they hold an entry in all
        /// three tables.
        /// </summary>
        public static bool GetNormalMapByID(ushort ID, out Map Map)
        {
            return NormalMapsByID.TryGetValue(ID, out Map);
        }

        public static bool GetNormalMapByIndex(string Index, out Map Map)
        {
            return NormalMapsByIndex.TryGetValue(Index, out Map);
        }
        
        public static bool StartMap(FieldInfo FieldInfo, out Map Map, bool BroadcastToZones = true)
        {
            Map = null;

            try
            {
                ushort InstanceID;
                // Empty only when all 65536 IDs are held by running maps.
                if (! AvailableInstanceIDs.TryDequeue(out InstanceID))
                {
                    GameLog.Write(GameLogType.Error, "Map instance ID overflow!", new object[0]);
                    return false;
                }

                Map = new Map(InstanceID, FieldInfo);

                // If the map ID or index is already registered, the map is stopped again, which
                // gives its instance ID back and takes it out of the tables it got into.
                if (! (MapsByInstanceID.TryAdd(InstanceID, Map)         &&
                       NormalMapsByID.TryAdd(FieldInfo.MapInfo.ID,      Map) &&
                       NormalMapsByIndex.TryAdd(FieldInfo.MapInfo.Index, Map)))
                {
                    StopMap(Map, false);
                    return false;
                }

                return true;
            }
            catch (Exception Ex)
            {
                // Any exception is logged and reported as false.
                GameLog.Write(Ex, "Error starting map:");
                return false;
            }
        }
        
        public static bool StopMap(Map Map, bool BroadcastToZones = true, bool DisposeMap = true)
        {
            try
            {
                // The out argument replaces Map with the instance stored under this ID, and the
                // rest of the method works on that one; an unregistered ID returns false with no
                // other change.
                if (! MapsByInstanceID.TryRemove(Map.InstanceID, out Map))
                    return false;

                // The normal-map tables drop only this map, not another one under the same ID or index.
                ((ICollection<KeyValuePair<ushort, Map>>)NormalMapsByID).Remove(new KeyValuePair<ushort, Map>(Map.FieldInfo.MapInfo.ID, Map));
                ((ICollection<KeyValuePair<string, Map>>)NormalMapsByIndex).Remove(new KeyValuePair<string, Map>(Map.FieldInfo.MapInfo.Index, Map));

                AvailableInstanceIDs.Enqueue(Map.InstanceID);

                // Passing false leaves the map object usable by the caller after it is
                // unregistered.
                if (DisposeMap)
                    Map.Dispose();

                return true;
            }
            catch (Exception e)
            {
                GameLog.Write(e, "Error stopping map:");
                return false;
            }
        }
    }
}

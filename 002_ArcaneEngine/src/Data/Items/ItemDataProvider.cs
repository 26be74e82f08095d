using Arcane.Engine.IO;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;

namespace Arcane.Engine.Data.Items
{
    /// <summary>
    /// Static lookup tables for items and upgrade infos; every lookup throws until Initialize has
    /// run, because the dictionaries start as null.
    /// </summary>
    public static class ItemDataProvider
    {
        #region Variables
        /// <summary>
        /// This constant represents a special item expiration time type.
        /// </summary>
        public const uint ExpireTime_NeverExpire = 1992027391;

        /// <summary>
        /// This collection holds all item upgrade infos in it's by ID collection.
        /// This is used internally for the lookup optimization and better
        /// performance at all.
        /// </summary>
        private static ConcurrentDictionary<ushort, List<ItemUpgradeInfo>> UpgradeInfosByID = null;

        /// <summary>
        /// This collection holds all item upgrade infos in it's by index collection.
        /// This is also used internally for the lookup optimization and better
        /// performance at all.
        /// </summary>
        private static ConcurrentDictionary<string, List<ItemUpgradeInfo>> UpgradeInfosByIndex = null;

        /// <summary>
        /// This collection holds all item infos in it's by ID collection.
        /// It is used internally for the optimization of the lookup
        /// and also for the better performance.
        /// </summary>
        private static ConcurrentDictionary<ushort, ItemInfo> ItemInfosByID = null;

        /// <summary>
        /// This collection holds all item infos in it's by index collection.
        /// It is used internally for the optimization of the lookup
        /// as same as the ID collection for performance.
        /// </summary>
        private static ConcurrentDictionary<string, ItemInfo> ItemInfosByIndex = null;
        #endregion

        #region Functions
        #region [Internal functions]
        internal static void Initialize()
        {
            EngineLog.Write(EngineLogType.Startup, "Initializing item data...");

            int Warnings = 0;
            DateTime Time = DateTime.Now;
            // Upgrade infos must load before items, since each ItemInfo constructor looks up its
            // upgrade list by id.
            LoadUpgradeInfos(ref Warnings);
            LoadItemData(ref Warnings);
            TimeSpan Diff = DateTime.Now - Time;
            // Only the seconds and milliseconds parts of the elapsed time are shown, so a load
            // over a minute drops the minutes. For example 1.25 s prints "1 secs. and 250ms.".
            EngineLog.Write(EngineLogType.Startup, "Item data initialized in {0}{1}ms. with {2} warnings.{3}",
                Diff.Seconds > 0 ? string.Format("{0} secs. and ", Diff.Seconds) : "",
                Diff.Milliseconds,
                Warnings,
                Environment.NewLine);
        }

        /// <summary>
        /// The warnings counter is taken but never changed here; duplicate upgrade ids are grouped,
        /// not reported.
        /// </summary>
        private static void LoadUpgradeInfos(ref int warnings)
        {
            // Both tables are replaced, so a second Initialize discards the earlier data instead
            // of merging.
            UpgradeInfosByID = new ConcurrentDictionary<ushort, List<ItemUpgradeInfo>>();
            UpgradeInfosByIndex = new ConcurrentDictionary<string, List<ItemUpgradeInfo>>();

            ItemUpgradeInfo ItemUpgradeInfo;
            List<ItemUpgradeInfo> List;
            using (var Reader = new SHNReader(DataManager.DataDirectory + "UpgradeInfo.shn"))
            {
                for (int i = 0; i < Reader.Table.Rows.Count; i++)
                {
                    DataRow Row = Reader.Table.Rows[i];

                    ItemUpgradeInfo = new ItemUpgradeInfo(Row);

                    // Rows sharing an ID are grouped into one list in file order, so one ID can
                    // hold several upgrade infos.
                    if (!UpgradeInfosByID.TryGetValue(ItemUpgradeInfo.ID, out List))
                    {
                        List = new List<ItemUpgradeInfo>();
                        UpgradeInfosByID.TryAdd(ItemUpgradeInfo.ID, List);
                    }
                    List.Add(ItemUpgradeInfo);

                    // The same variable is reused for the index list; the ID list has already
                    // received the row.
                    if (!UpgradeInfosByIndex.TryGetValue(ItemUpgradeInfo.Index, out List))
                    {
                        List = new List<ItemUpgradeInfo>();
                        UpgradeInfosByIndex.TryAdd(ItemUpgradeInfo.Index, List);
                    }
                    List.Add(ItemUpgradeInfo);
                }
            }
            // The count is of distinct upgrade IDs, not rows, so grouped rows make it smaller than
            // the table size.
            EngineLog.Write(EngineLogType.Startup, "- Loaded {0} item upgrade infos", UpgradeInfosByID.Count);
        }

        private static void LoadItemData(ref int warnings)
        {
            ItemInfosByID = new ConcurrentDictionary<ushort, ItemInfo>();
            ItemInfosByIndex = new ConcurrentDictionary<string, ItemInfo>();

            ItemInfo ItemInfo;
            using (var Reader = new SHNReader(DataManager.DataDirectory + "ItemInfo.shn"))
            {
                while (Reader.Read())
                {
                    ItemInfo = new ItemInfo(Reader);

                    // On a duplicate ID the first item wins and the later row is skipped entirely,
                    // including the index table.
                    if (!ItemInfosByID.TryAdd(ItemInfo.ID, ItemInfo))
                    {
                        warnings++;
                        EngineLog.Write(EngineLogType.Warnings, "Duplicate item id found. ID: {0}", ItemInfo.ID);
                        continue;
                    }
                    // An item whose ID was added but whose index collides stays reachable by ID
                    // only; the earlier item keeps the index.
                    if (!ItemInfosByIndex.TryAdd(ItemInfo.Index, ItemInfo))
                    {
                        warnings++;
                        EngineLog.Write(EngineLogType.Warnings, "Duplicate item index found. ID: {0}", ItemInfo.Index);
                        continue;
                    }
                }
            }
            // The count comes from the ID table, so items that only lost the index collision are
            // still counted.
            EngineLog.Write(EngineLogType.Startup, "- Loaded {0} items", ItemInfosByID.Count);
        }
        #endregion

        /// <summary>
        /// This function tries to get the item upgrade infos in the collection assigned by the given
        /// the ID number of the item upgrade infos.
        /// </summary>
        /// <param name="ID">The ID number of the item upgrade infos which is stored in the corresponding files.</param>
        /// <param name="List">The reference to the List object which holds all of the ItemUpgradeInfo stuff.</param>
        /// <returns>The boolean result if the collection has the given record and is able to assign it for the given List reference.</returns>
        public static bool GetUpgradeInfosByID(ushort ID, out List<ItemUpgradeInfo> List)
        {
            // The returned list is the shared instance also held by items, so changes to it show
            // up in every holder.
            return UpgradeInfosByID.TryGetValue(ID, out List);
        }

        /// <summary>
        /// This function tries to get the item upgrade infos in the collection assigned by the given
        /// the index of the item upgrade infos.
        /// </summary>
        /// <param name="Index">The index of the item upgrade infos which is stored in the corresponding files.</param>
        /// <param name="List">The reference to the List object which holds all of the ItemUpgradeInfo stuff.</param>
        /// <returns>The boolean result if the collection has the given record and is able to assign it for the given List reference.</returns>
        public static bool GetUpgradeInfosByIndex(string Index, out List<ItemUpgradeInfo> List)
        {
            return UpgradeInfosByIndex.TryGetValue(Index, out List);
        }

        /// <summary>
        /// This function tries to get the item info reference in the collection assigned by the given
        /// the item info ID.
        /// </summary>
        /// <param name="ItemID">The ID of the item info.</param>
        /// <param name="ItemInfo">The reference of the item info.</param>
        /// <returns>The boolean result if it was successful or not.</returns>
        public static bool GetItemInfoByID(ushort ItemID, out ItemInfo ItemInfo)
        {
            // Throws if called before Initialize, since the table is still null.
            return ItemInfosByID.TryGetValue(ItemID, out ItemInfo);
        }

        /// <summary>
        /// This function tries to get the item info reference in the collection assigned by the given
        /// the item info index.
        /// </summary>
        /// <param name="ItemIndex">The index of the item info.</param>
        /// <param name="ItemInfo">The reference of the item info.</param>
        /// <returns>The boolean result if it was successful or not.</returns>
        public static bool GetItemInfoByIndex(string ItemIndex, out ItemInfo ItemInfo)
        {
            // A null index makes ConcurrentDictionary throw rather than return false.
            return ItemInfosByIndex.TryGetValue(ItemIndex, out ItemInfo);
        }
        #endregion
    }
}

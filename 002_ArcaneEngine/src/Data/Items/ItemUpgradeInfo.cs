using System;
using System.Collections.Generic;
using System.Data;

namespace Arcane.Engine.Data.Items
{
    /// <summary>
    /// This class holds the item upgrade infos that an upgardable item can have such as bonus, penality, achievement,
    /// percentage, equilibration etc.
    /// </summary>
    public sealed class ItemUpgradeInfo
    {
        #region Variables
        /// <summary>
        /// ID of the item upgrade infos.
        /// </summary>
        public ushort ID { get; private set; }

        /// <summary>
        /// Index name of the item upgrade infos.
        /// </summary>
        public string Index { get; private set; }

        /// <summary>
        /// Determines the upgrade type and is an enumeration which contains basic types of upgrade.
        /// </summary>
        public ItemUpgradeFactor UpgradeFactor { get; private set; }

        /// <summary>
        /// Dictionary of the upgrade data which defines the uniform changes on the items when they upgraded such as
        /// every upgrade adds 1 point into their weapon damage etc.
        /// </summary>
        public Dictionary<byte, short> UpgradeData { get; private set; }
        #endregion

        #region Constructors
        /// <summary>
        /// This is the constructor of the ItemUpgradeInfo which is called from only ItemDataProvider class.
        /// </summary>
        /// <param name="row">The DataRow instance which is reached from the DataTable instance.</param>
        public ItemUpgradeInfo(DataRow row)
        {
            ID = (ushort)row["ID"];
            Index = (string)row["InxName"];
            UpgradeFactor = (ItemUpgradeFactor)(uint)row["UpFactor"];
            UpgradeData = new Dictionary<byte, short>();

            for (int i = 0; i < 11; i++)
            {
                var Column = row.Table.Columns[i + 3];
                UpgradeData.Add((byte)(i + 1), (short)row[Column]);
            }
        }
        #endregion
    }
}

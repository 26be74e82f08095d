using Arcane.Engine.Data.Characters;
using Arcane.Engine.Data.Stats;
using Arcane.Engine.IO;
using System;
using System.Collections.Generic;

namespace Arcane.Engine.Data.Items
{
    /// <summary>
    /// This is the class to hold the specifications of items.
    /// </summary>
    public sealed class ItemInfo
    {
        #region Variables
        /// <summary>
        /// The ID of the item which is the unique identifier number controlled by the client mostly hence the engine.
        /// </summary>
        public ushort ID { get; private set; }

        /// <summary>
        /// The index name of the item.
        /// </summary>
        public string Index { get; private set; }

        /// <summary>
        /// The name which is seen and used on the client. The unique identifier is the Index and ID, hence it can be changed whenever it is the same type with Index.
        /// </summary>
        public string DisplayName { get; private set; }

        /// <summary>
        /// The type of the item which is used to separate items into their sub-items which contains its specification for the profession etc.
        /// </summary>
        public uint Type { get; private set; }

        /// <summary>
        /// The class of the item which is used to define everything else that cannot be separated even from the type of the item.
        /// </summary>
        public ItemClass Class { get; private set; }

        /// <summary>
        /// This is a life-time item amount which is the limit from the scale values such as 255 for the byte type or 65535 for the uint16 type.
        /// </summary>
        public uint MaxLot { get; private set; }

        /// <summary>
        /// Defines the item is a weapon, which is equipped in a weapon slot and is not a shield.
        /// </summary>
        public bool IsWeapon
        {
            get
            {
                // Both weapon slots count, but a shield in either slot is excluded.
                return (EquipSlot == ItemEquipSlot.Weapon || EquipSlot == ItemEquipSlot.Weapon2) && Class != ItemClass.Shield;
            }
        }

        /// <summary>
        /// Defines the item can be equipped in any equip slot.
        /// </summary>
        public bool IsEquippable
        {
            get
            {
                // Any slot other than None counts, including both weapon slots.
                return EquipSlot != ItemEquipSlot.None;
            }
        }

        /// <summary>
        /// The type of equip slot that the item can be equipped to.
        /// </summary>
        public ItemEquipSlot EquipSlot { get; private set; }

        /// <summary>
        /// Defines the item is used with two hands.
        /// </summary>
        public bool IsTwoHand { get; private set; }

        /// <summary>
        /// This defines the attack speed of the weapon and transforms it to the TimeSpan instead of time in milliseconds.
        /// </summary>
        public TimeSpan AttackSpeed { get; private set; }

        /// <summary>
        /// This is the required level for a character to equip the item.
        /// </summary>
        public byte RequiredLevel { get; private set; }

        /// <summary>
        /// This is the reference of the items stats adn contains everything that the item has.
        /// </summary>
        public StatsHolder Stats { get; private set; }

        /// <summary>
        /// Class which can equip and class which cannot separated with it's Key flag.
        /// </summary>
        public WhoEquip WhoEquip { get; private set; }

        /// <summary>
        /// The purchase price of the item.
        /// </summary>
        public uint BuyPrice { get; private set; }

        /// <summary>
        /// The sale price of the item.
        /// </summary>
        public uint SellPrice { get; private set; }

        /// <summary>
        /// The fame needed to buy the item.
        /// </summary>
        public uint BuyFame { get; private set; }

        /// <summary>
        /// The types which the weapons can be equipped as, like sword, mace or salchakram.
        /// </summary>
        public WeaponType WeaponType { get; private set; }

        /// <summary>
        /// Defines the item that it is belonged.
        /// </summary>
        public bool IsBelonged { get; private set; }

        /// <summary>
        /// Defines the item that it cannot be dropped.
        /// </summary>
        public bool NoDrop { get; private set; }

        /// <summary>
        /// Defines the item that it cannot be sold.
        /// </summary>
        public bool NoSell { get; private set; }

        /// <summary>
        /// Defines the item that it cannot be stored in storage.
        /// </summary>
        public bool NoStorage { get; private set; }

        /// <summary>
        /// Defines the item that it cannot be traded.
        /// </summary>
        public bool NoTrade { get; private set; }

        /// <summary>
        /// Defines the item that it cannot be deleted by the user.
        /// </summary>
        public bool NoDelete { get; private set; }

        /// <summary>
        /// How high can the item be upgraded or it is not upgradable.
        /// </summary>
        public byte UpgradeLimit { get; private set; }

        /// <summary>
        /// Possibility of upgrade success.
        /// </summary>
        public double UpgradeSuccessRate { get; private set; }

        /// <summary>
        /// Luck effected upgrade possibility of success.
        /// </summary>
        public double UpgradeLuckRate { get; private set; }

        /// <summary>
        /// What item is needed to upgrade the item.
        /// </summary>
        public UpgradeResource UpgradeResource { get; private set; }

        /// <summary>
        /// Upgrade infos of the item.
        /// </summary>
        public List<ItemUpgradeInfo> UpgradeInfos { get; private set; }

        /// <summary>
        /// Grade of the item which is calculated as rare, unique, elite etc.
        /// </summary>
        public ItemGradeType GradeType { get; private set; }

        /// <summary>
        /// Defines the item is picked up automatically.
        /// </summary>
        public bool IsAutoPickup { get; private set; }
        #endregion

        #region Constructors
        /// <summary>
        /// This is the constructor for ItemInfo which is called only from the ItemDataProvider class while it is loading.
        /// </summary>
        /// <param name="reader">The SHNReader instance of the ItemInfo.shn file to be read.</param>
        public ItemInfo(SHNReader reader)
        {
            // The ID column is read as 16 bits, matching the ushort keys used by the provider.
            ID = reader.GetUInt16("ID");
            Index = reader.GetString("InxName");
            DisplayName = reader.GetString("Name");
            Type = reader.GetUInt32("Type");
            Class = (ItemClass)reader.GetUInt32("Class");
            MaxLot = reader.GetUInt32("MaxLot");
            // The 32-bit value goes through sbyte before the enum cast, so only the low byte is
            // kept and it is read as signed; for example 0xFF becomes -1.
            EquipSlot = (ItemEquipSlot)(sbyte)reader.GetUInt32("Equip");
            IsTwoHand = reader.GetBoolFromByte("TwoHand");
            // The raw value is taken as milliseconds; for example 1500 gives a 1.5 second attack
            // speed.
            AttackSpeed = TimeSpan.FromMilliseconds(reader.GetUInt32("AtkSpeed"));
            RequiredLevel = reader.GetByte("DemandLv");
            // The 32-bit columns are narrowed to ushort with unchecked casts, so a value above
            // 65535 wraps; for example 65536 becomes 0.
            Stats = new StatsHolder()
            {
                MaxHP = reader.GetUInt32("MaxHP"),
                MaxSP = reader.GetUInt32("MaxSP"),

                Aim = reader.GetUInt32("TH"),
                Evasion = reader.GetUInt32("TB"),

                WeaponDamage = new MinMax<ushort>((ushort)reader.GetUInt32("MinWC"), (ushort)reader.GetUInt32("MaxWC")),
                WeaponDefense = (ushort)reader.GetUInt32("AC"),

                MagicDamage = new MinMax<ushort>((ushort)reader.GetUInt32("MinMA"), (ushort)reader.GetUInt32("MaxMA")),
                MagicDefense = (ushort)reader.GetUInt32("MR"),

                CriticalRate = (ushort)reader.GetUInt32("CriRate"),
                CriticalWeaponDamage = new MinMax<ushort>((ushort)reader.GetUInt32("CriMinWc"), (ushort)reader.GetUInt32("CriMaxWc")),
                CriticalMagicDamage = new MinMax<ushort>((ushort)reader.GetUInt32("CriMinMa"), (ushort)reader.GetUInt32("CriMaxMa"))
            };
            // The whole 32-bit flag is passed on; only bits 1 to 25 become classes.
            WhoEquip = new WhoEquip(reader.GetUInt32("WhoEquip"));
            BuyPrice = reader.GetUInt32("BuyPrice");
            SellPrice = reader.GetUInt32("SellPrice");
            BuyFame = reader.GetUInt32("BuyFame");
            WeaponType = (WeaponType)reader.GetUInt32("WeaponType");
            IsBelonged = reader.GetBoolFromByte("Belonged");
            NoDrop = reader.GetBoolFromByte("NoDrop");
            NoSell = reader.GetBoolFromByte("NoSell");
            NoStorage = reader.GetBoolFromByte("NoStorage");
            NoTrade = reader.GetBoolFromByte("NoTrade");
            NoDelete = reader.GetBoolFromByte("NoDelete");
            UpgradeLimit = reader.GetByte("UpLimit");
            // Whole numbers from the table are stored as double with no scaling to a 0 to 1 range.
            UpgradeSuccessRate = reader.GetUInt16("UpSucRatio");
            UpgradeLuckRate = reader.GetUInt16("UpLuckRatio");
            UpgradeResource = (UpgradeResource)reader.GetByte("UpResource");
            List<ItemUpgradeInfo> List;

            // Items share the provider's list instance rather than a copy; an unknown upgrade id
            // gives an empty list, never null.
            if (ItemDataProvider.GetUpgradeInfosByID(reader.GetUInt16("BasicUpInx"), out List))
            {
                UpgradeInfos = List;
            }
            else
            {
                UpgradeInfos = new List<ItemUpgradeInfo>();
            }
            GradeType = (ItemGradeType)reader.GetUInt32("ItemGradeType");
            IsAutoPickup = reader.GetBoolFromByte("AutoMon");
        }
        #endregion
    }
}

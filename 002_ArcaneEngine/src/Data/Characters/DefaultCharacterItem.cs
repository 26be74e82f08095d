using Arcane.Engine.Data.Items;
using System;

namespace Arcane.Engine.Data.Characters
{
    /// <summary>
    /// This class holds an item instance for set situations such as default items.
    /// </summary>
    public sealed class DefaultCharacterItem
    {
        /// <summary>
        /// This property represents the reference of the item info.
        /// </summary>
        public ItemInfo ItemInfo { get; private set; }

        /// <summary>
        /// This property represents the amount of the items.
        /// </summary>
        public byte Amount { get; private set; }

        /// <summary>
        /// This is the constructor of the DefaultCharacterItem which creates a new item instance with the given
        /// ItemInfo reference/instance and the separated parts of the line.
        /// </summary>
        /// <param name="ItemInfo">The ItemInfo reference.</param>
        /// <param name="split">The separated parts of the line; the fourth one holds the amount.</param>
        public DefaultCharacterItem(ItemInfo ItemInfo, string[] split)
        {
            // The reference is stored as given, so a null ItemInfo is kept as null and not
            // rejected here.
            this.ItemInfo = ItemInfo;
            // Only the fourth part of the line is read; a line with fewer than four parts throws,
            // and an amount outside 0 to 255 or non-numeric text makes Convert.ToByte throw.
            Amount = Convert.ToByte(split[3].Trim());
        }
    }
}

/*
 * Equipment slot codes stored as sbyte, so no slot can exceed 127.
 */
using System;

namespace Arcane.Engine.Data.Items
{
    /// <summary>
    /// These values are slot indices, not single bits, so OR-ing two members gives a number that
    /// may not be a listed slot: Helm | CostumeHelm = 1 | 2 = 3, which is no slot.
    /// </summary>
    [Flags]
	public enum ItemEquipSlot : sbyte
    {
        None            = 0,
        Helm            = 1,
        CostumeHelm     = 2,
        Necklace        = 6,
        Armor           = 7,
        CostumeArmor    = 8,
        Wing            = 9,
        Weapon2         = 10,
        CostumeShield   = 11,
        Weapon          = 12,
        CostumeWeapon   = 13,
        Ring            = 15,
        Ring2           = 16,
        Tail            = 18,
        Pants           = 19,
        CostumePants    = 20,
        Boots           = 21,
        CostumeBoots    = 22,
        Earings         = 23,
        Glasses         = 26,
        Pet             = 28
    }
}

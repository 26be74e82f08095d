/*
 * Short option keys: three character fields at 1 to 3, and Upgrades at 0x100 (256).
 */
namespace Arcane.Engine.Data.Items
{
    public enum ItemOptionIndex : short
    {
        CharacterID         = 0x01,
        CharacterSlot       = 0x02,
        CharacterInventory  = 0x03,

        Upgrades            = 0x100
    }
}

/*
 * Sparse byte codes for inventory kinds; other byte values match no member.
 */
namespace Arcane.Engine.Data.Items
{
    public enum InventoryType : byte
    {
        Equipped            = 8,
        Inventory           = 9,
        MiniHouse           = 12,
        PremiumEmotions     = 15,
        PremiumItems        = 16,
    }
}

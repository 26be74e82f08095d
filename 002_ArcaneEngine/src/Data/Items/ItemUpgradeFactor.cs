/*
 * Upgrade factor codes held as uint; value 2 has no member.
 */
namespace Arcane.Engine.Data.Items
{
    public enum ItemUpgradeFactor : uint
    {
        WeaponDefense = 0x00,

        WeaponDamage = 0x01,

        MagicDamage = 0x03,

        Stats = 0x04
    }
}

/*
 * Weapon kind codes held as uint; values 6 to 9, 0x0C and 0x0E match no member, and a zeroed field
 * reads as None.
 */
namespace Arcane.Engine.Data.Items
{
    public enum WeaponType : uint
    {
        None                = 0x00,
        Sword               = 0x01,
        Bow                 = 0x02,
        Staff               = 0x03,
        Axe                 = 0x04,
        Mace                = 0x05,
        CrossBow            = 0x0A,
        Wand                = 0x0B,
        Hammer              = 0x0D,
        PickAxe             = 0x0F,
        InvincibleHammer    = 0x10,
        DualSwords          = 0x11,
        Claws               = 0x12
    }
}

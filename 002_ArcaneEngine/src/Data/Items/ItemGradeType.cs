/*
 * Item grade codes held as uint, numbered in sequence from Normal (0) to Set (5).
 */
namespace Arcane.Engine.Data.Items
{
    public enum ItemGradeType : uint
    {
        Normal      = 0x00,
        Green       = 0x01,
        Blue        = 0x02,
        Orange      = 0x03,
        Premium     = 0x04,
        Set         = 0x05
    }
}

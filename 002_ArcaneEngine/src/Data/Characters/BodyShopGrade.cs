/*
 * Byte-sized body shop grades; values skip 2 and 3, and None is 255.
 */
namespace Arcane.Engine.Data.Characters
{
    public enum BodyShopGrade : byte
    {
        Normal = 0,

        Special = 1,

        Premium = 4,

        Deluxe = 5,

        None = 255
    }
}

/*
 * World status bytes listed out of numeric order; among values 0 to 9, only 8 has no member.
 */
namespace Arcane.Engine.Game.Worlds
{
    public enum WorldStatus : byte
    {
        Offline     = 0x00,
        Maintenance = 0x01,
        High        = 0x05,
        Low         = 0x06,
        Medium      = 0x09,
        Initializing = 0x02,
        Loading     = 0x03,
        Ready       = 0x04,
        Hidden      = 0x07
    }
}

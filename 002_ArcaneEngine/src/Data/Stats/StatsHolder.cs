/*
 * A plain mutable bag of item stats with no logic of its own: the uint properties take the base
 * stats, and the ushort and MinMax<ushort> properties take the combat values.
 */
namespace Arcane.Engine.Data.Stats
{
    /// <summary>
    /// Holds the stats of an item or a free stat step; every stat starts at zero.
    /// </summary>
    public sealed class StatsHolder
    {
        public uint Str { get; set; }

        public uint End { get; set; }

        public uint Dex { get; set; }

        public uint Int { get; set; }

        public uint Spr { get; set; }

        public uint MaxHP { get; set; }

        public uint MaxSP { get; set; }

        public uint Aim { get; set; }

        public uint Evasion { get; set; }

        /// <summary>
        /// MinMax is a struct, so this getter returns a copy. Change a bound by assigning a whole
        /// new MinMax, because setting WeaponDamage.Min directly does not compile.
        /// </summary>
        public MinMax<ushort> WeaponDamage { get; set; }

        public ushort WeaponDefense { get; set; }

        public MinMax<ushort> MagicDamage { get; set; }

        public ushort MagicDefense { get; set; }

        public ushort BlockRate { get; set; }

        public ushort CriticalRate { get; set; }

        public MinMax<ushort> CriticalWeaponDamage { get; set; }

        public MinMax<ushort> CriticalMagicDamage { get; set; }
    }
}

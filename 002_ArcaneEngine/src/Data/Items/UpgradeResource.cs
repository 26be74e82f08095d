namespace Arcane.Engine.Data.Items
{
    /// <summary>
    /// Gets resource index for upgrades
    /// </summary>
    public enum UpgradeResource : byte
    {
        /// <summary>
        /// None (0) means no resource; codes 3, 4, 6 and 7 have no member.
        /// </summary>
        None            = 0,

        ExElrue         = 1,

        Elrue           = 2,

        Lix             = 5,

        Xir             = 8,

        GoldNine        = 9,

        KarisAndOther   = 10
    }
}

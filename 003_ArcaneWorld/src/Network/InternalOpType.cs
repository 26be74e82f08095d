namespace Arcane.World.Network
{
    /// <summary>
    /// Header numbers of the packets; each member is worth its number.
    /// </summary>
    public enum InternalOpType : byte
    {
        H1 = 1,
        H2 = 2,
        H3 = 3,
        H4 = 4,
        H5 = 5,
        H22 = 22,
        H28 = 28,
        H31 = 31
    }
}

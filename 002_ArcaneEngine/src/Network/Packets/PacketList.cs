namespace Arcane.Engine.Network.Packets
{
    /// <summary>
    /// Headers of the packets the engine itself sends.
    /// </summary>
    public static class PacketList
    {
        public const byte XorOperations = 2;
    }

    /// <summary>
    /// Types under the <see cref="PacketList.XorOperations"/> header.
    /// </summary>
    public static class XorOperations
    {
        /// <summary>
        /// Tells the client where the XOR table starts.
        /// </summary>
        public const byte SetTablePosition = 7;
    }
}

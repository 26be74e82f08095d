namespace Arcane.Engine.Game
{
    /// <summary>
    /// Errors sent to a client that could not be connected; sent as an unsigned 16-bit value.
    /// </summary>
    public enum GameConnectError : ushort
    {
        CouldNotConnect = 0,
        World = 1,
    }
}

namespace Arcane.Engine.Data.Items
{
    /// <summary>
    /// The class code of an item as stored in the item table; only the codes the engine checks
    /// are named, any other code stays an unnamed value.
    /// </summary>
    public enum ItemClass : uint
    {
        Shield = 0x05
    }
}

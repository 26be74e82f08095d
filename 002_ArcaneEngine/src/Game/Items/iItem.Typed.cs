namespace Arcane.Engine.Game.Items
{
    /// <summary>
    /// Self-referencing generic form of <see cref="iItem"/>, used by the typed item collections.
    /// </summary>
    public interface iItem<pItemType> : iItem where pItemType : iItem<pItemType>
    {
    }
}

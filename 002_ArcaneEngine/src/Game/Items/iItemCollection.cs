/*
 * A disposable item collection with a Count and events for items added and removed.
 */
using System;
using Arcane.Engine.Game.Characters;

namespace Arcane.Engine.Game.Items
{
    public interface iItemCollection
    {
        Int32 Count { get; }

        event System.EventHandler<ItemEventArgs> OnItemAdded;
        event System.EventHandler<ItemEventArgs> OnItemRemoved;

        Boolean IsDisposed { get; }
        void Dispose();
    }

    /// <summary>
    /// The generic form retypes both events to carry pItemType, which must implement
    /// iItem&lt;pItemType&gt;.
    /// </summary>
    public interface iItemCollection<pItemType> : iItemCollection where pItemType : iItem<pItemType>
    {
        new event System.EventHandler<ItemEventArgs<pItemType>> OnItemAdded;
        new event System.EventHandler<ItemEventArgs<pItemType>> OnItemRemoved;
    }
}

using Oblivion.Collections;
using System.Linq;

namespace Arcane.Engine.Game.Items
{
    /// <summary>Extended <typeparamref name="pItemType"/> of <see cref="ItemEventArgs"/> arguments.</summary>
    /// <typeparam name="pItemType"><see cref="iItem"/> type.</typeparam>
    public class ItemEventArgs<pItemType> : ItemEventArgs
        where pItemType : iItem<pItemType>
    {
        /// <summary>The instance of the <see cref="iItem"/> or a class derived from it.</summary>
        public new pItemType Item { get; private set; }

        /// <summary>Initializes a new instance of the <see cref="ItemEventArgs"/> class.</summary>
        /// <param name="Item">The item.</param>
        public ItemEventArgs(pItemType Item)
            : base(Item)
        {
            // Keeps the typed reference so callers get pItemType without a cast; the base class
            // receives the same item through its constructor.
            this.Item = Item;
        }

        ~ItemEventArgs()
        {
            Item = default(pItemType);
        }
    }
}

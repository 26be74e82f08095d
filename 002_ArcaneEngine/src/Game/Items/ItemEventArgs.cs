/*
 * Event arguments that carry the item a collection added or removed to its handlers.
 */
using System;

namespace Arcane.Engine.Game.Items
{
    public class ItemEventArgs : EventArgs
    {
        private iItem _Item;
        public iItem Item
        {
            get { return this._Item; }
            private set { this._Item = value; }
        }

        public ItemEventArgs(iItem Item)
        {
            this.Item = Item;
        }

        /// <summary>
        /// The finalizer clears the item reference.
        /// </summary>
        ~ItemEventArgs()
        {
            this.Item = null;
        }
    }
}

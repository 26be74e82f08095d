/*
 * Abstract item containers that hold items in a SecureCollection, report their count under a
 * monitor lock, and raise added and removed notifications. Subscriptions change without taking the
 * lock, through compare-and-swap loops, so any thread can attach or detach handlers at any time.
 * The generic subclass keeps its own typed handler lists beside the untyped ones in the base
 * class. Its sealed raise methods notify typed subscribers first and then pass the same item to
 * the base, so both kinds of subscriber see each event. Dispose runs at most once: it calls the
 * subclass hook, then disposes the list, then drops the list, lock object and handlers.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Oblivion.Collections;

namespace Arcane.Engine.Game.Items
{
    public abstract class ItemCollection : iItemCollection
    {
        /// <summary>
        /// Backing delegate for the untyped OnItemAdded event, replaced as a whole by the
        /// compare-and-swap loops rather than changed in place.
        /// </summary>
        private EventHandler<ItemEventArgs> _OnItemAdded;
        private EventHandler<ItemEventArgs> _OnItemRemoved;

        /// <summary>
        /// Disposal flag kept as an integer so Interlocked can flip it: 0 while live, 1 once
        /// Dispose has started.
        /// </summary>
        private Int32 IsDisposedInt;

        private SecureCollection<iItem> ItemList;
        /// <summary>
        /// Private monitor object guarding reads of ItemList, so outside code cannot take the same
        /// lock.
        /// </summary>
        private Object ThreadLocker;

        public Int32 Count
        {
            get
            {
                Boolean LockWasTaken = false;
                Object Locker = null;

                try
                {
                    // The lock object is copied into Locker so that Exit releases the same object
                    // that was entered; LockWasTaken ensures Exit runs only if Enter actually
                    // succeeded.
                    Monitor.Enter(Locker = this.ThreadLocker, ref LockWasTaken);
                    return ItemList.Count;
                }
                finally { if (LockWasTaken) Monitor.Exit(Locker); }
            }
        }

        public event EventHandler<ItemEventArgs> OnItemAdded
        {
            add
            {
                // Lock-free subscribe: build a new combined delegate from the value just read, and
                // store it only if the field still holds that value.
                EventHandler<ItemEventArgs> InitialValue = this._OnItemAdded;
                EventHandler<ItemEventArgs> CurrentValue;

                do
                {
                    CurrentValue = InitialValue;
                    EventHandler<ItemEventArgs> NewValue = (EventHandler<ItemEventArgs>)Delegate.Combine(CurrentValue, value);

                    // CompareExchange returns whatever the field held. If another thread changed
                    // it meanwhile, the two differ, and the loop retries on that newer value. For
                    // example, when two threads subscribe at once, the loser of the race
                    // recombines onto the winner's list, so neither handler is lost.
                    InitialValue = Interlocked.CompareExchange(ref this._OnItemAdded, NewValue, CurrentValue);
                }
                while (InitialValue != CurrentValue);
            }
            remove
            {
                EventHandler<ItemEventArgs> InitialValue = this._OnItemAdded;
                EventHandler<ItemEventArgs> CurrentValue;

                do
                {
                    CurrentValue = InitialValue;
                    // Delegate.Remove returns the list unchanged when the handler is not in it, so
                    // removing an absent handler swaps in the same value and still ends the loop.
                    EventHandler<ItemEventArgs> NewValue = (EventHandler<ItemEventArgs>)Delegate.Remove(CurrentValue, value);

                    InitialValue = Interlocked.CompareExchange(ref this._OnItemAdded, NewValue, CurrentValue);
                }
                while (InitialValue != CurrentValue);
            }
        }
        public event EventHandler<ItemEventArgs> OnItemRemoved
        {
            add
            {
                // Same compare-and-swap subscribe pattern as OnItemAdded, applied to the removal
                // handlers.
                EventHandler<ItemEventArgs> InitialValue = this._OnItemRemoved;
                EventHandler<ItemEventArgs> CurrentValue;

                do
                {
                    CurrentValue = InitialValue;
                    EventHandler<ItemEventArgs> NewValue = (EventHandler<ItemEventArgs>)Delegate.Combine(CurrentValue, value);

                    InitialValue = Interlocked.CompareExchange(ref this._OnItemRemoved, NewValue, CurrentValue);
                }
                while (InitialValue != CurrentValue);
            }
            remove
            {
                EventHandler<ItemEventArgs> InitialValue = this._OnItemRemoved;
                EventHandler<ItemEventArgs> CurrentValue;

                do
                {
                    CurrentValue = InitialValue;
                    EventHandler<ItemEventArgs> NewValue = (EventHandler<ItemEventArgs>)Delegate.Remove(CurrentValue, value);

                    InitialValue = Interlocked.CompareExchange(ref this._OnItemRemoved, NewValue, CurrentValue);
                }
                while (InitialValue != CurrentValue);
            }
        }

        public Boolean IsDisposed
        {
            get
            {
                // Reads true as soon as Dispose has claimed the flag, even while its cleanup is
                // still running.
                return this.IsDisposedInt > 0;
            }
        }

        protected ItemCollection()
        {
            this.ItemList = new SecureCollection<iItem>();
            this.ThreadLocker = new Object();
        }

        public void Dispose()
        {
            // Only the first caller moves the flag from 0 to 1 and runs the cleanup. Later calls,
            // including the one from the finalizer, see 1 and do nothing.
            if (Interlocked.CompareExchange(ref this.IsDisposedInt, 1, 0) == 0)
            {
                // The subclass hook runs first, while the list, lock and handlers still exist;
                // after this point they are nulled.
                this.DisposeInternal();
                this.ItemList.Dispose();

                this.ItemList = null;
                this.ThreadLocker = null;
                this._OnItemAdded = null;
                this._OnItemRemoved = null;
            }
        }
        /// <summary>
        /// Finalizer route into the same once-only Dispose.
        /// </summary>
        ~ItemCollection()
        {
            this.Dispose();
        }

        protected abstract void DisposeInternal();

        protected virtual void InvokeOnItemAdded(iItem Item)
        {
            // No event args are allocated when nobody is subscribed.
            // Read once, so a handler detached meanwhile cannot leave a null to invoke.
            EventHandler<ItemEventArgs> Handler = this._OnItemAdded;
            if (Handler != null)
            {
                ItemEventArgs E = new ItemEventArgs(Item);
                Handler(this, E);
            }
        }
        /// <summary>
        /// Mirrors InvokeOnItemAdded: the handler field is read once into a local, and event args
        /// are built only when a subscriber exists.
        /// </summary>
        protected virtual void InvokeOnItemRemoved(iItem Item)
        {
            EventHandler<ItemEventArgs> Handler = this._OnItemRemoved;
            if (Handler != null)
            {
                ItemEventArgs E = new ItemEventArgs(Item);
                Handler(this, E);
            }
        }
    }

    /// <summary>
    /// Adds typed events whose arguments carry the item as pItemType. These hide the base events
    /// for callers using this type, while the base untyped events keep their own subscribers.
    /// </summary>
    public abstract class ItemCollection<pItemType> : ItemCollection, iItemCollection<pItemType>, iItemCollection where pItemType : iItem<pItemType>
    {
        /// <summary>
        /// Typed handler lists, separate from the private untyped fields in the base class.
        /// </summary>
        private EventHandler<ItemEventArgs<pItemType>> _OnItemAdded;
        private EventHandler<ItemEventArgs<pItemType>> _OnItemRemoved;

        public new event EventHandler<ItemEventArgs<pItemType>> OnItemAdded
        {
            add
            {
                EventHandler<ItemEventArgs<pItemType>> InitialValue = this._OnItemAdded;
                EventHandler<ItemEventArgs<pItemType>> CurrentValue;

                do
                {
                    CurrentValue = InitialValue;
                    EventHandler<ItemEventArgs<pItemType>> NewValue = (EventHandler<ItemEventArgs<pItemType>>)Delegate.Combine(CurrentValue, value);

                    InitialValue = Interlocked.CompareExchange(ref this._OnItemAdded, NewValue, CurrentValue);
                }
                while (InitialValue != CurrentValue);
            }
            remove
            {
                EventHandler<ItemEventArgs<pItemType>> InitialValue = this._OnItemAdded;
                EventHandler<ItemEventArgs<pItemType>> CurrentValue;

                do
                {
                    CurrentValue = InitialValue;
                    EventHandler<ItemEventArgs<pItemType>> NewValue = (EventHandler<ItemEventArgs<pItemType>>)Delegate.Remove(CurrentValue, value);

                    InitialValue = Interlocked.CompareExchange(ref this._OnItemAdded, NewValue, CurrentValue);
                }
                while (InitialValue != CurrentValue);
            }
        }
        public new event EventHandler<ItemEventArgs<pItemType>> OnItemRemoved
        {
            add
            {
                EventHandler<ItemEventArgs<pItemType>> InitialValue = this._OnItemRemoved;
                EventHandler<ItemEventArgs<pItemType>> CurrentValue;

                do
                {
                    CurrentValue = InitialValue;
                    EventHandler<ItemEventArgs<pItemType>> NewValue = (EventHandler<ItemEventArgs<pItemType>>)Delegate.Combine(CurrentValue, value);

                    InitialValue = Interlocked.CompareExchange(ref this._OnItemRemoved, NewValue, CurrentValue);
                }
                while (InitialValue != CurrentValue);
            }
            remove
            {
                EventHandler<ItemEventArgs<pItemType>> InitialValue = this._OnItemRemoved;
                EventHandler<ItemEventArgs<pItemType>> CurrentValue;

                do
                {
                    CurrentValue = InitialValue;
                    EventHandler<ItemEventArgs<pItemType>> NewValue = (EventHandler<ItemEventArgs<pItemType>>)Delegate.Remove(CurrentValue, value);

                    InitialValue = Interlocked.CompareExchange(ref this._OnItemRemoved, NewValue, CurrentValue);
                }
                while (InitialValue != CurrentValue);
            }
        }

        protected ItemCollection()
        {
        }

        /// <summary>
        /// Clears only the typed handlers. The base Dispose clears the untyped ones and the list
        /// after this returns.
        /// </summary>
        protected override void DisposeInternal()
        {
            this._OnItemAdded = null;
            this._OnItemRemoved = null;
        }

        protected sealed override void InvokeOnItemAdded(iItem Item)
        {
            EventHandler<ItemEventArgs<pItemType>> Handler = this._OnItemAdded;
            if (Handler != null)
            {
                // The cast to pItemType happens only when a typed handler is attached, so an item
                // of another type would fail only then.
                ItemEventArgs<pItemType> E = new ItemEventArgs<pItemType>((pItemType)Item);
                Handler(this, E);
            }
            // Untyped subscribers are notified after the typed ones, so one raise reaches both
            // lists.
            base.InvokeOnItemAdded(Item);
        }
        protected sealed override void InvokeOnItemRemoved(iItem Item)
        {
            EventHandler<ItemEventArgs<pItemType>> Handler = this._OnItemRemoved;
            if (Handler != null)
            {
                ItemEventArgs<pItemType> E = new ItemEventArgs<pItemType>((pItemType)Item);
                Handler(this, E);
            }
            // Same order as for additions: typed removal handlers first, then the base untyped
            // ones.
            base.InvokeOnItemRemoved(Item);
        }
    }
}

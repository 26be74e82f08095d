using Oblivion.Collections;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Arcane.Engine.Game.Objects
{
    /// <summary>Manages objects which automatically expire at a certain <see cref="DateTime"/>.</summary>
    public class ExpireAbleManager
    {
        public TimeSpan CheckInterval { get; private set; }

        /// <summary>Initializes a new instance of the <see cref="ExpireAbleManager"/> class.</summary>
        /// <param name="CheckIntervalMS">The time interval in milliseconds the internal thread will execute the checking.</param>
        public ExpireAbleManager(int CheckIntervalMS)
            : this(TimeSpan.FromMilliseconds(CheckIntervalMS))
        {
        }
        /// <summary>Initializes a new instance of the <see cref="ExpireAbleManager"/> class.</summary>
        /// <param name="CheckInterval">The time interval the internal thread will execute the checking.</param>
        public ExpireAbleManager(TimeSpan CheckInterval)
        {
            this.CheckInterval = CheckInterval;
            this.Objects = new Oblivion.Collections.SecureCollection<iExpireAble>();
            ThreadLocker = new object();

            // The worker starts as soon as the constructor runs and loops until Dispose sets
            // IsDisposedInt. It is not a background thread, so it keeps the process alive until
            // then.
            new Thread(Work).Start();
        }

        /// <summary>Releases unmanaged and - optionally - managed resources</summary>
        public void Dispose()
        {
            // CompareExchange makes the body run once even if Dispose and the finalizer race;
            // later calls do nothing.
            if (Interlocked.CompareExchange(ref IsDisposedInt, 1, 0) == 0)
            {
                // Taken like the sweep takes it, so a sweep in progress ends before the objects go.
                lock (ThreadLocker)
                {
                    Objects.Dispose();
                    Objects = null;
                }
                ThreadLocker = null;
            }
        }
        ~ExpireAbleManager()
        {
            Dispose();
        }

        private SecureCollection<iExpireAble> Objects;
        private object ThreadLocker;
        private int IsDisposedInt;

        /// <summary>Adds the <see cref="iExpireAble"/> object to this instance.</summary>
        /// <param name="Object">The object.</param>
        /// <returns>true if the object was added successfuly; otherwise, false.</returns>
        public bool AddObject(iExpireAble Object)
        {
            // Add and remove take the same lock as the worker's sweep, so the collection cannot
            // change while it is being scanned.
            lock (ThreadLocker)
                return Objects.Add(Object);
        }
        /// <summary>Removes the <see cref="iExpireAble"/> object from this instance.</summary>
        /// <param name="Object">The object.</param>
        /// <returns>true if the object was removed successfuly; otherwise, false.</returns>
        public bool RemoveObject(iExpireAble Object)
        {
            lock (ThreadLocker)
                return Objects.Remove(Object);
        }

        private void Work()
        {
            var LastCheck = GameEngine.InternalInstance.CurrentTime;

            List<iExpireAble> AllRemoved;
            GameTime Now;
            int i;
            iExpireAble CurrentCheckObject;
            while (IsDisposedInt == 0)
            {
                try
                {
                    Now = GameEngine.InternalInstance.CurrentTime;
                    // The sweep runs at most once per CheckInterval of game time, although the
                    // loop wakes about every millisecond to test this.
                    if (Now.Subtract(LastCheck) >= CheckInterval)
                    {
                        lock (ThreadLocker)
                        {
                            // LastCheck only advances when there were objects, so an object added
                            // after an idle stretch is checked on the next pass.
                            if (Objects.Count > 0)
                            {
                                // Due objects are gathered first and removed in a second pass,
                                // because removing while indexing forward would skip the element
                                // after each removal.
                                AllRemoved = new List<iExpireAble>();
                                for (i = 0; i < Objects.Count; i++)
                                {
                                    CurrentCheckObject = Objects[i];
                                    if (CurrentCheckObject.IsDisposed ||
                                        Now >= CurrentCheckObject.ExpireTime)
                                        // Object should be removed
                                        AllRemoved.Add(CurrentCheckObject);
                                }
                                // Remove all marked
                                for (i = 0; i < AllRemoved.Count; i++)
                                {
                                    CurrentCheckObject = AllRemoved[i];
                                    Objects.Remove(CurrentCheckObject);
                                    
                                    // Disposed objects are dropped without a callback. Live ones
                                    // get OnExpire with the same Now used for the check, and the
                                    // lock is still held.
                                    if (!CurrentCheckObject.IsDisposed)
                                        CurrentCheckObject.OnExpire(Now);
                                }
                                AllRemoved.Clear();
                                AllRemoved = null;
                                LastCheck = Now;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The loop keeps running after an error; the sleep in finally still applies.
                    EngineLog.Write(ex, "Error handling ExpireAble objects:");
                }
                finally
                {
                    Thread.Sleep(1);
                }
            }
        }
    }
}

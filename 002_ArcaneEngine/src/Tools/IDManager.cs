/*
 * Issues 32-bit IDs built from a 16-bit main ID in the high half and a 16-bit sub-ID in the low
 * half. Each main ID gets a queue of all 65536 sub-IDs on first use. GetFreeID takes from the
 * current main ID's queue and moves to another main ID when that queue runs dry; FreeID returns a
 * sub-ID to its queue. One lock serialises both paths.
 */
using System;
using System.Collections.Concurrent;

namespace Arcane.Engine.Tools
{
    public sealed class IDManager
    {
        public const Int32 IDShift = 16;
        public const Int32 IDMask = 0xFFFF;
        public const UInt32 MaxIDs = 4294705156;

        private UInt16 MainID = 0;
        private ConcurrentDictionary<UInt16, ConcurrentQueue<UInt16>> SubIDs;
        private Object ThreadLocker;

        public IDManager()
        {
            SubIDs = new ConcurrentDictionary<UInt16, ConcurrentQueue<UInt16>>();
            ThreadLocker = new Object();
        }

        public Boolean GetFreeID(out UInt32 ID)
        {
            ConcurrentQueue<UInt16> FreeIndexes;
            UInt16 SubIndex;

            // C# locks are re-entrant, so the recursive call after switching main ID takes the
            // lock again on the same thread.
            lock (ThreadLocker)
            {
                FreeIndexes = GetSubIDs(MainID);
                if (!FreeIndexes.TryDequeue(out SubIndex))
                {
                    AllocateFreeMainID();
                    return GetFreeID(out ID);
                }

                // For example, main ID 1 and sub-ID 5 give 65541.
                ID = (UInt32)MainID << IDShift | (SubIndex & (UInt32)IDMask);
                return true;
            }
        }

        public void FreeID(UInt32 ID)
        {
            UInt16 MainID, SubID;
            ConcurrentQueue<UInt16> FreeIndexes;

            lock (ThreadLocker)
            {
                MainID = (UInt16)(ID >> IDShift);
                SubID = (UInt16)(ID & IDMask);

                // IDs whose main ID never had a queue are ignored.
                if (SubIDs.TryGetValue(MainID, out FreeIndexes))
                {
                    FreeIndexes.Enqueue(SubID);
                }
            }
        }

        private void AllocateFreeMainID()
        {
            Boolean SkipZero = false;

            // MID <= 0xFFFF is always true for a UInt16, so the loop ends only when MID wraps back
            // to 0 a second time; the lowest main ID that is new or has freed sub-IDs wins.
            for (UInt16 MID = 0; MID <= IDMask; MID++)
            {
                if (MID == 0)
                {
                    if (SkipZero)
                    {
                        return;
                    }

                    SkipZero = true;
                }

                ConcurrentQueue<UInt16> FreeIndexes;
                if (!SubIDs.TryGetValue(MID, out FreeIndexes) || FreeIndexes.Count > 0)
                {
                    MainID = MID;
                    return;
                }
            }
        }

        private ConcurrentQueue<UInt16> GetSubIDs(UInt16 MainID)
        {
            ConcurrentQueue<UInt16> SubIDs;

            if (!this.SubIDs.TryGetValue(MainID, out SubIDs))
            {
                SubIDs = new ConcurrentQueue<ushort>();
                Boolean SkipZero = false;

                // This uses the same wrap-around trick as AllocateFreeMainID, so the queue gets 0
                // through 65535 in order.
                for (UInt16 i = 0; i <= IDMask; i++)
                {
                    if (i == 0)
                    {
                        if (SkipZero)
                        {
                            break;
                        }

                        SkipZero = true;
                    }

                    SubIDs.Enqueue(i);
                }

                this.SubIDs.TryAdd(MainID, SubIDs);
            }

            return SubIDs;
        }
    }
}

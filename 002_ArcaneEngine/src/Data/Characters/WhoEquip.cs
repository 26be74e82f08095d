using System;
using System.Collections.Concurrent;

namespace Arcane.Engine.Data.Characters
{
    /// <summary>
    /// This class holds which character classes can use this item.
    /// </summary>
    public class WhoEquip
    {
        #region Variables
        /// <summary>
        /// The keys are class ids taken from bit positions; the bool values are never read, only
        /// key presence matters.
        /// </summary>
        private ConcurrentDictionary<byte, bool> Classes = null;
        #endregion

        #region Constructors
        /// <summary>
        /// This is the constructor of the WhoEquip instance which takes a
        /// 32bit integer as its read from the SHN files.
        /// It reads the bits of this 32bit integer and compares them with
        /// the bit flag and in case of being marked as set '1' it adds into
        /// the collection.
        /// </summary>
        /// <param name="Key">The 32bit bit flag read from the SHN files.</param>
        public WhoEquip(uint Key) : this()
        {
            // The private constructor runs first through this(), so the collection exists before
            // bits are extracted.
            ExtractClasses(this, Key);
        }

        private WhoEquip()
        {
            Classes = new ConcurrentDictionary<byte, bool>();
        }

        /// <summary>
        /// This is the function to clear out the elements in the collection.
        /// </summary>
        public void Dispose()
        {
            // After Dispose the collection is null, so a later CanEquip call throws a
            // NullReferenceException.
            if (Classes != null) Classes.Clear();
            Classes = null;
        }

        /// <summary>
        /// This is the underlying finalizer of the C# language which cannot be
        /// overridden or its scope cannot be changed. In C++ and a few
        /// contemporary languages its equals to the destructor.
        /// </summary>
        ~WhoEquip()
        {
            // The finalizer only clears a managed collection.
            Dispose();
        }
        #endregion

        #region Functions
        /// <summary>
        /// This function extracts the classes which the given WhoEquip instance indicates that
        /// they can equip the item and adds it into the collection.
        /// It checks the bits 1 to 25 of the 32bit integer.
        /// </summary>
        /// <param name="WhoEquip">The WhoEquip object which an item has.</param>
        /// <param name="Key">The 32bit data which an item has for the WhoEquip bit flag.</param>
        private static void ExtractClasses(WhoEquip WhoEquip, uint Key)
        {
            // Bits 1 to 25 are tested; bit 0 and bits 26 to 31 are ignored. For example a key of 6
            // (bits 1 and 2) allows classes 1 and 2.
            for (byte i = 1; i < 26; i++)
            {
                // Math.Pow returns a double, which is cast back to an exact power of two; 2^25
                // fits in a uint without loss.
                if ((Key & (uint)Math.Pow(2, i)) != 0)
                {
                    // Each bit position is visited once, so TryAdd never meets a duplicate here.
                    WhoEquip.Classes.TryAdd(i, true);
                }
            }
        }

        /// <summary>
        /// This function checks if the given ClassInfo can equip the item or not because
        /// it holds the class index data.
        /// </summary>
        /// <param name="ClassInfo">The ClassInfo instance.</param>
        /// <returns>The boolean data as its true if the class is contains.</returns>
        public bool CanEquip(ClassInfo ClassInfo)
        {
            // A null ClassInfo throws when its ID is read.
            return CanEquip(ClassInfo.ID);
        }

        /// <summary>
        /// This function checks if the given ClassID can equip the item or not because
        /// it holds the class index data.
        /// </summary>
        /// <param name="ClassID">The ID of the ClassInfo instance.</param>
        /// <returns>The boolean data as its true if the class is contains.</returns>
        public bool CanEquip(byte ClassID)
        {
            return Classes.ContainsKey(ClassID);
        }
        #endregion
    }
}

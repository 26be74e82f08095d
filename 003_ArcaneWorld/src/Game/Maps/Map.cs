/*
 * A running map instance, pairing an instance ID with its field data. Dispose clears the field
 * data and runs the subclass hook at most once, whether called directly or from the finalizer.
 */
using System.Threading;
using Arcane.Engine.Game.Maps;
using Arcane.Engine.Data.Maps;

namespace Arcane.World.Game.Maps
{
    public class Map : iMap
    {
        public ushort InstanceID { get; private set; }

        public FieldInfo FieldInfo { get; private set; }

        private int IsDisposedInt = 0;
        public bool IsDisposed { get { return IsDisposedInt > 0; } }

        public Map(ushort InstanceID, FieldInfo FieldInfo)
        {
            this.InstanceID = InstanceID;
            this.FieldInfo  = FieldInfo;
        }

        public void Dispose()
        {
            // Only the first caller changes 0 to 1 and runs the cleanup; any later call, including
            // the finalizer's, does nothing.
            if (Interlocked.CompareExchange(ref IsDisposedInt, 1, 0) == 0)
            {
                DisposeInternal();
                FieldInfo = null;
            }
        }

        protected virtual void DisposeInternal()
        {
        }

        ~Map()
        {
            Dispose();
        }
    }
}

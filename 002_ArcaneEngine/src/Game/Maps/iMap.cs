/*
 * A map instance: a ushort InstanceID plus its FieldInfo, and it can be disposed.
 */
using System;
using Arcane.Engine.Data.Maps;

namespace Arcane.Engine.Game.Maps
{
    public interface iMap
    {
        UInt16 InstanceID { get; }
        
        FieldInfo FieldInfo { get; }


        bool IsDisposed { get; }
        void Dispose();
    }
}

/*
 * Objects with an ExpireTime and an OnExpire callback that takes the current GameTime.
 */
using System;

namespace Arcane.Engine.Game.Objects
{
    public interface iExpireAble
    {
        DateTime ExpireTime { get; }

        Boolean IsDisposed { get; }
        void OnExpire(GameTime Now);
    }
}

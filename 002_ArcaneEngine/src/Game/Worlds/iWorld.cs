/*
 * A world as seen here: its config, its status, and connected and ready flags.
 */
using System;
using Arcane.Engine.Network.Config;

namespace Arcane.Engine.Game.Worlds
{
    public interface iWorld
    {
        WorldConfig Config { get; }
        WorldStatus Status { get; }

        Boolean IsConnected { get; }
        Boolean IsReady { get; }
    }
}

/*
 * A packet handler identified by a String Key, as packets also expose.
 */
using System;

namespace Arcane.Engine.Network.Packets
{
    public interface iPacketHandler
    {
        String Key { get; }
    }
}

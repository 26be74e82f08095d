/*
 * Parses received bytes for one session: Initialize binds the session, ParseNext takes each buffer
 * range, and OnPacketReceived reports packets.
 */
using System;
using Arcane.Engine.Network.Sessions;

namespace Arcane.Engine.Network.Packets
{
    public interface iPacketParser
    {
        iSession Session { get; }

        event EventHandler<PacketEventArgs> OnPacketReceived;

        Object ThreadLocker { get; }

        void Dispose();
        void Initialize(iSession Session);
        void ParseNext(Byte[] ReadBuffer, Int32 ReadOffset, Int32 ReadLength);
    }
}

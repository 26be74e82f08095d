/*
 * Carries one parsed packet to OnPacketReceived subscribers; the finalizer only drops the
 * reference.
 */
using System;

namespace Arcane.Engine.Network.Packets
{
    public class PacketEventArgs : EventArgs
    {
        public iPacket Packet { get; set; }

        public PacketEventArgs(iPacket Packet)
        {
            this.Packet         = Packet;
        }
        ~PacketEventArgs()
        {
            this.Packet = null;
        }
    }
}

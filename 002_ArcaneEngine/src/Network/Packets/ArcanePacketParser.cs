/*
 * Splits a TCP byte stream into length-prefixed packets for one session and raises an event for
 * each complete packet. ParseNext is fed each read. A packet's length comes from a one-byte prefix
 * or, when that byte is zero, from the two bytes after it. Partial state survives between calls:
 * an unfinished prefix waits in Remaining, and an unfinished body waits in PacketBuffer and
 * PacketOffset, with PrefixParsed telling which stage the next bytes belong to. A finished body is
 * decrypted through the session's crypto when decryption is on, then wrapped in an ArcanePacket
 * and handed to subscribers while ThreadLocker is held.
 */
using System;
using System.Collections.Concurrent;
using Arcane.Engine.Network.Sessions;

namespace Arcane.Engine.Network.Packets
{
    public class ArcanePacketParser : iPacketParser
    {
        public event EventHandler<PacketEventArgs> OnPacketReceived;
        public iSession Session { get; private set; }
        /// <summary>
        /// Held while handlers run. PacketManager takes the same lock when it attaches or detaches
        /// a thread, so subscriptions do not change in the middle of a dispatch.
        /// </summary>
        public object ThreadLocker { get; private set; }

        /// <summary>
        /// Bytes of a prefix that is not yet complete; they are put in front of the next read.
        /// </summary>
        private byte[] Remaining;

        private bool PrefixParsed;
        private byte PrefixLength;
        private ushort PacketLength;

        private byte[] PacketBuffer;
        private int PacketOffset;

        public ArcanePacketParser()
        {
            this.ThreadLocker = new object();
        }
        public void Dispose()
        {
            this.Session                = null;
            this.OnPacketReceived       = null;
            this.ThreadLocker           = null;

            this.Remaining              = null;

            this.PacketBuffer           = null;
        }
        public void Initialize(iSession Session)
        {
            this.Session            = Session;
        }

        public void ParseNext(byte[] ReadBuffer, int ReadOffset, int ReadLength)
        {
            byte[] Buffer;

            // Joins any leftover prefix bytes and the new read into one fresh array. Parsing then
            // always starts at index 0 of a private copy, and the caller can reuse its read
            // buffer.
            if (this.Remaining == null)
            {
                Buffer = new byte[ReadLength];
                System.Buffer.BlockCopy(ReadBuffer, ReadOffset, Buffer, 0, ReadLength);
            }
            else
            {
                Buffer = new byte[this.Remaining.Length + ReadLength];
                System.Buffer.BlockCopy(Remaining, 0, Buffer, 0, this.Remaining.Length);
                System.Buffer.BlockCopy(ReadBuffer, ReadOffset, Buffer, this.Remaining.Length, ReadLength);
                this.Remaining = null;
            }
            int Offset                  = 0;
            int Length                  = Buffer.Length;

            int RemainingPacketLength;
            int CopyLength;
            ArcanePacket Packet;
            PacketEventArgs eventArgs;
            while (Length > 0)
            {
                if (!this.PrefixParsed)
                {
                    // At least three bytes are needed before any prefix is read, even a one-byte
                    // prefix, so the two-byte form can always be read. Any fewer bytes are kept in
                    // Remaining.
                    if (Length < 3)
                    {
                        if (Length > 0)
                        {
                            this.Remaining  = new byte[Length];
                            System.Buffer.BlockCopy(Buffer, Offset, Remaining, 0, Length);
                        }
                        return;
                    }
                    this.PrefixLength   = 1;
                    this.PacketLength   = Buffer[Offset];
                    // Example: a prefix byte of 5 gives a 5-byte body. The bytes 00 2C 01 give 300
                    // on a little-endian machine, since BitConverter reads in machine byte order.
                    if (this.PacketLength == 0)
                    {
                        this.PrefixLength       = 3;
                        this.PacketLength       = BitConverter.ToUInt16(Buffer, Offset + 1);
                    }
                    Length                     -= this.PrefixLength;
                    Offset                     += this.PrefixLength;

                    this.PacketBuffer           = new byte[this.PacketLength];
                    this.PacketOffset           = 0;

                    this.PrefixParsed           = true;

                    // With no body bytes left, PrefixParsed stays true, so the next call goes
                    // straight to copying the body.
                    if (Length < 1) return;
                }
                RemainingPacketLength       = this.PacketLength - this.PacketOffset;
                // Copies no more than the current packet still needs, so the rest of the buffer
                // starts the next packet on the next loop pass.
                CopyLength                  = Length <= RemainingPacketLength ? Length : RemainingPacketLength;

                System.Buffer.BlockCopy(Buffer, Offset, PacketBuffer, PacketOffset, CopyLength);

                this.PacketOffset          += CopyLength;
                Offset                     += CopyLength;
                Length                     -= CopyLength;

                if (this.PacketOffset >= this.PacketLength)
                {
                    if (this.Session.PacketCrypto != null && this.Session.PacketCrypto.UseDecryption)
                    {
                        this.Session.PacketCrypto.Decrypt(ref this.PacketBuffer, 0, this.PacketBuffer.Length);
                    }
                    if (this.OnPacketReceived != null)
                    {
                        lock (this.ThreadLocker)
                        {
                            Packet          = new ArcanePacket(this.PacketBuffer);
                            eventArgs       = new PacketEventArgs(Packet);
                            // Read again under the lock: the last handler may have been detached
                            // after the check above.
                            EventHandler<PacketEventArgs> Handler = this.OnPacketReceived;
                            if (Handler != null)
                                Handler(this, eventArgs);
                        }
                    }
                    // Resets so the next pass reads a new prefix. That pass allocates a new
                    // PacketBuffer, so the array already delivered is not reused.
                    this.PrefixParsed   = false;
                }
            }
        }
    }
}

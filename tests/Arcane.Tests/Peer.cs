using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Arcane.Engine.Cryptography;
using Arcane.Engine.Network;
using Arcane.Engine.Network.Packets;
using Arcane.Engine.Network.Sessions;
using Xunit;

namespace Arcane.Tests
{
    /// <summary>
    /// The other end of one of the servers' connections, through the engine's internal session
    /// (framing, AES both ways) and parser: a world server on the login server's internal listener,
    /// the login server's end of a world's internal connection, or a game client, which instead XORs
    /// what it sends, lined up with the Position the server sends first.
    /// </summary>
    public sealed class Peer : InternalSession<Peer>, IDisposable
    {
        private readonly BlockingCollection<ArcanePacket> Packets = new BlockingCollection<ArcanePacket>();

        private Peer Begin()
        {
            this.PacketParser.OnPacketReceived += (s, e) => this.Packets.Add((ArcanePacket)e.Packet);
            this.Start();
            return this;
        }

        public static Peer Client(ushort Port)
        {
            TestEngine.Instance.ToString();
            Peer Peer;
            Assert.True(RemoteManager.Connect<Peer, ArcanePacketParser>(IPAddress.Loopback, Port, out Peer), "Can't connect to port " + Port + ".");
            Peer.PacketCrypto = null;
            ushort Position = Peer.Begin().Next(PacketList.XorOperations, XorOperations.SetTablePosition).UInt16();
            Peer.PacketCrypto = new XORCrypto { Position = Position, UseEncryption = true };
            return Peer;
        }

        public static Peer Server(ushort Port)
        {
            TestEngine.Instance.ToString();
            Peer Peer;
            Assert.True(RemoteManager.Connect<Peer, ArcanePacketParser>(IPAddress.Loopback, Port, out Peer), "Can't connect to port " + Port + ".");
            return Peer.Begin();
        }

        public static Peer Internal(TcpListener Listener)
        {
            var Accept = Listener.AcceptSocketAsync();
            Assert.True(Accept.Wait(60000), "No server connected to the internal listener.");
            var Peer = new Peer();
            var Parser = new ArcanePacketParser();
            Parser.Initialize(Peer);
            Peer.Initialize(1, Accept.Result, Parser, new byte[16384], 0, 16384);
            return Peer.Begin();
        }

        /// <summary>
        /// The next packet with this opcode; packets with others before it are skipped.
        /// </summary>
        public ArcanePacket Next(byte Header, byte Type, int TimeoutMS = 10000)
        {
            ArcanePacket Packet;
            while (this.Packets.TryTake(out Packet, TimeoutMS))
                if (Packet.Header == Header && Packet.Type == Type)
                    return Packet;
            throw new TimeoutException(string.Format("No packet {0}/{1} received.", Header, Type));
        }

        /// <summary>
        /// The next packet, which must have this opcode.
        /// </summary>
        public ArcanePacket Receive(byte Header, byte Type, int TimeoutMS = 10000)
        {
            ArcanePacket Packet;
            Assert.True(this.Packets.TryTake(out Packet, TimeoutMS), "Nothing received.");
            Assert.Equal(ArcanePacket.GetOpCode(Header, Type), Packet.OpCode);
            return Packet;
        }

        public void Send(byte Header, byte Type, Action<ArcanePacket> Write = null)
        {
            using (var Packet = new ArcanePacket(Header, Type))
            {
                if (Write != null)
                    Write(Packet);
                this.Send(Packet);
            }
        }

        /// <summary>
        /// Sends these packets in one write, so the server parses them from one read.
        /// </summary>
        public void SendTogether(params ArcanePacket[] Packets)
        {
            var Data = new System.Collections.Generic.List<byte>();
            foreach (var Packet in Packets)
            {
                byte[] Bytes = Packet.ToArray();
                this.PacketCrypto.Encrypt(ref Bytes, 0, Bytes.Length);
                this.PrepareBytesToSend(ref Bytes);
                Data.AddRange(Bytes);
            }
            this.RemoteSocket.Send(Data.ToArray());
        }

        public bool WaitClosed(int TimeoutMS = 10000)
        {
            return Wait(() => !this.IsOpened, TimeoutMS);
        }

        public static bool Wait(Func<bool> Condition, int TimeoutMS = 10000)
        {
            var Watch = Stopwatch.StartNew();
            while (!Condition())
            {
                if (Watch.ElapsedMilliseconds > TimeoutMS)
                    return false;
                Thread.Sleep(50);
            }
            return true;
        }
    }
    /// <summary>
    /// Reads of a received packet that fail the test when the packet is too short.
    /// </summary>
    public static class Read
    {
        public static byte Byte(this ArcanePacket Packet) { byte Value; Assert.True(Packet.ReadByte(out Value)); return Value; }
        public static bool Bool(this ArcanePacket Packet) { bool Value; Assert.True(Packet.ReadBool(out Value)); return Value; }
        public static ushort UInt16(this ArcanePacket Packet) { ushort Value; Assert.True(Packet.ReadUInt16(out Value)); return Value; }
        public static int Int32(this ArcanePacket Packet) { int Value; Assert.True(Packet.ReadInt32(out Value)); return Value; }
        public static long Int64(this ArcanePacket Packet) { long Value; Assert.True(Packet.ReadInt64(out Value)); return Value; }
        public static string String(this ArcanePacket Packet, int Length) { string Value; Assert.True(Packet.ReadString(out Value, Length)); return Value; }
    }
}

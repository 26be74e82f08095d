/*
 * Tests the engine's packet path over a loopback TCP socket, with the test holding the far end.
 * Connect makes an engine session through RemoteManager, accepts its socket and can register a
 * TestClient with a shared PacketManager. The test side builds, encrypts and frames packets with
 * Body and Frame and reads replies with ReceiveBody. Handled packets reach On_Test1, which records
 * them in Received for AssertReceived and answers 9/2. Each test needs the engine that
 * EngineFixture starts, and every handled test shares the one static Manager and queue.
 */
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using Arcane.Engine.Cryptography;
using Arcane.Engine.Network;
using Arcane.Engine.Network.Clients;
using Arcane.Engine.Network.Packets;
using Arcane.Engine.Network.Sessions;
using Xunit;

namespace Arcane.Tests.Engine
{
    /// <summary>
    /// A handler attribute whose header is fixed at 9, so [TestHandler(1)] keys a method to opcode
    /// 9/1.
    /// </summary>
    public sealed class TestHandler : ArcanePacketHandler
    {
        public TestHandler(byte Type) : base(9, Type) { }
    }

    public sealed class XorTestSession : FiestaSession<XorTestSession> { }
    public sealed class AesTestSession : InternalSession<AesTestSession> { }

    public sealed class TestClient : ClientBase
    {
        public TestClient(iSession Session) : base(Session) { }
    }

    public sealed class TypedTestClient : ClientBase<TypedTestClient, XorTestSession>
    {
        public TypedTestClient(XorTestSession Session) : base(Session) { }
    }

    /// <summary>
    /// Packets through a real loopback socket: the engine session reads, decrypts and cuts them, and
    /// PacketManager hands them to the handler its key picks.
    /// </summary>
    [Collection("Engine")]
    public class PacketTests
    {
        /// <summary>
        /// Static because the handler method is static; the blocking queue lets a test thread wait
        /// for packets that a session thread handles.
        /// </summary>
        private static readonly BlockingCollection<Tuple<byte, byte, uint, string>> Received = new BlockingCollection<Tuple<byte, byte, uint, string>>();
        private static PacketManager Manager;

        /// <summary>
        /// Keyed to 9/1. It reads a number and a 16-byte string, records the packet, and answers
        /// 9/2 with the number plus one, so 41 comes back as 42.
        /// </summary>
        [TestHandler(1)]
        public static void On_Test1(TestClient Client, iPacket Packet)
        {
            var Arcane = (ArcanePacket)Packet;
            uint Number;
            string Text;
            Packet.ReadUInt32(out Number);
            Packet.ReadString(out Text, 16);
            Received.Add(Tuple.Create(Arcane.Header, Arcane.Type, Number, Text));
            using (var Reply = new ArcanePacket(9, 2))
            {
                Reply.WriteUInt32(Number + 1);
                Client.Send(Reply);
            }
        }

        /// <summary>
        /// xUnit builds a new instance for each test, but the manager is static, so only the first
        /// constructor creates it. The manager is given the attribute's type name.
        /// </summary>
        public PacketTests(EngineFixture Fixture)
        {
            Manager = Manager ?? new PacketManager(typeof(TestHandler).Name);
        }

        /// <summary>
        /// Port 0 lets the OS pick a free port. The engine session connects as the client, and the
        /// accepted socket is the test's end. The listener stops after one accept. With Handled
        /// false, nothing is registered and the session is not started, so the dispose test can
        /// build its own client.
        /// </summary>
        private static Socket Connect<pSessionType>(out pSessionType Session, bool Handled = true) where pSessionType : SessionBase, iSession, new()
        {
            var Listener = new TcpListener(IPAddress.Loopback, 0);
            Listener.Start();
            Assert.True(RemoteManager.Connect<pSessionType, ArcanePacketParser>(IPAddress.Loopback, (ushort)((IPEndPoint)Listener.LocalEndpoint).Port, out Session));
            Socket Remote = Listener.AcceptSocket();
            Listener.Stop();
            // A five-second timeout makes ReceiveBody fail instead of blocking forever when no
            // reply comes.
            Remote.ReceiveTimeout = 5000;
            if (!Handled)
                return Remote;
            // The client goes to the manager before Start, so it is in place before the session
            // begins reading.
            Manager.HandleClient(new TestClient(Session));
            Session.Start();
            return Remote;
        }

        private static byte[] Body(uint Number, string Text)
        {
            using (var Packet = new ArcanePacket(9, 1))
            {
                Packet.WriteUInt32(Number);
                Packet.WriteString(Text, 16);
                return Packet.ToArray();
            }
        }

        /// <summary>
        /// One length byte, then the body, so a body must stay under 256 bytes. For example, a
        /// 22-byte body becomes 23 bytes that start with 22.
        /// </summary>
        private static byte[] Frame(byte[] Body)
        {
            var Framed = new byte[Body.Length + 1];
            Framed[0] = (byte)Body.Length;
            Buffer.BlockCopy(Body, 0, Framed, 1, Body.Length);
            return Framed;
        }

        private static byte[] ReceiveBody(Socket Remote)
        {
            var Length = new byte[1];
            Assert.Equal(1, Remote.Receive(Length));
            var Body = new byte[Length[0]];
            // Receive may return fewer bytes than asked, so it loops until the whole body has
            // arrived.
            for (int Read = 0; Read < Body.Length;)
                Read += Remote.Receive(Body, Read, Body.Length - Read, SocketFlags.None);
            return Body;
        }

        private static void AssertReceived(uint Number, string Text)
        {
            Tuple<byte, byte, uint, string> Packet;
            // Waits up to five seconds for the handler. The expected tuple also pins the opcode to
            // 9/1.
            Assert.True(Received.TryTake(out Packet, 5000));
            Assert.Equal(Tuple.Create((byte)9, (byte)1, Number, Text), Packet);
        }

        [Fact]
        public void ClientXorPacketsReachTheirHandlerWhetherSplitOrJoined()
        {
            XorTestSession Session;
            using (Socket Remote = Connect(out Session))
            {
                // The server sends its XOR table position first, and the test seeds its own
                // XORCrypto from it.
                Session.SendXorPosition();
                using (var Position = new ArcanePacket(ReceiveBody(Remote)))
                {
                    Assert.Equal(PacketList.XorOperations, Position.Header);
                    Assert.Equal(XorOperations.SetTablePosition, Position.Type);
                    ushort Start;
                    Assert.True(Position.ReadUInt16(out Start));
                    var Crypto = new XORCrypto { Position = Start };
                    // Every packet goes through this one XORCrypto, and each is encrypted in the
                    // order it is sent.
                    Func<uint, string, byte[]> Encrypted = (n, t) => { var b = Body(n, t); Crypto.Encrypt(ref b, 0, b.Length); return Frame(b); };

                    Remote.Send(Encrypted(7, "seven"));
                    AssertReceived(7, "seven");

                    byte[] Split = Encrypted(8, "eight");
                    // The first 5 bytes go alone, and the pause lets the session read them before
                    // the rest comes. The packet must still be handled once, whole.
                    Remote.Send(Split, 0, 5, SocketFlags.None);
                    System.Threading.Thread.Sleep(200);
                    Remote.Send(Split, 5, Split.Length - 5, SocketFlags.None);
                    AssertReceived(8, "eight");

                    // Two frames in one write must both be cut out and handled in order.
                    byte[] First = Encrypted(9, "nine"), Second = Encrypted(10, "ten"), Both = new byte[First.Length + Second.Length];
                    First.CopyTo(Both, 0);
                    Second.CopyTo(Both, First.Length);
                    Remote.Send(Both);
                    AssertReceived(9, "nine");
                    AssertReceived(10, "ten");
                }
            }
        }

        [Fact]
        public void InternalSessionPacketsMakeAnAesRoundTrip()
        {
            AesTestSession Session;
            using (Socket Remote = Connect(out Session))
            {
                // Both ends use a default AES256Crypto, so the test can encrypt what it sends and
                // decrypt the reply.
                var Crypto = new AES256Crypto();
                byte[] Sent = Body(41, "internal");
                Crypto.Encrypt(ref Sent, 0, Sent.Length);
                Remote.Send(Frame(Sent));
                AssertReceived(41, "internal");

                byte[] Reply = ReceiveBody(Remote);
                Crypto.Decrypt(ref Reply, 0, Reply.Length);
                using (var Packet = new ArcanePacket(Reply))
                {
                    uint Number;
                    // On_Test1 replies 9/2 with 41 + 1.
                    Assert.Equal(ArcanePacket.GetOpCode(9, 2), Packet.OpCode);
                    Assert.True(Packet.ReadUInt32(out Number));
                    Assert.Equal(42u, Number);
                }
            }
        }

        [Fact]
        public void DisposingATypedClientRunsEveryHandlerAndClosesItsSession()
        {
            XorTestSession Session;
            // Unhandled, so this test builds its own TypedTestClient on the session.
            using (Socket Remote = Connect(out Session, false))
            {
                var Raised = new System.Collections.Generic.List<string>();
                var Client = new TypedTestClient(Session);
                Client.OnDispose += (s, e) => Raised.Add("typed dispose");
                ((ClientBase)Client).OnDispose += (s, e) => Raised.Add("dispose");
                ((iSession)Session).OnClose += (s, e) => Raised.Add("close");
                Client.Dispose();
                // The typed client's handler runs first, then the base ClientBase handler, then
                // the session's OnClose.
                Assert.Equal(new[] { "typed dispose", "dispose", "close" }, Raised);
                Assert.False(Session.IsOpened);
            }
        }
    }
}

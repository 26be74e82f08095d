/*
 * Starts the auth server executable once per test class and drives it over sockets in two roles:
 * as game clients (version check, login, world list, world select) and as world servers on the
 * internal port (authenticate, ready, status updates, transfer answers). Helpers build clients at
 * each stage: Client optionally passes the version check, LoggedIn then logs in as "tester", and
 * WorldServer registers a world. Replies are checked against the loaded ServerConfig and against
 * account rows read straight from the Auth database. All tests share one server process and its
 * world slot, so WorldServer retries while an earlier world's leave is still being processed.
 */
using System;
using System.Net;
using System.Threading;
using Arcane.Auth.Game.Authentication;
using Arcane.Engine.Game;
using Arcane.Engine.Game.Accounts;
using Arcane.Engine.Game.Worlds;
using Arcane.Engine.Network;
using Arcane.Engine.Network.Config;
using Arcane.Engine.Network.Packets;
using Arcane.Engine.Tools;
using Xunit;
using C = Arcane.Auth.Network.GameOpCode.Client.H3;
using S = Arcane.Auth.Network.GameOpCode.Server.H3;
using W = Arcane.Engine.Network.InternalOpCode.World;
using A = Arcane.Engine.Network.InternalOpCode.Auth;

namespace Arcane.Tests.Auth
{
    /// <summary>
    /// Shared by every test in AuthServerTests: the config and the host process are created by the
    /// field initializers, which run before the constructor.
    /// </summary>
    public sealed class AuthFixture : IDisposable
    {
        public readonly ServerConfig Config = SerializationHelper.LoadFile<ServerConfig>(TestEngine.Root + "Config/ServerConfig.xml");
        public readonly ServerHost Host = ServerHost.Start("001_ArcaneAuth", "Arcane.Auth.exe", "ArcaneAuth");

        public AuthFixture()
        {
            // Blocks for up to 10000 ms until the server logs that its internal listener on the
            // configured port has started, so no test connects too early; if it fails, the fixture
            // and every test with it fail.
            Assert.True(Host.WaitForLog("Socket", "Startup", "Listener '127.0.0.1:" + Config.AuthServer.Internal.Port + "' has been started.", 10000));
        }

        public void Dispose()
        {
            Host.Dispose();
        }
    }

    [Collection("Engine")]
    public class AuthServerTests : IClassFixture<AuthFixture>
    {
        private readonly ServerConfig Config;
        private readonly ServerHost Host;
        /// <summary>
        /// The tests expect the first configured world to be the one the server hands out and lists
        /// first.
        /// </summary>
        private WorldConfig World { get { return Config.Worlds[0]; } }

        public AuthServerTests(AuthFixture Fixture)
        {
            this.Config = Fixture.Config;
            this.Host = Fixture.Host;
        }

        /// <summary>
        /// Connects to the game port. With Version true it sends the client year and version and
        /// waits for VersionAllowed, so later packets come from a checked client. With false the
        /// connection stays unchecked, which the refusal tests rely on.
        /// </summary>
        private Peer Client(bool Version = true)
        {
            var Client = Peer.Client(Config.AuthServer.Game.Port);
            if (Version)
            {
                Client.Send(3, (byte)C.Version, p => { p.WriteUInt16(VersionManager.ClientYear); p.WriteUInt16(VersionManager.ClientVersion); });
                Client.Receive(3, (byte)S.VersionAllowed);
            }
            return Client;
        }

        private Peer LoggedIn()
        {
            var Client = this.Client();
            // Name and password are both written as fixed 32-byte strings; an account "tester"
            // with that password must already exist.
            Client.Send(3, (byte)C.Login, p => { p.WriteString("tester", 32); p.WriteString("tester", 32); });
            // The new world list arrives only after a successful login, so receiving it is the
            // login check.
            Client.Receive(3, (byte)S.WorldlistNew);
            return Client;
        }

        /// <summary>A world server holding the first free world; retries while the last one's leave is pending.</summary>
        private Peer WorldServer(out byte WorldID)
        {
            // The loop has no bound of its own; the assertion ends it after at most 51 tries,
            // about ten seconds of 200 ms pauses.
            for (int i = 0; ; i++)
            {
                var World = Peer.Server(Config.AuthServer.Internal.Port);
                World.Send(1, (byte)W.H1.Authenticate);
                var Response = World.Receive(1, (byte)A.H1.AuthenticationResponse);
                bool Accepted;
                Assert.True(Response.ReadBool(out Accepted));
                // A refusal, or an accepted reply without a world ID, drops this connection and
                // tries again after a pause.
                if (Accepted && Response.ReadByte(out WorldID))
                    return World;
                World.Dispose();
                Assert.True(i < 50, "No free world.");
                Thread.Sleep(200);
            }
        }

        /// <summary>
        /// Reads the account row directly from the Auth database, so tests see what the server
        /// wrote rather than a cached object; asserts the name exists.
        /// </summary>
        private static iAccount Account(string Name)
        {
            using (var Con = DatabaseManager.GetConnection(DatabaseType.Auth))
            using (var Command = Con.CreateCommand())
            {
                Command.CommandText = "SELECT TOP 1 * FROM Accounts WHERE Name = @pName";
                Command.Parameters.AddWithValue("@pName", Name);
                using (var Reader = Command.ExecuteReader())
                {
                    Assert.True(Reader.Read());
                    return new Account(Reader);
                }
            }
        }

        /// <summary>
        /// Reads one world-list packet of the given type. It checks that the count equals the
        /// number of configured worlds and that the first entry is the first world, then returns
        /// that entry's status; later entries are not read.
        /// </summary>
        private WorldStatus ListedStatus(Peer Client, S Type)
        {
            var List = Client.Receive(3, (byte)Type);
            byte Count, ID, Status;
            string Name;
            // A single & instead of && makes every read run even after one fails, and the
            // assertion covers all four.
            Assert.True(List.ReadByte(out Count) & List.ReadByte(out ID) & List.ReadString(out Name, 16) & List.ReadByte(out Status));
            Assert.Equal(new[] { Config.Worlds.Count, World.WorldID }, new[] { (int)Count, ID });
            return (WorldStatus)Status;
        }

        /// <summary>Asks for the list again until the world shows this status.</summary>
        private void AwaitListed(Peer Client, WorldStatus Status)
        {
            // Peer.Wait repeats the lambda until it returns true. Each round sends one re-request
            // and reads one resend, so requests and replies stay paired.
            Assert.True(Peer.Wait(() => { Client.Send(3, (byte)C.WorldReRequest); return ListedStatus(Client, S.WorldlistResend) == Status; }));
        }

        /// <summary>
        /// The reply must carry the expected status, the world's configured game IP and port, and
        /// the given account ID. WorldSelect passes 0 for a world that is registered but not yet
        /// ready.
        /// </summary>
        private static void AssertWorldServerIP(Peer Client, WorldStatus Status, WorldConfig World, long AccountID)
        {
            var Packet = Client.Receive(3, (byte)S.WorldServerIP);
            byte Value;
            string IP;
            ushort Port;
            long ID;
            Assert.True(Packet.ReadByte(out Value) & Packet.ReadString(out IP, 16) & Packet.ReadUInt16(out Port) & Packet.ReadInt64(out ID));
            Assert.Equal(new object[] { Status, World.Game.IP, World.Game.Port, AccountID }, new object[] { (WorldStatus)Value, IP, Port, ID });
        }

        /// <summary>
        /// The error comes in a packet with header 4 and type 2 and must be CouldNotConnect.
        /// Callers raise the timeout when the server has to wait out an unanswered transfer first.
        /// </summary>
        private static void AssertConnectError(Peer Client, int TimeoutMS = 10000)
        {
            ushort Error;
            Assert.True(Client.Receive(4, 2, TimeoutMS).ReadUInt16(out Error));
            Assert.Equal(GameConnectError.CouldNotConnect, (GameConnectError)Error);
        }

        /// <summary>Answers the transfer request the world server gets for the tester account.</summary>
        private static void AnswerTransfer(Peer World, bool? Accept)
        {
            // Reads the account ID and a 15-byte IP string. It expects the tester account
            // connecting from loopback.
            var Request = World.Receive(2, (byte)A.H2.GenerateClientTransfer);
            long ID;
            string IP;
            Assert.True(Request.ReadInt64(out ID) & Request.ReadString(out IP, 15));
            Assert.Equal(new object[] { Account("tester").ID, "127.0.0.1" }, new object[] { ID, IP });
            // With null the world stays silent, so the auth server has to time the transfer out
            // itself.
            if (Accept.HasValue)
                World.Send(2, (byte)W.H2.ClientTransferResponse, p => { p.WriteInt64(ID); p.WriteBool(Accept.Value); });
        }

        [Fact]
        public void VersionCheck()
        {
            using (var Right = Client())
            using (var Wrong = Client(false))
            {
                // Only the client that passed the check counts as authenticated for the file check.
                Right.Send(3, (byte)C.FileHash);
                Right.Receive(3, (byte)S.FilecheckAllow);

                // Sends a version one below the expected one. Because of the ushort cast, a
                // ClientVersion of 0 wraps to 65535, which still does not match.
                Wrong.Send(3, (byte)C.Version, p => { p.WriteUInt16(VersionManager.ClientYear); p.WriteUInt16((ushort)(VersionManager.ClientVersion - 1)); });
                Wrong.Receive(3, (byte)S.VersionIncorrect);
            }
        }

        [Fact]
        public void FileCheckBeforeVersionClosesConnection()
        {
            using (var Client = this.Client(false))
            {
                // A file hash sent before any version packet makes the server close the
                // connection.
                Client.Send(3, (byte)C.FileHash);
                Assert.True(Client.WaitClosed());
            }
        }

        [Fact]
        public void RefusedPacketWithAnotherQueuedClosesOnlyThatClient()
        {
            using (var Client = this.Client(false))
            using (var FileHash = new ArcanePacket(3, (byte)C.FileHash))
            using (var Version = new ArcanePacket(3, (byte)C.Version))
            {
                // Both packets go out together, so the version packet is already queued behind the
                // refused one. The connection must still close.
                Client.SendTogether(FileHash, Version);
                Assert.True(Client.WaitClosed());
            }
            // A fresh client that passes the version check shows the server still serves other
            // clients after closing that one.
            this.Client().Dispose();
        }

        [Fact]
        public void ClientsThatLeaveFreeTheirPacketThreads()
        {
            // 300 connect-and-close cycles may leave at most 3 more threads than before, within 30
            // seconds. The failure message reports both counts.
            int Before = Host.Threads;
            for (int i = 0; i < 300; i++)
                Peer.Client(Config.AuthServer.Game.Port).Dispose();
            Assert.True(Peer.Wait(() => Host.Threads <= Before + 3, 30000), Before + " threads before, " + Host.Threads + " after.");
        }

        [Fact]
        public void LoginUpdatesAccountAndSendsWorldList()
        {
            // LastLogin is read before the login so the new value can be shown to be later.
            DateTime Before = Account("tester").LastLogin;
            using (var Client = this.Client())
            {
                Client.Send(3, (byte)C.Login, p => { p.WriteString("tester", 32); p.WriteString("tester", 32); });
                ListedStatus(Client, S.WorldlistNew);

                var After = Account("tester");
                Assert.True(After.IsOnline && After.LastLogin > Before);
                Assert.Equal("127.0.0.1", After.LastIP);
            }
            // Both an unknown name and a wrong password for an existing name must leave the client
            // not logged in.
            foreach (var Name in new[] { "nobody", "tester" })
                using (var Refused = this.Client())
                {
                    Refused.Send(3, (byte)C.Login, p => { p.WriteString(Name, 32); p.WriteString("wrong", 32); });
                    // Not logged in, so asking for the world list ends the connection.
                    Refused.Send(3, (byte)C.WorldReRequest);
                    Assert.True(Refused.WaitClosed());
                }
        }

        [Fact]
        public void WorldListReRequestResends()
        {
            using (var Client = LoggedIn())
            {
                Client.Send(3, (byte)C.WorldReRequest);
                ListedStatus(Client, S.WorldlistResend);
            }
        }

        [Fact]
        public void WorldSelect()
        {
            byte ID;
            using (var Client = LoggedIn())
            using (var World = WorldServer(out ID))
            {
                long AccountID = Account("tester").ID;
                // No world with ID 200 is registered here, so this select fails with the connect
                // error.
                Client.Send(3, (byte)C.WorldSelect, p => p.WriteByte(200));
                AssertConnectError(Client);

                // Registered but not ready: the client only gets the address and status.
                Client.Send(3, (byte)C.WorldSelect, p => p.WriteByte(ID));
                AssertWorldServerIP(Client, WorldStatus.Initializing, this.World, 0);

                // After ServerReady the world is listed as Low. AwaitListed waits for that before
                // the next select.
                World.Send(1, (byte)W.H1.ServerReady);
                AwaitListed(Client, WorldStatus.Low);

                Client.Send(3, (byte)C.WorldSelect, p => p.WriteByte(ID));
                // A ready world triggers a transfer request to the world server, which must be
                // answered before the client's reply is read.
                AnswerTransfer(World, true);
                AssertWorldServerIP(Client, WorldStatus.Low, this.World, AccountID);

                World.Send(1, (byte)W.H1.UpdateWorldStatus, p => p.WriteByte((byte)WorldStatus.Medium));
                AwaitListed(Client, WorldStatus.Medium);
                Client.Send(3, (byte)C.WorldSelect, p => p.WriteByte(ID));
                AnswerTransfer(World, true);
                AssertWorldServerIP(Client, WorldStatus.Medium, this.World, AccountID);

                Client.Send(3, (byte)C.WorldSelect, p => p.WriteByte(ID));
                // A refused transfer reaches the client as the connect error.
                AnswerTransfer(World, false);
                AssertConnectError(Client);

                Client.Send(3, (byte)C.WorldSelect, p => p.WriteByte(ID));
                AnswerTransfer(World, null);
                // An unanswered transfer is only reported once the server's own timeout passes, so
                // this waits up to 45000 ms.
                AssertConnectError(Client, 45000);
            }
        }

        [Fact]
        public void WorldServerRegistration()
        {
            byte ID;
            using (var Client = LoggedIn())
            using (var World = WorldServer(out ID))
            using (var Second = Peer.Server(Config.AuthServer.Internal.Port))
            {
                Assert.Equal(this.World.WorldID, ID);
                Second.Send(1, (byte)W.H1.Authenticate);
                bool Accepted;
                Assert.True(Second.Receive(1, (byte)A.H1.AuthenticationResponse).ReadBool(out Accepted));
                // While the first connection holds the world, no free world remains, so the second
                // authentication is refused.
                Assert.False(Accepted);

                World.Send(1, (byte)W.H1.ServerReady);
                AwaitListed(Client, WorldStatus.Low);

                // Status updates from the world server appear in the client's world list.
                World.Send(1, (byte)W.H1.UpdateWorldStatus, p => p.WriteByte((byte)WorldStatus.High));
                AwaitListed(Client, WorldStatus.High);
            }
        }

        [Fact]
        public void LogoutClearsOnlineUnlessTransfering()
        {
            byte ID;
            using (var World = WorldServer(out ID))
            {
                World.Send(1, (byte)W.H1.ServerReady);
                using (var Transfering = LoggedIn())
                {
                    AwaitListed(Transfering, WorldStatus.Low);
                    Transfering.Send(3, (byte)C.WorldSelect, p => p.WriteByte(ID));
                    AnswerTransfer(World, true);
                    // Disposing right after the address reply drops the client while its transfer
                    // is pending.
                    Transfering.Receive(3, (byte)S.WorldServerIP);
                }
                // Gives the server a second to handle the disconnect. The account must stay online
                // because the transfer was accepted.
                Thread.Sleep(1000);
                Assert.True(Account("tester").IsOnline);
            }
            // A plain login and disconnect with no transfer must end with the account marked
            // offline.
            LoggedIn().Dispose();
            Assert.True(Peer.Wait(() => !Account("tester").IsOnline));
        }
    }
}

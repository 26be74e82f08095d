/*
 * Runs the world server program against the tests. WorldRun opens the login server's internal
 * listener, and the accepted connection becomes the Login peer. That peer answers the world's
 * Authenticate and waits for ServerReady. Tests then drive client transfers through Login and
 * connect game clients as Peers. SendLogin, CharacterList, Characters and IsOnline compare what
 * clients receive with rows read straight from the databases. The last test starts the real login
 * server as well and follows a client from login to world.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Arcane.Auth.Game.Authentication;
using Arcane.Engine.Data.Maps;
using Arcane.Engine.Game;
using Arcane.Engine.Game.Accounts;
using Arcane.Engine.Game.Transfers;
using Arcane.Engine.Game.Worlds;
using Arcane.Engine.Network.Config;
using Arcane.Engine.Tools;
using Arcane.World.Network;
using Xunit;
using AuthCode = Arcane.Auth.Network.GameOpCode;
using AuthOp = Arcane.Engine.Network.InternalOpCode.Auth;
using WorldOp = Arcane.Engine.Network.InternalOpCode.World;

namespace Arcane.Tests.World
{
    /// <summary>
    /// The world server under mono-service, with the tests playing the login server (an internal
    /// listener on its Internal address) and the clients.
    /// </summary>
    [Collection("Engine")]
    public class WorldServerTests
    {
        /// <summary>
        /// Read once from the shared config. Config is the first world, whose IDs and ports every
        /// test uses.
        /// </summary>
        private static readonly ServerConfig Servers = SerializationHelper.LoadFile<ServerConfig>(TestEngine.Root + "Config/ServerConfig.xml");
        private static WorldConfig Config { get { return Servers.Worlds[0]; } }

        /// <summary>
        /// A started world joined to the test's login server, and the clients the test opened.
        /// </summary>
        private sealed class WorldRun : IDisposable
        {
            /// <summary>
            /// The world server connects to this port as if to its login server.
            /// </summary>
            private readonly TcpListener Listener = new TcpListener(IPAddress.Loopback, Servers.AuthServer.Internal.Port);
            public readonly List<Peer> Clients = new List<Peer>();
            public readonly ServerHost World;
            public readonly Peer Login;

            public WorldRun(bool Accept = true)
            {
                // ReuseAddress lets each run bind the port again while the previous run's sockets
                // still linger.
                this.Listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                this.Listener.Start();
                // With WaitFor null there is no wait on the startup log. The up-to-60-second wait
                // for the internal connection stands in for it.
                this.World = ServerHost.Start("003_ArcaneWorld", "Arcane.World.exe", "ArcaneWorld", null);
                try
                {
                    this.Login = Peer.Internal(this.Listener);
                    this.Login.Next((byte)InternalOpType.H1, (byte)WorldOp.H1.Authenticate);
                    // A refusal carries only false. An acceptance adds the world ID, and only then
                    // is ServerReady awaited.
                    this.Login.Send((byte)InternalOpType.H1, (byte)AuthOp.H1.AuthenticationResponse, p =>
                    {
                        p.WriteBool(Accept);
                        if (Accept)
                            p.WriteByte(Config.WorldID);
                    });
                    if (Accept)
                        this.Login.Next((byte)InternalOpType.H1, (byte)WorldOp.H1.ServerReady, 60000);
                }
                catch
                {
                    // Kills the world and frees the port before the failure goes up, since the
                    // caller's using never gets the object.
                    this.Dispose();
                    throw;
                }
            }

            public Peer Client()
            {
                var Client = Peer.Client(Config.Game.Port);
                this.Clients.Add(Client);
                return Client;
            }

            /// <summary>
            /// Sends GenerateClientTransfer and returns the answer for that account.
            /// </summary>
            public bool Transfer(long AccountID, string IP = "127.0.0.1")
            {
                // The IP field is 15 bytes wide.
                this.Login.Send((byte)InternalOpType.H2, (byte)AuthOp.H2.GenerateClientTransfer, p =>
                {
                    p.WriteInt64(AccountID);
                    p.WriteString(IP, 15);
                });
                // Next skips any other packets. The answer echoes the account ID before its bool.
                var Response = this.Login.Next((byte)InternalOpType.H2, (byte)WorldOp.H2.ClientTransferResponse);
                Assert.Equal(AccountID, Response.Int64());
                return Response.Bool();
            }

            /// <summary>
            /// Clients close first, then the world process is killed, then the login peer and
            /// listener go. Login is null when the internal connection failed.
            /// </summary>
            public void Dispose()
            {
                this.Clients.ForEach(c => c.Dispose());
                this.World.Dispose();
                if (this.Login != null)
                    this.Login.Dispose();
                this.Listener.Stop();
            }
        }

        /// <summary>
        /// Looked up by name on every read, through the engine's AccountManager.
        /// </summary>
        private static long Tester
        {
            get
            {
                iAccount Account;
                Assert.True(AccountManager.GetAccountByName("tester", out Account));
                return Account.ID;
            }
        }

        /// <summary>
        /// The client's world login: the address it was given, then the account ID.
        /// </summary>
        private static void SendLogin(Peer Client, long AccountID)
        {
            // The fields are the world's IP in 16 bytes, its port, the account ID and 56 zero
            // bytes.
            Client.Send((byte)InternalOpType.H3, (byte)GameOpCode.Client.H3.Login, p =>
            {
                p.WriteString(Config.Game.IP, 16);
                p.WriteUInt16(Config.Game.Port);
                p.WriteInt64(AccountID);
                p.WriteNulls(56);
            });
        }

        /// <summary>
        /// Each character of the list as "slot|ID|name|level|class|male|hair|colour|face|map".
        /// </summary>
        private static string[] CharacterList(Peer Client)
        {
            var Packet = Client.Next((byte)InternalOpType.H3, (byte)GameOpCode.Server.H3.CharacterList);
            // The leading 16-bit value is skipped. The next byte is the character count.
            Packet.UInt16();
            var List = new string[Packet.Byte()];
            for (int i = 0; i < List.Length; i++)
                List[i] = string.Join("|", Packet.Byte(), Packet.Int32(), Packet.String(20), Packet.Byte(), Packet.Byte(), Packet.Bool(),
                    Packet.Byte(), Packet.Byte(), Packet.Byte(), Packet.String(32));
            // No bytes may follow the last character.
            Assert.Equal(0, Packet.Remaining);
            return List;
        }

        private static SqlDataReader Query(DatabaseType Database, string Sql, string Parameter, object Value)
        {
            var Command = DatabaseManager.GetConnection(Database).CreateCommand();
            Command.CommandText = Sql;
            Command.Parameters.Add(new SqlParameter(Parameter, Value));
            // CloseConnection makes disposing the reader also close the connection it came from.
            return Command.ExecuteReader(System.Data.CommandBehavior.CloseConnection);
        }

        private static List<string> Characters(long AccountID)
        {
            var List = new List<string>();
            // Columns are taken by position, in the same order as CharacterList's fields, so rows
            // and packets turn into comparable strings.
            using (var Row = Query(DatabaseType.Game, "SELECT * FROM Characters WHERE AccountID = @pAccountID", "@pAccountID", AccountID))
                while (Row.Read())
                    List.Add(string.Join("|", Row.GetByte(3), Row.GetInt32(0), Row.GetString(2), Row.GetByte(9), Row.GetByte(8),
                        Row.GetBoolean(18), Row.GetByte(19), Row.GetByte(20), Row.GetByte(21), Row.GetString(4)));
            // An empty list would make the comparisons pass without checking anything.
            Assert.NotEmpty(List);
            return List;
        }

        private static bool IsOnline()
        {
            using (var Reader = Query(DatabaseType.Auth, "SELECT TOP 1 * FROM Accounts WHERE Name = @pName", "@pName", "tester"))
                return Reader.Read() && Reader.GetBoolean(8);
        }

        [Fact]
        public void StartLoadsDataStartsNormalMapsAndManagers()
        {
            using (var Run = new WorldRun())
            {
                var Fields = MapDataProvider.FieldInfos;
                // The expected number of normal maps comes from the map data the test engine
                // loaded.
                int Normal = Enumerable.Range(0, Fields.Count).Count(i => !Fields[i].MapInfo.IsKingdomMap);
                Assert.Contains(Run.World.Log("Game", "Information"), l => l.Contains("Started " + Normal + " normal maps."));
                Assert.Contains(Run.World.Log("Engine", "Startup"), l => l.Contains("Database connections initialized successfully."));
                Assert.True(Run.World.WaitForLog("Engine", "Startup", "Engine completly started.", 10000));
                // Log splits on newlines, so a trailing newline leaves an empty last line, and
                // that line is ignored.
                Assert.Empty(Run.World.Log("Engine", "Exceptions").Where(l => l.Length > 0));
            }
        }

        [Fact]
        public void JoinsLoginServerOpensItsListenerAndReportsReady()
        {
            using (var Run = new WorldRun())
            {
                Assert.Contains(Run.World.Log("Game", "Success"), l => l.Contains("Authentication success. World ID: " + Config.WorldID));
                Run.Client();
                Assert.Contains(Run.World.Log("Socket", "Startup"), l => l.Contains(Config.Game.IP + ":" + Config.Game.Port));
            }
        }

        [Fact]
        public void RefusedByLoginServerLogsIt()
        {
            using (var Run = new WorldRun(false))
                Assert.True(Run.World.WaitForLog("Game", "Error", "No more worlds are required.", 10000));
        }

        [Fact]
        public void TransferIsAnsweredAndExpiresUnused()
        {
            using (var Run = new WorldRun())
            {
                // An account ID of long.MaxValue is expected to be refused.
                Assert.False(Run.Transfer(long.MaxValue));
                Assert.True(Run.Transfer(Tester));
                // Waits two seconds past the transfer timeout, so the unused transfer has expired
                // before the client logs in.
                Thread.Sleep(ServerTransferBase<Arcane.World.Network.GameClient>.DefaultTimeout + TimeSpan.FromSeconds(2));
                var Client = Run.Client();
                SendLogin(Client, Tester);
                // 4/2 carries the connect error code.
                Assert.Equal((ushort)GameConnectError.World, Client.Next(4, 2).UInt16());
            }
        }

        [Fact]
        public void WorldLoginSendsTheAccountsCharacters()
        {
            using (var Run = new WorldRun())
            {
                Assert.True(Run.Transfer(Tester));
                var Client = Run.Client();
                SendLogin(Client, Tester);
                Assert.Equal(Characters(Tester).OrderBy(c => c), CharacterList(Client).OrderBy(c => c));
            }
        }

        [Fact]
        public void WorldLoginWithoutTransferOrFromAnotherAddressIsRefused()
        {
            using (var Run = new WorldRun())
            {
                var Client = Run.Client();
                SendLogin(Client, Tester);
                Assert.Equal((ushort)GameConnectError.World, Client.Next(4, 2).UInt16());

                Assert.True(Run.Transfer(Tester, "127.0.0.2"));
                Client = Run.Client();
                SendLogin(Client, Tester);
                Assert.True(Client.WaitClosed());
            }
        }

        [Fact]
        public void LoadStatusFollowsConnectionsAndIsSentToLoginServer()
        {
            using (var Run = new WorldRun())
            {
                // Load is connections over MaxConnections in percent. With a limit of 30: 9
                // clients are 30% (Low), 10 are 33.3…% (Medium, above 33.3), 19 are 63.3% (Medium)
                // and 20 are 66.7% (High).
                Func<int, WorldStatus> Expected = n => n * 100.0 / Config.Game.MaxConnections <= 33.3 ? WorldStatus.Low
                    : n * 100.0 / Config.Game.MaxConnections <= 66.6 ? WorldStatus.Medium : WorldStatus.High;
                WorldStatus Last = WorldStatus.Low;
                Action<int> Check = n =>
                {
                    // An UpdateWorldStatus packet is awaited only when the expected level changes.
                    // Other packets in between are skipped.
                    if (Expected(n) != Last)
                        Assert.Equal(Last = Expected(n), (WorldStatus)Run.Login.Next((byte)InternalOpType.H1, (byte)WorldOp.H1.UpdateWorldStatus).Byte());
                };
                // Clients are added until the level reaches High.
                for (int n = 1; Last != WorldStatus.High; n++)
                {
                    Run.Client();
                    Check(n);
                }
                // Clients are disposed from the last one. After index n goes, n clients remain,
                // which is the count Check receives.
                for (int n = Run.Clients.Count - 1; Last != WorldStatus.Low; n--)
                {
                    Run.Clients[n].Dispose();
                    Check(n);
                }
            }
        }

        [Fact]
        public void LogoutMarksTheAccountOffline()
        {
            using (var Run = new WorldRun())
            {
                iAccount Account;
                Assert.True(AccountManager.GetAccountByName("tester", out Account));
                // The account is set online first, so the logout must clear the flag and not just
                // leave it unset.
                Account.IsOnline = true;
                AccountManager.UpdateAccountState(Account);
                Assert.True(Run.Transfer(Account.ID));
                var Client = Run.Client();
                SendLogin(Client, Account.ID);
                CharacterList(Client);
                Assert.True(IsOnline());
                Client.Dispose();
                // Polls up to 100 times at 100 ms, about ten seconds, for the flag to drop.
                for (int i = 0; i < 100 && IsOnline(); i++)
                    Thread.Sleep(100);
                Assert.False(IsOnline());
            }
        }

        [Fact]
        public void ClientGoesFromLoginServerToTheWorldAndGetsItsCharacters()
        {
            // Both real servers run here, so the world's transfer comes from the login server and
            // not from the test.
            using (var Auth = ServerHost.Start("001_ArcaneAuth", "Arcane.Auth.exe", "ArcaneAuth"))
            using (var World = ServerHost.Start("003_ArcaneWorld", "Arcane.World.exe", "ArcaneWorld"))
            {
                var Login = Peer.Client(Servers.AuthServer.Game.Port);
                Login.Send(3, (byte)AuthCode.Client.H3.Version, p =>
                {
                    p.WriteUInt16(VersionManager.ClientYear);
                    p.WriteUInt16(VersionManager.ClientVersion);
                });
                Login.Next(3, (byte)AuthCode.Server.H3.VersionAllowed);
                Login.Send(3, (byte)AuthCode.Client.H3.Login, p => { p.WriteString("tester", 32); p.WriteString("tester", 32); });
                Login.Next(3, (byte)AuthCode.Server.H3.WorldlistNew);
                Login.Send(3, (byte)AuthCode.Client.H3.WorldSelect, p => p.WriteByte(Config.WorldID));
                var Address = Login.Next(3, (byte)AuthCode.Server.H3.WorldServerIP);
                // The WorldServerIP fields are read in order: a byte that is skipped, the IP in 16
                // bytes, the port, and a 64-bit value that the world login sends as the account
                // ID.
                Address.Byte();
                Assert.Equal(Config.Game.IP, Address.String(16));
                var Client = Peer.Client(Address.UInt16());
                // The login connection closes before the world login.
                Login.Dispose();
                SendLogin(Client, Address.Int64());
                Assert.Equal(Characters(Tester).OrderBy(c => c), CharacterList(Client).OrderBy(c => c));
                Client.Dispose();
            }
        }
    }
}

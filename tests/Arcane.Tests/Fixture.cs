using System;
using System.IO;
using System.Linq;
using System.Net;
using Arcane.Engine;
using Arcane.Engine.Config;
using Arcane.Engine.Data;
using Arcane.Engine.Game.Accounts;
using Arcane.Engine.Network;
using Arcane.Engine.Tools;
using Arcane.Stubs.SqlServer;
using Xunit;

namespace Arcane.Tests
{
    /// <summary>
    /// The one GameEngine this test process may hold, started through the engine's own Start (its
    /// service installed first), with the SQL Server stand-in hosted in this process on the port
    /// the programs' configs name, and the engine's pre-data, data and logic steps run.
    /// </summary>
    public sealed class TestEngine : GameEngine
    {
        public static readonly string Root = FindRoot();
        public static readonly string ServicesFile = Path.Combine(Path.GetTempPath(), "arcane-tests-services-" + System.Diagnostics.Process.GetCurrentProcess().Id + ".txt");
        public static SqlServerStub Sql { get; private set; }

        private static readonly Lazy<TestEngine> Lazy = new Lazy<TestEngine>(Create);
        public static TestEngine Instance { get { return Lazy.Value; } }

        private static string FindRoot()
        {
            var Folder = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!File.Exists(Path.Combine(Folder.FullName, "Arcane.slnx")))
                Folder = Folder.Parent;
            return Folder.FullName + Path.DirectorySeparatorChar;
        }

        /// <summary>
        /// Does nothing: running it makes this assembly the entry assembly, which GameEngine reads
        /// and the test host leaves unset.
        /// </summary>
        private static void Main()
        {
        }

        private static TestEngine Create()
        {
            if (System.Reflection.Assembly.GetEntryAssembly() == null)
                AppDomain.CurrentDomain.ExecuteAssembly(typeof(TestEngine).Assembly.Location);
            File.Delete(ServicesFile);
            Environment.SetEnvironmentVariable("ARCANE_SERVICES_FILE", ServicesFile);
            Sql = SqlServerStub.Start(new IPEndPoint(IPAddress.Loopback, 1433), Root + "Database");
            var Engine = new TestEngine();
            Engine.Setup(new EngineConfig
            {
                DefaultEncoding = "utf-8",
                Service = new ServiceConfig { Name = "ArcaneTests", DisplayName = "Arcane Tests" },
                Database = new DatabaseConfig { Host = "127.0.0.1,1433", Username = "arcane", Password = "arcane", DB_Auth = "DB_Auth", DB_Game = "DB_Game" },
                Game = new GameConfig { GameData = Root + "GameData" },
                Data = new DataConfig { LoadMapData = true, LoadItemData = true, LoadCharacterData = true },
            });
            WinServiceManager.Install("ArcaneTests", "Arcane Tests", Engine.StartExecutable);
            // The service is installed, so Start reaches ServiceBase.Run, which returns at once
            // outside mono-service and leaves the engine running.
            Engine.Start();
            RemoteManager.OnEngineStart();
            DatabaseManager.Initialize();
            DataManager.Initialize();
            AccountManager.OnEngineStart();
            AppDomain.CurrentDomain.ProcessExit += (s, e) => Engine.Stop();
            return Engine;
        }

        /// <summary>
        /// The lines of one of this process's logs, e.g. ("Engine", "Warnings").
        /// </summary>
        public static string[] Log(string Folder, string Type)
        {
            string Path = Instance.StartDirectory + Folder + "\\" + Type + ".log";
            return File.Exists(Path) ? File.ReadAllLines(Path) : new string[0];
        }
    }

    /// <summary>
    /// Hands <see cref="TestEngine.Instance"/> to the tests of the "Engine" collection.
    /// </summary>
    public sealed class EngineFixture
    {
        public TestEngine Engine { get; } = TestEngine.Instance;
    }

    [CollectionDefinition("Engine")]
    public sealed class EngineCollection : ICollectionFixture<EngineFixture>
    {
    }
}

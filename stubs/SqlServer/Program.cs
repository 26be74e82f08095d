// Stand-in for SQL Server: starts the listener from App.config (Address, Port, ScriptsDirectory) or the arguments [port] [scripts folder].
using System;
using System.Configuration;
using System.Net;
using System.Threading;

namespace Arcane.Stubs.SqlServer
{
    public static class Program
    {
        public static void Main(string[] Args)
        {
            var Settings = ConfigurationManager.AppSettings;
            var Address = IPAddress.Parse(Settings["Address"] ?? "127.0.0.1");
            var Port = int.Parse(Args.Length > 0 ? Args[0] : Settings["Port"] ?? "1433");
            var Scripts = Args.Length > 1 ? Args[1] : Settings["ScriptsDirectory"];
            var Stub = SqlServerStub.Start(new IPEndPoint(Address, Port), string.IsNullOrEmpty(Scripts) ? null : Scripts);
            Console.WriteLine("SQL Server stand-in listening on {0}; databases: {1}", Stub.EndPoint, string.Join(", ", Stub.Catalog.Databases.Keys));
            Thread.Sleep(Timeout.Infinite);
        }
    }
}

// Stand-in for SQL Server: listens on a loopback TCP endpoint and serves each client connection with a TdsSession.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Arcane.Stubs.SqlServer
{
    /// <summary>A running stand-in; Dispose stops it. Start it with <see cref="Start"/>.</summary>
    public sealed class SqlServerStub : IDisposable
    {
        /// <summary>The address and port it listens on (port 0 given to Start is resolved here).</summary>
        public IPEndPoint EndPoint { get; private set; }

        public Catalog Catalog { get; private set; }

        private TcpListener Listener;
        private readonly List<TcpClient> Clients = new List<TcpClient>();

        /// <summary>Loads the scripts (default: <see cref="FindScriptsDirectory"/>) and starts listening.</summary>
        public static SqlServerStub Start(IPEndPoint EndPoint, string ScriptsDirectory = null)
        {
            var Stub = new SqlServerStub { Catalog = Catalog.Load(ScriptsDirectory ?? FindScriptsDirectory()) };
            Stub.Listener = new TcpListener(EndPoint);
            Stub.Listener.Start();
            Stub.EndPoint = (IPEndPoint)Stub.Listener.LocalEndpoint;
            new Thread(Stub.Accept) { IsBackground = true, Name = "SQL Server stand-in" }.Start();
            return Stub;
        }

        /// <summary>The first folder named Database holding *.sql files, beside this assembly or in a folder above it.</summary>
        public static string FindScriptsDirectory()
        {
            var Start = Path.GetDirectoryName(new Uri(typeof(SqlServerStub).Assembly.CodeBase).LocalPath);
            for (var Folder = new DirectoryInfo(Start); Folder != null; Folder = Folder.Parent)
            {
                var Candidate = Path.Combine(Folder.FullName, "Database");
                if (Directory.Exists(Candidate) && Directory.GetFiles(Candidate, "*.sql").Any())
                    return Candidate;
            }
            throw new DirectoryNotFoundException("No Database folder with *.sql files above " + Start);
        }

        private void Accept()
        {
            try
            {
                while (true)
                {
                    var Client = Listener.AcceptTcpClient();
                    Client.NoDelay = true;
                    lock (Clients)
                        Clients.Add(Client);
                    new Thread(() => Serve(Client)) { IsBackground = true }.Start();
                }
            }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
        }

        private void Serve(TcpClient Client)
        {
            try
            {
                new TdsSession(Client.GetStream(), Catalog).Run();
            }
            catch (IOException) { }
            catch (ObjectDisposedException) { }
            catch (Exception E)
            {
                Console.Error.WriteLine("SQL Server stand-in: connection dropped: {0}", E);
            }
            finally
            {
                lock (Clients)
                    Clients.Remove(Client);
                Client.Close();
            }
        }

        public void Dispose()
        {
            Listener.Stop();
            lock (Clients)
            {
                foreach (var Client in Clients)
                    Client.Close();
                Clients.Clear();
            }
        }
    }
}

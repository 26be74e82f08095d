using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Arcane.Engine.Tools;

namespace Arcane.Tests
{
    /// <summary>
    /// Runs one server program from its build folder under mono-service, as the README does, with
    /// its service installed in the tests' services file and the SQL stand-in of
    /// <see cref="TestEngine"/>; Dispose kills it.
    /// </summary>
    public sealed class ServerHost : IDisposable
    {
        public string Directory { get; private set; }
        private Process Process;

        /// <param name="Folder">The program's folder, e.g. "001_ArcaneAuth".</param>
        /// <param name="Exe">e.g. "Arcane.Auth.exe".</param>
        /// <param name="Service">The service name in the program's config.</param>
        /// <param name="WaitFor">The engine startup log line to wait for.</param>
        /// <param name="ServicesFile">The service stand-in's file for this start; null for the tests' own, with the service installed first.</param>
        public static ServerHost Start(string Folder, string Exe, string Service, string WaitFor = "Engine completly started.", string ServicesFile = null)
        {
            TestEngine.Instance.ToString();
            var Host = new ServerHost { Directory = TestEngine.Root + Folder + "/bin/Debug/" };
            foreach (string Logs in new[] { "Engine", "Game", "Socket" })
                if (System.IO.Directory.Exists(Host.Directory + Logs))
                    System.IO.Directory.Delete(Host.Directory + Logs, true);
            if (ServicesFile == null && !WinServiceManager.IsServiceInstalled(Service))
                WinServiceManager.Install(Service, Service, Host.Directory + Exe);
            string Lock = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".lock");
            var Info = new ProcessStartInfo("mono-service", "--no-daemon -l:" + Lock + " -d:" + Host.Directory + " " + Exe)
            {
                UseShellExecute = false,
                WorkingDirectory = Host.Directory,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            Info.EnvironmentVariables["MONO_IOMAP"] = "all";
            if (ServicesFile != null)
                Info.EnvironmentVariables["ARCANE_SERVICES_FILE"] = ServicesFile;
            Host.Process = Process.Start(Info);
            AppDomain.CurrentDomain.ProcessExit += (s, e) => Host.Dispose();
            Host.Process.OutputDataReceived += (s, e) => { };
            Host.Process.ErrorDataReceived += (s, e) => { };
            Host.Process.BeginOutputReadLine();
            Host.Process.BeginErrorReadLine();
            if (WaitFor != null && !Host.WaitForLog("Engine", "Startup", WaitFor, 60000))
            {
                string Log = string.Join(Environment.NewLine, Host.Log("Engine", "Startup").Concat(Host.Log("Engine", "Exceptions")));
                Host.Dispose();
                throw new TimeoutException(Exe + " did not log '" + WaitFor + "':" + Environment.NewLine + Log);
            }
            return Host;
        }

        /// <summary>
        /// The lines of one of the server's logs, e.g. ("Game", "World").
        /// </summary>
        public string[] Log(string Folder, string Type)
        {
            string Path = this.Directory + Folder + "/" + Type + ".log";
            if (!File.Exists(Path))
                return new string[0];
            using (var Stream = new FileStream(Path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var Reader = new StreamReader(Stream))
                return Reader.ReadToEnd().Split(new[] { Environment.NewLine }, StringSplitOptions.None);
        }

        public bool WaitForLog(string Folder, string Type, string Text, int TimeoutMS)
        {
            var Watch = Stopwatch.StartNew();
            while (Watch.ElapsedMilliseconds < TimeoutMS)
            {
                if (this.Log(Folder, Type).Any(l => l.Contains(Text)))
                    return true;
                if (this.Process.HasExited)
                    return false;
                Thread.Sleep(100);
            }
            return false;
        }

        /// <summary>The number of threads the server's process runs now.</summary>
        public int Threads
        {
            get { return System.IO.Directory.GetDirectories("/proc/" + this.Process.Id + "/task").Length; }
        }

        public bool WaitForExit(int TimeoutMS)
        {
            return this.Process.WaitForExit(TimeoutMS);
        }

        public void Dispose()
        {
            try
            {
                if (!this.Process.HasExited)
                {
                    this.Process.Kill();
                    this.Process.WaitForExit(10000);
                }
            }
            catch (InvalidOperationException) { }
        }
    }
}

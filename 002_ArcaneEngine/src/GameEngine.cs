/*
 * Runs the engine's lifecycle as a Windows service. Start either installs the service for the
 * running executable and exits, or hands control to the service host, whose OnStart runs
 * StartInternal on a new thread. StartInternal collects static methods tagged with the engine and
 * game start attributes, grouped by key. It runs key 0 of each group before DataManager.Initialize
 * and the other keys in ascending order after it, then raises OnStartupComplete. Stop only logs
 * and clears IsRunning; each start phase checks that flag and exits the process when it is false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Arcane.Engine;
using Arcane.Engine.Log;
using Arcane.Engine.Tools;
using Arcane.Engine.Data;
using Arcane.Engine.Config;
using System.ServiceProcess;
using System.Reflection;
using System.Windows.Forms;

namespace Arcane.Engine
{
    public abstract class GameEngine : iGameEngine
    {
        #region Variables

        private EventHandler _OnStartupComplete;

        /// <summary>
        /// Set once by the constructor. The service class and the log classes reach the engine
        /// through it, so a second engine is refused rather than replacing it.
        /// </summary>
        internal static GameEngine InternalInstance { get; private set; }

        public string StartDirectory { get; private set; }
        public string StartExecutable { get; private set; }

        public bool IsRunning { get; private set; }
        public bool IsStartupComplete { get; private set; }

        /// <summary>
        /// Add and remove swap the delegate with a compare-and-exchange and retry when another
        /// thread changed the field between the read and the swap, so concurrent subscribers never
        /// overwrite each other and no lock is needed.
        /// </summary>
        public event EventHandler OnStartupComplete
        {
            add
            {
                EventHandler Current = this._OnStartupComplete;
                EventHandler Expected;
                do
                {
                    Expected = Current;
                    EventHandler Updated = (EventHandler)Delegate.Combine(Expected, value);
                    Current = Interlocked.CompareExchange<EventHandler>(ref this._OnStartupComplete, Updated, Expected);
                }
                while (Current != Expected);
            }
            remove
            {
                EventHandler Current = this._OnStartupComplete;
                EventHandler Expected;
                do
                {
                    Expected = Current;
                    EventHandler Updated = (EventHandler)Delegate.Remove(Expected, value);
                    Current = Interlocked.CompareExchange<EventHandler>(ref this._OnStartupComplete, Updated, Expected);
                }
                while (Current != Expected);
            }
        }

        /// <summary>
        /// Gets the current time of the game.
        /// </summary>
        public GameTime CurrentTime { get; internal set; }
        /// <summary>
        /// Gets the total uptime since the engine started.
        /// </summary>
        public TimeSpan TotalUpTime { get; internal set; }

        /// <summary>
        /// Gets the current config.
        /// </summary>
        public iEngineConfig Config { get; private set; }

        #endregion

        protected GameEngine()
        {
            // InternalInstance is static, so a second construction in the same AppDomain throws.
            if (InternalInstance != null)
                throw new InvalidOperationException("Can only load one instance of this class at once.");
            InternalInstance = this;
            this.StartDirectory = AppDomain.CurrentDomain.BaseDirectory.ToEscapedString("\\");
            this.StartExecutable = Assembly.GetEntryAssembly().CodeBase.Replace("file:///", "").Replace("/", "\\");
            this.CurrentTime = (GameTime)DateTime.Now;
        }

        /// <summary>
        /// Used to setup needed properties and classes.
        /// </summary>
        /// <param name="Config">Configfile which works with this engine.</param>
        public bool Setup(iEngineConfig Config)
        {
            // Setup has to come before Start, because Start reads Config.Service for the service
            // name and display name.
            this.Config = Config;
            return true;
        }
        
        /// <summary>
        /// Starts the engine.
        /// </summary>
        public bool Start()
        {
            // The flag is raised first, because StartInternal and InvokeStartMethods stop as soon
            // as they see it false.
            this.IsRunning = true;
            EngineWorker.Initialize();
            EngineLog.Write(EngineLogType.Startup, "-----------------------------------------------------------------------");
            EngineLog.Write(EngineLogType.Startup, "Starting engine...{0}", Environment.NewLine);
            EngineLog.Write(EngineLogType.Startup, "Searching windows service...");
            // Both branches end the call: installing exits the process, and ServiceBase.Run blocks
            // while the service runs.
            if (!WinServiceManager.IsServiceInstalled(this.Config.Service.Name))
            {
                EngineLog.Write(EngineLogType.Startup, "Installing service...");
                bool Success = false;
                string Result = "";
                try
                {
                    // Success takes the Install result inside the condition. A false result is
                    // turned into an exception, so both kinds of failure share the catch's message
                    // and logging.
                    if (!(Success = WinServiceManager.Install(this.Config.Service.Name, this.Config.Service.DisplayName, this.StartExecutable)))
                        throw new InvalidOperationException("Unknown error occured.");
                    else
                        Result = "Service upload success";

                }
                catch (Exception ex)
                {
                    Success = false;
                    Result = "Service upload failed." + Environment.NewLine + "Check exception log for more informations.";
                    EngineLog.Write(ex, "Error installing service:");
                }
                finally //wird hier ausgeführt nachdem alle nötigen prozesse beendet sind!
                {
                    // Whatever the outcome, the result is logged and shown, then the engine stops
                    // and the process exits with code 0. An install run therefore never goes on
                    // into startup; the next launch finds the service and takes the other branch.
                    EngineLog.Write(EngineLogType.Startup, Result + Environment.NewLine);
                    MessageBox.Show(Result, "Service upload", MessageBoxButtons.OK, Success ? MessageBoxIcon.Asterisk : MessageBoxIcon.Error);
                    this.Stop();
                    Environment.Exit(0);
                }
            }
            else
            {
                EngineLog.Write(EngineLogType.Startup, "Windows service found. Starting up...{0}", Environment.NewLine);
                // Startup continues on the thread that GameEngineService.OnStart creates, not on
                // this one.
                ServiceBase.Run(new GameEngineService());
            }

            return true;
        }

        /// <summary>
        /// Starts with the starting process.
        /// </summary>
        internal void StartInternal()
        {
            // Each call returns the tagged methods grouped by key, and key 0 holds the pre-data
            // phase. Inside a group, InvokeStartMethods orders the methods by the pair's first
            // value.
            var StartMethods = Reflector.Global.GetStartMethods<EngineStartAttribute>();
            var GameMethods = Reflector.Global.GetStartMethods<GameStartAttribute>();

            //Pre data startup
            EngineLog.Write(EngineLogType.Startup, "Loading pre data...{0}", Environment.NewLine);
            GameLog.Write(GameLogType.Startup, "Loading pre data...{0}", Environment.NewLine);
            if (StartMethods.ContainsKey(0))
            {
                // False means a method threw or Stop was called, and either way the process exits
                // before data loading.
                if (!this.InvokeStartMethods(StartMethods[0]) || !this.IsRunning)
                {
                    Environment.Exit(0);
                    return;
                }
            }

            if (GameMethods.ContainsKey(0))
            {
                if (!this.InvokeStartMethods(GameMethods[0]) || !this.IsRunning)
                {
                    Environment.Exit(0);
                    return;
                }
            }
            EngineLog.Write(EngineLogType.Startup, "Pre data successfully loaded.{0}", Environment.NewLine);
            GameLog.Write(GameLogType.Startup, "Pre data successfully loaded.{0}", Environment.NewLine);

            //mainstartup (data)
            EngineLog.Write(EngineLogType.Startup, "Loading data...{0}", Environment.NewLine);
            DateTime LoadStart = DateTime.Now;
            try
            {
                // If loading throws, the exception is logged, the engine stops and the process
                // exits.
                DataManager.Initialize();
            }
            catch (Exception ex)
            {
                EngineLog.Write(ex, "Error loading data:");
                this.Stop();
                Environment.Exit(0);
                return;
            }

            // Stop may have been called from the service's OnStop while data was loading.
            if (!this.IsRunning)
            {
                this.Stop();
                Environment.Exit(0);
                return;
            }

            TimeSpan ts = DateTime.Now - LoadStart;
            // Whole seconds are counted over the total, so minutes are not dropped. For example,
            // 61.25 s logs "61secs. and 250ms.".
            EngineLog.Write(EngineLogType.Startup, "Data loaded in {0}{1}ms.{2}", ts.TotalSeconds >= 1 ? (int)ts.TotalSeconds + "secs. and " : "", ts.Milliseconds, Environment.NewLine);

            //mainstartup (full)
            EngineLog.Write(EngineLogType.Startup, "Performing full start...{0}", Environment.NewLine);
            GameLog.Write(GameLogType.Startup, "Performing full start...{0}", Environment.NewLine);

            // Nonzero keys run after the data load, in ascending order, and every engine group
            // runs before any game group. For example, engine keys 2 and 1 with game key 1 run as
            // engine 1, engine 2, game 1.
            foreach (var methods in StartMethods.Where(k => k.Key != 0).OrderBy(k => k.Key))
            {
                if (!this.InvokeStartMethods(methods.Value) || !this.IsRunning)
                {
                    Environment.Exit(0);
                    return;
                }
            }

            foreach (var methods in GameMethods.Where(k => k.Key != 0).OrderBy(k => k.Key))
            {
                if (!this.InvokeStartMethods(methods.Value) || !this.IsRunning)
                {
                    Environment.Exit(0);
                    return;
                }
            }
            EngineLog.Write(EngineLogType.Startup, "Engine completly started.");
            GameLog.Write(GameLogType.Startup, "Game completly started.");
            // The flag is set before the handlers run, so a handler already sees the startup as
            // complete.
            this.IsStartupComplete = true;
            // Read once, so a handler removed meanwhile cannot leave a null to invoke.
            EventHandler OnStartupComplete = this._OnStartupComplete;
            if (OnStartupComplete != null)
            {
                OnStartupComplete.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Perform an startup method.
        /// </summary>
        /// <param name="Methods">The method to invoke.</param>
        private bool InvokeStartMethods(IEnumerable<Pair<uint, MethodInfo>> Methods)
        {
            try
            {
                // IsRunning is checked before each method, so a Stop during a phase halts it
                // between two methods and returns false.
                foreach (var method in Methods.OrderBy(p => p.First))
                {
                    if(!this.IsRunning)
                        return false;

                    // Invoking with a null target and no arguments requires static, parameterless
                    // methods; any other kind throws and is handled below.
                    method.Second.Invoke(null, null);
                }
                return true;
            }
            catch (Exception ex)
            {
                // Failures that follow a Stop are not logged, only reported as false.
                if (this.IsRunning)
                {
                    // MethodInfo.Invoke wraps a thrown exception in a TargetInvocationException,
                    // so the inner exception holds the real error and is logged instead.
                    ex = ex.InnerException ?? ex;
                    EngineLog.Write(ex, "Error starting up:");
                    EngineLog.Write(EngineLogType.Startup, "An critical error occured while starting up. See exception log for more informations.");
                }
                return false;
            }
        }

        /// <summary>
        /// Stopps the engine.
        /// </summary>
        public void Stop()
        {
            EngineLog.Write(EngineLogType.Startup, "Stopping engine...");
            EngineLog.Write(EngineLogType.Startup, "-----------------------------------------------------------------------");
            // Only the flag changes. Running startup code notices it at its next check, and no
            // thread is halted directly.
            this.IsRunning = false;
        }
    }

    internal sealed class GameEngineService : ServiceBase
    {
        protected override void OnStart(string[] args)
        {
            // StartInternal runs on its own thread so OnStart can return to the service controller
            // while startup goes on.
            new Thread(GameEngine.InternalInstance.StartInternal).Start();
            base.OnStart(args);
        }

        protected override void OnStop()
        {
            // IsRunning is cleared so the startup thread stops, then the process ends with exit
            // code 0.
            GameEngine.InternalInstance.Stop();
            Environment.Exit(0);
            base.OnStop();
        }
    }
}

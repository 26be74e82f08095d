using System;
using Arcane.Engine.Config;

namespace Arcane.Engine
{
    /// <summary>
    /// The engine of a process, as <see cref="GameEngine"/> implements it.
    /// </summary>
    public interface iGameEngine
    {
        string StartDirectory { get; }
        bool IsRunning { get; }
        bool IsStartupComplete { get; }
        iEngineConfig Config { get; }

        bool Setup(iEngineConfig Config);
        bool Start();
        void Stop();
    }
}

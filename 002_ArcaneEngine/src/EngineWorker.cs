/*
 * Runs a worker thread that, while the engine reports running, advances the engine clock about
 * once per millisecond: each pass adds the time since the previous pass to the total uptime and
 * publishes a new GameTime as the current time. It also forces a garbage collection at most once
 * every 30 seconds. Each Initialize call starts another such thread.
 */
using System;
using System.Threading;

namespace Arcane.Engine
{
    internal static class EngineWorker
    {
        internal static void Initialize()
        {
            // The thread is not a background thread, so it keeps the process alive until IsRunning
            // turns false.
            new Thread(Work).Start();
        }

        static void Work()
        {
            DateTime lastTime = DateTime.Now;
            DateTime lastGCTime = DateTime.Now;

            while (GameEngine.InternalInstance.IsRunning)
            {
                try
                {
                    // Update current game time.
                    DateTime newTime = DateTime.Now;

                    // The first pass measures from the start of Work, so its difference is near
                    // zero.
                    TimeSpan timeDifference = newTime - lastTime;

                    lastTime = newTime;
                    GameEngine.InternalInstance.TotalUpTime += timeDifference;

                    GameTime gameTime = new GameTime(newTime, timeDifference, GameEngine.InternalInstance.TotalUpTime);
                    GameEngine.InternalInstance.CurrentTime = gameTime;

                    // Every 30 seconds we'll collect the garbage.
                    if (newTime.Subtract(lastGCTime).TotalSeconds >= 30)
                    {
                        GC.Collect();
                        lastGCTime = newTime;
                    }
                }
                catch (Exception ex)
                {
                    // Errors raised after shutdown has begun are not logged.
                    if (GameEngine.InternalInstance.IsRunning)
                    {
                        EngineLog.Write(ex, "Error performing worker functions:");
                    }
                }
                finally
                {
                    // Slow down the loop (reduce load) to 1ms (1000 times per second.)
                    Thread.Sleep(1); 
                }
            }
        }
    }
}

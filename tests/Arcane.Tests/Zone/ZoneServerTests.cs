/*
 * Runs the zone server twice against one temp services file. The first run must write a service
 * entry and exit once its message box is dismissed. The second run, reusing that file, must log
 * the start steps in order with no non-empty exception lines.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace Arcane.Tests.Zone
{
    public class ZoneServerTests
    {
        /// <summary>
        /// The first start under mono-service installs the service, shows the result in a message
        /// box and ends; the second runs the start steps in order up to the full start.
        /// </summary>
        [Fact]
        public void InstallsOnFirstStartAndStartsOnSecond()
        {
            string Services = Path.GetTempFileName();
            using (var Zone = ServerHost.Start("004_ArcaneZone", "Arcane.Zone.exe", "ArcaneZone", "Service upload success", Services))
            {
                // Presses Return in the visible window titled "Service upload" so the first run
                // can exit; the pattern's dot also matches the space.
                Process.Start("xdotool", "search --sync --onlyvisible --name ^Service.upload$ windowfocus --sync key Return").WaitForExit(30000);
                Assert.True(Zone.WaitForExit(30000));
                Assert.StartsWith("ArcaneZone\tArcane Zone Server\t", File.ReadAllText(Services));
            }
            using (var Zone = ServerHost.Start("004_ArcaneZone", "Arcane.Zone.exe", "ArcaneZone", ServicesFile: Services))
            {
                var Log = Zone.Log("Engine", "Startup").ToList();
                string[] Steps = { "Windows service found.", "Initializing database connections...", "Database connections initialized successfully.",
                    "Loading data...", "- Loaded", "Data loaded in", "Performing full start...", "Engine completly started." };
                // Maps each step to the first log line containing it, or -1 if none does; a list
                // equal to its sorted copy means the indexes never decrease.
                var Order = Steps.Select(Step => Log.FindIndex(l => l.Contains(Step))).ToList();
                Assert.DoesNotContain(-1, Order);
                Assert.Equal(Order.OrderBy(i => i), Order);
                Assert.Empty(Zone.Log("Engine", "Exceptions").Where(l => l.Length > 0));
            }
        }
    }
}

using System.Linq;
using Xunit;

namespace Arcane.Tests.Zone
{
    public class ZoneServerTests
    {
        [Fact]
        public void StartsUnderMonoServiceWithDataAndDatabase()
        {
            using (var Zone = ServerHost.Start("004_ArcaneZone", "Arcane.Zone.exe", "ArcaneZone"))
            {
                var Log = Zone.Log("Engine", "Startup");
                Assert.Contains(Log, l => l.Contains("Database connections initialized successfully."));
                Assert.Contains(Log, l => l.Contains("Loaded") && l.Contains("maps"));
                Assert.Contains(Log, l => l.Contains("Loaded") && l.Contains("items"));
                Assert.Contains(Log, l => l.Contains("Loaded") && l.Contains("classes"));
                Assert.Empty(Zone.Log("Engine", "Exceptions").Where(l => l.Length > 0));
            }
        }
    }
}

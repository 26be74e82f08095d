/*
 * Checks that WinServiceManager reports a name installed only after Install, and that a second
 * Install of that name returns false.
 */
using Arcane.Engine.Tools;
using Xunit;

namespace Arcane.Tests.Service
{
    [Collection("Engine")]
    public class WinServiceManagerTests
    {
        public WinServiceManagerTests(EngineFixture Fixture) { }

        [Fact]
        public void ReportsAServiceInstalledOnlyAfterInstallingIt()
        {
            // The name must be free at the start, which the per-process services file that
            // TestEngine deletes provides.
            Assert.False(WinServiceManager.IsServiceInstalled("ArcaneServiceTest"));
            Assert.True(WinServiceManager.Install("ArcaneServiceTest", "Arcane Service Test", "/srv/Arcane.Test.exe"));
            Assert.True(WinServiceManager.IsServiceInstalled("ArcaneServiceTest"));
            Assert.False(WinServiceManager.Install("ArcaneServiceTest", "Arcane Service Test", "/srv/Arcane.Test.exe"));
        }
    }
}

/*
 * Checks that a fresh game, after ten frames, shows the crosshair, the fast-items bar, a balance
 * of 100 and version 0.1.0 in its UI dump.
 */
using Xunit;

namespace Game.Tests
{
    public sealed class StartTests
    {
        [Fact]
        public void Start_ShowsTheHud()
        {
            using var play = new Play();

            var ui = play.Do("10", "ui");

            Assert.Contains("[CrosshairView]", ui);
            Assert.Contains("inventory-fast-items-container", ui);
            Assert.Contains("balance-amount \"100\"", ui);
            Assert.Contains("version-label \"0.1.0\"", ui);
        }
    }
}

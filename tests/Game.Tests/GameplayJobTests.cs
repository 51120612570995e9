using System.Linq;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The gameplay jobs as the program plays them from its start: offline, the guest login, then the play
    /// button's match against bots on the loopback server.
    /// </summary>
    [Collection("SBM scenes")]
    public class GameplayJobTests
    {
        private const string Offline = "{\"OfflineMode\":true}";

        private static readonly string[] ToTheMatch =
        {
            "frames 60", "click guestLoginButton", "frames 300", "click playButton", "frames 600"
        };

        // Job 42: the play button starts a match against bots; the Gameplay scene shows it, the player joins,
        // picks a loadout, and the round starts with the round state bar's clock running
        [Fact]
        public void PlayButtonStartsAnOfflineMatchThatThePlayerJoins()
        {
            string output = BootProgram.Run(Offline, null, false, ToTheMatch.Concat(new[]
            {
                "screen", "click JoinButtonView/pressedButton", "frames 60", "click LoadoutSlotView/slotButton", "frames 900", "screen", "quit"
            }).ToArray()).Output;

            string[] screens = output.Split("--- screen");
            Assert.Contains("(scenes: Gameplay)", screens[1]);
            Assert.Contains("scoreboardHeaderView: ScoreboardHeaderView", screens[1]);
            Assert.Contains("timer: text \"SKIRMISH\"", screens[1]);
            Assert.Contains("[SERVER] Client connected", output);
            Assert.Contains("Requesting loadout: 0", output);
            Assert.Contains("[GAME MODE] Game started", output);
            Assert.Contains("HUDView: HUDView", screens[2]);
            Assert.Matches("clockText: text \"[0-9]+:[0-9]{2}\"", screens[2]);
        }
    }
}

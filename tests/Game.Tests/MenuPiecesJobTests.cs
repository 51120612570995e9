using System.Linq;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The Clan screen, the friends list and deep links, driven from the start: example/Boot, offline, the guest login
    /// with the last player's data, then commands as a player's (and the OS's).
    /// </summary>
    public class MenuPiecesJobTests
    {
        private const string Features = "{\"FeatureSettings\":{\"PlayButton\":true,\"Armory\":true,\"Profile\":true,\"Clan\":true," +
            "\"Settings\":true,\"OmniMenu\":true,\"CurrencyView\":true}}";

        private const string Guest = "{\"OfflineMode\":true}";

        [Fact]
        public void TheClanNavButtonOpensTheClanScreenWithTheWaysIntoAClanForAPlayerWithoutOne()
        {
            string screen = Run(Guest, null, "click MenusNavButton:Clan", "frames 60", "screen");

            Assert.Matches(@"(?m)^ClanMenu\(Clone\): ClanMenu\n  searchButton: button\n  createButton: button$", screen);
        }

        [Fact]
        public void TheFriendsTabsAddButtonOpensTheUserSearch()
        {
            string screen = Run(Guest, null, "click OmniNavButton:Friends", "frames 60", "click FriendList/addFriendButton", "frames 5", "screen");

            Assert.Contains("headerText: text \"FRIENDS\"", screen);
            Assert.Contains("inputField: input \"\"\nmessageText: text \"\"\nbackButton: button\nsearchButton: button\n", screen);
        }

        [Fact]
        public void AScreenLinkOpenedBeforeTheLoginOpensThatScreenOnceHomeShows()
        {
            string screen = Run(Guest, "norvirio://clan", "screen");

            Assert.Matches(@"(?m)^ClanMenu\(Clone\): ClanMenu$", screen);
        }

        [Fact]
        public void TheRazerLinkOpensTheRazerPopupOnceHomeShows()
        {
            string screen = Run(Guest, "norvirio://razer", "screen");

            Assert.Contains("collectButton: button\ncancelButton: button\ncard: CardView\n", screen);
        }

        /// <summary>
        /// Runs the game with the player to the Home screen (offline, the guest login; the OS opening the link, if any,
        /// before it) and on the commands; returns what the last screen showed.
        /// </summary>
        private static string Run(string player, string link, params string[] commands)
        {
            string[] start = { "frames 60", link == null ? "" : "link " + link, "click guestLoginButton", "frames 300" };
            string output = BootProgram.Run(player, Features, false, start.Concat(commands).Append("quit").ToArray()).Output;
            return output.Substring(output.LastIndexOf("--- screen"));
        }
    }
}

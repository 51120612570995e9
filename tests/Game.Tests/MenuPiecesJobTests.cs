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
        public void TheFriendsTabListsThePlayersFriendsWithTheirPresenceAndItsAddButtonOpensTheUserSearch()
        {
            // Bo is online, Cy is not
            string player = "{\"OfflineMode\":true,\"LastLoggedUserData\":{\"profile\":{\"user_id\":7,\"alias\":\"Ace\",\"level_id\":2," +
                "\"avatar_id\":1,\"perk_id\":1,\"badge_id\":1},\"friends\":[{\"user_id\":9,\"alias\":\"Bo\"},{\"user_id\":11,\"alias\":\"Cy\"}]," +
                "\"friend_presence\":[{\"user_id\":9}],\"clan_member_presence\":[],\"inbox\":[],\"loadouts\":[{\"id\":0,\"primary_id\":1,\"secondary_id\":21}]," +
                "\"weapons\":[{\"id\":1,\"amount\":1}]}}";
            string screen = Run(player, null, "click OmniNavButton:Friends", "frames 60", "click FriendList/addFriendButton", "frames 5", "screen");

            Assert.Contains("  nameText: text \"Bo\"\n  text: text \"\"\n  statusText: text \"IN MENUS\"\n", screen);
            Assert.Contains("  nameText: text \"Cy\"\n  text: text \"\"\n  statusText: text \"OFFLINE\"\n", screen);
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

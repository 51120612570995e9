using System.Linq;
using Xunit;
using static Game.Tests.WebServiceTests;

namespace Game.Tests
{
    /// <summary>
    /// The Clan screen, the friends list and deep links, driven from the start: example/Boot, offline with the last
    /// player's data (or online with a local backend's answer), the guest login, then commands as a player's (and the OS's).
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
        public void ForAPlayerInAClanTheClanScreenShowsTheClanWithItsRoster()
        {
            // Online: one answer serves the login and the player's data, which holds the player's clan with its members
            using var backend = new Backend();
            backend.Answer(200, "{\"success\":true,\"data\":{\"auth\":{\"user_id\":7,\"user_token\":\"tok-7\"},\"current_time\":1700000000," +
                "\"profile\":{\"user_id\":7,\"alias\":\"Ace\",\"level_id\":2,\"valor\":1200,\"clan_id\":8,\"avatar_id\":1,\"perk_id\":1,\"badge_id\":1}," +
                "\"clan\":{\"clan\":{\"clan_id\":8,\"name\":\"Hawks\",\"motto\":\"Fly high\",\"tag\":\"HWK\",\"owner_id\":7,\"member_amount\":2}," +
                "\"members\":[{\"user_id\":7,\"alias\":\"Ace\",\"valor\":1200,\"clan_id\":8},{\"user_id\":9,\"alias\":\"Bo\",\"valor\":900,\"clan_id\":8}]}," +
                "\"loadouts\":[{\"id\":0,\"primary_id\":1,\"secondary_id\":21}],\"weapons\":[{\"id\":1,\"amount\":1}],\"weapon_types\":[],\"friends\":[]," +
                "\"friend_presence\":[],\"clan_member_presence\":[],\"inbox\":[]}}");
            string features = Features.Insert(1, "\"APISettings\":{\"APIURL\":\"" + backend.URL + "\",\"GameVersion\":1},");
            string output = BootProgram.Run(null, features, false, "frames 60", "click guestLoginButton", "frames 600", "click MenusNavButton:Clan",
                "frames 60", "screen", "quit").Output;
            string screen = output.Substring(output.LastIndexOf("--- screen"));

            Assert.Matches("ClanMenu\\(Clone\\): ClanMenu\n  placeText: text \"1\"\n.*\n  nameText: text \"Ace\"\n(.*\n){2}  roleText: text \"FOUNDER\"\n", screen);
            Assert.Matches("  placeText: text \"2\"\n.*\n  nameText: text \"Bo\"\n(.*\n){2}  roleText: text \"MEMBER\"\n  valorText: text \"900\"\n", screen);
            Assert.Contains("  nameText: text \"Hawks\"\n  mottoText: text \"Fly high\"\n  text: text \"HWK\"\n", screen);
            Assert.DoesNotContain("createButton", screen);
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

            Assert.Contains("  nameText: text \"Bo\"\n  statusText: text \"IN MENUS\"\n", screen);
            Assert.Contains("  nameText: text \"Cy\"\n  statusText: text \"OFFLINE\"\n", screen);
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

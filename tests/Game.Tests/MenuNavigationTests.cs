using System.Linq;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The menus driven from the start: example/Boot, offline, the guest login, then clicks as a player's.
    /// </summary>
    public class MenuNavigationTests
    {
        /// <summary>
        /// A build with the menus' features on (the nav bar's buttons show only for the features a build has).
        /// </summary>
        private const string Features = "{\"FeatureSettings\":{\"PlayButton\":true,\"HomeNavigation\":true,\"Armory\":true," +
            "\"Store\":true,\"Profile\":true,\"Clan\":true,\"Settings\":true,\"OmniMenu\":true,\"CurrencyView\":true}}";

        [Fact]
        public void TheNavBarScrollsToTheArmoryAPushedScreenGoesBackToIt()
        {
            string[] screens = Screens("click MenusNavButton:Armory", "frames 60", "screen",
                "click perkParent/perkFlightSuitPrefab(Clone)/button", "frames 60", "screen",
                "click MenusBackButton", "frames 60", "screen");

            Assert.Contains("LoadoutSelection(Clone): LoadoutSelection", screens[0]);
            Assert.DoesNotContain("HomeView", screens[0]);
            Assert.Contains("PerkSelection(Clone): PerkSelection", screens[1]);
            Assert.DoesNotContain("LoadoutSelection", screens[1]);
            Assert.Contains("LoadoutSelection(Clone): LoadoutSelection", screens[2]);
            Assert.DoesNotContain("PerkSelection", screens[2]);
        }

        /// <summary>
        /// Runs the game offline to the menus (guest login) on the commands; returns each screen it printed.
        /// </summary>
        private static string[] Screens(params string[] commands)
        {
            string[] start = { "frames 60", "click guestLoginButton", "frames 300" };
            string output = BootProgram.Run("{\"OfflineMode\":true}", Features, false, start.Concat(commands).Append("quit").ToArray()).Output;
            return output.Split("--- screen").Skip(1).ToArray();
        }
    }
}

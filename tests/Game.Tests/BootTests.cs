/*
 * Starts the boot program as a separate process through BootProgram, feeding it frame, click and
 * screen commands. It then checks the text of the screen it prints. The three cases are an offline
 * guest login, a login with no backend at all, and an online start whose backend URL has no
 * listener.
 */
using Xunit;

namespace Game.Tests
{
    public class BootTests
    {
        [Fact]
        public void OfflineTheGuestLoginOpensTheMenusOnTheHomeScreen()
        {
            string output = RunBoot("{\"OfflineMode\":true}", false, "frames 60", "click guestLoginButton", "frames 300", "screen", "quit");
            // Only the text after the last "--- screen" marker is checked, so earlier dumps cannot
            // satisfy the asserts.
            string screen = output.Substring(output.LastIndexOf("--- screen"));

            Assert.Contains("(scenes: Menus)", screen);
            Assert.Matches(@"(?m)^HomeView\(Clone\): HomeView$", screen);
            // The offline player reaches the listeners of the player's data (Overlay) with no request
            Assert.DoesNotContain("User data is null", output);
        }

        [Fact]
        public void WithNoBackendTheBootScreenShowsTheFailedLoginAndOffersTheLoginAgain()
        {
            // With no user settings and no build settings there is no backend, and the run must
            // also log no exception.
            string screen = RunBoot(null, true, "frames 60", "click guestLoginButton", "frames 120", "screen", "quit");

            Assert.Contains("title: text \"UNABLE TO LOG IN\"", screen);
            Assert.Contains("guestLoginButton: button", screen);
        }

        [Fact]
        public void OnlineWithTheBackendDownTheBootScreenReportsNoInternetConnection()
        {
            // The backend's URL, where nothing listens
            var probe = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            // Port 0 asks the OS for a free port; stopping the listener straight away leaves that
            // port with nothing listening.
            probe.Start();
            string url = "http://127.0.0.1:" + ((System.Net.IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();

            // The same dead URL serves both as the API address and as the reachability check's
            // address.
            string screen = BootProgram.Run(null, "{\"APISettings\":{\"APIURL\":\"" + url + "\",\"GameVersion\":1}}", url, false,
                "frames 600", "screen", "quit").Output;

            Assert.Contains("titleText: text \"Internet connection\"", screen);
            Assert.Contains("descriptionText: text \"Please check your internet connectivity!\"", screen);
        }

        /// <summary>
        /// Passes no build settings, so the program gets no resources folder.
        /// </summary>
        private static string RunBoot(string userSettings, bool noLoggedExceptions, params string[] commands)
        {
            return BootProgram.Run(userSettings, null, noLoggedExceptions, commands).Output;
        }
    }
}

using System.Diagnostics;
using System.IO;
using Xunit;

namespace Game.Tests
{
    public class BootTests
    {
        [Fact]
        public void OfflineTheGuestLoginOpensTheMenusOnTheHomeScreen()
        {
            string output = RunBoot("{\"OfflineMode\":true}", false, "frames 60", "click guestLoginButton", "frames 300", "screen", "quit");
            string screen = output.Substring(output.LastIndexOf("--- screen"));

            Assert.Contains("(scenes: Menus)", screen);
            Assert.Matches(@"(?m)^HomeView\(Clone\): HomeView$", screen);
        }

        [Fact]
        public void WithNoBackendTheBootScreenShowsTheFailedLoginAndOffersTheLoginAgain()
        {
            string screen = RunBoot(null, true, "frames 60", "click guestLoginButton", "frames 120", "screen", "quit");

            Assert.Contains("title: text \"UNABLE TO LOG IN\"", screen);
            Assert.Contains("guestLoginButton: button", screen);
        }

        /// <summary>
        /// Starts example/Boot on the commands with its own persistent data folder (holding the settings file
        /// when given) and returns what it printed; it must end by itself without throwing, and with
        /// <paramref name="noLoggedExceptions"/> log no exception.
        /// </summary>
        private static string RunBoot(string userSettings, bool noLoggedExceptions, params string[] commands)
        {
            string data = Path.Combine(Path.GetTempPath(), "NorviRio.BootTests", Path.GetRandomFileName());
            Directory.CreateDirectory(data);
            if (userSettings != null)
            {
                File.WriteAllText(Path.Combine(data, "UserSettings.dat"), userSettings);
            }

            var start = new ProcessStartInfo("dotnet")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false
            };
            start.ArgumentList.Add(Path.Combine(System.AppContext.BaseDirectory, "Boot.dll"));
            start.ArgumentList.Add("--data");
            start.ArgumentList.Add(data);

            using (Process boot = Process.Start(start))
            {
                var errors = boot.StandardError.ReadToEndAsync();
                boot.StandardInput.Write(string.Join("\n", commands) + "\n");
                boot.StandardInput.Close();
                string output = boot.StandardOutput.ReadToEnd();
                Assert.True(boot.WaitForExit(60000), "Boot did not stop");
                Directory.Delete(data, true);

                Assert.Equal(0, boot.ExitCode);
                Assert.DoesNotContain("Unhandled exception", errors.Result);
                if (noLoggedExceptions)
                {
                    Assert.DoesNotMatch(@"\[Exception\]|\[Error\].*Exception", errors.Result);
                }
                return output;
            }
        }
    }
}

using System.Diagnostics;
using System.IO;
using Xunit;

namespace Game.Tests
{
    public class BootTests
    {
        [Fact]
        public void WithNoBackendTheBootScreenShowsTheFailedLoginAndOffersTheLoginAgain()
        {
            string screen = RunBoot(null, "frames 60", "click guestLoginButton", "frames 120", "screen", "quit");

            Assert.Contains("title: text \"UNABLE TO LOG IN\"", screen);
            Assert.Contains("guestLoginButton: button", screen);
        }

        /// <summary>
        /// Starts example/Boot on the commands with its own persistent data folder (holding the settings file
        /// when given) and returns what it printed; it must end by itself and log no exception.
        /// </summary>
        private static string RunBoot(string userSettings, params string[] commands)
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
                Assert.DoesNotMatch(@"\[Exception\]|Unhandled exception|\[Error\].*Exception", errors.Result);
                return output;
            }
        }
    }
}

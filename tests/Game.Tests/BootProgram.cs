using System.Diagnostics;
using System.IO;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Runs example/Boot as its own process, as the tests that drive the game from its start do.
    /// </summary>
    internal static class BootProgram
    {
        /// <summary>What the last run logged (its standard error).</summary>
        public static string Log { get; private set; }

        /// <summary>
        /// Starts example/Boot on the commands with its own persistent data folder (holding the settings file
        /// when given) and, with build settings, its own resources folder (BuildSettings.json and the build's default
        /// keys and visual data); returns what it printed and the settings file it left. It must end by itself without
        /// throwing, and with <paramref name="noLoggedExceptions"/> log no exception.
        /// </summary>
        public static (string Output, string Settings) Run(string userSettings, string buildSettings, bool noLoggedExceptions, params string[] commands)
        {
            // No reachability file is written.
            return Run(userSettings, buildSettings, null, noLoggedExceptions, commands);
        }

        /// <summary>As above; the resources folder names the URL that the reachability check asks.</summary>
        public static (string Output, string Settings) Run(string userSettings, string buildSettings, string reachabilityURL, bool noLoggedExceptions, params string[] commands)
        {
            return Run(new string[0], userSettings, buildSettings, reachabilityURL, noLoggedExceptions, commands);
        }

        /// <summary>As the first; the program also gets the options (e.g. --platform Android).</summary>
        public static (string Output, string Settings) RunWith(string[] options, string userSettings, string buildSettings, bool noLoggedExceptions, params string[] commands)
        {
            return Run(options, userSettings, buildSettings, null, noLoggedExceptions, commands);
        }

        private static (string Output, string Settings) Run(string[] options, string userSettings, string buildSettings, string reachabilityURL, bool noLoggedExceptions, string[] commands)
        {
            // Each run gets a random folder, so concurrent runs do not share settings or
            // resources.
            string data = Path.Combine(Path.GetTempPath(), "NorviRio.BootTests", Path.GetRandomFileName());
            string resources = Path.Combine(data, "Resources");
            Directory.CreateDirectory(resources);
            // With null settings no file is written, and the program starts without one.
            if (userSettings != null)
            {
                File.WriteAllText(Path.Combine(data, "UserSettings.dat"), userSettings);
            }

            // UseShellExecute must be false for the three streams to be redirected.
            var start = new ProcessStartInfo("dotnet")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false
            };
            // ArgumentList quotes each argument, so temp paths with spaces pass as one argument.
            start.ArgumentList.Add(Path.Combine(System.AppContext.BaseDirectory, "Boot.dll"));
            start.ArgumentList.Add("--data");
            start.ArgumentList.Add(data);
            foreach (string option in options)
            {
                start.ArgumentList.Add(option);
            }

            // The resources folder always exists, but the program is pointed at it only when build
            // settings are given. A reachability URL therefore takes effect only with them.
            if (buildSettings != null)
            {
                File.WriteAllText(Path.Combine(resources, "BuildSettings.json"), buildSettings);
                // The build's default keys, as the program's own folder holds them
                File.Copy(Path.Combine(System.AppContext.BaseDirectory, "InputDeviceSettings.json"), Path.Combine(resources, "InputDeviceSettings.json"));
                // and its visual data
                Directory.CreateDirectory(Path.Combine(resources, "VisualData"));
                foreach (string file in Directory.GetFiles(Path.Combine(System.AppContext.BaseDirectory, "VisualData")))
                {
                    File.Copy(file, Path.Combine(resources, "VisualData", Path.GetFileName(file)));
                }
                if (reachabilityURL != null)
                {
                    File.WriteAllText(Path.Combine(resources, "InternetReachabilityVerifier.json"), "{\"customMethodURL\":\"" + reachabilityURL + "\"}");
                }
                start.ArgumentList.Add("--resources");
                start.ArgumentList.Add(resources);
            }

            using (Process boot = Process.Start(start))
            {
                // Standard error is drained in the background while standard output is read.
                // Reading the two in turn could deadlock once the unread pipe filled.
                var errors = boot.StandardError.ReadToEndAsync();
                // The trailing newline ends the last command. Closing input then gives the program
                // end of file after it.
                boot.StandardInput.Write(string.Join("\n", commands) + "\n");
                boot.StandardInput.Close();
                string output = boot.StandardOutput.ReadToEnd();
                // The wait is capped at 60 s, and a program still running after that fails the
                // test.
                Assert.True(boot.WaitForExit(60000), "Boot did not stop");
                // The log is kept for tests that search it after Run returns, such as for
                // warnings.
                Log = errors.Result;
                // The settings file is read before the folder is deleted. The folder is deleted
                // before the asserts, so a failed check does not leave it behind.
                string settingsFile = Path.Combine(data, "UserSettings.dat");
                string settings = File.Exists(settingsFile) ? File.ReadAllText(settingsFile) : null;
                Directory.Delete(data, true);

                Assert.Equal(0, boot.ExitCode);
                Assert.DoesNotContain("Unhandled exception", errors.Result);
                if (noLoggedExceptions)
                {
                    // An "[Exception]" tag fails the run, and so does an "[Error]" line that names
                    // an exception.
                    Assert.DoesNotMatch(@"\[Exception\]|\[Error\].*Exception", errors.Result);
                }
                return (output, settings);
            }
        }
    }
}

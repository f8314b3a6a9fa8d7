using System;
using System.Diagnostics;
using System.IO;
using Player;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    // Runs a build file through the player: in this process (Load), or as the player program itself, which
    // starts with fresh static state as a new app run does (Play).
    static class Game
    {
        /// <summary>
        /// Runs in this process, so static state carries over between tests; hence parallel test
        /// runs are off for the whole assembly.
        /// </summary>
        public static PlayerRun Load(string json, float seconds, string folder = null)
        {
            var run = new PlayerRun(new Build(json, folder ?? NewFolder()));
            run.Start();
            run.Step(seconds);
            return run;
        }

        public static string NewFolder()
        {
            // A new temporary folder per call, so no test sees files that another one saved.
            return Directory.CreateTempSubdirectory("game-test").FullName;
        }

        public static string Play(string json, string folder = null)
        {
            folder = folder ?? NewFolder();
            string file = Path.Combine(folder, "build.json");
            File.WriteAllText(file, json);
            var start = new ProcessStartInfo("dotnet", new[] { Path.Combine(AppContext.BaseDirectory, "Player.dll"), file })
            {
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            using (Process p = Process.Start(start))
            {
                string output = p.StandardOutput.ReadToEnd();
                string error = p.StandardError.ReadToEnd();
                p.WaitForExit();
                // A nonzero exit fails the test, with everything the player printed as its
                // message.
                Assert.True(p.ExitCode == 0, output + error);
                return output;
            }
        }
    }
}

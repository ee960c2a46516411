using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using Xunit;

namespace Program.Tests.Start
{
    // Runs the start as README says (the built Start.dll beside the tests) on a model written here, its data folder a
    // temporary one; StartupHook reports from inside the start's process what the program's ILoadedFileService holds.
    public class StartTests
    {
        const int SIGTERM = 15;

        [DllImport("libc", SetLastError = true)]
        static extern int kill(int pid, int signal);

        [Fact]
        public void StartLoadsTheInitializationSceneAndQuitsWhenAsked() => Run((lines, _) => WaitFor(lines, "Start: scene 0 (Initialization) loaded"));

        [Fact]
        public void StartOpensTheModelGivenOnTheCommandLine() => Run((lines, model) => {
            WaitFor(lines, "Start: scene 1 (BuildMode) loaded");
            WaitFor(lines, "answered: Update Notice of Software License Agreement");
            Assert.Equal($"loaded: {model} 2", WaitFor(lines, "loaded: "));
        }, prefs => Assert.Contains(@"AcceptNewSoftwareLicense_2_1_8\"":true", prefs));

        // quit: checks the PlayerPrefs the program saved on quitting.
        static void Run(Action<BlockingCollection<string>, string> check, Action<string> quit = null)
        {
            string dir = Directory.CreateTempSubdirectory("start").FullName;
            string model = Path.Combine(dir, "model.ldr");
            File.WriteAllLines(model, new[] {
                "0 Two bricks", "0 Name: model.ldr",
                "1 4 0 0 0 1 0 0 0 1 0 0 0 1 3001.dat", "1 1 0 -24 0 1 0 0 0 1 0 0 0 1 3001.dat",
            });
            // The analytics consent was answered on an earlier run; the licence notice is answered by StartupHook.
            Directory.CreateDirectory(Path.Combine(dir, "persistent"));
            File.WriteAllText(Path.Combine(dir, "persistent", "PlayerPrefs.json"), @"{
                ""Script.Preference.UnityAnalyticsPreferences"": ""{\""HasDisplayedOptInDialog\"": true}""
            }");
            var info = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet") {
                WorkingDirectory = dir, RedirectStandardOutput = true, RedirectStandardError = true,
            };
            info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Start.dll"));
            info.ArgumentList.Add(model);
            info.Environment["PROGRAM_DATA_DIR"] = dir;
            info.Environment["HOME"] = dir;
            info.Environment["DOTNET_STARTUP_HOOKS"] = typeof(StartTests).Assembly.Location;
            var lines = new BlockingCollection<string>();
            using var start = Process.Start(info);
            start.OutputDataReceived += (_, e) => { if (e.Data != null) lines.Add(e.Data); };
            start.ErrorDataReceived += (_, e) => { if (e.Data != null) lines.Add(e.Data); };
            start.BeginOutputReadLine();
            start.BeginErrorReadLine();
            try {
                check(lines, model);
                Assert.Equal(0, kill(start.Id, SIGTERM));
                Assert.True(start.WaitForExit(30000), "the start did not quit");
                Assert.Equal(0, start.ExitCode);
                quit?.Invoke(File.ReadAllText(Path.Combine(dir, "persistent", "PlayerPrefs.json")));
            }
            finally {
                if (!start.HasExited) start.Kill(true);
                Directory.Delete(dir, true);
            }
        }

        // The first line starting with text, within a minute of start-up.
        static string WaitFor(BlockingCollection<string> lines, string text)
        {
            var log = new StringBuilder();
            var clock = Stopwatch.StartNew();
            while (lines.TryTake(out string line, TimeSpan.FromSeconds(Math.Max(0, 60 - clock.Elapsed.TotalSeconds)))) {
                log.AppendLine(line);
                if (line.StartsWith(text)) return line;
            }
            Assert.Fail($"no '{text}' within a minute; the start wrote:\n{log}");
            return null;
        }
    }
}

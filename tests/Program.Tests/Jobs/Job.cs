using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using Script.Services;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Zenject;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;

namespace Program.Tests.Jobs
{
    // A job as its user does it: Run starts the program (Start.dll beside the tests) on a temporary data folder, the models
    // given on its command line; inside the program's process (StartupHook) the step named runs once the building screen
    // is up, a frame at a time: it yields null for the next frame or Until(condition), and throws when the job went wrong.
    // The test then checks what the step printed (Say) and what the program wrote into the folder.
    public class Job : IDisposable
    {
        const int SIGTERM = 15;

        [DllImport("libc", SetLastError = true)]
        static extern int kill(int pid, int signal);

        public const string TwoBricks = "0 Two bricks\n0 Name: model.ldr\n1 4 0 0 0 1 0 0 0 1 0 0 0 1 3001.dat\n1 1 0 -24 0 1 0 0 0 1 0 0 0 1 3001.dat\n";

        public string Dir { get; private set; }
        public List<string> Said { get; } = new();
        public string Log { get; private set; }

        public string PathOf(string name) => Path.Combine(Dir, name);

        public void Dispose() => Directory.Delete(Dir, true);

        // Runs the step (type.method) on a program started with the given files (name -> text, written into Dir) and command
        // line; prepare may write more into Dir first. The program is asked to quit after the step unless it quit itself.
        // A step atStart begins with the first frame (scene 0) instead of on the building screen. With no step, the program is
        // asked to quit once it has written a line starting with until.
        public static Job Run(Type type, string step, string[] args = null, Action<string> prepare = null, bool quits = false, bool atStart = false,
            string until = "loaded: ", params (string name, string text)[] files)
        {
            var job = new Job { Dir = Directory.CreateTempSubdirectory("job").FullName };
            // The analytics consent was answered on an earlier run; the licence notice is answered by StartupHook.
            Directory.CreateDirectory(job.PathOf("persistent"));
            File.WriteAllText(job.PathOf("persistent/PlayerPrefs.json"), @"{""Script.Preference.UnityAnalyticsPreferences"": ""{\""HasDisplayedOptInDialog\"": true}""}");
            foreach (var (name, text) in files) {
                Directory.CreateDirectory(Path.GetDirectoryName(job.PathOf(name)));
                File.WriteAllText(job.PathOf(name), text);
            }
            Parts(job.Dir, "3001.dat");
            prepare?.Invoke(job.Dir);
            var info = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet") {
                WorkingDirectory = job.Dir, RedirectStandardOutput = true, RedirectStandardError = true,
            };
            info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Start.dll"));
            foreach (string arg in args ?? Array.Empty<string>()) info.ArgumentList.Add(arg.StartsWith("-") ? arg : job.PathOf(arg));
            info.Environment["PROGRAM_DATA_DIR"] = job.Dir;
            info.Environment["HOME"] = job.Dir;
            info.Environment["DOTNET_STARTUP_HOOKS"] = typeof(Job).Assembly.Location;
            if (step != null) info.Environment["JOB_STEP"] = type.FullName + "." + step;
            if (atStart) info.Environment["JOB_AT_START"] = "1";
            var lines = new BlockingCollection<string>();
            var log = new StringBuilder();
            using var start = Process.Start(info);
            start.OutputDataReceived += (_, e) => { if (e.Data != null) lines.Add(e.Data); };
            start.ErrorDataReceived += (_, e) => { if (e.Data != null) lines.Add(e.Data); };
            start.BeginOutputReadLine();
            start.BeginErrorReadLine();
            try {
                string end = step == null ? job.WaitFor(lines, log, until) : job.WaitFor(lines, log, "job: done", "job: failed");
                Assert.False(end.StartsWith("job: failed"), end + "\n" + log);
                if (!quits) Assert.Equal(0, kill(start.Id, SIGTERM));
                Assert.True(start.WaitForExit(30000), "the start did not quit\n" + log);
                Assert.Equal(0, start.ExitCode);
                start.WaitForExit();
                while (lines.TryTake(out string line)) log.AppendLine(line);
                job.Log = log.ToString();
                return job;
            }
            catch {
                job.Dispose();
                throw;
            }
            finally {
                if (!start.HasExited) start.Kill(true);
            }
        }

        // Lines the step said are kept; the first line starting with one of ends is returned, within two minutes of start-up.
        string WaitFor(BlockingCollection<string> lines, StringBuilder log, params string[] ends)
        {
            var clock = Stopwatch.StartNew();
            while (lines.TryTake(out string line, TimeSpan.FromSeconds(Math.Max(0, 120 - clock.Elapsed.TotalSeconds)))) {
                log.AppendLine(line);
                if (line.StartsWith("job: say ")) Said.Add(line.Substring(9));
                if (ends.Any(line.StartsWith)) return line;
            }
            Assert.Fail($"no end within two minutes; the start wrote:\n{log}");
            return null;
        }

        // An LDraw library in the data folder with the parts named, each a 20x24x20 box (LDraw units), its index and their LDD mapping.
        public static void Parts(string dir, params string[] names)
        {
            string ldraw = Path.Combine(dir, "Data", "ldraw");
            Directory.CreateDirectory(Path.Combine(ldraw, "parts"));
            Directory.CreateDirectory(Path.Combine(dir, "Data", "data"));
            File.WriteAllText(Path.Combine(dir, "Data", "data", "ldraw_lxfv56.xml"), "<LDrawMapping>" +
                string.Concat(names.Select(name => $"<Brick ldraw=\"{name}\" lego=\"{Path.GetFileNameWithoutExtension(name)}\" type=\"to_lego\"/>")) + "</LDrawMapping>");
            // Studio, BrickLink, LDraw and LDD ids, names, RGB, alpha, category, order, ignored.
            File.WriteAllLines(Path.Combine(dir, "Data", "data", "StudioColorDefinition.txt"), new[] { "header",
                "1\t7\t1\t23\tBlue\tBlue\tBlue\tBr. Blue\t0055BF\t1\tSolid Colors\t1\tfalse",
                "4\t5\t4\t21\tRed\tRed\tRed\tBr. Red\tC91A09\t1\tSolid Colors\t2\tfalse",
                "15\t1\t15\t1\tWhite\tWhite\tWhite\tWhite\tFFFFFF\t1\tSolid Colors\t3\tfalse" });
            // The library's index, as LDrawPathLibrary reads it for each level of detail: name, path, kind.
            // The index of the render level starts with the kind of model, and those of the first level of detail have no kind.
            for (int lod = 0; lod < 3; lod++) {
                string index = Path.Combine(ldraw, $"cachedLibraryPath_{lod}.txt");
                if (lod == 2 && !File.Exists(index)) File.WriteAllText(index, "HighModel\n");
                File.AppendAllLines(index, names.Select(name => $"{name}\tparts/{name}\tParts"));
            }
            foreach (string lod1 in new[] { "l", "h" }) {
                File.AppendAllLines(Path.Combine(ldraw, $"cachedLibraryPath_LOD1{lod1}.txt"), names.Select(name => $"{name}\tparts/{name}"));
            }
            foreach (string name in names) {
                File.WriteAllText(Path.Combine(ldraw, "parts", name), $"0 Box {name}\n0 Name: {name}\n" +
                    "4 16 -10 0 -10 10 0 -10 10 0 10 -10 0 10\n4 16 -10 24 -10 10 24 -10 10 24 10 -10 24 10\n");
            }
        }

        // In the program's process

        static IEnumerator s_Step;
        static float s_Deadline;
        static int s_ReadyFrames;
        static bool s_Done;

        public static ILoadedFileService Files => ProjectContext.Instance.Container.Resolve<ILoadedFileService>();
        public static LDrawFile Loaded => Files.LoadedFile;

        public static void Say(object text) => Console.WriteLine("job: say " + text);
        public static void Check(bool condition, string what) { if (!condition) throw new Exception("not so: " + what); }

        // The menu command as the menu bar passes its title.
        public static void Menu(string title) => MenuHandler.Current.handleMenuSelection(title);

        // The answer of the next file dialogs.
        public static void Dialog(params string[] paths) => Environment.SetEnvironmentVariable("FILE_DIALOG_PATHS", string.Join(":", paths));

        public static void Click(GameObject button) => UICamera.Notify(button, "OnClick", null);

        // Text typed into an input field: the field selected, its value set, then left.
        public static void Type(UIInput input, string text)
        {
            UICamera.selectedObject = input.gameObject;
            input.value = text;
            UICamera.selectedObject = null;
        }

        // The visible button of a shown dialog of type T whose label reads text.
        public static void Answer<T>(string text) where T : Component
        {
            T dialog = Object.FindObjectsOfType<T>().First();
            Click(dialog.GetComponentsInChildren<UILabel>().First(l => l.text == text).transform.parent.gameObject);
        }

        // Waits (yield return) until the condition holds, at most 30 s.
        public static object Until(Func<bool> condition) => new WaitUntil(condition);

        public static bool Ready(string[] args) =>
            SceneManager.GetActiveScene().buildIndex == 1 && MenuHandler.Current != null && KeyboardShortCutManager.current != null
            && !GameWorld.Current.IsOnOpenOrLoadingModel && GameWorld.Current.waitingPartToAddList.Count == 0 && (args.Length == 0 || Loaded?.FilePath == args.Last());

        // Called by StartupHook each frame.
        public static void Frame(string[] args)
        {
            string step = Environment.GetEnvironmentVariable("JOB_STEP");
            // Once the job is done, the program is asked to quit: unsaved changes are not saved.
            if (s_Done) {
                if (Object.FindObjectOfType<SaveNoCancelMessageDialog>() != null) Answer<SaveNoCancelMessageDialog>("Don't Save");
                return;
            }
            // The building screen is ready once it has been so for ten frames: a file set by the loader thread is drawn in later frames.
            s_ReadyFrames = s_Step == null && s_Deadline >= 0 && Ready(args) ? s_ReadyFrames + 1 : 0;
            if (step == null || s_Step == null && s_ReadyFrames < 10 && (s_Deadline < 0 || Environment.GetEnvironmentVariable("JOB_AT_START") == null)) return;
            try {
                if (s_Step == null) {
                    int dot = step.LastIndexOf('.');
                    Type type = typeof(Job).Assembly.GetType(step.Substring(0, dot));
                    s_Step = (IEnumerator)type.GetMethod(step.Substring(dot + 1), BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).Invoke(null, null);
                    Console.WriteLine("job: begun " + step);
                }
                if (s_Step.Current is WaitUntil wait && wait.keepWaiting) {
                    if (Time.realtimeSinceStartup > s_Deadline) throw new TimeoutException("waited 30 s in vain");
                    return;
                }
                s_Deadline = Time.realtimeSinceStartup + 30;
                if (s_Step.MoveNext()) return;
                Console.WriteLine("job: done");
                s_Done = true;
            }
            catch (Exception e) {
                Console.WriteLine("job: failed: " + (e is TargetInvocationException ? e.InnerException : e).ToString().Replace("\n", " | "));
            }
            s_Step = null;
            s_Deadline = -1;
        }
    }
}

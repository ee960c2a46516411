/*
 * Drives the program's file commands end to end: each test starts the program through Job.Run with
 * files written into a fresh data folder, and names a static iterator step that runs inside the
 * program's process one frame at a time. Steps press keys, pick menu items or call the program
 * directly, setting the file dialog's answer with Job.Dialog before the menu command that opens
 * it. They yield Job.Until to wait on the loaded file, the tab bar or a dialog, then report
 * through Job.Say. The test compares those lines, and sometimes the files left in the folder, with
 * the expected values.
 */
using System.Collections;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Program.Tests.Jobs
{
    // The File jobs (1-8) from the start, on a model of two bricks (3001.dat, red at the origin, blue one brick above).
    public class FileJobs
    {
        /// <summary>
        /// A file holding a single 3001.dat of colour 1 at x 20, y 0, z 40, so opening or importing
        /// it adds exactly one part.
        /// </summary>
        const string Blue3001 = "0 One\n0 Name: one.ldr\n1 1 20 0 40 1 0 0 0 1 0 0 0 1 3001.dat\n";

        /// <summary>
        /// The part count of the loaded file's active model, read inside the program's process.
        /// </summary>
        static int Parts => Job.Loaded.ActiveModel.SubLDrawPartsList.Count;
        /// <summary>
        /// Job.Run makes the job's data folder the working directory, so a name given among Run's
        /// files resolves to its written copy.
        /// </summary>
        static string Here(string name) => Path.Combine(Directory.GetCurrentDirectory(), name);

        /// <summary>
        /// Always writes TwoBricks as model.ldr and passes it on the command line; Job.Ready then
        /// holds the step until model.ldr is the loaded file.
        /// </summary>
        static Job Run(string step, params (string, string)[] more) =>
            Job.Run(typeof(FileJobs), step, new[] { "model.ldr" }, files: more.Append(("model.ldr", Job.TwoBricks)).ToArray());

        [Fact]
        public void NewModelFromTheKeyBecomesTheLoadedFileInANewTab()
        {
            using Job job = Run(nameof(NewByKey));
        }

        /// <summary>
        /// Ctrl+N must both replace the loaded file and add one tab; waiting on only one of them
        /// could report a model that is not the new one.
        /// </summary>
        static IEnumerator NewByKey()
        {
            LDrawFile before = Job.Loaded;
            int tabs = Tabbar.Current.OpenedTabMap.Count;
            Input.PressKey(KeyCode.N, EventModifiers.Control);
            yield return Job.Until(() => Job.Loaded != before && Tabbar.Current.OpenedTabMap.Count == tabs + 1);
            Job.Check(Parts == 0, "an empty model");
        }

        [Fact]
        public void OpenReadsTheChosenFilesPartsAndGeometry()
        {
            using Job job = Run(nameof(Open), ("house.mpd", "0 FILE main.ldr\n1 4 0 0 0 1 0 0 0 1 0 0 0 1 sub.ldr\n1 1 0 -24 0 1 0 0 0 1 0 0 0 1 3001.dat\n0 NOFILE\n" +
                "0 FILE sub.ldr\n1 14 0 0 0 1 0 0 0 1 0 0 0 1 3001.dat\n1 14 40 0 0 1 0 0 0 1 0 0 0 1 3001.dat\n0 NOFILE\n"));
            // The expected line is the file name, the two lines of main.ldr (the sub.ldr reference
            // and one brick), and the two bricks in SubModels[1].
            Assert.Equal(new[] { "house.mpd 2 2" }, job.Said);
        }

        static IEnumerator Open()
        {
            // The dialog's answer is set before the menu command so the dialog finds it when it
            // opens.
            Job.Dialog(Here("house.mpd"));
            Job.Menu("Open...");
            // A matching path alone is not enough, because loading may still be running; the flag
            // must also clear.
            yield return Job.Until(() => Job.Loaded.FilePath == Here("house.mpd") && !GameWorld.Current.IsOnOpenOrLoadingModel);
            // The part's shape is read from the data folder's LDraw library.
            Job.Check(ModelLibrary.Instance.getModelForFileName("3001.dat").Steps.Sum(s => s.SubPrimitives.Count) == 2, "3001.dat's two faces");
            // Name, active model's parts, then the second submodel's parts.
            Job.Say($"{Path.GetFileName(Job.Loaded.FilePath)} {Parts} {Job.Loaded.SubModels[1].SubLDrawPartsList.Count}");
        }

        [Fact]
        public void OpenConvertsADesignFileThroughTheMapping()
        {
            using Job job = Job.Run(typeof(FileJobs), nameof(OpenDesign), new[] { "model.ldr" }, files: ("model.ldr", Job.TwoBricks), prepare: dir => {
                // An empty mapping, so no offset is applied to the converted brick.
                File.WriteAllText(Path.Combine(dir, "Data/data/ldraw.xml"), "<LDrawMapping/>");
                File.WriteAllText(Path.Combine(dir, "Data/data/ExceptionalLDD.txt"), "LDD\tcolour\tLDraw\n");
                // One 3001 brick in material 21 whose bone moves it 0.8 LDD units along x.
                File.WriteAllText(Path.Combine(dir, "brick.lxfml"), "<LXFML><Bricks><Brick refID=\"0\" designID=\"3001\"><Part refID=\"0\" designID=\"3001\" materials=\"21\">" +
                    "<Bone refID=\"0\" transformation=\"1,0,0,0,1,0,0,0,1,0.8,0,0\"/></Part></Brick></Bricks></LXFML>");
            });
            // Material 21 becomes LDraw colour 4 through the colour table written by Job.Parts,
            // and the 0.8 move lands at x 20.
            Assert.Equal(new[] { "3001.dat 4 20" }, job.Said);
        }

        // On a system whose locale writes a decimal comma, the mapping's offset (0.4 LDD units along x) is read and the
        // converted line written with decimal points.
        [Fact]
        public void OpenConvertsADesignFileThroughTheMappingUnderACommaLocale()
        {
            using Job job = Job.Run(typeof(FileJobs), nameof(OpenDesignUnderACommaLocale), new[] { "model.ldr" }, files: ("model.ldr", Job.TwoBricks), prepare: dir => {
                File.WriteAllText(Path.Combine(dir, "Data/data/ldraw.xml"), "<LDrawMapping><Transformation ldraw=\"3001.dat\" lego=\"3001\" type=\"\" " +
                    "tx=\"0.4\" ty=\"0\" tz=\"0\" ax=\"0\" ay=\"1\" az=\"0\" angle=\"0\"/></LDrawMapping>");
                File.WriteAllText(Path.Combine(dir, "Data/data/ExceptionalLDD.txt"), "LDD\tcolour\tLDraw\n");
                File.WriteAllText(Path.Combine(dir, "brick.lxfml"), "<LXFML><Bricks><Brick refID=\"0\" designID=\"3001\"><Part refID=\"0\" designID=\"3001\" materials=\"21\">" +
                    "<Bone refID=\"0\" transformation=\"1,0,0,0,1,0,0,0,1,0.8,0,0\"/></Part></Brick></Bricks></LXFML>");
            });
            // The same brick with the mapping's 0.4 offset lands at x 10 instead of 20.
            Assert.Equal(new[] { "3001.dat 4 10" }, job.Said);
        }

        static IEnumerator OpenDesignUnderACommaLocale()
        {
            // Both the current thread's culture and the default for new threads are set, so
            // threads started later also parse with a decimal comma.
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            // Each value OpenDesign yields is passed on, so Job.Frame still sees its WaitUntil.
            for (IEnumerator open = OpenDesign(); open.MoveNext();) yield return open.Current;
        }

        static IEnumerator OpenDesign()
        {
            Job.Dialog(Here("brick.lxfml"));
            Job.Menu("Open...");
            yield return Job.Until(() => Job.Loaded.FilePath == Here("brick.lxfml") && !GameWorld.Current.IsOnOpenOrLoadingModel);
            // Single throws unless the conversion left exactly one part, and the step is then
            // reported as failed.
            LDrawPart part = Job.Loaded.ActiveModel.SubLDrawPartsList.Single();
            Job.Say($"{part.PartName} {part.ColorCode} {Mathf.RoundToInt(part.Position.x)}");
        }

        [Fact]
        public void OpeningAFileThatDoesNotExistLeavesTheModelAndSaysSo()
        {
            using Job job = Run(nameof(OpenMissing));
            Assert.Equal(new[] { "model.ldr 2" }, job.Said);
        }

        static IEnumerator OpenMissing()
        {
            LDrawFile before = Job.Loaded;
            // Called directly instead of through the dialog, so the missing path reaches the open
            // code unchanged.
            BelleMexWrapper.Instance.openModelByPath(Here("gone.ldr"));
            // One frame lets the message window appear; exactly one must be shown.
            yield return null;
            Job.Check(Object.FindObjectsOfType<OkayWindow>().Length == 1, "the program's message");
            // Reports the earlier file's name and part count, expected to be model.ldr with 2.
            Job.Say($"{Path.GetFileName(before.FilePath)} {before.ActiveModel.SubLDrawPartsList.Count}");
        }

        [Fact]
        public void OpensAFileThatAnotherProgramHoldsOpen()
        {
            using Job job = Run(nameof(OpenHeld), ("one.ldr", Blue3001));
            // The held file loads, giving its name and one part.
            Assert.Equal(new[] { "one.ldr 1" }, job.Said);
        }

        static IEnumerator OpenHeld()
        {
            // FileShare.Read lets other readers in but forbids writers, so the program opens it
            // only if it asks for no more than read access.
            using (new FileStream(Here("one.ldr"), FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                BelleMexWrapper.Instance.openModelByPath(Here("one.ldr"));
                // The load is awaited while the stream is still open; the file is released only
                // after the using block.
                yield return Job.Until(() => Job.Loaded.FilePath == Here("one.ldr") && !GameWorld.Current.IsOnOpenOrLoadingModel);
            }
            Job.Say($"{Path.GetFileName(Job.Loaded.FilePath)} {Parts}");
        }

        [Fact]
        public void SaveAsWritesTheModelThatOpensAgain()
        {
            using Job job = Run(nameof(SaveAsAndOpen));
            // Saving clears the modified flag, and the reopened parts are red at the origin and
            // blue 24 units up.
            Assert.Equal(new[] { "False 4 0,0,0 1 0,-24,0" }, job.Said);
        }

        // A model line's numbers are written with decimal points on a system whose locale writes a decimal comma, a
        // conditional line keeps its two control points and a textured quad its texture coordinates.
        [Theory]
        [InlineData(nameof(SaveAsAndOpen), "5 24 0.000 0.000 0.000 0.000 -24.000 0.000 10.000 0.000 0.000 -10.000 0.000 0.000")]
        [InlineData(nameof(SaveAsAndOpenUnderACommaLocale), "1 4 0.000000 0.000000 0.000000")]
        [InlineData(nameof(SaveAsAndOpen), "4 16 0.000 0.000 0.000 10.000 0.000 0.000 10.000 0.000 10.000 0.000 0.000 10.000 0.000 0.000 1.000 0.000 1.000 1.000 0.000 1.000")]
        public void SaveAsWritesTheModelsLinesAsRead(string step, string line)
        {
            using Job job = Job.Run(typeof(FileJobs), step, new[] { "model.ldr" }, files: ("model.ldr", Job.TwoBricks + "5 24 0 0 0 0 -24 0 10 0 0 -10 0 0\n" +
                "4 16 0 0 0 10 0 0 10 0 10 0 0 10 0 0 1 0 1 1 0 1\n"));
            Assert.Equal(new[] { "False 4 0,0,0 1 0,-24,0" }, job.Said);
            // The saved .io file is read as a zip archive whose model.ldr entry holds the model's
            // text.
            using var zip = Ionic.Zip.ZipFile.Read(job.PathOf("saved.io"));
            Assert.Contains(line, new StreamReader(zip["model.ldr"].OpenReader()).ReadToEnd());
        }

        static IEnumerator SaveAsAndOpenUnderACommaLocale()
        {
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            for (IEnumerator save = SaveAsAndOpen(); save.MoveNext();) yield return save.Current;
        }

        static IEnumerator SaveAsAndOpen()
        {
            Job.Dialog(Here("saved.io"));
            Job.Menu("Save As...");
            // File.Exists resolves against the job folder, the working directory.
            yield return Job.Until(() => File.Exists("saved.io"));
            // Read before reopening, since the reopened file brings its own flag.
            bool modified = Job.Loaded.IsModified;
            Job.Dialog(Here("saved.io"));
            Job.Menu("Open...");
            yield return Job.Until(() => Job.Loaded.FilePath == Here("saved.io") && !GameWorld.Current.IsOnOpenOrLoadingModel);
            Job.Check(Job.Loaded.ThumbnailBytes?.Length > 0, "a thumbnail");
            // Positions are cast to int, truncating toward zero.
            Job.Say(modified + " " + string.Join(" ", Job.Loaded.ActiveModel.SubLDrawPartsList.Select(p => $"{p.ColorCode} {(int)p.Position.x},{(int)p.Position.y},{(int)p.Position.z}")));
        }

        [Fact]
        public void TabsSwitchAndAModifiedOneAsksBeforeClosing()
        {
            using Job job = Run(nameof(Tabs), ("one.ldr", Blue3001));
            // Opened file, then the previous tab, then the next again, and after closing
            // model.ldr's tab the loaded file stays one.ldr.
            Assert.Equal(new[] { "one.ldr", "model.ldr", "one.ldr", "one.ldr" }, job.Said);
        }

        // The tab bar's next arrow can be clicked (its collider is on) where a tab follows the loaded file's.
        static bool NextEnabled => Tabbar.Current.transform.Find("NextTab").GetComponent<BoxCollider>().enabled;

        // Job 5: the tab bar's arrows bring the previous and the next file to the front; a modified file's tab asks before closing.
        static IEnumerator Tabs()
        {
            Job.Dialog(Here("one.ldr"));
            Job.Menu("Open...");
            // The newly opened tab is last, so the next arrow is off until the previous one is
            // chosen.
            yield return Job.Until(() => Job.Loaded.FilePath == Here("one.ldr") && !GameWorld.Current.IsOnOpenOrLoadingModel && !NextEnabled);
            int tabs = Tabbar.Current.OpenedTabMap.Count;
            Job.Say(Path.GetFileName(Job.Loaded.FilePath));
            // model.ldr's file is found among the tab keys by its path.
            LDrawFile one = Job.Loaded, model = Tabbar.Current.OpenedTabMap.Keys.First(f => f.FilePath == Here("model.ldr"));
            EditingJobs.PressButton(Tabbar.Current.transform.Find("PrevTab").gameObject);
            yield return Job.Until(() => Job.Loaded == model && !GameWorld.Current.IsOnOpenOrLoadingModel && NextEnabled);
            Job.Say(Path.GetFileName(Job.Loaded.FilePath));
            EditingJobs.PressButton(Tabbar.Current.transform.Find("NextTab").gameObject);
            yield return Job.Until(() => Job.Loaded == one && !GameWorld.Current.IsOnOpenOrLoadingModel && !NextEnabled);
            Job.Say(Path.GetFileName(Job.Loaded.FilePath));
            // Marked modified so closing its tab asks about saving.
            model.IsModified = true;
            Job.Click(Tabbar.Current.OpenedTabMap[model].transform.Find("Close").gameObject);
            // A frame for the save dialog to appear before it is answered.
            yield return null;
            Job.Answer<SaveNoCancelMessageDialog>("Don't Save");
            // The tab count drops by one only once the closed tab is gone.
            yield return Job.Until(() => Tabbar.Current.OpenedTabMap.Count == tabs - 1);
            Job.Say(Path.GetFileName(Job.Loaded.FilePath));
        }

        [Fact]
        public void AModelLeftInTheAutoSaveFolderIsOfferedAndReopened()
        {
            using Job job = Job.Run(typeof(FileJobs), nameof(Recover), files: ("persistent/AutoSavedModels/left.ldr", Blue3001));
            Assert.Equal(new[] { "1" }, job.Said);
        }

        static IEnumerator Recover()
        {
            OkayWindow offer = null;
            // The assignment inside the condition keeps the found window for the click that
            // follows.
            yield return Job.Until(() => (offer = Object.FindObjectsOfType<OkayWindow>().FirstOrDefault(w => w.GetComponentsInChildren<UILabel>().Any(l => l.text == "Auto Recovering"))) != null);
            Job.Click(offer.GetComponentInChildren<UIButton>().gameObject);
            // Loaded may still be null until the recovered file loads.
            yield return Job.Until(() => Job.Loaded?.ActiveModel.SubLDrawPartsList.Count == 1);
            // Blue3001's colour 1 is the expected answer.
            Job.Say(Job.Loaded.ActiveModel.SubLDrawPartsList[0].ColorCode);
        }

        [Fact]
        public void ImportAddsTheOtherFilesParts()
        {
            using Job job = Run(nameof(Import), ("one.ldr", Blue3001));
            // Two parts plus the imported one, and the loaded file is still model.ldr.
            Assert.Equal(new[] { "3 model.ldr" }, job.Said);
        }

        static IEnumerator Import()
        {
            Job.Dialog(Here("one.ldr"));
            Job.Menu("Import Model");
            yield return Job.Until(() => Parts == 3);
            Job.Say($"{Parts} {Path.GetFileName(Job.Loaded.FilePath)}");
        }

        [Fact]
        public void ExitAsksAboutUnsavedChangesThenQuits()
        {
            using Job job = Job.Run(typeof(FileJobs), nameof(Exit), new[] { "model.ldr" }, quits: true, files: ("model.ldr", Job.TwoBricks));
            Assert.Contains("Quit", job.Log);
        }

        static IEnumerator Exit()
        {
            // Marked modified so Exit shows the save dialog before quitting.
            Job.Loaded.IsModified = true;
            Job.Menu("Exit");
            yield return Job.Until(() => Object.FindObjectsOfType<SaveNoCancelMessageDialog>().Length == 1);
            Job.Answer<SaveNoCancelMessageDialog>("Don't Save");
        }
    }
}

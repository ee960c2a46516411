/*
 * Runs the program's import features end to end. Each [Fact] starts a job with Job.Run, naming one
 * of the coroutines below together with the files and set-up that job needs. It then checks the
 * strings the coroutine passed to Job.Say, or the job's log. The coroutines pick menus, fill in
 * dialogs and click buttons, wait with Job.Until, and read the loaded model back as part names,
 * colour codes and positions. The set tests share ImportSet, Prepare and an OnlineStandIn built by
 * Sets, which a using declaration keeps alive for the whole job.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using UnityEngine;
using Script.Preference;
using Xunit;
using Zenject;
using Object = UnityEngine.Object;

namespace Program.Tests.Jobs
{
    // The Import jobs (63-67) from the start.
    public class ImportJobs
    {
        /// <summary>
        /// Passed to Job.Parts in the mosaic test's set-up; of these, the expected result uses only
        /// 3710.dat.
        /// </summary>
        static readonly string[] MosaicPlates = { "3001.dat", "3020.dat", "3021.dat", "3710.dat", "3022.dat", "3623.dat", "3023.dat", "3024.dat" };

        // An 8x4 picture, its top half red and its bottom half blue.
        static void Picture(string path)
        {
            var texture = new Texture2D(8, 4, TextureFormat.RGBA32, false);
            for (int x = 0; x < 8; x++) {
                // Unity counts y from the bottom row, so y >= 2 (rows 2 and 3) is the top half and
                // gets the first colour, while rows 0 and 1 get the second.
                for (int y = 0; y < 4; y++) texture.SetPixel(x, y, y >= 2 ? new Color32(0xC9, 0x1A, 0x09, 255) : new Color32(0x00, 0x55, 0xBF, 255));
            }
            File.WriteAllBytes(path, texture.EncodeToPNG());
        }

        /// <summary>
        /// Both plates come out at x 30, y -24 and differ only in colour and z. Sorting descending
        /// on the second field, the colour code as a string, puts "4" before "1", so the red row is
        /// compared first whatever order the model holds the plates in.
        /// </summary>
        [Fact]
        public void MosaicFromAPictureLaysPlatesOfItsColoursAtTheSizeChosen()
        {
            using Job job = Job.Run(typeof(ImportJobs), nameof(Mosaic), new[] { "model.ldr" }, dir => {
                // The picture goes into the job's folder, which Mosaic later reaches as
                // picture.png in the current directory.
                Job.Parts(dir, MosaicPlates);
                Picture(Path.Combine(dir, "picture.png"));
            }, files: ("model.ldr", Job.TwoBricks));
            // 4 x 2 studs: a red 1x4 plate on the top row (z 0), a blue one on the row below.
            Assert.Equal(new[] { "3710.dat 4 30 -24 0", "3710.dat 1 30 -24 -20" }, job.Said.OrderByDescending(s => s.Split(' ')[1]));
        }

        /// <summary>
        /// Gives the picture to the file dialog, opens the mosaic dialog, sets a 4 x 2 result and
        /// imports, then reports every part that is not one of the model's 3001.dat bricks.
        /// </summary>
        static IEnumerator Mosaic()
        {
            // The file dialog's answer is set before the menu is chosen, so it is in place when
            // the menu opens the dialog.
            Job.Dialog(Path.Combine(Directory.GetCurrentDirectory(), "picture.png"));
            Job.Menu("Import Mosaic");
            // The dialog object exists before its preview texture is loaded; waiting for
            // mainTexture means the picture has been read before the sizes are typed.
            yield return Job.Until(() => TestMosaicDialog.current != null && TestMosaicDialog.current.m_UITexture_Mosaic.mainTexture != null);
            TestMosaicDialog dialog = TestMosaicDialog.current;
            // Width 4 and height 2 studs give the two rows of four the test expects: each half of
            // the 8x4 picture becomes one row of 1x4 plates.
            foreach (var (input, value) in new[] { (dialog.m_Input_ResultSizeWidth, "4"), (dialog.m_Input_ResultSizeHeight, "2") }) {
                // Each input is selected, written and then deselected, the way a user's edit would
                // go, rather than only having its value set.
                input.isSelected = true;
                input.value = value;
                input.isSelected = false;
            }
            // One frame for the dialog to take the new sizes before Import is pressed.
            yield return null;
            Job.Click(dialog.m_Button_Import.gameObject);
            // The dialog variable was taken before the click; Unity's == reports a destroyed
            // object as null, so this waits for the dialog to close.
            yield return Job.Until(() => dialog == null);
            // 3001.dat parts are left out so the model's own bricks stay out of the report and
            // only the mosaic's plates remain.
            foreach (LDrawPart part in Job.Loaded.ActiveModel.Steps.SelectMany(step => step.SubParts).Where(part => part.PartName != "3001.dat")) {
                // Column 3 of the transform matrix is its translation, the part's position.
                Vector3 at = part.TransformMatrix.GetColumn(3);
                // Adding 0f turns a -0 coordinate into 0, because -0 + 0 is +0 in IEEE arithmetic,
                // so the text never reads -0.
                Job.Say($"{part.PartName} {part.ColorCode} {at.x + 0f} {at.y + 0f} {at.z + 0f}");
            }
            yield return Saved();
        }

        // Saves the changed model, so that the program quits without asking.
        static object Saved()
        {
            // The file dialog's answer is set to saved.io in the current directory before Save
            // As... is chosen.
            Job.Dialog(Path.Combine(Directory.GetCurrentDirectory(), "saved.io"));
            Job.Menu("Save As...");
            // File.Exists on the relative name looks in that same current directory, so the wait
            // ends once the file is written; the Job.Until value is returned for the caller to
            // yield.
            return Job.Until(() => File.Exists("saved.io"));
        }

        // A box 4 x 2.4 x 2 long (y up).
        const string Box = "v 0 0 0\nv 4 0 0\nv 4 2.4 0\nv 0 2.4 0\nv 0 0 2\nv 4 0 2\nv 4 2.4 2\nv 0 2.4 2\n" +
            "f 1 4 3 2\nf 5 6 7 8\nf 1 2 6 5\nf 4 8 7 3\nf 1 5 8 4\nf 2 3 7 6\n";

        /// <summary>
        /// The box's 4 units of length are set to 4 studs, so one unit is a stud of 20 LDraw units:
        /// x runs 0, 20, 40, 60, and the 2 units of depth give z 0 and 20. Its 2.4 units of height
        /// are 48 LDraw units, which is two 24-unit layers at y 0 and -24, since y grows downward.
        /// That gives 4 x 2 x 2 = 16 bricks.
        /// </summary>
        [Fact]
        public void A3DModelBecomesBricksFillingItsVolume()
        {
            using Job job = Job.Run(typeof(ImportJobs), nameof(Import3DModel), new[] { "model.ldr" }, dir => {
                // 3005.dat, the part the expected bricks use, is put beside the model's 3001.dat.
                Job.Parts(dir, "3001.dat", "3005.dat");
                // Appends one tab-separated row for colour code 15 to the colour definitions in
                // the job's data folder.
                File.AppendAllText(Path.Combine(dir, "Data", "data", "StudioColorDefinition.txt"), "15\t1\t15\t1\tWhite\tWhite\tWhite\tWhite\tFFFFFF\t1\tSolid Colors\t3\tfalse\n");
            },
                files: new[] { ("model.ldr", Job.TwoBricks), ("box.obj", Box) });
            // Four studs long: 4 x 2 x 2 bricks, a brick high each.
            var expected = from x in new[] { 0, 20, 40, 60 } from y in new[] { 0, -24 } from z in new[] { 0, 20 } select $"3005.dat {x} {y} {z}";
            // Both sides are sorted as strings, so the order in which the import adds bricks does
            // not matter, but a duplicate or a missing brick still fails.
            Assert.Equal(expected.OrderBy(s => s), job.Said.OrderBy(s => s));
        }

        /// <summary>
        /// Sets the result size through the ISculptureImportPreferences resolved from Zenject's
        /// project container, imports box.obj and reports each added part's name and position.
        /// </summary>
        static IEnumerator Import3DModel()
        {
            // Set before the menu is chosen, so the import that follows sees 4 as its result size.
            ProjectContext.Instance.Container.Resolve<ISculptureImportPreferences>().ResultSize.Value = 4;
            Job.Dialog(Path.Combine(Directory.GetCurrentDirectory(), "box.obj"));
            // The part count before the import is the baseline; the wait below ends only once the
            // count rises above it.
            int before = Job.Loaded.ActiveModel.Steps.Sum(step => step.SubParts.Count);
            Job.Menu("Import 3D Model");
            yield return Job.Until(() => Job.Loaded.ActiveModel.Steps.Sum(step => step.SubParts.Count) > before);
            yield return null;
            foreach (LDrawPart part in Job.Loaded.ActiveModel.Steps.SelectMany(step => step.SubParts).Where(part => part.PartName != "3001.dat")) {
                Vector3 at = part.TransformMatrix.GetColumn(3);
                Job.Say($"{part.PartName} {at.x + 0f} {at.y + 0f} {at.z + 0f}");
            }
            yield return Saved();
        }

        /// <summary>
        /// The face names vertices 1 to 3, but the file declares none, so it cannot be read as a
        /// model. The test expects the message with the file name, and the model still at its two
        /// parts.
        /// </summary>
        [Fact]
        public void A3DModelFileThatCannotBeReadShowsTheMessageAndAddsNothing()
        {
            using Job job = Job.Run(typeof(ImportJobs), nameof(ImportBroken3DModel), new[] { "model.ldr" }, files: new[] { ("model.ldr", Job.TwoBricks), ("box.obj", "f 1 2 3\n") });
            Assert.Equal(new[] { "Failed to read the 3D model file. box.obj", "parts 2" }, job.Said);
        }

        /// <summary>
        /// Waits for the model's own two parts first, so the count reported after the failed import
        /// compares with a fully loaded model. Nothing is added, so this job does not save.
        /// </summary>
        static IEnumerator ImportBroken3DModel()
        {
            yield return Job.Until(() => Job.Loaded.ActiveModel.Steps.Sum(step => step.SubParts.Count) == 2);
            Job.Dialog(Path.Combine(Directory.GetCurrentDirectory(), "box.obj"));
            Job.Menu("Import 3D Model");
            // OkayWindow carries the error message; it is found by type, so only one is expected.
            yield return Job.Until(() => Object.FindObjectOfType<OkayWindow>() != null);
            yield return null;
            // The label named Message holds the text. Its line breaks become spaces so it matches
            // the one-line string the test expects, and Single throws if there is no such label or
            // more than one.
            Job.Say(Object.FindObjectOfType<OkayWindow>().GetComponentsInChildren<UILabel>().Single(label => label.name == "Message").text.Replace("\n", " "));
            Job.Say("parts " + Job.Loaded.ActiveModel.Steps.Sum(step => step.SubParts.Count));
            // Okay is pressed so the message window does not stay open at the end of the job.
            Job.Click(Object.FindObjectOfType<OkayWindow>().transform.Find("Okay").gameObject);
        }

        // The Part Designer's stand-in as built beside the tests (stubs/PartDesigner), named in the file the Part Designer path setting names.
        static void PartDesignerInstalled(string dir)
        {
            // Walks up from the test binaries' folder until one holds Program.sln. TrimEnd removes
            // a trailing slash, so GetDirectoryName gives the parent rather than the same folder.
            string root = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "Program.sln"))) root = Path.GetDirectoryName(root.TrimEnd('/'));
            // The PartDesigner executable is searched for in every folder under
            // stubs/PartDesigner/bin; First throws if it has not been built.
            string application = Directory.GetFiles(Path.Combine(root, "stubs", "PartDesigner", "bin"), "PartDesigner", SearchOption.AllDirectories).First();
            Directory.CreateDirectory(Path.Combine(dir, "persistent", "PartDesigner"));
            // Its full path is written to persistent/PartDesigner/application.txt in the job's
            // folder.
            File.WriteAllText(Path.Combine(dir, "persistent", "PartDesigner", "application.txt"), application);
        }

        /// <summary>
        /// The log must show the launched program's start line, and the custom parts list must then
        /// hold only mypart.dat, with the description from its first line.
        /// </summary>
        [Fact]
        public void PartDesignerStartsAndTheCustomPartItMadeIsListed()
        {
            // Declared before the job, so it is disposed after it; Sets(true) brings up the
            // replacement popup that holds the link.
            using var sets = Sets(true);
            using Job job = Job.Run(typeof(ImportJobs), nameof(PartDesigner), new[] { "model.ldr" }, dir => {
                // Prepare's redirect and part definitions and the designer's path are all written
                // into the same job folder.
                Prepare(sets)(dir);
                PartDesignerInstalled(dir);
            }, files: ("model.ldr", Job.TwoBricks));
            Assert.True(job.Log.Contains("PartDesigner: started"), job.Log);
            Assert.Equal(new[] { "mypart.dat My custom part" }, job.Said);
        }

        // From the replacement popup of a set with a part that has no shape: the link under the replacement's options.
        static IEnumerator PartDesigner()
        {
            // The test's start-up hook is the program's only.
            Environment.SetEnvironmentVariable("DOTNET_STARTUP_HOOKS", null);
            // Steps ImportSet's enumerator by hand and yields each value it gives, so its waits
            // run inside this coroutine as if written here.
            for (IEnumerator import = ImportSet(); import.MoveNext();) yield return import.Current;
            // The popup is ready once its ReplacementPartID label has text; ?. keeps the condition
            // false while no document holds the label.
            yield return Job.Until(() => !string.IsNullOrEmpty(Shown<UnityEngine.UIElements.Label>("ReplacementPartID")?.text));
            // Clicking the replacement's container shows its options, where the link is waited
            // for.
            Click(Shown<UnityEngine.UIElements.VisualElement>("ReplacementPartContainer"));
            yield return Job.Until(() => Shown<UnityEngine.UIElements.Label>("CreateCustomPartsLink") != null);
            Click(Shown<UnityEngine.UIElements.Label>("CreateCustomPartsLink"));
            // The part the user saved there, and the program's window active again.
            string parts = Path.Combine(StudioPathInfoManager.Instance.CustomPartsDir, "parts");
            // CreateDirectory does nothing if the folder already exists, so this works whether or
            // not the custom parts folder had one.
            Directory.CreateDirectory(parts);
            // A description line, a Name line and one quad, so the custom parts list has a
            // description to report.
            File.WriteAllText(Path.Combine(parts, "mypart.dat"), "0 My custom part\n0 Name: mypart.dat\n4 16 -10 0 -10 10 0 -10 10 0 10 -10 0 10\n");
            yield return null;
            // SendMessage calls OnApplicationFocus(true) on the GameWorld object's components, the
            // call Unity makes when the window regains focus; a frame passes on each side of it.
            GameWorld.Current.SendMessage("OnApplicationFocus", true);
            yield return null;
            // Every item of the custom parts' root bucket is reported; the test expects mypart.dat
            // alone.
            foreach (BucketItem item in PaletteDataBase.Instance.CustomParts.RootBucket.AllBucketItemList) Job.Say(item.ModelFileName + " " + item.Description);
            // Time for the Part Designer to say it started.
            float end = Time.realtimeSinceStartup + 3;
            // Real time, not frames: this only gives the launched program three seconds to write
            // its start line to the log.
            yield return Job.Until(() => Time.realtimeSinceStartup > end);
        }

        // With the online service out of reach (the sets API of its stand-in gives the inventory), the set cannot be had: nothing is added.
        [Fact]
        public void ASetTheServiceCannotGiveAddsNothing()
        {
            using Job job = Job.Run(typeof(ImportJobs), nameof(ImportUnreachableSet), new[] { "model.ldr" }, files: ("model.ldr", Job.TwoBricks));
            // The log must name 1234-1, made of the 1234 and 1 that ImportSet types.
            Assert.True(job.Log.Contains("Failed to import LEGO Set: 1234-1"), job.Log);
            // The model is still at its two parts and the import window is still open after the
            // wait.
            Assert.Equal(new[] { "parts 2 window True" }, job.Said);
        }

        static IEnumerator ImportUnreachableSet()
        {
            // The model's own two parts are waited for so the count reported later is the model's
            // alone.
            yield return Job.Until(() => Job.Loaded.ActiveModel.Steps.Sum(step => step.SubParts.Count) == 2);
            for (IEnumerator import = ImportSet(); import.MoveNext();) yield return import.Current;
            // The window is taken now; after the wait, Unity's == reports it as null only if it
            // has been destroyed, which shows whether it closed.
            SetImportWindow window = SetImportWindow.Current;
            // A failed import gives no event to wait on, so five seconds of real time pass before
            // the result is read.
            float end = Time.realtimeSinceStartup + 5;
            yield return Job.Until(() => Time.realtimeSinceStartup > end);
            Job.Say($"parts {Job.Loaded.ActiveModel.Steps.Sum(step => step.SubParts.Count)} window {window != null}");
        }

        // The online service's stand-in holding set 1234-1: two red 2x4 bricks and one part (99999) with no 3D model whose
        // alternate is the 2x4 brick.
        static OnlineStandIn Sets(bool withMissingPart) => new OnlineStandIn(folder => {
            // sets.json holds set 1234-1 with two of item 3001 in colour id 5, plus one of item
            // 99999 when withMissingPart is true; the closing brackets are the same in both cases.
            File.WriteAllText(Path.Combine(folder, "sets.json"), @"[{""SetNumber"": ""1234-1"", ""SetName"": ""Red bricks"", ""ReleaseYear"": 2020, ""Inventory"": [
                {""ItemNumber"": ""3001"", ""ColorId"": 5, ""Quantity"": 2}" + (withMissingPart ? @", {""ItemNumber"": ""99999"", ""ColorId"": 5, ""Quantity"": 1}" : "") + "]}]");
            // items.json names both items whatever the flag; 99999 lists 3001 as its alternate,
            // which the replacement popup offers.
            File.WriteAllText(Path.Combine(folder, "items.json"), @"[{""ItemNumber"": ""3001"", ""Name"": ""Brick 2 x 4""},
                {""ItemNumber"": ""99999"", ""Name"": ""Brick 2 x 4 Odd"", ""Related"": {""PartOutToAlternate"": [""3001""]}}]");
        });

        // The redirect to the stand-in, and the catalogue's 2x4 brick as the LDraw part 3001.
        static Action<string> Prepare(OnlineStandIn sets) => dir => {
            // sets.Prepare writes the OnlineStandIn's files for this folder; then the part
            // definitions are replaced by a header and one tab-separated row for 3001.
            sets.Prepare(dir);
            File.WriteAllText(Path.Combine(dir, "Data", "data", "StudioPartDefinition2.txt"), "header\n3001\t3001\t3001\t3001\t3001\t3001\tBrick 2 x 4\to\t5\t0\t0\n");
        };

        /// <summary>
        /// Evaluated again on each call, so a Job.Until around it sees the model as it is on that
        /// frame; colour code 4 covers both the model's brick and the set's bricks, as the tests'
        /// counts show.
        /// </summary>
        static System.Collections.Generic.IEnumerable<string> RedBricks() => Job.Loaded.ActiveModel.Steps.SelectMany(step => step.SubParts)
            .Where(part => part.ColorCode == 4).Select(part => part.PartName);

        // The set typed into the Import LEGO Set window, imported as parts.
        static IEnumerator ImportSet()
        {
            Job.Menu("Import LEGO Set");
            yield return Job.Until(() => SetImportWindow.Current != null);
            SetImportWindow window = SetImportWindow.Current;
            // Set and sequence numbers are typed separately; together they make 1234-1, the set in
            // sets.json.
            window.SetNumber = "1234";
            window.SeqNumber = "1";
            // No wait follows the click; each caller waits for the outcome it expects.
            Job.Click(window.transform.Find("Contents/ImportBtn").gameObject);
        }

        /// <summary>
        /// Sets(false) leaves out the part with no shape, so the import needs no replacement.
        /// </summary>
        [Fact]
        public void AnOfficialSetIsImportedAsParts()
        {
            using var sets = Sets(false);
            using Job job = Job.Run(typeof(ImportJobs), nameof(SetAsParts), new[] { "model.ldr" }, Prepare(sets), files: ("model.ldr", Job.TwoBricks));
            // The model's red brick and the set's two.
            Assert.Equal(new[] { "3001.dat", "3001.dat", "3001.dat" }, job.Said);
        }

        static IEnumerator SetAsParts()
        {
            for (IEnumerator import = ImportSet(); import.MoveNext();) yield return import.Current;
            // Three red bricks: the model's one and the set's two; waiting on the count covers the
            // time the import takes.
            yield return Job.Until(() => RedBricks().Count() == 3);
            foreach (string brick in RedBricks()) Job.Say(brick);
        }

        // The replacement popup's view: the element named, in whichever view root shows it.
        static T Shown<T>(string name) where T : UnityEngine.UIElements.VisualElement =>
            Object.FindObjectsOfType<UnityEngine.UIElements.UIDocument>().Where(d => d.rootVisualElement != null).Select(d => UnityEngine.UIElements.UQueryExtensions.Q<T>(d.rootVisualElement, name)).FirstOrDefault(e => e != null);

        /// <summary>
        /// Sends a pooled ClickEvent straight to the element, and the using declaration returns it
        /// to the pool after SendEvent. The element must not be null, so callers first wait for
        /// Shown to find it.
        /// </summary>
        static void Click(UnityEngine.UIElements.VisualElement element)
        {
            using var click = UnityEngine.UIElements.ClickEvent.GetPooled();
            click.target = element;
            element.SendEvent(click);
        }

        [Fact]
        public void ASetsPartWithNoShapeIsReplacedByItsAlternate()
        {
            // Four red bricks are expected: the model's one, the set's two, and one 3001 replacing
            // the single 99999.
            using var sets = Sets(true);
            using Job job = Job.Run(typeof(ImportJobs), nameof(SetWithMissingPart), new[] { "model.ldr" }, Prepare(sets), files: ("model.ldr", Job.TwoBricks));
            Assert.Equal(new[] { "99999 => 3001 True", "3001.dat", "3001.dat", "3001.dat", "3001.dat" }, job.Said);
        }

        static IEnumerator SetWithMissingPart()
        {
            for (IEnumerator import = ImportSet(); import.MoveNext();) yield return import.Current;
            // The popup offers the alternate for the part with no shape.
            yield return Job.Until(() => !string.IsNullOrEmpty(Shown<UnityEngine.UIElements.Label>("ReplacementPartID")?.text));
            // True only when the popup names 99999 as missing and 3001 as its replacement.
            Job.Say($"99999 => 3001 {Shown<UnityEngine.UIElements.Label>("MissingPartID").text.Contains("99999") && Shown<UnityEngine.UIElements.Label>("ReplacementPartID").text.Contains("3001")}");
            Click(Shown<UnityEngine.UIElements.Button>("ReplaceButton"));
            // The replacement adds the fourth red brick; the wait ends when it is in the model.
            yield return Job.Until(() => RedBricks().Count() == 4);
            foreach (string brick in RedBricks()) Job.Say(brick);
        }
    }
}

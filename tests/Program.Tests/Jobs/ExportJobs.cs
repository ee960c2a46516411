/*
 * Tests that drive the running program through its export, render, thumbnail and parts-list
 * commands and check what comes out. Each [Fact] passes Job.Run this class, the name of a step
 * coroutine (given with nameof), the model files and a prepare callback that writes data files
 * into the job's folder. The step waits on Job.Until conditions, opens menus, answers dialogs and
 * reports text through Job.Say. The test then asserts on job.Said or on files read back through
 * job.PathOf. The static s_Turn field is shared by Thumbnail, which sets it from a camera
 * callback, and Turn, which reads it.
 */
using System.Collections;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine.UIElements;
using Xunit;
using Object = UnityEngine.Object;

namespace Program.Tests.Jobs
{
    // The export and parts-list jobs (50-62) from the start.
    public class ExportJobs
    {
        // Two red bricks and a blue one, the blue one inside a submodel.
        const string Model = "0 FILE model.mpd\n0 Three bricks\n0 Name: model.mpd\n1 4 0 0 0 1 0 0 0 1 0 0 0 1 3001.dat\n" +
            "1 4 40 0 0 1 0 0 0 1 0 0 0 1 3001.dat\n1 16 0 -24 0 1 0 0 0 1 0 0 0 1 top.ldr\n0 NOFILE\n" +
            "0 FILE top.ldr\n0 Top\n0 Name: top.ldr\n1 1 0 0 0 1 0 0 0 1 0 0 0 1 3001.dat\n0 NOFILE\n";

        /// <summary>
        /// Gives an absolute path under the current directory for the file dialogs, while the steps
        /// poll File.Exists with the bare name; both resolve to the same file only because they
        /// share that current directory.
        /// </summary>
        static string Here(string name) => Path.Combine(Directory.GetCurrentDirectory(), name);

        // The part mapping (studio, base, BrickLink no and key, LDraw, LDD, name, option, categories) for brick 3001.
        internal static void Mapping(string dir) => File.WriteAllLines(Path.Combine(dir, "Data", "data", "StudioPartDefinition2.txt"),
            new[] { "header", "3001\t3001\t3001\t3001\t3001\t3001\tBrick 2 x 4\to\t5\t0\t0" });

        /// <summary>
        /// Runs a step against model.mpd, which defaults to the three-brick Model, with the 3001
        /// mapping written by Mapping as the prepare callback.
        /// </summary>
        static Job Export(string step, string model = Model) =>
            Job.Run(typeof(ExportJobs), step, new[] { "model.mpd" }, prepare: Mapping, files: ("model.mpd", model));

        // The type-1 lines of an LDraw text, numbers written plainly.
        static string[] Placements(string text) => text.Split('\n').Select(l => Regex.Replace(l.Trim(), @"(-?\d+)\.0+\b", "$1"))
            .Where(l => l.StartsWith("1 ")).ToArray();

        // A click on the button of the shown UI Toolkit view.
        static void Press(string name)
        {
            // Takes the first UIDocument whose root holds a Button of that name; the ?. skips
            // documents with no root yet, and First throws if no document has the button.
            Button button = Object.FindObjectsOfType<UIDocument>().Select(d => d.rootVisualElement?.Q<Button>(name)).First(b => b != null);
            // The pooled event is disposed by the using once sent, which hands it back to the
            // pool.
            using var click = ClickEvent.GetPooled();
            button.SendEvent(click);
        }

        /// <summary>
        /// Exporting the model.mpd that holds a submodel to a single .ldr must keep all three brick
        /// placements, including the one placed through top.ldr.
        /// </summary>
        [Fact]
        public void ExportAsLDrawWritesTheModelWithItsSubmodel()
        {
            using Job job = Export(nameof(ExportLDraw));
            // Placements trims each line and drops zero fractions, so "1 4 40.000 0 0 …" and "1 4
            // 40 0 0 …" compare equal, while 40.5 stays as it is; only lines starting "1 " are
            // kept, in order.
            Assert.Equal(Placements(Model), Placements(File.ReadAllText(job.PathOf("out.ldr"))));
        }

        // Waits until the parts' models are read from the library.
        static object PartsLoaded() => Job.Until(() => Job.Loaded.ActiveModel.SubLDrawPartsList.All(p => p.Model != null));

        // Waits until the shown parts have their meshes.
        static object MeshesBuilt() => Job.Until(() => Job.Loaded.ActiveModel.IsFullyLoaded &&
            Job.Loaded.ActiveModel.EnumerateRenderedParts(UnityEngine.Matrix4x4.identity, 16).All(p => p.part.Model.MeshForFace != null));

        /// <summary>
        /// PartsLoaded comes first so that the menu acts on a model whose parts have been read; the
        /// step ends only once the file appears.
        /// </summary>
        static IEnumerator ExportLDraw()
        {
            yield return PartsLoaded();
            // The dialog answer is set before the menu item runs, so the export picks the path up
            // without any user input.
            Job.Dialog(Here("out.ldr"));
            Job.Menu("Export As LDraw");
            yield return Job.Until(() => File.Exists("out.ldr"));
        }

        /// <summary>
        /// The second submodel has no .ldr in its name; the test expects the export to write it as
        /// wall.ldr.
        /// </summary>
        [Fact]
        public void ExportAsMpdKeepsTheSubmodelsNamesAndListsTheFile()
        {
            // Beside top.ldr, a submodel named without .ldr, which the export names so for its own file.
            using Job job = Export(nameof(ExportMpd), "0 FILE model.mpd\n0 Name: model.mpd\n1 16 0 0 0 1 0 0 0 1 0 0 0 1 top.ldr\n1 16 40 0 0 1 0 0 0 1 0 0 0 1 wall\n0 NOFILE\n"
                + "0 FILE top.ldr\n0 Name: top.ldr\n1 1 0 0 0 1 0 0 0 1 0 0 0 1 3001.dat\n0 NOFILE\n0 FILE wall\n0 Name: wall\n1 4 0 0 0 1 0 0 0 1 0 0 0 1 3001.dat\n0 NOFILE\n");
            // Said holds the submodel names, sorted, and the file name of the last recently opened
            // path, which the step reads after the export.
            Assert.Equal(new[] { "top.ldr, wall in out.mpd" }, job.Said);
            // The wall submodel holds one brick, so its written file must have exactly one type-1
            // line.
            Assert.Single(Placements(File.ReadAllText(job.PathOf("wall.ldr"))));
        }

        /// <summary>
        /// Waits for out.mpd, then reports the submodels after the first (the main model) along
        /// with the newest recent-model entry.
        /// </summary>
        static IEnumerator ExportMpd()
        {
            yield return PartsLoaded();
            Job.Dialog(Here("out.mpd"));
            Job.Menu("Export As LDraw");
            yield return Job.Until(() => File.Exists("out.mpd"));
            // OrderBy makes the report independent of the order in which the program lists the
            // submodels.
            Job.Say(string.Join(", ", Job.Loaded.SubModels.Skip(1).Select(m => m.FileName).OrderBy(n => n)) + " in "
                + Path.GetFileName(Preferences.Instance.RecentlyOpenedModels.RecentlyOpenedModelPathList.Last()));
        }

        /// <summary>
        /// The search covers every subfolder of the job folder, so an .ldr written anywhere makes
        /// the test fail.
        /// </summary>
        [Fact]
        public void AnExportWhoseDialogIsCancelledWritesNothing()
        {
            using Job job = Export(nameof(ExportCancelled));
            Assert.Empty(Directory.GetFiles(job.Dir, "*.ldr", SearchOption.AllDirectories));
        }

        /// <summary>
        /// Passes no path to Job.Dialog and does not wait for the parts to load; it lets ten frames
        /// pass so that a write, if it happened, would have time to land.
        /// </summary>
        static IEnumerator ExportCancelled()
        {
            Job.Dialog();
            Job.Menu("Export As LDraw");
            for (int i = 0; i < 10; i++) yield return null;
        }

        /// <summary>
        /// The middle red brick is changed to 3002.dat, which Mapping does not list, so the export
        /// must leave it out of the LXFML and name it in its result window.
        /// </summary>
        [Fact]
        public void ExportAsLxfWritesTheLxfmlAndListsThePartsItCannotMap()
        {
            using Job job = Export(nameof(ExportLxf), Model.Replace("1 4 40 0 0 1 0 0 0 1 0 0 0 1 3001.dat", "1 4 40 0 0 1 0 0 0 1 0 0 0 1 3002.dat"));
            // The regex takes, for each rigid part, the designID, the material number before ":0"
            // and the three numbers after the nine rotation entries of its bone transformation;
            // the LDraw y of -24 comes out as +0.96.
            string lxfml = File.ReadAllText(job.PathOf("out.lxfml"));
            // The red brick and the submodel's blue one (LDD materials 21, 23), the blue one 24 LDU (0.96 LDD units) up.
            Assert.Equal(new[] { "3001 21 0,0,0", "3001 23 0,0.96,0" }, Regex.Matches(lxfml, @"designID=""(\d+)"" partType=""rigid"" materials=""(\d+):0"">\s*<Bone refID=""\d+"" transformation=""1,0,0,0,1,0,0,0,1,(\S+)""")
                .Select(m => $"{m.Groups[1]} {m.Groups[2]} {m.Groups[3]}"));
            // Said holds every UILabel text of the result window, and one of them must name the
            // unmapped 3002.dat.
            Assert.Contains("3002.dat", job.Said);
        }

        /// <summary>
        /// Sets the LXF dialog's radio group to option 1 and presses its ExportButton, then waits
        /// for ExportAsLxfResultWindow and reads its labels.
        /// </summary>
        static IEnumerator ExportLxf()
        {
            yield return PartsLoaded();
            Job.Dialog(Here("out.lxfml"));
            Job.Menu("Export As LXF");
            // One frame lets the export dialog's UI Toolkit document come up before its radio
            // group is looked up.
            yield return null;
            // The radio group is taken from the first UIDocument that has one, in the same way
            // Press finds its button.
            Object.FindObjectsOfType<UIDocument>().Select(d => d.rootVisualElement?.Q<RadioButtonGroup>()).First(b => b != null).value = 1;
            Press("ExportButton");
            yield return Job.Until(() => Object.FindObjectOfType<ExportAsLxfResultWindow>() != null);
            // Two further frames pass after the result window appears, and only then are its
            // labels read.
            yield return null;
            yield return null;
            // Every label in the window's children is reported, so the assertion looks for the
            // part name among all of them.
            foreach (UILabel label in Object.FindObjectOfType<ExportAsLxfResultWindow>().GetComponentsInChildren<UILabel>()) Job.Say(label.text);
        }

        /// <summary>
        /// Replaces the ldraw.xml and ldrawassembly.xml mappings with empty ones, and makes the
        /// second red brick colour 2.
        /// </summary>
        [Fact]
        public void ExportAsLxf50KeepsTheCodeOfAColourTheLibraryDoesNotKnow()
        {
            // Colour 2 is not in the colour table the job writes.
            using Job job = Job.Run(typeof(ExportJobs), nameof(ExportLxf50), new[] { "model.mpd" }, prepare: dir =>
            {
                Mapping(dir);
                // An empty LDrawMapping root gives the exporter no entries from these two files.
                File.WriteAllText(Path.Combine(dir, "Data", "data", "ldraw.xml"), "<LDrawMapping/>");
                File.WriteAllText(Path.Combine(dir, "Data", "data", "ldrawassembly.xml"), "<LDrawMapping/>");
            }, files: ("model.mpd", Model.Replace("1 4 40 0 0", "1 2 40 0 0")));
            // The colour code 2 itself must show up in the materials attribute, written with ",0"
            // after it, unlike the "21:0" form that the option-1 export test matches.
            Assert.Contains("materials=\"2,0\"", File.ReadAllText(job.PathOf("out.lxfml")));
        }

        /// <summary>
        /// Same flow as ExportLxf but with radio option 0, and it waits for the file rather than a
        /// result window.
        /// </summary>
        static IEnumerator ExportLxf50()
        {
            yield return PartsLoaded();
            Job.Dialog(Here("out.lxfml"));
            Job.Menu("Export As LXF");
            yield return null;
            Object.FindObjectsOfType<UIDocument>().Select(d => d.rootVisualElement?.Q<RadioButtonGroup>()).First(b => b != null).value = 0;
            Press("ExportButton");
            // Polls by the relative name, which Here's absolute path points to through the shared
            // current directory.
            yield return Job.Until(() => File.Exists("out.lxfml"));
        }

        /// <summary>
        /// MeshesBuilt is used here rather than PartsLoaded because the Collada file holds
        /// geometry, not just placements.
        /// </summary>
        [Fact]
        public void ExportAsColladaPlacesThePartsMeshes()
        {
            using Job job = Export(nameof(ExportCollada));
            // The box corners are ±10 in x and z, and 0 or 24 in the other axis: eight corners of
            // three numbers each make the count of 24.
            string dae = File.ReadAllText(job.PathOf("out.dae"));
            // The box's eight corners; the placements with Y and Z swapped, as the dialog's left-handed default writes them.
            Assert.Contains("count=\"24\">-10 0 -10 -10 0 10 -10 24 -10 -10 24 10 10 0 -10 10 0 10 10 24 -10 10 24 10<", dae);
            // The translations are the fourth column of each row of the matrix; the blue brick at
            // LDraw (0, -24, 0) is expected as "0 0 -24", with y and z swapped.
            Assert.Equal(new[] { "0 0 0", "40 0 0", "0 0 -24" }, Regex.Matches(dae, @"<matrix>1 0 0 (\S+) 0 1 0 (\S+) 0 0 1 (\S+) 0 0 0 1</matrix>\s*<instance_geometry url=""#Part-3001_dot_dat""")
                .Select(m => $"{m.Groups[1]} {m.Groups[2]} {m.Groups[3]}"));
        }

        /// <summary>
        /// After one frame Job.Answer presses Export in the ColladaExportDialog; the file is read
        /// only once it holds the closing COLLADA tag, since it can exist while it is still being
        /// written.
        /// </summary>
        static IEnumerator ExportCollada()
        {
            yield return MeshesBuilt();
            Job.Dialog(Here("out.dae"));
            Job.Menu("Export As Collada");
            yield return null;
            Job.Answer<ColladaExportDialog>("Export");
            yield return Job.Until(() => File.Exists("out.dae") && File.ReadAllText("out.dae").Contains("</COLLADA>"));
        }

        // On a machine whose numbers take a decimal comma the placements still take a point; an export that fails closes its
        // progress box.
        [Fact]
        public void ExportAsColladaInACommaCultureWritesPoints()
        {
            using Job job = Export(nameof(ExportColladaInACommaCulture), Model.Replace("1 4 40 0 0", "1 4 40.5 0 0"));
            // The placement x of 40.5 must appear as "40.5" in the matrix, not as "40,5".
            Assert.Contains("<matrix>1 0 0 40.5 0 1 0 0 0 0 1 0 0 0 0 1</matrix>", File.ReadAllText(job.PathOf("out.dae")));
        }

        /// <summary>
        /// Switches culture only after the meshes are built, then runs ExportCollada within this
        /// coroutine.
        /// </summary>
        static IEnumerator ExportColladaInACommaCulture()
        {
            yield return MeshesBuilt();
            // Setting DefaultThreadCurrentCulture as well as CurrentCulture gives the de-DE
            // decimal comma to threads started later too, not only to this one.
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            // Forwarding each value that ExportCollada yields keeps its waits in force in this
            // step.
            for (IEnumerator export = ExportCollada(); export.MoveNext();) yield return export.Current;
        }

        [Fact]
        public void ExportAsColladaThatFailsClosesItsProgressBox()
        {
            using Job job = Export(nameof(ExportColladaIntoNoFolder));
            // After the failed export no ProgressBox may still be current.
            Assert.Equal(new[] { "box open False" }, job.Said);
        }

        /// <summary>
        /// The path points into a folder named no under the current directory, which the step does
        /// not create, so writing the file fails.
        /// </summary>
        static IEnumerator ExportColladaIntoNoFolder()
        {
            yield return MeshesBuilt();
            Job.Dialog(Here("no/out.dae"));
            Job.Menu("Export As Collada");
            yield return null;
            Job.Answer<ColladaExportDialog>("Export");
            // Waits three seconds of real time, not frames, so the failure has time to be handled
            // before the box is checked.
            float end = UnityEngine.Time.realtimeSinceStartup + 3;
            yield return Job.Until(() => UnityEngine.Time.realtimeSinceStartup > end);
            // ProgressBox.current is read once, after the wait.
            Job.Say($"box open {ProgressBox.current != null}");
        }

        /// <summary>
        /// The .mo file is opened as a zip archive, and its model.ldr entry must hold the same
        /// placements as the source model.
        /// </summary>
        [Fact]
        public void ExportAsMosaicWritesTheMosaicFile()
        {
            using Job job = Export(nameof(ExportMosaic));
            using ZipArchive mosaic = ZipFile.OpenRead(job.PathOf("out.mo"));
            // GetEntry returns null if the archive has no model.ldr, and the Open call then
            // throws, failing the test.
            using var model = new StreamReader(mosaic.GetEntry("model.ldr").Open());
            Assert.Equal(Placements(Model), Placements(model.ReadToEnd()));
        }

        static IEnumerator ExportMosaic()
        {
            yield return PartsLoaded();
            Job.Dialog(Here("out.mo"));
            Job.Menu("Export As Mosaic");
            yield return Job.Until(() => File.Exists("out.mo"));
        }

        /// <summary>
        /// The scene must hold the top face of the brick mesh as a smooth triangle with up normals,
        /// and one object per brick.
        /// </summary>
        [Fact]
        public void ExportAsPovRayWritesTheScene()
        {
            using Job job = Export(nameof(ExportPov));
            string pov = File.ReadAllText(job.PathOf("out.pov"));
            // Unlike the Collada test, these coordinates keep y as the vertical axis: the face at
            // height 24 is written <…,24,…>.
            Assert.Contains("smooth_triangle { <-10,24,-10>,<0,1,0>,<10,24,-10>,<0,1,0>,<10,24,10>,<0,1,0> }", pov);
            // The regex captures the colour of each Part_0 object and the translation after its
            // nine rotation entries; the expected list is red, red, then blue at (0, -24, 0), with
            // no axis swap.
            Assert.Equal(new[] { "4 0,0,0", "4 40,0,0", "1 0,-24,0" }, Regex.Matches(pov, @"object { Part_0 material { Color_(\d+) }\s*matrix <1,0,0,0,1,0,0,0,1,(\S+)>")
                .Select(m => $"{m.Groups[1]} {m.Groups[2]}"));
        }

        /// <summary>
        /// Waits for meshes, then exports through the menu with the dialog answered in advance.
        /// </summary>
        static IEnumerator ExportPov()
        {
            yield return MeshesBuilt();
            Job.Dialog(Here("out.pov"));
            Job.Menu("Export As POV-Ray");
            // The file can exist before it is complete, so the step also waits for "Color_1 }",
            // the blue brick's material, which the regex needs.
            yield return Job.Until(() => File.Exists("out.pov") && File.ReadAllText("out.pov").Contains("Color_1 }"));
        }

        // POV-Ray where its path setting looks for it: a launcher of the renderer stand-in built beside the tests.
        static void PovRay(string dir)
        {
            Mapping(dir);
            // The launcher goes to the file that the comment above names as the place the path
            // setting looks for POV-Ray.
            Renderer(Path.Combine(dir, "Data", "PovRay", @"win\bin\pvengine64.exe"));
        }

        /// <summary>
        /// Writes a shell script at the given path that runs Renderer.dll from the test output
        /// folder with every argument passed through, and makes it executable.
        /// </summary>
        static void Renderer(string binary)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(binary));
            // Uses the dotnet host named by DOTNET_HOST_PATH, falling back to "dotnet" found on
            // PATH when the variable is unset.
            string dotnet = System.Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet";
            // unset removes DOTNET_STARTUP_HOOKS from the environment before exec, so Renderer.dll
            // does not start with the hooks of the process that launched it.
            File.WriteAllText(binary, $"#!/bin/sh\nunset DOTNET_STARTUP_HOOKS\nexec \"{dotnet}\" \"{Path.Combine(System.AppContext.BaseDirectory, "Renderer.dll")}\" \"$@\"\n");
            // User read, write and execute only; without the execute bit the program could not
            // start the script.
            File.SetUnixFileMode(binary, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
        }

        /// <summary>
        /// PovRay puts the launcher in place; the PNG that is written must be exactly 64 by 48, the
        /// size the step asks for.
        /// </summary>
        [Fact]
        public void RenderImageWithPovRayWritesTheImageOfTheAskedSize()
        {
            using Job job = Job.Run(typeof(ExportJobs), nameof(RenderPov), new[] { "model.mpd" }, prepare: PovRay, files: ("model.mpd", Model));
            using var image = File.OpenRead(job.PathOf("render.png"));
            // Only the image header is read, to get its size; the pixels are not decoded.
            var info = StbImageSharp.ImageInfo.FromStream(image);
            Assert.Equal((64, 48), (info.Value.Width, info.Value.Height));
        }

        /// <summary>
        /// Opens Render Image to check the window shows, then starts the POV-Ray render directly
        /// through the menu handler rather than through the window's controls.
        /// </summary>
        static IEnumerator RenderPov()
        {
            yield return MeshesBuilt();
            Job.Menu("Render Image");
            // Job.Check records whether the window is current right after the menu call, with no
            // waiting.
            Job.Check(RenderImageWindow.current != null, "the render window is shown");
            MenuHandler.Current.OnHandleRenderByPov(new PovConfig { filePath = Here("render.png"), ImageFormat = ".png", ImageWidth = 64, ImageHeight = 48 });
            // Waits for the PNG and also for povExportProcess to empty, so the job ends only after
            // no render process is registered.
            yield return Job.Until(() => File.Exists("render.png") && BelleMex.Instance.povExportProcess.Count == 0);
        }

        // On a mac POV-Ray runs as a bash script beside its scene, found and, on cancel, stopped with its renderer by scripts
        // the program writes into the render cache; that cache is in a folder whose name has a space, as application-support
        // folders are.
        [Fact]
        public void RenderOnAMacIsFoundAndStoppedWhereTheCacheFolderHasASpace()
        {
            using Job job = Export(nameof(PovOnMac));
            // Said must first report that the running bash process was found, then that the sleep
            // it started stopped after the kill.
            Assert.Equal(new[] { "found", "renderer stopped" }, job.Said);
        }

        // Whether the process runs (is not gone nor a zombie).
        static bool Running(int pid) => File.Exists($"/proc/{pid}/stat") && !File.ReadAllText($"/proc/{pid}/stat").Split(") ")[1].StartsWith("Z");

        /// <summary>
        /// Sets up BelleMex with a render cache path that holds a space, flags it as a mac,
        /// registers a bash process under a PovExporter, then checks the lookup and the kill.
        /// </summary>
        static IEnumerator PovOnMac()
        {
            yield return PartsLoaded();
            // Init is called through reflection, with each argument resolved from the Zenject
            // project container except the RenderManager, which is built here.
            var init = typeof(BelleMex).GetMethod(nameof(BelleMex.Init));
            // The RenderManager gets "presets" and "render cache" paths under the current
            // directory; the second is where the space in the folder name comes from.
            init.Invoke(BelleMex.Instance, init.GetParameters().Select(p => p.ParameterType == typeof(RenderManager)
                ? new RenderManager(Here("presets"), Here("render cache")) : Zenject.ProjectContext.Instance.Container.Resolve(p.ParameterType)).ToArray());
            BelleMex.IsMac = true;
            // The script runs sleep 30 in the background, writes its pid to sleep.pid and waits,
            // so bash stays alive while sleep is its child.
            File.WriteAllText("scene.sh", "sleep 30 & echo $! > sleep.pid\nwait\n");
            var exporter = new PovExporter(new PovConfig { povPath = Here("scene.pov") }, null);
            // ArgumentList passes the script path as a single argument, so spaces in the path
            // would not split it.
            var bash = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("/bin/bash") { ArgumentList = { Here("scene.sh") } });
            // The bash process is registered by hand under the exporter, just as a render started
            // from the menu would be.
            BelleMex.Instance.povExportProcess[exporter] = bash;
            // echo writes the newline last, so a trailing "\n" means the pid in sleep.pid is
            // complete before int.Parse reads it.
            yield return Job.Until(() => File.Exists("sleep.pid") && File.ReadAllText("sleep.pid").EndsWith("\n"));
            // Found only when GetPovrayProcess returns the very bash process started above,
            // compared by Id.
            Job.Say(BelleMex.Instance.GetPovrayProcess(exporter)?.Id == bash.Id ? "found" : "not found");
            int sleep = int.Parse(File.ReadAllText("sleep.pid"));
            // The test is whether the kill reaches the background sleep, not only bash.
            BelleMex.Instance.KillPovExportProcess(exporter);
            var until = System.DateTime.Now.AddSeconds(5);
            // Running reads /proc/<pid>/stat; the state letter follows ") ", and a process counts
            // as running unless the file is gone or the state is Z. The wait gives up after five
            // seconds.
            yield return Job.Until(() => !Running(sleep) || System.DateTime.Now > until);
            Job.Say(Running(sleep) ? "renderer running" : "renderer stopped");
            // A sleep still running after the check is killed, so it does not outlive the test for
            // its 30 seconds.
            if (Running(sleep)) System.Diagnostics.Process.GetProcessById(sleep).Kill();
        }

        /// <summary>
        /// The renderer launcher is placed at the eyesight binary path, and the preferences bind F6
        /// to Render and set a 64 by 48 render size.
        /// </summary>
        [Fact]
        public void PhotorealisticRenderHandsTheSceneToTheRendererAndTheQueueShowsItsImage()
        {
            // The user's key for Render, and the image size of the render preferences.
            using Job job = Job.Run(typeof(ExportJobs), nameof(RenderPhotorealistic), new[] { "model.mpd" }, prepare: dir => {
                Mapping(dir);
                Renderer(Path.Combine(dir, "Data", "PhotoRealisticRenderer", "mac", "eyesight.app", "Contents", "MacOS", "eyesight"));
                // The nested preference values are JSON strings inside the JSON, so their quotes
                // are escaped twice: once for the inner string and once in the verbatim literal.
                File.WriteAllText(Path.Combine(dir, "persistent", "PlayerPrefs.json"), @"{""Script.Preference.UnityAnalyticsPreferences"": ""{\""HasDisplayedOptInDialog\"": true}"",
                    ""Render_ImageWidth"": 64, ""Render_ImageHeight"": 48, ""KeyboardShortcutPref_v2"": ""{\""UpdateDate\"": 1, \""KeyStringToShortcutItemDic\"": {\""f6\"": \""Render\""}}""}");
            }, files: ("model.mpd", Model));
            // Said must report the finished queue item at the preference size, then that the
            // completed queue icon is shown.
            Assert.Equal(new[] { "Finished 64x48", "completed" }, job.Said);
            // Single requires exactly one .dae anywhere under the render queue folder.
            string dae = File.ReadAllText(Directory.GetFiles(job.PathOf("persistent/RenderQueue"), "*.dae", SearchOption.AllDirectories).Single());
            // Three instance_geometry entries, one for each brick in the model, submodel included.
            Assert.Equal(3, Regex.Matches(dae, @"<instance_geometry url=""#Part-3001_dot_dat""").Count);
        }

        /// <summary>
        /// Opens the render window with the F6 shortcut rather than the menu, so the shortcut
        /// preference is exercised.
        /// </summary>
        static IEnumerator RenderPhotorealistic()
        {
            yield return MeshesBuilt();
            // The one frame after the window appears comes before its Render child is looked up
            // and clicked.
            UnityEngine.Input.PressKey(UnityEngine.KeyCode.F6);
            yield return Job.Until(() => RenderImageWindow.current != null);
            yield return null;
            Job.Click(RenderImageWindow.current.transform.Find("Render").gameObject);
            // Waits until the done queue holds exactly one item, which is then read as the first
            // entry.
            yield return Job.Until(() => RenderManager.Instance.m_renderQueueDone.Count == 1);
            RenderQueueItem item = RenderManager.Instance.m_renderQueueDone[0];
            Job.Say($"{item.QueueItemStatus} {item.CachedTexture.width}x{item.CachedTexture.height}");
            // "completed" is said only while the toolbar's completed icon is active, so a missing
            // icon leaves Said with one entry.
            if (Object.FindObjectOfType<ToolBar_Render>().m_QueueIcon_Completed.gameObject.activeSelf) Job.Say("completed");
        }

        // The user's Sketchfab token in the preferences; the endpoint map sends the Sketchfab upload address to the stand-in.
        static Job Sketchfab(OnlineStandIn online, string token) => Job.Run(typeof(ExportJobs), nameof(ExportToSketchfab), new[] { "model.mpd" }, files: ("model.mpd", Model), prepare: dir => {
            Mapping(dir);
            // The map redirects the Sketchfab models URI to the sketchfab path of online.Url, so
            // the upload reaches the local service; the doubled braces are literal braces in the
            // interpolated string.
            File.WriteAllText(Path.Combine(dir, "persistent", "ExternalEndPointsMap.json"),
                $@"{{""EndPoints"": [{{""OriginalUri"": ""https://sketchfab.com/v3/models"", ""RedirectUri"": ""{online.Url}sketchfab/v3/models""}}]}}");
            // The token goes in as given, so an empty string stores an empty Sketchfab_ApiToken.
            File.WriteAllText(Path.Combine(dir, "persistent", "PlayerPrefs.json"), $@"{{""Script.Preference.UnityAnalyticsPreferences"": ""{{\""HasDisplayedOptInDialog\"": true}}"", ""Sketchfab_ApiToken"": ""{token}""}}");
        });

        /// <summary>
        /// Exports through the Collada dialog, then waits for an OkayWindow and reports its Message
        /// label, whether the upload succeeded or failed.
        /// </summary>
        static IEnumerator ExportToSketchfab()
        {
            yield return MeshesBuilt();
            Job.Menu("Export to Sketchfab");
            yield return null;
            // The same ColladaExportDialog as the file export is answered with Export.
            Job.Answer<ColladaExportDialog>("Export");
            yield return Job.Until(() => Object.FindObjectOfType<OkayWindow>() != null);
            yield return null;
            Job.Say(Object.FindObjectOfType<OkayWindow>().transform.Find("Message").GetComponent<UILabel>().text);
        }

        /// <summary>
        /// The service is seeded with one user whose SketchfabToken matches the token in the
        /// preferences.
        /// </summary>
        [Fact]
        public void ExportToSketchfabUploadsTheModel()
        {
            using var online = new OnlineStandIn(folder => File.WriteAllText(Path.Combine(folder, "users.json"),
                @"[{""UserNumber"": 1, ""Username"": ""ann"", ""Password"": ""pw"", ""SketchfabToken"": ""t0ken""}]"));
            using Job job = Sketchfab(online, "t0ken");
            Assert.Equal(new[] { "\"model\" was uploaded to Sketchfab." }, job.Said);
            // The uploaded model.dae is searched for under the service's sketchfab folder, and
            // exactly one must exist.
            string dae = File.ReadAllText(Directory.GetFiles(Path.Combine(online.Folder, "sketchfab"), "model.dae", SearchOption.AllDirectories).Single());
            Assert.Equal(3, Regex.Matches(dae, @"<instance_geometry url=""#Part-3001_dot_dat""").Count);
        }

        /// <summary>
        /// One OnlineStandIn with no users serves both jobs in turn.
        /// </summary>
        [Fact]
        public void ExportToSketchfabSignedOutOrRefusedUploadsNothing()
        {
            using var online = new OnlineStandIn(folder => File.WriteAllText(Path.Combine(folder, "users.json"), "[]"));
            // An empty token gives the sign-in message.
            using (Job job = Sketchfab(online, ""))
                Assert.Equal(new[] { "Please sign in to Sketchfab to upload your model." }, job.Said);
            // A token that no user holds gives the failure message.
            using (Job job = Sketchfab(online, "t0ken"))
                Assert.Equal(new[] { "Failed to upload the model to Sketchfab." }, job.Said);
            // Neither case may create the sketchfab folder on the service.
            Assert.False(Directory.Exists(Path.Combine(online.Folder, "sketchfab")));
        }

        /// <summary>
        /// Adds tan (19) to the catalogue that PaletteJobs.Catalogue writes; the step reports the
        /// part's turn before and after a custom angle is saved.
        /// </summary>
        [Fact]
        public void ThumbnailAngleIsStoredForThePartAndTurnsItsNextThumbnail()
        {
            // The window previews the part in tan (19).
            using Job job = Job.Run(typeof(ExportJobs), nameof(ThumbnailAngle), new[] { "model.ldr" }, files: ("model.ldr", Job.TwoBricks), prepare: dir => {
                PaletteJobs.Catalogue(dir);
                File.AppendAllLines(Path.Combine(dir, "Data", "data", "StudioColorDefinition.txt"), new[] { "19\t2\t19\t5\tTan\tTan\tTan\tBrick Yellow\tE4CD9E\t1\tSolid Colors\t4\tfalse" });
            });
            // The first thumbnail is unturned; the second turn reads 90,180,0 even though 142.5 is
            // typed for X.
            Assert.Equal(new[] { "0,0,0", "90,180,0" }, job.Said);
            // The saved angle is kept per part file, one tab-separated line of part and three
            // angles.
            Assert.Equal(new[] { "3001.dat\t90\t180\t0" }, File.ReadAllLines(job.PathOf("persistent/customRenderRotationInfo.txt")));
        }

        // The turn of the part in the last thumbnail rendered; a thumbnail of brick 3001 from the thumbnail generator.
        static UnityEngine.Quaternion s_Turn;

        /// <summary>
        /// Each camera pre-cull stores the rotation of the object named "Part for texture for part"
        /// while it exists; otherwise s_Turn keeps its last value.
        /// </summary>
        static Cysharp.Threading.Tasks.UniTask<UnityEngine.Texture2D> Thumbnail()
        {
            // Assigning onPreCull replaces any earlier delegate, so calling this twice leaves a
            // single hook.
            UnityEngine.Camera.onPreCull = camera => s_Turn = UnityEngine.GameObject.Find("Part for texture for part")?.transform.rotation ?? s_Turn;
            // The generator comes from the scene's Zenject container, and the request for 3001.dat
            // cannot be cancelled.
            return Object.FindObjectOfType<Zenject.SceneContext>().Container.Resolve<Script.Supports.IThumbnailGenerator>()
                .GetOrGenerateThumbnail("3001.dat", 4, System.Threading.CancellationToken.None);
        }

        /// <summary>
        /// Each Euler angle is rounded, then taken modulo 360, so 359.9999 rounds to 360 and is
        /// reported as 0; identity gives "0,0,0".
        /// </summary>
        static string Turn() => string.Join(",", new[] { s_Turn.eulerAngles.x, s_Turn.eulerAngles.y, s_Turn.eulerAngles.z }.Select(a => (int)System.Math.Round(a) % 360));

        /// <summary>
        /// Takes a thumbnail, sets a custom angle through the palette tile's menu and the angle
        /// window, then takes a new thumbnail.
        /// </summary>
        static IEnumerator ThumbnailAngle()
        {
            yield return MeshesBuilt();
            // UniTask has no Wait here, so the coroutine polls Status until it is no longer
            // Pending.
            var thumbnail = Thumbnail();
            yield return Job.Until(() => thumbnail.Status != Cysharp.Threading.Tasks.UniTaskStatus.Pending);
            Job.Say(Turn());
            // The building palette's 3001 tile's menu (a right click): Thumbnail angle.
            BrickTexture tile = null;
            // The palette tile for 3001.dat may appear only after some frames, so it is polled for
            // and kept in tile.
            yield return Job.Until(() => (tile = Object.FindObjectsOfType<BrickTexture>().FirstOrDefault(t => t.BucketItem?.ModelFileName == "3001.dat")) != null);
            // The touch id of -2 makes this click the right click that the comment above names,
            // which opens the tile menu.
            UICamera.currentTouchID = -2;
            Job.Click(tile.gameObject);
            // The touch id changes before the menu item click, so that click is not handled as a
            // right click.
            UICamera.currentTouchID = -100;
            // Single requires exactly one menu item with the original text "Thumbnail angle".
            Job.Click(Object.FindObjectsOfType<SBMenuItem>().Single(i => i.OriginalText == "Thumbnail angle").gameObject);
            PartsThumbnailAngleSettingWindow window = Object.FindObjectOfType<PartsThumbnailAngleSettingWindow>();
            yield return null;
            // The window is looked up right after the menu click and given a frame before its
            // Custom tab is clicked.
            Job.Click(window.transform.Find("Tabs/Custom").gameObject);
            UIInput x = window.transform.Find("Angle/X").GetComponent<UIInput>();
            // The X field gets 142.5 and FlipY is toggled before Save.
            Job.Type(x, "142.5");
            Job.Click(window.transform.Find("Angle/FlipY").gameObject);
            Job.Click(window.transform.Find("Save").gameObject);
            // Unity's == on a destroyed object is true, so this waits until Save has closed the
            // window.
            yield return Job.Until(() => window == null);
            // The new request must pick up the saved angle for 3001.dat.
            thumbnail = Thumbnail();
            yield return Job.Until(() => thumbnail.Status != Cysharp.Threading.Tasks.UniTaskStatus.Pending);
            Job.Say(Turn());
        }

        /// <summary>
        /// Only 3001.dat and 3002.dat are written as library parts.
        /// </summary>
        [Fact]
        public void CancelledCachedThumbnailIsRenderedOnTheNextRequest()
        {
            // Brick 3002 is in the library but not in the model, so its first thumbnail waits for the part to load.
            using Job job = Job.Run(typeof(ExportJobs), nameof(CachedThumbnail), new[] { "model.ldr" }, files: ("model.ldr", Job.TwoBricks),
                prepare: dir => Job.Parts(dir, "3001.dat", "3002.dat"));
            // The cancelled request must not leave a cached result that blocks the next one: the
            // second request succeeds.
            Assert.Equal(new[] { "Canceled", "Succeeded" }, job.Said);
        }

        /// <summary>
        /// Requests 3002.dat with the cache on twice, first with a token that is already cancelled,
        /// then with none, and reports each final status.
        /// </summary>
        static IEnumerator CachedThumbnail()
        {
            yield return MeshesBuilt();
            var generator = Object.FindObjectOfType<Zenject.SceneContext>().Container.Resolve<Script.Supports.IThumbnailGenerator>();
            // A CancellationToken built with true starts out cancelled, so the first request can
            // only end as Canceled.
            var thumbnail = generator.GetOrGenerateThumbnail("3002.dat", 4, new System.Threading.CancellationToken(true), useCache: true);
            yield return Job.Until(() => thumbnail.Status != Cysharp.Threading.Tasks.UniTaskStatus.Pending);
            Job.Say(thumbnail.Status);
            // Same part, colour and cache flag; only the token differs.
            thumbnail = generator.GetOrGenerateThumbnail("3002.dat", 4, System.Threading.CancellationToken.None, useCache: true);
            yield return Job.Until(() => thumbnail.Status != Cysharp.Threading.Tasks.UniTaskStatus.Pending);
            Job.Say(thumbnail.Status);
        }

        /// <summary>
        /// No online service is configured for this job, and the failed request must show the
        /// try-again prompt.
        /// </summary>
        [Fact]
        public void AddToWantedListWithTheServiceUnreachableOffersARetry()
        {
            using Job job = Export(nameof(AddToWantedList));
            // Contains checks one of the try-again window's labels, whatever the others hold.
            Assert.Contains("Failed to add to wanted list. Do you want to try again?", job.Said);
        }

        /// <summary>
        /// Clicks Proceed in the wanted-list dialog, then reports every label of the TryAgainWindow
        /// once it appears.
        /// </summary>
        static IEnumerator AddToWantedList()
        {
            yield return PartsLoaded();
            Job.Menu("Add to Wanted List");
            yield return null;
            Job.Click(Object.FindObjectOfType<AddToWantedListDialog>().transform.Find("Proceed").gameObject);
            yield return Job.Until(() => Object.FindObjectOfType<TryAgainWindow>() != null);
            foreach (UILabel label in Object.FindObjectOfType<TryAgainWindow>().GetComponentsInChildren<UILabel>()) Job.Say(label.text);
        }

        /// <summary>
        /// The meta info gives 3001 colours 5 and 7 and a weight of 2.5 g; its LastUpdatedTime is
        /// now, as a sortable date.
        /// </summary>
        [Fact]
        public void ExportPartsListAsCSVCountsEachPartAndColourWithItsWeight()
        {
            // The brick's meta info (colours, weight in grams) as the program keeps it from the catalogue.
            using Job job = Job.Run(typeof(ExportJobs), nameof(ExportCSV), new[] { "model.mpd" }, files: new[] { ("model.mpd", Model),
                ("persistent/BLBrickMetaInfo/BLBrickMetaInfo.dat", $"{{\"3001\": {{\"AvailableColors\": [{{\"ColorId\": 5}}, {{\"ColorId\": 7}}], \"Weight\": \"2.5\", \"LastUpdatedTime\": \"{System.DateTime.Now:s}\"}}}}") },
                prepare: Mapping);
            string[] lines = File.ReadAllLines(job.PathOf("out.csv"));
            // The red row has a quantity of 2 and the blue row a quantity of 1, both with 2.5 in
            // the weight column.
            Assert.Contains("3001,,3001.dat,Box 3001.dat,5,4,Red,Solid Colors,2,2.5", lines);
            Assert.Contains("3001,,3001.dat,Box 3001.dat,7,1,Blue,Solid Colors,1,2.5", lines);
            // The totals line is 3 parts and 7.5 g, which is 3 × 2.5; the eight empty columns keep
            // the row as wide as the others.
            Assert.Equal("3,7.5,,,,,,,,", lines.Last());
        }

        // Without the part mapping no brick is a BrickLink item: its row leaves the item number and the element id empty.
        [Fact]
        public void ExportPartsListAsCSVKeepsTheColumnsOfAPartThatIsNoItem()
        {
            // Its description holds a comma, so it is quoted.
            using Job job = Job.Run(typeof(ExportJobs), nameof(ExportCSV), new[] { "model.mpd" }, files: ("model.mpd", Model), prepare: dir =>
                File.WriteAllText(Path.Combine(dir, "Data", "ldraw", "parts", "3001.dat"), "0 Brick, Box\n0 Name: 3001.dat\n4 16 -10 0 -10 10 0 -10 10 0 10 -10 0 10\n"));
            // Without Mapping the item number and element columns stay empty, and the description
            // "Brick, Box" is quoted because it holds a comma.
            Assert.Contains(",,3001.dat,\"Brick, Box\",,4,Red,Solid Colors,2,", File.ReadAllLines(job.PathOf("out.csv")));
        }

        /// <summary>
        /// Waits for parts, then writes the CSV through the menu with the path answered in advance.
        /// </summary>
        static IEnumerator ExportCSV()
        {
            yield return PartsLoaded();
            Job.Dialog(Here("out.csv"));
            Job.Menu("Export Parts List as CSV");
            yield return Job.Until(() => File.Exists("out.csv"));
        }

        /// <summary>
        /// EUR is given an exRate of 0.5 and red 3001 an EUR price of 0.3; the 0.15 EUR the test
        /// expects is 0.3 × 0.5.
        /// </summary>
        [Fact]
        public void PartInformationShowsThePriceInTheCurrencyChosenInThePreferences()
        {
            using Job job = Job.Run(typeof(ExportJobs), nameof(PriceInCurrency), new[] { "model.mpd" }, files: ("model.mpd", Model), prepare: dir => {
                Mapping(dir);
                // The user's currency table (id, code, name, rate to the dollar) and the price data of red brick 3001 (BrickLink
                // colour 5) in euros.
                File.WriteAllText(Path.Combine(dir, "Data", "data", "currencyInfo.js"), "var currencyInfo = {\n" +
                    "\"1\":{code:\"USD\",name:\"US Dollar\",exRate:\"1\"},\n\"2\":{code:\"EUR\",name:\"Euro\",exRate:\"0.5\"},\n};");
                // The same meta JSON is written both in the combined BLBrickMetaInfo.dat, keyed by
                // "3001", and as a file of its own named 3001.
                string meta = $"{{\"AvailableColors\": [{{\"ColorId\": 5, \"PriceInfo\": {{\"NewSold\": 0.3, \"NewStock\": 0.3, \"UsedSold\": 0.3, \"UsedStock\": 0.3, " +
                    $"\"Currency\": \"EUR\", \"LastUpdatedTime\": \"{System.DateTime.Now:o}\"}}}}], \"LastUpdatedTime\": \"{System.DateTime.Now:o}\"}}";
                // The folder is created first because File.WriteAllText does not create folders.
                Directory.CreateDirectory(Path.Combine(dir, "persistent", "BLBrickMetaInfo"));
                File.WriteAllText(Path.Combine(dir, "persistent", "BLBrickMetaInfo", "BLBrickMetaInfo.dat"), $"{{\"3001\": {meta}}}");
                File.WriteAllText(Path.Combine(dir, "persistent", "BLBrickMetaInfo", "3001"), meta);
            });
            // Said[0] is the drop-down's items joined by commas, then the name label after the
            // pick.
            Assert.Equal("Euro,US Dollar: Euro", job.Said[0]);
            // Said[1] is the whole brick name label, which must contain the price in euros.
            Assert.Contains("Price: 0.15 EUR", job.Said[1]);
        }

        // Euros chosen from the currency drop-down of the preferences' General page.
        static IEnumerator PriceInCurrency()
        {
            yield return PartsLoaded();
            Job.Menu("Preferences");
            PreferencesWindow window = null;
            // Waits until the Okay button has a click handler, so the click further down is not
            // lost on a window that is not yet wired up.
            yield return Job.Until(() => (window = Object.FindObjectOfType<PreferencesWindow>()) != null
                && window.transform.Find("Contents/Okay").GetComponent<UIButton>().onClick.Count > 0);
            // The currency drop-down sits deep in the General page; a changed path makes Find
            // return null and the step throw.
            UnityEngine.Transform currency = window.transform.Find("Contents/General/Scroll View/flowLayout/Currency/PanelforDropDownMenu/DropDownMenuForCurrency");
            PaletteJobs.Pick(currency.gameObject, "Euro");
            // subItems and the name label are read right after PaletteJobs.Pick.
            Job.Say(string.Join(",", currency.GetComponent<SBPopupListRoot>().subItems) + ": " + currency.Find("name").GetComponent<UILabel>().text);
            Job.Click(window.transform.Find("Contents/Okay").gameObject);
            yield return Job.Until(() => window == null);
            // Selecting the first part makes the single-brick information view show it.
            SelectionManager.Instance.addToSelection(Job.Loaded.ActiveModel.SubLDrawPartsList[0]);
            UILabel name = Object.FindObjectOfType<BrickInfo_SingleBrickSelectionView>().labelBrickName;
            // The label may show other text first, so the step waits until a digit follows "Price:
            // ".
            yield return Job.Until(() => Regex.IsMatch(name.text, @"Price: \d"));
            Job.Say(name.text);
        }

        /// <summary>
        /// The wanted list must count two red (5) and one blue (7) 3001 items.
        /// </summary>
        [Fact]
        public void ExportWantedListXMLListsItemsColoursAndQuantities()
        {
            using Job job = Export(nameof(ExportXML));
            // All whitespace is removed so that the checks do not depend on how the XML is
            // indented.
            string xml = Regex.Replace(File.ReadAllText(job.PathOf("out.xml")), @"\s", "");
            Assert.Contains("<ITEM><ITEMTYPE>P</ITEMTYPE><ITEMID>3001</ITEMID><COLOR>5</COLOR><MINQTY>2</MINQTY></ITEM>", xml);
            Assert.Contains("<ITEM><ITEMTYPE>P</ITEMTYPE><ITEMID>3001</ITEMID><COLOR>7</COLOR><MINQTY>1</MINQTY></ITEM>", xml);
        }

        /// <summary>
        /// Waits for parts, then writes the wanted-list XML through the menu with the path answered
        /// in advance.
        /// </summary>
        static IEnumerator ExportXML()
        {
            yield return PartsLoaded();
            Job.Dialog(Here("out.xml"));
            Job.Menu("Export Parts List as Wanted List XML");
            yield return Job.Until(() => File.Exists("out.xml"));
        }
    }
}

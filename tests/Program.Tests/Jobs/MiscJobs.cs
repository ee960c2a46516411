using System.Collections;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Script.UI_Script.Toolkit;
using UnityEngine;
using UnityEngine.UIElements;
using Xunit;
using Object = UnityEngine.Object;

namespace Program.Tests.Jobs
{
    // The Misc jobs (83-85) and the help links (78) from the start.
    public class MiscJobs
    {
        // 83: the part data in the data folder gives part 3002 the newer number 3001 (one BrickLink item, the higher studio
        // number first); a file using 3002 opens with 3001.
        [Fact]
        public void RenamedPartOpensWithItsNewNumber()
        {
            using Job job = Job.Run(typeof(MiscJobs), nameof(SayPartNames), new[] { "old.ldr" }, prepare: dir => {
                Job.Parts(dir, "3002.dat");
                File.WriteAllLines(Path.Combine(dir, "Data", "data", "StudioPartDefinition2.txt"), new[] { "header",
                    "1\t1\t3001\t3001\t3002\t\tBrick 2 x 4 old\to\t0\t0\t0",
                    "2\t2\t3001\t3001\t3001\t3001\tBrick 2 x 4\to\t0\t0\t0" });
            }, files: ("old.ldr", "0 Old\n0 Name: old.ldr\n1 4 0 0 0 1 0 0 0 1 0 0 0 1 3002.dat\n"));
            Assert.Equal(new[] { "3001.dat" }, job.Said);
        }

        static IEnumerator SayPartNames()
        {
            yield return Job.Until(() => ProgressBox.current == null && !GameWorld.Current.IsOnOpenOrLoadingModel);
            foreach (LDrawPart part in Job.Loaded.ActiveModel.SubLDrawPartsList) {
                Job.Check(GameWorld.Current.LDrawPartToDrawableElementDic.ContainsKey(part), "the part is drawn");
                Job.Say(part.Model.FileName);
            }
        }

        // 85: the tool bar's admin button opens the admin window, its close button ends it; the developer command's key
        // (Ctrl+Alt+F12) shows the part ids on the building screen.
        [Fact]
        public void AdminWindowOpensAndDeveloperCommandRuns()
        {
            using Job job = Job.Run(typeof(MiscJobs), nameof(Admin), new[] { "model.ldr" }, files: ("model.ldr", Job.TwoBricks));
            Assert.Equal(new[] { "opened", "closed", "part ids True" }, job.Said);
        }

        static IEnumerator Admin()
        {
            yield return Job.Until(() => ProgressBox.current == null);
            Job.Click(Object.FindObjectOfType<ToolBar_Admin>().gameObject);
            Job.Check(AdminWindow.current != null, "the admin window is open");
            Job.Say("opened");
            yield return null;
            AdminWindow window = AdminWindow.current;
            Job.Click(window.transform.Find("Close").gameObject);
            yield return Job.Until(() => window == null && AdminWindow.current == null);
            Job.Say("closed");
            Input.PressKey(KeyCode.F12, EventModifiers.Control | EventModifiers.Alt);
            yield return Job.Until(() => BrickTexture.ShowPartId);
            Job.Say("part ids " + BrickTexture.ShowPartId);
        }

        // 78: About (Help menu) shows the installed version; its LDraw link opens the address in the browser (the engine
        // stand-in prints it).
        [Fact]
        public void AboutShowsTheVersionAndOpensItsLink()
        {
            using Job job = Job.Run(typeof(MiscJobs), nameof(About), new[] { "model.ldr" },
                prepare: dir => File.WriteAllText(Path.Combine(dir, "Data", "version.txt"), "Version\n2.25.3\n"), files: ("model.ldr", Job.TwoBricks));
            Assert.Equal(new[] { "Version 2.25.3 (0)" }, job.Said);
            Assert.Contains("Application.OpenURL: https://ldraw.org", job.Log);
        }

        static IEnumerator About()
        {
            yield return Job.Until(() => ProgressBox.current == null);
            Job.Menu("About Studio");
            UILabel version = null;
            yield return Job.Until(() => AboutDialog.current != null
                && !string.IsNullOrEmpty((version = AboutDialog.current.transform.Find("Panel/Version").GetComponent<UILabel>()).text));
            Job.Say(version.text);
            Job.Click(AboutDialog.current.transform.Find("Panel/Recognition/Link_ldraw").gameObject);
        }

        // 78: the home screen's Help and Forum buttons open the program's help and forum addresses in the browser.
        [Fact]
        public void HomeScreenHelpAndForumOpenTheirPages()
        {
            using Job job = Job.Run(typeof(MiscJobs), nameof(HelpAndForum));
            Assert.Equal(new[] { "Application.OpenURL: https://help.vendor.example/hc/en-us", "Application.OpenURL: https://forum.vendor.example/" },
                job.Log.Split('\n').Where(l => l.StartsWith("Application.OpenURL: http")).Select(l => l.TrimEnd()));
        }

        static IEnumerator HelpAndForum()
        {
            ViewRoot root = null;
            yield return Job.Until(() => (root = Object.FindObjectsOfType<ViewRoot>().FirstOrDefault(r => r.RootVisualElement.Q<Button>("HelpTabButton") != null)) != null);
            foreach (string name in new[] { "HelpTabButton", "ForumTabButton" }) {
                using var click = ClickEvent.GetPooled();
                var button = root.RootVisualElement.Q<Button>(name);
                click.target = button;
                button.SendEvent(click);
            }
        }

        // 82: at start the update server (the online service's stand-in) lists a newer version than the installed one, which
        // the program reports (the user answers not now), and a new-parts update newer than the parts in use, which is
        // downloaded and unpacked into the new-parts folder; a model using its part finds it.
        [Fact]
        public void StartUpUpdatesFromTheServer()
        {
            using var online = new OnlineStandIn(server => {
                Directory.CreateDirectory(Path.Combine(server, "Studio", "NewParts"));
                File.WriteAllText(Path.Combine(server, "Studio", "versionInfo.txt"), "Patches\n0 2.25.3\n0 2.26.0\n");
                File.WriteAllText(Path.Combine(server, "Studio", "NewParts", "history.txt"), "5\tupdate5.zip\n");
                using var zip = new Ionic.Zip.ZipFile();
                zip.AddEntry("parts/3003.dat", "0 Box 3003.dat\n0 Name: 3003.dat\n4 16 -10 0 -10 10 0 -10 10 0 10 -10 0 10\n");
                zip.Save(Path.Combine(server, "Studio", "NewParts", "update5.zip"));
            });
            using Job job = Job.Run(typeof(MiscJobs), nameof(Updates), new[] { "new.ldr" }, atStart: true, prepare: dir => {
                File.WriteAllText(Path.Combine(dir, "Data", "TestServer2.txt"), online.Url + "Studio/versionInfo.txt");
                File.WriteAllText(Path.Combine(dir, "Data", "version.txt"), "Version\n2.25.3\n");
                // A patch the updater left for this start, unpacked into the install folder.
                using var patch = new Ionic.Zip.ZipFile();
                patch.AddEntry("patched.txt", "2.26.0");
                Directory.CreateDirectory(Path.Combine(dir, "persistent"));
                patch.Save(Path.Combine(dir, "persistent", "PatcherUpdate.zip"));
            },
                files: ("new.ldr", "0 New\n0 Name: new.ldr\n1 4 0 0 0 1 0 0 0 1 0 0 0 1 3003.dat\n"));
            Assert.True(File.Exists(job.PathOf("persistent/NewPartsUpdates/5/parts/3003.dat")), job.Log);
            Assert.True(File.Exists(job.PathOf("Data/patched.txt")), job.Log);
            Assert.Equal(new[] { "Studio 2.26.0 has been released.", "3003.dat found" }, job.Said);
        }

        static IEnumerator Updates()
        {
            yield return Job.Until(() => Object.FindObjectOfType<UpdateCancelWindow>() != null);
            Transform panel = Object.FindObjectOfType<UpdateCancelWindow>().transform.Find("Panel");
            Job.Say(panel.Find("Msg").GetComponent<UILabel>().text.Split('\r')[0]);
            yield return Job.Until(() => panel.Find("Not now").GetComponent<UIButton>().onClick.Count > 0);
            Job.Click(panel.Find("Not now").gameObject);
            // The building screen, once the file set by the loader thread is drawn (as Job.Frame waits for a step of its own).
            for (int frames = 0; frames < 10; frames++) {
                yield return Job.Until(() => Job.Ready(new[] { Path.GetFullPath("new.ldr") }));
            }
            foreach (LDrawPart part in Job.Loaded.ActiveModel.SubLDrawPartsList) Job.Say(part.PartName + (part.Model.isNullModel ? " missing" : " found"));
        }

        // 84: the home screen's tutorial banner starts the tutorial in a new model; the zoom step advances on the mouse wheel,
        // the camera rotation on a right-button drag, the panning on a left drag with Space held, the introduction on Next,
        // the selection step on a click on its brick, the rotation step on an arrow key; Next through the rest finishes it,
        // which the preferences keep: the banner offers it no more.
        [Fact]
        public void TutorialStepsAdvanceAsTheirActionsAreDone()
        {
            using Job job = Job.Run(typeof(MiscJobs), nameof(Tutorial), prepare: dir => {
                Job.Parts(dir, Tutorial_Step.AllParts);
                // The user chose in the preferences that the arrow keys rotate, as the tutorial says they do.
                string prefs = Path.Combine(dir, "persistent", "PlayerPrefs.json");
                var values = JObject.Parse(File.ReadAllText(prefs));
                values["BelleMexConfig_Json"] = "{\"KeySetForArrow\": 1}";
                File.WriteAllText(prefs, values.ToString());
            });
            Assert.Equal(new[] { "Zoom in & out", "Camera Rotation", "Camera Panning", "Next, learn basic features while ",
                "Click the Brick 1 x 2 to select.", "Using arrow keys, rotate ", "Select and drag the Brick 1 x 2", "finish", "closed, banner hidden" }, job.Said);
            Assert.Contains(@"CompletedSnailTutorial\"":true", File.ReadAllText(job.PathOf("persistent/PlayerPrefs.json")));
        }

        static string Banner() => PaletteJobs.Ui<VisualElement>("HomeScreen_TutorialSection").style.display.value == DisplayStyle.None ? "hidden" : "shown";

        static Tutorial_Mission Mission => Object.FindObjectOfType<Tutorial_Mission>();

        // The mission shown after the one given, once it is up.
        static object Next(Tutorial_Mission shown) => Job.Until(() => Mission != null && Mission != shown && Mission.m_Label_Desc.text != null);

        // The banner's launch button, then the answer on the tutorial's first screen.
        static IEnumerable Launch(string answer)
        {
            yield return Job.Until(() => PaletteJobs.Ui<Button>("LaunchTutorialButton") != null);
            PaletteJobs.Press(PaletteJobs.Ui<Button>("LaunchTutorialButton"));
            yield return Job.Until(() => Object.FindObjectOfType<Tutorial_Start>() != null);
            yield return null;
            Job.Answer<Tutorial_Start>(answer);
        }

        static IEnumerator Tutorial()
        {
            foreach (object wait in Launch("Start")) yield return wait;
            yield return Next(null);
            Job.Say(Mission.m_Label_Title.text);
            var viewport = ViewportsManager.Instance.CurrentViewport;
            Tutorial_Mission shown = Mission;
            UICamera.Notify(viewport.gameObject, "OnScroll", 1f);
            yield return Next(shown);
            Job.Say(Mission.m_Label_Title.text);
            shown = Mission;
            // A drag with the right button held.
            Input.HoldMouseButton(1, true);
            yield return null;
            Input.MovePointer(Input.mousePosition + new Vector3(40, 0, 0));
            yield return Next(shown);
            Input.HoldMouseButton(1, false);
            Job.Say(Mission.m_Label_Title.text);
            shown = Mission;
            // A left drag with Space held.
            Input.HoldMouseButton(0, true);
            yield return null;
            Input.MovePointer(Input.mousePosition + new Vector3(40, 0, 0));
            Input.PressKey(KeyCode.Space);
            yield return Next(shown);
            Input.HoldMouseButton(0, false);
            Job.Say(Mission.m_Label_Desc.text.Split('\n')[0]);
            yield return null;
            Job.Click((shown = Mission).m_Button_Next.gameObject);
            yield return Next(shown);
            Job.Say(Mission.m_Label_Desc.text);
            shown = Mission;
            LDrawPart brick = Job.Loaded.ActiveModel.SubLDrawPartsList.Single();
            yield return Job.Until(() => GameWorld.Current.LDrawPartToDrawableElementDic.ContainsKey(brick));
            Input.MovePointer(viewport.ViewportCameraRig.RaycastCamera.WorldToScreenPoint(GameWorld.Current.LDrawPartToDrawableElementDic[brick].meshCollider.bounds.center));
            UICamera.Notify(viewport.gameObject, "OnHover", true);
            yield return null;
            UICamera.Notify(viewport.gameObject, "OnPress", true);
            UICamera.Notify(viewport.gameObject, "OnPress", false);
            UICamera.Notify(viewport.gameObject, "OnClick", null);
            yield return Next(shown);
            Job.Say(Mission.m_Label_Desc.text.Split('\n')[0]);
            shown = Mission;
            yield return null;
            Input.PressKey(KeyCode.RightArrow);
            yield return Next(shown);
            Job.Say(Mission.m_Label_Desc.text.Split('\n')[0]);
            // Next until the finish screen, a frame apart (the steps' parts were loaded before the tutorial began): a step
            // not done asks for more clicks first.
            while (Object.FindObjectOfType<Tutorial_Finish>() == null) {
                if (Mission != null) Job.Click(Mission.m_Button_Next.gameObject);
                yield return null;
            }
            Job.Say("finish");
            Job.Answer<Tutorial_Finish>("Okay");
            yield return Job.Until(() => !TutorialManager.IsOnTutorialMode && PaletteJobs.Ui<Button>("LaunchTutorialButton") != null);
            Job.Say($"{(Job.Loaded == null ? "closed" : "open")}, banner {Banner()}");
        }

        // 84: Skip on the tutorial's first screen ends it: back on the home screen with the building screen's keys on again,
        // the tutorial not recorded as done (the banner still offers it); the banner's dismiss records that it is not shown again.
        [Fact]
        public void SkippedTutorialEndsAndTheDismissedBannerStaysAway()
        {
            using Job job = Job.Run(typeof(MiscJobs), nameof(SkipTutorial));
            Assert.Equal(new[] { "skipped: keys on, banner shown", "dismissed" }, job.Said);
            string prefs = File.ReadAllText(job.PathOf("persistent/PlayerPrefs.json"));
            Assert.Contains(@"ShowBanner\"":false", prefs);
            Assert.DoesNotContain(@"CompletedSnailTutorial\"":true", prefs);
        }

        static IEnumerator SkipTutorial()
        {
            foreach (object wait in Launch("Skip")) yield return wait;
            yield return Job.Until(() => !TutorialManager.IsOnTutorialMode && PaletteJobs.Ui<Button>("LaunchTutorialButton") != null);
            Job.Say($"skipped: keys {(KeyboardShortCutManager.current.IgnoreEvent ? "off" : "on")}, banner {Banner()}");
            PaletteJobs.Press(PaletteJobs.Ui<Button>("DismissButton"));
            yield return Job.Until(() => Banner() == "hidden");
            Job.Say("dismissed");
        }
    }
}

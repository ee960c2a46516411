using System.Collections;
using System.IO;
using System.Linq;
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
            },
                files: ("new.ldr", "0 New\n0 Name: new.ldr\n1 4 0 0 0 1 0 0 0 1 0 0 0 1 3003.dat\n"));
            Assert.True(File.Exists(job.PathOf("persistent/NewPartsUpdates/5/parts/3003.dat")), job.Log);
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
    }
}

/*
 * Runs the program through Job for each Preferences case and checks what the coroutines report
 * with Job.Say, plus the saved PlayerPrefs.json and the log. Each coroutine waits for the UI with
 * Job.Until, acts through Job.Click, Job.Menu, Input.PressKey or UI Toolkit events, then reports
 * values. The start-over cases run twice: the PlayerPrefs.json text from the first run is written
 * by prepare into the second run's persistent folder, so the second run starts from what the first
 * one saved.
 */
using System.Collections;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UIElements;
using Xunit;
using Zenject;
using Object = UnityEngine.Object;

namespace Program.Tests.Jobs
{
    // The Preferences jobs (79-81) from the start.
    public class PreferenceJobs
    {
        // 79: a checkbox and the Expand all drop-down of the window's General page, confirmed, are saved on quit and read back on
        // the next start.
        [Fact]
        public void PreferenceChangedInTheWindowHoldsOnTheNextStart()
        {
            string prefs;
            // The prefs text is read inside the using block, before this job is disposed, so it
            // can be handed to the next run.
            using (Job job = Job.Run(typeof(PreferenceJobs), nameof(ToggleBrickInserting), new[] { "model.ldr" }, files: ("model.ldr", Job.TwoBricks))) {
                // The checkbox click turns False into True, and picking from the drop-down changes
                // its label from Collapse all to Expand all.
                Assert.Equal(new[] { "False", "True", "Collapse all", "Expand all" }, job.Said);
                prefs = File.ReadAllText(job.PathOf("persistent/PlayerPrefs.json"));
            }
            using Job next = Job.Run(typeof(PreferenceJobs), nameof(SayBrickInserting), new[] { "model.ldr" },
                prepare: dir => File.WriteAllText(Path.Combine(dir, "persistent/PlayerPrefs.json"), prefs), files: ("model.ldr", Job.TwoBricks));
            // Both settings already hold before any UI is touched, and the reopened window shows
            // Expand all again.
            Assert.Equal(new[] { "True", "True", "Expand all" }, next.Said);
        }

        static IEnumerator ToggleBrickInserting()
        {
            // Waiting for the progress box to close comes before opening the menu.
            yield return Job.Until(() => ProgressBox.current == null);
            Job.Menu("Preferences");
            PreferencesWindow window = null;
            // The lambda assigns window as it checks it; requiring Okay to have click handlers
            // makes sure the window is wired up before it is clicked.
            yield return Job.Until(() => (window = Object.FindObjectOfType<PreferencesWindow>()) != null
                && window.transform.Find("Contents/Okay").GetComponent<UIButton>().onClick.Count > 0);
            Job.Say(Preferences.Instance.BelleMexConfig.IsRepeatToInsertingBrick);
            Job.Click(window.transform.Find("Contents/General/Scroll View/flowLayout/Brick Inserting/CheckBox").gameObject);
            Job.Say(Preferences.Instance.BelleMexConfig.IsRepeatToInsertingBrick);
            UILabel expandAll = window.transform.Find("Contents/General/ExpandAll/name").GetComponent<UILabel>();
            Job.Say(expandAll.text);
            PaletteJobs.Pick(expandAll.transform.parent.gameObject, "Expand all");
            Job.Say(expandAll.text);
            Job.Click(window.transform.Find("Contents/Okay").gameObject);
            // A destroyed Unity object compares equal to null, so this waits for the window to
            // close after Okay.
            yield return Job.Until(() => window == null);
        }

        static IEnumerator SayBrickInserting()
        {
            // Both values are reported before the progress box or window is touched, so they can
            // only come from the saved prefs.
            Job.Say(Preferences.Instance.BelleMexConfig.IsRepeatToInsertingBrick);
            Job.Say(Preferences.Instance.BelleMexConfig.ExpandAll);
            yield return Job.Until(() => ProgressBox.current == null);
            Job.Menu("Preferences");
            Transform expandAll = null;
            // Keeps looking each pass until the window is open and its ExpandAll label exists.
            yield return Job.Until(() => (expandAll = Object.FindObjectOfType<PreferencesWindow>()?.transform.Find("Contents/General/ExpandAll/name")) != null);
            Job.Say(expandAll.GetComponent<UILabel>().text);
        }

        // 80: on the Preferences window's shortcut page, a key that another command holds is refused; a free key given to Hide
        // Ground and applied by Okay runs it, the old key no longer does, and the map is saved on quit.
        [Fact]
        public void ShortcutGivenANewKeyRunsOnIt()
        {
            using Job job = Job.Run(typeof(PreferenceJobs), nameof(NewKey), new[] { "model.ldr" }, files: ("model.ldr", Job.TwoBricks));
            // Plain B is refused, so the label keeps ctrl+b; Ctrl+K is taken. After Okay, Ctrl+B
            // leaves the ground shown and Ctrl+K hides it.
            Assert.Equal(new[] { "ctrl+b", "ctrl+k", "hidden False", "hidden True" }, job.Said);
            // The backslashes match quotes escaped inside a JSON string value, so the shortcut map
            // is checked as ctrl+k mapped to HideGround.
            Assert.Contains("ctrl+k\\\":\\\"HideGround", File.ReadAllText(job.PathOf("persistent/PlayerPrefs.json")));
        }

        static IEnumerator NewKey()
        {
            yield return Job.Until(() => ProgressBox.current == null);
            Job.Menu("Preferences");
            PreferencesWindow window = null;
            yield return Job.Until(() => (window = Object.FindObjectOfType<PreferencesWindow>()) != null
                && window.transform.Find("Contents/Okay").GetComponent<UIButton>().onClick.Count > 0);
            Job.Click(window.transform.Find("Contents/Tabs/Shortcuts").gameObject);
            Transform item = null;
            // The HideGround row appears only once the Shortcuts page has been built after the tab
            // click.
            yield return Job.Until(() => (item = window.transform.Find("Contents/Shortcuts/Scroll View/flowLayout/HideGround")) != null);
            UILabel key = item.Find("key").GetComponent<UILabel>();
            foreach (var (code, modifiers) in new[] { (KeyCode.B, EventModifiers.None), (KeyCode.K, EventModifiers.Control) }) {
                // Each pass clicks the row to start listening for a key; the row is unchecked
                // again once the key press has been handled.
                Job.Click(item.gameObject);
                Input.PressKey(code, modifiers);
                yield return Job.Until(() => !item.GetComponent<SBButton>().IsChecked);
                Job.Say(key.text);
            }
            Job.Click(window.transform.Find("Contents/Okay").gameObject);
            yield return Job.Until(() => window == null);
            // IsHidden is resolved from the project container after the window has closed.
            var ground = ProjectContext.Instance.Container.Resolve<Script.Preference.IBasePlatePreferences>().IsHidden;
            foreach (KeyCode code in new[] { KeyCode.B, KeyCode.K }) {
                Input.PressKey(code, EventModifiers.Control);
                // Each key press is given two frames before IsHidden is read.
                int frame = Time.frameCount + 2;
                yield return Job.Until(() => Time.frameCount >= frame);
                Job.Say("hidden " + ground.Value);
            }
        }

        // 81: on the first start the consent dialog asks before the building screen; the answer is stored, analytics follows it,
        // and the next start goes on without asking.
        [Fact]
        public void ConsentAskedOnceOnTheFirstStart()
        {
            string prefs;
            // atStart runs from the first scene, and the "{}" prefs file starts with nothing
            // stored, so the consent question must appear.
            using (Job job = Job.Run(typeof(PreferenceJobs), nameof(AcceptConsent), new[] { "model.ldr" }, atStart: true,
                prepare: dir => File.WriteAllText(Path.Combine(dir, "persistent/PlayerPrefs.json"), "{}"), files: ("model.ldr", Job.TwoBricks))) {
                // Build index 0 shows the question came in the first scene, before the building
                // screen.
                Assert.Equal(new[] { "asked in scene 0", "opted in True" }, job.Said);
                Assert.Contains("Analytics is enabled.", job.Log);
                prefs = File.ReadAllText(job.PathOf("persistent/PlayerPrefs.json"));
            }
            using Job next = Job.Run(typeof(PreferenceJobs), nameof(ConsentNotAsked), new[] { "model.ldr" }, atStart: true,
                prepare: dir => File.WriteAllText(Path.Combine(dir, "persistent/PlayerPrefs.json"), prefs), files: ("model.ldr", Job.TwoBricks));
        }

        /// <summary>
        /// Searches the root of every UIDocument for a Button with this name and returns the first
        /// one found, or null if none has it.
        /// </summary>
        static Button Consent(string name) =>
            Object.FindObjectsOfType<UIDocument>().Select(document => document.rootVisualElement.Q<Button>(name)).FirstOrDefault(button => button != null);

        static IEnumerator AcceptConsent()
        {
            yield return Job.Until(() => Consent("AcceptButton") != null);
            Job.Say("asked in scene " + SceneManager.GetActiveScene().buildIndex);
            // A ClickEvent sent straight to the button stands in for the user's click.
            Consent("AcceptButton").SendEvent(new ClickEvent());
            yield return Job.Until(() => Job.Ready(new string[0]));
            // The stored answer is read from the analytics preferences once Job.Ready reports
            // true.
            Job.Say("opted in " + ProjectContext.Instance.Container.Resolve<Script.Preference.IUnityAnalyticsPreferences>().IsOptedIn.Value);
        }

        static IEnumerator ConsentNotAsked()
        {
            // Every frame until Job.Ready reports true, the consent button must be missing, so
            // being asked even once fails the check.
            while (!Job.Ready(new string[0])) {
                Job.Check(Consent("AcceptButton") == null, "not asked again");
                yield return null;
            }
        }
    }
}

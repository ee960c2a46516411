/*
 * Runs the program's online features end to end against the local OnlineStandIn service and checks
 * them. Each test first seeds the service's folder with JSON and zip files. It then starts the
 * program through Run with the name of a step method, and asserts the lines that step reported and
 * the files the service rewrote. The step methods run inside the program's process. They find UI
 * Toolkit elements across every ViewRoot, click them with pooled ClickEvents, and yield Job.Until
 * waits. A step that calls another step flattens it through Each, because only one level of
 * yielded steps is run. To test behaviour across restarts, a test copies PlayerPrefs.json from a
 * first job into the persistent folder of the next job before it starts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using Ionic.Zip;
using Newtonsoft.Json.Linq;
using Program.Tests.Jobs;
using Script.Services;
using Script.UI_Script.Toolkit;
using UnityEngine;
using UnityEngine.UIElements;
using Xunit;
using Zenject;
using Object = UnityEngine.Object;

namespace Program.Tests.Online
{
    // The online jobs (68-76) from the start, against the online service's stand-in (stubs/OnlineService) on a port of
    // the test's own: the program reaches it through the endpoint redirects of its data folder (ExternalEndPointsMap.json).
    public class OnlineJobs
    {
        // The stand-in's state: two users and three gallery models; ann (pw) made "Blue truck" and likes it.
        static void Seed(string folder)
        {
            // The first user, number 7, likes only model 3. LikeAndOpen expects this list to
            // become [3, 1] after it likes model 1.
            File.WriteAllText(Path.Combine(folder, "users.json"), @"[
                {""UserNumber"": 7, ""Username"": ""ann"", ""Password"": ""pw"", ""Liked"": [3]},
                {""UserNumber"": 8, ""Username"": ""bob"", ""Password"": ""x"", ""Liked"": [2, 3]}]");
            // Only model 1 names a File, so it is the only one that can be downloaded. Model 2 is
            // the only staff pick, and models 1 and 3 share the Vehicle category. This gives the
            // gallery counts of 1, 3 and 2 that BrowseGallery waits for.
            File.WriteAllText(Path.Combine(folder, "models.json"), @"[
                {""ModelId"": 1, ""ModelName"": ""Red car"", ""UserNumber"": 8, ""Category"": ""Vehicle"", ""CreationDate"": ""2026-01-01T00:00:00Z"", ""File"": ""car.io""},
                {""ModelId"": 2, ""ModelName"": ""Space ship"", ""UserNumber"": 8, ""Category"": ""Space"", ""StaffPick"": true, ""CreationDate"": ""2026-02-01T00:00:00Z""},
                {""ModelId"": 3, ""ModelName"": ""Blue truck"", ""UserNumber"": 7, ""Category"": ""Vehicle"", ""CreationDate"": ""2026-03-01T00:00:00Z""}]");
            // The download is a zip holding one model.ldr with the two-brick model, so opening it
            // yields a model with two parts.
            using var zip = new ZipFile();
            zip.AddEntry("model.ldr", Job.TwoBricks);
            zip.Save(Path.Combine(folder, "car.io"));
        }

        /// <summary>
        /// Every job's folder is set up first by the service's Prepare and then by the test's
        /// optional prepare. Args and files are passed to Job.Run unchanged.
        /// </summary>
        static Job Run(OnlineStandIn online, string step, string[] args = null, Action<string> prepare = null, params (string, string)[] files) =>
            Job.Run(typeof(OnlineJobs), step, args, dir => { online.Prepare(dir); prepare?.Invoke(dir); }, files: files);

        [Fact]
        public void SignInShowsTheAccountNameSignsInAgainOnTheNextStartAndSignOutForgetsIt()
        {
            // The service lives across both jobs. The first job sits in its own block so its
            // PlayerPrefs are read, and the job disposed, before the second start.
            using var online = new OnlineStandIn(Seed);
            string prefs;
            using (Job first = Run(online, nameof(SignInAndStay))) {
                Assert.Equal(new[] { "signed in: ann" }, first.Said);
                prefs = File.ReadAllText(first.PathOf("persistent/PlayerPrefs.json"));
            }
            using Job next = Run(online, nameof(SignedInAgainThenOut), prepare: dir => File.WriteAllText(Path.Combine(dir, "persistent", "PlayerPrefs.json"), prefs));
            Assert.Equal(new[] { "signed in again: ann", "signed out" }, next.Said);
            // After sign-out, the prefs the program writes back must no longer hold the saved
            // username.
            Assert.DoesNotContain("\"SavedLoginInfo_Username\": \"ann\"", File.ReadAllText(next.PathOf("persistent/PlayerPrefs.json")));
        }

        [Fact]
        public void AWrongPasswordIsRefusedWithTheProgramsMessage()
        {
            using var online = new OnlineStandIn(Seed);
            using Job job = Run(online, nameof(WrongPassword));
            Assert.Equal(new[] { "refused: Incorrect username or password.", "user: none" }, job.Said);
        }

        [Fact]
        // Job 3 too: the recent file that no longer exists is not listed.
        public void TheHomeScreenListsARecentFileAndOpensItOnAClick()
        {
            // The recent list names a missing file before an existing one, and only model.ldr is
            // expected to be listed. The prefs also mark the analytics opt-in dialog as already
            // shown.
            using var online = new OnlineStandIn(Seed);
            using Job job = Run(online, nameof(OpenRecent), prepare: dir => File.WriteAllText(Path.Combine(dir, "persistent", "PlayerPrefs.json"),
                    @"{""Script.Preference.UnityAnalyticsPreferences"": ""{\""HasDisplayedOptInDialog\"": true}"", ""RecentlyOpenedModels2"": """
                    + Path.Combine(dir, "gone.ldr") + "," + Path.Combine(dir, "model.ldr") + @"""}"), files: ("model.ldr", Job.TwoBricks));
            Assert.Equal(new[] { "recent: model.ldr", $"loaded: {job.PathOf("model.ldr")} 2", "home screen: closed" }, job.Said);
        }

        [Fact]
        public void TheGalleryListsTheServicesModelsInTheOrderAndFilterAsked()
        {
            using var online = new OnlineStandIn(Seed);
            using Job job = Run(online, nameof(BrowseGallery));
            // The home staff picks section and the Staff Picks category each show the one staff
            // pick. Popular lists all three models, newest creation first. The search for "car"
            // matches one name, and Vehicle lists the two vehicle models.
            Assert.Equal(new[] { "home staff picks: Space ship", "Staff Picks: Space ship", "newest: Blue truck,Space ship,Red car", "search car: Red car",
                "Vehicle: Blue truck,Red car" }, job.Said);
        }

        [Fact]
        public void AGalleryModelIsLikedAndDownloadedAndOpens()
        {
            using var online = new OnlineStandIn(Seed);
            using Job job = Run(online, nameof(LikeAndOpen));
            Assert.Equal("details: Red car, 0 likes", job.Said[0]);
            Assert.Equal("liked: 1 likes", job.Said[1]);
            Assert.Equal("loaded: Red car 2", job.Said[2]);
            // Liking appends model 1 to the first user's liked ids after the 3 already there. The
            // import counts one download on model 1.
            Assert.Equal(new[] { 3, 1 }, online.Read("users.json")[0]["Liked"].Values<int>());
            Assert.Equal(1, (int)online.Read("models.json")[0]["DownloadCount"]);
        }

        [Fact]
        public void MyStudioAndMyLikesListTheSignedInUsersModels()
        {
            using var online = new OnlineStandIn(Seed);
            using Job job = Run(online, nameof(MyStudioAndMyLikes));
            // The first user made model 3 and likes only that model, so both lists hold just that
            // one.
            Assert.Equal(new[] { "my studio: Blue truck", "my likes: Blue truck" }, job.Said);
        }

        [Fact]
        public void UploadSendsTheLoadedModelWithItsTitleToMyStudio()
        {
            using var online = new OnlineStandIn(Seed);
            using Job job = Run(online, nameof(Upload), new[] { "model.ldr" }, files: ("model.ldr", Job.TwoBricks));
            // The new entry must belong to user 7, the one who signed in. Its stored zip must hold
            // model.ldr containing the two-brick model's 3001 part.
            JToken uploaded = online.Read("models.json").Single(m => (string)m["ModelName"] == "Two bricks on top");
            Assert.Equal(7, (int)uploaded["UserNumber"]);
            using (var zip = ZipFile.Read(Path.Combine(online.Folder, (string)uploaded["File"]))) {
                Assert.Contains("3001.dat", new StreamReader(zip["model.ldr"].OpenReader()).ReadToEnd());
            }
            // The upload must also be found through the service's list endpoint, queried directly
            // over HTTP with a text search.
            string gallery = new HttpClient().GetStringAsync(online.Url + "models?page=1&pageSize=20&text=bricks").Result;
            Assert.Contains("Two bricks on top", gallery);
        }

        // 74: the sets tab lists the data folder's set list; Popular, My Collection and Wanted List hold the sets the service
        // names for them; a search narrows the list; a set's details list all its part rows.
        [Fact]
        public void TheSetsTabListsFiltersAndSearchesTheSetsAndShowsASetsParts()
        {
            // Only the sets.json rows carry inventories and the Popular flag. The user's
            // Collection and Wanted lists each name one set, so each category lists a single set.
            using var online = new OnlineStandIn(folder => {
                File.WriteAllText(Path.Combine(folder, "users.json"), @"[{""UserNumber"": 7, ""Username"": ""ann"", ""Password"": ""pw"",
                    ""Collection"": [{""ItemNumber"": ""6467-1"", ""ItemType"": ""Set""}], ""Wanted"": [{""ItemNumber"": ""375-2"", ""ItemType"": ""Set""}]}]");
                File.WriteAllText(Path.Combine(folder, "sets.json"), @"[
                    {""SetNumber"": ""6467-1"", ""SetName"": ""Bench"", ""ReleaseYear"": 1964, ""Inventory"": [{""ItemNumber"": ""3001"", ""ColorId"": 5, ""Quantity"": 2}]},
                    {""SetNumber"": ""375-2"", ""SetName"": ""Castle"", ""ReleaseYear"": 1978, ""Inventory"": [{""ItemNumber"": ""3001"", ""ColorId"": 7, ""Quantity"": 4},
                        {""ItemNumber"": ""3001"", ""ColorId"": 5, ""Quantity"": 2}, {""ItemNumber"": ""3001"", ""ColorId"": 1, ""Quantity"": 1}]},
                    {""SetNumber"": ""10305-1"", ""SetName"": ""Lion Knights' Castle"", ""ReleaseYear"": 2022, ""Popular"": true}]");
                File.WriteAllText(Path.Combine(folder, "items.json"), @"[{""ItemNumber"": ""3001"", ""Name"": ""Brick 2 x 4""}]");
            });
            using Job job = Run(online, nameof(BrowseSets), prepare: dir => File.WriteAllLines(Path.Combine(dir, "Data", "data", "LEGOSetList.tsv"), new[] { "header",
                "Castle\t10305-1\tLion Knights' Castle\t2022\t4514\t1\t", "Castle\t375-2\tCastle\t1978\t4\t1\t", "Town\t6467-1\tBench\t1964\t2\t1\t" }));
            // The search for "castle" matches two names. Castle's three inventory rows of the same
            // item sum to 4 + 2 + 1 = 7 parts, and each detail row names the item from items.json.
            Assert.Equal(new[] { "all: Lion Knights' Castle,Castle,Bench", "Popular sets: Lion Knights' Castle", "My Collection: Bench", "Wanted List: Castle",
                "search castle: Lion Knights' Castle,Castle", "details: Castle, 7 parts: Blue Brick 2 x 4,Red Brick 2 x 4,White Brick 2 x 4" }, job.Said);
        }

        // 75: the home tab shows the featured items of the update server (the stand-in's Studio folder); one shown once opens
        // its link and is dismissed on a click, and stays hidden on the next start.
        [Fact]
        public void FeaturedItemsAreShownAndADismissedOneStaysHidden()
        {
            using var online = new OnlineStandIn(folder => {
                Directory.CreateDirectory(Path.Combine(folder, "Studio", "Featured"));
                Directory.CreateDirectory(Path.Combine(folder, "Studio", "Banner"));
                File.WriteAllText(Path.Combine(folder, "Studio", "Banner", "bannerInfo.txt"), "0 sale\n1 http://127.0.0.1/sale\n3 Shop now\n");
                // One item is shown every time (Default) and one is shown only once (Once).
                // DismissFeatured looks for the Once item by its label.
                File.WriteAllText(Path.Combine(folder, "Studio", "Featured", "FeaturedItems.json"), @"{""FeaturedItems"": [
                    {""Name"": ""contest1"", ""LabelText"": ""Contest"", ""LinkUrl"": ""http://127.0.0.1/contest"", ""ButtonText"": ""Join"", ""DisplayMode"": ""Default""},
                    {""Name"": ""parts1"", ""LabelText"": ""New parts"", ""LinkUrl"": ""http://127.0.0.1/parts"", ""ButtonText"": ""See them"", ""DisplayMode"": ""Once""}]}");
            });
            // Points the program's update-server file at the service's Studio folder. Both starts
            // need it.
            Action<string> server = dir => File.WriteAllText(Path.Combine(dir, "Data", "TestServer2.txt"), online.Url + "Studio/versionInfo.txt");
            string prefs;
            using (Job first = Run(online, nameof(DismissFeatured), prepare: server)) {
                // On the first start both items show. Clicking the Once item opens its link and
                // removes it from the section.
                Assert.Equal(new[] { "featured: Contest,New parts", "featured: Contest" }, first.Said);
                Assert.Contains("Application.OpenURL: http://127.0.0.1/parts", first.Log);
                // The banner info is copied into the persistent folder with CRLF line ends.
                Assert.Contains("0 sale\r\n1 http://127.0.0.1/sale", File.ReadAllText(first.PathOf("persistent/BannerInfo/bannerInfo.txt")));
                prefs = File.ReadAllText(first.PathOf("persistent/PlayerPrefs.json"));
            }
            using Job next = Run(online, nameof(DismissFeatured), prepare: dir => { server(dir); File.WriteAllText(Path.Combine(dir, "persistent", "PlayerPrefs.json"), prefs); });
            Assert.Equal("featured: Contest", next.Said[0]);
        }

        // 76: at start the service's critical notification for this version is shown (and closed with its confirm button);
        // the one for another version is not. The service asks for the notifications of macOS or Windows only (SystemInfoService):
        // on a first start the step answers the consent with the host seen as Windows, so the lookup that follows asks for Windows' ones.
        [Fact]
        public void AtStartTheNotificationForThisVersionIsShown()
        {
            // The two notifications differ in AppVersion. version.txt makes the program's version
            // 2.25.3, so only n1 should be shown.
            using var online = new OnlineStandIn(folder => File.WriteAllText(Path.Combine(folder, "content.json"), @"{""Notifications"": [
                {""Id"": ""n1"", ""Title"": ""Please update"", ""Content"": ""<p>A fix is out.</p>"", ""AppVersion"": ""2.25.3""},
                {""Id"": ""n2"", ""Title"": ""Old notice"", ""AppVersion"": ""2.0.0""}]}"));
            using Job job = Job.Run(typeof(OnlineJobs), nameof(Notifications), atStart: true, prepare: dir => {
                online.Prepare(dir);
                File.WriteAllText(Path.Combine(dir, "Data", "version.txt"), "Version\n2.25.3\n");
                // Empty prefs make this a first start, so the consent dialog that Notifications
                // declines appears.
                File.WriteAllText(Path.Combine(dir, "persistent", "PlayerPrefs.json"), "{}");
            });
            // After the one matching notification is confirmed, no other notification is expected,
            // and the building screen is reached.
            Assert.Equal(new[] { "notification: Please update", "building screen" }, job.Said);
        }

        // In the program's process

        static IEnumerable<VisualElement> Roots => Object.FindObjectsOfType<ViewRoot>().Select(r => r.RootVisualElement);

        // The first element of the name under the view root that holds an element named within.
        static T Find<T>(string name, string within = null) where T : VisualElement =>
            Roots.Where(r => within == null || r.Q<VisualElement>(within) != null).Select(r => r.Q<T>(name)).FirstOrDefault(e => e != null);

        /// <summary>
        /// Searches depth-first and pre-order: each child is yielded before its own descendants,
        /// and the element passed in is never tested itself. A null name matches every element of
        /// type T.
        /// </summary>
        static IEnumerable<T> All<T>(VisualElement e, string name = null) where T : VisualElement
        {
            for (int i = 0; i < e.childCount; i++) {
                if (e[i] is T t && (name == null || t.name == name)) yield return t;
                foreach (T d in All<T>(e[i], name)) yield return d;
            }
        }

        /// <summary>
        /// Joins the texts of every NameLabel under the element in tree order. It gives an empty
        /// string while the list holds no items, which the steps treat as not yet loaded.
        /// </summary>
        static string Names(VisualElement list) => string.Join(",", All<Label>(list, "NameLabel").Select(l => l.text));

        static void Click(VisualElement element)
        {
            // A pooled ClickEvent is aimed at the element and sent to it; the using statement
            // returns it to the pool afterwards.
            using var click = ClickEvent.GetPooled();
            click.target = element;
            element.SendEvent(click);
        }

        // The steps of a part of a step (the job runs one level of steps).
        static IEnumerable<object> Each(IEnumerator steps)
        {
            while (steps.MoveNext()) yield return steps.Current;
        }

        /// <summary>
        /// Null while the home tab is not shown. Steps wait for it to appear, or, after opening a
        /// model, for it to disappear.
        /// </summary>
        static VisualElement Home => Find<VisualElement>("HomeScreen_HomeTab");
        /// <summary>
        /// Resolved from the Zenject project container on every use, so it reflects the service's
        /// current logged-in user.
        /// </summary>
        static IPriviNexLoginService Login => ProjectContext.Instance.Container.Resolve<IPriviNexLoginService>();

        // Fills the shown sign-in dialog and submits it.
        static IEnumerator SignInWith(string password, bool stay = false)
        {
            yield return Job.Until(() => Find<TextField>("UsernameInput") != null);
            Find<TextField>("UsernameInput").value = "ann";
            Find<TextField>("PasswordInput").value = password;
            Find<Toggle>("StaySignedInToggle").value = stay;
            // The within name selects the sign-in button of the root that holds the username
            // field, not the home tab's button with the same name.
            Click(Find<Button>("SignInButton", "UsernameInput"));
        }

        // From the home screen's sign-in button.
        static IEnumerator SignIn(bool stay = false)
        {
            yield return Job.Until(() => Home != null);
            Click(Find<Button>("SignInButton", "HomeScreen_HomeTab"));
            foreach (object wait in Each(SignInWith("pw", stay))) yield return wait;
            // Sign-in counts as done only once the header label shows the user name.
            yield return Job.Until(() => Find<Label>("UsernameLabel").text == "ann");
        }

        static IEnumerator SignInAndStay()
        {
            foreach (object wait in Each(SignIn(stay: true))) yield return wait;
            Job.Say("signed in: " + Find<Label>("UsernameLabel").text);
        }

        static IEnumerator SignedInAgainThenOut()
        {
            // On this start the saved login signs in without the dialog. The ?. covers the moment
            // before the label exists.
            yield return Job.Until(() => Find<Label>("UsernameLabel")?.text == "ann");
            Job.Say("signed in again: " + Find<Label>("UsernameLabel").text);
            Click(Find<Button>("SignOutButton"));
            // Waits until both the login service and the view reflect the sign-out.
            yield return Job.Until(() => Login.LoggedInUser == null && Find<VisualElement>("SignedInElement").style.display.value == DisplayStyle.None);
            Job.Say("signed out");
        }

        static IEnumerator WrongPassword()
        {
            yield return Job.Until(() => Home != null);
            Click(Find<Button>("SignInButton", "HomeScreen_HomeTab"));
            foreach (object wait in Each(SignInWith("guess"))) yield return wait;
            VisualElement dialog = null;
            // A refused login leaves the dialog open with its error class set. That root is kept
            // so its ErrorLabel can be read.
            yield return Job.Until(() => (dialog = Roots.FirstOrDefault(r => r.Q<VisualElement>("UsernameInput") != null
                && r.Q<VisualElement>(className: "login-dialog--error") != null)) != null);
            Job.Say("refused: " + dialog.Q<Label>("ErrorLabel").text);
            Job.Say("user: " + (Login.LoggedInUser?.Username ?? "none"));
        }

        static IEnumerator OpenRecent()
        {
            VisualElement recent = null;
            // Waits until the recent section lists at least one name; only the existing file is
            // expected.
            yield return Job.Until(() => (recent = Find<VisualElement>("HomeScreen_RecentSection")) != null && Names(recent) != "");
            Job.Say("recent: " + Names(recent));
            Click(recent.Q<Button>("ImageButton"));
            // The loader thread names the file after the model just after it is set: the building screen waits for the load to end.
            yield return Job.Until(() => Job.Loaded?.FilePath != null && Job.Ready(new string[0]));
            Job.Say($"loaded: {Job.Loaded.FilePath} {Job.Loaded.ActiveModel.SubLDrawPartsList.Count}");
            // Once the model is open, the home screen must go away.
            yield return Job.Until(() => Home == null);
            Job.Say("home screen: closed");
        }

        // The gallery tab once it counts the creations asked.
        // Until the gallery tab counts and shows the creations asked.
        static object Gallery(int count) => Job.Until(() => Find<VisualElement>("HomeScreen_GalleryTab") is { } tab
            && tab.Q<Label>("ModelCountLabel").text == $"<b>{count} creations</b>" && All<Label>(tab.Q<ScrollView>("GalleryScrollView"), "NameLabel").Count() == count);

        static IEnumerator BrowseGallery()
        {
            VisualElement staffPicks = null;
            yield return Job.Until(() => (staffPicks = Find<VisualElement>("HomeScreen_StaffPicksSection")) != null && Names(staffPicks) != "");
            Job.Say("home staff picks: " + Names(staffPicks));
            Click(staffPicks.Q<Button>("MoreButton"));
            yield return Gallery(1);
            var tab = Find<VisualElement>("HomeScreen_GalleryTab");
            var categories = tab.Q<GroupBox>("CategoryGroupBox");
            Job.Say($"{All<RadioButton>(categories).Single(b => b.value).text}: {Names(tab.Q<ScrollView>("GalleryScrollView"))}");
            Click(All<RadioButton>(categories).First(b => b.text == "Popular"));
            yield return Gallery(3);
            Job.Say("newest: " + Names(tab.Q<ScrollView>("GalleryScrollView")));
            // Setting the search field's value starts the search. Clearing it brings back the
            // three Popular models before Vehicle is picked.
            tab.Q<TextField>("SearchField").value = "car";
            yield return Gallery(1);
            Job.Say("search car: " + Names(tab.Q<ScrollView>("GalleryScrollView")));
            tab.Q<TextField>("SearchField").value = "";
            yield return Gallery(3);
            Click(All<RadioButton>(categories).First(b => b.text == "Vehicle"));
            yield return Gallery(2);
            Job.Say("Vehicle: " + Names(tab.Q<ScrollView>("GalleryScrollView")));
        }

        static IEnumerator LikeAndOpen()
        {
            foreach (object wait in Each(SignIn())) yield return wait;
            Click(Find<Button>("GalleryTabButton"));
            yield return Gallery(3);
            // Pre-order search returns the first element whose first NameLabel reads Red car and
            // that holds an ImageButton. Clicking its ImageButton opens Red car's details.
            var item = All<VisualElement>(Find<ScrollView>("GalleryScrollView")).First(e => e.Q<Label>("NameLabel")?.text == "Red car" && e.Q<Button>("ImageButton") != null);
            Click(item.Q<Button>("ImageButton"));
            var details = Find<VisualElement>("HomeScreen_ModelDetailsTab");
            // Waits past the empty like count until the details have arrived.
            yield return Job.Until(() => details.Q<Label>("ModelNameLabel").text == "Red car" && details.Q<Label>("LikeCountLabel").text != "");
            Job.Say($"details: {details.Q<Label>("ModelNameLabel").text}, {details.Q<Label>("LikeCountLabel").text}");
            Click(details.Q<Button>("LikeButton"));
            // The count goes from 0 likes to 1 likes after the single like.
            yield return Job.Until(() => details.Q<Label>("LikeCountLabel").text == "1 likes");
            Job.Say("liked: " + details.Q<Label>("LikeCountLabel").text);
            // ImportButton downloads model 1's zip, whose model has two parts.
            Click(details.Q<Button>("ImportButton"));
            // The loader thread sets the cached file first and names it after the model on its next line: wait for the name.
            yield return Job.Until(() => Job.Ready(new[] { "Red car" }));
            Job.Say($"loaded: {Job.Loaded.FilePath} {Job.Loaded.ActiveModel.SubLDrawPartsList.Count}");
        }

        static IEnumerator MyStudioAndMyLikes()
        {
            foreach (object wait in Each(SignIn())) yield return wait;
            Click(Find<Button>("MyStudioTabButton"));
            // Each list counts as loaded once it shows any name.
            yield return Job.Until(() => Names(Find<VisualElement>("MyStudioModelList")) != "");
            Job.Say("my studio: " + Names(Find<VisualElement>("MyStudioModelList")));
            Click(Find<Button>("MyLikedModelsTabButton"));
            yield return Job.Until(() => Names(Find<VisualElement>("MyLikedModelList")) != "");
            Job.Say("my likes: " + Names(Find<VisualElement>("MyLikedModelList")));
        }

        static IEnumerator BrowseSets()
        {
            foreach (object wait in Each(SignIn())) yield return wait;
            Click(Find<Button>("LEGOSetsTabButton"));
            VisualElement tab = null;
            yield return Job.Until(() => (tab = Find<VisualElement>("HomeScreen_LEGOSetsTab")) != null && Names(tab) != "");
            Job.Say("all: " + Names(tab));
            // Each category once its list is shown (a list of one set, the sets the service names for it).
            foreach (string category in new[] { "Popular sets", "My Collection", "Wanted List" }) {
                Click(All<RadioButton>(tab.Q<GroupBox>("CategoryGroupBox")).First(b => b.text == category));
                // Each category is expected to narrow the list to exactly one set.
                yield return Job.Until(() => All<Label>(tab, "NameLabel").Count() == 1);
                Job.Say(category + ": " + Names(tab));
            }
            // The step returns to All sets before searching, so the search covers the whole list
            // rather than the last category.
            Click(All<RadioButton>(tab.Q<GroupBox>("CategoryGroupBox")).First(b => b.text == "All sets"));
            tab.Q<TextField>("SearchField").value = "castle";
            yield return Job.Until(() => All<Label>(tab, "NameLabel").Count() == 2);
            Job.Say("search castle: " + Names(tab));
            // Opens the details of the set named Castle, matched the same way as the gallery item
            // in LikeAndOpen.
            Click(All<VisualElement>(tab).First(e => e.Q<Label>("NameLabel")?.text == "Castle" && e.Q<Button>("ImageButton") != null).Q<Button>("ImageButton"));
            var details = Find<VisualElement>("HomeScreen_LEGOSetDetailsTab");
            yield return Job.Until(() => details.Q<Label>("ModelNameLabel").text == "Castle" && All<Label>(details, "ItemNameLabel").Any());
            // The part count label carries rich-text tags, so they are stripped and the text
            // lowercased to give "7 parts".
            string parts = Regex.Replace(details.Q<Label>("PartCountLabel").text, "<[^>]*>", "");
            Job.Say($"details: Castle, {parts.ToLowerInvariant()}: " + string.Join(",", All<Label>(details, "ItemNameLabel").Select(l => l.text)));
        }

        static IEnumerator DismissFeatured()
        {
            VisualElement featured = null;
            yield return Job.Until(() => (featured = Find<VisualElement>("HomeScreen_FeaturedSection")) != null && Names(featured) != "");
            Job.Say("featured: " + Names(featured));
            var item = All<VisualElement>(featured).FirstOrDefault(e => e.Q<Label>("NameLabel")?.text == "New parts" && e.Q<Button>("ImageButton") != null);
            // On a start where the Once item was dismissed earlier, it is absent and the step ends
            // after one line.
            if (item == null) yield break;
            Click(item.Q<Button>("ImageButton"));
            // The click must remove the item from the section, leaving only the Default one.
            yield return Job.Until(() => !Names(featured).Contains("New parts"));
            Job.Say("featured: " + Names(featured));
        }

        static IEnumerator Notifications()
        {
            yield return Job.Until(() => Find<Button>("DeclineButton") != null);
            // Windows is reported only while the consent is declined and the notification lookup
            // runs. Once the notification dialog is found, the platform is set back to Linux.
            Application.platform = RuntimePlatform.WindowsPlayer;
            Click(Find<Button>("DeclineButton"));
            Button confirm = null;
            // The notification dialog is the root that holds DismissToggle, which tells it apart
            // from other roots with a ConfirmButton.
            yield return Job.Until(() => (confirm = Find<Button>("ConfirmButton", "DismissToggle")) != null);
            Application.platform = RuntimePlatform.LinuxPlayer;
            Job.Say("notification: " + Find<Label>("TitleLabel", "DismissToggle").text);
            Click(confirm);
            // Either another notification opens or the building screen becomes ready; the next
            // line reports which happened.
            yield return Job.Until(() => Find<Button>("ConfirmButton", "DismissToggle") != null || Job.Ready(new string[0]));
            Job.Say(Find<Button>("ConfirmButton", "DismissToggle") != null ? "notification: " + Find<Label>("TitleLabel", "DismissToggle").text : "building screen");
        }

        static IEnumerator Upload()
        {
            // The menu item leads to the sign-in dialog, which SignInWith waits for and fills.
            Job.Menu("Upload to My Studio");
            foreach (object wait in Each(SignInWith("pw"))) yield return wait;
            UploadToMyModelsDialog dialog = null;
            // Until the dialog's Start has hooked up its buttons.
            yield return Job.Until(() => (dialog = Object.FindObjectsOfType<UploadToMyModelsDialog>().FirstOrDefault()) != null
                && dialog.transform.Find("Upload").GetComponent<UIButton>().onClick.Count > 0);
            // UIButton and UIInput are components on child GameObjects found by name under the
            // dialog, not UI Toolkit elements.
            dialog.transform.Find("Name").GetComponent<UIInput>().value = "Two bricks on top";
            Job.Click(dialog.transform.Find("Upload").gameObject);
            // A destroyed Unity object compares as false, so this waits until the dialog has been
            // destroyed.
            yield return Job.Until(() => !dialog);
        }
    }
}

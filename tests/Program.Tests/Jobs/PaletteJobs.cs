using System;
using System.Collections;
using System.IO;
using System.Linq;
using UnityEngine.UIElements;
using Xunit;
using Zenject;

namespace Program.Tests.Jobs
{
    // The palette and colour jobs (22-31) from the start.
    public class PaletteJobs
    {
        // Two bricks of one catalogue category: the part definitions and the category definitions the program reads.
        internal static void Catalogue(string dir)
        {
            Job.Parts(dir, "3001.dat", "3002.dat");
            File.WriteAllLines(Path.Combine(dir, "Data", "data", "StudioPartDefinition2.txt"), new[] { "header",
                "3001\t3001\t3001\t3001\t3001.dat\t3001\tBrick 2 x 4\to\t5\t1\t0\tfalse\t\tfalse\t1\t1",
                "3002\t3002\t3002\t3002\t3002.dat\t3002\tBrick 2 x 3\to\t5\t1\t0\tfalse\t\tfalse\t1\t1" });
            File.WriteAllLines(Path.Combine(dir, "Data", "data", "StudioCategoryDefinition.txt"), new[] { "header",
                "Brick\tBrick\tBrick\t\t5\t0\t1\t1\t0\t1\t1",
                "Bricks\tBrick\tBrick\tBricks\t5\t1\t2\t1\t1\t2\t2" });
            // The library's index of those parts, so the model's parts are the catalogue's.
            foreach (string lod in new[] { "0", "1", "2" })
                File.WriteAllLines(Path.Combine(dir, "Data", "ldraw", $"cachedLibraryPath_{lod}.txt"), new[] { "3001.dat\tparts/3001.dat\tParts", "3002.dat\tparts/3002.dat\tParts" });
            // Black and white (the default colour) beside blue and red.
            File.AppendAllLines(Path.Combine(dir, "Data", "data", "StudioColorDefinition.txt"), new[] {
                "0\t11\t0\t26\tBlack\tBlack\tBlack\tBlack\t05131D\t1\tSolid Colors\t3\tfalse",
                "15\t1\t15\t1\tWhite\tWhite\tWhite\tWhite\tFFFFFF\t1\tSolid Colors\t4\tfalse" });
        }

        // The catalogue and a palette file (name, in persistent/folder) holding one part in red.
        internal static Action<string> CatalogueAndPalette(string folder, string name, string part = "3001.dat") => dir => {
            Catalogue(dir);
            Directory.CreateDirectory(Path.Combine(dir, "persistent", folder));
            File.WriteAllLines(Path.Combine(dir, "persistent", folder, name), new[] { "~" + name, "0 " + part, "2 4" });
        };

        static T Scene<T>() => UnityEngine.Object.FindObjectOfType<SceneContext>().Container.Resolve<T>();

        // The changed model is saved as the user would before quitting (no question about unsaved changes then).
        static object Saved()
        {
            Job.Dialog(Path.Combine(Directory.GetCurrentDirectory(), "saved.io"));
            Job.Menu("Save As...");
            return Job.Until(() => File.Exists("saved.io") && !Job.Loaded.IsModified);
        }

        // The parts the building palette lists, by file name.
        static string[] Listed() => BuildingPalettePanel_Insert.Current.BrickPaletteInstance.Buckets
            .SelectMany(b => b.CachedBucketItemList).Select(i => i.ModelFileName).Distinct().ToArray();

        static string[] Categories() => BuildingPalette_Category.current.flowlayout.GetComponentsInChildren<BuildingPalette_CategoryItem>()
            .Select(c => c.Text).ToArray();

        [Fact]
        public void SearchListsTheMatchingParts()
        {
            using Job job = Job.Run(typeof(PaletteJobs), nameof(Search), new[] { "model.ldr" }, prepare: Catalogue, files: ("model.ldr", Job.TwoBricks));
            Assert.Equal(new[] { "3001.dat,3002.dat", "3002.dat", "" }, job.Said.Take(3));
        }

        static IEnumerator Search()
        {
            yield return Job.Until(() => Categories().Length > 0);
            Job.Say(string.Join(",", Listed().OrderBy(n => n)));
            yield return Job.Until(() => UICamera.filterEventNotifyByTag.Count == 0);
            UnityEngine.Input.PressKey(UnityEngine.KeyCode.F, UnityEngine.EventModifiers.Control);
            yield return Job.Until(() => UICamera.selectedObject?.GetComponent<UIInput>() != null);
            UIInput input = UICamera.selectedObject.GetComponent<UIInput>();
            input.value = "2 x 3";
            yield return Job.Until(() => Categories().Any(c => c.Contains("( 1 results )")));
            Job.Say(string.Join(",", Listed()));
            input.value = "no such part";
            yield return Job.Until(() => Categories().Length == 0);
            Job.Say(string.Join(",", Listed()));
        }

        // Searching "=compatible(3001)" lists the catalogue's parts that pair with 3001.dat: by its stud (the connectivity file's one
        // stud, subtype 0) through the mapping file, whose lines name the partner of their connector, or by the include and exclude lists of
        // the additional file (file, text) in the data folder or an update folder.
        [Theory]
        [InlineData("Data/data/CoupledItems.txt", "stud_1\t3002.dat\nstud_1\t3002.dat\n", "3002.dat")]
        [InlineData("Data/data/CoupledItemsAdditional.txt", "3003.dat\t3001.dat\n3001.dat\t3002.dat\n", "3002.dat")]
        [InlineData("Data/data/CoupledItemsAdditional.txt", "3001.dat\t3002.dat\nexclude\t3003.dat\t3001.dat\nexclude\t3001.dat\t3002.dat\n", "")]
        [InlineData("persistent/NewPartsUpdates/1/CoupledItemsAdditional.txt", "3003.dat\t3001.dat\n3001.dat\t3002.dat\n", "3002.dat")]
        [InlineData("persistent/NewPartsUpdates/1/CoupledItemsAdditional.txt", "3001.dat\t3002.dat\nexclude\t3003.dat\t3001.dat\nexclude\t3001.dat\t3002.dat\n", "")]
        public void CompatibleSearchListsThePairingParts(string file, string text, string listed)
        {
            using Job job = Job.Run(typeof(PaletteJobs), nameof(Compatible), new[] { "model.ldr" }, files: ("model.ldr", Job.TwoBricks), prepare: dir => {
                Catalogue(dir);
                Directory.CreateDirectory(Path.Combine(dir, "Data", "ldraw", "connectivity"));
                using (var conn = new BinaryWriter(File.Create(Path.Combine(dir, "Data", "ldraw", "connectivity", "3001.conn")))) {
                    conn.Write((short)PhysicalT.Stud);
                    conn.Write((short)0);
                    foreach (float value in new float[] { 1, 0, 0, 0, 1, 0, 0, 0, 1, -10, 0, 10 }) conn.Write(value);
                    conn.Write((short)2);
                    conn.Write((short)2);
                    for (int i = 0; i < 9; i++) {
                        conn.Write((short)(i == 4 ? 10 : 0));
                        conn.Write((short)(i == 4 ? 4 : 0));
                    }
                }
                Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(dir, file)));
                File.WriteAllText(Path.Combine(dir, file), text);
                // An update folder's file is read where the data folder has one.
                File.AppendAllText(Path.Combine(dir, "Data", "data", "CoupledItemsAdditional.txt"), "");
            });
            Assert.Equal(new[] { listed }, job.Said);
        }

        static IEnumerator Compatible()
        {
            yield return Job.Until(() => Categories().Length > 0 && Script.Physics.ConnectivityDatabaseService.Instance.IsPhysicsForModelLoaded("3001.dat"));
            yield return Job.Until(() => UICamera.filterEventNotifyByTag.Count == 0);
            UnityEngine.Input.PressKey(UnityEngine.KeyCode.F, UnityEngine.EventModifiers.Control);
            yield return Job.Until(() => UICamera.selectedObject?.GetComponent<UIInput>() != null);
            UICamera.selectedObject.GetComponent<UIInput>().value = "=compatible(3001)";
            yield return Job.Until(() => Categories().All(c => c.Contains("results")));
            Job.Say(string.Join(",", Listed()));
        }

        [Fact]
        public void RecentlyUsedPartsListsThePastedPartFirst()
        {
            using Job job = Job.Run(typeof(PaletteJobs), nameof(Recent), new[] { "model.ldr" }, prepare: CatalogueAndPalette("Buckets", "Recent", "3002.dat"), files: ("model.ldr", Job.TwoBricks));
            Assert.Equal("3001.dat 1,3001.dat 4,3002.dat 4", job.Said.Last());
        }

        static IEnumerator Recent()
        {
            yield return Job.Until(() => UICamera.filterEventNotifyByTag.Count == 0);
            UnityEngine.Input.PressKey(UnityEngine.KeyCode.A, UnityEngine.EventModifiers.Control);
            yield return Job.Until(() => SelectionManager.Instance.SelectingCount == 2);
            Job.Menu("Copy");
            Job.Menu("Paste");
            yield return Job.Until(() => PaletteDataBase.Instance.Recent.AllBucketItemList.Count == 3);
            Job.Menu("Hide Recently Used Parts");
            yield return Job.Until(() => Script.UI_Script.RecentWidget.RecentWidget.Current == null);
            Job.Menu("Show Recently Used Parts");
            yield return Job.Until(() => Script.UI_Script.RecentWidget.RecentWidget.Current != null);
            var cells = Script.UI_Script.RecentWidget.RecentWidget.Current.GetComponentsInChildren<BrickTexture_Recent>();
            yield return Job.Until(() => cells.Length > 0 && cells[0].BucketItem != null);
            Job.Say(string.Join(",", cells.Where(c => c.BucketItem != null).Select(c => c.BucketItem.ModelFileName + " " + c.BucketItem.ColorCode)));
            yield return Saved();
        }

        // The colours of the model's parts, in file order.
        static string Colours() => string.Join(",", Job.Loaded.ActiveModel.SubLDrawPartsList.Select(p => p.ColorCode));

        // The colour tiles a section of the colour palette shows.
        static ColorTile[] Tiles<T>() where T : UnityEngine.Component =>
            UnityEngine.Object.FindObjectOfType<T>().transform.Find("Container/Grid").GetComponentsInChildren<ColorTile>();

        [Fact]
        public void ColourTileRecoloursTheSelectedPartsUndoably()
        {
            using Job job = Job.Run(typeof(PaletteJobs), nameof(ChangeColour), new[] { "model.ldr" }, prepare: Catalogue, files: ("model.ldr", Job.TwoBricks));
            Assert.Equal(new[] { "4,1", "1,1", "4,1" }, job.Said);
        }

        static IEnumerator ChangeColour()
        {
            yield return Job.Until(() => UICamera.filterEventNotifyByTag.Count == 0 && Tiles<ColorPalette_ContentColors>().Length == 2);
            Job.Say(Colours());
            UnityEngine.Input.PressKey(UnityEngine.KeyCode.A, UnityEngine.EventModifiers.Control);
            yield return Job.Until(() => SelectionManager.Instance.SelectingCount == 2);
            Job.Click(Tiles<ColorPalette_ContentColors>().First(t => t.LDrawColorCode == 1).transform.Find("Tile").gameObject);
            yield return Job.Until(() => Colours() == "1,1");
            Job.Say(Colours());
            Job.Menu("Undo");
            yield return Job.Until(() => Colours() == "4,1");
            Job.Say(Colours());
            yield return Saved();
        }

        [Fact]
        public void EyedropperPicksAPartsColourAndTheBucketPaintsWithIt()
        {
            using Job job = Job.Run(typeof(PaletteJobs), nameof(PickAndPaint), new[] { "model.ldr" }, prepare: Catalogue,
                files: ("model.ldr", "0 Two bricks\n0 Name: model.ldr\n1 4 0 0 0 1 0 0 0 1 0 0 0 1 3001.dat\n1 1 100 0 0 1 0 0 0 1 0 0 0 1 3001.dat\n"));
            Assert.Equal(new[] { "1", "1,1" }, job.Said);
        }

        // Jobs 28 and 27, on a red and a blue brick side by side: the eyedropper's click on the blue one makes blue current; the paint
        // bucket's click on the red one paints it blue.
        static IEnumerator PickAndPaint()
        {
            yield return Job.Until(() => UICamera.filterEventNotifyByTag.Count == 0 && EyeDropper.current != null && BelleMex.Instance.CurrentLDrawColor.LDrawColorCode != 1);
            Job.Click(EyeDropper.current.gameObject);
            yield return EditingJobs.PointAt(1);
            EditingJobs.ClickViewport();
            Job.Say(BelleMex.Instance.CurrentLDrawColor.LDrawColorCode);
            Job.Click(PaintBucket.current.gameObject);
            yield return EditingJobs.PointAt(0);
            EditingJobs.ClickViewport();
            yield return Job.Until(() => Colours() == "1,1");
            Job.Say(Colours());
            yield return Saved();
        }

        [Fact]
        public void FavouriteColoursAreAddedRemovedAndKept()
        {
            using Job job = Job.Run(typeof(PaletteJobs), nameof(Favourites), new[] { "model.ldr" }, prepare: Catalogue, files: ("model.ldr", Job.TwoBricks));
            Assert.Equal(new[] { "4", "4,1", "1" }, job.Said);
            Assert.Contains("\"ColorPalette\": \"1\"", File.ReadAllText(job.PathOf("persistent/PlayerPrefs.json")));
        }

        static IEnumerator Favourites()
        {
            yield return Job.Until(() => UICamera.filterEventNotifyByTag.Count == 0 && Tiles<ColorPalette_ContentColors>().Length == 2);
            foreach (int colour in new[] { 4, 1 }) {
                // The model's colour becomes the current colour, which the add tile makes a favourite.
                Job.Click(Tiles<ColorPalette_ContentColors>().First(t => t.LDrawColorCode == colour).transform.Find("Tile").gameObject);
                yield return Job.Until(() => CP_ColorIndicator.Current.CurrentColorCode == colour);
                Job.Click(UnityEngine.Object.FindObjectOfType<ColorPalette_MyFavoriteColors>().transform.Find("Container/Grid").GetComponent<UIGrid>().GetChildList().First(t => t.GetComponent<ColorTile>() == null).gameObject);
                yield return Job.Until(() => Tiles<ColorPalette_MyFavoriteColors>().Length > 0 && Tiles<ColorPalette_MyFavoriteColors>().Last().LDrawColorCode == colour);
                Job.Say(string.Join(",", Tiles<ColorPalette_MyFavoriteColors>().Select(t => t.LDrawColorCode)));
            }
            // Delete from the favourite tile's menu.
            UICamera.Notify(Tiles<ColorPalette_MyFavoriteColors>().First().gameObject, "OnSelectMenuItem", null);
            yield return Job.Until(() => Tiles<ColorPalette_MyFavoriteColors>().Length == 1);
            Job.Say(string.Join(",", Tiles<ColorPalette_MyFavoriteColors>().Select(t => t.LDrawColorCode)));
        }

        // The colour finder's shown tiles, by colour name.
        static string[] Found() => ColorFinder.current.transform.Find("ScrollView/ColorTilesScrollViewParent").GetComponentsInChildren<ColorTile>()
            .Select(t => ColorLibrary.Instance.GetStudioColorForLDrawCode(t.LDrawColorCode).ColorName).ToArray();

        static void Find(string text)
        {
            UnityEngine.GameObject filter = ColorFinder.current.eventListerner_CPFilter.gameObject;
            filter.GetComponent<UILabel>().text = text;
            UICamera.Notify(filter, "OnSubmit", null);
        }

        [Fact]
        public void ColourFinderFindsAColourByNameAndMakesItCurrent()
        {
            using Job job = Job.Run(typeof(PaletteJobs), nameof(FindColour), new[] { "model.ldr" }, prepare: Catalogue, files: ("model.ldr", Job.TwoBricks));
            Assert.Equal(new[] { "Red", "4", "" }, job.Said);
        }

        static IEnumerator FindColour()
        {
            yield return Job.Until(() => UICamera.filterEventNotifyByTag.Count == 0 && CP_ColorIndicator.Current != null);
            Job.Click(CP_ColorIndicator.Current.gameObject);
            yield return Job.Until(() => !ColorFinder.current.IsHide && Found().Length == 4);
            Find("red");
            yield return Job.Until(() => Found().Length == 1);
            Job.Say(string.Join(",", Found()));
            UICamera.selectedObject = ColorFinder.current.transform.Find("ScrollView/ColorTilesScrollViewParent").GetComponentInChildren<ColorTile>().gameObject;
            yield return Job.Until(() => ColorFinder.current.IsHide);
            Job.Say(BelleMex.Instance.CurrentLDrawColor.LDrawColorCode);
            Job.Click(CP_ColorIndicator.Current.gameObject);
            Find("no such colour");
            yield return Job.Until(() => !ColorFinder.current.IsHide && Found().Length == 0);
            Job.Say(string.Join(",", Found()));
        }

        [Fact]
        public void CheapestColourRecoloursTheSelectedParts()
        {
            using Job job = Job.Run(typeof(PaletteJobs), nameof(Cheapest), new[] { "model.ldr" }, prepare: dir => {
                Catalogue(dir);
                // The price data of brick 3001: red (BrickLink colour 5) at 0.20, blue (7) at 0.05.
                Directory.CreateDirectory(Path.Combine(dir, "persistent", "BLBrickMetaInfo"));
                string price(double p) => $"{{\"NewSold\": {p}, \"NewStock\": {p}, \"UsedSold\": {p}, \"UsedStock\": {p}, \"Currency\": \"USD\", \"LastUpdatedTime\": \"{System.DateTime.Now:o}\"}}";
                File.WriteAllText(Path.Combine(dir, "persistent", "BLBrickMetaInfo", "BLBrickMetaInfo.dat"),
                    $"{{\"3001\": {{\"AvailableColors\": [{{\"ColorId\": 5, \"PriceInfo\": {price(0.20)}}}, {{\"ColorId\": 7, \"PriceInfo\": {price(0.05)}}}], \"LastUpdatedTime\": \"{System.DateTime.Now:o}\"}}}}");
            }, files: ("model.ldr", Job.TwoBricks));
            Assert.Equal(new[] { "4,1", "1,1" }, job.Said);
        }

        static IEnumerator Cheapest()
        {
            yield return Job.Until(() => UICamera.filterEventNotifyByTag.Count == 0 && CP_ColorIndicator.Current != null);
            Job.Say(Colours());
            UnityEngine.Input.PressKey(UnityEngine.KeyCode.A, UnityEngine.EventModifiers.Control);
            yield return Job.Until(() => SelectionManager.Instance.SelectingCount == 2);
            Job.Click(CP_ColorIndicator.Current.gameObject);
            ColorTile cheapest = ColorFinder.current.cheapestColor.GetComponentInChildren<ColorTile>();
            yield return Job.Until(() => !ColorFinder.current.IsHide && cheapest.LDrawColorCode == 1);
            Job.Click(ColorFinder.current.cheapestColor.GetComponentInChildren<SBButton>().gameObject);
            yield return Job.Until(() => Colours() == "1,1");
            Job.Say(Colours());
            yield return Saved();
        }

        [Fact]
        public void CustomColourIsFoundAndGivenToParts()
        {
            using Job job = Job.Run(typeof(PaletteJobs), nameof(CustomColour), new[] { "model.ldr" }, prepare: dir => {
                Catalogue(dir);
                // A colour of the user's custom-colour folder (its codes count from 500000), with a category nickname.
                Directory.CreateDirectory(Path.Combine(dir, "persistent", "CustomColors"));
                File.WriteAllLines(Path.Combine(dir, "persistent", "CustomColors", "CustomColorDefinition.txt"), new[] { "header",
                    "1\t\t1\t\tMy Teal\tMy Teal\tMy Teal\tMy Teal\t008080\t1\tSolid Colors\t5\to\t\t\tSea Tones" });
            }, files: ("model.ldr", Job.TwoBricks));
            Assert.Equal(new[] { "My Teal", "My Teal", "500001,500001" }, job.Said);
        }

        static IEnumerator CustomColour()
        {
            yield return Job.Until(() => UICamera.filterEventNotifyByTag.Count == 0 && CP_ColorIndicator.Current != null);
            UnityEngine.Input.PressKey(UnityEngine.KeyCode.A, UnityEngine.EventModifiers.Control);
            yield return Job.Until(() => SelectionManager.Instance.SelectingCount == 2);
            Job.Click(CP_ColorIndicator.Current.gameObject);
            yield return Job.Until(() => !ColorFinder.current.IsHide && Found().Length > 0);
            // A word of the nickname alone finds the colour, as one of its colour name does.
            Find("sea");
            yield return Job.Until(() => Found().Length == 1);
            Job.Say(string.Join(",", Found()));
            Find("teal");
            yield return Job.Until(() => Found().Length == 1);
            Job.Say(string.Join(",", Found()));
            UICamera.selectedObject = ColorFinder.current.transform.Find("ScrollView/ColorTilesScrollViewParent").GetComponentInChildren<ColorTile>().gameObject;
            yield return Job.Until(() => Colours() == "500001,500001");
            Job.Say(Colours());
            yield return Saved();
        }

        // Picks an entry of the building palette's palette list.
        internal static void PickPalette(string entry) => Pick(UnityEngine.Object.FindObjectOfType<BuildingPalette_DropDown>().gameObject, entry);

        // Picks an entry of the pop-up list that a click on root opens.
        internal static void Pick(UnityEngine.GameObject root, string entry)
        {
            Job.Click(root);
            Job.Click(UnityEngine.Object.FindObjectsOfType<SBMenuItem>().First(i => i.OriginalText == entry).gameObject);
        }

        [Fact]
        public void NewPaletteIsCreatedUnderAFreeNameAndWritten()
        {
            using Job job = Job.Run(typeof(PaletteJobs), nameof(NewPalette), new[] { "model.ldr" }, prepare: Catalogue, files: ("model.ldr", Job.TwoBricks));
            Assert.Equal(new[] { "main is already used.", "Castle" }, job.Said);
            Assert.StartsWith("~", File.ReadAllText(job.PathOf("persistent/Buckets/Folders/Castle")));
        }

        static IEnumerator NewPalette()
        {
            yield return Job.Until(() => UICamera.filterEventNotifyByTag.Count == 0 && UnityEngine.Object.FindObjectOfType<BuildingPalette_DropDown>() != null);
            PickPalette("+ Add Palette...");
            CreateNewPaletteWindow window = null;
            yield return Job.Until(() => (window = UnityEngine.Object.FindObjectOfType<CreateNewPaletteWindow>()) != null && window.inputText.isSelected);
            UnityEngine.GameObject okay = window.transform.Find("Panel/Okay").gameObject;
            window.inputText.value = "main";
            Job.Click(okay);
            Job.Say(window.transform.Find("Panel/ErrorMsg").GetComponent<UILabel>().text);
            window.inputText.value = "Castle";
            Job.Click(okay);
            yield return Job.Until(() => !window);
            Job.Say(UnityEngine.Object.FindObjectOfType<BuildingPalette_DropDown>().m_Label.text);
        }

        [Fact]
        public void WantedListsBecomePalettesAndAPaletteIsDeletedWithItsFile()
        {
            using Job job = Job.Run(typeof(PaletteJobs), nameof(ConfigPalettes), new[] { "model.ldr" }, prepare: dir => {
                CatalogueAndPalette("Buckets/Folders", "Castle")(dir);
                // A wanted list of three red bricks 3001 (BrickLink colour 5), as the marketplace exports it.
                File.WriteAllText(Path.Combine(dir, "wanted.xml"), "<INVENTORY><ITEM><ITEMTYPE>P</ITEMTYPE><ITEMID>3001</ITEMID><COLOR>5</COLOR><MINQTY>3</MINQTY></ITEM></INVENTORY>");
            }, files: ("model.ldr", Job.TwoBricks));
            Assert.Equal(new[] { "Castle", "wanted True: 3001.dat 4 x3", "wanted1 False: 3001.dat 4 x0", "wanted,wanted1" }, job.Said);
            Assert.False(File.Exists(job.PathOf("persistent/Buckets/Folders/Castle")));
        }

        // Job 23: the palette list's Config window lists the user's palette; its Add menu imports the wanted list with and without
        // quantities as palettes; the palette's delete button, answered Delete, removes it.
        static IEnumerator ConfigPalettes()
        {
            yield return Job.Until(() => UICamera.filterEventNotifyByTag.Count == 0 && UnityEngine.Object.FindObjectOfType<BuildingPalette_DropDown>() != null);
            PickPalette("Config...");
            BuildingPalette_Config config = null;
            string[] listed() => config.GetComponentsInChildren<BuildingPalette_FolderItem>().Select(i => i.Text).ToArray();
            yield return Job.Until(() => (config = UnityEngine.Object.FindObjectOfType<BuildingPalette_Config>()) != null && listed().Length > 0);
            Job.Say(string.Join(",", listed()));
            foreach ((string entry, string palette) in new[] { ("Import a wanted list xml w/ quantity", "wanted"), ("Import a wanted list xml w/o quantity", "wanted1") }) {
                Job.Dialog(Path.Combine(Directory.GetCurrentDirectory(), "wanted.xml"));
                Pick(config.m_popupListRoot.gameObject, entry);
                yield return Job.Until(() => listed().Contains(palette));
                Bucket bucket = PaletteDataBase.Instance.Palettes.First(p => p.Name == palette).RootBucket;
                Job.Say($"{palette} {bucket.IsUsingBrickCounting}: " + string.Join(",", bucket.AllBucketItemList.Select(i => $"{i.ModelFileName} {i.ColorCode} x{i.qty}")));
            }
            Job.Click(config.GetComponentsInChildren<BuildingPalette_FolderItem>().First(i => i.Text == "Castle").DeleteGo);
            yield return Job.Until(() => UnityEngine.Object.FindObjectOfType<DeleteCancelMessageDialog>() != null);
            Job.Answer<DeleteCancelMessageDialog>("Delete");
            yield return Job.Until(() => !listed().Contains("Castle"));
            Job.Say(string.Join(",", listed()));
        }

        [Fact]
        public void FavouriteColourKeyRecoloursTheSelectedParts()
        {
            // Red is the first favourite and key 1 the user's shortcut for it (beside Ctrl+A), as the preferences keep them.
            using Job job = Job.Run(typeof(PaletteJobs), nameof(FavouriteKey), new[] { "model.ldr" }, prepare: dir => {
                Catalogue(dir);
                File.WriteAllText(Path.Combine(dir, "persistent", "PlayerPrefs.json"), @"{""Script.Preference.UnityAnalyticsPreferences"": ""{\""HasDisplayedOptInDialog\"": true}"",
                    ""ColorPalette"": ""4"", ""KeyboardShortcutPref_v2"": ""{\""UpdateDate\"": 1, \""KeyStringToShortcutItemDic\"": {\""alpha1\"": \""FavoriteColor_1\"", \""ctrl+a\"": \""SelectAllBricks\""}}""}");
            }, files: ("model.ldr", Job.TwoBricks));
            Assert.Equal(new[] { "4,1", "4,4" }, job.Said);
        }

        static IEnumerator FavouriteKey()
        {
            yield return Job.Until(() => UICamera.filterEventNotifyByTag.Count == 0);
            Job.Say(Colours());
            UnityEngine.Input.PressKey(UnityEngine.KeyCode.A, UnityEngine.EventModifiers.Control);
            yield return Job.Until(() => SelectionManager.Instance.SelectingCount == 2);
            UnityEngine.Input.PressKey(UnityEngine.KeyCode.Alpha1);
            yield return Job.Until(() => Colours() == "4,4");
            Job.Say(Colours());
            yield return Saved();
        }

        internal static T Ui<T>(string name, string within = null) where T : VisualElement =>
            UnityEngine.Object.FindObjectsOfType<Script.UI_Script.Toolkit.ViewRoot>().Select(r => r.RootVisualElement)
                .Where(r => within == null || r.Q<VisualElement>(within) != null).Select(r => r.Q<T>(name)).FirstOrDefault(e => e != null);

        internal static void Press(VisualElement element)
        {
            using var click = ClickEvent.GetPooled();
            click.target = element;
            element.SendEvent(click);
        }

        [Fact]
        public void MyCollectionPaletteHoldsTheSignedInUsersParts()
        {
            // The online service's stand-in with ann's collection: three red 3001 bricks.
            using var online = new OnlineStandIn(folder => File.WriteAllText(Path.Combine(folder, "users.json"), @"[{""UserNumber"": 7, ""Username"": ""ann"", ""Password"": ""pw"",
                ""Collection"": [{""ItemNumber"": ""3001"", ""ColorId"": 5, ""Quantity"": 3}]}]"));
            using Job job = Job.Run(typeof(PaletteJobs), nameof(MyCollection), prepare: dir => {
                Catalogue(dir);
                online.Prepare(dir);
            });
            Assert.Equal(new[] { "My Collection Parts: 3001.dat 4 x3" }, job.Said);
        }

        static IEnumerator MyCollection()
        {
            yield return Job.Until(() => Ui<Button>("SignInButton", "HomeScreen_HomeTab") != null);
            Press(Ui<Button>("SignInButton", "HomeScreen_HomeTab"));
            yield return Job.Until(() => Ui<TextField>("UsernameInput") != null);
            Ui<TextField>("UsernameInput").value = "ann";
            Ui<TextField>("PasswordInput").value = "pw";
            Press(Ui<Button>("SignInButton", "UsernameInput"));
            yield return Job.Until(() => PaletteDataBase.Instance.MyCollection?.RootBucket.AllBucketItemList.Count > 0);
            var palette = PaletteDataBase.Instance.MyCollection;
            Job.Say(palette.Name + ": " + string.Join(",", palette.RootBucket.AllBucketItemList.Select(i => $"{i.ModelFileName} {i.ColorCode} x{i.qty}")));
        }

        [Fact]
        public void ContestPaletteIsListedAndShowsItsParts()
        {
            using Job job = Job.Run(typeof(PaletteJobs), nameof(ContestPalette), new[] { "model.ldr" }, prepare:
                // A contest palette as the contest-info update leaves it in the data folder.
                CatalogueAndPalette("ContestPalettes", "Castle Contest"), files: ("model.ldr", Job.TwoBricks));
            Assert.Equal(new[] { "Castle Contest True: 3001.dat" }, job.Said);
        }

        static IEnumerator ContestPalette()
        {
            yield return Job.Until(() => UICamera.filterEventNotifyByTag.Count == 0 && UnityEngine.Object.FindObjectOfType<BuildingPalette_DropDown>() != null);
            PickPalette("Castle Contest");
            yield return Job.Until(() => BuildingPalettePanel_Insert.Current.BrickPaletteInstance.Name == "Castle Contest" && Listed().Length > 0);
            BrickPalette palette = BuildingPalettePanel_Insert.Current.BrickPaletteInstance;
            Job.Say($"{palette.Name} {palette.IsAContestPalette}: {string.Join(",", Listed())}");
        }

        // The contest-info update against the online service's stand-in: the palettes its contest list names are downloaded,
        // a palette no longer listed is removed.
        [Fact]
        public void ContestUpdateKeepsTheListedPalettesOnly()
        {
            using var online = new OnlineStandIn(folder => {
                Directory.CreateDirectory(Path.Combine(folder, "contest"));
                File.WriteAllLines(Path.Combine(folder, "contest", "BDP"), new[] { "~BDP", "0 3001.dat", "2 4" });
            });
            string local = Directory.CreateTempSubdirectory("contest").FullName;
            try {
                File.WriteAllText(Path.Combine(local, "Old Contest"), "~Old Contest");
                var network = new Script.Patcher.NetworkRepository(new Script.Supports.StudioPath.AppDirectory(local), null);
                new ContestPaletteUpdater(online.Url + "contest/", local, network).UpdateContestPaletteAsync().GetAwaiter().GetResult();
                Assert.Equal(new[] { "BDP" }, Directory.GetFiles(local).Select(Path.GetFileName));
                Assert.StartsWith("~BDP", File.ReadAllText(Path.Combine(local, "BDP")));
            }
            finally {
                Directory.Delete(local, true);
            }
        }

        [Fact]
        public void ContestCheckReportsThePartsOutsideTheContestPalette()
        {
            using Job job = Job.Run(typeof(PaletteJobs), nameof(ContestCheck), new[] { "model.ldr" }, prepare:
                // The contest palette that the contest settings (BDPConfig) name, as the contest-info update leaves it.
                CatalogueAndPalette("ContestPalettes", "BDP"), files: ("model.ldr", "0 Two bricks\n0 Name: model.ldr\n1 4 0 0 0 1 0 0 0 1 0 0 0 1 3001.dat\n1 4 100 0 0 1 0 0 0 1 0 0 0 1 3002.dat\n"));
            Assert.Equal(new[] { "The design includes 50% of invalid BDP parts. ", "BDP True" }, job.Said);
        }

        // Job 26: the tool bar's contest button finds brick 3002 outside the contest palette; checking the invalid parts switches the
        // building palette to the contest's and turns on the step list's filter.
        static IEnumerator ContestCheck()
        {
            ToolBar_Contest contest = null;
            yield return Job.Until(() => UICamera.filterEventNotifyByTag.Count == 0 && (contest = UnityEngine.Object.FindObjectOfType<ToolBar_Contest>()) != null);
            Job.Click(contest.gameObject);
            YesNoWindow question = null;
            yield return Job.Until(() => (question = UnityEngine.Object.FindObjectOfType<YesNoWindow>()) != null);
            Job.Say(question.transform.Find("Message").GetComponent<UILabel>().text.Split("\r\n")[0]);
            Job.Answer<YesNoWindow>("Check invalid parts");
            yield return Job.Until(() => UnityEngine.Object.FindObjectOfType<OkayWindow>() != null);
            Job.Answer<OkayWindow>("Enable step list filter");
            var filter = Scene<Script.UI_Script.RightPanel.StepList.StepListFilterConfig>();
            yield return Job.Until(() => BuildingPalettePanel_Insert.Current.BrickPaletteInstance.Name == "BDP" && filter.IsOn);
            Job.Say($"{BuildingPalettePanel_Insert.Current.BrickPaletteInstance.Name} {filter.WithinTheSelectedBuildingPalette}");
        }
    }
}

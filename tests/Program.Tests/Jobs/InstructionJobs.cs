/*
 * Runs the instruction maker end to end. Each [Fact] runs a job with a coroutine below and checks
 * what it passed to Job.Say, files it wrote (PNG pages, a PDF, a saved .io zip) or the stored
 * preferences. Most coroutines enter through PageDesign, which waits for the maker's preview to be
 * drawn and then says the page count, so that count is the first string many tests expect.
 * Sub-steps are run by stepping their enumerators inside the caller. Jobs ending in Quit answer
 * the save prompt with Don't Save, while the saving jobs write saved.io instead.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using PdfSharp.Pdf.IO;
using Script.InstructionMaker.StepEditor;
using StbImageSharp;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;

namespace Program.Tests.Jobs
{
    // The instruction maker's jobs (44-49) from the start, on a model of one step (one page) or of two steps.
    public class InstructionJobs
    {
        /// <summary>
        /// Enters the maker from the building screen's tool bar and leaves by its menu; both
        /// reports must name model.ldr, and the building screen must draw the model's two parts
        /// again.
        /// </summary>
        [Fact]
        public void EnterAndExitTheInstructionMaker()
        {
            using Job job = Job.Run(typeof(InstructionJobs), nameof(EnterAndExit), new[] { "model.ldr" }, files: ("model.ldr", Job.TwoBricks));
            Assert.Contains("instruction maker on model.ldr", job.Said);
            Assert.Contains("building screen on model.ldr, 2 parts", job.Said);
        }

        static IEnumerator EnterAndExit()
        {
            // The tool bar takes clicks once the loading progress box has gone.
            yield return Job.Until(() => ProgressBox.current == null);
            Job.Click(Object.FindObjectOfType<ToolBar_Instruction>().gameObject);
            // Both the scene switch and a current step are waited for, since the step editor's
            // model is read next.
            yield return Job.Until(() => SceneManager.GetActiveScene().buildIndex == MenuHandler.InstructionMakerSceneIndex && Ins_StepEditor.Current?.CurrentStep != null);
            // The maker must edit the loaded file's first submodel; any other model appends
            // "(other model)" and the assertion fails.
            Job.Say("instruction maker on " + Path.GetFileName(Job.Loaded.FilePath) + (Ins_StepEditor.Current.ActiveModel == Job.Loaded.SubModels[0] ? "" : " (other model)"));
            Ins_MenuHandler.Current.handleMenuSelection("Exit Instruction Maker");
            // Scene 1 with its MenuHandler back and no model loading means the building screen has
            // been rebuilt.
            yield return Job.Until(() => SceneManager.GetActiveScene().buildIndex == 1 && MenuHandler.Current != null && !GameWorld.Current.IsOnOpenOrLoadingModel);
            // The count of drawn parts is taken after the reload: 2 for the model's two bricks.
            Job.Say($"building screen on {Path.GetFileName(Job.Loaded.FilePath)}, {GameWorld.Current.LDrawPartToDrawableElementDic.Count} parts");
        }

        /// <summary>
        /// A red brick in step 1 and a colour 1 brick one brick higher in step 2, each step closed
        /// by 0 STEP.
        /// </summary>
        const string TwoSteps = "0 Two steps\n0 Name: steps.ldr\n1 4 0 0 0 1 0 0 0 1 0 0 0 1 3001.dat\n0 STEP\n1 1 0 -24 0 1 0 0 0 1 0 0 0 1 3001.dat\n0 STEP\n";

        [Fact]
        public void TheStepEditorMovesAStepBeforeTheOneBefore()
        {
            using Job job = Job.Run(typeof(InstructionJobs), nameof(MoveStep), new[] { "steps.ldr" }, quits: true, files: ("steps.ldr", TwoSteps));
            // Colours per step read 4,1 at step 1 and again after D moves to step 2; Ctrl+A then
            // moves step 2 to the front, so the list reads 1,4 and the step shown is step 1.
            Assert.Equal(new[] { "step 1 of 4,1", "step 2 of 4,1", "step 1 of 1,4" }, job.Said);
        }

        // The current step's place and the colours of the steps' parts, in order.
        static void SayStep()
        {
            LDrawStep step = Ins_StepEditor.Current.CurrentStep;
            // Step index is one-based; each step's colour codes are joined with no separator and
            // steps are split by commas, so the two-step model at its first step reads "step 1 of
            // 4,1".
            Job.Say($"step {step.ParentModel.Steps.IndexOf(step) + 1} of {string.Join(",", step.ParentModel.Steps.Select(s => string.Concat(s.SubParts.Select(p => p.ColorCode))))}");
        }

        // D shows the next step, Ctrl+A moves the step shown one place forward.
        static IEnumerator MoveStep()
        {
            yield return Job.Until(() => ProgressBox.current == null);
            Job.Click(Object.FindObjectOfType<ToolBar_Instruction>().gameObject);
            // Keys are pressed only once the shortcut manager exists and the preview has drawn.
            yield return Job.Until(() => Ins_StepEditor.Current?.CurrentStep != null && Ins_KeyboardShortCutManager.current != null && Drawn());
            SayStep();
            Input.PressKey(KeyCode.D);
            // D has moved the view to the second step, index 1.
            yield return Job.Until(() => Ins_StepEditor.Current.CurrentStep.ParentModel.Steps.IndexOf(Ins_StepEditor.Current.CurrentStep) == 1);
            SayStep();
            // Ctrl+A moves the step shown to index 0, and it stays the step shown.
            Input.PressKey(KeyCode.A, EventModifiers.Control);
            yield return Job.Until(() => Ins_StepEditor.Current.CurrentStep.ParentModel.Steps.IndexOf(Ins_StepEditor.Current.CurrentStep) == 0);
            SayStep();
            for (IEnumerator quit = Quit(); quit.MoveNext();) yield return quit.Current;
        }

        /// <summary>
        /// main.ldr holds a red brick and sub.ldr in colour 15, with a ROTSTEP of 30 and 45;
        /// sub.ldr has two steps of one brick each, in colours 1 and 15.
        /// </summary>
        const string WithSubmodel = "0 FILE main.ldr\n0 Main\n0 Name: main.ldr\n1 4 0 0 0 1 0 0 0 1 0 0 0 1 3001.dat\n1 15 0 -24 0 1 0 0 0 1 0 0 0 1 sub.ldr\n0 ROTSTEP 30 45 0 ABS\n0 NOFILE\n" +
            "0 FILE sub.ldr\n0 Sub\n0 Name: sub.ldr\n1 1 0 0 0 1 0 0 0 1 0 0 0 1 3001.dat\n0 STEP\n1 15 0 -24 0 1 0 0 0 1 0 0 0 1 3001.dat\n0 STEP\n0 NOFILE\n";

        [Fact]
        public void TheStepEditorListsTheStepsPartsAndShowsASubmodelsSteps()
        {
            using Job job = Job.Run(typeof(InstructionJobs), nameof(PartListAndSubmodel), new[] { "main.mpd" }, quits: true, files: ("main.mpd", WithSubmodel));
            // The part list is read as the view goes main, sub step 1, sub step 2 and back to
            // main; then come the page order and camera, and finally the size-descending sort,
            // which puts sub.ldr before the brick.
            Assert.Equal(new[] { "main.mpd step 1: 3001.dat 4, sub.ldr 15", "sub.ldr step 1: 3001.dat 1", "sub.ldr step 2: 3001.dat 15", "main.mpd step 1: 3001.dat 4, sub.ldr 15",
                "pages of sub.ldr step 1, sub.ldr step 2, main.mpd step 1 seen at 30, 45", "main.mpd step 1: sub.ldr 15, 3001.dat 4" }, job.Said);
            // The sort choice must also have been written to the stored preferences.
            Assert.Contains("\"InstructionMaker_StepEditorPartListSortBy\": 4", File.ReadAllText(job.PathOf("persistent/PlayerPrefs.json")));
        }

        // The model and step shown and the rows of the part list.
        static void SayPartList()
        {
            LDrawStep step = Ins_StepEditor.Current.CurrentStep;
            // Rows come from the step card list's part items in child order, the order the list
            // shows.
            var rows = Object.FindObjectOfType<Ins_StepEditor_StepCardList>().GetComponentsInChildren<Ins_StepEditor_PartItem>().Select(r => r.PartItemMeta.Part);
            Job.Say($"{step.ParentModel.FileName} step {step.ParentModel.Steps.IndexOf(step) + 1}: {string.Join(", ", rows.Select(p => p.PartName + " " + p.ColorCode))}");
        }

        // The submodel's row, pressed, shows its steps; D the next one; the drop-down goes back to the main model;
        // the sort-by drop-down puts the larger part first.
        static IEnumerator PartListAndSubmodel()
        {
            yield return Job.Until(() => ProgressBox.current == null);
            Job.Click(Object.FindObjectOfType<ToolBar_Instruction>().gameObject);
            yield return Job.Until(() => Ins_StepEditor.Current?.CurrentStep != null && Ins_KeyboardShortCutManager.current != null && Drawn());
            // One more frame so the part list rows exist before they are read.
            yield return null;
            SayPartList();
            // Single: the main step has exactly one row for sub.ldr.
            var row = Object.FindObjectsOfType<Ins_StepEditor_PartItem>().Single(r => r.PartItemMeta.Part.PartName == "sub.ldr");
            // A press and a release sent through UICamera.Notify act as a click on the row, after
            // which its ViewSteps button shows.
            UICamera.Notify(row.gameObject, "OnPress", true);
            UICamera.Notify(row.gameObject, "OnPress", false);
            yield return Job.Until(() => row.transform.Find("ViewSteps").gameObject.activeSelf);
            Job.Click(row.transform.Find("ViewSteps").gameObject);
            // The active model leaves the first submodel once the submodel's steps are shown.
            yield return Job.Until(() => Ins_StepEditor.Current.ActiveModel != Job.Loaded.SubModels[0]);
            yield return null;
            SayPartList();
            Input.PressKey(KeyCode.D);
            yield return Job.Until(() => Ins_StepEditor.Current.CurrentStep.ParentModel.Steps.IndexOf(Ins_StepEditor.Current.CurrentStep) == 1);
            yield return null;
            SayPartList();
            // The drop-down's menu takes a frame to appear before its Main Model item is found by
            // its text.
            Job.Click(Object.FindObjectOfType<Ins_StepEditor_SubModelSelectionDropDown>().gameObject);
            yield return null;
            Job.Click(Object.FindObjectsOfType<SBMenuItem>().Single(i => i.OriginalText == "Main Model").gameObject);
            yield return Job.Until(() => Ins_StepEditor.Current.ActiveModel == Job.Loaded.SubModels[0]);
            yield return null;
            SayPartList();
            // The instruction's pages: the submodel's steps first; a step keeps the camera its ROTSTEP gives.
            var steps = Job.Loaded.InsData.PageDataList.Select(page => page.SlotDataList[0].StepItemData).ToList();
            // Each page's first slot holds one step; the last page is main.mpd's step, the one
            // carrying the ROTSTEP.
            var camera = steps.Last().CameraControlInfo;
            // fai and theta are radians; the test expects -fai to round to 30 degrees and theta to
            // 45, the ROTSTEP's first two angles, so fai holds -30 degrees.
            Job.Say($"pages of {string.Join(", ", steps.Select(s => $"{s.SerializedStep.LDrawStep.ParentModel.FileName} step {s.SerializedStep.LDrawStep.ParentModel.Steps.IndexOf(s.SerializedStep.LDrawStep) + 1}"))}" +
                $" seen at {Mathf.RoundToInt(-camera.fai * Mathf.Rad2Deg)}, {Mathf.RoundToInt(camera.theta * Mathf.Rad2Deg)}");
            // Choosing Part, Size Desc. re-sorts the list; the read after it is the last one the
            // test expects.
            Job.Click(Object.FindObjectOfType<Ins_StepEditor_PartList_SortByDropDown>().gameObject);
            yield return null;
            Job.Click(Object.FindObjectsOfType<SBMenuItem>().Single(i => i.OriginalText == "Part, Size Desc.").gameObject);
            yield return null;
            SayPartList();
            for (IEnumerator quit = Quit(); quit.MoveNext();) yield return quit.Current;
        }

        /// <summary>
        /// Expects the page count, then the text and the 4x2 image with the image in front; after
        /// Send to Back and a drag by a quarter of the item's width, the image is behind and its x
        /// has moved by 0.25.
        /// </summary>
        [Fact]
        public void PageDesignAddsOrdersAndMovesATextAndAnImageOnThePage()
        {
            using Job job = Job.Run(typeof(InstructionJobs), nameof(TextAndImage), new[] { "model.ldr" }, quits: true, files: ("model.ldr", Job.TwoBricks));
            Assert.Equal(new[] { "1", "a text and a 4x2 image in front", "the image behind, moved by 0.25" }, job.Said);
        }

        // A text and an image from the main tool bar on the page's slot; the image, selected, goes to the back and is dragged.
        static IEnumerator TextAndImage()
        {
            for (IEnumerator enter = PageDesign(); enter.MoveNext();) yield return enter.Current;
            // Waits for the page view to show a page before anything is added to it.
            yield return Job.Until(() => Ins_PageDesign_PageView.Current?.CurrentPageMeta != null);
            // Only the texture's size is checked, so a blank 4x2 texture is enough.
            File.WriteAllBytes("picture.png", new Texture2D(4, 2).EncodeToPNG());
            // The file dialog's answer is set before the image button opens it.
            Job.Dialog(Path.GetFullPath("picture.png"));
            var toolbar = Object.FindObjectOfType<Ins_MainMenu_Toolbar>();
            Job.Click(toolbar.m_Text.gameObject);
            // A frame between the two tool bar clicks, so the text item exists before the image is
            // added.
            yield return null;
            Job.Click(toolbar.m_Image.gameObject);
            // The image item's texture is set only after the file is read; waiting for it means
            // both items are in the slot data.
            yield return Job.Until(() => Object.FindObjectOfType<Ins_PageDesign_ImageItem>()?.m_Texture.mainTexture != null);
            // Both items are read from the first slot of the first page, the model's only page.
            var contents = Job.Loaded.InsData.PageDataList[0].SlotDataList[0].ContentDataList;
            var text = contents.OfType<Ins_TextItemData>().Single();
            var image = contents.OfType<Ins_ImageItemData>().Single();
            var item = Object.FindObjectOfType<Ins_PageDesign_ImageItem>();
            // Depth decides what is in front: greater depth is in front, and the image, added
            // last, is expected there.
            Job.Say($"a text and a {item.m_Texture.mainTexture.width}x{item.m_Texture.mainTexture.height} image {(image.Depth > text.Depth ? "in front" : "behind")}");
            // Send to Back acts on the selection, here the image just added.
            Ins_MenuHandler.Current.handleMenuSelection("Send to Back");
            // x is kept from before the drag so the change, not the position, is reported.
            float x = image.ContentRect.x;
            // The drag is started and ended through UICamera.Notify, with the rect moved a quarter
            // of the main widget's width in between; the test expects ContentRect.x to change by
            // 0.25 for this move.
            UICamera.Notify(item.m_Rect.gameObject, "OnDragStart", null);
            item.m_Rect.transform.localPosition += new Vector3(item.m_MainWidget.width / 4f, 0);
            UICamera.Notify(item.m_Rect.gameObject, "OnDragEnd", null);
            // One frame for the item to write the new rect and depth back into the data.
            yield return null;
            Job.Say($"the image {(image.Depth > text.Depth ? "in front" : "behind")}, moved by {image.ContentRect.x - x}");
            for (IEnumerator quit = Quit(); quit.MoveNext();) yield return quit.Current;
        }

        /// <summary>
        /// 3069b.dat is written as a two-quad tile so the guide dialogs have a part to list; the
        /// saved instructions must hold the four new elements in this order in the slot.
        /// </summary>
        [Fact]
        public void PageDesignAddsAnArrowAPartsListAndSizeAndColourGuidesKeptInTheFile()
        {
            using Job job = Job.Run(typeof(InstructionJobs), nameof(GuidesAndPartsList), new[] { "tile.ldr" }, files: ("tile.ldr", OnATile), prepare: dir => {
                Job.Parts(dir, "3069b.dat");
                File.WriteAllText(Path.Combine(dir, "Data/ldraw/parts/3069b.dat"), "0 Tile 1 x 2\n0 Name: 3069b.dat\n4 16 -20 0 -10 20 0 -10 20 0 10 -20 0 10\n4 16 -20 8 -10 20 8 -10 20 8 10 -20 8 10\n");
            });
            Assert.Equal(new[] { "1", "Step, Arrow, BOM, SizeGuide, ColorGuide on the page", "saved" }, job.Said);
            // The .io file is read as a zip whose model.ins entry is XML.
            using var zip = Ionic.Zip.ZipFile.Read(job.PathOf("saved.io"));
            // The slot is the first element that has an Arrow child.
            var slot = XDocument.Load(zip["model.ins"].OpenReader()).Descendants().First(e => e.Elements("Arrow").Any());
            // Intersect keeps the order of the slot's elements, so this checks both which elements
            // are present and their order.
            Assert.Equal(new[] { "Arrow", "BOM", "SizeGuide", "ColorGuide" }, slot.Elements().Select(e => e.Name.LocalName).Intersect(new[] { "Arrow", "BOM", "SizeGuide", "ColorGuide" }));
        }

        /// <summary>
        /// A red 3069b.dat tile with a colour 1 brick one brick height above it.
        /// </summary>
        const string OnATile = "0 On a tile\n0 Name: tile.ldr\n1 4 0 0 0 1 0 0 0 1 0 0 0 1 3069b.dat\n1 1 0 -24 0 1 0 0 0 1 0 0 0 1 3001.dat\n";

        // From the main tool bar: an arrow, a parts list, and a size and a colour guide of the tile the dialogs list; then Save As.
        static IEnumerator GuidesAndPartsList()
        {
            for (IEnumerator enter = PageDesign(); enter.MoveNext();) yield return enter.Current;
            yield return Job.Until(() => Ins_PageDesign_PageView.Current?.CurrentPageMeta != null);
            var toolbar = Object.FindObjectOfType<Ins_MainMenu_Toolbar>();
            Job.Click(toolbar.m_Arrow.gameObject);
            yield return null;
            Job.Click(toolbar.m_BOM.gameObject);
            yield return null;
            Job.Click(toolbar.m_SizeGuide.gameObject);
            // The size guide dialog is ready once its table has rows; while the dialog does not
            // exist, ?. gives null, and null > 0 is false.
            yield return Job.Until(() => Object.FindObjectOfType<Ins_PageDesign_SizeGuideSelectionDialog>()?.m_Table.rowDataList.Count > 0);
            var sizeGuide = Object.FindObjectOfType<Ins_PageDesign_SizeGuideSelectionDialog>();
            // GetComponentInChildren gives the table's first row, which is selected before Create.
            Job.Click(sizeGuide.m_Table.GetComponentInChildren<SBTable_Row>().gameObject);
            Job.Click(sizeGuide.m_ButtonCreate.gameObject);
            // Create closes the dialog; the colour guide is opened only after that.
            yield return Job.Until(() => Object.FindObjectOfType<Ins_PageDesign_SizeGuideSelectionDialog>() == null);
            Job.Click(toolbar.m_ColorGuide.gameObject);
            yield return Job.Until(() => Object.FindObjectOfType<Ins_PageDesign_ColorGuideSelectionDialog>()?.m_Table.rowDataList.Count > 0);
            var colorGuide = Object.FindObjectOfType<Ins_PageDesign_ColorGuideSelectionDialog>();
            Job.Click(colorGuide.m_Table.GetComponentInChildren<SBTable_Row>().gameObject);
            Job.Click(colorGuide.m_ButtonCreate.gameObject);
            yield return Job.Until(() => Object.FindObjectOfType<Ins_PageDesign_ColorGuideSelectionDialog>() == null);
            // The colour guide and BOM items are waited for, so every item is in the slot data
            // before it is read.
            yield return Job.Until(() => Object.FindObjectOfType<Ins_PageDesign_ColorGuideItem>() != null && Object.FindObjectOfType<Ins_PageDesign_BOMItem>() != null);
            yield return null;
            var contents = Job.Loaded.InsData.PageDataList[0].SlotDataList[0].ContentDataList;
            // Type names lose "Ins_" and "ItemData", so Ins_ArrowItemData reads Arrow; the test
            // expects Step first.
            Job.Say(string.Join(", ", contents.Select(c => c.GetType().Name.Replace("Ins_", "").Replace("ItemData", ""))) + " on the page");
            Job.Dialog(Path.GetFullPath("saved.io"));
            // With the dialog answered, Save As writes saved.io in the current directory, and the
            // wait ends when the file exists.
            Ins_MenuHandler.Current.handleMenuSelection("Save As");
            yield return Job.Until(() => File.Exists("saved.io"));
            Job.Say("saved");
        }

        [Fact]
        public void AnArrowSavedWhereTheDecimalSeparatorIsACommaKeepsItsPointsInTheFile()
        {
            using Job job = Job.Run(typeof(InstructionJobs), nameof(ArrowOnACommaSystem), new[] { "model.ldr" }, files: ("model.ldr", Job.TwoBricks));
            Assert.Equal(new[] { "1", "saved" }, job.Said);
            using var zip = Ionic.Zip.ZipFile.Read(job.PathOf("saved.io"));
            var arrow = XDocument.Load(zip["model.ins"].OpenReader()).Descendants("Arrow").Single();
            // PointList must use periods and spaces whatever the culture; the coordinates are
            // halves and quarters, which float holds exactly, so the text is exact too.
            Assert.Equal("-100.5 50.25 100.75 -50.5", arrow.Attribute("PointList").Value);
        }

        // On a system that writes decimals with a comma, an arrow whose points were dragged off whole units; then Save As.
        static IEnumerator ArrowOnACommaSystem()
        {
            // InvariantCulture is read-only, so a clone is changed: a comma for decimals, and a
            // period for groups so the two separators differ.
            var comma = (System.Globalization.CultureInfo)System.Globalization.CultureInfo.InvariantCulture.Clone();
            comma.NumberFormat.NumberDecimalSeparator = ",";
            comma.NumberFormat.NumberGroupSeparator = ".";
            // Set before the maker is entered, so all later formatting on this thread uses the
            // comma culture.
            System.Globalization.CultureInfo.CurrentCulture = comma;
            for (IEnumerator enter = PageDesign(); enter.MoveNext();) yield return enter.Current;
            yield return Job.Until(() => Ins_PageDesign_PageView.Current?.CurrentPageMeta != null);
            Job.Click(Object.FindObjectOfType<Ins_MainMenu_Toolbar>().m_Arrow.gameObject);
            yield return null;
            // Single: the arrow just added is the slot's only arrow.
            var arrow = Job.Loaded.InsData.PageDataList[0].SlotDataList[0].ContentDataList.OfType<Ins_ArrowItemData>().Single();
            // The points are replaced through BelleMexWrapper.Instance with values that are not
            // whole units.
            BelleMexWrapper.Instance.Ins_PageDesign_ChangeArrowItem(arrow, new() { new Vector2(-100.5f, 50.25f), new Vector2(100.75f, -50.5f) });
            Job.Dialog(Path.GetFullPath("saved.io"));
            Ins_MenuHandler.Current.handleMenuSelection("Save As");
            yield return Job.Until(() => File.Exists("saved.io"));
            Job.Say("saved");
        }

        [Fact]
        public void ExportWritesAPngPerPageAtTheSizeAsked()
        {
            using Job job = Job.Run(typeof(InstructionJobs), nameof(ExportPng), new[] { "model.ldr" }, quits: true, files: ("model.ldr", Job.TwoBricks));
            // pages/1_2x.png is the first page exported at size 2; its decoded size is compared
            // with the size the job computed from the paper.
            ImageResult page = ImageResult.FromMemory(File.ReadAllBytes(job.PathOf("pages/1_2x.png")));
            // One file per page: the number of files must equal the page count PageDesign said
            // first.
            Assert.Equal(Directory.GetFiles(job.PathOf("pages")).Length, int.Parse(job.Said[0]));
            Assert.Equal(job.Said[1], $"{page.Width}x{page.Height}");
        }

        [Fact]
        public void ExportWritesAPdfOfOnePagePerPage()
        {
            using Job job = Job.Run(typeof(InstructionJobs), nameof(ExportPdf), new[] { "model.ldr" }, quits: true, files: ("model.ldr", Job.TwoBricks));
            // Import mode opens the PDF only to read its pages.
            using var pdf = PdfReader.Open(job.PathOf("instruction.pdf"), PdfDocumentOpenMode.Import);
            Assert.Equal(int.Parse(job.Said[0]), pdf.PageCount);
        }

        [Fact]
        public void ExportWithTheDialogCancelledWritesNothing()
        {
            using Job job = Job.Run(typeof(InstructionJobs), nameof(ExportCancelled), new[] { "model.ldr" }, quits: true, files: ("model.ldr", Job.TwoBricks));
            // Export creates the pages folder before the dialog, so it exists even after the
            // cancel, and it must be empty.
            Assert.Empty(Directory.GetFiles(job.PathOf("pages")));
            Assert.Contains("still in page design", job.Said);
        }

        [Fact]
        public void PageSetupChoosesAPaperSizeAndTurnsThePagesToPortrait()
        {
            using Job job = Job.Run(typeof(InstructionJobs), nameof(PageSetup), new[] { "model.ldr" }, quits: true, files: ("model.ldr", Job.TwoBricks));
            // The page starts as A4 landscape at 842x595; choosing A4 again keeps that, and A5
            // with the orientation switched gives 420x595 portrait.
            Assert.Equal(new[] { "1", "A4 landscape 842x595", "A4 ticked", "A4 landscape 842x595", "A4 ticked", "A5 portrait 420x595" }, job.Said);
        }

        static void SayPage()
        {
            // The size comes from the page item shown and the paper and orientation from the data;
            // the size is rounded to whole numbers.
            Vector2 size = Ins_PageDesign_PageView.Current.PageItem.PageSize;
            var setup = Job.Loaded.InsData.PageSetupData;
            Job.Say($"{setup.PaperType} {(setup.IsPortrait ? "portrait" : "landscape")} {Mathf.RoundToInt(size.x)}x{Mathf.RoundToInt(size.y)}");
        }

        // The page setup from the page design's tool bar: the paper chosen from its list, the orientation switched once, applied.
        static IEnumerator SetUpPage(string paper, bool turn)
        {
            Job.Click(Object.FindObjectOfType<Ins_PageDesign_ToolBar>().transform.Find("PageSetup").gameObject);
            yield return Job.Until(() => Object.FindObjectOfType<Ins_PageSetupDialog>() != null);
            // A frame for the dialog's panel to be built before its children are looked up.
            yield return null;
            Transform panel = Object.FindObjectOfType<Ins_PageSetupDialog>().transform.Find("Panel");
            Job.Click(panel.Find("PaperSize").gameObject);
            // The paper list opens a frame after its button is clicked.
            yield return null;
            var items = Object.FindObjectsOfType<SBMenuItem_Style8>();
            // Every item whose icon child is active is reported as ticked.
            Job.Say(string.Join(", ", items.Where(i => i.transform.Find("icon").gameObject.activeSelf).Select(i => i.name)) + " ticked");
            Job.Click(items.Single(i => i.name == paper).gameObject);
            // Switch toggles the orientation, so one click turns landscape into portrait.
            if (turn) Job.Click(panel.Find("Container/CustomSize/Switch").gameObject);
            Job.Click(panel.Find("Apply").gameObject);
            // Apply closes the dialog; one more frame lets the page take its new size.
            yield return Job.Until(() => Object.FindObjectOfType<Ins_PageSetupDialog>() == null);
            yield return null;
        }

        // The paper already set, chosen again, changes nothing; A5 turned to portrait is applied to the page.
        static IEnumerator PageSetup()
        {
            for (IEnumerator enter = PageDesign(); enter.MoveNext();) yield return enter.Current;
            // The page size is positive once the page item is laid out; ?. keeps the wait false
            // until the view exists.
            yield return Job.Until(() => Ins_PageDesign_PageView.Current?.PageItem.PageSize.x > 0);
            SayPage();
            for (IEnumerator setup = SetUpPage("A4", false); setup.MoveNext();) yield return setup.Current;
            SayPage();
            for (IEnumerator setup = SetUpPage("A5", true); setup.MoveNext();) yield return setup.Current;
            SayPage();
            for (IEnumerator quit = Quit(); quit.MoveNext();) yield return quit.Current;
        }

        [Fact]
        public void ExportSettingsAreKeptInThePreferencesForTheNextExport()
        {
            string prefs;
            // The first job runs in its own using block, so its preferences are read and it is
            // disposed before the second job starts.
            using (Job first = Job.Run(typeof(InstructionJobs), nameof(PreferencesThenExportPdf), new[] { "model.ldr" }, quits: true, files: ("model.ldr", Job.TwoBricks))) {
                Assert.Contains("preferences closed", first.Said);
                // The stored preferences are read before the first job is disposed.
                prefs = File.ReadAllText(first.PathOf("persistent/PlayerPrefs.json"));
            }
            using Job next = Job.Run(typeof(InstructionJobs), nameof(ExportDialogShows), new[] { "model.ldr" }, quits: true,
                prepare: dir => File.WriteAllText(Path.Combine(dir, "persistent/PlayerPrefs.json"), prefs), files: ("model.ldr", Job.TwoBricks));
            // The second job starts with the first job's preferences copied in; its export dialog
            // must show the PDF format and size 2 that the first export used.
            Assert.Contains("pdf checked, size 2", next.Said);
        }

        static IEnumerator PreferencesThenExportPdf()
        {
            for (IEnumerator enter = PageDesign(); enter.MoveNext();) yield return enter.Current;
            // Preferences are opened and closed with Okay before the export.
            Ins_MenuHandler.Current.handleMenuSelection("Preferences");
            yield return Job.Until(() => Ins_PreferencesWindow.Current != null);
            Job.Click(Ins_PreferencesWindow.Current.transform.Find("Contents/Okay").gameObject);
            yield return Job.Until(() => Ins_PreferencesWindow.Current == null);
            Job.Say("preferences closed");
            // enter is false because PageDesign has already run above.
            for (IEnumerator export = Export("pdf", "2", Path.GetFullPath("instruction.pdf"), false); export.MoveNext();) yield return export.Current;
            // The success window means the PDF export has finished before the quit.
            yield return Job.Until(() => Object.FindObjectOfType<Ins_ExportingSuccessWindow>() != null);
            for (IEnumerator quit = Quit(); quit.MoveNext();) yield return quit.Current;
        }

        static IEnumerator ExportDialogShows()
        {
            for (IEnumerator enter = PageDesign(); enter.MoveNext();) yield return enter.Current;
            Job.Click(Object.FindObjectOfType<Ins_PageDesign_ToolBar>().transform.Find("Export").gameObject);
            yield return Job.Until(() => Object.FindObjectOfType<Ins_ExportDialog>() != null);
            yield return null;
            var dialog = Object.FindObjectOfType<Ins_ExportDialog>();
            // Reports which format button is checked and the size field as the dialog opens.
            Job.Say($"{(dialog.m_Button_Pdf.IsChecked ? "pdf" : "png")} checked, size {dialog.m_Input_Size.value}");
            // Cancel closes the dialog without exporting.
            Job.Click(dialog.m_Button_Cancel.gameObject);
            for (IEnumerator quit = Quit(); quit.MoveNext();) yield return quit.Current;
        }

        // The maker reloads the parts on entering: its preview has drawn them and the progress box, which holds the clicks, has gone.
        static bool Drawn() => Ins_GameWorldForRenderStepPreview.Current?.LDrawPartToDrawableElementDic.Count > 0 && ProgressBox.current == null;

        // Enters the instruction maker (tool bar) and its page design (mode tab); says the number of pages.
        static IEnumerator PageDesign()
        {
            yield return Job.Until(() => ProgressBox.current == null);
            Job.Click(Object.FindObjectOfType<ToolBar_Instruction>().gameObject);
            // The mode tab is clicked only once the main menu exists and Drawn holds.
            yield return Job.Until(() => Ins_MainMenu.Current != null && Drawn());
            Job.Click(Ins_MainMenu.Current.transform.Find("ModeTabs/PageDesign").gameObject);
            // The page count is positive only once page design has laid out its pages; ?. keeps
            // the condition false until the list exists.
            yield return Job.Until(() => Ins_PageDesign_PageCardList.Current?.GetTotalNumPages() > 0);
            // For these one-step models this is the "1" the tests expect first.
            Job.Say(Ins_PageDesign_PageCardList.Current.GetTotalNumPages());
        }

        // The export dialog from the page design's tool bar, in the format and size given; the file dialog answers path.
        static IEnumerator Export(string format, string size, string path, bool enter = true)
        {
            // With enter false, design is null, null?.MoveNext() == true is false, and the loop is
            // skipped; with enter true, PageDesign runs step by step here.
            for (IEnumerator design = enter ? PageDesign() : null; design?.MoveNext() == true;) yield return design.Current;
            // Relative to the current directory; created before the export so PNG pages have a
            // folder and the cancelled test can list it.
            Directory.CreateDirectory("pages");
            // No path: the dialog is cancelled.
            if (path == null) Environment.SetEnvironmentVariable("FILE_DIALOG_PATHS", null);
            else Job.Dialog(path);
            // The tool bar's Export opens the dialog; a frame after it appears, the format, size
            // and Export are set.
            Job.Click(Object.FindObjectOfType<Ins_PageDesign_ToolBar>().transform.Find("Export").gameObject);
            yield return Job.Until(() => Object.FindObjectOfType<Ins_ExportDialog>() != null);
            yield return null;
            var dialog = Object.FindObjectOfType<Ins_ExportDialog>();
            // Only "pdf" picks the PDF button; any other format picks PNG.
            Job.Click((format == "pdf" ? dialog.m_Button_Pdf : dialog.m_Button_Png).gameObject);
            // The size is written straight into the input as text.
            dialog.m_Input_Size.value = size;
            // No wait after Export; callers wait for the success window or for frames.
            Job.Click(dialog.m_Button_Export.gameObject);
        }

        // Quits, not saving the instruction data the maker added to the model.
        static IEnumerator Quit()
        {
            // The quit stops at the save prompt, which is waited for and answered a frame after it
            // appears.
            Application.Quit();
            yield return Job.Until(() => Object.FindObjectOfType<SaveNoCancelMessageDialog>() != null);
            yield return null;
            Job.Answer<SaveNoCancelMessageDialog>("Don't Save");
        }

        static IEnumerator ExportPng()
        {
            for (IEnumerator export = Export("png", "2", Path.GetFullPath("pages")); export.MoveNext();) yield return export.Current;
            // The success window marks the end of the export.
            yield return Job.Until(() => Object.FindObjectOfType<Ins_ExportingSuccessWindow>() != null);
            // A page is rendered at twice the size multiplier of the paper's size in pixels.
            Vector2 paper = Job.Loaded.InsData.PageSetupData.GetPaperSize(Ins_StyleHelper.LengthUnitT.Pixels);
            // Four times the paper's pixel size, cut to whole numbers by (int): a paper of 842x595
            // gives 3368x2380.
            Job.Say($"{(int)(paper.x * 4)}x{(int)(paper.y * 4)}");
            for (IEnumerator quit = Quit(); quit.MoveNext();) yield return quit.Current;
        }

        static IEnumerator ExportPdf()
        {
            // Size 1 and a PDF path; the test compares the PDF's pages with the page count.
            for (IEnumerator export = Export("pdf", "1", Path.GetFullPath("instruction.pdf")); export.MoveNext();) yield return export.Current;
            yield return Job.Until(() => Object.FindObjectOfType<Ins_ExportingSuccessWindow>() != null);
            for (IEnumerator quit = Quit(); quit.MoveNext();) yield return quit.Current;
        }

        static IEnumerator ExportCancelled()
        {
            for (IEnumerator export = Export("png", "1", null); export.MoveNext();) yield return export.Current;
            // A cancelled dialog gives no event to wait on, so ten frames pass before the state is
            // checked.
            for (int frame = 0; frame < 10; frame++) yield return null;
            // The export dialog must be gone and nothing may be rendering; the string is
            // Job.Check's message.
            Job.Check(Object.FindObjectOfType<Ins_ExportDialog>() == null && !Ins_RenderTextureWorldExtension.IsOnRendering, "the dialog closed and nothing renders");
            // Said only if the maker stayed in page design after the cancel.
            if (InstructionModeUIManager.Current.Mode == InstructionModeUIManager.ModeT.PageDesign) Job.Say("still in page design");
            // The step editor tab is clicked and its mode waited for before quitting.
            Job.Click(Ins_MainMenu.Current.transform.Find("ModeTabs/StepEditor").gameObject);
            yield return Job.Until(() => InstructionModeUIManager.Current.Mode == InstructionModeUIManager.ModeT.StepEditor);
            for (IEnumerator quit = Quit(); quit.MoveNext();) yield return quit.Current;
        }
    }
}

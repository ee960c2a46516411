using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Program.Tests.Jobs
{
    // The editing jobs (9-21) from the start, on the two bricks of Job.TwoBricks (red below, blue on top).
    public class EditingJobs
    {
        static void Run(string step) => Job.Run(typeof(EditingJobs), step, new[] { "model.ldr" }, files: ("model.ldr", Job.TwoBricks)).Dispose();

        static List<LDrawPart> Parts => Job.Loaded.ActiveModel.Steps.SelectMany(step => step.SubParts).ToList();

        // The key is pressed in the next frame; the step goes on the frame after.
        static object Key(KeyCode key, EventModifiers modifiers = EventModifiers.None)
        {
            Input.PressKey(key, modifiers);
            int frame = Time.frameCount + 2;
            return Job.Until(() => Time.frameCount >= frame);
        }

        // After the checks: the changes are dropped, so the program quits without asking to save them.
        static void Discard() => Job.Loaded.IsModified = false;

        // Three bricks in a row, five studs apart: red, blue, red.
        const string ThreeBricks = "0 Three bricks\n0 Name: model.ldr\n1 4 0 0 0 1 0 0 0 1 0 0 0 1 3001.dat\n1 1 100 0 0 1 0 0 0 1 0 0 0 1 3001.dat\n1 4 200 0 0 1 0 0 0 1 0 0 0 1 3001.dat\n";

        static Script.UI_Script.Viewport.Viewport Viewport => ViewportsManager.Instance.CurrentViewport;

        // The pointer moves over the viewport onto the part's middle, once the part is drawn; the step goes on a frame later.
        internal static object PointAt(int index)
        {
            int frame = -1;
            return Job.Until(() => {
                if (frame < 0 && GameWorld.Current.LDrawPartToDrawableElementDic.TryGetValue(Parts[index], out DrawableElement element)) {
                    Input.MovePointer(Viewport.ViewportCameraRig.RaycastCamera.WorldToScreenPoint(element.meshCollider.bounds.center));
                    UICamera.Notify(Viewport.gameObject, "OnHover", true);
                    frame = Time.frameCount + 1;
                }
                return frame >= 0 && Time.frameCount >= frame;
            });
        }

        // A left click where the pointer is: press, release, click.
        internal static void ClickViewport()
        {
            UICamera.Notify(Viewport.gameObject, "OnPress", true);
            UICamera.Notify(Viewport.gameObject, "OnPress", false);
            UICamera.Notify(Viewport.gameObject, "OnClick", null);
        }

        // A tool bar button pressed as the pointer does it: over it, down, up.
        internal static void PressButton(GameObject button)
        {
            UICamera.Notify(button, "OnHover", true);
            UICamera.Notify(button, "OnPress", true);
            UICamera.Notify(button, "OnPress", false);
        }

        // A drag in the viewport as NGUI gives it: the press, then the drag's start; at its end, the drag's end before the release
        // (a gizmo that sees the release first drops the drag).
        static void BeginViewportDrag()
        {
            UICamera.Notify(Viewport.gameObject, "OnPress", true);
            UICamera.Notify(Viewport.gameObject, "OnDragStart", null);
        }

        static void EndViewportDrag()
        {
            UICamera.Notify(Viewport.gameObject, "OnDragEnd", null);
            UICamera.Notify(Viewport.gameObject, "OnPress", false);
        }

        static object SelectAll() => Key(KeyCode.A, EventModifiers.Control);

        // A right click in the viewport where the pointer is, then the entries of its menu at the path.
        static IEnumerable ViewportMenu(params string[] path) => ViewJobs.ContextMenu(Viewport.gameObject, path);

        [Fact]
        public void DeleteUndoRedo() => Run(nameof(DeleteThenUndoAndRedo));

        // Jobs 9 and 11: Delete removes the selected parts; Ctrl+Z brings them back, Ctrl+Y takes them away again.
        static IEnumerator DeleteThenUndoAndRedo()
        {
            yield return SelectAll();
            Job.Check(SelectionManager.Instance.SelectingCount == 2, "Ctrl+A selects both bricks: " + SelectionManager.Instance.SelectingCount);
            yield return Key(KeyCode.Delete);
            Job.Check(Parts.Count == 0, "Delete removed the bricks, left " + Parts.Count);
            yield return Key(KeyCode.Z, EventModifiers.Control);
            Job.Check(Parts.Count == 2, "Ctrl+Z brought them back: " + Parts.Count);
            yield return Key(KeyCode.Y, EventModifiers.Control);
            Job.Check(Parts.Count == 0, "Ctrl+Y removed them again: " + Parts.Count);
            Discard();
        }

        [Fact]
        public void DeleteInPreviewShowsCollisionsAgain() => Job.Run(typeof(EditingJobs), nameof(DeleteInPreview), new[] { "model.ldr" }, files: ("model.ldr", ThreeBricks)).Dispose();

        // Job 11: the red brick collides with the blue one (the engine's trigger message; the stand-in hits nothing), so it is drawn
        // in the collision colour; preview mode draws it in its own colour. Deleting the other red brick ends preview mode, and the
        // red brick is drawn colliding again.
        static IEnumerator DeleteInPreview()
        {
            DrawableElement red = GameWorld.Current.LDrawPartToDrawableElementDic[Parts[0]];
            red.SendMessage("OnTriggerEnter", GameWorld.Current.LDrawPartToDrawableElementDic[Parts[1]].meshCollider);
            yield return null;
            Material collision = red.FaceMeshRenderer.sharedMaterial;
            Job.Check(red.State == DrawableElement.DrawableElementStateT.Collision, "the red brick collides: " + red.State);
            DrawableElement.IsPreviewMode = true;
            yield return null;
            Job.Check(red.FaceMeshRenderer.sharedMaterial != collision, "preview draws it in its own colour");
            yield return PointAt(2);
            ClickViewport();
            yield return Key(KeyCode.Delete);
            Job.Check(Parts.Count == 2 && !DrawableElement.IsPreviewMode, "Delete removed the brick and ended preview: " + Parts.Count);
            Job.Check(red.FaceMeshRenderer.sharedMaterial == collision, "the red brick is drawn colliding again");
            Discard();
        }

        [Fact]
        public void EditWithNothingSelectedChangesNothing() => Run(nameof(EditWithNothingSelected));

        // The harmless mistake: Delete, Copy then Paste and Hide with nothing selected leave the model and the undo history as they were;
        // so do the viewport menu's Copy, Paste, Cut, Delete, Hide, Align and Submodel (it offers none of them: the menu stays open).
        static IEnumerator EditWithNothingSelected()
        {
            string before = Job.Loaded.ActiveModel.ToString();
            yield return Key(KeyCode.Delete);
            Job.Check(UndoRedoManager.Instance.IsEmpty_Undo, "no undo step after Delete");
            yield return Key(KeyCode.C, EventModifiers.Control);
            yield return Key(KeyCode.V, EventModifiers.Control);
            Job.Check(UndoRedoManager.Instance.IsEmpty_Undo, "no undo step after Copy, Paste");
            yield return Key(KeyCode.L, EventModifiers.Control);
            foreach (object frame in ViewportMenu("Copy", "Paste", "Cut", "Delete", "Hide", "Align", "SubModel")) yield return frame;
            Job.Check(Viewport.GetComponent<SBPopupListRoot>().isOpen, "the menu offered none of them");
            Job.Check(Parts.Count == 2 && Parts.All(part => !part.IsHided), "the bricks stay: " + Parts.Count);
            Job.Check(UndoRedoManager.Instance.IsEmpty_Undo, "no undo step");
        }

        [Fact]
        public void CopyPasteAndCut() => Run(nameof(CopyPasteCut));

        // Job 10: Ctrl+C, Ctrl+V adds the selected bricks again; Ctrl+X removes the selection.
        static IEnumerator CopyPasteCut()
        {
            yield return SelectAll();
            yield return Key(KeyCode.C, EventModifiers.Control);
            yield return Key(KeyCode.V, EventModifiers.Control);
            yield return Job.Until(() => Parts.Count == 4);
            Job.Check(Parts.Select(part => part.ColorCode).OrderBy(c => c).SequenceEqual(new[] { 1, 1, 4, 4 }), "the copies keep their colours");
            yield return SelectAll();
            yield return Key(KeyCode.X, EventModifiers.Control);
            Job.Check(Parts.Count == 0, "Ctrl+X removed the selection: " + Parts.Count);
            Discard();
        }

        [Fact]
        public void HideAndShow() => Run(nameof(HideShow));

        // Job 16: Ctrl+L hides the selected bricks, Ctrl+Z shows them again, the viewport menu's Hide hides them, Shift+Ctrl+L shows all.
        static IEnumerator HideShow()
        {
            yield return SelectAll();
            yield return Key(KeyCode.L, EventModifiers.Control);
            Job.Check(Parts.All(part => part.IsHided), "Ctrl+L hid the bricks");
            yield return Key(KeyCode.Z, EventModifiers.Control);
            Job.Check(Parts.All(part => !part.IsHided), "Ctrl+Z showed them");
            foreach (object frame in ViewportMenu("Hide")) yield return frame;
            Job.Check(Parts.All(part => part.IsHided), "the menu's Hide hid them");
            yield return Key(KeyCode.L, EventModifiers.Control | EventModifiers.Shift);
            Job.Check(Parts.All(part => !part.IsHided), "Shift+Ctrl+L showed all");
            Discard();
        }

        [Fact]
        public void MoveByArrowKeys() => Run(nameof(MoveByArrow));

        // Job 13: an arrow key moves the selected bricks by the grid's step, a coarser grid (the grid buttons' setting) by its
        // step; Ctrl+Z puts them back.
        static IEnumerator MoveByArrow()
        {
            yield return SelectAll();
            Vector3 before = Parts[0].Position;
            yield return Key(KeyCode.LeftArrow);
            Vector3 moved = Parts[0].Position - before;
            Job.Check(moved.magnitude == Preferences.Instance.BelleMexConfig.GridType.UnitValueXZ(), "the arrow key moved the brick by the grid's step: " + moved);
            Preferences.Instance.BelleMexConfig.GridType = GridType.Coarse;
            yield return Key(KeyCode.LeftArrow);
            Job.Check((Parts[0].Position - before - moved).magnitude == GridType.Coarse.UnitValueXZ(), "then by the coarse grid's step: " + (Parts[0].Position - before - moved));
            yield return Key(KeyCode.Z, EventModifiers.Control);
            Job.Check(Parts[0].Position == before, "Ctrl+Z put it back");
            Discard();
        }
    
        [Fact]
        public void EachFileKeepsItsOwnHistory() => Run(nameof(HistoryPerFile));

        // Job 9: an edit in one file is not undone in another; back in its tab Ctrl+Z takes it back.
        static IEnumerator HistoryPerFile()
        {
            LDrawFile model = Job.Loaded;
            yield return SelectAll();
            yield return Key(KeyCode.Delete);
            yield return Key(KeyCode.N, EventModifiers.Control);
            yield return Job.Until(() => Job.Loaded != model && !GameWorld.Current.IsOnOpenOrLoadingModel);
            Job.Check(UndoRedoManager.Instance.IsEmpty_Undo, "the new file has no history");
            yield return Key(KeyCode.Z, EventModifiers.Control);
            Job.Check(model.ActiveModel.Steps.Sum(step => step.SubParts.Count) == 0, "Ctrl+Z in the new file left the model as it was");
            Job.Click(Tabbar.Current.OpenedTabMap[model].gameObject);
            yield return Job.Until(() => Job.Loaded == model && !GameWorld.Current.IsOnOpenOrLoadingModel);
            yield return Key(KeyCode.Z, EventModifiers.Control);
            Job.Check(Parts.Count == 2, "Ctrl+Z in the model's tab brought the bricks back: " + Parts.Count);
            Discard();
        }

        [Fact]
        public void InvertSelection() => Run(nameof(Invert));

        // Job 15: the tool bar's invert button, then Shift+Ctrl+V, select the bricks not selected: all of them from none, none
        // from all. Shift is let go after the key, so a click then selects (the hand tool, held by Shift, would pan).
        static IEnumerator Invert()
        {
            Job.Click(Object.FindObjectOfType<Toolbar_Select_InvertSelection>().gameObject);
            Job.Check(SelectionManager.Instance.SelectingCount == 2, "both bricks selected: " + SelectionManager.Instance.SelectingCount);
            yield return Key(KeyCode.V, EventModifiers.Control | EventModifiers.Shift);
            Job.Check(SelectionManager.Instance.SelectingCount == 0, "none selected: " + SelectionManager.Instance.SelectingCount);
            yield return PointAt(0);
            ClickViewport();
            Job.Check(SelectionManager.Instance.SelectingCount == 1, "the click selected a brick: " + Preferences.Instance.BelleMexConfig.ToolMode);
        }

        [Fact]
        public void StabilityTest() => Run(nameof(Stability));

        // Job 20: the stability test marks the parts and shows its result panel; the detached-sections tab finds the two
        // bricks apart (the test library's boxes have no connection points).
        static IEnumerator Stability()
        {
            Job.Menu("Stability Test");
            yield return Job.Until(() => StabilitySimulator.Instance.IsSimulationOn);
            StablityTestResultIndicator panel = Object.FindObjectOfType<StablityTestResultIndicator>(true);
            yield return Job.Until(() => panel.gameObject.activeSelf);
            panel.m_TabControl.SetActiveTab(1, true);
            yield return Job.Until(() => StabilitySimulator.Instance.LastTestIndex == 1 && panel.m_Label_DetachedSections.text == "1 detached sections");
            Job.Check(GameWorld.Current.LDrawPartToDrawableElementDic.Values.All(element => element.State == DrawableElement.DrawableElementStateT.StabilityTest), "the parts show the result");
            Job.Menu("Stability Test");
            yield return Job.Until(() => !panel.gameObject.activeSelf);
        }
    
        [Fact]
        public void SelectByColour() => Job.Run(typeof(EditingJobs), nameof(ClickSelectsByMode), new[] { "model.ldr" }, files: ("model.ldr", ThreeBricks)).Dispose();

        // Job 15: a click on a brick selects it; once "By Color" is picked from the select tool's drop-down, the click selects both
        // red bricks.
        static IEnumerator ClickSelectsByMode()
        {
            Preferences.Instance.BelleMexConfig.SelectionMode = SelectionModeType.Default;
            yield return PointAt(0);
            ClickViewport();
            Job.Check(SelectionManager.Instance.SelectingList.SequenceEqual(new[] { Parts[0] }), "the click selected the red brick: " + SelectionManager.Instance.SelectingCount);
            Job.Click(Object.FindObjectOfType<ToolBar_Select_DropDownButton>().gameObject);
            yield return null;
            Job.Click(Object.FindObjectOfType<ToolBar_SelectPopUpList>().transform.Find("ByColor").gameObject);
            Job.Check(Preferences.Instance.BelleMexConfig.SelectionMode == SelectionModeType.Color, "the drop-down's By Color: " + Preferences.Instance.BelleMexConfig.SelectionMode);
            yield return PointAt(2);
            ClickViewport();
            Job.Check(SelectionManager.Instance.SelectingList.OrderBy(Parts.IndexOf).SequenceEqual(new[] { Parts[0], Parts[2] }), "the click selected both red bricks: " + SelectionManager.Instance.SelectingCount);
        }

        [Fact]
        public void RulerMeasuresInStuds() => Job.Run(typeof(EditingJobs), nameof(Ruler), new[] { "model.ldr" }, files: ("model.ldr", ThreeBricks)).Dispose();

        // Job 19: with the ruler (the RulerTool shortcut's tool mode) a click on the first brick and one on the last show the
        // distance between the picked points in studs.
        static IEnumerator Ruler()
        {
            Preferences.Instance.BelleMexConfig.ToolMode = ToolModeT.Ruler;
            yield return PointAt(0);
            ClickViewport();
            Vector3 from = Viewport.ViewportBrickControl.LastHittedPos;
            yield return PointAt(2);
            ClickViewport();
            Vector3 to = Viewport.ViewportBrickControl.LastHittedPos;
            yield return null;
            yield return null;
            string shown = RulerTool.Instace.GetComponentInChildren<UILabel>(true).text;
            Job.Say(from + " " + to + " " + shown);
            Job.Check(RulerTool.Instace.State == RulerTool.RulerStateT.StandBy && to != from, "two points picked");
            Job.Check(shown == string.Format("{0:f1} in Stud", (to - from).magnitude / 20f), "the label shows the distance in studs: " + shown);
        }
    
        [Fact]
        public void CloneTool() => Run(nameof(Clone));

        // Job 10: with the clone tool (C) a click on a brick takes a copy of it along with the pointer, and the next click puts it
        // down (and takes the next copy, which Escape drops): a third brick of its colour; Ctrl+Z takes the copy back.
        static IEnumerator Clone()
        {
            yield return Key(KeyCode.C);
            Job.Check(Preferences.Instance.BelleMexConfig.ToolMode == ToolModeT.Clone && ToolBar_Clone.Current.IsCloneOn, "C: the clone tool");
            yield return PointAt(1);
            ClickViewport();
            yield return null;
            ClickViewport();
            yield return null;
            yield return Key(KeyCode.Escape);
            yield return Job.Until(() => !SelectionManager.Instance.IsOnDraggingBrick);
            Job.Check(Parts.Count == 3 && Parts.Count(part => part.ColorCode == 1) == 2, "a blue copy: " + string.Join(",", Parts.Select(part => part.ColorCode)));
            yield return Key(KeyCode.Z, EventModifiers.Control);
            Job.Check(Parts.Count == 2, "Ctrl+Z took the copy back: " + Parts.Count);
            Discard();
        }
    
        [Fact]
        public void AlignTop() => Job.Run(typeof(EditingJobs), nameof(Align), new[] { "model.ldr" },
            files: ("model.ldr", "0 Two bricks\n0 Name: model.ldr\n1 4 0 0 0 1 0 0 0 1 0 0 0 1 3001.dat\n1 1 100 -24 0 1 0 0 0 1 0 0 0 1 3001.dat\n")).Dispose();

        // Job 14: the viewport menu's Align > Top (a right click on a selected brick keeps the selection) brings the selected bricks to
        // the same height, the top one's; Ctrl+Z puts them back.
        static IEnumerator Align()
        {
            yield return SelectAll();
            yield return PointAt(0);
            foreach (object frame in ViewportMenu("Align", "Top")) yield return frame;
            Job.Check(Parts.All(part => part.Position.y == -24), "both at the top brick's height: " + string.Join(" ", Parts.Select(part => part.Position)));
            Job.Check(Parts[1].Position.x == 100, "only the height changed");
            yield return Key(KeyCode.Z, EventModifiers.Control);
            Job.Check(Parts[0].Position.y == 0, "Ctrl+Z put the brick back: " + Parts[0].Position);
            Discard();
        }
    
        [Fact]
        public void HideTool() => Run(nameof(HideByClick));

        // Job 16: with the hide tool (L) a click on a brick hides it; Ctrl+Z shows it again.
        static IEnumerator HideByClick()
        {
            yield return Key(KeyCode.L);
            yield return PointAt(1);
            ClickViewport();
            Job.Check(Parts[1].IsHided && !Parts[0].IsHided, "the clicked brick is hidden");
            yield return Key(KeyCode.Z, EventModifiers.Control);
            Job.Check(!Parts[1].IsHided, "Ctrl+Z showed it");
            Discard();
        }
    
        [Fact]
        public void RotateByArrowKeys() => Job.Run(typeof(EditingJobs), nameof(RotateByArrow), new[] { "model.ldr" }, files: ("model.ldr", Job.TwoBricks),
            // The user chose in the preferences that the arrow keys rotate.
            prepare: dir => {
                string prefs = Path.Combine(dir, "persistent", "PlayerPrefs.json");
                var values = JObject.Parse(File.ReadAllText(prefs));
                values["BelleMexConfig_Json"] = "{\"KeySetForArrow\": 1}";
                File.WriteAllText(prefs, values.ToString());
            }).Dispose();

        // Job 13: with the arrow keys set to rotate, the right arrow turns the selected bricks a quarter turn about the vertical
        // axis; Ctrl+Z turns them back.
        static IEnumerator RotateByArrow()
        {
            yield return SelectAll();
            Matrix4x4 before = Parts[0].TransformMatrix;
            yield return Key(KeyCode.RightArrow);
            Matrix4x4 turned = Parts[0].TransformMatrix;
            Job.Check(Mathf.Abs(turned.m00) < 1e-4f && Mathf.Abs(Mathf.Abs(turned.m02) - 1f) < 1e-4f && Mathf.Abs(turned.m11 - 1f) < 1e-4f, "a quarter turn about the vertical: " + turned);
            yield return Key(KeyCode.Z, EventModifiers.Control);
            Job.Check(Parts[0].TransformMatrix == before, "Ctrl+Z turned it back");
            Discard();
        }

        [Fact]
        public void MirroredPaste() => Job.Run(typeof(EditingJobs), nameof(Mirror), new[] { "model.ldr" }, files: ("model.ldr", Job.TwoBricks),
            // M is the user's key for Copy and Mirror (beside Ctrl+A, Ctrl+Z), as the preferences keep them.
            prepare: dir => {
                string prefs = Path.Combine(dir, "persistent", "PlayerPrefs.json");
                var values = JObject.Parse(File.ReadAllText(prefs));
                values["KeyboardShortcutPref_v2"] = "{\"UpdateDate\": 1, \"KeyStringToShortcutItemDic\": {\"m\": \"CopyNMirror\", \"ctrl+a\": \"SelectAllBricks\", \"ctrl+z\": \"Undo\"}}";
                File.WriteAllText(prefs, values.ToString());
            }).Dispose();

        // Job 10: the Copy and Mirror key adds the mirror images of the selected bricks beside them, in their colours; Ctrl+Z takes them back.
        static IEnumerator Mirror()
        {
            yield return SelectAll();
            yield return Key(KeyCode.M);
            Job.Check(Parts.Count == 4 && Parts.Skip(2).Select(part => part.ColorCode).SequenceEqual(new[] { 4, 1 }), "two mirrored copies: " + Parts.Count);
            Job.Check(Parts.Skip(2).All(part => part.Position.x > 0) && Parts[2].Position.y == 0 && Parts[3].Position.y == -24, "beside the bricks, at their heights");
            yield return Key(KeyCode.Z, EventModifiers.Control);
            Job.Check(Parts.Count == 2, "Ctrl+Z took the copies back: " + Parts.Count);
            Discard();
        }

        [Fact]
        public void ReplaceBySuggestion() => Job.Run(typeof(EditingJobs), nameof(Replace), new[] { "model.ldr" }, files: ("model.ldr", Job.TwoBricks),
            // Brick 3002 is in the catalogue as a variant of 3001 (its base item).
            prepare: dir => {
                Job.Parts(dir, "3002.dat");
                File.WriteAllLines(Path.Combine(dir, "Data", "data", "StudioPartDefinition2.txt"), new[] { "header",
                    "3001\t3001\t3001\t3001\t3001.dat\t3001\tBrick 2 x 4\to\t5\t1\t0\tfalse\t\tfalse\t1\t1",
                    "3002\t3001\t3002\t3002\t3002.dat\t3002\tBrick 2 x 3\to\t5\t1\t0\tfalse\t\tfalse\t1\t1" });
            }).Dispose();

        // Job 17: with both bricks selected, the part panel's Replace All shows the replace palette, which suggests 3002; a click on
        // it makes them 3002 bricks in their places and colours; Ctrl+Z brings the 3001s back.
        static IEnumerator Replace()
        {
            List<Vector3> places = Parts.Select(part => part.Position).ToList();
            yield return SelectAll();
            Job.Click(Object.FindObjectOfType<BrickInfo_MultipleBricksSelection>().btnReplaceAll.gameObject);
            BrickTexture_Replace suggestion = null;
            yield return Job.Until(() => (suggestion = Object.FindObjectsOfType<BrickTexture_Replace>().FirstOrDefault(t => t.BucketItem?.ModelFileName == "3002.dat")) != null);
            Job.Click(suggestion.gameObject);
            Job.Check(Parts.All(part => part.PartName == "3002.dat"), "the bricks are 3002s: " + string.Join(",", Parts.Select(part => part.PartName)));
            Job.Check(Parts.Select(part => part.ColorCode).SequenceEqual(new[] { 4, 1 }) && Parts.Select(part => part.Position).SequenceEqual(places), "in their colours and places");
            yield return Key(KeyCode.Z, EventModifiers.Control);
            Job.Check(Parts.All(part => part.PartName == "3001.dat"), "Ctrl+Z brought the 3001s back");
            Discard();
        }

        [Fact]
        public void AddFromPalette() => Job.Run(typeof(EditingJobs), nameof(DragFromPalette), new[] { "model.ldr" }, prepare: PaletteJobs.Catalogue, files: ("model.ldr", Job.TwoBricks)).Dispose();

        // Job 12: the building palette's 3002 tile dragged onto the blue brick in the viewport adds a 3002 brick there (the pointer
        // moves it along), in the building palette's colour, to the step; Ctrl+Z takes it back.
        static IEnumerator DragFromPalette()
        {
            DragDropBrick tile = null;
            yield return Job.Until(() => (tile = Object.FindObjectsOfType<DragDropBrick>().FirstOrDefault(t => t.BucketItem?.ModelFileName == "3002.dat")) != null);
            UICamera.Notify(tile.gameObject, "OnDragStart", null);
            yield return PointAt(1);
            UICamera.Notify(Viewport.gameObject, "OnDragOver", null);
            UICamera.Notify(tile.gameObject, "OnDragEnd", null);
            LDrawPart added = Job.Loaded.ActiveModel.Steps.Last().SubParts.OfType<LDrawPart>().LastOrDefault();
            Job.Check(Parts.Count == 3 && added.PartName == "3002.dat" && added.ColorCode == BelleMex.Instance.BuildingPaletteColor.LDrawColorCode, "a 3002 brick added in the palette's colour");
            Job.Check(added.Position.y == Parts[1].Position.y && added.Position != Vector3.zero, "where the pointer put it, beside the blue brick: " + added.Position);
            yield return Key(KeyCode.Z, EventModifiers.Control);
            Job.Check(Parts.Count == 2, "Ctrl+Z took it back: " + Parts.Count);
            Discard();
        }

        [Fact]
        public void FlexibleAxle() => Job.Run(typeof(EditingJobs), nameof(Flex), new[] { "model.ldr" },
            files: ("model.ldr", "0 Axle\n0 Name: model.ldr\n1 4 0 0 0 1 0 0 0 1 0 0 0 1 3001.dat\n1 1 100 0 0 1 0 0 0 1 0 0 0 1 flexaxle.dat\n"),
            prepare: dir => {
                // A soft axle: its end tips, two control points between them and the part its mesh is made into; the catalogue says
                // it is flexible. F is the user's key for editing a flexible part (beside Ctrl+A).
                Job.Parts(dir, "3001.dat", "softaxleendtip.dat", "flexaxle.dat", "flexaxlemesh.dat");
                File.WriteAllText(Path.Combine(dir, "Data", "ldraw", "parts", "flexaxle.dat"), "0 Soft axle\n0 Name: flexaxle.dat\n0 FLEXIBLE_CONTROL_POINTS 20 0 -20 0 0 -40 0\n" +
                    "1 16 0 0 0 1 0 0 0 1 0 0 0 1 softaxleendtip.dat\n1 16 0 -60 0 1 0 0 0 1 0 0 0 1 softaxleendtip.dat\n1 16 0 0 0 1 0 0 0 1 0 0 0 1 flexaxlemesh.dat\n");
                File.WriteAllText(Path.Combine(dir, "Data", "ldraw", "parts", "flexaxlemesh.dat"), "0 Soft axle mesh\n0 Name: flexaxlemesh.dat\n0 GENERATED_MESH\n");
                File.WriteAllLines(Path.Combine(dir, "Data", "data", "StudioPartDefinition2.txt"), new[] { "header",
                    "3001\t3001\t3001\t3001\t3001.dat\t3001\tBrick 2 x 4\to\t5\t1\t0\tfalse\t\tfalse\t1\t1",
                    "32199\t32199\t32199\t32199\tflexaxle.dat\t32199\tSoft Axle\to\t5\t1\t0\tfalse\tsoftaxle\tfalse\t1\t1" });
                string prefs = Path.Combine(dir, "persistent", "PlayerPrefs.json");
                var values = JObject.Parse(File.ReadAllText(prefs));
                values["KeyboardShortcutPref_v2"] = "{\"UpdateDate\": 1, \"KeyStringToShortcutItemDic\": {\"f\": \"FlexModel\", \"ctrl+a\": \"SelectAllBricks\"}}";
                File.WriteAllText(prefs, values.ToString());
            }).Dispose();

        // Job 18: in the plain selection mode a click on the soft axle opens the action palette for flexible elements, whose button
        // makes it a flexible part of its own, a copy of the library's axle kept in the file with its control points (the rope's
        // masses); a drag on its mesh moves a control point and the mesh is made again; F (the FlexModel key) ends the editing. The file holds the axle's own model with the new control points, which the part names.
        static IEnumerator Flex()
        {
            Preferences.Instance.BelleMexConfig.SelectionMode = SelectionModeType.Default;
            yield return PointAt(1);
            ClickViewport();
            LDrawPart axle = Parts[1];
            Job.Check(SelectionManager.Instance.SelectingList.SequenceEqual(new[] { axle }) && axle.Model.IsFlexibleBrick, "the axle selected");
            yield return null;
            Transform button = Object.FindObjectOfType<Script.UI_Script.ActionPalette.ActionPaletteForAssemblyAndFlexibleElement>()?.transform.Find("FlexibleButton");
            Job.Check(button != null && button.gameObject.activeSelf && !button.parent.Find("AssemblyButton").gameObject.activeSelf, "the action palette offers the flexible editing");
            Job.Click(button.gameObject);
            Job.Check(FlexibleBrickManager.Instance.ActiveFlexibleBrick == axle && Preferences.Instance.BelleMexConfig.ToolMode == ToolModeT.FlexibleElementTool, "its button: the axle is being edited");
            Job.Check(axle.Model.IsFlexedFlexibleBrick && axle.PartName == axle.Model.FileName && Job.Loaded.SubModels.Contains(axle.Model), "as a flexible part of its own in the file: " + axle.PartName);
            Job.Check(axle.Model.ControlPointPositionForFlexiblePart.All(point => FlexibleBrickManager.Instance.activeMegaRope.masses.Any(mass => mass.pos == point)) && FlexibleBrickManager.Instance.activeMegaRope.head != null && FlexibleBrickManager.Instance.activeMegaRope.tail != null,
                "its rope runs through its control points between its end tips");
            // The axle is drawn as its pieces; the user presses on its generated mesh and drags the control point there sideways.
            DrawableElement mesh = null;
            yield return Job.Until(() => (mesh = GameWorld.Current.LDrawPartToDrawableElementDic[axle].GetComponentsInChildren<DrawableElement>().FirstOrDefault(e => e.LDrawPart == axle.Model.SubPartForFlexibleMesh && e.meshCollider.sharedMesh != null)) != null);
            Bounds shape = mesh.meshCollider.bounds;
            Vector3 at = Viewport.ViewportCameraRig.RaycastCamera.WorldToScreenPoint(shape.center);
            foreach (Vector3 to in new[] { at, at + Vector3.right })
            {
                Input.MovePointer(to);
                yield return null;
            }
            BeginViewportDrag();
            Job.Check(SelectionManager.Instance.IsOnDraggingBrick && FlexibleBrickManager.Instance.DraggingMass != null && !FlexibleBrickManager.Instance.IsDraggingMassAEndNode, "a control point taken");
            Input.MovePointer(at + new Vector3(60, 0, 0));
            yield return null;
            yield return null;
            UICamera.Notify(Viewport.gameObject, "OnPress", false);
            UICamera.Notify(Viewport.gameObject, "OnDragEnd", null);
            Job.Check(mesh.meshCollider.bounds != shape, "its mesh follows");
            yield return Key(KeyCode.F);
            Job.Check(FlexibleBrickManager.Instance.ActiveFlexibleBrick == null && Preferences.Instance.BelleMexConfig.ToolMode == ToolModeT.Select, "F again ends the editing");
            string saved = axle.Model.write();
            Job.Check(saved.Contains("0 FLEXIBLE_CONTROL_POINTS 20 ") && !saved.Contains("0 FLEXIBLE_CONTROL_POINTS 20 0 -20 0 0 -40 0") && Job.Loaded.ActiveModel.write().ToLower().Contains(axle.PartName.ToLower()), "the file keeps the axle's new shape: " + saved);
            Discard();
        }

        // A 1x1 PNG, the image the reference shows.
        const string Png = "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8BQDwAEhQGAhKmMIQAAAABJRU5ErkJggg==";

        [Fact]
        public void ReferenceImageIsKeptWithTheModel()
        {
            using Job job = Job.Run(typeof(EditingJobs), nameof(ImageWithTheModel), new[] { "model.io" }, prepare: ModelWithImage);
            using var saved = Ionic.Zip.ZipFile.Read(job.PathOf("saved.io"));
            var image = (JObject)JArray.Parse(new StreamReader(saved["referenceImages.json"].OpenReader()).ReadToEnd()).Single();
            Assert.True((bool)image["IsOverlay"] && (bool)image["IsLocked"] && System.Math.Abs((float)image["Opacity"] - 0.25f) < 1e-4 && (float)image["InternalRotation"]["z"] != 0
                && (float)image["InternalPosition"]["x"] == 150, image.ToString());
            Assert.Equal(System.Convert.FromBase64String(Png), new BinaryReader(saved["ReferenceImages/plan.png"].OpenReader()).ReadBytes(1000));
        }

        // model.io: the two bricks and a reference image, plan.png, half opaque, 100 LDU along X.
        static void ModelWithImage(string dir)
        {
            using var zip = new Ionic.Zip.ZipFile();
            zip.AddEntry("model.ldr", Job.TwoBricks);
            zip.AddEntry("ReferenceImages/plan.png", System.Convert.FromBase64String(Png));
            zip.AddEntry("referenceImages.json", @"[{""ImageName"": ""plan.png"", ""InternalPosition"": {""x"": 100, ""y"": 0, ""z"": 0},
                ""InternalRotation"": {""x"": 0, ""y"": 0, ""z"": 0, ""w"": 1}, ""InternalScale"": {""x"": 40, ""y"": 40, ""z"": 1}, ""Opacity"": 0.5}]");
            zip.Save(Path.Combine(dir, "model.io"));
        }

        // Job 21: the .io's reference image is shown; a click in the viewport selects it, the rotation tool's arrow turns it (undone and
        // redone), the panel takes its opacity, the context menu overlays it, the Delete key removes it (Ctrl+Z brings it back), the
        // palette's move tool moves it, the context menu locks it; Save As writes it with its image, turn and place.
        static IEnumerator ImageWithTheModel()
        {
            yield return Job.Until(() => Object.FindObjectOfType<ReferenceImageView>() != null);
            var view = Object.FindObjectOfType<ReferenceImageView>();
            var image = view.ReferenceImage;
            Job.Check(Job.Loaded.ReferenceImages.Single() == image && image.Texture.width == 1 && image.Opacity == 0.5f, "the file's image is shown");
            Camera camera = Viewport.ViewportCameraRig.RaycastCamera;
            Vector3 center = camera.WorldToScreenPoint(view.GetComponent<BoxCollider>().bounds.center);
            Input.MovePointer(center);
            UICamera.Notify(Viewport.gameObject, "OnHover", true);
            yield return null;
            ClickViewport();
            Job.Check(SelectionManager.Instance.SelectingListSelectables.SequenceEqual(new ISelectable[] { image }), "the click selected the image");
            // In the rotate selection mode (the default) the image gets the rotation tool; a drag on its first (Z) arrow turns the
            // image about Z; Ctrl+Z takes the turn back, Ctrl+Y does it again.
            yield return null;
            var tool = Object.FindObjectOfType<Script.UI_Script.RotationTool.RotationToolSelectable>();
            Job.Check(tool != null && tool.TargetObject == image && tool.transform.childCount == 2, "the rotation tool on the image, with two arrows");
            Vector3 arrow = camera.WorldToScreenPoint(tool.transform.GetChild(0).GetComponent<BoxCollider>().bounds.center);
            Input.MovePointer(arrow);
            BeginViewportDrag();
            Input.MovePointer(arrow + new Vector3(0, 40, 0));
            UICamera.Notify(Viewport.gameObject, "OnDrag", new Vector2(0, 40));
            EndViewportDrag();
            Quaternion turned = image.Rotation;
            Job.Check(Quaternion.Angle(turned, Quaternion.identity) > 10 && Mathf.Abs(Vector3.Dot(turned * Vector3.forward, Vector3.forward)) > 0.999f, "the drag turned the image about Z: " + turned.eulerAngles);
            yield return Key(KeyCode.Z, EventModifiers.Control);
            Job.Check(image.Rotation == Quaternion.identity, "Ctrl+Z turned it back: " + image.Rotation.eulerAngles);
            yield return Key(KeyCode.Y, EventModifiers.Control);
            Job.Check(image.Rotation == turned, "Ctrl+Y turned it again");
            Input.MovePointer(center);
            // The part information panel shows the image's view; the user types its opacity in percent.
            yield return null;
            Transform info = Object.FindObjectOfType<BrickInfo_ReferenceImageView>()?.transform;
            Job.Check(info != null && info.Find("Name").GetComponent<UILabel>().text == "plan.png", "the panel shows the image");
            UIInput opacity = info.Find("Opacity").GetComponent<UIInput>();
            Job.Type(opacity, "25");
            Job.Check(Mathf.Approximately(image.Opacity, 0.25f), "the typed opacity: " + image.Opacity);
            foreach (object frame in ViewportMenu("ReferenceImage", "Overlay")) yield return frame;
            Job.Check(image.IsOverlay, "the context menu overlays it");
            yield return Key(KeyCode.Delete);
            Job.Check(Job.Loaded.ReferenceImages.Count == 0 && Object.FindObjectOfType<ReferenceImageView>() == null, "the Delete key removed it");
            yield return Key(KeyCode.Z, EventModifiers.Control);
            Job.Check(Job.Loaded.ReferenceImages.Single() == image && Object.FindObjectOfType<ReferenceImageView>() != null, "Ctrl+Z brought it back");
            // In the plain selection mode the click opens the image's action palette, whose rotate button (shown while the pointer is on
            // its first button) puts the rotation tool on the image. Locked through the context menu, after the dialog that explains it.
            Preferences.Instance.BelleMexConfig.SelectionMode = SelectionModeType.Default;
            ClickViewport();
            yield return null;
            Transform palette = Object.FindObjectOfType<Script.UI_Script.ActionPalette.ActionPalette>()?.transform;
            Job.Check(palette != null, "the image's action palette");
            UICamera.Notify(palette.Find("ManualMode").gameObject, "OnHover", true);
            Job.Click(palette.Find("SubMenuButtons/RotateModeButton").gameObject);
            Job.Check(Object.FindObjectOfType<Script.UI_Script.ActionPalette.ActionPalette>() == null && Object.FindObjectOfType<Script.UI_Script.RotationTool.RotationToolSelectable>()?.TargetObject == image,
                "its rotate button: the rotation tool on the image");
            // Its slide button gives the move tool, whose X field moves the image.
            ClickViewport();
            yield return null;
            palette = Object.FindObjectOfType<Script.UI_Script.ActionPalette.ActionPalette>().transform;
            UICamera.Notify(palette.Find("ManualMode").gameObject, "OnHover", true);
            Job.Click(palette.Find("SubMenuButtons/SlideModeButton").gameObject);
            yield return null;
            UIInput x = Object.FindObjectOfType<Script.UI_Script.MoveTool.MoveTool>().transform.Find("Coordination/X").GetComponent<UIInput>();
            Job.Type(x, "150");
            Job.Check(image.Position.x == 150, "the move tool's X field moved it: " + image.Position);
            foreach (object frame in ViewportMenu("ReferenceImage", "Lock")) yield return frame;
            yield return Job.Until(() => Object.FindObjectOfType<LockReferenceImageDialog>() != null);
            yield return null;
            Job.Click(Object.FindObjectOfType<LockReferenceImageDialog>().transform.Find("Okay").gameObject);
            Job.Check(image.IsLocked, "the dialog's Okay locked it");
            Job.Dialog(Path.GetFullPath("saved.io"));
            Job.Menu("Save As...");
            yield return Job.Until(() => File.Exists("saved.io"));
        }

        [Fact]
        public void ConnectTool() => Job.Run(typeof(EditingJobs), nameof(Connect), new[] { "model.ldr" },
            files: ("model.ldr", "0 Two bricks\n0 Name: model.ldr\n1 4 0 0 0 1 0 0 0 1 0 0 0 1 3001.dat\n1 1 100 0 0 0.707107 -0.707107 0 0.707107 0.707107 0 0 0 1 3001.dat\n"),
            // The library's connection points of the box: a stud on its top and a hole under it, each the middle point of a grid
            // of 2x2 cells (stud and anti-stud of altitude 10), as a binary connectivity file gives them.
            prepare: dir => {
                Directory.CreateDirectory(Path.Combine(dir, "Data", "ldraw", "connectivity"));
                using var file = new BinaryWriter(File.Create(Path.Combine(dir, "Data", "ldraw", "connectivity", "3001.conn")));
                foreach (PhysicalT type in new[] { PhysicalT.Stud, PhysicalT.Hole }) {
                    file.Write((short)type);
                    file.Write((short)0);
                    foreach (float value in new float[] { 1, 0, 0, 0, 1, 0, 0, 0, 1, -10, type == PhysicalT.Stud ? 0 : 24, 10 }) file.Write(value);
                    file.Write((short)2);
                    file.Write((short)2);
                    for (int i = 0; i < 9; i++) {
                        file.Write((short)(i == 4 ? 10 : 0));
                        file.Write((short)(i == 4 ? 4 : 0));
                    }
                }
            }).Dispose();

        // The pointer moves over the viewport onto a point of the world; the step goes on two frames later.
        static object PointAt(Vector3 point)
        {
            Input.MovePointer(Viewport.ViewportCameraRig.RaycastCamera.WorldToScreenPoint(point));
            UICamera.Notify(Viewport.gameObject, "OnHover", true);
            int frame = Time.frameCount + 2;
            return Job.Until(() => Time.frameCount >= frame);
        }

        // Job 13: with the Connect tool (the tool bar's button) a click selects the tilted blue brick, a click near its hole picks
        // that point, a click near the red brick's stud joins them: the blue brick is turned upright onto the red one, in one
        // undo step.
        static IEnumerator Connect()
        {
            PressButton(ToolBar_SnapTool.Current.gameObject);
            Job.Check(Preferences.Instance.BelleMexConfig.ToolMode == ToolModeT.ConnectTool && ToolBar_SnapTool.Current.IsToolOn, "the Connect tool is on");
            Matrix4x4 before = Parts[1].TransformMatrix;
            yield return PointAt(before.MultiplyPoint3x4(new Vector3(0, 20, 0)));
            ClickViewport();
            Job.Check(SelectionManager.Instance.SelectingList.SequenceEqual(new[] { Parts[1] }), "the click selected the blue brick");
            yield return PointAt(before.MultiplyPoint3x4(new Vector3(0, 20, 0)));
            ClickViewport();
            Job.Check(ToolBar_SnapTool.Current.IsSecondClick && ToolBar_SnapTool.Current.FromConnectivity.Position == before.MultiplyPoint3x4(new Vector3(0, 24, 0)),
                "its hole picked: " + ToolBar_SnapTool.Current.FromConnectivity?.Position);
            yield return PointAt(new Vector3(0, 2, 0));
            ClickViewport();
            Matrix4x4 joined = Parts[1].TransformMatrix;
            Job.Check((Parts[1].Position - new Vector3(0, -24, 0)).magnitude < 1e-3f && Mathf.Abs(joined.m00 - 1) < 1e-4f && Mathf.Abs(joined.m11 - 1) < 1e-4f && Parts[0].Position == Vector3.zero,
                "the blue brick stands upright on the red one: " + joined);
            yield return Key(KeyCode.Z, EventModifiers.Control);
            Job.Check(Parts[1].TransformMatrix == before && UndoRedoManager.Instance.IsEmpty_Undo, "one Ctrl+Z put it back: " + Parts[1].TransformMatrix);
            Discard();
        }

        [Fact]
        public void MoveTool() => Run(nameof(MoveBySlider));

        // Job 13: the tool bar's Move, then a click on the blue brick shows the move gizmo; dragging its X slider moves the brick along X by
        // whole steps of the chosen grid, the drag's end leaves one undo step (Ctrl+Z puts it back); typing in the gizmo's X field moves it there.
        static IEnumerator MoveBySlider()
        {
            PressButton(Object.FindObjectOfType<ToolBar_Move>().gameObject);
            Job.Check(Preferences.Instance.BelleMexConfig.ToolMode == ToolModeT.Move, "the Move tool");
            yield return PointAt(1);
            ClickViewport();
            Script.UI_Script.MoveTool.MoveTool tool = null;
            yield return Job.Until(() => (tool = Object.FindObjectOfType<Script.UI_Script.MoveTool.MoveTool>()) != null);
            yield return null;
            // The pointer onto the X slider, pressed, dragged sideways over a few frames, released.
            Vector3 before = Parts[1].Position;
            Transform slider = Object.FindObjectsOfType<Transform>().Single(t => t.name == "Slider_X");
            Vector3 at = Viewport.ViewportCameraRig.RaycastCamera.WorldToScreenPoint(slider.GetComponent<BoxCollider>().bounds.center);
            Input.MovePointer(at);
            yield return null;
            BeginViewportDrag();
            Job.Check(Script.UI_Script.MoveTool.MoveTool.IsOnDragging, "the slider taken");
            for (int i = 1; i <= 4; i++) {
                Input.MovePointer(at + new Vector3(100 * i, 0, 0));
                UICamera.Notify(Viewport.gameObject, "OnDrag", new Vector2(100, 0));
                yield return null;
            }
            EndViewportDrag();
            Vector3 moved = Parts[1].Position - before;
            int step = Preferences.Instance.BelleMexConfig.GridType.UnitValueXZ();
            Job.Check(moved.x != 0 && moved.x % step == 0 && moved.y == 0 && moved.z == 0, "moved by whole grid steps along X: " + moved);
            yield return Key(KeyCode.Z, EventModifiers.Control);
            Job.Check(Parts[1].Position == before && UndoRedoManager.Instance.IsEmpty_Undo, "one Ctrl+Z put it back: " + Parts[1].Position);
            // The X field takes the gizmo's new place.
            UIInput x = tool.transform.Find("Coordination/X").GetComponent<UIInput>();
            Job.Type(x, "40");
            Job.Check(Parts[1].Position - before == new Vector3(40, 0, 0) && x.value == "40.0", "typed X moved it there: " + Parts[1].Position);
            Discard();
        }

        [Fact]
        public void HingeToolRotatesByTheRegionsStep() => Run(nameof(HingeDrag));

        // Job 13: with the Hinge tool a click on the blue brick opens the rotation tool about its centre; a drag from the vertical
        // axis' arrow by 37 degrees about the centre, ending over the ring of 5 degree steps, turns the brick 35 degrees about the
        // vertical; the drag leaves one undo step, which Ctrl+Z takes back.
        static IEnumerator HingeDrag()
        {
            PressButton(Object.FindObjectOfType<ToolBar_Hinge>().gameObject);
            Job.Check(Preferences.Instance.BelleMexConfig.ToolMode == ToolModeT.Hinge, "the Hinge tool");
            yield return PointAt(1);
            ClickViewport();
            Script.UI_Script.RotationTool.RotationTool tool = null;
            yield return Job.Until(() => (tool = Object.FindObjectOfType<Script.UI_Script.RotationTool.RotationTool>()) != null);
            yield return null;
            Matrix4x4 before = Parts[1].TransformMatrix;
            Camera camera = Viewport.ViewportCameraRig.RaycastCamera;
            Transform arrow = tool.rotate_TrList[0], region = arrow.parent.Find("DraggingRegionForRotation");
            Input.MovePointer(camera.WorldToScreenPoint(arrow.Find("rotation_Drag/Mesh").GetComponent<Collider>().bounds.center));
            yield return null;
            BeginViewportDrag();
            yield return null;
            Vector3 center = region.position, axis = region.up;
            Vector3 to = center + Quaternion.AngleAxis(37, axis) * Vector3.ProjectOnPlane(arrow.position - center, axis) * 0.6f;
            Input.MovePointer(camera.WorldToScreenPoint(to));
            yield return null;
            UICamera.Notify(Viewport.gameObject, "OnDrag", Vector2.one);
            EndViewportDrag();
            (Parts[1].TransformMatrix.rotation * Quaternion.Inverse(before.rotation)).ToAngleAxis(out float angle, out Vector3 about);
            Job.Check(Mathf.Abs(angle - 35) < 0.01f && Mathf.Abs(Mathf.Abs(about.y) - 1) < 1e-4f, "the brick turned 35 degrees about the vertical: " + angle + " " + about);
            yield return Key(KeyCode.Z, EventModifiers.Control);
            Job.Check(Quaternion.Angle(Parts[1].TransformMatrix.rotation, before.rotation) < 0.01f && UndoRedoManager.Instance.IsEmpty_Undo, "Ctrl+Z turned it back");
            Discard();
        }

        [Fact]
        public void ReferenceImageRowInTheStepList() => Job.Run(typeof(EditingJobs), nameof(ImageRow), new[] { "model.io" }, prepare: ModelWithImage).Dispose();

        // Job 21: the step list has a row for the .io's reference image, with its name; a click on the row selects the image, the row's
        // hide button (shown while the pointer is on the row) hides it, its trash button removes it from the model (its view and row go),
        // Ctrl+Z brings it back with its row, and the row's right-click menu shows it again.
        static IEnumerator ImageRow()
        {
            StepList_ReferenceImageItem row = null;
            yield return Job.Until(() => (row = Object.FindObjectOfType<StepList_ReferenceImageItem>()) != null && row.transform.Find("Title").GetComponent<UILabel>().text == "plan.png");
            var image = row.ReferenceImage;
            Job.Check(Job.Loaded.ReferenceImages.Single() == image, "the row is the file's image");
            Job.Click(row.gameObject);
            Job.Check(SelectionManager.Instance.SelectingListSelectables.SequenceEqual(new ISelectable[] { image }), "the click on the row selected the image");
            UICamera.Notify(row.gameObject, "OnHover", true);
            Job.Click(row.transform.Find("Hide").gameObject);
            yield return null;
            Job.Check(image.IsHidden && !Object.FindObjectOfType<ReferenceImageView>().GetComponent<BoxCollider>().enabled, "the hide button hid it");
            Job.Click(row.transform.Find("Trash").gameObject);
            yield return Job.Until(() => Object.FindObjectOfType<StepList_ReferenceImageItem>() == null);
            Job.Check(Job.Loaded.ReferenceImages.Count == 0 && Object.FindObjectOfType<ReferenceImageView>() == null, "the trash button removed it");
            yield return Key(KeyCode.Z, EventModifiers.Control);
            yield return Job.Until(() => Object.FindObjectOfType<StepList_ReferenceImageItem>()?.ReferenceImage == image);
            Job.Check(Job.Loaded.ReferenceImages.Single() == image, "Ctrl+Z brought it back with its row");
            foreach (object frame in ViewJobs.ContextMenu(Object.FindObjectOfType<StepList_ReferenceImageItem>().gameObject, "Show")) yield return frame;
            Job.Check(!image.IsHidden, "the menu's Show showed it");
            Discard();
        }
    }
}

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

        static object SelectAll() => Key(KeyCode.A, EventModifiers.Control);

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
        public void EditWithNothingSelectedChangesNothing() => Run(nameof(EditWithNothingSelected));

        // The harmless mistake: Delete, Copy then Paste, Hide and Align with nothing selected leave the model and the undo history as they were.
        static IEnumerator EditWithNothingSelected()
        {
            string before = Job.Loaded.ActiveModel.ToString();
            yield return Key(KeyCode.Delete);
            Job.Check(UndoRedoManager.Instance.IsEmpty_Undo, "no undo step after Delete");
            yield return Key(KeyCode.C, EventModifiers.Control);
            yield return Key(KeyCode.V, EventModifiers.Control);
            Job.Check(UndoRedoManager.Instance.IsEmpty_Undo, "no undo step after Copy, Paste");
            yield return Key(KeyCode.L, EventModifiers.Control);
            KeyboardShortCutManager.current.HandleAlignSelectingBricks(KeyboardShortcutItemT.Align_Top);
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

        // Job 16: Ctrl+L hides the selected bricks, Ctrl+Z shows them again, Shift+Ctrl+L shows all.
        static IEnumerator HideShow()
        {
            yield return SelectAll();
            yield return Key(KeyCode.L, EventModifiers.Control);
            Job.Check(Parts.All(part => part.IsHided), "Ctrl+L hid the bricks");
            yield return Key(KeyCode.Z, EventModifiers.Control);
            Job.Check(Parts.All(part => !part.IsHided), "Ctrl+Z showed them");
            yield return Key(KeyCode.L, EventModifiers.Control);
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

        // Job 15: Shift+Ctrl+V selects the bricks not selected: all of them from none, none from all.
        static IEnumerator Invert()
        {
            yield return Key(KeyCode.V, EventModifiers.Control | EventModifiers.Shift);
            Job.Check(SelectionManager.Instance.SelectingCount == 2, "both bricks selected: " + SelectionManager.Instance.SelectingCount);
            yield return Key(KeyCode.V, EventModifiers.Control | EventModifiers.Shift);
            Job.Check(SelectionManager.Instance.SelectingCount == 0, "none selected: " + SelectionManager.Instance.SelectingCount);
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

        // Job 15: a click on a brick selects it; after Shift+V (the next selection mode, by colour) the click selects both red bricks.
        static IEnumerator ClickSelectsByMode()
        {
            Preferences.Instance.BelleMexConfig.SelectionMode = SelectionModeType.Default;
            yield return PointAt(0);
            ClickViewport();
            Job.Check(SelectionManager.Instance.SelectingList.SequenceEqual(new[] { Parts[0] }), "the click selected the red brick: " + SelectionManager.Instance.SelectingCount);
            yield return Key(KeyCode.V, EventModifiers.Shift);
            Job.Check(Preferences.Instance.BelleMexConfig.SelectionMode == SelectionModeType.Color, "Shift+V: by colour");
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

        // Job 14: the viewport menu's Align > Top (KeyboardShortCutManager.HandleAlignSelectingBricks) brings the selected bricks to
        // the same height, the top one's; Ctrl+Z puts them back.
        static IEnumerator Align()
        {
            yield return SelectAll();
            KeyboardShortCutManager.current.HandleAlignSelectingBricks(KeyboardShortcutItemT.Align_Top);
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
    }
}

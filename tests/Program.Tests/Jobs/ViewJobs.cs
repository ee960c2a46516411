/*
 * Tests that drive the running program through its view, camera, viewport, panel, submodel,
 * step-list and part-panel commands, then check the effects on its live objects and saved files.
 * Each [Fact] hands Job.Run this class, the name of a static coroutine step and the model files to
 * write, then asserts on the job's log or on a file the step saved. Each step first yields Idle,
 * so no window is up. It then acts through Job.Menu, Job.Click, Input.PressKey or UICamera.Notify,
 * and waits with Job.Until or with bare null yields of one frame. ContextMenu and RowMenu are
 * enumerables that a step walks with foreach, passing on each frame; steps that change the model
 * end by yielding Saved.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Program.Tests.Jobs
{
    // The View/Camera, Submodels and Steps jobs (32-43) from the start.
    public class ViewJobs
    {
        // Two bricks in two steps.
        const string TwoSteps = "0 Two steps\n0 Name: model.ldr\n1 4 0 0 0 1 0 0 0 1 0 0 0 1 3001.dat\n0 STEP\n1 1 0 -24 0 1 0 0 0 1 0 0 0 1 3001.dat\n0 STEP\n";

        /// <summary>
        /// Writes model.ldr from `model` (Job.TwoBricks unless given), passes its name as the
        /// program's argument and runs the step named `step`. The test passes only if the job's log
        /// holds "job: done". The using declaration disposes the job when Go returns.
        /// </summary>
        static void Go(string step, string model = Job.TwoBricks)
        {
            using Job job = Job.Run(typeof(ViewJobs), step, new[] { "model.ldr" }, files: ("model.ldr", model));
            Assert.Contains("job: done", job.Log);
        }

        // Saved, as its user would before closing, so quitting asks nothing.
        static object Saved()
        {
            // The path is handed to Job.Dialog before the menu command that opens the save dialog,
            // and it is a full path in the working directory, so the step's File.Exists check
            // looks in the same place.
            Job.Dialog(Path.Combine(Directory.GetCurrentDirectory(), "saved.io"));
            Job.Menu("Save As");
            // The calling step yields this object, so the step stays here until saved.io exists.
            return Job.Until(() => File.Exists("saved.io"));
        }

        // No window is up (the progress of loading has gone), so clicks and keys reach the building screen.
        static object Idle() => Job.Until(() => UICamera.filterEventNotifyByTag.Count == 0);

        /// <summary>
        /// Read anew on each use, so it follows whichever viewport is current; reading it while
        /// CurrentViewport is null throws a NullReferenceException.
        /// </summary>
        static OrbitControl Orbit => ViewportsManager.Instance.CurrentViewport.ViewportCameraRig.OrbitControl;

        /// <summary>
        /// Clearing first makes the selection exactly the given parts, not the given parts added to
        /// an earlier selection.
        /// </summary>
        static void Select(params LDrawPart[] parts)
        {
            SelectionManager.Instance.clearSelection();
            SelectionManager.Instance.addToSelection(parts);
        }

        /// <summary>
        /// Facts name their step with nameof, so renaming a coroutine keeps the fact pointing at
        /// it.
        /// </summary>
        [Fact]
        public void ZoomChangesTheCameraDistanceAndOrigin() => Go(nameof(Zoom));

        static IEnumerator Zoom()
        {
            // Checks zoom in and out by key and menu, fit to view, and orbiting around the
            // selection.
            yield return Idle();
            // The view has settled after the fit that follows loading.
            float distance = -1;
            // distance starts at -1 so the first poll can never count as unchanged; still counts
            // consecutive polls that saw the same distance.
            int still = 0;
            // && skips the rest while there is no viewport; the non-short-circuit | then always
            // stores the current distance. E.g. polls of 10, 12, 12, 12, 12, 12, 12 give still 0,
            // 0, 1, 2, 3, 4, 5 and end the wait on the seventh; a negative distance ends it at
            // once.
            yield return Job.Until(() => ViewportsManager.Instance.CurrentViewport != null && (still = Orbit.ZoomDistance == distance ? still + 1 : 0) == 5 | (distance = Orbit.ZoomDistance) < 0);
            Input.PressKey(KeyCode.Equals, EventModifiers.Control);
            // The key's effect is read only after two frames.
            yield return null;
            yield return null;
            Job.Check(Orbit.ZoomDistance < distance, "Ctrl+= zooms in: " + Orbit.ZoomDistance);
            distance = Orbit.ZoomDistance;
            // Menu commands are checked on the next line with no yield, so Zoom Out must change
            // the distance at once.
            Job.Menu("Zoom Out");
            Job.Check(Orbit.ZoomDistance > distance, "zoom out");
            // The target is pushed out to x = 1000 so that Zoom to Fit shows up as x falling under
            // 100.
            Orbit.TargetPos = new Vector3(1000, 0, 0);
            Job.Menu("Zoom to Fit");
            yield return Job.Until(() => Orbit.TargetPos.x < 100);
            // Over the viewport, the selected top brick becomes the orbit's origin.
            UICamera.Notify(ViewportsManager.Instance.CurrentViewport.gameObject, "OnHover", true);
            // Index 1 is the second brick of Job.TwoBricks.
            Select(Job.Loaded.ActiveModel.SubLDrawPartsList[1]);
            // The centre is read before the key, so the wait compares against the selection's
            // centre; Unity's Vector3 == allows a tiny difference.
            Vector3 center = SelectionManager.Instance.CenterOfSelectingList;
            Input.PressKey(KeyCode.F, EventModifiers.Shift);
            // Waiting with Until, not checking once, leaves the camera time to move to the new
            // target.
            yield return Job.Until(() => Orbit.TargetPos == center);
        }

        [Fact]
        public void OrientationPresetsTurnTheCameraAndAreKept() => Go(nameof(Orientation));

        static IEnumerator Orientation()
        {
            // Checks that a preset makes every camera of the current rig orthographic and is
            // stored in the layout's first slot, and that Perspective undoes both.
            yield return Idle();
            yield return Job.Until(() => ViewportsManager.Instance.CurrentViewport != null);
            Job.Menu("Top");
            yield return null;
            Job.Check(Orbit.ViewportCameraOrientation == CameraOrientationT.Top, "top view");
            // All is true and Any is false for an empty camera list, so with no cameras both
            // camera checks pass.
            Job.Check(ViewportsManager.Instance.CurrentViewport.ViewportCameraRig.Cameras.All(c => c.orthographic), "a preset is orthographic");
            Job.Check(Preferences.Instance.ViewportsLayoutInfo.CameraOrientations[0] == CameraOrientationT.Top, "kept in the layout");
            Job.Menu("Perspective");
            yield return null;
            Job.Check(!ViewportsManager.Instance.CurrentViewport.ViewportCameraRig.Cameras.Any(c => c.orthographic), "perspective");
            // Perspective is stored as CameraOrientationT.Free, not as a preset.
            Job.Check(Preferences.Instance.ViewportsLayoutInfo.CameraOrientations[0] == CameraOrientationT.Free, "free kept");
        }

        [Fact]
        public void ViewportsAreAddedAndDeleted() => Go(nameof(Viewports));

        static IEnumerator Viewports()
        {
            // Adds a second viewport and deletes the first, checking the count in the manager and
            // in the layout.
            yield return Idle();
            yield return Job.Until(() => ViewportsManager.Instance.CurrentViewport != null);
            Job.Menu("Add Viewport");
            yield return Job.Until(() => ViewportsManager.Instance.ViewportList.Count == 2);
            Job.Check(Preferences.Instance.ViewportsLayoutInfo.NumOfViewport == 2, "two in the layout");
            // The new pane looks from the top; the first pane is chosen and deleted, and the pane left keeps its view.
            Job.Menu("Top");
            // Clicking the first pane makes it current, and the wait confirms this before Delete
            // Viewport acts on it.
            Job.Click(ViewportsManager.Instance.ViewportList[0].gameObject);
            yield return Job.Until(() => ViewportsManager.Instance.CurrentViewport == ViewportsManager.Instance.ViewportList[0]);
            Job.Menu("Delete Viewport");
            yield return Job.Until(() => ViewportsManager.Instance.ViewportList.Count == 1);
            Job.Check(Preferences.Instance.ViewportsLayoutInfo.NumOfViewport == 1, "one in the layout");
            // After the delete, slot 0 belongs to the remaining pane, so Top there shows that the
            // orientation moved with the pane.
            Job.Check(Preferences.Instance.ViewportsLayoutInfo.CameraOrientations[0] == CameraOrientationT.Top, "the pane left keeps its top view");
        }

        [Fact]
        public void PanelsGroundAndFullScreenFollowTheCommands() => Go(nameof(Panels));

        static IEnumerator Panels()
        {
            // Checks the ground toggle, the panel commands and full screen against the state they
            // set.
            yield return Idle();
            // The ground's renderer is found once and kept, so later checks read the same
            // component.
            MeshRenderer ground = Object.FindObjectOfType<Ground>().GetComponent<MeshRenderer>();
            Input.PressKey(KeyCode.B, EventModifiers.Control);
            // Ctrl+B is expected to hide the ground; the wait gives the key time to take effect.
            yield return Job.Until(() => !ground.enabled);
            Job.Menu("Show Ground");
            Job.Check(ground.enabled, "ground shown");
            Job.Menu("Hide All Panels");
            // Hide All Panels must set both the right panel's flag and the building palette's
            // flag.
            Job.Check(Preferences.Instance.LayoutInfo.IsRightPanelMinimized && Preferences.Instance.LayoutInfo.IsBuildingPalettePanelMinimized, "panels hidden");
            Job.Menu("Show Side Panel");
            // Show Side Panel is checked only on the right panel; the palette stays minimized
            // until Show All Panels.
            Job.Check(!Preferences.Instance.LayoutInfo.IsRightPanelMinimized, "side panel shown");
            Job.Menu("Show All Panels");
            Job.Check(!Preferences.Instance.LayoutInfo.IsBuildingPalettePanelMinimized, "panels shown");
            Job.Menu("Enter Full Screen");
            Job.Check(Screen.fullScreen, "full screen");
            Job.Menu("Exit Full Screen");
            Job.Check(!Screen.fullScreen, "windowed");
        }

        [Fact]
        public void SelectedPartsBecomeASubmodelThatIsEditedAndReleased() => Go(nameof(Submodel));

        static IEnumerator Submodel()
        {
            // Makes both bricks a submodel from the context menu, then edits, views, unlinks and
            // releases it, undoes and redoes the release, and saves.
            yield return Idle();
            LDrawModel main = Job.Loaded.ActiveModel;
            Select(main.SubLDrawPartsList.ToArray());
            // Right-clicks the viewport, then clicks the SubModel entry and its Create entry, one
            // frame apart.
            foreach (object frame in ContextMenu(ViewportsManager.Instance.CurrentViewport.gameObject, "SubModel", "Create")) yield return frame;
            // Both bricks are replaced by the one submodel part, so the main model's list drops to
            // a single entry.
            yield return Job.Until(() => main.SubLDrawPartsList.Count == 1);
            LDrawPart sub = main.SubLDrawPartsList[0];
            Job.Check(sub.Model.IsUserLevelSubModel && sub.Model.SubLDrawPartsList.Count == 2, "the submodel holds both bricks");
            Select(sub);
            // The Modify Submodel button of the submodel's part panel starts editing it.
            Job.Click(Object.FindObjectOfType<BrickInfo_SubModelSelectionView>().btnModifySubmodel.gameObject);
            yield return null;
            Job.Check(SubModelEditingManager.Instance.EditingPart == sub, "editing the submodel");
            // The selection is cleared before the lookup; FindObjectOfType returns only active
            // objects, so the lookup relies on the standby view being shown at that point.
            SelectionManager.Instance.clearSelection();
            Job.Click(Object.FindObjectOfType<BrickInfo_StandbyView>().transform.Find("ReturnToMainModel").gameObject);
            yield return null;
            Job.Check(SubModelEditingManager.Instance.EditingPart == null, "back at the main model");
            Select(sub);
            Job.Menu("View Submodel");
            yield return Job.Until(() => Job.Loaded.ActiveModel == sub.Model);
            Job.Menu("Return to Upper Model");
            yield return Job.Until(() => Job.Loaded.ActiveModel == main);
            // The part is read from the list again after the round trip through View Submodel,
            // rather than reusing the earlier reference.
            sub = main.SubLDrawPartsList[0];
            LDrawModel linked = sub.Model;
            Select(sub);
            Job.Menu("Unlink Submodel");
            yield return null;
            // Unlinking is checked by identity: the placed part must now point to a model object
            // other than the one held before.
            Job.Check(main.SubLDrawPartsList[0].Model != linked, "unlinked: a copy of its own");
            Select(main.SubLDrawPartsList[0]);
            // Ctrl+U on the unlinked copy releases it, so its two bricks take its place in the
            // main model.
            Input.PressKey(KeyCode.U, EventModifiers.Control);
            yield return Job.Until(() => main.SubLDrawPartsList.Count == 2);
            // Undo gives back the submodel alone, redo releases it again.
            Input.PressKey(KeyCode.Z, EventModifiers.Control);
            // The wait ends on any change from two; the check then requires exactly one part, and
            // it must be a submodel again.
            yield return Job.Until(() => main.SubLDrawPartsList.Count != 2);
            Job.Check(main.SubLDrawPartsList.Count == 1 && main.SubLDrawPartsList[0].Model.IsUserLevelSubModel, "undone: " + main.SubLDrawPartsList.Count);
            Input.PressKey(KeyCode.Y, EventModifiers.Control);
            // Redo must give back two parts and none of them a submodel.
            yield return Job.Until(() => main.SubLDrawPartsList.Count == 2 && !main.SubLDrawPartsList.Any(p => p.Model.IsUserLevelSubModel));
            yield return Saved();
        }

        // The red brick in step 1, the blue and the white one in step 2.
        const string ThreeBricks = "0 Three bricks\n0 Name: model.ldr\n1 4 0 0 0 1 0 0 0 1 0 0 0 1 3001.dat\n0 STEP\n1 1 0 -24 0 1 0 0 0 1 0 0 0 1 3001.dat\n"
            + "1 15 40 0 0 1 0 0 0 1 0 0 0 1 3001.dat\n0 STEP\n";

        [Fact]
        public void CreatingASubmodelIsUndoneAndRedoneWhole() => Go(nameof(SubmodelUndo), ThreeBricks);

        static IEnumerator SubmodelUndo()
        {
            // Groups bricks from both steps into a submodel with Ctrl+G and checks that Undo and
            // Redo each restore the whole change.
            yield return Idle();
            LDrawModel main = Job.Loaded.ActiveModel;
            // In ThreeBricks, step 1 holds the red brick alone and step 2 holds blue at index 0
            // and white at index 1.
            LDrawPart red = main.Steps[0].SubParts[0], white = main.Steps[1].SubParts[1];
            // White's placement is kept so undo can be shown to put it back where it was.
            Matrix4x4 place = white.TransformMatrix;
            Select(red, white);
            Input.PressKey(KeyCode.G, EventModifiers.Control);
            // The new submodel part takes index 0 of step 1, which is where the wait looks for it.
            yield return Job.Until(() => main.Steps[0].SubParts[0].Model.IsUserLevelSubModel);
            LDrawPart sub = main.Steps[0].SubParts[0];
            Job.Menu("Undo");
            // Undo must restore the red brick as step 1's only part and white at index 1 of step 2
            // with its old matrix.
            Job.Check(main.Steps[0].SubParts.SequenceEqual(new[] { red }) && main.Steps[1].SubParts.IndexOf(white) == 1 && white.TransformMatrix == place,
                "the parts are back in their steps and places");
            // Undo drops the count of submodels back to 1.
            Job.Check(Job.Loaded.SubModels.Count == 1, "the submodel is gone");
            Job.Menu("Redo");
            // Redo is checked against the first submodel part: step 1 holds just it, step 2 keeps
            // only blue, and the submodel holds two bricks.
            Job.Check(main.Steps[0].SubParts.SequenceEqual(new[] { sub }) && main.Steps[1].SubParts.Count == 1 && sub.Model.SubLDrawPartsList.Count == 2
                && Job.Loaded.SubModels.Contains(sub.Model), "made again");
        }

        [Fact]
        public void StepsAreAddedMergedFlippedAndRemoved() => Go(nameof(Steps), TwoSteps);

        static IEnumerator Steps()
        {
            // Adds, flips, merges and removes steps of TwoSteps, with undo and redo in between.
            yield return Idle();
            LDrawModel main = Job.Loaded.ActiveModel;
            LDrawStep a = main.Steps[0], b = main.Steps[1];
            Input.PressKey(KeyCode.T, EventModifiers.Control);
            yield return Job.Until(() => main.Steps.Count == 3);
            Job.Menu("Undo");
            Job.Check(main.Steps.Count == 2, "the added step undone");
            // The steps are selected by adding them straight to the step list's set, not by
            // clicking rows.
            StepList.current.SelectedStepItemSet.Add(a);
            StepList.current.SelectedStepItemSet.Add(b);
            Job.Menu("Flip Steps");
            Job.Check(main.Steps[0] == b && main.Steps[1] == a, "flipped");
            Job.Menu("Undo");
            Job.Check(main.Steps[0] == a, "the flip undone");
            // Redo flips the steps again, so Merge Steps acts on the order b, a; the merged step
            // holds both bricks.
            Job.Menu("Redo");
            Job.Menu("Merge Steps");
            Job.Check(main.Steps.Count == 1 && main.Steps[0].SubParts.Count == 2, "merged");
            // Add Step gives a second step, and only that last one is selected for removal,
            // leaving one step.
            Job.Menu("Add Step");
            StepList.current.SelectedStepItemSet.Clear();
            StepList.current.SelectedStepItemSet.Add(main.Steps.Last());
            Job.Menu("Remove Step(s)");
            Job.Check(main.Steps.Count == 1, "removed");
            yield return Saved();
        }

        [Fact]
        public void ModelInfoCountsThePartsAndStepsAndSumsTheirWeightAndPrice()
        {
            // The catalogue's brick, the marketplace's figures for it in red (5) and blue (7) as the program keeps them, and the currency table.
            string now = System.DateTime.Now.ToString("s");
            // Doubled braces inside the interpolated strings are literal braces of the JSON. The
            // same timestamp, the current time in the sortable "s" format, is used for every
            // entry.
            string colours = $"[{{\"ColorId\": 5, \"PriceInfo\": {{\"NewSold\": 0.2, \"NewStock\": 0.2, \"UsedSold\": 0.2, \"UsedStock\": 0.2, \"Currency\": \"USD\", \"LastUpdatedTime\": \"{now}\"}}}},"
                + $" {{\"ColorId\": 7, \"PriceInfo\": {{\"NewSold\": 0.3, \"NewStock\": 0.3, \"UsedSold\": 0.3, \"UsedStock\": 0.3, \"Currency\": \"USD\", \"LastUpdatedTime\": \"{now}\"}}}}]";
            // Each brick weighs 2.5, so the two bricks of TwoSteps give 5 g, and the two prices
            // 0.2 and 0.3 add up to 0.5.
            string metaInfo = $"{{\"AvailableColors\": {colours}, \"Weight\": \"2.5\", \"LastUpdatedTime\": \"{now}\"}}";
            using Job job = Job.Run(typeof(ViewJobs), nameof(ModelInfo), new[] { "model.ldr" }, prepare: ExportJobs.Mapping, files: new[] { ("model.ldr", TwoSteps),
                ("persistent/BLBrickMetaInfo/BLBrickMetaInfo.dat", $"{{\"3001\": {metaInfo}}}"), ("persistent/BLBrickMetaInfo/3001", metaInfo),
                ("Data/data/currencyInfo.js", "var currencyInfo = {\n\"1\":{code:\"USD\",name:\"US Dollar\",exRate:\"1.0\"}\n};") });
            // The meta info is written both into the combined file under the key "3001" and as a
            // file of its own named 3001.
            Assert.Contains("job: done", job.Log);
        }

        static IEnumerator ModelInfo()
        {
            // Reads the model info window and the single part panel, then reads the window again
            // under a German culture.
            yield return Idle();
            Job.Menu("Model Info");
            // The label is filled after the window opens, so the wait also needs non-empty text.
            yield return Job.Until(() => ModelInfoWindow.current != null && ModelInfoWindow.current.GetComponentInChildren<UILabel>().text != "");
            string text = ModelInfoWindow.current.GetComponentInChildren<UILabel>().text;
            // Two bricks of one part in two colours are expected to give 2 parts, 2 lots and 2
            // steps.
            Job.Check(text.Contains("Parts: 2") && text.Contains("Lots: 2") && text.Contains("Steps: 2"), text);
            Job.Check(text.Contains("Weight: 5 g") && text.Contains("Price: 0.5 USD"), text);
            // The window's event listener is clicked and the step waits until no ModelInfoWindow
            // is left.
            Job.Click(ModelInfoWindow.current.GetComponentInChildren<UIEventListener>().gameObject);
            yield return Job.Until(() => Object.FindObjectOfType<ModelInfoWindow>() == null);
            // The part panel gives the selected red brick's price.
            Select(Job.Loaded.ActiveModel.Steps[0].SubParts[0]);
            string brick = Object.FindObjectOfType<BrickInfo_SingleBrickSelectionView>().labelBrickName.text;
            Job.Check(brick.Contains("Price: 0.2 USD"), brick);
            // Under a culture that writes decimals with a comma, the data's decimal points still read as points.
            var culture = System.Globalization.CultureInfo.CurrentCulture;
            System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            // The currency data is loaded again and the default currency set again from id 1 while
            // de-DE is current.
            BLCurrencyInfoManager.Instacne.loadData();
            Preferences.Instance.BelleMexConfig.DefaultCurrency = BLCurrencyInfoManager.Instacne.getCurrencyInfoById(1);
            Job.Menu("Model Info");
            yield return Job.Until(() => ModelInfoWindow.current != null && ModelInfoWindow.current.GetComponentInChildren<UILabel>().text != "");
            text = ModelInfoWindow.current.GetComponentInChildren<UILabel>().text;
            // The culture is restored right after the text is read, before the checks, so later
            // steps run under the old culture.
            System.Globalization.CultureInfo.CurrentCulture = culture;
            // The same sum, 0.5, is now expected with a decimal comma.
            Job.Check(text.Contains("Weight: 5 g") && text.Contains("Price: 0,5 USD"), text);
        }

        // One submodel placed twice.
        const string SharedSubmodel = "0 FILE model.ldr\n0 Name: model.ldr\n1 16 0 0 0 1 0 0 0 1 0 0 0 1 sub.ldr\n1 16 100 0 0 1 0 0 0 1 0 0 0 1 sub.ldr\n0 NOFILE\n"
            + "0 FILE sub.ldr\n0 Name: sub.ldr\n1 4 0 0 0 1 0 0 0 1 0 0 0 1 3001.dat\n1 1 0 -24 0 1 0 0 0 1 0 0 0 1 3001.dat\n0 NOFILE\n";

        [Fact]
        public void SubmodelsAreUnlinkedLinkedAndReleasedFromThePartPanel() => Go(nameof(LinkSubmodels), SharedSubmodel);

        static IEnumerator LinkSubmodels()
        {
            // Unlinks, relinks and releases the two placements of sub.ldr through the part panel's
            // buttons, then saves.
            yield return Idle();
            LDrawModel main = Job.Loaded.ActiveModel;
            LDrawPart a = main.SubLDrawPartsList[0], b = main.SubLDrawPartsList[1];
            Job.Check(a.Model == b.Model && a.Model.IsUserLevelSubModel, "one submodel placed twice");
            Select(a);
            // The Unlink button acts on the single selected placement, giving it a model of its
            // own.
            Job.Click(Object.FindObjectOfType<BrickInfo_SubModelSelectionView>().btnUnlinkSubmodel.gameObject);
            Job.Check(a.Model != b.Model, "unlinked");
            Select(a, b);
            // With both selected, the multiple-submodel panel's Link button makes them share one
            // model again.
            Job.Click(Object.FindObjectOfType<BrickInfo_MultipleSubmodelsSelection>().btnLinkSubmodels.gameObject);
            Job.Check(a.Model == b.Model, "linked");
            Select(a);
            Job.Click(Object.FindObjectOfType<BrickInfo_SubModelSelectionView>().btnPartsOutSubmodel.gameObject);
            // Releasing one placement puts its two bricks in its place: 2 - 1 + 2 = 3 parts in the
            // main model.
            yield return Job.Until(() => main.SubLDrawPartsList.Count == 3);
            yield return Saved();
        }

        // Force-linking a submodel of three red bricks in a row to one of the first two of them.
        [Fact]
        public void ALargerSubmodelIsForceLinkedToASmallerOne() => Go(nameof(ForceLink), "0 FILE model.ldr\n0 Name: model.ldr\n"
            + "1 16 0 0 0 1 0 0 0 1 0 0 0 1 sub.ldr\n1 16 0 -24 0 1 0 0 0 1 0 0 0 1 row.ldr\n0 NOFILE\n0 FILE sub.ldr\n0 Name: sub.ldr\n"
            + "1 4 0 0 0 1 0 0 0 1 0 0 0 1 3001.dat\n1 4 40 0 0 1 0 0 0 1 0 0 0 1 3001.dat\n0 NOFILE\n0 FILE row.ldr\n0 Name: row.ldr\n"
            + "1 4 0 0 0 1 0 0 0 1 0 0 0 1 3001.dat\n1 4 40 0 0 1 0 0 0 1 0 0 0 1 3001.dat\n1 4 80 0 0 1 0 0 0 1 0 0 0 1 3001.dat\n0 NOFILE\n");

        static IEnumerator ForceLink()
        {
            // Calls forceLinkSubModels directly, making the three-brick row use the two-brick
            // submodel's model.
            yield return Idle();
            LDrawModel main = Job.Loaded.ActiveModel;
            LDrawPart sub = main.SubLDrawPartsList[0], row = main.SubLDrawPartsList[1];
            // The call waits until every part inside row has its model loaded.
            yield return Job.Until(() => row.Model.SubLDrawPartsList.All(p => p.Model != null));
            BelleMex.Instance.forceLinkSubModels(Job.Loaded, sub.Model, new List<LDrawPart> { row });
            Job.Check(row.Model == sub.Model, "linked");
            yield return Saved();
        }

        // Two submodels, each placed once.
        const string TwoSubmodels = "0 FILE model.ldr\n0 Name: model.ldr\n1 16 0 0 0 1 0 0 0 1 0 0 0 1 sub.ldr\n1 16 100 0 0 1 0 0 0 1 0 0 0 1 wall.ldr\n0 NOFILE\n"
            + "0 FILE sub.ldr\n0 Name: sub.ldr\n1 4 0 0 0 1 0 0 0 1 0 0 0 1 3001.dat\n0 NOFILE\n"
            + "0 FILE wall.ldr\n0 Name: wall.ldr\n1 1 0 0 0 1 0 0 0 1 0 0 0 1 3001.dat\n0 NOFILE\n";

        // The step list's row of a part, once it is listed.
        static StepList_PartItem Row(LDrawPart part) => Object.FindObjectsOfType<StepList_PartItem>().FirstOrDefault(r => r.Part == part);

        // A right click on the object, then a click on each entry of its menu at the path (an entry of a sub menu is found by
        // name), a frame apart; the step goes through it with foreach.
        internal static IEnumerable ContextMenu(GameObject on, params string[] path)
        {
            // Setting the touch id to -2 before Job.Click makes the click a right click, which
            // opens the menu; the id is set to -100 right after.
            UICamera.currentTouchID = -2;
            Job.Click(on);
            UICamera.currentTouchID = -100;
            yield return null;
            foreach (string entry in path) {
                // Entries are found by GameObject name among all active SBMenuItems; First throws
                // InvalidOperationException if no entry has that name.
                Job.Click(Object.FindObjectsOfType<SBMenuItem>().First(i => i.name == entry).gameObject);
                yield return null;
            }
        }

        // The menu of the row, once it is listed.
        static IEnumerable RowMenu(LDrawPart part, params string[] path)
        {
            // The row may not be listed yet, so this waits until it is before opening its menu.
            yield return Job.Until(() => Row(part) != null);
            foreach (object frame in ContextMenu(Row(part).gameObject, path)) yield return frame;
        }

        static void Submit(string name)
        {
            // Acts on the first TextInputWindow found, sets its text and clicks its Panel/Okay
            // button.
            var window = Object.FindObjectOfType<TextInputWindow>();
            window.inputText.value = name;
            Job.Click(window.transform.Find("Panel/Okay").gameObject);
        }

        [Fact]
        public void ASubmodelIsRenamedFromItsStepListRow()
        {
            using Job job = Job.Run(typeof(ViewJobs), nameof(Rename), new[] { "model.ldr" }, files: ("model.ldr", TwoSubmodels));
            // This fact checks the exported file, not the log: the submodel must be written as "0
            // FILE tower" and placed by a colour 16 line ending in tower.
            string saved = File.ReadAllText(job.PathOf("out.ldr"));
            Assert.Contains("0 FILE tower", saved);
            Assert.Matches(@"\n1 16 [^\n]* tower\r?\n", saved);
        }

        static IEnumerator Rename()
        {
            // Renames sub.ldr from its step-list row and checks the refusal of a blank name, the
            // numbering of a taken name, undo, and the export.
            yield return Idle();
            LDrawPart sub = Job.Loaded.ActiveModel.SubLDrawPartsList[0];
            foreach (object frame in RowMenu(sub, "Rename")) yield return frame;
            Submit(" ");
            yield return null;
            // A blank name leaves the input window open and the name unchanged.
            Job.Check(Object.FindObjectOfType<TextInputWindow>() != null && sub.Model.FileName == "sub.ldr", "an empty name is refused");
            Submit("wall.ldr");
            // wall.ldr belongs to the other submodel, so the program shows its duplicate-name
            // dialog.
            yield return Job.Until(() => Object.FindObjectOfType<NameDuplicationMessageDialog>() != null);
            Job.Click(Object.FindObjectOfType<NameDuplicationMessageDialog>().transform.Find("Panel/Okay").gameObject);
            // The exact number added is not checked, only that the name starts with wall and
            // differs from wall.ldr.
            Job.Check(sub.Model.FileName.StartsWith("wall") && sub.Model.FileName != "wall.ldr", "a taken name gets a number: " + sub.Model.FileName);
            Job.Menu("Undo");
            Job.Check(sub.Model.FileName == "sub.ldr", "undone");
            // Waiting for Idle again makes sure no window is left up before the row's menu is
            // opened a second time.
            yield return Idle();
            foreach (object frame in RowMenu(sub, "Rename")) yield return frame;
            Submit("tower");
            // The new name is checked with no yield, so Submit must rename at once.
            Job.Check(sub.Model.FileName == "tower", "renamed");
            // The export path is handed to Job.Dialog before the menu opens the dialog, as in
            // Saved.
            Job.Dialog(Path.Combine(Directory.GetCurrentDirectory(), "out.ldr"));
            Job.Menu("Export As LDraw");
            yield return Job.Until(() => File.Exists("out.ldr"));
        }

        /// <summary>
        /// Like Row: the step list's row of a step, or null while it is not listed.
        /// </summary>
        static StepList_StepItem StepRow(LDrawStep step) => Object.FindObjectsOfType<StepList_StepItem>().FirstOrDefault(r => r.Step == step);

        [Fact]
        public void AStepDraggedOntoAnotherStepsRowTakesItsPlace() => Go(nameof(Reorder), TwoSteps);

        static IEnumerator Reorder()
        {
            // Drags step 2's row onto step 1's row and checks the new order and its undo.
            yield return Idle();
            LDrawModel main = Job.Loaded.ActiveModel;
            LDrawStep a = main.Steps[0], b = main.Steps[1];
            yield return Job.Until(() => StepRow(b) != null);
            Job.Click(StepRow(b).gameObject);
            // Single throws unless exactly one step is selected, so this also checks that the
            // click replaced the selection.
            Job.Check(StepList.current.CurrentStep == b && StepList.current.SelectedStepItemSet.Single() == b, "the clicked step is chosen");
            // The drag is sent as three notifications: start on the dragged row, drop on the
            // target row with the dragged row's object, end on the dragged row.
            UICamera.Notify(StepRow(b).gameObject, "OnDragStart", null);
            UICamera.Notify(StepRow(a).gameObject, "OnDrop", StepRow(b).gameObject);
            UICamera.Notify(StepRow(b).gameObject, "OnDragEnd", null);
            Job.Check(main.Steps[0] == b && main.Steps[1] == a, "the dragged step is first");
            Job.Menu("Undo");
            Job.Check(main.Steps[0] == a && main.Steps[1] == b, "undone");
        }

        [Fact]
        public void PartsMovedToAnotherStepFromTheirRowsMenu() => Go(nameof(MoveToStep), TwoSteps);

        static IEnumerator MoveToStep()
        {
            // Moves the blue brick of step 2 to step 1 and then to a new step, both from its row's
            // menu.
            yield return Idle();
            LDrawModel main = Job.Loaded.ActiveModel;
            LDrawStep a = main.Steps[0], b = main.Steps[1];
            LDrawPart top = b.SubParts[0];
            // The path clicks the MoveTo entry and then its Step 1 entry.
            foreach (object frame in RowMenu(top, "MoveTo", "Step 1")) yield return frame;
            Job.Check(top.ParentStep == a && a.SubParts.Count == 2 && b.SubParts.Count == 0, "the top brick is in step 1");
            Job.Menu("Undo");
            Job.Check(top.ParentStep == b && a.SubParts.Count == 1, "undone");
            foreach (object frame in RowMenu(top, "MoveTo", "New Step")) yield return frame;
            // New Step appends a third step and puts the brick in it.
            Job.Check(main.Steps.Count == 3 && top.ParentStep == main.Steps[2], "the top brick is in a new step");
        }

        [Fact]
        public void ShownByStepThePartsFollowTheStepKeys() => Go(nameof(StepKeys), TwoSteps);

        static IEnumerator StepKeys()
        {
            // Binds keys to the show-by-step commands and checks which bricks are drawn in each
            // step.
            yield return Idle();
            LDrawModel main = Job.Loaded.ActiveModel;
            // The drawn objects of both bricks are found through the world's part-to-element map
            // and kept for the checks.
            GameObject bottom = GameWorld.Current.LDrawPartToDrawableElementDic[main.Steps[0].SubParts[0]].gameObject;
            GameObject top = GameWorld.Current.LDrawPartToDrawableElementDic[main.Steps[1].SubParts[0]].gameObject;
            // The user gives the step commands keys on the shortcut page.
            KeyboardShortCutManager keys = KeyboardShortCutManager.current;
            // The new map starts as a copy of the current bindings; the indexer sets either add
            // these three keys or replace what they were bound to.
            keys.UpdateShortcut(new Dictionary<string, KeyboardShortcutItemT>(keys.KeyStringToShortcutItemDic) {
                ["ctrl+k"] = KeyboardShortcutItemT.ToggleStepMode,
                ["ctrl+pageup"] = KeyboardShortcutItemT.MoveToPrevStepInShowByStepMode,
                ["ctrl+pagedown"] = KeyboardShortcutItemT.MoveToNextStepInShowByStepMode,
            });
            Input.PressKey(KeyCode.K, EventModifiers.Control);
            yield return Job.Until(() => Preferences.Instance.BelleMexConfig.IsShowByStep);
            Input.PressKey(KeyCode.PageUp, EventModifiers.Control);
            yield return Job.Until(() => StepList.current.CurrentStep == main.Steps[0]);
            // One more frame passes before the parts' active states are read.
            yield return null;
            Job.Check(bottom.activeSelf && !top.activeSelf, "step 1 shows the bottom brick only");
            Input.PressKey(KeyCode.PageDown, EventModifiers.Control);
            yield return Job.Until(() => StepList.current.CurrentStep == main.Steps[1]);
            yield return null;
            Job.Check(bottom.activeSelf && top.activeSelf, "step 2 shows both");
            Input.PressKey(KeyCode.PageUp, EventModifiers.Control);
            // Going back to step 1 must hide the top brick again.
            yield return Job.Until(() => !top.activeSelf);
            Input.PressKey(KeyCode.K, EventModifiers.Control);
            yield return Job.Until(() => !Preferences.Instance.BelleMexConfig.IsShowByStep);
            yield return null;
            // With show-by-step off, the top brick is drawn again.
            Job.Check(top.activeSelf, "not shown by step, every part is shown");
        }

        [Fact]
        public void ShowByStepFilterAndSearchFollowTheStepListButtons() => Go(nameof(StepListButtons), TwoSteps);

        static IEnumerator StepListButtons()
        {
            // Checks the show-by-step button, the search box and the filter dialog against what
            // they list.
            yield return Idle();
            var showByStep = Object.FindObjectOfType<StepList_ShowByStep>();
            Job.Click(showByStep.gameObject);
            Job.Check(Preferences.Instance.BelleMexConfig.IsShowByStep && showByStep.GetComponent<SBButtonColor>().IsChecked, "shown by step");
            UIInput search = StepList_SearchBox.Current.GetComponentInChildren<UIInput>();
            search.value = "3001";
            // The Return key is sent to the search field, so the keyword is taken the way a typed
            // search would be.
            UICamera.Notify(search.gameObject, "OnKey", KeyCode.Return);
            Job.Check(StepList_SearchBox.SearchKeyword == "3001", "searched");
            yield return null;
            Job.Check(Object.FindObjectsOfType<StepList_PartItem>().Length == 2, "both bricks listed");
            // Search is called directly for the later searches; 3002 matches neither brick.
            StepList_SearchBox.Current.Search("3002");
            yield return null;
            Job.Check(Object.FindObjectsOfType<StepList_PartItem>().Length == 0, "no brick listed");
            // The empty search clears the keyword before the filter is turned on.
            StepList_SearchBox.Current.Search("");
            SBButton filter = Object.FindObjectOfType<StepList_Filter>().GetComponent<SBButton>();
            Job.Click(filter.gameObject);
            yield return Job.Until(() => Object.FindObjectOfType<StepListFilterConfigDialog>() != null);
            Job.Click(Object.FindObjectOfType<StepListFilterConfigDialog>().transform.Find("OnOff/On").gameObject);
            yield return null;
            // Clicking the overlay's shadow closes the dialog.
            Job.Click(Object.FindObjectOfType<OverlayShadowPanel>().transform.Find("Shadow").gameObject);
            yield return Job.Until(() => Object.FindObjectOfType<StepListFilterConfigDialog>() == null);
            Job.Check(filter.IsChecked, "the filter on");
            yield return null;
            Job.Check(Object.FindObjectsOfType<StepList_PartItem>().Length == 0, "the filter lists no brick that the catalogue does not know");
        }

        [Fact]
        public void TheQueryKeyListsOnlyThePartOutsideThePalette() => Job.Run(typeof(ViewJobs), nameof(PaletteQuery), new[] { "model.ldr" },
            prepare: PaletteJobs.CatalogueAndPalette("Buckets/Folders", "Castle"),
            files: ("model.ldr", "0 Two bricks\n0 Name: model.ldr\n1 4 0 0 0 1 0 0 0 1 0 0 0 1 3001.dat\n1 4 100 0 0 1 0 0 0 1 0 0 0 1 3002.dat\n")).Dispose();

        // The Castle palette holds the red 3001 and not 3002: the user gives the query of parts outside the palette a key.
        static IEnumerator PaletteQuery()
        {
            // Picks the Castle palette, binds Ctrl+K to the unavailable-part query and checks that
            // only 3002 is listed.
            yield return Idle();
            LDrawPart outside = Job.Loaded.ActiveModel.SubLDrawPartsList[1];
            PaletteJobs.PickPalette("Castle");
            yield return Job.Until(() => PaletteDataBase.Instance.ActiveBuildingPalette.Name == "Castle");
            KeyboardShortCutManager keys = KeyboardShortCutManager.current;
            keys.UpdateShortcut(new Dictionary<string, KeyboardShortcutItemT>(keys.KeyStringToShortcutItemDic) {
                ["ctrl+k"] = KeyboardShortcutItemT.ShowIssuedItemOnly_UnavailablePart,
            });
            Input.PressKey(KeyCode.K, EventModifiers.Control);
            // The query shows up as a non-empty search keyword, and the rows are read one frame
            // after it.
            yield return Job.Until(() => StepList_SearchBox.SearchKeyword != "");
            yield return null;
            // SequenceEqual requires exactly one row, and it must be 3002's.
            Job.Check(Object.FindObjectsOfType<StepList_PartItem>().Select(r => r.Part).SequenceEqual(new[] { outside }), "only 3002 listed");
        }

        [Fact]
        public void ThePartPanelDescribesTheSelection() => Go(nameof(PartPanel));

        static IEnumerator PartPanel()
        {
            // Checks the single-part panel for one selected brick and the multiple-part panel for
            // both.
            yield return Idle();
            LDrawModel main = Job.Loaded.ActiveModel;
            Select(main.SubLDrawPartsList[0]);
            var single = Object.FindObjectOfType<BrickInfo_SingleBrickSelectionView>();
            Job.Check(single.labelBrickPartNo.text == "3001" && single.labelBrickName.text.Contains("Size: 1 x 1 x 1.2"), "one part described");
            Select(main.SubLDrawPartsList.ToArray());
            var several = Object.FindObjectOfType<BrickInfo_MultipleBricksSelection>();
            // single is the reference found before the second selection; FindObjectOfType would
            // not return it once it is inactive, but activeSelf can still be read through the kept
            // reference.
            Job.Check(!single.gameObject.activeSelf && several.labelBricksInfo.text.StartsWith("2"), "two parts described");
        }
    }
}

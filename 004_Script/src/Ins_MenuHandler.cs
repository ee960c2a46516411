/*
 * Routes menu commands from the instruction-making UI to handlers that act on the loaded model,
 * the selection, page-design items, viewports and the application window. handleMenuSelection
 * drops a trailing "..." from the label and switches on it. Most handlers hand the work to the
 * injected BelleMexWrapper, to singleton managers such as SelectionManager, UndoRedoManager and
 * ViewportsManager, or to the static Current instances of the page-design panels. Dependencies
 * arrive through Zenject method injection into Init, and Start publishes the instance as Current
 * for static callers. Update turns two private flags into one-shot progress-box creation and
 * completion on the main loop.
 */
using debug = UnityEngine.Debug;
using UnityEngine;
using UnityEngine.SceneManagement;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Zenject;
using Script.PriviNex.Analytics;
using Script.Services;

public class Ins_MenuHandler : UnityEngine.MonoBehaviour
{
    /// <summary>
    /// Completion callback type taken by most handlers. Of the shown handlers, only New (called
    /// from the switch) and the Open variants run it.
    /// </summary>
    public delegate void VoidDelegator();

	/// <summary>
	/// Zenject calls this with the bound services. The handlers read these fields directly, so a
	/// handler run before injection finds them null.
	/// </summary>
	[Zenject.InjectAttribute]
	public void Init(BelleMex belleMex, ILoadedFileService loadedFileService, BelleMexWrapper belleMexWrapper, IStudioAnalyticsService studioAnalyticsService, Ins_PageSetupDialog_Factory insPageSetupDialogFactory, AssemblyManager assemblyManager)
	{
		_belleMex = belleMex;
		_loadedFileService = loadedFileService;
		_belleMexWrapper = belleMexWrapper;
		_studioAnalyticsService = studioAnalyticsService;
		_insPageSetupDialogPrefabFactory = insPageSetupDialogFactory;
		_assemblyManager = assemblyManager;
    }
    /// <summary>
    /// Assigned in Start, so it stays null until this component's first frame. If there are several
    /// instances, the last one whose Start runs wins.
    /// </summary>
    public static Ins_MenuHandler Current;
    /// <summary>
    /// While true, handleMenuSelection returns at once, unless the caller passes useIgnoreFlag =
    /// false to bypass the block.
    /// </summary>
    public bool IgnoreEvent { get; set; }

	private AssemblyManager _assemblyManager;
	private BelleMex _belleMex;
	private BelleMexWrapper _belleMexWrapper;
	private Ins_PageSetupDialog_Factory _insPageSetupDialogPrefabFactory;
	private ILoadedFileService _loadedFileService;
	private IStudioAnalyticsService _studioAnalyticsService;
	/// <summary>
	/// Read and cleared by Update. Setting it completes the current progress box on the next frame.
	/// </summary>
	private bool isNeedToHideProgressBar = false;
    /// <summary>
    /// Read and cleared by Update. Setting it creates an "Exporting..." progress box on the next
    /// frame if none exists.
    /// </summary>
    private bool isNeedToInitiateProgressBar = false;

    /// <summary>
    /// Dispatches one menu label. A label that matches no case does nothing, and the callback is
    /// not run for it.
    /// </summary>
    public void handleMenuSelection(string menuName, VoidDelegator callback = null, bool useIgnoreFlag = true)
    {
        if (useIgnoreFlag && this.IgnoreEvent) return;

        // Menu labels for dialogs may end in an ellipsis. For example, "Save As..." becomes "Save
        // As" before the switch, so both forms reach the same case.
        if (menuName.EndsWith("..."))
        {
            menuName = menuName.Substring(0, menuName.Length - 3);
        }
        switch (menuName)
        {
            case "Reset":
                this.HandleReset(callback);
                break;
            case "New":
                // HandleNew takes no callback, so the callback is run here, right after the new
                // empty model is requested.
                this.HandleNew();
                if (callback != null) callback();
                break;
            case "Open":
            case "Open File":
                this.HandleOpen(callback);
                break;
            case "Open IO File":
                this.HandleOpenIO(callback);
                break;
            case "Open LDD File":
                this.HandleOpenLDD(callback);
                break;
            case "Open LDraw File":
                this.HandleOpenLDraw(callback);
                break;
            case "Save":
                this.HandleSaveModel();
                break;
            case "Save As":
                this.HandleSaveAsModel();
                break;
            case "Exit":
            case "Exit Studio":
            case "Exit Stud.io":
                this.HandleExit();
                break;
            case "Copy":
                this.HandleCopy(callback);
                break;
            case "Cut":
                this.HandleCut(callback);
                break;
            case "Paste":
                this.HandlePaste(callback);
                break;
            case "Delete":
                this.HandleDelete(callback);
                break;
            case "Undo":
                this.HandleUndo(callback);
                break;
            case "Redo":
                this.HandleRedo(callback);
                break;
            case "Preferences":
                this.HandlePreferences(callback);
                break;
            // The four depth commands pass the stripped label on unchanged, so the depth
            // controller must recognise these exact strings. Without a page view or a selected
            // component's depth controller, nothing happens.
            case "Bring Forward":
            case "Bring to Front":
            case "Send Backward":
            case "Send to Back":
                if (Ins_PageDesign_PageView.Current != null)
                {
                    if (Ins_PageDesign_PageView.Current.SelectingComponentDepthController != null)
                    {
                        Ins_PageDesign_PageView.Current.SelectingComponentDepthController.HandleDepthControlCmd(menuName);
                    }
                }
                break;
            case "View Submodel":
                this.HandleViewSubmodel(callback);
                break;
            case "Create into Submodel":
                this.HandleCreateIntoSubmodel(callback);
                break;
            case "Edit Submodel":
                this.HandleEditSubmodel(callback);
                break;
            case "Release Submodel":
                // The Shift key state at the moment of dispatch decides whether the release is
                // recursive. Steps are always preserved from this menu path.
                this.HandleReleaseSubmodel(callback, true, Ins_KeyboardShortCutManager.IsShift);
                break;
            case "Unlink Submodel":
                this.HandleUnlinkSubmodel(callback);
                break;
            case "Add Step":
                this.HandleAddStep(callback);
                break;
            case "Remove Step(s)":
                this.HandleRemoveStep(callback);
                break;
            case "Merge Steps":
                this.HandleMergeStep(callback);
                break;
            case "Flip Steps":
                this.HandleFlipSteps(callback);
                break;
            case "Hide":
            case "Show":
                this.HandleHideOrShow(callback);
                break;
            case "Show Only Selected Bricks":
                this.HandleShowOnlySelectedBricks(callback);
                break;
            case "Show All":
                this.HandleShowAll(callback);
                break;
            // The four panel cases act only when both the navigator and the inspector exist. After
            // the change, the page view gets the visibility of both panels, so its layout follows
            // whichever one changed.
            case "Show Navigator":
                if (Ins_PageDesign_Navigator.Current != null && Ins_PageDesign_Properties.current != null)
                {
                    Ins_PageDesign_Navigator.Current.Show();
                    Ins_PageDesign_PageView.Current.SetPanelVisibility(!Ins_PageDesign_Navigator.Current.IsHide, !Ins_PageDesign_Properties.current.IsHide);
                }
                break;
            case "Hide Navigator":
                if (Ins_PageDesign_Navigator.Current != null && Ins_PageDesign_Properties.current != null)
                {
                    Ins_PageDesign_Navigator.Current.Hide();
                    Ins_PageDesign_PageView.Current.SetPanelVisibility(!Ins_PageDesign_Navigator.Current.IsHide, !Ins_PageDesign_Properties.current.IsHide);
                }
                break;
            case "Show Inspector":
                if (Ins_PageDesign_Navigator.Current != null && Ins_PageDesign_Properties.current != null)
                {
                    Ins_PageDesign_Properties.current.Show();
                    Ins_PageDesign_PageView.Current.SetPanelVisibility(!Ins_PageDesign_Navigator.Current.IsHide, !Ins_PageDesign_Properties.current.IsHide);
                }
                break;
            case "Hide Inspector":
                if (Ins_PageDesign_Navigator.Current != null && Ins_PageDesign_Properties.current != null)
                {
                    Ins_PageDesign_Properties.current.Hide();
                    Ins_PageDesign_PageView.Current.SetPanelVisibility(!Ins_PageDesign_Navigator.Current.IsHide, !Ins_PageDesign_Properties.current.IsHide);
                }
                break;
            case "Enter Full Screen":
                this.HandleEnterFullScreen(callback);
                break;
            case "Exit Full Screen":
                this.HandleExitFullScreen(callback);
                break;
            case "Exit Instruction Maker":
                this.HandleExitInstMaker();
                break;
            case "Page Setup":
                // The factory builds the page setup dialog. Nothing else is done here.
                this._insPageSetupDialogPrefabFactory.Create();
                break;
            case "About Studio":
                this.HandleAboutStudio(callback);
                break;
            case "LDraw":
            case "LDrawCA":
                // The external-link cases open the address in the system browser through Unity's
                // Application.OpenURL.
                Application.OpenURL("https://ldraw.org");
                break;
            case "POV-Ray":
                Application.OpenURL("http://povray.org");
                break;
            case "Eyesight Renderer":
                Application.OpenURL("https://www.privinex.com/help.asp?helpID=2079");
                break;
            case "Terms of Service":
                Application.OpenURL("https://www.privinex.com/help.asp?helpID=1919");
                break;
        }
    }

    /// <summary>
    /// Flips the navigator panel's hidden state, then pushes both panel states to the page view,
    /// the same way the Show/Hide Navigator menu cases do.
    /// </summary>
    public void HandleToggleNavigatorPanel()
    {
        if (Ins_PageDesign_Navigator.Current != null && Ins_PageDesign_Properties.current != null)
        {
            if (Ins_PageDesign_Navigator.Current.IsHide == true)
            {
                Ins_PageDesign_Navigator.Current.Show();
            }
            else
            {
                Ins_PageDesign_Navigator.Current.Hide();
            }
            Ins_PageDesign_PageView.Current.SetPanelVisibility(!Ins_PageDesign_Navigator.Current.IsHide, !Ins_PageDesign_Properties.current.IsHide);
        }
    }

    /// <summary>
    /// Flips the inspector panel's hidden state, then pushes both panel states to the page view.
    /// </summary>
    public void HandleToggleInspectorPanel()
    {
        if (Ins_PageDesign_Navigator.Current != null && Ins_PageDesign_Properties.current != null)
        {
            if (Ins_PageDesign_Properties.current.IsHide == true)
            {
                Ins_PageDesign_Properties.current.Show();
            }
            else
            {
                Ins_PageDesign_Properties.current.Hide();
            }
            Ins_PageDesign_PageView.Current.SetPanelVisibility(!Ins_PageDesign_Navigator.Current.IsHide, !Ins_PageDesign_Properties.current.IsHide);
        }
    }

    /// <summary>
    /// Leaves instruction mode. The order of steps is: log, destroy both step worlds, clear the
    /// render-texture cache, show all bricks, clear undo history, reset the active model, load the
    /// scene at build index 1, then resume rendering.
    /// </summary>
    public void HandleExitInstMaker()
    {
        this._studioAnalyticsService.LogAction(MethodInfo.GetCurrentMethod().Name);
        // DestroyImmediate removes both worlds within this call rather than at the end of the
        // frame. This means their Current references are gone before the scene switch starts.
        GameObject.DestroyImmediate(Ins_GameWorldForStepEditor.Current.gameObject);
        GameObject.DestroyImmediate(Ins_GameWorldForRenderStepPreview.Current.gameObject);
        RenderTextureGenerator.ClearCache();
        this._belleMexWrapper.showAllBricks(false);
        // The undo history is cleared on exit, so actions taken in instruction mode cannot be
        // undone afterwards.
        UndoRedoManager.Instance.clear();

        // To prevent an edge case where Instr Maker was opened right after MPD opened
        if (this._loadedFileService.LoadedFile != null)
        {
            this._loadedFileService.LoadedFile.ActiveModel = this._loadedFileService.LoadedFile.SubModels[0];
        }
        // In Unity, a non-async LoadScene finishes in the next frame, so the render-queue check
        // below still runs in this call, before the scene changes.
        SceneManager.LoadScene(1);

        // The flag is cleared before CheckAndResume_PauseQueueBy runs, so the resume check no
        // longer counts instruction mode as a reason to stay paused.
        if (RenderManager.Instance.IsQueuePausedByInsMode == true)
        {
            RenderManager.Instance.IsQueuePausedByInsMode = false;
            RenderManager.Instance.CheckAndResume_PauseQueueBy();
        }
    }

    /// <summary>
    /// str must be the exact name of a CameraOrientationT member, because Enum.Parse throws
    /// ArgumentException for any other name. The change goes to the focused viewport if there is
    /// one. Otherwise, with a single-viewport layout, it goes to slot 0 of the saved layout. With
    /// several viewports and none focused, nothing changes.
    /// </summary>
    public void HandleSetCameraOrientation(string str, VoidDelegator callback = null)
    {
        if (IsLastSelectedObjectTextBox()) return;

        var layoutInfo = Preferences.Instance.ViewportsLayoutInfo;

        if (ViewportsManager.Instance.CurrentViewport != null)
        {
            ViewportsManager.Instance.CurrentViewport.SetCameraOrientation((CameraOrientationT)Enum.Parse(typeof(CameraOrientationT), str));
        }
        else if (layoutInfo.NumOfViewport == 1)
        {
            layoutInfo.CameraOrientations[0] = ((CameraOrientationT)Enum.Parse(typeof(CameraOrientationT), str));
            // Assigning the edited layout back passes it through the Preferences setter, so the
            // change is stored.
            Preferences.Instance.ViewportsLayoutInfo = layoutInfo;
        }
    }

    /// <summary>
    /// Replaces the selection with its complement within the current editing scope. For example, if
    /// a step has parts A, B and C and A is selected, B and C end up selected.
    /// </summary>
    public void InvertSelection()
    {
        this._studioAnalyticsService.LogAction(MethodInfo.GetCurrentMethod().Name);
        // The selection is copied first because it is cleared just below, and the copy is still
        // needed for the removal test.
        var selectionPartList = new List<LDrawPart>();
        selectionPartList.AddRange(SelectionManager.Instance.SelectingList);
        SelectionManager.Instance.clearSelection();
        List<LDrawPart> allPartList = null;
        // The scope is chosen in order of priority: an assembly being edited, then a submodel
        // being edited, then the current step in the step editor.
        if ( _assemblyManager.EditingPart != null )
        {
            allPartList = new List<LDrawPart>();
            allPartList.AddRange(_assemblyManager.EditingPart.AllSubBricks);
        }
        else if (SubModelEditingManager.Instance.EditingPart != null)
        {
            allPartList = new List<LDrawPart>();
            allPartList.AddRange(SubModelEditingManager.Instance.AllSubBricks);
        }
        else
        {
            allPartList = Ins_StepEditor.Current.CurrentStep.SubParts;
        }
        // The parts still selected are dropped from the full list, leaving exactly the unselected
        // ones. Every branch works on a new list (SubParts builds one on each read), so the removal
        // never edits the model.
        allPartList.RemoveAll((part) =>
        {
            if (selectionPartList.Contains(part)) return true;
            return false;
        });
        // Only the parts that were not previously selected are added, and the selection was
        // emptied above.
        SelectionManager.Instance.addToSelection(allPartList, false);
    }

    /// <summary>
    /// A selection of mixed states is hidden first. Only when every selected part is already hidden
    /// are they shown. For example, two visible parts and one hidden part leads to hiding the two
    /// and leaves the third hidden. An empty selection does nothing.
    /// </summary>
    public void HandleHideOrShow(VoidDelegator callback = null)
    {
        if (SelectionManager.Instance.SelectingCount == 0) return;

        List<LDrawPart> partsToHide = new List<LDrawPart>();
        List<LDrawPart> partsToShow = new List<LDrawPart>();
        foreach (var part in SelectionManager.Instance.SelectingList)
        {
            if (part.IsHided == false)
            {
                partsToHide.Add(part);
            }
            else
            {
                partsToShow.Add(part);
            }
        }

        if (partsToHide.Count == 0)
        {
            this._belleMexWrapper.showBricks(partsToShow);
        }
        else
        {
            this._belleMexWrapper.hideBricks(partsToHide);
        }
    }

    /// <summary>
    /// Offers the reset only when the file has instruction data. If it has none, no dialog appears.
    /// </summary>
    public void HandleReset(VoidDelegator callback = null)
    {
        this._studioAnalyticsService.LogAction(MethodInfo.GetCurrentMethod().Name);
        if (this._loadedFileService.LoadedFile.InsData != null)
        {
            YesNoWindow window = YesNoWindow.Instantiate("All customizations will be lost. Are you sure to reset?", "Reset");
            window.OnSubmit += (isYes) =>
            {
                // Only a "yes" answer discards the data. Clearing InsData, asking the page card
                // list to rebuild everything, and clearing undo history happen together, so no
                // undo entry remains for the discarded customizations.
                if (isYes)
                {
                    this._loadedFileService.LoadedFile.InsData = null;
                    if (Ins_PageDesign_PageCardList.Current != null)
                    {
                        Ins_PageDesign_PageCardList.Current.SetIsNeedRebuildAll(true);
                    }
                    UndoRedoManager.Instance.clear();
                }
            };
        }
    }

    /// <summary>
    /// Logs the action and asks the wrapper for a new empty model. The caller, handleMenuSelection,
    /// runs any callback.
    /// </summary>
    public void HandleNew()
    {
        this._studioAnalyticsService
            .LogAction(MethodInfo.GetCurrentMethod().Name);
        this._belleMexWrapper.newEmptyModel();
    }

    /// <summary>
    /// The Open variants differ only in the file-browser method they call. The callback is wrapped
    /// into that method's completion action rather than run here, so when it fires depends on the
    /// file browser.
    /// </summary>
    public void HandleOpenLDraw(VoidDelegator callback = null)
    {
        this._studioAnalyticsService.LogAction(MethodInfo.GetCurrentMethod().Name);
        FileBrowserHelper.Current.OpenModelLDraw(() =>
        {
            if (callback != null) callback();
        });
    }

    public void HandleOpenLDD(VoidDelegator callback = null)
    {
        this._studioAnalyticsService
            .LogAction(MethodInfo.GetCurrentMethod().Name);
        FileBrowserHelper.Current.OpenModelLDD(() =>
        {
            if (callback != null) callback();
        });
    }

    public void HandleOpenIO(VoidDelegator callback = null)
    {
        this._studioAnalyticsService.LogAction(MethodInfo.GetCurrentMethod().Name);
        FileBrowserHelper.Current.OpenModelIO(() =>
        {
            if (callback != null) callback();
        });
    }
    public void HandleOpen(VoidDelegator callback = null)
    {
        this._studioAnalyticsService.LogAction(MethodInfo.GetCurrentMethod().Name);
        FileBrowserHelper.Current.OpenModel(() =>
        {
            if (callback != null) callback();
        });
    }
    /// <summary>
    /// All bricks are made visible before saving. The file is written in place only when the path
    /// is not blank, ends in ".io" (compared in lower case) and the file exists. Otherwise the save
    /// dialog opens. For example, an existing "Model.IO" is saved directly, while "model.ldr" or an
    /// unsaved model opens the dialog.
    /// </summary>
    public void HandleSaveModel()
    {
        this._studioAnalyticsService.LogAction(MethodInfo.GetCurrentMethod().Name);
        this._belleMexWrapper.showAllBricks();
        if (string.IsNullOrWhiteSpace(this._loadedFileService.LoadedFile.FilePath) == false
            && this._loadedFileService.LoadedFile.FilePath.ToLower().EndsWith(".io")
            && File.Exists(this._loadedFileService.LoadedFile.FilePath) == true)
        {
            this._belleMexWrapper.saveModelToLocalFileSystem();
        }
        else
        {
            FileBrowserHelper.Current.SaveModel();
        }
    }

    /// <summary>
    /// Always opens the save dialog, after making all bricks visible, even when the file already
    /// has a path.
    /// </summary>
    public void HandleSaveAsModel()
    {
        this._studioAnalyticsService
            .LogAction(MethodInfo.GetCurrentMethod().Name);
        this._belleMexWrapper.showAllBricks();
        FileBrowserHelper.Current.SaveModel();
    }

    /// <summary>
    /// On macOS editor and player builds, exit goes straight to the preview world's exit handling.
    /// On every other platform, running POV export processes first trigger a confirmation dialog.
    /// In every branch, nothing happens if the preview world does not exist.
    /// </summary>
    public void HandleExit(VoidDelegator callback = null)
    {
        this._studioAnalyticsService
            .LogAction(MethodInfo.GetCurrentMethod().Name);
        switch (Application.platform)
        {
            case RuntimePlatform.OSXEditor:
            case RuntimePlatform.OSXPlayer:
            {
                    if(Ins_GameWorldForRenderStepPreview.Current != null)
                        Ins_GameWorldForRenderStepPreview.Current.handApplicationExit();
                
                break;
            }

            default:
            {
                if (this._belleMex.povExportProcess.Count > 0)
                {
                    YesNoWindow window = YesNoWindow.Instantiate("Render image is in progress. Are you sure you want to quit? All unfinished progress will be lost.", "Warning");
                    // On "yes", the export processes are killed before exit handling. On "no", the
                    // renders continue and the application stays open.
                    window.OnSubmit += (ret) =>
                    {
                        debug.Log(ret);
                        if (ret == true)
                        {
                            this._belleMex.KillAllPovExportProcess();
                            
                            if(Ins_GameWorldForRenderStepPreview.Current != null)
                                Ins_GameWorldForRenderStepPreview.Current.handApplicationExit();
                            
                        }

                    };
                }
                else
                {
                    if(Ins_GameWorldForRenderStepPreview.Current != null)
                        Ins_GameWorldForRenderStepPreview.Current.handApplicationExit();
                }
                break;
            }
            
        }
    }

    /// <summary>
    /// Copy, cut and paste do nothing while a UI text input holds the selection, so the command
    /// does not act on bricks while text is being edited.
    /// </summary>
    public void HandleCopy(VoidDelegator callback = null)
    {
        if (IsLastSelectedObjectTextBox()) return;

        CopyNPasteManager.Instance.Copy();
    }

    public void HandleCut(VoidDelegator callback = null)
    {
        if (IsLastSelectedObjectTextBox()) return;

        CopyNPasteManager.Instance.Cut();
    }

    public void HandlePaste(VoidDelegator callback = null)
    {
        if (IsLastSelectedObjectTextBox()) return;

        CopyNPasteManager.Instance.Paste();
    }

    /// <summary>
    /// Deletes the selected page-design component. It needs a page view and a selected slot. Most
    /// component types are removed from the slot's content, while a callout arrow is removed from
    /// its parent callout.
    /// </summary>
    public void HandleDelete(VoidDelegator callback = null)
    {
        if (IsLastSelectedObjectTextBox()) return;

        if (Ins_PageDesign_PageView.Current != null)
        {
            Ins_SlotItemData slotData = null;
            Ins_IContentItemData contentItemData = null;
            if (Ins_PageDesign_PageView.Current.SelectingSlotMeta != null)
            {
                slotData = Ins_PageDesign_PageView.Current.SelectingSlotMeta.SlotData;
            }
            if (slotData == null)
            {
                return;
            }
            if(Ins_PageDesign_PageView.Current.SelectingComponentType == Ins_PageDesign_PageView.SelectingComponentT.Text)
            {
                contentItemData = Ins_PageDesign_PageView.Current.SelectingTextItemMeta.ItemData;
            }
            else if (Ins_PageDesign_PageView.Current.SelectingComponentType == Ins_PageDesign_PageView.SelectingComponentT.Image)
            {
                contentItemData = Ins_PageDesign_PageView.Current.SelectingImageItemMeta.ItemData;
            }
            else if (Ins_PageDesign_PageView.Current.SelectingComponentType == Ins_PageDesign_PageView.SelectingComponentT.Arrow)
            {
                var arrowMeta = Ins_PageDesign_PageView.Current.SelectingArrowItemMeta;
                // When an arrow point is selected, only a point strictly between the two ends can
                // be deleted. For example, with four points, index 1 or 2 is removed, leaving
                // three points, while index 0 or 3 does nothing. In both cases the arrow itself is
                // kept, because of the return.
                if (arrowMeta.SelectedPointIndex >= 0)
                {
                    if (arrowMeta.SelectedPointIndex > 0 && arrowMeta.SelectedPointIndex < arrowMeta.ItemData.PointList.Count - 1)
                    {
                        // The point list is copied so that the item's own list is left unchanged.
                        // The edited copy is passed to the wrapper as the new point list.
                        var pointList = new List<UnityEngine.Vector2>(arrowMeta.ItemData.PointList);
                        pointList.RemoveAt(arrowMeta.SelectedPointIndex);
                        // The point selection is cleared because the removed index no longer
                        // refers to the same point.
                        arrowMeta.SelectedPointIndex = -1;
                        this._belleMexWrapper.Ins_PageDesign_ChangeArrowItem(arrowMeta.ItemData, pointList);
                    }
                    return;
                }
                else
                {
                    contentItemData = Ins_PageDesign_PageView.Current.SelectingArrowItemMeta.ItemData;
                }
            }
            else if(Ins_PageDesign_PageView.Current.SelectingComponentType == Ins_PageDesign_PageView.SelectingComponentT.SizeGuide)
            {
                contentItemData = Ins_PageDesign_PageView.Current.SelectingSizeGuideItemMeta.ItemData;
            }
            else if (Ins_PageDesign_PageView.Current.SelectingComponentType == Ins_PageDesign_PageView.SelectingComponentT.ColorGuide)
            {
                contentItemData = Ins_PageDesign_PageView.Current.SelectingColorGuideItemMeta.ItemData;
            }
            else if (Ins_PageDesign_PageView.Current.SelectingComponentType == Ins_PageDesign_PageView.SelectingComponentT.BOM)
            {
                contentItemData = Ins_PageDesign_PageView.Current.SelectingBOMItemMeta.ItemData;
            }
            // Selection types with no content item, such as a callout arrow, fall through to the
            // branch below. Any other type does nothing.
            if (slotData != null && contentItemData != null)
            {
                this._belleMexWrapper.Ins_PageDesign_DeleteContentItem(slotData, contentItemData);
            }
            else if (Ins_PageDesign_PageView.Current.SelectingComponentType == Ins_PageDesign_PageView.SelectingComponentT.CallOutArrow)
            {
                var calloutArrow = Ins_PageDesign_PageView.Current.SelectingCalloutArrowItemMeta.ItemData;

                this._belleMexWrapper.Ins_PageDesign_DeleteCalloutArrow(calloutArrow.ParentCalloutItemData, calloutArrow);
            }
        }
    }

    /// <summary>
    /// After an undo in step-editor mode, the current step is flagged as modified, so the step
    /// editor picks up the reverted state.
    /// </summary>
    public void HandleUndo(VoidDelegator callback = null)
    {
        UndoRedoManager.Instance.Undo();
        if (InstructionModeUIManager.Current.Mode == InstructionModeUIManager.ModeT.StepEditor)
        {
            Ins_StepEditor.Current.NotifyCurrentStepModified();
        }
    }

    /// <summary>
    /// Mirrors HandleUndo: after a redo in step-editor mode, the current step is marked modified.
    /// </summary>
    public void HandleRedo(VoidDelegator callback = null)
    {
        UndoRedoManager.Instance.Redo();
        if (InstructionModeUIManager.Current.Mode == InstructionModeUIManager.ModeT.StepEditor)
        {
            Ins_StepEditor.Current.NotifyCurrentStepModified();
        }
    }

    public void HandlePreferences(VoidDelegator callback = null)
    {
        Ins_PreferencesWindow.Instantiate();
    }

    /// <summary>
    /// Works only with exactly one selected part. That part's model becomes the file's active
    /// model.
    /// </summary>
    public void HandleViewSubmodel(VoidDelegator callback = null)
    {
        if (SelectionManager.Instance.SelectingCount == 1)
        {
             this._loadedFileService.LoadedFile.ActiveModel = SelectionManager.Instance.SelectingList[0].Model;
        }
    }

    /// <summary>
    /// Needs at least two selected parts, which are passed in the selection's sorted order.
    /// </summary>
    public void HandleCreateIntoSubmodel(VoidDelegator callback = null)
    {
        if (SelectionManager.Instance.SelectingCount > 1)
        {
            this._belleMexWrapper.createSubmodel(SelectionManager.Instance.SortedSelectingList);
        }
    }

    /// <summary>
    /// With exactly one part selected, that part becomes the submodel being edited.
    /// </summary>
    public void HandleEditSubmodel(VoidDelegator callback = null)
    {
        if (SelectionManager.Instance.SelectingCount == 1)
        {
            SubModelEditingManager.Instance.EditingPart = SelectionManager.Instance.SelectingList[0];
        }
    }

    /// <summary>
    /// A single selected part whose model is a user-level submodel or assembly is released on its
    /// own. Otherwise, the release happens only if every selected part is a submodel, and then all
    /// of them are released together. preserveSteps and isRecursiveRelease are passed through
    /// unchanged.
    /// </summary>
    public void HandleReleaseSubmodel(VoidDelegator callback = null, bool preserveSteps = true, bool isRecursiveRelease = false )
    {
        if (SelectionManager.Instance.SelectingCount == 1 &&
            SelectionManager.Instance.HeaderBrick.Model.IsUserLevelSubModelOrAssembly() )
        {
            this._belleMexWrapper.partsOutSubmodel(SelectionManager.Instance.HeaderBrick, preserveSteps, isRecursiveRelease );
        }
        else if(BrickInfoWidget.containsOnlySubmodels(SelectionManager.Instance.SelectingList))
        {
            this._belleMexWrapper.partsOutSubmodels(SelectionManager.Instance.SortedSelectingList, preserveSteps, isRecursiveRelease);
        }
    }

    /// <summary>
    /// Works only with exactly one selected part.
    /// </summary>
    public void HandleUnlinkSubmodel(VoidDelegator callback = null)
    {
        if (SelectionManager.Instance.SelectingCount == 1)
        {
            this._belleMexWrapper.unlinkSubModel(SelectionManager.Instance.SelectingList[0]);
        }
    }
    public void HandleAddStep(VoidDelegator callback = null)
    {
        this._belleMexWrapper.addEmptyStep();
    }

    public void HandleRemoveStep(VoidDelegator callback = null)
    {
        // Passes the step list's selected set of steps as it is, without sorting.
        this._belleMexWrapper.removeSteps(StepList.current.SelectedStepItemSet);
    }

    public void HandleMergeStep(VoidDelegator callback = null)
    {
        var steps = new List<LDrawStep>();
        steps.AddRange(StepList.current.SelectedStepItemSet);
        // The steps are ordered by their position in their parent model's step list. For example,
        // selected indexes 5, 2 and 3 become 2, 3 and 5 before merging.
        steps.Sort((x, y) => x.ParentModel.Steps.IndexOf(x) - y.ParentModel.Steps.IndexOf(y));

        this._belleMexWrapper.mergeSteps(steps);
    }

    public void HandleFlipSteps(VoidDelegator callback = null)
    {
        var steps = new List<LDrawStep>();
        steps.AddRange(StepList.current.SelectedStepItemSet);
        // Uses the same ordering by position in the parent model before flipping, so the wrapper
        // receives the steps in model order.
        steps.Sort((x, y) => x.ParentModel.Steps.IndexOf(x) - y.ParentModel.Steps.IndexOf(y));

        this._belleMexWrapper.flipSteps(steps);
    }

    public void HandleShowOnlySelectedBricks(VoidDelegator callback = null)
    {
        this._belleMexWrapper.showOnlySelectedBricks(SelectionManager.Instance.SelectingList);
    }

	/// <summary>
	/// The scope follows the same priority as InvertSelection: the assembly being edited, then the
	/// submodel being edited. With neither, the whole file is shown when the active model is the
	/// first submodel, and otherwise only the active submodel is shown.
	/// </summary>
	public void HandleShowAll(VoidDelegator callback = null)
	{
        if ( _assemblyManager.EditingPart != null )
        {
            _belleMexWrapper.showAllBricksInSubModel(_assemblyManager.EditingPart.Model);
        }
		else if (SubModelEditingManager.Instance.EditingPart != null)
		{
			this._belleMexWrapper.showAllBricksInSubModel(SubModelEditingManager.Instance.EditingPart.Model);
		}
		else
		{
			if (this._loadedFileService.LoadedFile.ActiveModel == this._loadedFileService.LoadedFile.SubModels[0])
			{
				this._belleMexWrapper.showAllBricks();
			}
			else
			{
				this._belleMexWrapper.showAllBricksInSubModel(this._loadedFileService.LoadedFile.ActiveModel);
			}
		}
	}
    /// <summary>
    /// The zoom handlers act only on a focused viewport. With none focused, they do nothing.
    /// </summary>
    public void HandleZoomIn(VoidDelegator callback = null)
    {
        if (ViewportsManager.Instance.CurrentViewport != null)
        {
            ViewportsManager.Instance.CurrentViewport.zoomIn();
        }
    }

    public void HandleZoomOut(VoidDelegator callback = null)
    {
        if (ViewportsManager.Instance.CurrentViewport != null)
        {
            ViewportsManager.Instance.CurrentViewport.zoomOut();
        }
    }

    public void HandleZoomToFit(VoidDelegator callback = null)
    {
        if (ViewportsManager.Instance.CurrentViewport != null)
        {
            ViewportsManager.Instance.CurrentViewport.zoomToFit(false);
        }
    }
    /// <summary>
    /// Only stores the new target and sets a flag. The OrbitControl applies the transform itself
    /// later.
    /// </summary>
    public void HandleSetAsOrigin(OrbitControl orbitControl, Vector3 targetPos, VoidDelegator callback = null)
    {
        orbitControl.TargetPos          = targetPos;
        orbitControl.IsNeedToSetTransform = true;
    }

    public void HandlePerspective(VoidDelegator callback = null)
    {
        if (IsLastSelectedObjectTextBox()) return;

        // Perspective means the Free orientation, which is passed by name because
        // HandleSetCameraOrientation parses strings.
        this.HandleSetCameraOrientation(CameraOrientationT.Free.ToString(), null);
    }

    /// <summary>
    /// Passes the focused viewport's index. With no viewport focused, it passes the last index of
    /// the saved layout, for example 2 for three viewports.
    /// </summary>
    public void HandleAddViewport(VoidDelegator callback = null)
    {
        var layoutInfo = Preferences.Instance.ViewportsLayoutInfo;
        if (ViewportsManager.Instance.CurrentViewport != null)
        {
            ViewportsManager.Instance.AddNewViewport(ViewportsManager.Instance.CurrentViewport.LocalIndex);
        }
        else
        {
            ViewportsManager.Instance.AddNewViewport(layoutInfo.NumOfViewport - 1);
        }
    }

    /// <summary>
    /// Removes only the focused viewport. With no viewport focused, nothing is removed.
    /// </summary>
    public void HandleDeleteViewport(VoidDelegator callback = null)
    {
        if (ViewportsManager.Instance.CurrentViewport != null)
        {
            ViewportsManager.Instance.removeViewport(ViewportsManager.Instance.CurrentViewport.LocalIndex);
        }
    }

    /// <summary>
    /// The hide and show handlers set both minimized flags in the saved layout preferences to the
    /// same value.
    /// </summary>
    public void HandleHideAllPanels(VoidDelegator callback = null)
    {
        Preferences.Instance.LayoutInfo.IsBuildingPalettePanelMinimized = true;
        Preferences.Instance.LayoutInfo.IsRightPanelMinimized = true;
    }

    public void HandleShowAllPanels(VoidDelegator callback = null)
    {
        Preferences.Instance.LayoutInfo.IsBuildingPalettePanelMinimized = false;
        Preferences.Instance.LayoutInfo.IsRightPanelMinimized = false;
    }

    public void HandleEnterFullScreen(VoidDelegator callback = null)
    {
        // Sets Unity's Screen.fullScreen. The platform applies the mode change.
        Screen.fullScreen = true;
    }

    public void HandleExitFullScreen(VoidDelegator callback = null)
    {
        Screen.fullScreen = false;
    }

    public void HandleGotoMyBaseplate(VoidDelegator callback = null)
    {
        Application.OpenURL("https://www.privinex.com/v2/build/baseplate.page");
    }

    public void HandleAboutStudio(VoidDelegator callback = null)
    {
        AboutDialog.Instantiate();
    }

    /// <summary>
    /// The flags are cleared before acting, so each request is handled once, even if the progress
    /// box already exists or is already gone.
    /// </summary>
    void Update()
    {
        if (isNeedToInitiateProgressBar == true)
        {
            isNeedToInitiateProgressBar = false;
            if (ProgressBox.current == null)
            {
                // Creates the box only if none is open, labels it, and starts progress at 0 out of
                // 1.
                ProgressBox.Instance(false, true, (int)UnknownErrorCode.Ins_Export);
                ProgressBox.current.Text = "Exporting...";
                ProgressBox.current.setProgressInfo(0, 1);
            }
        }

        if (isNeedToHideProgressBar == true)
        {
            isNeedToHideProgressBar = false;
            if (ProgressBox.current != null)
            {
                ProgressBox.current.Complete(null);
            }
        }
    }

    /// <summary>
    /// Returns true when the UI's selected object has a UIInput component, which is how the edit
    /// and camera handlers detect a focused text field.
    /// </summary>
    private bool IsLastSelectedObjectTextBox()
    {
        if (UICamera.selectedObject != null
            && UICamera.selectedObject.transform.GetComponent<UIInput>() != null)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Publishes this instance for static access. Code that runs before this Start finds Current
    /// null.
    /// </summary>
    void Start()
    {
        Ins_MenuHandler.Current = this;
    }
}

/*
 * Manages the step editor's 3D viewport: camera orientation and projection, zooming, background
 * color, anchor layout and the viewport's context menu actions. The orbit control is fetched from
 * the camera rig and used by most methods. Per-model camera state is saved when a file is about to
 * open and restored when the active model changes. A model with no saved state is reset instead
 * and zoomed to fit in Update once it has fully loaded. While a model is loading, bounds updates
 * nudge the camera toward the loaded bounds a limited step per frame.
 */
using System.Collections.Generic;
using UnityEngine;
using Script.Services;

public class Ins_StepEditor_Viewport : MonoBehaviour {
    public static Ins_StepEditor_Viewport Current;
    /// <summary>
    /// Remembers whether the last projection choice was Free (perspective) or Orthogonal, so
    /// OnChangeCameraRotation can return to it after the user orbits away from a fixed view.
    /// </summary>
    private bool isPerspectiveDefault = true;
    /// <summary>
    /// Set when a newly active model has no stored camera state; Update consumes it once the model
    /// is fully loaded.
    /// </summary>
    private bool isNeedZoomToFit = false;
    private bool isOrthogonalViewMode = false;

    public bool IsOrthogonalViewMode {
        get {
            return this.isOrthogonalViewMode;
        }
        set {
            // Every assignment reapplies the projection to all rig cameras, even if the value is
            // unchanged.
            this.isOrthogonalViewMode = value;
            this.updateViewportCamera();
        }
    }
    // This part allows users to switch camera position by ui
    public DropDownList m_dropdownListForCamera;

    // [camera orientation and position]
    public ViewportCameraRig ViewportCameraRig {
        get {
            return this.viewportCameraRig;
        }
    }


    public SBButton m_Button_ReturnToMainModel;
    public SBButton m_HighlightNewBricks;
    Ins_StepEditor_Viewport_BrickControl m_viewportBrickControl;

    public Ins_StepEditor_Viewport_BrickControl ViewportBrickControl {
        get {
            if (m_viewportBrickControl == null) {
                // Looked up on first access and cached; if the component is absent this stays null
                // and is looked up again on the next access.
                m_viewportBrickControl = GetComponent<Ins_StepEditor_Viewport_BrickControl>();
            }
            return m_viewportBrickControl;
        }
    }

    [SerializeField]
    private ViewportCameraRig viewportCameraRig;
    private OrbitControl orbitControl;
    private UIWidget viewport_Widget;
    /// <summary>
    /// Keyed by model object, holding the orbit state exported before a file opens. Entries are not
    /// removed in this class, so a model object seen again restores its stored view.
    /// </summary>
    private Dictionary<LDrawModel, CameraControlInfo> modelToCameraControlInfoDic = new Dictionary<LDrawModel, CameraControlInfo>();
    public void SetCameraOrientation(CameraOrientationT orientationT) {
        // The orbit control is positioned first; the rest only updates the dropdown sprite, the
        // remembered projection default and the projection mode.
        this.orbitControl.setFromPosByCameraOrientation(orientationT);

        string spriteNameToShow = null;
        switch (orientationT) {
        case CameraOrientationT.Front:
            spriteNameToShow = "viewport-front";
            break;
        case CameraOrientationT.Back:
            spriteNameToShow = "viewport-back";
            break;
        case CameraOrientationT.Left:
            spriteNameToShow = "viewport-left";
            break;
        case CameraOrientationT.Right:
            spriteNameToShow = "viewport-right";
            break;
        case CameraOrientationT.Top:
            spriteNameToShow = "viewport-bottom";
            break;
        case CameraOrientationT.Bottom:
            spriteNameToShow = "viewport-top";
            break;
        case CameraOrientationT.Free:
            spriteNameToShow = "viewport-camera";
            // Only Free and Orthogonal change the default that OnChangeCameraRotation falls back
            // to.
            this.isPerspectiveDefault = true;
            break;
        case CameraOrientationT.Orthogonal:
            spriteNameToShow = "viewport-orthogonal";
            this.isPerspectiveDefault = false;
            break;
        }
        if (spriteNameToShow != null) {
            this.m_dropdownListForCamera.SetSpriteByName(spriteNameToShow);
        }
        // Every fixed orientation, including Orthogonal, switches to orthographic projection; only
        // Free uses perspective.
        if (orientationT == CameraOrientationT.Free) {
            this.IsOrthogonalViewMode = false;
        } else {
            this.IsOrthogonalViewMode = true;
        }
    }

    private void OnCameraOrientationSelected(SBMenuItem item) {
        // Matches on the GameObject name of the menu item; unknown names change nothing but still
        // close the menu.
        switch (item.name) {
        case "Free":
            this.SetCameraOrientation(CameraOrientationT.Free);
            // Free also resets the orbit control after the orientation has been applied.
            this.orbitControl.reset(true);
            break;
        case "Front":
            this.SetCameraOrientation(CameraOrientationT.Front);
            break;
        case "Back":
            this.SetCameraOrientation(CameraOrientationT.Back);
            break;
        case "Left":
            this.SetCameraOrientation(CameraOrientationT.Left);
            break;
        case "Right":
            this.SetCameraOrientation(CameraOrientationT.Right);
            break;
        case "Top":
            this.SetCameraOrientation(CameraOrientationT.Top);
            break;
        case "Bottom":
            this.SetCameraOrientation(CameraOrientationT.Bottom);
            break;
        case "Orthogonal":
            this.SetCameraOrientation(CameraOrientationT.Orthogonal);
            break;
        }
        this.OnPopUpMenuCanceled();
        
    }

    private void OnChangeCameraRotation() {
        // Orbiting leaves any fixed view, so the camera goes back to Free or Orthogonal, depending
        // on the last projection choice.
        if (isPerspectiveDefault) {
            this.SetCameraOrientation(CameraOrientationT.Free);
        }
        else {
            this.SetCameraOrientation(CameraOrientationT.Orthogonal);
        }
    }
    private void OnPopUpMenuCanceled() {
        if (this.m_dropdownListForCamera != null) {
            this.m_dropdownListForCamera.GetComponent<UIToggle>().value = false;
        }
    }
    private void updateViewportCamera() {
        if (isOrthogonalViewMode) {
            // This can run before Start, so the orbit control is fetched here when missing,
            // because the orthographic size below needs it.
            if (this.orbitControl == null) {
                this.getChildComponents();
            }
            IList<Camera> cameras = this.ViewportCameraRig.Cameras;
            for (int i = 0; i < cameras.Count; i++) {
                cameras[i].orthographic = true;
            }
            // The orthographic size follows the zoom distance: a distance of 400 gives a full size
            // of 100. Zoom changes call this again through onChangeZoom.
            this.ViewportCameraRig.UIViewport.fullSize = this.orbitControl.ZoomDistance / 4;
        } else {
            IList<Camera> cameras = this.ViewportCameraRig.Cameras;
            for (int i = 0; i < cameras.Count; i++) {
                cameras[i].orthographic = false;
            }
        }
    }
    //***********************************************************************
    //   Camera control
    //***********************************************************************
    public void zoomIn() {
        // Each call scales the distance by 0.8, so two calls take 400 to 256. zoomOut scales by
        // 1.2, so one of each gives 0.8 × 1.2 = 0.96, not the starting distance.
        this.orbitControl.ZoomDistance *= 0.8f;
    }

    public void zoomOut() {
        this.orbitControl.ZoomDistance *= 1.2f;
    }

    /// <summary>
    /// Called repeatedly while a model loads. Each call moves the orbit target toward the bounds
    /// center by at most 1000 units per second and only ever zooms out, by at most a factor of 1 +
    /// deltaTime, so the view follows growing bounds gradually.
    /// </summary>
    public void ZoomToFitWithBounds(Bounds bounds) {
        Camera uiRelatedCam = UICamera.list.buffer[0].GetComponent<Camera>();
        Camera raycastCamera = this.ViewportCameraRig.RaycastCamera;
        UIViewport uiViewport = this.ViewportCameraRig.UIViewport;
        // The viewport's corners are converted to screen pixels with the first UI camera, giving
        // the center and size that the bounds are fitted against.
        Vector3 topLeftPos = uiRelatedCam.WorldToScreenPoint(uiViewport.topLeft.position);
        Vector3 bottomRightPos = uiRelatedCam.WorldToScreenPoint(uiViewport.bottomRight.position);

        Vector3 screenCenterPos = new Vector3((topLeftPos.x + bottomRightPos.x) / 2, (topLeftPos.y + bottomRightPos.y) / 2, 0);
        // Screen y grows upward, so the height is top minus bottom.
        Vector3 screenDimensions = new Vector3(bottomRightPos.x - topLeftPos.x, topLeftPos.y - bottomRightPos.y, 0);

        Vector3 targetPos = this.orbitControl.TargetPos;
        Vector3 centerPosOfBounds = bounds.center;
        Vector3 dirVecToTargetPos = centerPosOfBounds - targetPos;
        float valStayInPlaceThreshold = 1000 * Time.deltaTime;
        // At 60 frames per second the step is about 16.7 units; a center closer than that is
        // snapped to directly.
        if (dirVecToTargetPos.magnitude < valStayInPlaceThreshold) {
            this.orbitControl.TargetPos = centerPosOfBounds;
        } else {
            this.orbitControl.TargetPos = targetPos + dirVecToTargetPos.normalized * valStayInPlaceThreshold;
        }
        //  zoom distance
        Vector3 screenPos; Vector3 testPos;
        Vector3[] partBoundVetices = new Vector3[2] { bounds.min, bounds.max };


        float zoom_out_avg_dist = 0;
        float zoom_out_avg_dist_vert = 0;

        // The eight box corners come from picking min or max per axis. The largest horizontal and
        // vertical pixel offsets from the viewport center are kept.
        for (int i = 0; i < 2; i++) {
            for (int j = 0; j < 2; j++) {
                for (int k = 0; k < 2; k++) {
                    testPos.x = partBoundVetices[i].x;
                    testPos.y = partBoundVetices[j].y;
                    testPos.z = partBoundVetices[k].z;
                    screenPos = raycastCamera.WorldToScreenPoint(testPos);
                    zoom_out_avg_dist = Mathf.Max(zoom_out_avg_dist, Mathf.Abs(screenPos.x - screenCenterPos.x));
                    zoom_out_avg_dist = Mathf.Max(zoom_out_avg_dist, Mathf.Abs(screenPos.x - screenCenterPos.x));

                    zoom_out_avg_dist_vert = Mathf.Max(zoom_out_avg_dist_vert, Mathf.Abs(screenPos.y - screenCenterPos.y));
                    zoom_out_avg_dist_vert = Mathf.Max(zoom_out_avg_dist_vert, Mathf.Abs(screenPos.y - screenCenterPos.y));
                }
            }
        }

        // A ratio above 1 means the bounds overflow that axis: an offset of 300 pixels in a
        // 500-pixel-wide viewport gives 2 × 300 / 500 = 1.2.
        float zoomTimes_for_hor = 2 * zoom_out_avg_dist / screenDimensions.x;
        float zoom_out_avg_dist_vert_zoomTimes = 2 * zoom_out_avg_dist_vert / screenDimensions.y;

        float zoomRate = Mathf.Max(zoomTimes_for_hor, zoom_out_avg_dist_vert_zoomTimes);
        float valZoomDistThreshold = 1f * Time.deltaTime;
        // Zooms out only. With deltaTime 0.02, a rate of 1.2 is limited to 1.02 per call, and
        // rates at or below 1 leave the distance unchanged.
        if (zoomRate > 1) {
            if (zoomRate > 1 + valZoomDistThreshold) {
                zoomRate = 1 + valZoomDistThreshold;
            }
            this.orbitControl.ZoomDistance *= zoomRate;
        }
    }
    public void zoomToFit() {
        // using ui related camera coordinate system
        Camera uiRelatedCam = UICamera.list.buffer[0].GetComponent<Camera>();
        Camera raycastCamera = this.ViewportCameraRig.RaycastCamera;
        UIViewport uiViewport = this.ViewportCameraRig.UIViewport;
        Vector3 topLeftPos = uiRelatedCam.WorldToScreenPoint(uiViewport.topLeft.position);
        Vector3 bottomRightPos = uiRelatedCam.WorldToScreenPoint(uiViewport.bottomRight.position);

        Vector3 screenCenterPos = new Vector3((topLeftPos.x + bottomRightPos.x) / 2, (topLeftPos.y + bottomRightPos.y) / 2, 0);
        Vector3 screenDimensions = new Vector3(bottomRightPos.x - topLeftPos.x, topLeftPos.y - bottomRightPos.y, 0);

        // A temporary part wrapping the active model supplies its bounds vertices and center; its
        // Model is cleared again at the end.
        LDrawPart temporaryPart = new LDrawPart();
        temporaryPart.Model = Ins_StepEditor.Current.ActiveModel;
        Vector3[] partBoundVetices = temporaryPart.getBoundsVertices();
        Vector3 centerPosOfPart = temporaryPart.getCenter();
        this.orbitControl.TargetPos = centerPosOfPart;

        //  zoom distance
        Vector3 screenPos;
        // An empty model or missing bounds falls back to a distance of 400.
        if (partBoundVetices == null || temporaryPart.AllSubBricks.Count == 0) {
            orbitControl.ZoomDistance = 400f;
        } else {
            // Up to ten rounds. Each round projects the bounds vertices, and if the larger
            // overflow ratio is outside 0.95 to 1.05, the distance is multiplied by it: 1.5 takes
            // 400 to 600, and 0.5 takes it to 200. The model is therefore fitted in both
            // directions.
            int zoomIterTrialCount = 10;
            for (int i = 0; i < zoomIterTrialCount; i++) {
                float zoom_out_avg_dist = 0;
                float zoom_out_avg_dist_vert = 0;

                foreach (Vector3 testPos in partBoundVetices) {
                    screenPos = raycastCamera.WorldToScreenPoint(testPos);
                    zoom_out_avg_dist = Mathf.Max(zoom_out_avg_dist, Mathf.Abs(screenPos.x - screenCenterPos.x));
                    zoom_out_avg_dist = Mathf.Max(zoom_out_avg_dist, Mathf.Abs(screenPos.x - screenCenterPos.x));

                    zoom_out_avg_dist_vert = Mathf.Max(zoom_out_avg_dist_vert, Mathf.Abs(screenPos.y - screenCenterPos.y));
                    zoom_out_avg_dist_vert = Mathf.Max(zoom_out_avg_dist_vert, Mathf.Abs(screenPos.y - screenCenterPos.y));
                }

                float zoomTimes_for_hor = 2 * zoom_out_avg_dist / screenDimensions.x;
                float zoom_out_avg_dist_vert_zoomTimes = 2 * zoom_out_avg_dist_vert / screenDimensions.y;

                float zoomRate = Mathf.Max(zoomTimes_for_hor, zoom_out_avg_dist_vert_zoomTimes);
                if (zoomRate > 0.95f && zoomRate < 1.05) {
                    break;
                } else {
                    orbitControl.ZoomDistance *= zoomRate;
                }
            }
        }
        temporaryPart.Model = null;
    }

    //***********************************************************************
    //   Background Color Control
    //***********************************************************************
    public Color GetBackgroundColor() {
        return this.ViewportCameraRig.BackgroundCamera.backgroundColor;
    }

    public void reConfigureBackgroundColor() {
        // Reads the background color from preferences; the overload below applies an explicit
        // color instead.
        this.ViewportCameraRig.BackgroundCamera.backgroundColor =
            Preferences.Instance.Appearance.BackGroundColor.Value;
    }
    public void reConfigureBackgroundColor(Color color) {
        this.ViewportCameraRig.BackgroundCamera.backgroundColor = color;
    }
    public void reConfigure() {
        this.ViewportCameraRig.BackgroundCamera.backgroundColor =
            Preferences.Instance.Appearance.BackGroundColor.Value;
        // Anchors the widget to its parent and re-runs anchoring for every child widget. Start
        // subscribes this to the parent's anchor updates, so it repeats whenever those change.
        this.viewport_Widget.SetAnchor(this.transform.parent);
        this.viewport_Widget.updateAnchors = UIRect.AnchorUpdate.OnUpdateParentAnchors;
        UIWidget[] widgets = this.GetComponentsInChildren<UIWidget>();
        for (int i = 0; i < widgets.Length; i++) {
            widgets[i].UpdateAnchors();
        }
    }
    //***********************************************************************
    //   Pop up menu call back.
    //***********************************************************************
    private void OnPopUpMenuItemSelected(SBMenuItem menuItem) {
        switch (menuItem.OriginalText) {
        case "Pan to cursor":
            if (SelectionManager.Instance.PointingBrickInfo.PointingBrick != null) {
                this.orbitControl.TargetPos = SelectionManager.Instance.PointingBrickInfo.PointingBrick.Position;
            } else {
                this.orbitControl.TargetPos = SelectionManager.Instance.HeaderBrick.Position;
            }
            this.orbitControl.IsNeedToSetTransform = true;
            break;
        case "Reset camera origin":
            this.zoomToFit();
            break;
        }
    }

    private void OnPopUpMenuItemWithHistorySelected(List<SBMenuItem> menuItemList) {
        if (menuItemList == null || menuItemList.Count == 0) {
            return;
        }
        // The last entry names the top-level menu and entry 0 the chosen item, so the outer switch
        // picks the menu and the inner switches pick the leaf.
        SBMenuItem currentMenuItem = menuItemList[0];

        switch (menuItemList[menuItemList.Count - 1].OriginalText) {
        case "Pan to cursor":
            if (Ins_MenuHandler.Current != null) {
                Ins_MenuHandler.Current.HandleSetAsOrigin(orbitControl,
                                                          this.ViewportBrickControl.HittedPosForPopUpMenu,
                                                          null);
            }
            break;
        case "Reset camera origin":
            this.zoomToFit();
            break;
        case "Submodel":
            {
                switch (currentMenuItem.OriginalText) {
                case "View":
                    if (Ins_StepEditor.Current != null) {
                        // Opens the model of the first selected part, which fires the active-model
                        // change handlers, including the dropdown's record keeping.
                        Ins_StepEditor.Current.ActiveModel = SelectionManager.Instance.SelectingList[0].Model;
                    }
                    break;
                case "Create":
                    if (Ins_StepEditor_Viewport_UI.Current != null) {
                        Ins_StepEditor_Viewport_UI.Current.HandleCreateASubModel();
                    }
                    break;
                case "Release":
                    if (Ins_StepEditor_Viewport_UI.Current != null) {
                        Ins_StepEditor_Viewport_UI.Current.HandlePartsOutASubModel();
                    }
                    break;
                case "Unlink":
                    BelleMexWrapper.Instance.unlinkSubModel(SelectionManager.Instance.SelectingList[0], true);
                    break;
                case "Link":
                    if (Ins_StepEditor_Viewport_UI.Current != null) {
                        Ins_StepEditor_Viewport_UI.Current.HandleLinkSubmodels();
                    }
                    break;
                }
            }
            break;
        case "Orientation":
            {
                switch (currentMenuItem.OriginalText) {
                case "Rotate CW":
                    // Each orientation action reuses the axis that the matching arrow-key shortcut
                    // rotates around.
                    BelleMexWrapper.Instance.RotateModelOrientation(KeyboardShortCutManager.getRelativeAxisForRotation(KeyCode.LeftArrow), true);
                    break;
                case "Rotate CCW":
                    BelleMexWrapper.Instance.RotateModelOrientation(KeyboardShortCutManager.getRelativeAxisForRotation(KeyCode.RightArrow), true);
                    break;
                case "Flip 90'":
                    BelleMexWrapper.Instance.RotateModelOrientation(KeyboardShortCutManager.getRelativeAxisForRotation(KeyCode.UpArrow), true);
                    break;
                case "Flip -90'":
                    BelleMexWrapper.Instance.RotateModelOrientation(KeyboardShortCutManager.getRelativeAxisForRotation(KeyCode.DownArrow), true);
                    break;
                }
            }
            break;
        case "Move To":
            switch (currentMenuItem.OriginalText) {
            case "New Step Before":
                Ins_StepEditor_Viewport_UI.MoveSelectingBrickToPrevStep(true);
                break;
            case "New Step After":
                Ins_StepEditor_Viewport_UI.MoveSelectingBrickToNextStep(true);
                break;
            case "Step Before":
                Ins_StepEditor_Viewport_UI.MoveSelectingBrickToPrevStep(false);
                break;
            case "Step After":
                Ins_StepEditor_Viewport_UI.MoveSelectingBrickToNextStep(false);
                break;
            case "First Step":
                if (Ins_StepEditor.Current != null) {
                    Ins_StepEditor_Viewport_UI.MoveSelectedBricksToStep(Ins_StepEditor.Current.ActiveModel.Steps[0]);
                }
                break;
            case "Last Step":
                if (Ins_StepEditor.Current != null) {
                    Ins_StepEditor_Viewport_UI.MoveSelectedBricksToStep(Ins_StepEditor.Current.ActiveModel.Steps[Ins_StepEditor.Current.ActiveModel.Steps.Count-1]);
                }
                break;
            
            default:
                {
                    // Other entries are numbered step labels. A text such as "Step 3" is split on
                    // the space, parsed as 3 and moved to Steps[2]; a text without a numeric
                    // second word makes int.Parse throw.
                    if (menuItemList.Count > 1) {
                        int stepIndex = int.Parse(currentMenuItem.OriginalText.Split(' ')[1]) - 1;
                        LDrawStep step = LoadedFileService.Instance.LoadedFile.ActiveModel.Steps[stepIndex];
                        if (Ins_StepEditor.Current != null) {
                            Ins_StepEditor_Viewport_UI.MoveSelectedBricksToStep(step);
                        }
                    }
                }
                break;
            }
            break;
        }
    }
    private void OnHandlePrepareOpenLDrawFile()
    {
        // Saves the orbit state of the model being left before a new file opens, creating the
        // dictionary entry on first use so OnHandleCompleteOpenModel can restore it.
        LDrawModel activeModel = null;
        if (Ins_StepEditor.Current != null)
        {
            activeModel = Ins_StepEditor.Current.ActiveModel;
        }
        if (activeModel != null) {
            CameraControlInfo controlInfo;
            if (!this.modelToCameraControlInfoDic.TryGetValue(activeModel, out controlInfo)) {
                controlInfo = new CameraControlInfo();
                this.modelToCameraControlInfoDic.Add(activeModel, controlInfo);
            }
            this.orbitControl.exportTo(controlInfo);
        }

    }
    //***********************************************************************
    //   Event Raised.
    //***********************************************************************
    private void OnHandleCompleteOpenModel()
    {
        LDrawModel model = Ins_StepEditor.Current.ActiveModel;
        CameraControlInfo controlInfo;
        // Runs on every active-model change. Stored state is reapplied; otherwise the camera is
        // reset and zoom-to-fit is deferred to Update until the model is fully loaded.
        if (!this.modelToCameraControlInfoDic.TryGetValue(model, out controlInfo)) {
            this.isNeedZoomToFit = true;
            this.orbitControl.reset(false);
        } else {
            this.orbitControl.apply(controlInfo, false, false);
        }
        // The return button shows only when a model other than the main model at index 0 is
        // active.
        this.m_Button_ReturnToMainModel.gameObject.SetActive(model != Script.Services.LoadedFileService.Instance.LoadedFile.SubModels[0]);
    }
    private void OnHandleCloseAll() {
        // Closing all files, or changing the loaded file below, resets the orbit control without
        // touching the stored per-model states.
        this.orbitControl.reset(false);
    }
    //***********************************************************************
    //   File IO
    //***********************************************************************
    private void OnFileChanged() {
        this.orbitControl.reset(false);
    }
    /************************************************************************
     *  $ Component Lifecycle.
     ***********************************************************************/
    private void getChildComponents() {
        this.orbitControl = this.ViewportCameraRig.OrbitControl;
        this.viewport_Widget = this.GetComponent<UIWidget>();
    }
    // for binding callback
    void Start() {
        // The orbit control must be fetched before the handlers below subscribe to it. Current is
        // assigned last, after reConfigure.
        this.getChildComponents();
        this.transform.parent.GetComponent<UIWidget>().onUpdateParentAnchors += this.reConfigure;
        // popup menu
        this.GetComponent<SBPopupListRoot>().onSelectMenuItemWithHistory += OnPopUpMenuItemWithHistorySelected;
        // Camera Orientation
        this.orbitControl.onChangeRotation += this.OnChangeCameraRotation;
        // Zoom changes reapply the projection so the orthographic size tracks the new distance.
        this.orbitControl.onChangeZoom += ()=>{
            this.updateViewportCamera();
        };
        this.m_dropdownListForCamera.onItemSelect = OnCameraOrientationSelected;

        // The return button delegates to the submodel dropdown, which pops one level of its model
        // history.
        EventDelegate.Add(this.m_Button_ReturnToMainModel.onClick, () => {
            if (Ins_StepEditor_SubModelSelectionDropDown.Current != null) {
                Ins_StepEditor_SubModelSelectionDropDown.Current.ReturnToParent();
            }
        });

        EventDelegate.Add(this.m_HighlightNewBricks.onClick, this.HandleHighlightNewBricks);
        // The highlight button starts pressed when ghost mode is off, matching the state
        // HandleHighlightNewBricks keeps.
        if (InstructionModeUIManager.Current != null && !InstructionModeUIManager.Current.UseGhostModeInBuildingSteps) {
            this.m_HighlightNewBricks.IsChecked = true;
            this.m_HighlightNewBricks.SetState(SBButtonColor.State.Pressed, false);
        }

        BelleMex.Instance.onPrepareOpenLDrawFile += this.OnHandlePrepareOpenLDrawFile;
        LoadedFileService.Instance.FileChanged += this.OnFileChanged;
        BelleMex.Instance.onCloseAll += this.OnHandleCloseAll;
        // Bounds updates during loading drive the gradual ZoomToFitWithBounds.
        BelleMex.Instance.onLoadingModelBoundsUpdated += this.ZoomToFitWithBounds;
        EventDelegate.Add(Ins_StepEditor.onActiveModelChanged, this.OnHandleCompleteOpenModel);
        this.reConfigure();
        Ins_StepEditor_Viewport.Current = this;
    }

    private void HandleHighlightNewBricks() {
        // Toggles ghost mode, asks the editor to redraw the current step, and shows the button
        // pressed while ghost mode is off.
        InstructionModeUIManager.Current.UseGhostModeInBuildingSteps = !InstructionModeUIManager.Current.UseGhostModeInBuildingSteps;
        Ins_StepEditor.Current.NotifyCurrentStepModified();
        if (!InstructionModeUIManager.Current.UseGhostModeInBuildingSteps) {
            this.m_HighlightNewBricks.IsChecked = true;
            this.m_HighlightNewBricks.SetState(SBButtonColor.State.Pressed, false);
        } else {
            this.m_HighlightNewBricks.IsChecked = false;
            this.m_HighlightNewBricks.SetState(SBButtonColor.State.Normal, false);
        }
    }

    void Update() {
        if (LoadedFileService.Instance.LoadedFile == null)
            return;
        // Waits for the active model to be fully loaded so zoomToFit sees the complete bounds; the
        // flag stays set until then.
        if (isNeedZoomToFit && Ins_StepEditor.Current != null) {
            if (Ins_StepEditor.Current.ActiveModel.IsFullyLoaded) {
                this.isNeedZoomToFit = false;
                this.zoomToFit();
            }
        }
    }

    void OnDestroy() {
        EventDelegate.Remove(this.m_HighlightNewBricks.onClick, this.HandleHighlightNewBricks);
        this.transform.parent.GetComponent<UIWidget>().onUpdateParentAnchors -= this.reConfigure;
        // The loader events are detached only when the loader instance is non-null.
        if (BelleMex.Instance != null) {
            BelleMex.Instance.onPrepareOpenLDrawFile -= this.OnHandlePrepareOpenLDrawFile;
            LoadedFileService.Instance.FileChanged -= this.OnFileChanged;
            BelleMex.Instance.onCloseAll -= this.OnHandleCloseAll;
            BelleMex.Instance.onLoadingModelBoundsUpdated -= this.ZoomToFitWithBounds;
        }
        EventDelegate.Remove(Ins_StepEditor.onActiveModelChanged, this.OnHandleCompleteOpenModel);
    }
}

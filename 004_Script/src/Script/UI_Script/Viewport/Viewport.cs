/*
 * Drives one editor viewport panel. It finds its child camera rig, orbit control, border, resize
 * bars, camera dropdown and lock button, then lays the panel out from the stored viewport layout
 * preferences and keeps camera projection, orientation and zoom in step with user input.
 * Zoom-to-fit is only requested through flags; Update starts a coroutine once the active model is
 * fully loaded, and that coroutine rescales the orbit distance frame by frame until the target
 * bounds roughly fill the viewport. Right-click menu choices are dispatched on their top-level
 * entry to the selection, clipboard, palette, submodel, align and orientation handlers. Camera
 * state is saved per model before a model switch and restored after it, with the recently-opened
 * list, or a reset plus zoom-to-fit, as fallbacks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PriviNex.PartUtils;
using Script.ActivityTracking;
using Script.PriviNex;
using Script.PriviNex.Analytics;
using Script.Preference;
using Script.Services;
using Script.StudioZenject.Signals;
using Script.Supports;
using Script.UI_Script;
using Script.UI_Script.ActionPalette;
using Script.UndoRedo;
using Studio.Backend;
using UnityEngine;
using Zenject;

namespace Script.UI_Script.Viewport
{
    /// <summary>
    /// Unity component for one viewport slot. Zenject must run Init before Start, because Start and
    /// the event handlers use the injected services.
    /// </summary>
    public class Viewport : MonoBehaviour
    {
        /// <summary>
        /// Labels compared with SBMenuItem.OriginalText in the context menu handler. The top-level
        /// labels are matched against the last entry of the menu history, and the sub-item labels
        /// only against the first entry.
        /// </summary>
        private const string k_ContextMenuString_Front = "Front";
        private const string k_ContextMenuString_Back = "Back";
        private const string k_ContextMenuString_Left = "Left";
        private const string k_ContextMenuString_Right = "Right";
        private const string k_ContextMenuString_Top = "Top";
        private const string k_ContextMenuString_Bottom = "Bottom";
        private const string k_ContextMenuString_AddViewport = "Add Viewport";
        private const string k_ContextMenuString_DeleteViewport = "Delete Viewport";
        private const string k_ContextMenuString_Copy = "Copy";
        private const string k_ContextMenuString_Cut = "Cut";
        private const string k_ContextMenuString_Paste = "Paste";
        private const string k_ContextMenuString_Delete = "Delete";
        private const string k_ContextMenuString_Merge = "Merge";
        private const string k_ContextMenuString_Split = "Split";
        private const string k_ContextMenuString_Replace = "Replace";
        private const string k_ContextMenuString_Hide = "Hide";
        private const string k_ContextMenuString_Lock = "Lock";
        private const string k_ContextMenuString_ReferenceImage = "Reference Image";
        private const string k_ContextMenuString_Overlay = "Overlay";
        private const string k_ContextMenuString_Scale = "Scale";
        private const string k_ContextMenuString_PanToCursor = "Pan to cursor";
        private const string k_ContextMenuString_Move = "Move";
        private const string k_ContextMenuString_ResetCameraOrigin = "Reset camera origin";
        private const string k_ContextMenuString_AddToPalette = "Add To Palette";
        private const string k_ContextMenuString_Submodel = "Submodel";
        private const string k_ContextMenuString_Submodel_View = "View";
        private const string k_ContextMenuString_Submodel_Create = "Create";
        private const string k_ContextMenuString_Submodel_Edit = "Edit";
        private const string k_ContextMenuString_Submodel_Release = "Release";
        private const string k_ContextMenuString_Submodel_Unlink = "Unlink";
        private const string k_ContextMenuString_Align = "Align";
        /// <summary>
        /// The Align sub-labels repeat the view names "Left", "Right" and so on without clashing.
        /// They are compared only with the chosen leaf, and only after the top-level entry has
        /// matched Align.
        /// </summary>
        private const string k_ContextMenuString_Align_Left = "Left";
        private const string k_ContextMenuString_Align_Right = "Right";
        private const string k_ContextMenuString_Align_Front = "Front";
        private const string k_ContextMenuString_Align_Back = "Back";
        private const string k_ContextMenuString_Align_Top = "Top";
        private const string k_ContextMenuString_Align_Bottom = "Bottom";
        private const string k_ContextMenuString_Orientation = "Orientation";
        private const string k_ContextMenuString_Orientation_RotateCW = "Rotate CW";
        private const string k_ContextMenuString_Orientation_RotateCCW = "Rotate CCW";
        private const string k_ContextMenuString_Orientation_Flip90 = "Flip 90'";
        private const string k_ContextMenuString_Orientation_FlipN90 = "Flip -90'";

        /// <summary>
        /// These five services are assigned by the Zenject Init method and stay null until it runs.
        /// </summary>
        private Script.UI_Script.ActionPalette.IActionPaletteService _actionPaletteService;
        private ILoadedFileService _loadedFileService;
        private LockReferenceImageDialog.Factory _lockReferenceImageDialogFactory;
        private UIWidget _parentUIWidget;
        private IReferenceImagePreferences _referenceImagePreferences;
        private SignalBus _signalBus;
        /// <summary>
        /// Border tint while the viewport is not selected. It is public so it can be set in the
        /// Inspector.
        /// </summary>
        public Color defaultcolor;
        /// <summary>
        /// Camera orientation dropdown. setSelected shows it only while this viewport is selected.
        /// </summary>
        private DropDownList dropdownListForCamera;
        /// <summary>
        /// Pending zoom-to-fit request. Update consumes it once the active model is fully loaded.
        /// </summary>
        private bool isNeedZoomToFit;
        /// <summary>
        /// True while zoomToFit_Co is running. It stops Update from starting a second run, and it
        /// stops the model-open handler from resetting the camera in some branches.
        /// </summary>
        private bool isOnZoomToFit;
        /// <summary>
        /// Backing field for IsOrthogonalViewMode. It is also saved with each model's camera state.
        /// </summary>
        private bool isOrthogonalViewMode;
        /// <summary>
        /// Chooses whether the next fit measures the selection or the whole active model. The
        /// coroutine clears it when it ends.
        /// </summary>
        private bool isZoomToFitOnlyForSelectedBricks;
        private SBButton m_Button_Lock;
        private UISprite m_Sprite_Lock;
        [SerializeField]
        private Viewport_BrickControl m_viewportBrickControl;
        /// <summary>
        /// Border sprite. It is tinted selectingColor or defaultcolor, and a null value here is
        /// used as the sign that getChildComponents has not run yet.
        /// </summary>
        private UISprite mBorder_Sprite;
        private Transform mCameraForActionPaletteTrs;
        private UIWidget mHorizontalResizeBar_UIWidget;
        private Transform mRotationToolPanelTrs;
        private UIWidget mVerticalResizeBar_UIWidget;
        private OrbitControl orbitControl;
        /// <summary>
        /// Border tint while this viewport is the selected one.
        /// </summary>
        public Color selectingColor;
        /// <summary>
        /// Split-line positions in pixels; splitPosY is measured down from the parent's top edge.
        /// reConfigure copies them from the layout preferences, and UpdateAnchors writes them back.
        /// </summary>
        private int splitPosX;
        private int splitPosY;
        /// <summary>
        /// This object's own UIWidget, which reConfigure anchors to the parent widget.
        /// </summary>
        private UIWidget viewport_Widget;
        /// <summary>
        /// GameObject whose Camera is switched between orthographic and perspective together with
        /// the rig cameras.
        /// </summary>
        private GameObject viewportCameraForActionPalette_go;

        /// <summary>
        /// Assigned by getChildComponents, so it stays null until Start or a lazy lookup has run.
        /// </summary>
        public ViewportCameraRig ViewportCameraRig { get; private set; }

        /// <summary>
        /// Returns the serialized component, or looks it up on this GameObject once and caches it.
        /// </summary>
        public Viewport_BrickControl ViewportBrickControl
        {
            get
            {
                if (m_viewportBrickControl == null)
                {
                    m_viewportBrickControl = GetComponent<Viewport_BrickControl>();
                }

                return m_viewportBrickControl;
            }
        }

        /// <summary>
        /// The setter reapplies the projection to every camera at once, so callers need no separate
        /// refresh.
        /// </summary>
        public bool IsOrthogonalViewMode
        {
            get
            {
                return isOrthogonalViewMode;
            }
            set
            {
                isOrthogonalViewMode = value;

                UpdateViewportCamera();
            }
        }

        /// <summary>
        /// Looked up lazily by child name. If no such child exists, Find runs again on every access
        /// and returns null.
        /// </summary>
        public Transform RotationToolPanelTrs
        {
            get
            {
                if (mRotationToolPanelTrs == null)
                {
                    mRotationToolPanelTrs = transform.Find("Rotation Tool Panel");
                }

                return mRotationToolPanelTrs;
            }
        }

        /// <summary>
        /// Same child as viewportCameraForActionPalette_go, found by the same name. setSelected
        /// toggles its active state.
        /// </summary>
        public Transform CameraForActionPaletteTrs
        {
            get
            {
                if (mCameraForActionPaletteTrs == null)
                {
                    mCameraForActionPaletteTrs = transform.Find("ViewportCameraForActionPalette");
                }

                return mCameraForActionPaletteTrs;
            }
        }

        /// <summary>
        /// Index of this viewport into the layout preference arrays Positions and
        /// CameraOrientations, and into the recently-opened camera lists. It is set to -1 on close
        /// and on disable.
        /// </summary>
        public int LocalIndex { get; set; }

        /// <summary>
        /// Layout slot taken from the preferences in reConfigure. It selects the anchor offsets and
        /// which resize bars are shown.
        /// </summary>
        public ViewportsLayoutInfo.ViewportLayoutT Position { get; set; }

        /// <summary>
        /// Switches every rig camera and the action palette camera to the current projection. In
        /// orthographic mode the UIViewport size follows the orbit distance, which is why Start
        /// also hooks this method to onChangeZoom.
        /// </summary>
        public void UpdateViewportCamera()
        {
            if (isOrthogonalViewMode)
            {
                // Only this branch fetches the child components when the rig is missing.
                if (ViewportCameraRig == null)
                {
                    getChildComponents();
                }

                var cameras = this.ViewportCameraRig.Cameras;
                for (int i = 0; i < cameras.Count; i++)
                {
                    cameras[i].orthographic = true;
                }

                // The orthographic size is tied to the orbit distance. For example, a zoom
                // distance of 800 gives a fullSize of 200, so zooming also scales the orthographic
                // view.
                this.ViewportCameraRig.UIViewport.fullSize = orbitControl.ZoomDistance / 4.0f;

                // The action palette camera must match the rig cameras, otherwise tools drawn
                // through it would not line up with the model.
                viewportCameraForActionPalette_go.GetComponent<Camera>().orthographic = true;
            }
            else
            {
                var cameras = this.ViewportCameraRig.Cameras;
                for (int i = 0; i < cameras.Count; i++)
                {
                    cameras[i].orthographic = false;
                }

                viewportCameraForActionPalette_go.GetComponent<Camera>().orthographic = false;
            }
        }

        /// <summary>
        /// Shortens the orbit distance by 20%, for example from 100 to 80. IsNeedToSetTransform
        /// asks the orbit control to reapply its transform. One zoomIn followed by one zoomOut
        /// gives 100 × 0.8 × 1.2 = 96, not 100.
        /// </summary>
        public void zoomIn()
        {
            orbitControl.ZoomDistance *= 0.8f;
            orbitControl.IsNeedToSetTransform = true;
        }

        /// <summary>
        /// Lengthens the orbit distance by 20%, for example from 100 to 120.
        /// </summary>
        public void zoomOut()
        {
            orbitControl.ZoomDistance *= 1.2f;
            orbitControl.IsNeedToSetTransform = true;
        }

        // NGUI sends the mouse wheel to the viewport under the pointer: forward zooms in.
        private void OnScroll(float delta)
        {
            // A delta of exactly zero changes nothing.
            if (delta > 0f) zoomIn();
            else if (delta < 0f) zoomOut();
        }

        /// <summary>
        /// Handler for onLoadingModelBoundsUpdated. Each call moves the orbit target one
        /// fixed-speed step toward the bounds centre. If the bounds spill past the viewport, it
        /// also lengthens the distance by at most a factor of (1 + deltaTime). It never zooms in,
        /// so the camera only backs away as a model grows while it loads.
        /// </summary>
        public void ZoomToFitWithBounds(Bounds bounds)
        {
            // Uses the first registered NGUI UICamera to turn the viewport's corner transforms
            // into screen pixels, so at least one UICamera must exist.
            Camera uiCamera = UICamera.list.buffer[0].GetComponent<Camera>();
            UIViewport uiViewport = ViewportCameraRig.UIViewport;
            Camera viewportCamera = uiViewport.GetComponent<Camera>();
            Vector3 topLeft = uiCamera.WorldToScreenPoint(uiViewport.topLeft.position);
            Vector3 bottomRight = uiCamera.WorldToScreenPoint(uiViewport.bottomRight.position);
            // Screen y grows upward, so topLeft.y is the larger value. For example, topLeft
            // (100,700) and bottomRight (900,100) give a centre of (500,400) and a size of
            // (800,600).
            Vector3 viewportCenter = new Vector3((topLeft.x + bottomRight.x) / 2f, (topLeft.y + bottomRight.y) / 2f, 0);
            Vector3 viewportSize = new Vector3(bottomRight.x - topLeft.x, topLeft.y - bottomRight.y, 0);

            // --- 调整 orbitControl.TargetPos，根据 bounds 中心点调整相机的关注点（速度恒定且较慢） ---
            Vector3 currentTarget = orbitControl.TargetPos;
            Vector3 desiredTarget = bounds.center;
            Vector3 diff = desiredTarget - currentTarget;
            // The step is 1000 units per second scaled by frame time, about 16.7 units at 60 fps.
            // Snapping when the remaining gap is shorter than one step stops the target from
            // overshooting and jittering.
            float uniformSpeed = 1000f * Time.deltaTime;  // 固定速度（单位/秒），调小使移动更慢
            if (diff.magnitude < uniformSpeed)
            {
                orbitControl.TargetPos = desiredTarget;
            }
            else
            {
                orbitControl.TargetPos = currentTarget + diff.normalized * uniformSpeed;
            }
            // --- End of TargetPos 调整 ---

            Vector3 boundsScreenPos;
            // The three nested loops take x, y and z each from either min or max, so all eight box
            // corners are projected.
            Vector3[] boundsVertices = { bounds.min, bounds.max };
            // Starting at 0 keeps the occupancy non-negative. The largest horizontal and vertical
            // distances of any corner from the centre decide the fit.
            float xMax = 0f;
            float yMax = 0f;
            for (int x = 0; x < 2; x++)
            {
                for (int y = 0; y < 2; y++)
                {
                    for (int z = 0; z < 2; z++)
                    {
                        boundsScreenPos.x = boundsVertices[x].x;
                        boundsScreenPos.y = boundsVertices[y].y;
                        boundsScreenPos.z = boundsVertices[z].z;
                        boundsScreenPos = viewportCamera.WorldToScreenPoint(boundsScreenPos);
                        xMax = Mathf.Max(xMax, Mathf.Abs(boundsScreenPos.x - viewportCenter.x));
                        yMax = Mathf.Max(yMax, Mathf.Abs(boundsScreenPos.y - viewportCenter.y));
                    }
                }
            }

            // Occupancy is twice the largest half-extent divided by the viewport size, so 1 means
            // a corner touches an edge. For example, xMax 480 against a width of 800 gives 1.2.
            float xOcc = 2 * xMax / viewportSize.x;
            float yOcc = 2 * yMax / viewportSize.y;
            float result = Mathf.Max(xOcc, yOcc);

            // 缩放时的缓动速度（较慢）
            float zoomSpeed = 1f * Time.deltaTime;
            // An occupancy of 1 or less leaves the distance alone, so this path never zooms in.
            if (result > 1f)
            {
                if (result > 1f + zoomSpeed)
                {
                    result = 1f + zoomSpeed;
                }
                orbitControl.ZoomDistance *= result;
            }
        }

        /// <summary>
        /// Only records the request. Update starts the coroutine once the model is fully loaded.
        /// The coroutine clears both flags when it finishes, so a call made while a fit is running
        /// does not queue another one.
        /// </summary>
        public void zoomToFit(bool onlySelectedBricks = false)
        {
            isNeedZoomToFit = true;
            isZoomToFitOnlyForSelectedBricks = onlySelectedBricks;
        }

        /// <summary>
        /// Gathers eight corner points, either from the whole active model through a temporary
        /// LDrawPart or from the selection bounds. Over up to ten frames it then multiplies the
        /// orbit distance by the measured occupancy. Screen size shrinks roughly in inverse
        /// proportion to distance, so an occupancy of 2.0 doubles the distance and the next pass
        /// measures close to 1.0.
        /// </summary>
        private System.Collections.IEnumerator zoomToFit_Co()
        {
            Camera uiCamera = UICamera.list.buffer[0].GetComponent<Camera>();
            UIViewport uiViewport = ViewportCameraRig.UIViewport;
            Camera viewportCamera = uiViewport.GetComponent<Camera>();
            Vector3 topLeft = uiCamera.WorldToScreenPoint(uiViewport.topLeft.position);
            Vector3 bottomRight = uiCamera.WorldToScreenPoint(uiViewport.bottomRight.position);
            Vector3 viewportCenter = new Vector3((topLeft.x + bottomRight.x) / 2f, (topLeft.y + bottomRight.y) / 2f, 0);
            Vector3 viewportSize = new Vector3(bottomRight.x - topLeft.x, topLeft.y - bottomRight.y, 0);

            LDrawPart part = null;
            Vector3[] vertices;
            if (!isZoomToFitOnlyForSelectedBricks)
            {
                // The temporary LDrawPart wraps the active model only to reuse its bounds and
                // centre helpers. Its Model is cleared again at the end of the coroutine.
                part = new LDrawPart();
                part.Model = _loadedFileService.LoadedFile.ActiveModel;
                vertices = part.getBoundsVertices();
                Vector3 center = part.getCenter();
                // In whole-model mode the target jumps to the model centre at once, unlike the
                // gradual step in ZoomToFitWithBounds.
                orbitControl.TargetPos = center;
            }
            else
            {
                vertices = new Vector3[8];
                Bounds bounds;
                // Brick bounds take priority. Other selectables, such as reference images, are
                // measured only when no brick is selected. In this mode the orbit target is left
                // where it is.
                if (SelectionManager.Instance.SelectingCount > 0)
                {
                    bounds = SelectionManager.Instance.getBoundsOfSelectingBricks();
                }
                else
                {
                    bounds = SelectionManager.Instance.GetBoundsOfSelectingSelectables();
                }
                // The eight corners are centre ± extents in every sign combination. Their order
                // does not matter, because only the maximum screen offsets are used.
                vertices[0] = new Vector3(bounds.center.x + bounds.extents.x, bounds.center.y + bounds.extents.y, bounds.center.z + bounds.extents.z);
                vertices[1] = new Vector3(bounds.center.x + bounds.extents.x, bounds.center.y + bounds.extents.y, bounds.center.z - bounds.extents.z);
                vertices[2] = new Vector3(bounds.center.x + bounds.extents.x, bounds.center.y - bounds.extents.y, bounds.center.z + bounds.extents.z);
                vertices[3] = new Vector3(bounds.center.x + bounds.extents.x, bounds.center.y - bounds.extents.y, bounds.center.z - bounds.extents.z);
                vertices[4] = new Vector3(bounds.center.x - bounds.extents.x, bounds.center.y + bounds.extents.y, bounds.center.z + bounds.extents.z);
                vertices[5] = new Vector3(bounds.center.x - bounds.extents.x, bounds.center.y + bounds.extents.y, bounds.center.z - bounds.extents.z);
                vertices[6] = new Vector3(bounds.center.x - bounds.extents.x, bounds.center.y - bounds.extents.y, bounds.center.z + bounds.extents.z);
                vertices[7] = new Vector3(bounds.center.x - bounds.extents.x, bounds.center.y - bounds.extents.y, bounds.center.z - bounds.extents.z);
            }

            // 若无有效顶点或 part 中子模块为空，则直接设置最远相机距离（800）保障背景视角
            if (vertices == null || (part != null && part.AllSubBricks.Count == 0))
            {
                orbitControl.ZoomDistance = 800f;
            }
            else
            {
                // Each pass yields one frame, so the camera has moved before the next
                // WorldToScreenPoint measurement.
                int iterations = 10;
                for (int i = 0; i < iterations; i++)
                {
                    float xMax = 0f;
                    float yMax = 0f;
                    foreach (Vector3 vertex in vertices)
                    {
                        Vector3 screenPos = viewportCamera.WorldToScreenPoint(vertex);
                        xMax = Mathf.Max(xMax, Mathf.Abs(screenPos.x - viewportCenter.x));
                        yMax = Mathf.Max(yMax, Mathf.Abs(screenPos.y - viewportCenter.y));
                    }
                    float xOcc = (2 * xMax) / viewportSize.x;
                    float yOcc = (2 * yMax) / viewportSize.y;
                    float result = Mathf.Max(xOcc, yOcc);
                    // A pass ends the loop when the occupancy is within 5% of a full fit. For
                    // example, 0.97 stops, while 0.9 shortens the distance by 10% and tries again.
                    if (result > 0.95f && result < 1.05f)
                    {
                        break;
                    }
                    orbitControl.ZoomDistance *= result;
                    // Refreshes the orthographic size after each distance change. Without this,
                    // orthographic views would not shrink or grow between passes.
                    UpdateViewportCamera();
                    yield return null;
                }
            }

            // Asks the orbit control to apply the final distance and target, including after the
            // 800 fallback.
            orbitControl.IsNeedToSetTransform = true;

            if (part != null)
            {
                part.Model = null;
            }

            // All three flags are cleared together. Any request made while the coroutine ran is
            // dropped, and Update may start a new fit afterwards.
            isOnZoomToFit = false;
            isNeedZoomToFit = false;
            isZoomToFitOnlyForSelectedBricks = false;
        }

        /// <summary>
        /// Reads the colour currently set on the rig's background camera, not the preference value.
        /// </summary>
        public Color GetBackgroundColor()
        {
            return ViewportCameraRig.BackgroundCamera.backgroundColor;
        }

        /// <summary>
        /// Reconfigure the background color by performing the key function of backup and restore. Whereas this method is only for the backup.
        /// </summary>
        public void reConfigureBackgroundColor()
        {
            // Reads Appearance.Data.BackGroundColor, whereas reConfigure reads
            // Appearance.BackGroundColor.Value.
            ViewportCameraRig.BackgroundCamera.backgroundColor = Preferences.Instance.Appearance.Data.BackGroundColor;
        }

        /// <summary>
        /// Reconfigure the background color by performing the key function of backup and restore. Whereas this method is only for the restore.
        /// </summary>
        public void reConfigureBackgroundColor(Color color)
        {
            ViewportCameraRig.BackgroundCamera.backgroundColor = color;
        }

        /// <summary>
        /// Applies this slot's stored layout: background colour, Position, split positions and
        /// camera orientation for LocalIndex. It then sets absolute anchor offsets against the
        /// parent and the drag limits of the resize bars. Start calls it once, and it runs again
        /// whenever the parent widget fires onUpdateParentAnchors.
        /// </summary>
        public void reConfigure()
        {
            ViewportCameraRig.BackgroundCamera.backgroundColor = Preferences.Instance.Appearance.BackGroundColor.Value;
            transform.localScale = Vector3.one;

            ViewportsLayoutInfo viewportsLayoutInfo = Preferences.Instance.ViewportsLayoutInfo;
            // LocalIndex must be a valid index into Positions and CameraOrientations here.
            Position = viewportsLayoutInfo.Positions[LocalIndex];
            splitPosX = viewportsLayoutInfo.SplitPosX;
            splitPosY = viewportsLayoutInfo.SplitPosY;
            CameraOrientationT cameraOrientationT = viewportsLayoutInfo.CameraOrientations[LocalIndex];
            // SetCameraOrientation also switches the projection and writes the orientation back to
            // the preferences only when it differs.
            SetCameraOrientation(cameraOrientationT);

            viewport_Widget.SetAnchor(transform.parent);
            // OnUpdateParentAnchors makes this widget recalculate its anchors whenever the parent
            // does.
            viewport_Widget.updateAnchors = UIRect.AnchorUpdate.OnUpdateParentAnchors;

            UIDragResize ui_DragResizeH =
                mHorizontalResizeBar_UIWidget.GetComponent<UIDragResize>();
            UIDragResize ui_DragResizeV =
                mVerticalResizeBar_UIWidget.GetComponent<UIDragResize>();
            _parentUIWidget = transform.parent.GetComponent<UIWidget>();
            // Offsets are in pixels from the parent's edges. With a parent width of 1000 and
            // splitPosX 600, Left gets rightAnchor -400, so its right edge sits at x=600 where
            // Right's leftAnchor 600 begins. With a parent height of 800 and splitPosY 300,
            // LeftTop gets bottomAnchor 500 and is 300 px tall, and LeftBottom gets topAnchor
            // -300.
            switch (Position)
            {
                // A single viewport fills the parent, with no resize bars and no border.
                case ViewportsLayoutInfo.ViewportLayoutT.Single:
                    mHorizontalResizeBar_UIWidget.gameObject.SetActive(false);
                    mVerticalResizeBar_UIWidget.gameObject.SetActive(false);
                    mBorder_Sprite.gameObject.SetActive(false);

                    viewport_Widget.leftAnchor.absolute = 0;
                    viewport_Widget.rightAnchor.absolute = 0;
                    viewport_Widget.topAnchor.absolute = 0;
                    viewport_Widget.bottomAnchor.absolute = 0;
                    viewport_Widget.UpdateAnchors();
                    break;
                case ViewportsLayoutInfo.ViewportLayoutT.Left:
                    mVerticalResizeBar_UIWidget.gameObject.SetActive(true);
                    mHorizontalResizeBar_UIWidget.gameObject.SetActive(false);
                    mBorder_Sprite.gameObject.SetActive(true);

                    viewport_Widget.leftAnchor.absolute = 0;
                    viewport_Widget.rightAnchor.absolute = -(_parentUIWidget.width - splitPosX);
                    viewport_Widget.topAnchor.absolute = 0;
                    viewport_Widget.bottomAnchor.absolute = 0;
                    viewport_Widget.UpdateAnchors();

                    mBorder_Sprite.UpdateAnchors();

                    // The vertical bar can change the width only within 100 px of either parent
                    // edge. Setting minHeight and maxHeight to the same value stops it from
                    // changing the height.
                    ui_DragResizeV.minWidth = 100;
                    ui_DragResizeV.maxWidth = _parentUIWidget.width - 100;
                    ui_DragResizeV.minHeight = splitPosY;
                    ui_DragResizeV.maxHeight = splitPosY;
                    break;
                case ViewportsLayoutInfo.ViewportLayoutT.LeftTop:
                    mHorizontalResizeBar_UIWidget.gameObject.SetActive(true);
                    mVerticalResizeBar_UIWidget.gameObject.SetActive(true);
                    mBorder_Sprite.gameObject.SetActive(true);

                    viewport_Widget.leftAnchor.absolute = 0;
                    viewport_Widget.rightAnchor.absolute = -(_parentUIWidget.width - splitPosX);
                    viewport_Widget.topAnchor.absolute = 0;
                    viewport_Widget.bottomAnchor.absolute = _parentUIWidget.height - splitPosY;
                    viewport_Widget.UpdateAnchors();

                    mBorder_Sprite.UpdateAnchors();

                    ui_DragResizeV.minWidth = 100;
                    ui_DragResizeV.maxWidth = _parentUIWidget.width - 100;
                    ui_DragResizeV.minHeight = splitPosY;
                    ui_DragResizeV.maxHeight = splitPosY;

                    // The horizontal bar is the mirror case: the width is pinned to splitPosX and
                    // the height may range from 100 to the parent height minus 100.
                    ui_DragResizeH.minWidth = splitPosX; ;
                    ui_DragResizeH.maxWidth = splitPosX;
                    ui_DragResizeH.minHeight = 100;
                    ui_DragResizeH.maxHeight = _parentUIWidget.height - 100;
                    break;
                case ViewportsLayoutInfo.ViewportLayoutT.LeftBottom:
                    mVerticalResizeBar_UIWidget.gameObject.SetActive(true);
                    mHorizontalResizeBar_UIWidget.gameObject.SetActive(false);
                    mBorder_Sprite.gameObject.SetActive(true);

                    viewport_Widget.leftAnchor.absolute = 0;
                    viewport_Widget.rightAnchor.absolute = -(_parentUIWidget.width - splitPosX);
                    viewport_Widget.topAnchor.absolute = -splitPosY;
                    viewport_Widget.bottomAnchor.absolute = 0;
                    viewport_Widget.UpdateAnchors();
                    mBorder_Sprite.UpdateAnchors();


                    ui_DragResizeV.minWidth = 100;
                    ui_DragResizeV.maxWidth = _parentUIWidget.width - 100;
                    // For the lower slot the pinned height is its own height, the parent height
                    // minus splitPosY.
                    ui_DragResizeV.minHeight = _parentUIWidget.height - splitPosY;
                    ui_DragResizeV.maxHeight = _parentUIWidget.height - splitPosY;
                    break;
                // The right slot shows no resize bar; the divider is dragged from the slot to its
                // left.
                case ViewportsLayoutInfo.ViewportLayoutT.Right:
                    mVerticalResizeBar_UIWidget.gameObject.SetActive(false);
                    mHorizontalResizeBar_UIWidget.gameObject.SetActive(false);
                    mBorder_Sprite.gameObject.SetActive(true);

                    viewport_Widget.leftAnchor.absolute = splitPosX;
                    viewport_Widget.rightAnchor.absolute = 0;
                    viewport_Widget.topAnchor.absolute = 0;
                    viewport_Widget.bottomAnchor.absolute = 0;
                    mBorder_Sprite.UpdateAnchors();
                    viewport_Widget.UpdateAnchors();
                    break;
                case ViewportsLayoutInfo.ViewportLayoutT.RightTop:
                    mVerticalResizeBar_UIWidget.gameObject.SetActive(false);
                    mHorizontalResizeBar_UIWidget.gameObject.SetActive(true);
                    mBorder_Sprite.gameObject.SetActive(true);

                    viewport_Widget.leftAnchor.absolute = splitPosX;
                    viewport_Widget.rightAnchor.absolute = 0;
                    viewport_Widget.topAnchor.absolute = 0;
                    viewport_Widget.bottomAnchor.absolute = _parentUIWidget.height - splitPosY;
                    viewport_Widget.UpdateAnchors();
                    mBorder_Sprite.UpdateAnchors();


                    // Resizing works from the bottom-right corner. Since the width is pinned to
                    // this slot's width, only the bottom edge moves.
                    ui_DragResizeH.pivot = UIWidget.Pivot.BottomRight;
                    ui_DragResizeH.minWidth = _parentUIWidget.width - splitPosX;
                    ui_DragResizeH.maxWidth = _parentUIWidget.width - splitPosX;
                    ui_DragResizeH.minHeight = 100;
                    ui_DragResizeH.maxHeight = _parentUIWidget.height - 100;
                    break;
                // This slot shows the vertical bar and sets no drag limits of its own.
                case ViewportsLayoutInfo.ViewportLayoutT.RightBottom:
                    mHorizontalResizeBar_UIWidget.gameObject.SetActive(false);
                    mVerticalResizeBar_UIWidget.gameObject.SetActive(true);
                    mBorder_Sprite.gameObject.SetActive(true);

                    viewport_Widget.leftAnchor.absolute = splitPosX;
                    viewport_Widget.rightAnchor.absolute = 0;
                    viewport_Widget.topAnchor.absolute = -splitPosY;
                    viewport_Widget.bottomAnchor.absolute = 0;
                    mBorder_Sprite.UpdateAnchors();
                    viewport_Widget.UpdateAnchors();
                    break;
                default:
                    break;
            }

            // 为了解决截图阶段，忘记先进行updateAnchors而导致的尺寸精度问题，针对其中有relative的构件，进行了updateAnchors处理。
            UIWidget[] children = GetComponentsInChildren<UIWidget>();
            foreach (UIWidget child in children)
            {
                child.UpdateAnchors();
            }
        }
        
        /// <summary>
        /// Reads the widget's current size back into the split positions and stores them in the
        /// layout preferences. For example, LeftBottom with a parent height of 800 and its own
        /// height of 500 gives splitPosY 300, and RightTop with a parent width of 1000 and its own
        /// width of 400 gives splitPosX 600.
        /// </summary>
        private void UpdateAnchors()
        {
            ViewportsLayoutInfo viewportsLayoutInfo = Preferences.Instance.ViewportsLayoutInfo;

            UIWidget ui_widget = GetComponent<UIWidget>();
            _parentUIWidget = transform.parent.GetComponent<UIWidget>();

            switch (Position)
            {
                case ViewportsLayoutInfo.ViewportLayoutT.Left:
                    splitPosX = ui_widget.width;
                    splitPosY = viewportsLayoutInfo.SplitPosY;
                    break;
                case ViewportsLayoutInfo.ViewportLayoutT.LeftTop:
                    splitPosX = ui_widget.width;
                    splitPosY = ui_widget.height;
                    break;
                case ViewportsLayoutInfo.ViewportLayoutT.LeftBottom:
                    splitPosX = ui_widget.width;
                    splitPosY = _parentUIWidget.height - ui_widget.height;
                    break;
                case ViewportsLayoutInfo.ViewportLayoutT.RightTop:
                    splitPosX = _parentUIWidget.width - ui_widget.width;
                    splitPosY = ui_widget.height;
                    break;
            }
            // Only these four slots, whose sizes define a split, write back and fire
            // ViewportLayoutChangedSignal. Single, Right and RightBottom leave the preferences
            // unchanged.
            bool isLeftSide = Position == ViewportsLayoutInfo.ViewportLayoutT.Left
                              || Position == ViewportsLayoutInfo.ViewportLayoutT.LeftTop
                              || Position == ViewportsLayoutInfo.ViewportLayoutT.LeftBottom
                              || Position == ViewportsLayoutInfo.ViewportLayoutT.RightTop;
            if (isLeftSide)
            {
                viewportsLayoutInfo.SplitPosX = splitPosX;
                viewportsLayoutInfo.SplitPosY = splitPosY;
                _signalBus.Fire<ViewportLayoutChangedSignal>();
            }
        }

        /// <summary>
        /// Selects or deselects this viewport. It sets the UIToggle with notify true, shows the
        /// dropdown, lock button and action palette camera only while selected, tints the border,
        /// and makes this the manager's current viewport.
        /// </summary>
        public void setSelected(bool isSelected)
        {
            var toggle = GetComponent<UIToggle>();
            toggle.Set(isSelected, true);

            // Runs the child lookups first if they have not happened yet, because the dropdown,
            // lock button and border are used just below.
            if (mBorder_Sprite == null) getChildComponents();
            dropdownListForCamera.gameObject.SetActive(isSelected);
            m_Button_Lock.gameObject.SetActive(isSelected);
            CameraForActionPaletteTrs.gameObject.SetActive(isSelected);

            if (isSelected)
            {
                mBorder_Sprite.color = selectingColor;
                // The check avoids reassigning CurrentViewport when this viewport already holds
                // it.
                if (ViewportsManager.Instance.CurrentViewport != this)
                    ViewportsManager.Instance.CurrentViewport = this;
            }
            else
                mBorder_Sprite.color = defaultcolor;
        }

        /// <summary>
        /// Registered on the UIToggle's onChange in Start. It mirrors the border tint and
        /// current-viewport part of setSelected, but does not show or hide the dropdown or lock
        /// button.
        /// </summary>
        private void OnToggleChange() {
            if (mBorder_Sprite == null) getChildComponents();
            var isSelected = GetComponent<UIToggle>().value;
            if (isSelected) {
                mBorder_Sprite.color = selectingColor;
                ViewportsManager.Instance.CurrentViewport = this;
            } else {
                mBorder_Sprite.color = defaultcolor;
            }
        }

        /// <summary>
        /// Closing removes this viewport from the manager first, while LocalIndex still holds its
        /// slot, and only then resets the index and destroys the GameObject.
        /// </summary>
        void OnClickCloseButton(GameObject obj)
        {
            ViewportsManager.Instance.removeViewport(LocalIndex);

            if (ViewportsManager.Instance.CurrentViewport == this)
            {
                ViewportsManager.Instance.CurrentViewport = null;
            }

            LocalIndex = -1;
            Destroy(gameObject);
        }

        /// <summary>
        /// Points the orbit camera along the chosen view and persists the orientation for this
        /// slot. It also updates the dropdown icon and sets orthographic mode for every orientation
        /// except Free. Free and Orthogonal also record isPerspectiveDefault, which
        /// OnChangeCameraRotation uses later.
        /// </summary>
        public void SetCameraOrientation(CameraOrientationT orientationT)
        {
            orbitControl.setFromPosByCameraOrientation(orientationT);

            var viewportsLayoutInfo = Preferences.Instance.ViewportsLayoutInfo;
            if (viewportsLayoutInfo.CameraOrientations[LocalIndex] != orientationT)
            {
                viewportsLayoutInfo.CameraOrientations[LocalIndex] = orientationT;
                // The modified layout object is written back through the Preferences property, and
                // only when the orientation actually changed.
                Preferences.Instance.ViewportsLayoutInfo = viewportsLayoutInfo;
            }

            string orientationString = null;
            switch (orientationT)
            {
                case CameraOrientationT.Front:
                    {
                        orientationString = "front view";
                        break;
                    }
                case CameraOrientationT.Back:
                    {
                        orientationString = "back view";
                        break;
                    }
                case CameraOrientationT.Left:
                    {
                        orientationString = "left view";
                        break;
                    }
                case CameraOrientationT.Right:
                    {
                        orientationString = "right view";
                        break;
                    }
                case CameraOrientationT.Top:
                    {
                        orientationString = "top view";
                        break;
                    }
                case CameraOrientationT.Bottom:
                    {
                        orientationString = "bottom view";
                        break;
                    }
                case CameraOrientationT.Free:
                    {
                        orientationString = "camera";
                        isPerspectiveDefault = true;
                        break;
                    }
                case CameraOrientationT.Orthogonal:
                    {
                        orientationString = "orthogonal view";
                        isPerspectiveDefault = false;
                        break;
                    }
            }

            // The string stays null only for orientation values not listed above, and then the
            // dropdown icon is left as it is.
            if (orientationString != null)
            {
                dropdownListForCamera.SetSpriteByName(orientationString);
            }

            // The six fixed views and Orthogonal all render orthographically; only Free uses
            // perspective.
            IsOrthogonalViewMode = orientationT != CameraOrientationT.Free;
        }

        /// <summary>
        /// Callback for the camera dropdown. It matches on the Unity object name of the menu item,
        /// not on OriginalText. Any other name changes nothing, but the dropdown is still closed.
        /// </summary>
        private void OnCameraOrientationSelected(SBMenuItem item)
        {
            switch (item.name)
            {
                case "Free":
                    {
                        SetCameraOrientation(CameraOrientationT.Free);
                        break;
                    }
                case "Front":
                    {
                        SetCameraOrientation(CameraOrientationT.Front);
                        break;
                    }
                case "Back":
                    {
                        SetCameraOrientation(CameraOrientationT.Back);
                        break;
                    }
                case "Left":
                    {
                        SetCameraOrientation(CameraOrientationT.Left);
                        break;
                    }
                case "Right":
                    {
                        SetCameraOrientation(CameraOrientationT.Right);
                        break;
                    }
                case "Top":
                    {
                        SetCameraOrientation(CameraOrientationT.Top);
                        break;
                    }
                case "Bottom":
                    {
                        SetCameraOrientation(CameraOrientationT.Bottom);
                        break;
                    }
                case "Orthogonal":
                    {
                        SetCameraOrientation(CameraOrientationT.Orthogonal);
                        break;
                    }
            }

            OnPopUpMenuCanceled();
        }

        /// <summary>
        /// Runs when the user rotates the orbit camera. It moves the slot from a fixed view to
        /// whichever free mode was chosen last. For example, from Top with isPerspectiveDefault
        /// true, a drag switches to Free with perspective. The guards stop an explicit Orthogonal
        /// choice from being overridden by Free, and the other way round.
        /// </summary>
        private void OnChangeCameraRotation()
        {
            if (isPerspectiveDefault)
            {
                if (Preferences.Instance.ViewportsLayoutInfo.CameraOrientations[LocalIndex] != CameraOrientationT.Orthogonal)
                {
                    SetCameraOrientation(CameraOrientationT.Free);
                }
            }
            else
            {
                if (Preferences.Instance.ViewportsLayoutInfo.CameraOrientations[LocalIndex] != CameraOrientationT.Free)
                {
                    SetCameraOrientation(CameraOrientationT.Orthogonal);
                }
            }
        }

        /// <summary>
        /// The history list runs from the chosen leaf at index 0 to the top-level entry at the end.
        /// The switch matches the top-level label, and submenu cases then read the leaf. A null or
        /// empty list is ignored.
        /// </summary>
        private void OnPopUpMenuItemWithHistorySelected(List<SBMenuItem> menuItemList)
        {
            if (menuItemList == null || menuItemList.Count == 0)
            {
                return;
            }

            SBMenuItem item = menuItemList[0];
            SBMenuItem lastItem = menuItemList[menuItemList.Count - 1];

            switch (lastItem.OriginalText)
            {
                case "Front":
                    {
                        SetCameraOrientation(CameraOrientationT.Front);
                        break;
                    }
                case "Back":
                    {
                        SetCameraOrientation(CameraOrientationT.Back);
                        break;
                    }
                case "Left":
                    {
                        SetCameraOrientation(CameraOrientationT.Left);
                        break;
                    }
                case "Right":
                    {
                        SetCameraOrientation(CameraOrientationT.Right);
                        break;
                    }
                case "Top":
                    {
                        SetCameraOrientation(CameraOrientationT.Top);
                        break;
                    }
                case "Bottom":
                    {
                        SetCameraOrientation(CameraOrientationT.Bottom);
                        break;
                    }
                case k_ContextMenuString_AddViewport:
                    {
                        ViewportsManager.Instance.AddNewViewport(LocalIndex);
                        break;
                    }
                case k_ContextMenuString_DeleteViewport:
                    {
                        OnClickCloseButton(gameObject);
                        break;
                    }
                case k_ContextMenuString_Copy:
                    {
                        CopyNPasteManager.Instance.Copy(false);
                        break;
                    }
                case k_ContextMenuString_Cut:
                    {
                        CopyNPasteManager.Instance.Cut();
                        break;
                    }
                case k_ContextMenuString_Paste:
                    {
                        // The offset is the point under the cursor when the menu opened minus the
                        // clipboard's centre, so the pasted group lands centred on that point.
                        Vector3 pasteWorldPos = GetComponent<Viewport_BrickControl>().HittedPosForPopUpMenu - CopyNPasteManager.Instance.CenterPos;
                        if (CopyNPasteManager.Instance.Paste(pasteWorldPos, true, true))
                        {
                            // After a successful paste, the first selected brick becomes the
                            // dragged brick, with its start positions set to where it already is,
                            // so the paste continues as a drag. This relies on the paste leaving
                            // at least one brick selected.
                            SelectionManager.Instance.DraggingBrick = SelectionManager.Instance.SelectingList[0];
                            SelectionManager.Instance.StartHitPosInWorld = SelectionManager.Instance.DraggingBrick.Position;
                            SelectionManager.Instance.StartBrickPosInWorld = SelectionManager.Instance.DraggingBrick.Position;
                            SelectionManager.Instance.PointingPosInWorld = SelectionManager.Instance.StartHitPosInWorld;
                            SelectionManager.Instance.IsOnDraggingBrick = true;
                            SelectionManager.Instance.IsOnDraggingBrickByPaste = true;
                        }
                        break;
                    }
                case k_ContextMenuString_Delete:
                    {
                        // If any bricks were removed, the reference-image removal is recorded as a
                        // SubAction so one undo restores both. If none were removed, it becomes a
                        // new undo step of its own.
                        var removedAnyBricks = BelleMexWrapper.Instance.removeBricks(SelectionManager.Instance.SelectingList);
                        var undoType = removedAnyBricks ? UndoType.SubAction : UndoType.NewAction;
                        Services.ReferenceImageService.Instance.RemoveReferenceImages(SelectionManager.Instance.SelectingListSelectables.OfType<ReferenceImage>(), undoType);
                        break;
                    }
                case k_ContextMenuString_Merge:
                    {
                        SplitMergeManager.Instance.Merge(false);
                        break;
                    }
                case k_ContextMenuString_Split:
                    {
                        SplitMergeManager.Instance.Split();
                        break;
                    }
                case k_ContextMenuString_Replace:
                    {
                        // Opens the building palette in replace mode and logs the context menu as
                        // the entry point.
                        BuildingPalettePanel.Current.ShowReplaceMode();

                        EventTrackingHelper.Instance.TrackActivity(
                            "BuildingPalette",
                            new EntryPoint("BuildingPalette", "ContextMenu"));
                        break;
                    }
                case k_ContextMenuString_Hide:
                    {
                        // Same undo pairing as Delete: hidden selectables join the brick-hiding
                        // step if one was recorded.
                        var removedAnyBricks = BelleMexWrapper.Instance.hideBricks(SelectionManager.Instance.SelectingList);
                        var undoType = removedAnyBricks ? UndoType.SubAction : UndoType.NewAction;
                        Services.SelectableHidingService.Instance.SetSelectablesHidden(SelectionManager.Instance.SelectingListSelectables, true, undoType);
                        break;
                    }
                case k_ContextMenuString_Lock:
                    {
                        HandleLock();
                   
                        break;
                    }
                case k_ContextMenuString_ReferenceImage:
                    {
                        // Passes the leaf label, which HandleReferenceImageSubMenu matches against
                        // Overlay, Lock or Scale.
                        HandleReferenceImageSubMenu(item.OriginalText);
                       
                        break;
                    }
                case k_ContextMenuString_Overlay:
                    {
                        HandleOverlay();
                        break;
                    }
                case k_ContextMenuString_PanToCursor:
                    {
                        if (MenuHandler.Current != null)
                        {
                            // Sets the orbit origin to the point that was under the cursor when
                            // the menu opened, read through the manager's current viewport.
                            // Nothing happens if no MenuHandler is current.
                            MenuHandler.Current.HandleSetAsOrigin(orbitControl, ViewportsManager.Instance.CurrentViewport.ViewportBrickControl.HittedPosForPopUpMenu, null);
                        }
                        break;
                    }
                case k_ContextMenuString_Move:
                    {
                        _actionPaletteService.ActivateMoveTool();
                        break;
                    }
                case k_ContextMenuString_ResetCameraOrigin:
                    {
                        // A full-model fit, which also moves the orbit target to the model's
                        // centre.
                        zoomToFit();
                        break;
                    }
                case k_ContextMenuString_AddToPalette:
                    {
                        // When the top-level entry itself is the chosen item, no palette was
                        // picked and nothing happens.
                        if (lastItem == item)
                        {
                            break;
                        }
                        if (MenuHandler.Current != null)
                        {
                            // A leaf with an empty mValue names an existing palette. Submodel
                            // palettes receive the selection as a submodel folder. A non-coloured
                            // palette first asks for confirmation and then adds with false, the
                            // confirmed colour-losing case. A coloured palette uses the default
                            // add.
                            if (string.IsNullOrEmpty(item.mValue))
                            {
                                BrickPalette palette = PaletteDataBase.Instance.GetPalette(item.OriginalText, true);
                                if (palette.IsASubmodelPalette)
                                {
                                    MenuHandler.Current.HandleAddSelectedBricksToSubmodelFolder(palette);
                                }
                                else if (!palette.IsHavingColoredBricks)
                                {
                                    YesNoWindow dlg = YesNoWindow.Instantiate("You are trying to add colored bricks into a non-colored palette. Color information will be lost. \nDo you really sure to add it?", "Warnning", "Okay", "Cancel");
                                    dlg.OnSubmit += delegate
                                    (bool isYes)
                                    {
                                        if (isYes)
                                        {
                                            MenuHandler.HandleAddSelectedBricksToFolder(palette, false);
                                        }
                                    };
                                }
                                else
                                {
                                    MenuHandler.HandleAddSelectedBricksToFolder(palette);
                                }
                            }
                            else if (item.OriginalText.Equals("New Palette..."))
                            {
                                // Picks the first unused default name. If "Custom Palette 1" and
                                // "Custom Palette 2" both exist, the loop tries 1, then 2
                                // (createCount becomes 3), and settles on "Custom Palette 3".
                                string defaultPaletteName = "Custom Palette 1";
                                int createCount = 2;
                                while (!PaletteDataBase.Instance.IsNewPaletteName(defaultPaletteName))
                                {
                                    defaultPaletteName = "Custom Palette " + createCount++;
                                }
                                CreateNewPaletteWindow dlg = CreateNewPaletteWindow.Instantiate("Name", "Create New Palette", defaultPaletteName);
                                // The dialog uses the same uniqueness test to validate names as
                                // they are typed.
                                dlg.textChecker = PaletteDataBase.Instance.IsNewPaletteName;
                                dlg.onSubmit += delegate (string newName, CreateNewPaletteWindow.PaletteTypeT type)
                                {
                                    BrickPalette palette = PaletteDataBase.Instance.createNewPalette(newName);
                                    if (type == CreateNewPaletteWindow.PaletteTypeT.Submodel)
                                    {
                                        // A submodel palette is marked as such and as holding no
                                        // coloured bricks. Listeners are then notified before the
                                        // selection is added to it.
                                        palette.IsASubmodelPalette = true;
                                        palette.IsHavingColoredBricks = false;
                                        PaletteDataBase.Instance.NotifyPaletteDataBaseChanged();
                                        MenuHandler.Current.HandleAddSelectedBricksToSubmodelFolder(palette);
                                    }
                                    else
                                    {
                                        MenuHandler.HandleAddSelectedBricksToFolder(palette);
                                    }
                                };
                            }
                        }
                        break;
                    }
                case k_ContextMenuString_Submodel:
                    {
                        // Forwards the leaf to MenuHandler as the matching command text. Unknown
                        // leaves do nothing.
                        switch (item.OriginalText)
                        {
                            case k_ContextMenuString_Submodel_View:
                                {
                                    MenuHandler.Current.handleMenuSelection("View Submodel");
                                    break;
                                }
                            case k_ContextMenuString_Submodel_Create:
                                {
                                    MenuHandler.Current.handleMenuSelection("Create into Submodel");
                                    break;
                                }
                            case k_ContextMenuString_Submodel_Edit:
                                {
                                    MenuHandler.Current.handleMenuSelection("Edit Submodel");
                                    break;
                                }
                            case k_ContextMenuString_Submodel_Release:
                                {
                                    MenuHandler.Current.handleMenuSelection("Release Submodel");
                                    break;
                                }
                            case k_ContextMenuString_Submodel_Unlink:
                                {
                                    MenuHandler.Current.handleMenuSelection("Unlink Submodel");
                                    break;
                                }
                        }
                        break;
                    }
                case k_ContextMenuString_Align:
                    {
                        // Front and Back map to the near and far align commands; the other
                        // directions map one to one.
                        var hotkeys = KeyboardShortCutManager.current;
                        switch (item.OriginalText)
                        {
                            case k_ContextMenuString_Align_Left:
                                {
                                    hotkeys.HandleAlignSelectingBricks(KeyboardShortcutItemT.Align_Left);
                                    break;
                                }
                            case k_ContextMenuString_Align_Right:
                                {
                                    hotkeys.HandleAlignSelectingBricks(KeyboardShortcutItemT.Align_Right);
                                    break;
                                }
                            case k_ContextMenuString_Align_Front:
                                {
                                    hotkeys.HandleAlignSelectingBricks(KeyboardShortcutItemT.Align_Near);
                                    break;
                                }
                            case k_ContextMenuString_Align_Back:
                                {
                                    hotkeys.HandleAlignSelectingBricks(KeyboardShortcutItemT.Align_Far);
                                    break;
                                }
                            case k_ContextMenuString_Align_Top:
                                {
                                    hotkeys.HandleAlignSelectingBricks(KeyboardShortcutItemT.Align_Top);
                                    break;
                                }
                            case k_ContextMenuString_Align_Bottom:
                                {
                                    hotkeys.HandleAlignSelectingBricks(KeyboardShortcutItemT.Align_Bottom);
                                    break;
                                }
                        }
                        break;
                    }
                case k_ContextMenuString_Orientation:
                    {
                        // Each rotation reuses the axis that the matching arrow key would use, so
                        // the menu and the keyboard rotate the model the same way.
                        switch (item.OriginalText)
                        {
                            case k_ContextMenuString_Orientation_RotateCW:
                                {
                                    BelleMexWrapper.Instance.RotateModelOrientation(KeyboardShortCutManager.getRelativeAxisForRotation(KeyCode.LeftArrow), true);
                                    break;
                                }
                            case k_ContextMenuString_Orientation_RotateCCW:
                                {
                                    BelleMexWrapper.Instance.RotateModelOrientation(KeyboardShortCutManager.getRelativeAxisForRotation(KeyCode.RightArrow), true);
                                    break;
                                }
                            case k_ContextMenuString_Orientation_Flip90:
                                {
                                    BelleMexWrapper.Instance.RotateModelOrientation(KeyboardShortCutManager.getRelativeAxisForRotation(KeyCode.UpArrow), true);
                                    break;
                                }
                            case k_ContextMenuString_Orientation_FlipN90:
                                {
                                    BelleMexWrapper.Instance.RotateModelOrientation(KeyboardShortCutManager.getRelativeAxisForRotation(KeyCode.DownArrow), true);
                                    break;
                                }
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// Toggles overlay on every selected reference image based on the first one's state, so a
        /// mixed selection becomes uniform. For example, if the first image has overlay on, all
        /// selected images turn it off. At least one reference image must be selected, since First
        /// throws on an empty sequence.
        /// </summary>
        private void HandleOverlay()
        {
            var refImages = SelectionManager.Instance.SelectingListSelectables.OfType<ReferenceImage>();
            var refImage = refImages.First();
            Services.ReferenceImageService.Instance.SetReferenceImageOverlay(refImages, !refImage.IsOverlay, UndoType.NewAction);
        }

        /// <summary>
        /// The first selected selectable decides both whether the explanation dialog is shown and
        /// which lock state all the selected items receive.
        /// </summary>
        private void HandleLock()
        {
            ISelectable selectable = SelectionManager.Instance.SelectingListSelectables[0];
            // If we're going to view the dialog,
            // don't change its locked-status.
            if (!selectable.IsLocked && _referenceImagePreferences.ShowLockExplanation.Value)
            {
                _lockReferenceImageDialogFactory.Create(SelectionManager.Instance.SelectingListSelectables);
            }
            else
            {
                Services.SelectableHidingService.Instance.SetSelectablesLocked(SelectionManager.Instance.SelectingListSelectables, !selectable.IsLocked, UndoType.NewAction);
            }

            // Once the items are locked, they are taken out of the selection and hover state so
            // they can no longer be edited.
            if (selectable.IsLocked)
            {
                DeselectLockedSelectables();
            }
        }

        /// <summary>
        /// Hands the first selected selectable to the scale tool. With nothing selected it does
        /// nothing.
        /// </summary>
        private void HandleScale()
        {
            if (SelectionManager.Instance.SelectingListSelectables.Count > 0)
            {
                ScaleTool.Instance.TargetObject = SelectionManager.Instance.SelectingListSelectables[0];
            }
        }

        /// <summary>
        /// Dispatches the reference-image submenu leaf. Labels other than Overlay, Lock and Scale
        /// are ignored.
        /// </summary>
        private void HandleReferenceImageSubMenu(string command)
        {
            switch (command)
            {
                case k_ContextMenuString_Overlay:
                    {
                        HandleOverlay();
                        break;
                    }
                case k_ContextMenuString_Lock:
                    {
                        HandleLock();
                        break;
                    }
                case k_ContextMenuString_Scale:
                    {
                        HandleScale();
                        break;
                    }
            }
        }

        /// <summary>
        /// Runs when the context menu is cancelled. Locked items are dropped from the selection
        /// only if the pointer is over a locked selectable; the null-conditional also covers
        /// hovering nothing.
        /// </summary>
        private void DeselectLockedSelectablesIfHovering()
        {
            var pointingInfo = SelectionManager.Instance.PointingBrickInfo;
            if (pointingInfo.PointingSelectable?.IsLocked == true)
            {
                DeselectLockedSelectables();
            }
        }

        /// <summary>
        /// Clears the hover info first, then removes every locked item. The list is copied before
        /// the loop, so removing items from the selection does not alter the sequence being
        /// iterated.
        /// </summary>
        private void DeselectLockedSelectables()
        {
            SelectionManager.Instance.PointingBrickInfo = default;
            var lockedSelectables = SelectionManager.Instance.SelectingListSelectables
                .Where(s => s.IsLocked)
                .ToList();
            foreach (var selectable in lockedSelectables)
            {
                SelectionManager.Instance.RemoveFromSelection(selectable);
            }
        }

        /// <summary>
        /// Hides the dropdown popup before adding a viewport next to this slot.
        /// </summary>
        private void OnClickAddViewport()
        {
            dropdownListForCamera.GetComponent<SBPopupListRoot>().Hide();
            ViewportsManager.Instance.AddNewViewport(LocalIndex);
        }

        /// <summary>
        /// Hides the dropdown popup before closing this viewport through the same path as the
        /// context menu Delete Viewport item.
        /// </summary>
        private void OnClickRemoveViewport()
        {
            dropdownListForCamera.GetComponent<SBPopupListRoot>().Hide();
            OnClickCloseButton(gameObject);
        }

        /// <summary>
        /// Unchecks the dropdown's toggle so it collapses. The null guard covers calls made before
        /// the child lookups.
        /// </summary>
        private void OnPopUpMenuCanceled()
        {
            if (dropdownListForCamera != null)
            {
                dropdownListForCamera.GetComponent<UIToggle>().value = false;
            }
        }

        /// <summary>
        /// Runs before a file opens or the active model changes. It saves the orbit state and
        /// projection mode into this viewport's entry for the outgoing model, so
        /// OnHandleCompleteOpenModel can restore them when that model is active again.
        /// </summary>
        private void OnHandlePrepareOpenLDrawFile()
        {
            LDrawFile file = _loadedFileService.LoadedFile;

            if (file != null)
            {
                if (file.ActiveModel != null)
                {
                    if (!modelToCameraControlInfoDic.TryGetValue(file.ActiveModel, out CameraControlInfo cameraControlInfo))
                    {
                        cameraControlInfo = new CameraControlInfo();
                        modelToCameraControlInfoDic.Add(file.ActiveModel, cameraControlInfo);
                    }
                    else if (cameraControlInfo == null)
                    {
                        cameraControlInfo = new CameraControlInfo();
                        modelToCameraControlInfoDic.Add(file.ActiveModel, cameraControlInfo);
                    }
                    // exportTo fills the stored object in place, so the dictionary entry is
                    // updated without being replaced.
                    orbitControl.exportTo(cameraControlInfo);
                    cameraControlInfo.isOrthographicMode = isOrthogonalViewMode;
                }
            }
        }

        /// <summary>
        /// Chooses the camera for the newly active model. A model with a saved entry is restored
        /// directly. For the first submodel with no entry, the recently-opened list is tried.
        /// Otherwise the camera is reset and a zoom-to-fit is requested. The lock icon is refreshed
        /// at the end.
        /// </summary>
        private void OnHandleCompleteOpenModel()
        {
            LDrawFile file = _loadedFileService.LoadedFile;
            if (file == null)
                return;
            // The recently-opened path applies only when the first submodel is active and has no
            // saved entry, which presupposes at least one submodel.
            if (!modelToCameraControlInfoDic.TryGetValue(file.ActiveModel, out CameraControlInfo cameraControlInfo) && file.ActiveModel == file.SubModels[0])
            {
                RecentlyOpenedModels recentlyOpenedModels = Preferences.Instance.RecentlyOpenedModels;
                int lastOpenedModelIndex = recentlyOpenedModels.RecentlyOpenedModelPathList.IndexOf(file.FilePath);
                bool isRotationRestored = false;
                if (lastOpenedModelIndex >= 0)
                {
                    if (recentlyOpenedModels.RecentlyOpenedModelCameraControlList[lastOpenedModelIndex].Count > LocalIndex
                        && recentlyOpenedModels.RecentlyOpenedModelCameraControlList[lastOpenedModelIndex].Count > LocalIndex)
                    {
                        CameraOrientationT cameraOrientation = Preferences.Instance.ViewportsLayoutInfo.CameraOrientations[LocalIndex];

                        var lastOpenedModelCameraContrlInfo = recentlyOpenedModels.RecentlyOpenedModelCameraControlList[lastOpenedModelIndex][LocalIndex];
                        // For a fixed view, the saved angles fai and theta must match the current
                        // ones within 0.001. Free and Orthogonal accept any saved angles.
                        bool areRotationsSimilar =
                            (cameraOrientation == CameraOrientationT.Free || cameraOrientation == CameraOrientationT.Orthogonal)
                            || (Vertex.FastApproximately(lastOpenedModelCameraContrlInfo.fai, orbitControl.fai, 0.001f) &&
                                Vertex.FastApproximately(lastOpenedModelCameraContrlInfo.theta, orbitControl.theta, 0.001f));
                        if (IsOrthogonalViewMode == recentlyOpenedModels.RecentlyOpenedModelCameraControlList[lastOpenedModelIndex][LocalIndex].isOrthographicMode
                            && areRotationsSimilar)
                        {
                            // The saved camera is used only if its projection mode also matches
                            // this slot's current mode. Otherwise the branch below resets and
                            // fits.
                            orbitControl.apply(lastOpenedModelCameraContrlInfo, false, false);
                            isRotationRestored = true;
                        }
                    }
                    if (!isRotationRestored)
                    {
                        isNeedZoomToFit = true;
                        orbitControl.reset(false);
                    }
                }
                else if (!isOnZoomToFit)
                {
                    isNeedZoomToFit = true;
                    orbitControl.reset(false);
                }
            }
            else if (cameraControlInfo != null)
            {
                // Restores both the orbit state and the projection mode saved by
                // OnHandlePrepareOpenLDrawFile.
                orbitControl.apply(cameraControlInfo, false, false);
                IsOrthogonalViewMode = cameraControlInfo.isOrthographicMode;
            }
            else if (!isOnZoomToFit)
            {
                isNeedZoomToFit = true;
                orbitControl.reset(false);
            }
            UpdateLockButton();
        }

        /// <summary>
        /// Closing all files resets the orbit camera without starting a fit.
        /// </summary>
        private void OnHandleCloseAll()
        {
            orbitControl.reset(false);
        }

        /// <summary>
        /// A file change likewise resets the orbit camera.
        /// </summary>
        private void OnFileChanged()
        {
            orbitControl.reset(false);
        }

        /// <summary>
        /// Shows the unlocked icon at alpha 0.4 while rotation is allowed, and the locked icon at
        /// full alpha otherwise, keeping the button's RGB. It returns early if the child lookups
        /// have not run.
        /// </summary>
        private void UpdateLockButton()
        {
            if (orbitControl == null)
                return;
            if (orbitControl.isAllowRotation)
            {
                m_Sprite_Lock.spriteName = "viewport-unlocked";
                m_Button_Lock.defaultColor = new Color(m_Button_Lock.defaultColor.r, m_Button_Lock.defaultColor.g, m_Button_Lock.defaultColor.b, 0.4f);
            }
            else
            {
                m_Sprite_Lock.spriteName = "viewport-locked";
                m_Button_Lock.defaultColor = new Color(m_Button_Lock.defaultColor.r, m_Button_Lock.defaultColor.g, m_Button_Lock.defaultColor.b, 1);
            }
        }

        /// <summary>
        /// Flips whether the orbit control may rotate and refreshes the icon to match.
        /// </summary>
        private void OnClickLock()
        {
            orbitControl.isAllowRotation = !orbitControl.isAllowRotation;
            UpdateLockButton();
        }

        /// <summary>
        /// Finds every child by its fixed name. If a child is renamed, Find returns null and the
        /// component access after it throws. UpdateViewportCamera, setSelected and OnToggleChange
        /// call it lazily, and Start calls it first.
        /// </summary>
        private void getChildComponents()
        {
            viewportCameraForActionPalette_go = transform.Find("ViewportCameraForActionPalette").gameObject;

            var viewportCameraTrs = transform.Find("ViewportCamera");
            ViewportCameraRig = viewportCameraTrs.GetComponent<ViewportCameraRig>();
            orbitControl = ViewportCameraRig.OrbitControl;

            var drodownMenuTrs = transform.Find("DropDownMenuForCamera");
            dropdownListForCamera = drodownMenuTrs.GetComponent<DropDownList>();

            var resizeHorizontalTrs = transform.Find("ResizeBar_Horizontal");
            mHorizontalResizeBar_UIWidget = resizeHorizontalTrs.GetComponent<UIWidget>();
            var resizeVerticalTrs = transform.Find("ResizeBar_Vertical");
            mVerticalResizeBar_UIWidget = resizeVerticalTrs.GetComponent<UIWidget>();

            var borderTrs = transform.Find("Border");
            mBorder_Sprite = borderTrs.GetComponent<UISprite>();

            viewport_Widget = this.GetComponent<UIWidget>();

            var buttonLockTrs = transform.Find("CameraLockButton");
            m_Button_Lock = buttonLockTrs.GetComponent<SBButton>();
            var spriteLockTrs = m_Button_Lock.transform.Find("icon");
            m_Sprite_Lock = spriteLockTrs.GetComponent<UISprite>();
            UpdateLockButton();
        }

        /// <summary>
        /// Zenject method injection. It stores the services used by Start, the menu handlers and
        /// the model-open handlers.
        /// </summary>
        [Inject]
        public void Init(
            LockReferenceImageDialog.Factory lockReferenceImageDialogFactory,
            IReferenceImagePreferences referenceImagePreferences, ILoadedFileService loadedFileService,
            Script.UI_Script.ActionPalette.IActionPaletteService actionPaletteService,
            SignalBus signalBus)
        {
            _lockReferenceImageDialogFactory = lockReferenceImageDialogFactory;
            _referenceImagePreferences = referenceImagePreferences;
            _loadedFileService = loadedFileService;
            _actionPaletteService = actionPaletteService;
            _signalBus = signalBus;
        }

        /// <summary>
        /// Child lookups must come first, because every subscription and reConfigure use those
        /// fields. Layout runs only after all handlers are attached.
        /// </summary>
        void Start()
        {
            getChildComponents();

            _parentUIWidget = transform.parent.GetComponent<UIWidget>();
            // Re-lays out this slot whenever the parent recalculates its anchors. OnDisable
            // removes this subscription.
            _parentUIWidget.onUpdateParentAnchors += reConfigure;

            EventDelegate.Add(GetComponent<UIToggle>().onChange, OnToggleChange);

            // The dropdown gets a single assigned callback, while the other events are added with
            // +=.
            dropdownListForCamera.onItemSelect = OnCameraOrientationSelected;
            orbitControl.onChangeRotation += OnChangeCameraRotation;
            orbitControl.onChangeZoom += UpdateViewportCamera;

            var rootMenuList = GetComponent<SBPopupListRoot>();
            rootMenuList.onSelectMenuItemWithHistory += OnPopUpMenuItemWithHistorySelected;
            rootMenuList.onCancel += DeselectLockedSelectablesIfHovering;
            dropdownListForCamera.onCancel += OnPopUpMenuCanceled;

            var viewportControlTrs = dropdownListForCamera.transform.Find("ViewportControl");
            ViewportControl viewportControl = viewportControlTrs.GetComponent<ViewportControl>();
            viewportControl.onClickAdd += OnClickAddViewport;
            viewportControl.onClickDelete += OnClickRemoveViewport;

            EventDelegate.Add(m_Button_Lock.onClick, OnClickLock);

            BelleMex.Instance.onPrepareOpenLDrawFile += OnHandlePrepareOpenLDrawFile;
            _loadedFileService.FileChanged += OnFileChanged;
            BelleMex.Instance.onCompleteOpenModel += OnHandleCompleteOpenModel;
            _loadedFileService.PrepareActiveModelChanged += OnHandlePrepareOpenLDrawFile;
            _loadedFileService.ActiveModelChanged += OnHandleCompleteOpenModel;
            BelleMex.Instance.onCloseAll += OnHandleCloseAll;
            // While a model loads, each bounds update nudges the camera further out through
            // ZoomToFitWithBounds.
            BelleMex.Instance.onLoadingModelBoundsUpdated += ZoomToFitWithBounds;

            reConfigure();

            // With only one viewport the delete action is disabled, so the last viewport cannot be
            // removed.
            if (Preferences.Instance.ViewportsLayoutInfo.NumOfViewport == 1)
            {
                viewportControl.IsEnableDelete = false;
            }
            // Adding is disabled in every quadrant slot; only Single, Left and Right offer Add.
            if (Position == ViewportsLayoutInfo.ViewportLayoutT.LeftBottom
                || Position == ViewportsLayoutInfo.ViewportLayoutT.LeftTop
                || Position == ViewportsLayoutInfo.ViewportLayoutT.RightTop
                || Position == ViewportsLayoutInfo.ViewportLayoutT.RightBottom)
            {
                viewportControl.IsEnableAdd = false;
            }
        }

        /// <summary>
        /// Remembers which free mode was last chosen. It starts true, so rotating away from a fixed
        /// view goes to perspective Free until Orthogonal has been picked.
        /// </summary>
        private bool isPerspectiveDefault = true;

        /// <summary>
        /// Starts a pending zoom-to-fit only once a file is loaded, no fit is running, and the
        /// active model reports fully loaded. Otherwise the request waits for a later frame.
        /// </summary>
        void Update()
        {
            if (_loadedFileService.LoadedFile == null)
            {
                return;
            }
            if (!isOnZoomToFit && isNeedZoomToFit && _loadedFileService.LoadedFile.ActiveModel.IsFullyLoaded)
            {
                // The flags are flipped before StartCoroutine, so the next frame cannot start a
                // second run.
                isNeedZoomToFit = false;
                isOnZoomToFit = true;
                StartCoroutine(zoomToFit_Co());
            }
        }

        /// <summary>
        /// Marks the slot as unused and detaches the parent anchor handler. The file and model
        /// event handlers are detached only while the BelleMex instance still exists.
        /// </summary>
        private void OnDisable()
        {
            LocalIndex = -1;

            _parentUIWidget.onUpdateParentAnchors -= reConfigure;

            if (BelleMex.Instance != null)
            {
                BelleMex.Instance.onPrepareOpenLDrawFile -= OnHandlePrepareOpenLDrawFile;
                _loadedFileService.FileChanged -= OnFileChanged;
                BelleMex.Instance.onCompleteOpenModel -= OnHandleCompleteOpenModel;
                BelleMex.Instance.onCloseAll -= OnHandleCloseAll;
                BelleMex.Instance.onLoadingModelBoundsUpdated -= ZoomToFitWithBounds;
                
                _loadedFileService.PrepareActiveModelChanged -= OnHandlePrepareOpenLDrawFile;
                _loadedFileService.ActiveModelChanged -= OnHandleCompleteOpenModel;
            }
        }

        /// <summary>
        /// Saved camera state per model object for this viewport. OnHandlePrepareOpenLDrawFile
        /// fills it, OnHandleCompleteOpenModel reads it, and it lasts as long as this component.
        /// </summary>
        Dictionary<LDrawModel, CameraControlInfo> modelToCameraControlInfoDic = new Dictionary<LDrawModel, CameraControlInfo>();
    }
}

/*
 * Turns NGUI pointer events over one 3D viewport into brick picking, selection, dragging, tool
 * actions and rubber-band area selection, and draws the matching bounding boxes every LateUpdate.
 * Mouse moves raycast into SelectionManager.PointingBrickInfo. A press records where the drag
 * starts. OnDragStart chooses between moving the selection and sweeping an area. Later moves call
 * inDragAction, which gets a target matrix from getNewTransformForDragPart and applies it through
 * BelleMexWrapper. DragEndBrickAction commits the move with undo, while DragCancelBrickAction
 * restores the start transforms. World and screen corner caches per part are marked stale by model
 * events and rebuilt lazily. Init (injection) must run before Start, which wires cameras, layer
 * masks and event subscriptions.
 */
using Script.FlexibleElement;
using Script.LDrawFiles;
using Script.Services;
using Script.StudioZenject.Signals.Model;
using Script.Supports;
using Script.UI_Script.ActionPalette;
using Script.UndoRedo;
using Studio.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Zenject;
using Vector3 = UnityEngine.Vector3;
using Debug = UnityEngine.Debug;
using Quaternion = UnityEngine.Quaternion;
using Unity.Profiling;
using Vector2 = UnityEngine.Vector2;
namespace Script.UI_Script.Viewport
{
    public partial class Viewport_BrickControl : MonoBehaviour
    {
        /// <summary>
        /// Corners of a cube spanning -1..+1 on each axis. Scaling by half an object's size and
        /// applying its rotation and position gives that object's box corners. The first four
        /// corners have y = -1 and the last four y = +1, and each corner i sits under corner i + 4.
        /// SetupPartEdges builds its twelve edges on exactly this order: bottom loop 0-1-2-3, top
        /// loop 4-5-6-7, and the four verticals.
        /// </summary>
        private static readonly UnityEngine.Vector3[] s_UnitBoundsVertices = new UnityEngine.Vector3[]
        {
            new UnityEngine.Vector3(-1, -1, -1),
            new UnityEngine.Vector3(-1, -1, +1),
            new UnityEngine.Vector3(+1, -1, +1),
            new UnityEngine.Vector3(+1, -1, -1),
            new UnityEngine.Vector3(-1, +1, -1),
            new UnityEngine.Vector3(-1, +1, +1),
            new UnityEngine.Vector3(+1, +1, +1),
            new UnityEngine.Vector3(+1, +1, -1),
        };

        /// <summary>
        /// Scratch buffer for eight world-space box corners, refilled before each
        /// AddBoxLinesFromVertices call in drawBoundingBox. Its contents only hold until the next
        /// fill, so nothing may keep a reference to it across calls.
        /// </summary>
        private readonly UnityEngine.Vector3[] m_vertexArray = new UnityEngine.Vector3[8];
        /// <summary>
        /// Profiler scopes opened with Auto() in OnMouseMove, inDragAction and
        /// getNewTransformForDragPart, the per-frame drag path, so its cost shows up under these
        /// names in the Unity Profiler.
        /// </summary>
        private static readonly ProfilerMarker s_OnMouseMoveMarker = new("Viewport_BrickControl.OnMouseMove");
        private static readonly ProfilerMarker s_InDragActionMarker = new("Viewport_BrickControl.inDragAction");
        private static readonly ProfilerMarker s_GetNewTransformForDragPartMarker = new("Viewport_BrickControl.getNewTransformForDragPart");

        /// <summary>
        /// Set in Start to the instance that started most recently. With several viewports, this is
        /// whichever one ran Start last, not the viewport under the mouse.
        /// </summary>
        public static Viewport_BrickControl Current { get; private set; }
        #region private fields

        /// <summary>
        /// Sizes of the reused edge buffers: four edges for the screen rectangle and twelve for a
        /// projected box. IsContained tests every rectangle edge against every box edge, 4 × 12 =
        /// 48 segment tests at most.
        /// </summary>
        private const int k_RectEdgeCount = 4;
        private const int k_BoxEdgeCount = 12;

        private IActionPaletteService _actionPaletteService;
        private IAssemblyManager _assemblyManager;
        private BelleMex _belleMex;
        private BelleMexWrapper _belleMexWrapper;
        private IColorLibrary _colorLibrary;
        /// <summary>
        /// The layer masks below are filled once in Start from layer names. Each raycast picks the
        /// mask that fits its purpose, for example whether locked reference images may be hit.
        /// </summary>
        private int _defaultAndIgnoreRaycastLayerMask;
        private int _defaultLayerMask;
        private int _dragCollisionLayerMask;
        private ILoadedFileService _loadedFileService;
        private int _lockedLayerMask;
        private int _pickLayerMask;
        private Preferences _preferences;
        private ISelectableTransformService _selectableTransformService;
        private SelectionManager _selectionManager;
        private SignalBus _signalBus;
        private UISprite areaSelectionBox;
        /// <summary>
        /// Screen-space mouse position captured on a left press. It is the fixed corner of the
        /// rubber-band rectangle that drawAreaSelectionBox spans to the current mouse position.
        /// </summary>
        private Vector2 dragStartMousePos;
        /// <summary>
        /// Parts whose cached screen corners must be re-projected on the next area-selection pass.
        /// GetWorldVertexArray and UpdateAllInvalidPartToScreenVertex add a part here after
        /// recomputing its world corners.
        /// </summary>
        private HashSet<LDrawPart> invalidScreenVertexPartSet = new HashSet<LDrawPart>();
        /// <summary>
        /// Parts whose world corners are stale after being added, moved, unhidden or having their
        /// model modified. They are recomputed lazily by GetWorldVertexArray (during drawing) or by
        /// UpdateAllInvalidPartToScreenVertex (during area selection).
        /// </summary>
        private HashSet<LDrawPart> invalidWorldVertexPartSet = new HashSet<LDrawPart>();
        /// <summary>
        /// Makes the first LateUpdate build the vertex caches once if a file is already loaded.
        /// Later rebuilds come from model events.
        /// </summary>
        private bool isFirstUpdate = true;
        /// <summary>
        /// Set when a press drops a dragged brick. While true, OnDrag and OnMouseMove stop calling
        /// inDragAction, so the mouse moving between the dropping press and its release does not
        /// pick up the brick again. Every press event clears it first.
        /// </summary>
        private bool isReadyToClick;
        /// <summary>
        /// Time.frameCount recorded when a drag ends. OnClick ignores a click whose press frame
        /// (UICamera.current.LastPressedFrameCount) equals it, so the press that drops a brick does
        /// not also count as a selection click.
        /// </summary>
        private int LastDragEndFrameCount = -1;
        private BoundBoxes_drawLines m_boundingBoxDraw;
        private bool m_isOnAreaSelectionMode;
        /// <summary>
        /// Out-parameter targets reused by drawBoundingBox for cache lookups, so no new locals are
        /// allocated for each part every frame.
        /// </summary>
        private Vector3[,] m_tempBoundingLineArray;
        private Vector3[] m_tempVertexArray;
        private BoundBoxes_drawLines m_thickBoundingBoxDraw;
        private Viewport m_viewport;
        private OrbitControl orbitControlForViewportCamera;
        /// <summary>
        /// Eight screen-space corners per part, used only by area selection. Parts whose renderers
        /// are all invisible are removed, so the rubber band cannot select them.
        /// </summary>
        private Dictionary<LDrawPart, Vector2[]> partToScreenVertexListMap;
        /// <summary>
        /// Lazily built outline segments per part, derived from the world corners.
        /// updatePartToWorldVertexListMap removes an entry whenever the corners change, which
        /// forces a rebuild on the next draw.
        /// </summary>
        private Dictionary<LDrawPart, Vector3[,]> partToWorldBoundingLinesListMap;
        /// <summary>
        /// World-space box corners per part, the source for both the outline cache and the screen
        /// projection. Its keys are the set of parts area selection can ever consider.
        /// </summary>
        private Dictionary<LDrawPart, Vector3[]> partToWorldVertexListMap;
        private SBPopupListRoot popUpMenuForRightClick;
        /// <summary>
        /// Snapshot of the selection taken when a Ctrl/Command press starts an area sweep. It is
        /// added back after every rubber-band pass, so the sweep extends the earlier selection
        /// instead of replacing it. It is null when no modifier was held.
        /// </summary>
        private ICollection<LDrawPart> prevSeletingBricks;

        /// <summary>
        /// Segment buffers refilled by SetupPartEdges and SetupRectEdges before each intersection
        /// test, so IsContained allocates nothing per part.
        /// </summary>
        private readonly Edge2d[] _partEdges = new Edge2d[k_BoxEdgeCount];
        private readonly Edge2d[] _rectEdges = new Edge2d[k_RectEdgeCount];
        private Camera raycastCamera;
        private Camera uiCamera;
        private ViewportCameraRig _viewportCameraRig;

        #endregion private fields

        /// <summary>
        /// When true, the click, double-click, press, drag and mouse-move handlers return before
        /// doing anything. OnMouseMove still shifts the previous pointing bricks first.
        /// </summary>
        public bool IgnoreEvent { get; set; } = false;

        #region public properties

        /// <summary>
        /// World position under the cursor, captured when a right click or right double click opens
        /// the context popup, so the menu's actions can use the spot that was clicked.
        /// </summary>
        public Vector3 HittedPosForPopUpMenu { get; private set; } = Vector3.zero;

        /// <summary>
        /// Raised by camera and viewport changes and by model switches. The next
        /// UpdateAllInvalidPartToScreenVertex then re-projects every cached part rather than only
        /// the stale ones, because moving the camera shifts all screen positions at once.
        /// </summary>
        private bool IsNeedUpdateScreenVertex { get; set; }

        /// <summary>
        /// 드래그를 하면서 영역을 선택하는지의 여부를 설정-검색합니다.
        /// </summary>
        /// <value>
        ///   <c>true</c> if [is on area selection mode]; otherwise, <c>false</c>.
        /// </value>
        private bool IsOnAreaSelectionMode
        {
            get
            {
                return m_isOnAreaSelectionMode;
            }
            set
            {
                // Turning the mode on is refused while Shift, Space or Ctrl is held or while the
                // paint bucket, eye dropper, ruler or flexible-element tool is active. In that
                // case the setter returns without touching the flag or the box. Turning it off
                // always goes through.
                if (value)
                {
                    if (KeyboardShortCutManager.IsShift || UnityEngine.Input.GetKey(KeyCode.Space) || KeyboardShortCutManager.IsCtrl ||
                        _preferences.BelleMexConfig.ToolMode == ToolModeT.PaintBucket ||
                        _preferences.BelleMexConfig.ToolMode == ToolModeT.EyeDropper ||
                        _preferences.BelleMexConfig.ToolMode == ToolModeT.Ruler ||
                        _preferences.BelleMexConfig.ToolMode == ToolModeT.FlexibleElementTool)
                    {
                        return;
                    }
                }

                // A brick dragged in from the palette forces the mode off even when true was
                // requested, so a rubber band never appears during a drag-and-drop.
                if (DragDropBrick.draggingDragDropBrick != null)
                {
                    m_isOnAreaSelectionMode = false;
                }
                else
                {
                    m_isOnAreaSelectionMode = value;
                }
                // The selection-box sprite is shown exactly while the mode is on, so setting false
                // also hides any leftover rectangle.
                areaSelectionBox.gameObject.SetActive(m_isOnAreaSelectionMode);
            }
        }

        /// <summary>
        /// 마우스 포인터가 3D 뷰포트의 위에 존재하는지의 여부를 구합니다.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is hover; otherwise, <c>false</c>.
        /// </value>
        public bool IsHover { get; private set; }

        /// <summary>
        /// 마지막으로 마우스로 호버한 위치에 Ground나 Brick이 존재하지 않을시, Ground의 적절한 위치를 리턴합니다.
        /// </summary>
        /// <value>
        /// The last hitted position.
        /// </value>
        public Vector3 LastHittedPos
        {
            get
            {
                var hittedPos = Vector3.zero;
                // Tries the pick layers (Default, Ignore Raycast, ReferenceImage) first. If
                // nothing is hit, falls back to the ground plane. The isHit result of that
                // fallback is not checked, so a miss still returns whatever
                // getTargetPositionOnGround produced.
                if (UnityEngine.Physics.Raycast(raycastCamera.ScreenPointToRay(Input.mousePosition), out var hit, float.PositiveInfinity, _pickLayerMask))
                {
                    hittedPos = hit.point;
                }
                else
                {
                    hittedPos = getTargetPositionOnGround(raycastCamera, out var result);
                }
                return hittedPos;
            }
        }

        #endregion public properties

        public static event global::PriviNex.PartUtils.VoidDelegate OnDeselectClick;
        public static event Action OnDragCompleted;

        /// <summary>
        /// 해당 viewport에 ray와 평면을 교차시켜서 해당 평면에서는 교차점까지의 localPos3을 구합니다.
        /// </summary>
        /// <param name="pOrigin">평면의 위치</param>
        /// <param name="pn">평면의 normal</param>
        /// <param name="lineFrom">ray의 원점</param>
        /// <param name="lineTo">ray의 방향</param>
        /// <param name="isHit">교차하는지의 여부</param>
        /// <returns></returns>
        public static Vector3 lineToPlaneIntersection(Vector3 pOrigin, Vector3 pn, Vector3 lineFrom, Vector3 lineTo,
            out bool isHit)
        {
            // Solves lineFrom + t·u on the plane: t = -dot(n, w) / dot(n, u) with w = lineFrom -
            // pOrigin, so lineTo is a direction, not an end point. Example: plane through the
            // origin with normal (0,1,0), ray from (0,10,0) along (0,-2,0): num = -2, num2 = -10,
            // t = 5, giving (0,0,0).
            var u = lineTo;
            var w = lineFrom - pOrigin;
            float num = Vector3.Dot(pn, u);
            float num2 = -Vector3.Dot(pn, w);
            // A ray almost parallel to the plane (|dot| under 0.0001) counts as a miss. On every
            // miss lineTo comes back unchanged with isHit false, so callers must check isHit
            // before using the point.
            if (Mathf.Abs(num) < 0.0001f)
            {
                isHit = false;
                return lineTo;
            }

            float num3 = num2 / num;
            // A negative t means the plane lies behind the ray origin, which also counts as a
            // miss.
            if (num3 < 0f)
            {
                isHit = false;
                return lineTo;
            }

            var result = lineFrom + num3 * u;
            isHit = true;
            return result;
        }

        /// <summary>
        /// Projects the mouse ray onto the horizontal plane at Ground.GroundYForDraggingBrick. The
        /// sign of the normal does not matter to the formula, because num and num2 both flip. If
        /// that plane is missed (ray parallel, or pointing away from it), it retries with a plane
        /// through the same point facing along the camera's forward axis.
        /// </summary>
        private static Vector3 getTargetPositionOnGround(Camera camera, out bool isHit)
        {
            var ray = camera.ScreenPointToRay(Input.mousePosition);
            var origin = ray.origin;
            var direction = ray.direction;
            var pOrigin = new Vector3(0, (float)Ground.GroundYForDraggingBrick, 0);
            var pn = Vector3.down;
            var result = lineToPlaneIntersection(pOrigin, pn, origin, direction, out isHit);
            if (isHit == false)
            {
                result = lineToPlaneIntersection(pOrigin, camera.transform.forward, origin, direction, out isHit);
            }
            return result;
        }

        /// <summary>
        /// 드래그&드랍 이벤트를 처리합니다. (BuildingToolPanel의 Preview window 안에서 브릭을 드래그해 오면 해당 이벤트를 받습니다.)
        /// </summary>
        private void OnDragOver()
        {
            // Runs only while a selection or a palette brick is being dragged. It moves hover from
            // the current viewport to this one, so exactly one viewport reacts to the drop.
            if (_selectionManager.IsOnDraggingBrick || DragDropBrick.draggingDragDropBrick != null)
            {
                if (ViewportsManager.Instance.CurrentViewport != m_viewport)
                {
                    ViewportsManager.Instance.CurrentViewport.ViewportBrickControl.OnHover(false);
                }
                OnHover(true);
            }
        }

        /// <summary>
        /// 드래그&드랍 이벤트를 처리합니다. (BuildingToolPanel의 Preview window 안에서 브릭을 드래그해 오면 해당 이벤트를 받습니다.)
        /// </summary>
        private void OnDragOut()
        {
            // Clears hover only during a brick drag. Ordinary pointer hover is not changed here.
            if (_selectionManager.IsOnDraggingBrick || DragDropBrick.draggingDragDropBrick != null)
            {
                OnHover(false);
            }
        }

        /// <summary>
        /// Keeps the global hover flags and this instance's IsHover in step. Only the hovered
        /// viewport stays subscribed to onPrepareClear, so only it cancels a drag when the
        /// selection is about to be cleared. Removing before adding keeps at most one registration
        /// when OnHover(true) repeats.
        /// </summary>
        internal void OnHover(bool isHover)
        {
            ViewportsManager.Instance.IsHoverViewport = isHover;
            if (isHover)
            {
                ViewportsManager.Instance.HoverViewport = m_viewport;
            }
            IsHover = isHover;
            if (isHover)
            {
                _selectionManager.onPrepareClear -= OnPrepareClearSelectionForDraggingBrick;
                _selectionManager.onPrepareClear += OnPrepareClearSelectionForDraggingBrick;

                if (PaintBucket.current.IsActive)
                {
                    // Entering the viewport while the paint bucket or eye dropper is active
                    // refreshes that tool's cursor.
                    PaintBucket.current.updateCursor();
                }

                if (EyeDropper.current.IsActive)
                {
                    EyeDropper.current.updateCursor();
                }
            }
            else
            {
                _selectionManager.onPrepareClear -= OnPrepareClearSelectionForDraggingBrick;
            }
        }

        /// <summary>
        /// 선택된 브릭을 드래그하고 있는 상태일때, 선택 해제를 할 상황일때 수행할 action를 처리합니다.
        /// </summary>
        private void OnPrepareClearSelectionForDraggingBrick()
        {
            // Called before the selection is cleared. DragCancelBrickAction reads SelectingCount
            // and SelectingListSelectables, so the drag has to be rolled back while the selection
            // still exists. Palettes are then closed because their targets are going away.
            DragCancelBrickAction();

            _actionPaletteService.DestroyAllActionPalettes();
        }

        /// <summary>
        /// 해당 뷰포트에서 마우스 더블 클릭을 수행했을 때의 처리를 수행합니다.
        /// </summary>
        private void OnDoubleClick()
        {
            if (IgnoreEvent)
            {
                return;
            }

            // Every double click folds the building palette panel first, even if a handler later
            // consumes the event.
            BuildingPalettePanel.Current.collapse();

            // Any stops at the first handler that returns true. Later handlers and all built-in
            // behaviour are then skipped, so the order of ViewportEventHandlers matters.
            if (ViewportEventHandlers.Any(handler => handler.OnDoubleClick()))
            {
                return;
            }

            // In NGUI's UICamera, touch ID -2 is the right mouse button. The pointing info is
            // refreshed with locked reference images included, and the popup opens only when
            // nothing is being dragged. A paste or palette drag is instead cancelled through the
            // escape shortcut.
            if (UICamera.currentTouchID == -2)
            {
                UpdatePointingBrick(includeLocked: true);

                HittedPosForPopUpMenu = LastHittedPos;
                if (_selectionManager.IsOnDraggingBrick == false)
                {
                    popUpMenuForRightClick.Show();
                }
                else if (_selectionManager.IsOnDraggingBrickByPaste || DragDropBrick.draggingDragDropBrick != null)
                {
                    KeyboardShortCutManager.current.HandleEscape();
                }
            }

            // Touch ID -1 is the left button. Any other button stops here, after the right-button
            // handling above.
            if (UICamera.currentTouchID != -1)
            {
                return;
            }

            // Double-clicking during a drag commits the drop, with the same collision rule as any
            // other drop.
            if (_selectionManager.IsOnDraggingBrick == true)
            {
                DragEndBrickAction();
            }
            else
            {
                // Uses Default and Ignore Raycast only, so reference images are not hit and
                // double-clicking over one counts as empty space.
                if (UnityEngine.Physics.Raycast(raycastCamera.ScreenPointToRay(Input.mousePosition), out var hit, float.PositiveInfinity, _defaultAndIgnoreRaycastLayerMask))
                {
                    var transform = hit.collider.transform;
                    // The private overload returns the top-level transform under the edited
                    // context and lists the nested parts from the innermost hit outward.
                    transform = FindPartTransform(transform, out var hitPartListInSubModel);
                    var drawableElement = transform.GetComponent<DrawableElement>();
                    var part = drawableElement.LDrawPart;

                    // Only parts registered in GameWorld whose model is a user-level submodel can
                    // be opened. Anything else returns without changing the selection.
                    if (!GameWorld.Current.LDrawPartToDrawableElementDic.ContainsKey(part) || !part.Model.IsUserLevelSubModel)
                    {
                        return;
                    }

                    _selectionManager.clearSelection();
                    if (StepList.current != null)
                    {
                        StepList.current.clearSelctingStepList();
                    }

                    if (hitPartListInSubModel != null)
                    {
                        // On confirmation, editing enters the top part and then steps inward from
                        // the end of the list down to index 1, and the innermost entry (index 0)
                        // is selected. Example: with [inner, mid, top], editing moves to top, then
                        // top again, then mid, and inner is selected.
                        void CallBack(bool isOkay, bool isChecked)
                        {
                            if (isChecked)
                            {
                                // A ticked checkbox is saved even when the dialog is cancelled, so
                                // the warning will not show again either way.
                                _preferences.BelleMexConfig.DontShowAlertOnEditingSubModel = true;
                            }

                            if (isOkay)
                            {
                                SubModelEditingManager.Instance.EditingPart = part;
                                for (int i = hitPartListInSubModel.Count - 1; i > 0; i--)
                                {
                                    SubModelEditingManager.Instance.EditingPart = hitPartListInSubModel[i];
                                }

                                if (hitPartListInSubModel.Count > 0)
                                {
                                    _selectionManager.addToSelection(hitPartListInSubModel[0]);
                                }
                            }
                        }

                        // Warns only when the model is placed more than once in the world, because
                        // editing it changes every placement, and only until the user has ticked
                        // the checkbox. Otherwise the callback runs at once as if confirmed.
                        if (part != null && part.Model.IsHaveMoreThanOneAssignedPartInWorld && !_preferences.BelleMexConfig.DontShowAlertOnEditingSubModel)
                        {
                            AlertWindowWithCheckBox.Instantiate("All linked submodels will be affected by this action.", "Alert", "Do not show again").onSubmit += CallBack;
                        }
                        else
                        {
                            CallBack(true, false);
                        }
                    }
                }
                else
                {
                    // A double click on empty space clears the selection and leaves one editing
                    // level: assembly editing is left first, otherwise submodel editing.
                    _selectionManager.clearSelection();
                    if (StepList.current != null)
                    {
                        StepList.current.clearSelctingStepList();
                    }

                    if (_assemblyManager.EditingPart != null)
                    {
                        _assemblyManager.EditingPart = null;
                    }
                    else
                    {
                        SubModelEditingManager.Instance.EditingPart = null;
                    }
                }
            }

            // The ruler is a two-point state machine shared by click, double click, press and drag
            // end. In any state other than KnowFromPos, both ends jump to the hit point and the
            // state becomes KnowFromPos. From KnowFromPos, the end point is set and the
            // measurement finishes (KnowToPos).
            if (_preferences.BelleMexConfig.ToolMode == ToolModeT.Ruler)
            {
                if (RulerTool.Instace.State != RulerTool.RulerStateT.KnowFromPos)
                {
                    RulerTool.Instace.ToPosInWorld = RulerTool.Instace.FromPosInWorld = LastHittedPos;
                    RulerTool.Instace.State = RulerTool.RulerStateT.KnowFromPos;
                }
                else
                {
                    RulerTool.Instace.State = RulerTool.RulerStateT.KnowToPos;
                    RulerTool.Instace.ToPosInWorld = LastHittedPos;
                }
            }
        }

        /// <summary>
        /// 3D뷰포트에서 마우스 클릭을 수행했을 때의 처리를 수행합니다.
        /// </summary>
        internal void OnClick()
        {
            if (IgnoreEvent)
            {
                return;
            }

            // Handlers get the first chance, exactly as in OnDoubleClick.
            if (ViewportEventHandlers.Any(handler => handler.OnClick()))
            {
                return;
            }
            if (UICamera.currentTouchID == -2)
            {
                // Right click: same popup-or-cancel logic as the double click. This branch also
                // treats an ordinary selection drag as cancellable by escape.
                UpdatePointingBrick(includeLocked: true);
                HittedPosForPopUpMenu = LastHittedPos;

                if (_selectionManager.IsOnDraggingBrick == false && DragDropBrick.draggingDragDropBrick == null)
                {
                    popUpMenuForRightClick.Show();
                }
                else if (_selectionManager.IsOnDraggingBrick == true || _selectionManager.IsOnDraggingBrickByPaste || DragDropBrick.draggingDragDropBrick != null)
                {
                    KeyboardShortCutManager.current.HandleEscape();
                }
            }


            if (UICamera.currentTouchID != -1)
            {
                return;
            }
            // Swallows the click that belongs to the press which just dropped a brick, so the drop
            // does not also change the selection.
            if (LastDragEndFrameCount == UICamera.current.LastPressedFrameCount)
            {
                return;
            }

            if (_selectionManager.IsOnDraggingBrick == false)
            {
                var ray = raycastCamera.ScreenPointToRay(Input.mousePosition);
                // Locked reference images are pickable only with the eye dropper, so their colour
                // can be sampled without them being selectable.
                int layerMask = _pickLayerMask;
                if (_preferences.BelleMexConfig.ToolMode == ToolModeT.EyeDropper)
                {
                    layerMask |= _lockedLayerMask;
                }
                if (UnityEngine.Physics.Raycast(ray, out var hit, float.PositiveInfinity, layerMask))
                {
                    // Returns the top-level transform plus the innermost coloured hit part and the
                    // uncoloured hit part. The part on the top transform is what gets selected.
                    var transform = FindPartTransform(hit.collider.transform, _assemblyManager, out var firstHitPartInSubModel, out var firstHitPartInSubModelWOColor);
                    var drawableElement = transform.GetComponent<DrawableElement>();
                    var selectable = transform.GetComponent<ISelectableWorldObject>();
                    // part is null when the hit object is not a drawable, such as a reference
                    // image; selectable is null when it is not a world selectable.
                    var part = drawableElement ? drawableElement.LDrawPart : null;
                    // Falls back to the top-level part, so whenever a part was hit, the colour and
                    // sub-brick logic below always has a non-null part to use.
                    if (firstHitPartInSubModel == null)
                    {
                        firstHitPartInSubModel = part;
                    }

                    if (part != null)
                    {
                        // A part with no registered drawable is not handled: listeners get
                        // OnDeselectClick and the click ends.
                        if (!GameWorld.Current.LDrawPartToDrawableElementDic.ContainsKey(part))
                        {
                            OnDeselectClick?.Invoke();
                            return;
                        }
                    }

                    // The sub-brick focus is reset on every click. It is set again below only when
                    // an already selected sub-brick-controlled model is clicked.
                    _selectionManager.SelectingSubBrick = null;

                    if (_preferences.BelleMexConfig.ToolMode == ToolModeT.Select)
                    {
                        if (StepList.current != null)
                        {
                            StepList.current.clearSelctingStepList();
                        }

                        switch (_preferences.BelleMexConfig.SelectionMode)
                        {
                            case SelectionModeType.Default:
                            case SelectionModeType.Rotate:
                                // Clicking into a model that is already selected and uses
                                // sub-brick control focuses the innermost coloured piece as the
                                // sub-brick, while the model stays selected.
                                if (part is { IsSelected: true })
                                {
                                    LDrawModel model = part.Model;
                                    if (model is { IsUsingSubBrickControl: true, })
                                    {
                                        if (firstHitPartInSubModel != null)
                                        {
                                            _selectionManager.SelectingSubBrick = firstHitPartInSubModel;
                                        }
                                    }
                                }

                                // Ctrl or Command toggles membership of the clicked part or
                                // selectable without touching the rest of the selection.
                                if ((part != null || selectable != null) && (KeyboardShortCutManager.IsCommand || KeyboardShortCutManager.IsCtrl))
                                {
                                    if (part != null)
                                    {
                                        if (_selectionManager.isAlreadySelecting(part))
                                        {
                                            _selectionManager.removeFromSelection(part);
                                        }
                                        else
                                        {
                                            _selectionManager.addToSelection(part);
                                        }
                                    }

                                    if (selectable != null)
                                    {
                                        if (selectable.Selectable.IsSelected)
                                        {
                                            _selectionManager.RemoveFromSelection(selectable.Selectable);
                                        }
                                        else
                                        {
                                            _selectionManager.AddToSelection(selectable.Selectable);
                                        }
                                    }
                                }
                                else if (part != null && (!_actionPaletteService.IsAnyActionPalettesActive && _selectionManager.isAlreadySelecting(part)))
                                {
                                    _selectionManager.HeaderBrick = part;
                                }
                                else
                                {
                                    _selectionManager.clearSelection();
                                    if (part != null)
                                    {
                                        _selectionManager.addToSelection(part);
                                    }
                                    else if (selectable != null)
                                    {
                                        _selectionManager.AddToSelection(selectable.Selectable);
                                    }
                                }
                                break;

                            default:
                                if (part != null)
                                {
                                    List<LDrawPart> allBricks = null;
                                    switch (_preferences.BelleMexConfig.SelectionMode)
                                    {
                                        // Colour mode selects every visible brick in the current
                                        // context whose colour matches the innermost coloured hit
                                        // part. The context is the edited assembly, the whole
                                        // model, or the edited submodel. User-level submodels are
                                        // skipped. Ctrl/Command adds to the selection instead of
                                        // replacing it.
                                        case SelectionModeType.Color:
                                            if (!(KeyboardShortCutManager.IsCommand || KeyboardShortCutManager.IsCtrl))
                                            {
                                                _selectionManager.clearSelection();
                                            }
                                            if (StepList.current != null)
                                            {
                                                StepList.current.clearSelctingStepList();
                                            }
                                            if (_assemblyManager.EditingPart != null)
                                            {
                                                allBricks = _assemblyManager.EditingPart.AllSubBricks;
                                            }
                                            else if (SubModelEditingManager.Instance.EditingPart == null)
                                            {
                                                allBricks = _belleMex.getAllBricks(true);
                                            }
                                            else
                                            {
                                                allBricks = SubModelEditingManager.Instance.AllSubBricks;
                                            }
                                            foreach (var subPart in allBricks)
                                            {
                                                if (!subPart.IsHided && subPart.ColorCode == firstHitPartInSubModel.ColorCode && !subPart.Model.IsUserLevelSubModel)
                                                {
                                                    _selectionManager.addToSelection(subPart);
                                                }
                                            }
                                            break;
                                        // Colour-and-type mode compares against the top-level
                                        // part's colour. The model must match, or both must be
                                        // flexible bricks with the same source name, using
                                        // OriginalFilename or PartName when that is empty. So two
                                        // flexible bricks built from one source file count as the
                                        // same type.
                                        case SelectionModeType.ColorNType:
                                            if (!(KeyboardShortCutManager.IsCommand || KeyboardShortCutManager.IsCtrl))
                                            {
                                                _selectionManager.clearSelection();
                                            }
                                            if (StepList.current != null)
                                            {
                                                StepList.current.clearSelctingStepList();
                                            }

                                            if (_assemblyManager.EditingPart != null)
                                            {
                                                allBricks = _assemblyManager.EditingPart.AllSubBricks;
                                            }
                                            else if (SubModelEditingManager.Instance.EditingPart == null)
                                            {
                                                allBricks = _belleMex.getAllBricks(true);
                                            }
                                            else
                                            {
                                                allBricks = SubModelEditingManager.Instance.AllSubBricks;
                                            }
                                            foreach (var subPart in allBricks)
                                            {
                                                if (!subPart.IsHided)
                                                    if (subPart.ColorCode == part.ColorCode && !subPart.Model.IsUserLevelSubModel)
                                                    {
                                                        if (subPart.Model == part.Model)
                                                        {
                                                            _selectionManager.addToSelection(subPart);
                                                        }
                                                        else
                                                        {
                                                            if (part.Model.IsFlexibleBrick && subPart.Model.IsFlexibleBrick)
                                                            {
                                                                string sourceName = string.IsNullOrEmpty(part.Model.OriginalFilename) ? part.PartName : part.Model.OriginalFilename;
                                                                string targetName = string.IsNullOrEmpty(subPart.Model.OriginalFilename) ? subPart.PartName : subPart.Model.OriginalFilename;
                                                                if (sourceName.Equals(targetName))
                                                                {
                                                                    _selectionManager.addToSelection(subPart);
                                                                }
                                                            }
                                                        }
                                                    }
                                            }
                                            break;
                                        // Connected mode adds the whole group that
                                        // GlobalConnectivityManager reports as connected to the
                                        // clicked part.
                                        case SelectionModeType.Connected:
                                            if (!(KeyboardShortCutManager.IsCommand || KeyboardShortCutManager.IsCtrl))
                                            {
                                                _selectionManager.clearSelection();
                                            }
                                            if (StepList.current != null)
                                            {
                                                StepList.current.clearSelctingStepList();
                                            }

                                            _selectionManager.addToSelection(GlobalConnectivityManager.Instance.getConnectedParts(part));
                                            break;
                                        // Type mode uses the same model and flexible-name rule as
                                        // colour-and-type but ignores colour. Hidden parts are
                                        // skipped.
                                        case SelectionModeType.Type:
                                            if (!(KeyboardShortCutManager.IsCommand || KeyboardShortCutManager.IsCtrl))
                                            {
                                                _selectionManager.clearSelection();
                                            }
                                            if (StepList.current != null)
                                            {
                                                StepList.current.clearSelctingStepList();
                                            }

                                            if (_assemblyManager.EditingPart != null)
                                            {
                                                allBricks = _assemblyManager.EditingPart.AllSubBricks;
                                            }
                                            else if (SubModelEditingManager.Instance.EditingPart == null)
                                            {
                                                allBricks = _belleMex.getAllBricks(true);
                                            }
                                            else
                                            {
                                                allBricks = SubModelEditingManager.Instance.AllSubBricks;
                                            }
                                            foreach (var subPart in allBricks)
                                            {
                                                if (!subPart.IsHided)
                                                {
                                                    if (subPart.Model == part.Model)
                                                    {
                                                        _selectionManager.addToSelection(subPart);
                                                    }
                                                    else
                                                    {
                                                        if (part.Model.IsFlexibleBrick && subPart.Model.IsFlexibleBrick)
                                                        {
                                                            string sourceName = string.IsNullOrEmpty(part.Model.OriginalFilename) ? part.PartName : part.Model.OriginalFilename;
                                                            string targetName = string.IsNullOrEmpty(subPart.Model.OriginalFilename) ? subPart.PartName : subPart.Model.OriginalFilename;
                                                            if (sourceName.Equals(targetName))
                                                            {
                                                                _selectionManager.addToSelection(subPart);
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                            break;
                                    }
                                }

                                break;
                        }

                        // After any selection mode, Default opens the assembly and
                        // flexible-element palette and Rotate opens the rotation tool. Bricks take
                        // precedence over selectables when choosing which palette to open.
                        if (_selectionManager.SelectingCount > 0)
                        {
                            switch (_preferences.BelleMexConfig.SelectionMode)
                            {
                                case SelectionModeType.Default:
                                    _actionPaletteService.ActivateActionPaletteForAssemblyAndFlexibleElement();
                                    break;
                                case SelectionModeType.Rotate:
                                    _actionPaletteService.ActivateRotationTool();
                                    break;
                            }
                        }
                        else if (_selectionManager.SelectingListSelectables.Count > 0)
                        {
                            switch (_preferences.BelleMexConfig.SelectionMode)
                            {
                                case SelectionModeType.Default:
                                    _actionPaletteService.ActivateActionPaletteForReferenceImage();
                                    break;
                                case SelectionModeType.Rotate:
                                    _actionPaletteService.ActivateRotationTool();
                                    break;
                            }
                        }
                    }
                    else if (part != null || selectable != null)
                    {
                        switch (_preferences.BelleMexConfig.ToolMode)
                        {
                            // Recolours the innermost coloured part and skips the call when it
                            // already has the current colour, so no command is issued for a no-op.
                            case ToolModeT.PaintBucket:
                                if (part != null && firstHitPartInSubModel != null)
                                {
                                    if (firstHitPartInSubModel.ColorCode != _belleMex.CurrentLDrawColor.LDrawColorCode)
                                    {
                                        _belleMexWrapper.changeBrickColor(firstHitPartInSubModel, _belleMex.CurrentLDrawColor.LDrawColorCode);
                                    }
                                }
                                else if (part != null && part.ColorCode != _belleMex.CurrentLDrawColor.LDrawColorCode)
                                {
                                    _belleMexWrapper.changeBrickColor(part, _belleMex.CurrentLDrawColor.LDrawColorCode);
                                }
                                break;
                            // The eye dropper clears the selection, takes the colour of the
                            // innermost coloured part, or the nearest library colour for an
                            // RGB-pickable reference image, and switches itself off after a single
                            // pick.
                            case ToolModeT.EyeDropper:
                                _selectionManager.clearSelection();
                                if (firstHitPartInSubModel != null)
                                {
                                    _belleMexWrapper.setCurrentColor(firstHitPartInSubModel.ColorCode);
                                }
                                else if (part != null)
                                {
                                    _belleMexWrapper.setCurrentColor(part.ColorCode);
                                }
                                else
                                {
                                    // Reaching this branch means no part was hit, so the outer
                                    // condition guarantees selectable is not null.
                                    if (selectable.Selectable is IColorPickableRGB rgbPickable)
                                    {
                                        Color hitColor = rgbPickable.GetHitColor(hit);
                                        int color = _colorLibrary.GetSimilarColorCodeForColor_RGB(hitColor);
                                        _belleMexWrapper.setCurrentColor(color);
                                    }
                                }
                                EyeDropper.current.IsActive = false;
                                break;
                            // Move and Hinge select like Select mode with Ctrl/Command toggling,
                            // then open the matching move or rotation tool.
                            case ToolModeT.Move:
                                if (part != null)
                                {
                                    if (KeyboardShortCutManager.IsCommand || KeyboardShortCutManager.IsCtrl)
                                    {
                                        if (_selectionManager.isAlreadySelecting(part))
                                        {
                                            _selectionManager.removeFromSelection(part);
                                        }
                                        else
                                        {
                                            _selectionManager.addToSelection(part);
                                        }
                                    }
                                    else
                                    {
                                        _selectionManager.clearSelection();
                                        _selectionManager.addToSelection(part);
                                    }

                                    _actionPaletteService.ActivateMoveTool();
                                }

                                break;
                            case ToolModeT.Hinge:
                                if (part != null)
                                {
                                    if (KeyboardShortCutManager.IsCommand || KeyboardShortCutManager.IsCtrl)
                                    {
                                        if (_selectionManager.isAlreadySelecting(part))
                                        {
                                            _selectionManager.removeFromSelection(part);
                                        }
                                        else
                                        {
                                            _selectionManager.addToSelection(part);
                                        }
                                    }
                                    else
                                    {
                                        _selectionManager.clearSelection();
                                        _selectionManager.addToSelection(part);
                                    }
                                    _actionPaletteService.ActivateRotationTool();
                                }
                                break;
                            // Clone makes sure the clicked part is selected, replacing a selection
                            // that did not contain it, then clones the whole selection.
                            case ToolModeT.Clone:
                                if (part != null)
                                {
                                    if (!_selectionManager.isAlreadySelecting(part))
                                    {
                                        _selectionManager.clearSelection();
                                        _selectionManager.addToSelection(part);
                                    }
                                    ToolBar_Clone.Current.PerformClone();
                                }
                                break;
                            // Hide hides only what was clicked, since the selection is replaced
                            // first.
                            case ToolModeT.Hide:
                                _selectionManager.clearSelection();

                                if (part != null)
                                {
                                    _selectionManager.addToSelection(part);
                                }

                                if (selectable != null)
                                {
                                    _selectionManager.AddToSelection(selectable.Selectable);
                                }

                                ToolBar_Hide.Current.PerformHide();
                                break;
                            // With the flexible-element tool, clicking the active flexible brick
                            // focuses an end node as the sub-brick. Clicking any other part clears
                            // the selection.
                            case ToolModeT.FlexibleElementTool:
                                if (part != null)
                                {
                                    if (part == FlexibleBrickManager.Instance.ActiveFlexibleBrick)
                                    {
                                        if (firstHitPartInSubModelWOColor != null && FlexibleBrickManager.Instance.IsEndNode(firstHitPartInSubModelWOColor))
                                        {
                                            _selectionManager.SelectingSubBrick = firstHitPartInSubModelWOColor;
                                        }
                                    }
                                    else
                                    {
                                        _selectionManager.clearSelection();
                                        if (StepList.current != null)
                                        {
                                            StepList.current.clearSelctingStepList();
                                        }
                                    }
                                }
                                break;
                            // The connect tool works in two clicks. The first click on a selected
                            // part records FromPart (unless multi-point mode is on) and, once a
                            // source connector is known, arms the second click. A first click on
                            // an unselected part only selects it.
                            case ToolModeT.ConnectTool:
                                if (part != null)
                                {
                                    if (!ToolBar_SnapTool.Current.IsSecondClick)
                                    {
                                        if (part.IsSelected)
                                        {
                                            if (!ToolBar_SnapTool.Current.IsMultiPointConnect)
                                            {
                                                ToolBar_SnapTool.Current.FromPart = part;
                                            }

                                            if (ToolBar_SnapTool.Current.FromConnectivity != null)
                                            {
                                                ToolBar_SnapTool.Current.IsSecondClick = true;
                                            }
                                        }
                                        else
                                        {
                                            if (KeyboardShortCutManager.IsCommand || KeyboardShortCutManager.IsCtrl)
                                            {
                                                _selectionManager.addToSelection(part);
                                            }
                                            else
                                            {
                                                _selectionManager.clearSelection();
                                                _selectionManager.addToSelection(part);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // On the second click, clicking the source part or any
                                        // selected part does nothing.
                                        if (part == ToolBar_SnapTool.Current.FromPart || part.IsSelected == true)
                                        {

                                        }
                                        else
                                        {
                                            // Holding Ctrl/Command on the first such target
                                            // switches to multi-point mode and goes back to
                                            // first-click state. The break leaves the tool switch
                                            // without snapping.
                                            if (KeyboardShortCutManager.IsCommand || KeyboardShortCutManager.IsCtrl)
                                            {
                                                if (!ToolBar_SnapTool.Current.IsMultiPointConnect)
                                                {
                                                    ToolBar_SnapTool.Current.IsMultiPointConnect = true;
                                                    ToolBar_SnapTool.Current.IsSecondClick = false;
                                                    break;
                                                }
                                            }

                                            // A successful snap resets both flags, so the tool
                                            // starts over. A failed snap keeps waiting for another
                                            // target.
                                            if (ToolBar_SnapTool.Current.PerformSnap())
                                            {
                                                ToolBar_SnapTool.Current.IsSecondClick = false;
                                                ToolBar_SnapTool.Current.IsMultiPointConnect = false;
                                            }
                                        }
                                    }
                                }

                                break;
                        }
                    }
                }
                else
                {
                    // Clicking empty space with no hit clears the selection and the step-list
                    // selection.
                    _selectionManager.clearSelection();
                    if (StepList.current != null)
                    {
                        StepList.current.clearSelctingStepList();
                    }
                }
            }

            if (_preferences.BelleMexConfig.ToolMode == ToolModeT.Ruler)
            {
                if (RulerTool.Instace.State != RulerTool.RulerStateT.KnowFromPos)
                {
                    RulerTool.Instace.ToPosInWorld = RulerTool.Instace.FromPosInWorld = LastHittedPos;
                    RulerTool.Instace.State = RulerTool.RulerStateT.KnowFromPos;
                }
                else
                {
                    RulerTool.Instace.State = RulerTool.RulerStateT.KnowToPos;
                    RulerTool.Instace.ToPosInWorld = LastHittedPos;
                }
            }

            // Raised at the end of every click that gets past the early returns, including clicks
            // that just selected something.
            OnDeselectClick?.Invoke();
        }

        private void OnPress(bool isDown)
        {
            // Cleared before every early return, so the drop-guard set by an earlier press never
            // outlives the next press event.
            isReadyToClick = false;
            if (IgnoreEvent)
            {
                return;
            }

            // Every press folds the building palette panel before the hover and button checks.
            BuildingPalettePanel.Current.collapse();

            if (IsHover == false)
            {
                return;
            }

            if (UICamera.currentTouchID != -1)
            {
                return;
            }

            if (ViewportEventHandlers.Any(handler => handler.OnPress(isDown)))
            {
                return;
            }

            // Shift and Space belong to camera control, so those presses never start a drag or an
            // area sweep.
            if (KeyboardShortCutManager.IsShift || Input.GetKey(KeyCode.Space))
            {
                return;
            }

            // A press while dragging drops the brick, and the flag blocks further drag updates
            // until the release. Any force still acting on a flexible mass is removed, on press or
            // release alike.
            if (_selectionManager.IsOnDraggingBrick)
            {
                if (isDown)
                {
                    isReadyToClick = true;
                    if (!KeyboardShortCutManager.IsShift)
                    {
                        DragEndBrickAction();
                    }
                }

                FlexibleBrickManager.Instance.removeForceToFlexibleMass();
                return;
            }

            // The release resets every per-drag field, so a stale dragging target can never leak
            // into the next OnDragStart.
            if (isDown == false)
            {
                _selectionManager.DraggingBrick = null;
                _selectionManager.DraggingSelectable = null;
                _selectionManager.StartBrickPosInWorld = Vector3.zero;
                _selectionManager.StartHitPosInWorld = Vector3.zero;
                FlexibleBrickManager.Instance.DraggingMass = null;
                _selectionManager.SelectingSubBrick = null;

                {
                    // 옮기기, 돌리기 등의 툴바 표시. (단축 명령)
                    if (_actionPaletteService.IsMoveToolActive == false)
                    {
                        if (_selectionManager.SelectingCount > 0)
                        {
                            if (_preferences.BelleMexConfig.ToolMode == ToolModeT.Move)
                            {
                                _actionPaletteService.ActivateMoveTool();
                            }
                            else if (_preferences.BelleMexConfig.ToolMode == ToolModeT.Hinge)
                            {
                                _actionPaletteService.ActivateRotationTool();
                            }
                            else if (_preferences.BelleMexConfig.ToolMode == ToolModeT.Select)
                            {
                                if (_preferences.BelleMexConfig.SelectionMode == SelectionModeType.Rotate)
                                {
                                    _actionPaletteService.ActivateRotationTool();
                                }
                                else
                                {
                                    _actionPaletteService.ActivateActionPaletteForAssemblyAndFlexibleElement();
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // Uses the previous pointing info instead of raycasting again. That info is
                // shifted on each mouse move while the viewport is hovered.
                var currentPI = _selectionManager.PreviousPointingBrickInfo;
                if (currentPI.PointingBrick != null || currentPI.PointingBrickInFlexibleBrick != null || currentPI.PointingSelectable != null)
                {
                    // Pressing on the active flexible brick grabs its nearest rope mass. The hit
                    // point is brought into the brick's local space through the inverse of the
                    // parent-combined and brick matrices, and the mass is mapped back to world
                    // space for the start position.
                    if (currentPI.PointingBrick != null &&
                        currentPI.PointingBrick.Model.IsUsingSubBrickControl &&
                        currentPI.PointingBrick == FlexibleBrickManager.Instance.ActiveFlexibleBrick
                       )
                    {
                        _selectionManager.DraggingBrick = currentPI.PointingBrickInFlexibleBrick;
                        Matrix4x4 parentToWorld = SubModelEditingManager.Instance.ParentCombinedTransformMatrix * currentPI.PointingBrick.TransformMatrix;
                        FlexibleBrickManager.Instance.DraggingMass = FlexibleBrickManager.Instance.getMegaRopeMass(currentPI.PointingBrickInFlexibleBrick, parentToWorld.inverse.MultiplyPoint3x4(currentPI.HitPosInWorld));
                        _selectionManager.StartBrickPosInWorld = parentToWorld.MultiplyPoint3x4(FlexibleBrickManager.Instance.DraggingMass.pos);

                        // The head and tail masses stand for the rope's end parts, which become
                        // the sub-brick. Any other mass focuses the pressed inner piece.
                        if (FlexibleBrickManager.Instance.DraggingMass == FlexibleBrickManager.Instance.activeMegaRope.massForHead)
                        {
                            _selectionManager.SelectingSubBrick = FlexibleBrickManager.Instance.activeMegaRope.head.GetComponent<DrawableElement>().LDrawPart;
                        }
                        else if (FlexibleBrickManager.Instance.DraggingMass == FlexibleBrickManager.Instance.activeMegaRope.massForTail)
                        {
                            _selectionManager.SelectingSubBrick = FlexibleBrickManager.Instance.activeMegaRope.tail.GetComponent<DrawableElement>().LDrawPart;
                        }
                        else
                        {
                            _selectionManager.SelectingSubBrick = currentPI.PointingBrickInFlexibleBrick;
                        }
                    }
                    else
                    {
                        // Ordinary parts and selectables can be grabbed only while no flexible
                        // brick is active. A part's Position is in parent space, so it is
                        // converted with ParentCombinedTransformMatrix.
                        if (FlexibleBrickManager.Instance.ActiveFlexibleBrick == null)
                        {
                            if (currentPI.PointingBrick != null)
                            {
                                _selectionManager.DraggingBrick = currentPI.PointingBrick;
                                _selectionManager.DraggingSelectable = null;
                                _selectionManager.StartBrickPosInWorld = SubModelEditingManager.Instance.ParentCombinedTransformMatrix.MultiplyPoint3x4(currentPI.PointingBrick.Position);
                            }
                            else if (currentPI.PointingSelectable != null)
                            {
                                _selectionManager.DraggingSelectable = currentPI.PointingSelectable;
                                _selectionManager.DraggingBrick = null;
                                _selectionManager.StartBrickPosInWorld = currentPI.PointingSelectable.Position;
                            }
                        }

                        FlexibleBrickManager.Instance.DraggingMass = null;
                    }

                    // The start brick and start hit positions together fix the grab offset.
                    // Example: brick at (0,0,0) grabbed at (10,24,0) gives an offset of
                    // (-10,-24,0), so when the cursor later hits (50,24,0) the brick moves to
                    // (40,0,0).
                    _selectionManager.StartHitPosInWorld = _selectionManager.PointingPosInWorld = currentPI.HitPosInWorld;
                }

                dragStartMousePos.x = Input.mousePosition.x;
                dragStartMousePos.y = Input.mousePosition.y;

                // A press on empty space with the select tool prepares an area sweep. Ctrl or
                // Command keeps a snapshot of the current selection to add back later; otherwise
                // the selection is cleared right away.
                if (currentPI.PointingBrick == null &&
                    currentPI.PointingBrickInFlexibleBrick == null && currentPI.PointingSelectable == null &&
                    _preferences.BelleMexConfig.ToolMode == ToolModeT.Select)
                {
                    _selectionManager.DraggingBrick = null;
                    _selectionManager.DraggingSelectable = null;
                    FlexibleBrickManager.Instance.DraggingMass = null;
                    if (KeyboardShortCutManager.IsCommand || KeyboardShortCutManager.IsCtrl)
                    {
                        prevSeletingBricks = _selectionManager.SelectingList.ToArray();
                    }
                    else
                    {
                        prevSeletingBricks = null;
                        _selectionManager.clearSelection();
                    }
                }

                // With the ruler, a press anchors both ends at the hit point unless a start point
                // is already set.
                if (_preferences.BelleMexConfig.ToolMode == ToolModeT.Ruler)
                {
                    if (RulerTool.Instace.State != RulerTool.RulerStateT.KnowFromPos)
                    {
                        RulerTool.Instace.ToPosInWorld = RulerTool.Instace.FromPosInWorld = LastHittedPos;
                    }
                }
            }
        }

        private void OnDragStart()
        {
            if (IgnoreEvent)
            {
                return;
            }

            if (!IsHover)
            {
                return;
            }

            if (UICamera.currentTouchID != -1)
            {
                return;
            }

            if (ViewportEventHandlers.Any(handler => handler.OnDragStart()))
            {
                return;
            }

            // A drag that is already running, for example one started by a paste, is not
            // restarted.
            if (_selectionManager.IsOnDraggingBrick)
            {
                return;
            }

            if (KeyboardShortCutManager.IsShift)
            {
                return;
            }

            // Raised for every drag start that gets here, whatever the tool.
            OnDeselectClick?.Invoke();

            switch (_preferences.BelleMexConfig.ToolMode)
            {
                case ToolModeT.Select:
                    if (_selectionManager.DraggingBrick != null || _selectionManager.DraggingSelectable != null)
                    {
                        if (FlexibleBrickManager.Instance.ActiveFlexibleBrick == null)
                        {
                            // Dragging an unselected item first makes it the only selection. The
                            // step-list selection is kept when Alt is held, and Alt then clones
                            // the selection so the copy is what moves.
                            if (_selectionManager.DraggingBrick?.IsSelected != true && _selectionManager.DraggingSelectable?.IsSelected != true)
                            {
                                _selectionManager.clearSelection();
                                if (StepList.current != null && !KeyboardShortCutManager.IsAlt)
                                {
                                    StepList.current.clearSelctingStepList();
                                }

                                if (_selectionManager.DraggingBrick != null)
                                {
                                    _selectionManager.addToSelection(_selectionManager.DraggingBrick);
                                }
                                else if (_selectionManager.DraggingSelectable != null)
                                {
                                    _selectionManager.AddToSelection(_selectionManager.DraggingSelectable);
                                }
                            }

                            if (KeyboardShortCutManager.IsAlt)
                            {
                                ToolBar_Clone.Current.PerformClone();
                            }
                        }
                        else
                        {
                            // With a flexible brick active, the grabbed mass's part becomes the
                            // sub-brick unless one was already focused.
                            if (_selectionManager.SelectingSubBrick == null)
                            {
                                _selectionManager.SelectingSubBrick = _selectionManager.DraggingBrick;
                            }
                        }

                        // The start transforms must be recorded before the drag flag goes on,
                        // because inDragAction and DragCancelBrickAction read InitialTransformMap.
                        _selectionManager.updateInitialTransform();

                        if (_selectionManager.SelectingListSelectables.Count > 0)
                        {
                            // Opens the transform session for selectables. DragEndBrickAction
                            // closes it with EndTransformingSelectables.
                            _selectableTransformService.BeginTransformingSelectables(_selectionManager.SelectingListSelectables);
                        }
                        _selectionManager.PointingPosInWorld = SelectionManager.Instance.StartHitPosInWorld;
                        _selectionManager.IsOnDraggingBrick = true;
                    }
                    else
                    {
                        // Pressing empty space starts a rubber band instead of a drag.
                        _selectionManager.IsOnDraggingBrick = false;
                        IsOnAreaSelectionMode = true;
                    }

                    break;

                // These tools never drag directly. Their drags sweep an area, and OnDragEnd
                // applies the tool to what was swept.
                case ToolModeT.Move:
                case ToolModeT.Clone:
                case ToolModeT.Hide:
                case ToolModeT.Hinge:
                    _selectionManager.IsOnDraggingBrick = false;
                    IsOnAreaSelectionMode = true;
                    break;

                // A flexible drag needs the mass chosen in OnPress. Without one, nothing is
                // dragged.
                case ToolModeT.FlexibleElementTool:
                    if (FlexibleBrickManager.Instance.ActiveFlexibleBrick != null && _selectionManager.DraggingBrick != null && FlexibleBrickManager.Instance.DraggingMass != null)
                    {
                        if (_selectionManager.SelectingSubBrick == null)
                        {
                            _selectionManager.SelectingSubBrick = _selectionManager.DraggingBrick;
                        }

                        _selectionManager.updateInitialTransform();
                        _selectionManager.PointingPosInWorld = _selectionManager.StartHitPosInWorld;
                        _selectionManager.IsOnDraggingBrick = true;
                    }
                    else
                    {
                        _selectionManager.IsOnDraggingBrick = false;
                    }
                    break;

                // The connect tool allows an area sweep only before its second click is armed.
                case ToolModeT.ConnectTool:
                    if (!ToolBar_SnapTool.Current.IsSecondClick)
                    {
                        IsOnAreaSelectionMode = true;
                    }
                    break;

                case ToolModeT.Ruler:
                    RulerTool.Instace.State = RulerTool.RulerStateT.KnowFromPos;
                    break;
            }
        }

        /// <summary>
        /// Walks up from a hit collider to the transform whose parent is GameWorld, or to the
        /// direct child of the part being edited. It reports the innermost coloured part
        /// (firstHitPartInSubModel) and the directly hit part regardless of colour
        /// (firstHitPartInSubModelWOColor). Every ancestor below GameWorld is expected to carry a
        /// DrawableElement.
        /// </summary>
        public static Transform FindPartTransform(Transform tempTransform, IAssemblyManager assemblyManager, out LDrawPart firstHitPartInSubModel, out LDrawPart firstHitPartInSubModelWOColor)
        {
            firstHitPartInSubModel = null;
            firstHitPartInSubModelWOColor = null;

            // 처음의 tempTransform에서 DrawableElement를 찾을 수 있다면, 
            // (LDrawPart의 경우는 대체적으로 처음부터 DrawableElement를 찾을 수 있겠지만, 
            // flexibleBrick과 같은 형태로 sub LDFile에서 온 LDrawPart의경우
            // 처음 tempTransform에 DrawableElement가 없어서(visual부분에 붙어있음)
            // 하나의 상위 DrawableElement에서 원하는 DrawableElement를 구할 수 있으니..

            // tempTransform에 의해서 얻어진 LDrawPart가 색상을 가지고 있는 경우
            // flexibleObject, 어셈블리툴 및 메인 LDraw 파일이 아닌 서브 LDraw 파일(.ldr or .mpd)을 파트로 사용할 때 
            // 내용에 포함된 파트(LDrawPart)는 색상을 가지고 있지 않습니다.
            // 이때는 색상이 필요없으므로 null로 처리(해당 파트에서 얻을 수 있는 색상이 있어도 구하려고 하지 않습니다.)
            if (tempTransform.GetComponent<DrawableElement>() != null)
            {
                firstHitPartInSubModel = tempTransform.GetComponent<DrawableElement>().LDrawPart;
                // For a divided model, the hit element is one piece and the real part sits on its
                // parent.
                if (firstHitPartInSubModel.Model.isDividedModel)
                {
                    firstHitPartInSubModel = tempTransform.parent.GetComponent<DrawableElement>().LDrawPart;
                }
                firstHitPartInSubModelWOColor = firstHitPartInSubModel;
            }

            // Code 16 is treated as having no colour of its own, so such a part cannot be the
            // coloured result. The uncoloured output keeps it.
            if (firstHitPartInSubModel != null && firstHitPartInSubModel.ColorCode == 16)
            {
                firstHitPartInSubModel = null;
            }

            // Colliders tagged OrientedCollider sit on a child object, so the walk starts from its
            // owner.
            if (tempTransform.CompareTag("OrientedCollider"))
            {
                tempTransform = tempTransform.parent;
            }

            while (tempTransform.parent.name.Equals("GameWorld") == false)
            {
                var part = tempTransform.parent.GetComponent<DrawableElement>().LDrawPart;

                if (part.ColorCode != 16)
                {
                    // A coloured ancestor fills the slot if it is still empty. A coloured assembly
                    // or flexible brick always takes it over, and because the walk goes outward,
                    // the outermost such ancestor wins.
                    if (firstHitPartInSubModel == null || part.Model.IsAssembly || part.Model.IsFlexibleBrick)
                    {
                        firstHitPartInSubModel = part;
                    }
                }

                // Stopping at the edited part makes the returned transform a direct child of that
                // part, so clicks act inside the part being edited.
                if (SubModelEditingManager.Instance.EditingPart == part || assemblyManager.EditingPart == part)
                {
                    break;
                }
                tempTransform = tempTransform.parent;
            }

            return tempTransform;
        }

        /// <summary>
        /// Same walk as above, but it collects the chain of parts from the innermost coloured hit
        /// outward, used for double-click submodel entry. The list is always allocated, never null.
        /// </summary>
        private Transform FindPartTransform(Transform tempTransform, out List<LDrawPart> hitPartListInSubModel)
        {
            LDrawPart part = null;
            hitPartListInSubModel = new List<LDrawPart>();

            if (tempTransform.GetComponent<DrawableElement>() != null)
            {
                part = tempTransform.GetComponent<DrawableElement>().LDrawPart;
                if (part.ColorCode != 16)
                {
                    hitPartListInSubModel.Add(part);
                }
            }

            if (tempTransform.CompareTag("OrientedCollider"))
            {
                tempTransform = tempTransform.parent;
            }

            while (tempTransform.parent.name.Equals("GameWorld") == false)
            {
                part = tempTransform.parent.GetComponent<DrawableElement>().LDrawPart;
                if (SubModelEditingManager.Instance.EditingPart == part || _assemblyManager.EditingPart == part)
                {
                    break;
                }

                if ((part.Model.IsSavedAsSubModel && !part.Model.IsUserLevelSubModel) || part.Model.IsFlexibleBrick || part.Model.IsAssembly)
                {
                    // A non-user saved submodel, flexible brick or assembly cannot be entered, so
                    // the parts found inside it are dropped and the container becomes the
                    // innermost entry.
                    hitPartListInSubModel.Clear();
                }

                hitPartListInSubModel?.Add(part);
                tempTransform = tempTransform.parent;
            }

            return tempTransform;
        }

        /// <summary>
        /// Selectables win over parts. Without an active flexible brick, the result holds the top
        /// part and the innermost coloured piece. With one active, only hits on that brick count
        /// and carry the uncoloured inner piece; any other hit gives empty info.
        /// </summary>
        private PointingBrickInfo RaycastHitToPointingBrickInfo(RaycastHit hitInfo, LDrawPart currentFlexibleBrick)
        {
            var hitTransform = hitInfo.collider.transform;
            var selectable = hitTransform.GetComponent<ISelectableWorldObject>();
            if (selectable != null)
            {
                return new PointingBrickInfo(selectable.Selectable, hitInfo.point);
            }

            LDrawPart firstHitPartInSubModel, firstHitPartInSubModelWithTopParent;
            LDrawPart hitPart = FindPartTransform(hitTransform, _assemblyManager, out firstHitPartInSubModel, out firstHitPartInSubModelWithTopParent).GetComponent<DrawableElement>().LDrawPart;
            if (currentFlexibleBrick == null)
            {
                return new PointingBrickInfo(hitPart, firstHitPartInSubModel, null, hitInfo.point);
            }
            else if (hitPart == currentFlexibleBrick)
            {
                return new PointingBrickInfo(hitPart, null, firstHitPartInSubModelWithTopParent, hitInfo.point);
            }

            return new PointingBrickInfo();
        }

        private void OnDrag(Vector2 delta)
        {
            if (IgnoreEvent)
            {
                return;
            }

            if (IsHover == false)
            {
                return;
            }

            if (UICamera.currentTouchID != -1)
            {
                return;
            }

            if (ViewportEventHandlers.Any(handler => handler.OnDrag(delta)))
            {
                return;
            }

            // Only sweeps and paint strokes are driven from here. Brick drags run from
            // OnMouseMove, and nothing runs while the orbit camera is being controlled or after a
            // dropping press.
            if (_selectionManager.IsOnDraggingBrick == false && isReadyToClick == false && orbitControlForViewportCamera.IsOnControlOrbitControl == false)
                inDragAction();
        }

        private void DragCancelBrickAction()
        {
            // Flexible-brick drags are not rolled back here.
            if (_selectionManager.IsOnDraggingBrick == true && FlexibleBrickManager.Instance.ActiveFlexibleBrick == null)
            {
                // The rollback passes false for saving, so no undo step is recorded for a
                // cancelled drag.
                const bool cIsNeedToSave = false;
                if (_selectionManager.SelectingCount > 0)
                {
                    var dic = _selectionManager.InitialTransformMap;

                    // The reference brick is the dragged brick, or the header brick when a
                    // selectable was dragged. The whole selection is moved so that brick returns
                    // to its recorded start; identity is used if no start is recorded.
                    LDrawPart tempBottomBrick = _selectionManager.DraggingBrick ?? _selectionManager.HeaderBrick;
                    if (!dic.TryGetValue(tempBottomBrick, out var initialTransform))
                    {
                        initialTransform = Matrix4x4.identity;
                    }

                    _belleMexWrapper.translateSelectingBricks(tempBottomBrick, initialTransform, cIsNeedToSave);
                }

                // Original Selectable transforms to be restored.
                foreach (var selectable in _selectionManager.SelectingListSelectables)
                {
                    // Selectables get back their session start position and rotation. Ones the
                    // service has no record for stay where they are.
                    if (_selectableTransformService.TryGetInitialTransform(selectable, out var initialTransform))
                    {
                        selectable.Position = initialTransform.GetPosition();
                        selectable.Rotation = initialTransform.rotation;
                    }
                }

                _selectionManager.IsOnDraggingBrick = false;
            }
        }

        public void DragEndBrickAction(bool ignoreCollisionCheck = false)
        {
            if (_selectionManager.IsOnDraggingBrick == true)
            {
                // Recorded before the collision check, so even a refused drop suppresses the click
                // in this frame.
                LastDragEndFrameCount = Time.frameCount;
                // When collision checking is on and not ignored, any selected part currently in
                // Collision state refuses the drop. The method then returns with the drag still
                // running.
                if (FlexibleBrickManager.Instance.ActiveFlexibleBrick == null && !ignoreCollisionCheck && _preferences.BelleMexConfig.UseCollisionCheck)
                {
                    DrawableElement ele = null;
                    foreach (LDrawPart selectingPart in _selectionManager.SelectingList)
                    {
                        if (GameWorld.Current.LDrawPartToDrawableElementDic.TryGetValue(selectingPart, out ele))
                        {
                            if (ele.State == DrawableElement.DrawableElementStateT.Collision)
                            {
                                return;
                            }
                        }
                    }
                }

                // Read before the flag is cleared, because the save decision below depends on it.
                var isOnDraggingBrickByPaste = _selectionManager.IsOnDraggingBrickByPaste;
                _selectionManager.IsOnDraggingBrick = false;

                FlexibleBrickManager.Instance.DraggingMass = null;

                bool isStudioCommandSaved = false;

                if (FlexibleBrickManager.Instance.ActiveFlexibleBrick == null)
                {
                    LDrawPart tempBottomBrick = _selectionManager.DraggingBrick ?? _selectionManager.HeaderBrick;
                    if (tempBottomBrick != null)
                    {
                        // Moves the selection to where the reference brick already is, which
                        // records the move. A drag started by a paste passes false and records
                        // nothing here.
                        _belleMexWrapper.translateSelectingBricks(tempBottomBrick, tempBottomBrick.Position, !isOnDraggingBrickByPaste);
                        isStudioCommandSaved = true;
                    }
                }

                // If the bricks already saved an undo step, the selectables' change joins it.
                // Otherwise it is recorded as a new step.
                _selectableTransformService.EndTransformingSelectables(isStudioCommandSaved? UndoType.SubAction : UndoType.NewAction);
                // The dropped positions become the new start transforms, so a later cancel or drag
                // starts from here.
                _selectionManager.updateInitialTransform();

                _selectionManager.DraggingBrick = null;
                _selectionManager.DraggingSelectable = null;
                SnapInEffect.Start();
                OnDragCompleted?.Invoke();
            }

            // Runs whether or not a drag was active: Alt or the Clone tool clones the selection
            // after the drop.
            if (FlexibleBrickManager.Instance.ActiveFlexibleBrick == null)
            {
                if (KeyboardShortCutManager.IsAlt || _preferences.BelleMexConfig.ToolMode == ToolModeT.Clone)
                {
                    ToolBar_Clone.Current.PerformClone();
                }
            }
        }

        /// <summary>
        /// Finds where the grabbed rope mass should go. It returns true with a snapped matrix when
        /// GlobalConnectivityManager snaps the sub-brick to a connector, and false with a free
        /// position otherwise. newPos is in the active flexible brick's local space.
        /// </summary>
        public bool getNewPositionForDragMass(out Matrix4x4 newTransform,
            out Vector3 newPos, ViewportCameraRig cameraRig)
        {
            Camera camera = cameraRig.RaycastCamera;
            Ray ray = camera.ScreenPointToRay(Input.mousePosition);

            RaycastHit hitInfo;
            Vector3 hittedPos;

            bool isOnPlaneInSightFromWorld = false;
            // Only the Default layer is hit. On a miss, the target comes from a camera-facing
            // plane through the mass start point, with a second ray point placed at twice the
            // distance to that start.
            if (UnityEngine.Physics.Raycast(ray, out hitInfo, float.PositiveInfinity, _defaultLayerMask))
            {
                hittedPos = hitInfo.point;
            }
            else
            {
                hittedPos = HitTestUtility.lineToPlaneIntersection(_selectionManager.StartBrickPosInWorld,
                    camera.transform.forward * -1, ray.origin, (ray.origin + ray.direction * (_selectionManager.StartBrickPosInWorld - ray.origin).magnitude * 2));
                isOnPlaneInSightFromWorld = true;
            }

            Matrix4x4 worldToParentForNoTransform = FlexibleBrickManager.Instance.ActiveFlexibleBrick.TransformMatrix.inverse;

            if (GlobalConnectivityManager.Instance.getTransformToSnapInForSubBrick(out newTransform, cameraRig, hittedPos, _selectionManager.SelectingSubBrick, isOnPlaneInSightFromWorld))
            {
                // For an inner mass, the snapped matrix moves the mass's own position. An end node
                // takes the snapped origin, because the matrix already places the end part.
                if (!FlexibleBrickManager.Instance.IsDraggingMassAEndNode)
                {
                    newPos = worldToParentForNoTransform.MultiplyPoint3x4(newTransform.MultiplyPoint3x4(FlexibleBrickManager.Instance.DraggingMass.pos));
                }
                else
                {
                    newPos = worldToParentForNoTransform.MultiplyPoint3x4(newTransform.MultiplyPoint3x4(Vector3.zero));
                }
                return true;
            }

            Matrix4x4 worldToSubParent =
                SubModelEditingManager.Instance.ParentCombinedTransformMatrix.inverse;
            // The free position keeps the grab offset (start brick minus start hit) and is brought
            // into flexible-brick space.
            newPos = worldToParentForNoTransform.MultiplyPoint3x4(
                worldToSubParent.MultiplyPoint3x4(hittedPos) + _selectionManager.StartBrickPosInWorld -
                _selectionManager.StartHitPosInWorld);

            return false;
        }

        /// <summary>
        /// Computes the target matrix for the dragged brick or selectable from the mouse ray. It
        /// prefers a snap from GlobalConnectivityManager and otherwise builds a grid-rounded
        /// position. The start rotation is kept, so dragging never changes orientation.
        /// </summary>
        public Matrix4x4 getNewTransformForDragPart(ViewportCameraRig cameraRig)
        {
            using var _ = s_GetNewTransformForDragPartMarker.Auto();

            Vector3 newHittedPos = Vector3.zero;
            Vector3 newBrickPos = Vector3.zero;
            Matrix4x4 newTransformMatrix;

            Camera camera = cameraRig.RaycastCamera;
            OrbitControl orbitControl = cameraRig.OrbitControl;
            Ray ray = camera.ScreenPointToRay(Input.mousePosition);

            bool isHitted = false;

            // When the orbit control's fai is exactly 0, the drag runs on a plane through the
            // start hit point facing the camera. The result gets the grab offset, and x and z are
            // always rounded to the grid, y only with snap-in.
            if (orbitControl.fai == 0)
            {
                var pOrigin = _selectionManager.StartHitPosInWorld;
                var pn = camera.transform.forward;
                var target = lineToPlaneIntersection(pOrigin, pn, ray.origin, ray.direction, out var hitted);
                if (!hitted)
                {
                    Debug.LogError("Did not hit plane perpendicular to camera. This should not happen.\n" +
                                   $"Plane position: {pOrigin}, Plane normal: {pn}\n" +
                                   $"Ray origin: {ray.origin}, Ray direction: {ray.direction}.");
                    return Matrix4x4.identity;
                }

                isHitted = true;
                newHittedPos = target + _selectionManager.StartBrickPosInWorld - _selectionManager.StartHitPosInWorld;
                newHittedPos.x = _preferences.BelleMexConfig.GridType.RoundToGridUnit(newHittedPos.x);
                newHittedPos.z = _preferences.BelleMexConfig.GridType.RoundToGridUnit(newHittedPos.z);

                if (_preferences.BelleMexConfig.UseSnapIn)
                {
                    newHittedPos.y = _preferences.BelleMexConfig.GridType.RoundToGridUnitY(newHittedPos.y);
                }
            }

            RaycastHit hitInfo = new RaycastHit();


            bool isGroundHitted = false;
            bool isOnBrick = false;

            Vector3 hittedPosForGround = Vector3.zero;
            Vector3 hittedPosForBrick = Vector3.zero;
            ISelectable draggingSelectable = _selectionManager.DraggingSelectable;
            bool isDraggingSelectable = draggingSelectable != null;

            // Without snap-in, a hit on a brick or reference image wins and the ground is used
            // only if nothing was hit. With snap-in, both are computed, so both flags can be true.
            // Selectables are never raycast against bricks.
            if (_preferences.BelleMexConfig.UseSnapIn == false)
            {
                if (!isDraggingSelectable && UnityEngine.Physics.Raycast(ray, out hitInfo, float.PositiveInfinity, _dragCollisionLayerMask))
                {
                    hittedPosForBrick = hitInfo.point;
                    isOnBrick = true;
                }
                else if (isHitted == false)
                {
                    hittedPosForGround = getTargetPositionOnGround(camera, out isGroundHitted);
                }
            }
            else
            {
                if (isHitted == false)
                {
                    hittedPosForGround = getTargetPositionOnGround(camera, out isGroundHitted);
                }

                if (!isDraggingSelectable && UnityEngine.Physics.Raycast(ray, out hitInfo, float.PositiveInfinity, _dragCollisionLayerMask))
                {
                    hittedPosForBrick = hitInfo.point;
                    isOnBrick = true;
                }
            }

            Vector3 diffBrickPosAndHittedPosInWorld = _selectionManager.StartBrickPosInWorld -
                                                      _selectionManager.StartHitPosInWorld;

            // The grab offset is applied to the brick hit point. When there was no brick hit, this
            // value is not used further.
            newBrickPos = hittedPosForBrick + diffBrickPosAndHittedPosInWorld;

            if (isHitted == false)
            {
                newHittedPos = hittedPosForGround + diffBrickPosAndHittedPosInWorld;
            }

            // Without a brick hit or the fai plane, a missed ground, or a ground point more than
            // 5000 units from the orbit target, puts the item at the orbit target on ground
            // height. This stops it from running away toward the horizon.
            if (isOnBrick == false && isHitted == false)
            {
                bool isNearTarget = isGroundHitted && !((orbitControl.TargetPos - hittedPosForGround).magnitude > 5000.0f);
                if (!isNearTarget)
                {
                    newHittedPos = orbitControl.targetPos;
                    newHittedPos.y = Ground.GroundYForDraggingBrick;
                }
            }

            // Don't go below flat ground. This could happen if the raycast to the collider breaks.
            if (isOnBrick && hitInfo.collider != null)
            {
                Vector3 bottomPlaneNormal = -hitInfo.normal;
                Vector3 rayHitPos = hitInfo.point;

                float extentFromRayHitPos = 0.0f;

                // BPL 카메라 각도에 따라서 (완전 아래에 놓을 수 있는)Brick이 Ground을 침공하는 경우가 생길 수 있음. 예) 25도로 보면서 drag & drop할 경우.

                LDrawPart brick = _selectionManager.DraggingBrick;

                Vector3[] vertices = brick.getBoundsVertices();
                foreach (var vertex in vertices)
                {
                    Vector3 fromCorner = vertex - brick.Position;
                    float extent = Vector3.Dot(newBrickPos + fromCorner - rayHitPos, bottomPlaneNormal);

                    if (extent > extentFromRayHitPos)
                    {
                        extentFromRayHitPos = extent;
                    }
                }

                if (extentFromRayHitPos > 0.0f)
                {
                    float dotProduct = Vector3.Dot(bottomPlaneNormal, ray.direction);
                    if (dotProduct < 0.0001f)
                    {
                        newBrickPos -= bottomPlaneNormal * extentFromRayHitPos;
                    }
                    else
                    {
                        newBrickPos -= ray.direction * extentFromRayHitPos / dotProduct;
                    }
                }
            }

            // Lifts the ground point along the reverse ray so the lowest box corner lands on
            // ground height. Moving by |diff / rev.y| changes the height by |diff|. Example: rev.y
            // = 0.5 and diff = -24 move 48 along the reverse ray, raising y by 24.
            if (isGroundHitted)
            {
                Matrix4x4 parentCombinedTransformMatrix = SubModelEditingManager.Instance.ParentCombinedTransformMatrix;

                Vector3 reverseRayDirection = -1f * ray.direction.normalized;

                float diff;

                if (!isDraggingSelectable)
                {
                    LDrawPart brick = _selectionManager.BottomBrick;
                    if (brick == null)
                    {
                        // Without a bottom brick there is no corner to measure, so identity is
                        // returned.
                        return Matrix4x4.identity;
                    }

                    // The corner comes from the bottom brick's rotation only (zero translation).
                    // The bottom brick's offset from the dragged brick is added, so the whole
                    // selection, not just the grabbed brick, is kept above ground.
                    Vector3 bottomPart = brick.getRightBottomFarCorner(Matrix4x4.TRS(Vector3.zero, parentCombinedTransformMatrix.GetQuaternionFromTransformMatrix() * brick.TransformMatrix.GetQuaternionFromTransformMatrix(),
                        Vector3.one));
                    diff = (newHittedPos + parentCombinedTransformMatrix.MultiplyVector(
                                brick.Position - _selectionManager.DraggingBrick.Position) + bottomPart).y -
                           Ground.GroundYForDraggingBrick;
                }
                else
                {
                    // A selectable uses its rotated half-size box. The largest y among those
                    // corners, starting from 0, is added before comparing with ground height.
                    float maxHeight = 0.0f;
                    Matrix4x4 matrix = Matrix4x4.TRS(Vector3.zero, draggingSelectable.Rotation, Vector3.Scale(draggingSelectable.LocalSize * 0.5f, draggingSelectable.Scale));
                    for (int i = 0; i < s_UnitBoundsVertices.Length; i++)
                    {
                        var vertex = matrix.MultiplyPoint3x4(s_UnitBoundsVertices[i]);
                        maxHeight = Mathf.Max(maxHeight, vertex.y);
                    }
                    diff = newHittedPos.y + maxHeight - Ground.GroundYForDraggingBrick;
                }

                newHittedPos += Mathf.Abs(diff / reverseRayDirection.y) * reverseRayDirection;
            }

            if (isOnBrick)
            {
                // A brick hit updates the pointing info with the top part under the cursor, and
                // the brick position moves into submodel-parent space for the snap test.
                var hitPartTransform = FindPartTransform(hitInfo.collider.transform, _assemblyManager, out var hitPartInSubModel, out var hitPartInSubModelWOColor);
                if (hitPartTransform.TryGetComponent<DrawableElement>(out var drawableElement))
                {
                    _selectionManager.PointingBrickInfo = new PointingBrickInfo(drawableElement.LDrawPart, null, null, hitInfo.point);
                }
                else
                {
                    _selectionManager.PointingBrickInfo = new PointingBrickInfo();
                }

                Matrix4x4 worldToSubParent = SubModelEditingManager.Instance.ParentCombinedTransformMatrix.inverse;
                newBrickPos = worldToSubParent.MultiplyPoint3x4(newBrickPos);
            }
            else
            {
                _selectionManager.PointingBrickInfo = new PointingBrickInfo();
            }

            Matrix4x4 parentToWorldForTransform = SubModelEditingManager.Instance.ParentCombinedTransformMatrix;
            Matrix4x4 worldToParentForTransform = parentToWorldForTransform.inverse;

            if (isGroundHitted)
            {
                newHittedPos = worldToParentForTransform.MultiplyPoint3x4(newHittedPos);
            }

            // Only bricks try a connector snap. On success its matrix is used as is and the snap
            // effect blinks. Otherwise the position below is built by hand.
            if (isDraggingSelectable || !GlobalConnectivityManager.Instance.getTransformToSnapIn(out newTransformMatrix, cameraRig, !isOnBrick, newBrickPos, newHittedPos, _selectionManager.DraggingBrick, !isHitted))
            {
                Matrix4x4 initialTransformWorldSpace;
                if (isDraggingSelectable)
                {
                    // The rotation source is the start transform, or the temporary drag transform
                    // when one exists, converted with worldToParentForTransform for selectables.
                    // Identity is the fallback when no start is recorded.
                    if (_selectableTransformService.TryGetInitialTransform(draggingSelectable, out var initialWorld))
                    {
                        // Take temporary transformation into account while dragging. Note this is the selectables actual transformation not in world space.
                        if (_selectionManager.DraggingTransformMapSelectables.TryGetValue(draggingSelectable, out var initialTemp))
                        {
                            initialTransformWorldSpace = worldToParentForTransform * initialTemp;
                        }
                        else
                        {
                            initialTransformWorldSpace = worldToParentForTransform * initialWorld;
                        }
                    }
                    else
                    {
                        initialTransformWorldSpace = Matrix4x4.identity;
                    }
                }
                else
                {
                    if (!_selectionManager.InitialTransformMap.TryGetValue(_selectionManager.DraggingBrick, out initialTransformWorldSpace))
                    {
                        initialTransformWorldSpace = Matrix4x4.identity;
                    }
                    else
                    {
                        if (_selectionManager.DraggingTransformMap.TryGetValue(_selectionManager.DraggingBrick, out Matrix4x4 temp))
                        {
                            initialTransformWorldSpace = temp;
                        }
                    }
                }

                // For ground and plane positions, x and z are rounded in world space. Selectable
                // positions are converted to world space for the rounding and back afterwards.
                if (!isOnBrick)
                {
                    Vector3 hittedPosWorld;
                    if (isDraggingSelectable)
                    {
                        hittedPosWorld = parentToWorldForTransform.MultiplyPoint3x4(newHittedPos);
                    }
                    else
                    {
                        hittedPosWorld = newHittedPos;
                    }
                    hittedPosWorld.x = _preferences.BelleMexConfig.GridType.RoundToGridUnit(hittedPosWorld.x);
                    hittedPosWorld.z = _preferences.BelleMexConfig.GridType.RoundToGridUnit(hittedPosWorld.z);
                    if (isDraggingSelectable)
                    {
                        newHittedPos = worldToParentForTransform.MultiplyPoint3x4(hittedPosWorld);
                    }
                    else
                    {
                        newHittedPos = hittedPosWorld;
                    }
                    newTransformMatrix = Matrix4x4.TRS(newHittedPos, initialTransformWorldSpace.GetQuaternionFromTransformMatrix(), Vector3.one);
                }
                else
                {
                    // SubModel 안의 브릭을 드래그 할 때는 현재 parent transformation에서 적용시키기 때문에 world 좌표계로 일단 변환시켜 줍니다.

                    if (camera.orthographic || _preferences.BelleMexConfig.UseSnapIn)
                    {
                        newBrickPos.x = _preferences.BelleMexConfig.GridType.RoundToGridUnit(newBrickPos.x);
                        newBrickPos.z = _preferences.BelleMexConfig.GridType.RoundToGridUnit(newBrickPos.z);
                        newBrickPos.y = _preferences.BelleMexConfig.GridType.RoundToGridUnitY(newBrickPos.y);

                        newTransformMatrix = Matrix4x4.TRS(newBrickPos, initialTransformWorldSpace.GetQuaternionFromTransformMatrix(), Vector3.one);
                    }
                    else
                    {
                        // In perspective without snap-in, the brick moves to world space, and y is
                        // shifted so that a box corner meets the hit height: the left-top-near
                        // corner when the camera is above ground, the right-bottom-far corner
                        // otherwise. It is then rounded and returned to parent space.
                        var parentCombinedTransformMatrix = SubModelEditingManager.Instance.ParentCombinedTransformMatrix;
                        newTransformMatrix = Matrix4x4.TRS(newBrickPos, initialTransformWorldSpace.GetQuaternionFromTransformMatrix(), Vector3.one);
                        newBrickPos = parentCombinedTransformMatrix.MultiplyPoint3x4(newBrickPos);
                        if (camera.transform.position.y > Ground.GroundYForDraggingBrick)
                        {
                            newBrickPos.y += (hittedPosForBrick - _selectionManager.BottomBrick.getLeftTopNearCorner(parentCombinedTransformMatrix * newTransformMatrix)).y;
                        }
                        else
                        {
                            newBrickPos.y += (hittedPosForBrick - _selectionManager.BottomBrick.getRightBottomFarCorner(parentCombinedTransformMatrix * newTransformMatrix)).y;
                        }

                        newBrickPos.x = _preferences.BelleMexConfig.GridType.RoundToGridUnit(newBrickPos.x);
                        newBrickPos.z = _preferences.BelleMexConfig.GridType.RoundToGridUnit(newBrickPos.z);
                        newBrickPos.y = _preferences.BelleMexConfig.GridType.RoundToGridUnitY(newBrickPos.y);
                        newBrickPos = parentCombinedTransformMatrix.inverse.MultiplyPoint3x4(newBrickPos);

                        newTransformMatrix = Matrix4x4.TRS(newBrickPos, initialTransformWorldSpace.GetQuaternionFromTransformMatrix(), Vector3.one);
                    }
                }
            }
            else
            {
                SnapInEffect.SetFlagToBlink(true);
            }
            return newTransformMatrix;
        }

        public void inDragAction()
        {
            using var _ = s_InDragActionMarker.Auto();

            if (_selectionManager.IsOnDraggingBrick == true)
            {
                // is on dragging brick
                if (ViewportsManager.Instance.CurrentViewport != m_viewport)
                {
                    // Dragging over a viewport makes it the current one.
                    ViewportsManager.Instance.CurrentViewport = m_viewport;
                }

                if (FlexibleBrickManager.Instance.ActiveFlexibleBrick != null)
                {
                    if (FlexibleBrickManager.Instance.DraggingMass != null)
                    {
                        bool result = getNewPositionForDragMass(out Matrix4x4 newMatrix, out Vector3 newPos, _viewportCameraRig);

                        if (result == true)
                        {
                            // When head is attached to subBricks (posible with FlexiCalc)
                            // Because the hittedPos is not the attached pos (but the visual attached pos is), apply the diff (from current mass position & attached brick head position)
                            if (_selectionManager.SelectingSubBrick == FlexibleBrickManager.Instance.HeadBrick)
                            {
                                newPos = newPos + FlexibleBrickManager.Instance.DraggingMass.pos - FlexibleBrickManager.Instance.HeadBrick.Position;
                            }
                            else if (_selectionManager.SelectingSubBrick == FlexibleBrickManager.Instance.TailBrick)
                            {
                                newPos = newPos + FlexibleBrickManager.Instance.DraggingMass.pos - FlexibleBrickManager.Instance.TailBrick.Position;
                            }
                        }

                        if (result == true)
                        {
                            // A snapped step shorter than one Medium grid XZ unit moves the mass
                            // directly. For an end node, the sub-brick is also re-posed relative
                            // to the first selected part. Longer jumps, and all unsnapped moves,
                            // push the mass with a force so the rope follows gradually.
                            if ((newPos - FlexibleBrickManager.Instance.DraggingMass.pos).magnitude <
                                (GridType.Medium).UnitValueXZ())
                            {
                                FlexibleBrickManager.Instance.translateAFlexibleMass(newPos);
                                if (FlexibleBrickManager.Instance.IsDraggingMassAEndNode)
                                {
                                    _selectionManager.SelectingSubBrick.TransformMatrix =
                                        _selectionManager.SelectingList[0].TransformMatrix.inverse * newMatrix;
                                }
                            }
                            else
                            {
                                FlexibleBrickManager.Instance.forceAFlexibleMass(newPos);
                            }
                        }
                        else
                        {
                            FlexibleBrickManager.Instance.forceAFlexibleMass(newPos);
                        }

                        // The pointing position follows the mass in world space, keeping the grab
                        // offset.
                        _selectionManager.PointingPosInWorld = _selectionManager.StartHitPosInWorld +
                                                               (SubModelEditingManager.Instance.ParentCombinedTransformMatrix.MultiplyPoint3x4(
                                                                    FlexibleBrickManager.Instance.ActiveFlexibleBrick.TransformMatrix.MultiplyPoint3x4(
                                                                        FlexibleBrickManager.Instance.DraggingMass.pos)) -
                                                                _selectionManager.StartBrickPosInWorld);
                        return;
                    }
                }

                var newTransformMatrix = getNewTransformForDragPart(_viewportCameraRig);
                var draggingSelectable = _selectionManager.DraggingSelectable;
                var draggingBrick = _selectionManager.DraggingBrick;
                var parentToWorld = SubModelEditingManager.Instance.ParentCombinedTransformMatrix;
                var worldToParent = parentToWorld.inverse;

                Matrix4x4 initialTransform;
                if (draggingBrick != null)
                {
                    // A dragged brick must have a start transform. Without one the error is logged
                    // and this update is skipped.
                    if (!_selectionManager.InitialTransformMap.TryGetValue(draggingBrick, out initialTransform))
                    {
                        Debug.LogError($"Dragging part {draggingBrick.PartName} with no initial transform.");
                        return;
                    }
                }
                else if (draggingSelectable != null)
                {

                    if (_selectableTransformService.TryGetInitialTransform(draggingSelectable, out var initialWorld))
                    {
                        // The selectable's start is rebuilt without scale and brought into parent
                        // space, so it can be combined with the parent-space target matrix.
                        initialWorld = Matrix4x4.TRS(initialWorld.GetPosition(), initialWorld.rotation, Vector3.one);
                        initialTransform = worldToParent * initialWorld;
                    }
                    else
                    {
                        Debug.LogError($"Dragging selectable {draggingSelectable} with no initial transform.");
                        return;
                    }
                }
                else
                {
                    Debug.LogError("No dragging selectable or part.");
                    return;
                }

                // The delta is the target multiplied by the inverse start. Example: start at
                // (0,0,0) and target at (20,0,0) give a +20 x delta, which also carries a header
                // brick from (5,0,0) to (25,0,0).
                var transform = newTransformMatrix * initialTransform.inverse;

                if (_selectionManager.SelectingCount > 0)
                {
                    LDrawPart tempBottomBrick = _selectionManager.DraggingBrick;
                    Matrix4x4 newTransformMatrix2 = newTransformMatrix;

                    // When a selectable is being dragged, the header brick carries the selection
                    // and its target is the delta applied to its own start transform.
                    if (tempBottomBrick == null)
                    {
                        tempBottomBrick = _selectionManager.HeaderBrick;
                        _selectionManager.InitialTransformMap.TryGetValue(tempBottomBrick, out Matrix4x4 transform2);
                        newTransformMatrix2 = transform * transform2;
                    }

                    _belleMexWrapper.translateSelectingBricks(tempBottomBrick, newTransformMatrix2);
                }

                if (_selectionManager.SelectingListSelectables.Count > 0)
                {
                    // The delta is in parent space, while selectables live in world space, so it
                    // is wrapped between parent-to-world and world-to-parent.
                    var newTransformWorldSpace = parentToWorld * transform * worldToParent;
                    TransformDraggingSelectables(newTransformWorldSpace);
                }

                if (_selectionManager.DraggingBrick != null)
                {
                    _selectionManager.PointingPosInWorld = _selectionManager.StartHitPosInWorld + _selectionManager.DraggingBrick.Position - _selectionManager.StartBrickPosInWorld;
                }
                else
                {
                    _selectionManager.PointingPosInWorld = _selectionManager.StartHitPosInWorld + _selectionManager.DraggingSelectable.Position - _selectionManager.StartBrickPosInWorld;
                }
            }
            else
            {
                // no dragging brick
                if (DragDropBrick.draggingDragDropBrick == null)
                {

                    if (KeyboardShortCutManager.IsShift ||

                        Input.GetKey(KeyCode.Space) || //Pan Shortcut
                        KeyboardShortCutManager.IsCtrl || // On Selection Mode
                        _preferences.BelleMexConfig.ToolMode == ToolModeT.PaintBucket ||
                        _preferences.BelleMexConfig.ToolMode == ToolModeT.EyeDropper ||
                        _preferences.BelleMexConfig.ToolMode == ToolModeT.Ruler ||
                        _preferences.BelleMexConfig.ToolMode == ToolModeT.FlexibleElementTool)
                    {
                        IsOnAreaSelectionMode = false;

                        if (PaintBucket.current.IsActive)
                        {
                            // The paint stroke casts against the Default layer and recolours the
                            // innermost coloured part, or the top part when there is none,
                            // skipping parts that already have the colour.
                            if (UnityEngine.Physics.Raycast(raycastCamera.ScreenPointToRay(Input.mousePosition), out var hit, float.PositiveInfinity, _defaultLayerMask))
                            {
                                Transform tempTransform = hit.collider.transform;
                                tempTransform = FindPartTransform(tempTransform, _assemblyManager, out var firstHitPartInSubModel, out var firstHitPartInSubModelWOColor);

                                if (firstHitPartInSubModel != null)
                                {
                                    if (firstHitPartInSubModel.ColorCode !=
                                        _belleMex.CurrentLDrawColor.LDrawColorCode)
                                    {
                                        _belleMexWrapper.changeBrickColor(
                                            firstHitPartInSubModel,
                                            _belleMex.CurrentLDrawColor.LDrawColorCode);
                                    }
                                }
                                else
                                {
                                    LDrawPart part = tempTransform.GetComponent<DrawableElement>().LDrawPart;
                                    if (part.ColorCode != _belleMex.CurrentLDrawColor.LDrawColorCode)
                                    {
                                        _belleMexWrapper.changeBrickColor(part, _belleMex.CurrentLDrawColor.LDrawColorCode);
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        drawAreaSelectionBox();
                    }
                }
            }
        }

        /// <summary>
        /// Each selectable is rebuilt from its start transform, not its current one, so repeated
        /// calls during one drag do not add up. A selectable without a start record is logged and
        /// skipped.
        /// </summary>
        private void TransformDraggingSelectables(Matrix4x4 offsetMatrix)
        {
            foreach (var selectable in _selectionManager.SelectingListSelectables)
            {
                if (!_selectableTransformService.TryGetInitialTransform(selectable, out var initialTransform))
                {
                    Debug.LogError($"Dragging selectable {selectable} that we don't have an initial transform for.");
                    continue;
                }

                var initialTransformPos = initialTransform.GetPosition();
                var newTransformPos = offsetMatrix.MultiplyPoint3x4(initialTransformPos);
                selectable.Position = newTransformPos;
                selectable.Rotation = offsetMatrix.rotation * initialTransform.rotation;
            }
        }
        /// <summary>
        /// Returns the orthographic size, or for perspective zoom distance × tan(fov / 2). Example:
        /// distance 1000 with a 60° field of view gives 1000 × 0.577 ≈ 577.
        /// </summary>
        public float GetApproximateWorldRadiusOfViewAtOrigin()
        {
            if (raycastCamera.orthographic)
            {
                return raycastCamera.orthographicSize;
            }
            var distance = orbitControlForViewportCamera.ZoomDistance;
            var tan = Mathf.Tan(Mathf.Deg2Rad * raycastCamera.fieldOfView / 2);
            return distance * tan;
        }

        private void OnDragEnd()
        {
            if (IgnoreEvent)
            {
                return;
            }
            if (ViewportEventHandlers.Any(handler => handler.OnDragEnd()))
            {
                return;
            }

            // A finished sweep applies the current tool to the swept selection: clone, hide, or
            // open the move, rotation or selection palette.
            if (IsOnAreaSelectionMode)
            {
                switch (_preferences.BelleMexConfig.ToolMode)
                {
                    case ToolModeT.Clone:
                        ToolBar_Clone.Current.PerformClone();
                        break;

                    case ToolModeT.Hide:
                        ToolBar_Hide.Current.PerformHide();
                        break;

                    case ToolModeT.Move:
                        _actionPaletteService.ActivateMoveTool();
                        break;

                    case ToolModeT.Hinge:
                        _actionPaletteService.ActivateRotationTool();
                        break;

                    case ToolModeT.Select:
                        if (_preferences.BelleMexConfig.SelectionMode == SelectionModeType.Rotate)
                        {
                            _actionPaletteService.ActivateRotationTool();
                        }
                        else
                        {
                            _actionPaletteService.ActivateActionPaletteForAssemblyAndFlexibleElement();
                        }

                        break;
                }
            }
            else
            {
                // Releasing a left-button drag with the ruler finishes a measurement that already
                // has its start point.
                if (UICamera.currentTouchID == -1 && _preferences.BelleMexConfig.ToolMode == ToolModeT.Ruler)
                {
                    if (RulerTool.Instace.State == RulerTool.RulerStateT.KnowFromPos)
                    {
                        RulerTool.Instace.ToPosInWorld = LastHittedPos;
                        RulerTool.Instace.State = RulerTool.RulerStateT.KnowToPos;
                    }
                }
            }

            // Always leaves area-selection mode, which also hides the rectangle.
            IsOnAreaSelectionMode = false;
        }

        private void OnMouseMove(Vector2 delta)
        {
            using var _ = s_OnMouseMoveMarker.Auto();

            // The previous pointing info is shifted while hovered even when events are ignored, so
            // OnPress always reads the info from the last move.
            if (IsHover)
            {
                _selectionManager.ShiftPreviousPointingBricks();
            }

            if (IgnoreEvent)
            {
                return;
            }

            if (IsHover == false)
            {
                return;
            }

            if (UICamera.currentTouchID != -1)
            {
                return;
            }

            if (ViewportEventHandlers.Any(handler => handler.OnMouseMove(delta)))
            {
                return;
            }

            if (orbitControlForViewportCamera.IsOnControlOrbitControl)
            {
                return;
            }

            if (_selectionManager.IsOnDraggingBrick == true)
            {
                _actionPaletteService.DestroyAllActionPalettes();

                // Brick drags are driven by mouse moves. Palettes are destroyed so they do not
                // float at stale positions. After a dropping press, only the palette removal
                // happens.
                if (isReadyToClick == false)
                    inDragAction();
            }
            else
            {
                if (_preferences.BelleMexConfig.ToolMode == ToolModeT.Ruler)
                {
                    if (ViewportsManager.Instance.CurrentViewport != m_viewport)
                    {
                        ViewportsManager.Instance.CurrentViewport = m_viewport;
                    }
                }

                // Plain hover picking leaves locked reference images out.
                UpdatePointingBrick(false);
            }
        }

        private void UpdatePointingBrick(bool includeLocked)
        {
            Ray ray = raycastCamera.ScreenPointToRay(Input.mousePosition);
            // Outside the eye dropper, the mask can include locked images on request, and the
            // active flexible brick limits what can be pointed at.
            if (_preferences.BelleMexConfig.ToolMode != ToolModeT.EyeDropper)
            {
                int layerMask = _pickLayerMask;
                if (includeLocked)
                {
                    layerMask |= _lockedLayerMask;
                }

                if (UnityEngine.Physics.Raycast(ray, out var hit, float.PositiveInfinity, layerMask))
                {
                    _selectionManager.PointingBrickInfo = RaycastHitToPointingBrickInfo(hit, FlexibleBrickManager.Instance.ActiveFlexibleBrick);
                }
                else
                {
                    _selectionManager.PointingBrickInfo = new PointingBrickInfo();
                }
            }
            else
            {
                // The eye dropper always includes locked images, ignores the flexible context, and
                // previews the colour under the cursor in the palette indicator. It falls back to
                // the current colour when nothing colourable is under the cursor.
                int layerMask = _pickLayerMask | _lockedLayerMask;
                if (UnityEngine.Physics.Raycast(ray, out var hit, float.PositiveInfinity, layerMask))
                {
                    _selectionManager.PointingBrickInfo = RaycastHitToPointingBrickInfo(hit, null);
                }
                else
                {
                    _selectionManager.PointingBrickInfo = new PointingBrickInfo();
                }

                if (_selectionManager.PointingBrickInfo.PointingBrick != null)
                {
                    ColorPalette.current.setIndicatorColor(_selectionManager.PointingBrickInfo.PointingBrick.ColorCode);
                }
                else if (_selectionManager.PointingBrickInfo.PointingSelectable is IColorPickableRGB rgbPickable)
                {
                    Color hitColor = rgbPickable.GetHitColor(hit);
                    int color = _colorLibrary.GetSimilarColorCodeForColor_RGB(hitColor);
                    ColorPalette.current.setIndicatorColor(color);
                }
                else
                {
                    ColorPalette.current.setIndicatorColor(_belleMex.CurrentLDrawColor.ColorCode);
                }
            }
        }

        /// <summary>
        /// Recomputes the world corners of a stale part on demand and marks its screen corners
        /// stale. Returns false when there is no cached entry, for example for a part without
        /// bounds.
        /// </summary>
        private bool GetWorldVertexArray(LDrawPart part, out Vector3[] vertexArray)
        {
            if (invalidWorldVertexPartSet.Contains(part))
            {
                updatePartToWorldVertexListMap(part);
                invalidWorldVertexPartSet.Remove(part);
                invalidScreenVertexPartSet.Add(part);
            }

            return partToWorldVertexListMap.TryGetValue(part, out vertexArray);
        }

        /// <summary>
        /// Draws, in order: the hover highlight (thick, light cyan) while not dragging; the focused
        /// flexible sub-brick (cyan); every selected part and selectable (green while dragging,
        /// light cyan otherwise); and other collaborators' selections in their own colours. The
        /// line lists are handed to the drawers; nothing is drawn here directly.
        /// </summary>
        private void drawBoundingBox()
        {
            if (!_selectionManager.IsOnDraggingBrick)
            {
                var pointingPartInFlexibleObject = _selectionManager.PointingBrickInfo.PointingBrickInFlexibleBrick;
                var PointingSelectable = _selectionManager.PointingBrickInfo.PointingSelectable;
                // A hovered piece inside a flexible brick has bounds local to the first selected
                // part, so only with a selection can they be brought to world space.
                if (pointingPartInFlexibleObject != null && _selectionManager.SelectingCount != 0)
                {
                    if (pointingPartInFlexibleObject.IsHided == false)
                    {
                        var vertexArray = pointingPartInFlexibleObject.getBoundsVertices();
                        if (vertexArray != null)
                        {
                            var localToWorldTransformMatrix = SubModelEditingManager.Instance.ParentCombinedTransformMatrix * _selectionManager.SelectingList[0].TransformMatrix;

                            for (int i = 0; i < 8; i++)
                            {
                                m_vertexArray[i] = localToWorldTransformMatrix.MultiplyPoint3x4(vertexArray[i]);
                            }
                            m_thickBoundingBoxDraw.AddBoxLinesFromVertices(m_vertexArray, _colorLibrary.LightCyan);
                        }
                    }
                }
                else if (PointingSelectable != null && PointingSelectable.IsHidden == false)
                {
                    // A selectable's box is its unit cube scaled by half of scale × local size,
                    // then rotated and placed.
                    Matrix4x4 transformMatrix = Matrix4x4.TRS(PointingSelectable.Position, PointingSelectable.Rotation, Vector3.Scale(PointingSelectable.Scale, PointingSelectable.LocalSize) * 0.5f);
                    for (int i = 0; i < s_UnitBoundsVertices.Length; i++)
                    {
                        m_vertexArray[i] = transformMatrix.MultiplyPoint3x4(s_UnitBoundsVertices[i]);
                    }
                    m_thickBoundingBoxDraw.AddBoxLinesFromVertices(m_vertexArray, _colorLibrary.LightCyan);
                }
                else
                {
                    // Hovering over the active flexible brick itself draws no box. Outlines for
                    // other parts come from the cache and are built only once per change.
                    if (FlexibleBrickManager.Instance.ActiveFlexibleBrick != _selectionManager.PointingBrickInfo.PointingBrick)
                    {
                        pointingPartInFlexibleObject = _selectionManager.PointingBrickInfo.PointingBrick;
                        if (pointingPartInFlexibleObject != null && pointingPartInFlexibleObject.IsHided == false && GetWorldVertexArray(pointingPartInFlexibleObject, out m_tempVertexArray))
                        {
                            if (!partToWorldBoundingLinesListMap.TryGetValue(pointingPartInFlexibleObject, out m_tempBoundingLineArray))
                            {
                                LineMeshBuilder.GetOutlinesForBoxVertices(out m_tempBoundingLineArray, m_tempVertexArray);
                                partToWorldBoundingLinesListMap.Add(pointingPartInFlexibleObject, m_tempBoundingLineArray);
                            }
                            m_thickBoundingBoxDraw.AddLines(m_tempBoundingLineArray, _colorLibrary.LightCyan);
                        }
                    }
                }

                if (FlexibleBrickManager.Instance.ActiveFlexibleBrick != null)
                {
                    pointingPartInFlexibleObject = _selectionManager.SelectingSubBrick;
                    if (pointingPartInFlexibleObject != null && pointingPartInFlexibleObject.IsHided == false)
                    {
                        var vertexArray = pointingPartInFlexibleObject.getBoundsVertices();
                        if (vertexArray != null)
                        {
                            var localToWorldTransformMatrix = SubModelEditingManager.Instance.ParentCombinedTransformMatrix * FlexibleBrickManager.Instance.ActiveFlexibleBrick.TransformMatrix;

                            for (int i = 0; i < 8; i++)
                            {
                                m_vertexArray[i] = localToWorldTransformMatrix.MultiplyPoint3x4(vertexArray[i]);
                            }
                            m_boundingBoxDraw.AddBoxLinesFromVertices(m_vertexArray, _colorLibrary.Cyan);
                        }
                    }
                }
            }

            {
                Color selectingColor = _selectionManager.IsOnDraggingBrick ? _colorLibrary.Green : _colorLibrary.LightCyan;
                var selectingList = _selectionManager.SelectingList;
                for (var index = 0; index < selectingList.Count; index++)
                {
                    var part = selectingList[index];
                    if (part.IsHided)
                    {
                        continue;
                    }

                    // The active flexible brick is skipped in the selection boxes; its focused
                    // sub-brick is drawn above instead.
                    if (part == FlexibleBrickManager.Instance.ActiveFlexibleBrick)
                    {
                        continue;
                    }

                    if (GetWorldVertexArray(part, out m_tempVertexArray) == false)
                    {
                        continue;
                    }

                    if (partToWorldBoundingLinesListMap.TryGetValue(part, out m_tempBoundingLineArray) == false)
                    {
                        LineMeshBuilder.GetOutlinesForBoxVertices(out m_tempBoundingLineArray, m_tempVertexArray);
                        partToWorldBoundingLinesListMap.Add(part, m_tempBoundingLineArray);
                    }

                    m_boundingBoxDraw.AddLines(m_tempBoundingLineArray, selectingColor);
                }

                foreach (var selectable in _selectionManager.SelectingListSelectables)
                {
                    if (selectable.IsHidden)
                    {
                        continue;
                    }
                    Matrix4x4 transformMatrix = Matrix4x4.TRS(selectable.Position, selectable.Rotation, Vector3.Scale(selectable.Scale, selectable.LocalSize) * 0.5f);
                    for (int i = 0; i < s_UnitBoundsVertices.Length; i++)
                    {
                        m_vertexArray[i] = transformMatrix.MultiplyPoint3x4(s_UnitBoundsVertices[i]);
                    }
                    m_boundingBoxDraw.AddBoxLinesFromVertices(m_vertexArray, selectingColor);
                }
            }

            SnapInEffect.Update();

            if (CollaborationManager.current != null)
            {
                if (CollaborationManager.current.isConnected == true)
                {
                    foreach (string s in CollaborationManager.current.idToBuilderNameDic.Keys)
                    {
                        // The local builder's own selection is already drawn above, so its ID is
                        // skipped.
                        if (s == CollaborationManager.current.myId)
                            continue;

                        if (CollaborationManager.current.selectingBricksByBuilders.TryGetValue(s, out var bricks))
                        {
                            var c = CollaborationManager.current.getColorForClientByID(s);
                            for (var index = 0; index < bricks.Count; index++)
                            {
                                var part = bricks[index];
                                if (part.IsHided)
                                {
                                    continue;
                                }

                                if (GetWorldVertexArray(part, out m_tempVertexArray) == false)
                                {
                                    continue;
                                }

                                if (partToWorldBoundingLinesListMap.TryGetValue(part, out m_tempBoundingLineArray) == false)
                                {
                                    LineMeshBuilder.GetOutlinesForBoxVertices(out m_tempBoundingLineArray, m_tempVertexArray);
                                    partToWorldBoundingLinesListMap.Add(part, m_tempBoundingLineArray);
                                }

                                m_boundingBoxDraw.AddLines(m_tempBoundingLineArray, c);
                            }
                        }
                    }
                }
            }
        }

        private void drawAdditionalControlInfo()
        {
            // Called every LateUpdate: connect-tool lines first, then the boxes and snap effect.
            drawControlForConnectTool();
            drawBoundingBox();
        }

        private void drawControlForConnectTool()
        {
            Color controlColor;
            controlColor = _colorLibrary.Green;

            var subModelTransformMatrix = SubModelEditingManager.Instance.ParentCombinedTransformMatrix;
            var currentSnapTool = ToolBar_SnapTool.Current;

            if (_preferences.BelleMexConfig.ToolMode == ToolModeT.ConnectTool)
            {
                if (currentSnapTool.IsMultiPointConnect)
                {
                    // In multi-point mode the first connector pair is joined by a line. Once the
                    // second click is armed, a rubber line runs from the second source point to
                    // the cursor. Connector positions are in parent space and are converted to
                    // world space.
                    m_boundingBoxDraw.AddLine(subModelTransformMatrix.MultiplyPoint3x4(currentSnapTool.FromConnectivity.Position + currentSnapTool.FromOffset), subModelTransformMatrix.MultiplyPoint3x4(currentSnapTool.ToConnectivity.Position + currentSnapTool.ToOffset), controlColor);
                    if (currentSnapTool.IsSecondClick)
                    {
                        m_boundingBoxDraw.AddLine(subModelTransformMatrix.MultiplyPoint3x4(currentSnapTool.FromConnectivity_SecondPoint.Position + currentSnapTool.FromOffset_SecondPoint), LastHittedPos, controlColor);
                    }
                }
                else if (currentSnapTool.IsSecondClick)
                {
                    m_boundingBoxDraw.AddLine(subModelTransformMatrix.MultiplyPoint3x4(currentSnapTool.FromConnectivity.Position + currentSnapTool.FromOffset), LastHittedPos, controlColor);
                }
            }
        }

        private void drawAreaSelectionBox()
        {
            // Stale caches are refreshed first, so the test sees current screen corners.
            UpdateAllInvalidPartToScreenVertex();

            Vector2 currentMousePos = Input.mousePosition;

            float left = System.Math.Min(dragStartMousePos.x, currentMousePos.x);
            float top = System.Math.Max(dragStartMousePos.y, currentMousePos.y);
            float right = System.Math.Max(dragStartMousePos.x, currentMousePos.x);
            float bottom = System.Math.Min(dragStartMousePos.y, currentMousePos.y);

            // The NGUI sprite sits at the top-left corner. Its size divides world extent by the
            // UIRoot scale to get NGUI pixels. Example: scale 0.0025 and a world width of 1.0 give
            // 400.
            var leftTop = uiCamera.ScreenToWorldPoint(new Vector2(left, top));
            var rightBottom = uiCamera.ScreenToWorldPoint(new Vector2(right, bottom));

            var uiRootScale = UIRoot.list[0].transform.localScale;
            var width = (rightBottom.x - leftTop.x) / uiRootScale.x;
            var height = (leftTop.y - rightBottom.y) / uiRootScale.y;

            areaSelectionBox.transform.position = leftTop;
            areaSelectionBox.width = (int)width;
            areaSelectionBox.height = (int)height;

            // make rectScreen
            Rect rect = new Rect();
            rect.xMin = left;
            rect.yMin = bottom;
            rect.xMax = right;
            rect.yMax = top;
            SetupRectEdges(left, right, top, bottom);

            // Every cached part is either added or removed on every pass, so the selection tracks
            // the rectangle exactly as it shrinks and grows. Hidden parts are always removed.
            foreach (var kv in partToScreenVertexListMap)
            {
                bool isBrickContained = false;

                if (kv.Key.IsHided == false)
                {
                    var partToScreenVertexArray = kv.Value;
                    isBrickContained = IsContained(partToScreenVertexArray, rect);
                }

                if (isBrickContained && !kv.Key.IsHided)
                {
                    _selectionManager.addToSelection(kv.Key, true);
                }
                else
                {
                    _selectionManager.removeFromSelection(kv.Key, true);
                }
            }


            // Reference images are projected fresh on every pass. Hidden or locked ones are always
            // removed.
            var partToScreenVertexArrayForFlexibleObjectDashLines = new Vector2[8];
            foreach (ISelectable referenceImage in _loadedFileService.LoadedFile.ReferenceImages)
            {
                bool isWidgetContained = false;

                if (referenceImage.IsHidden == false && referenceImage.IsLocked == false)
                {
                    Matrix4x4 transformMatrix = Matrix4x4.TRS(referenceImage.Position, referenceImage.Rotation, Vector3.Scale(referenceImage.LocalSize * 0.5f, referenceImage.Scale));
                    for (int i = 0; i < s_UnitBoundsVertices.Length; i++)
                    {
                        var worldVertex = transformMatrix.MultiplyPoint3x4(s_UnitBoundsVertices[i]);
                        var screenVertex = raycastCamera.WorldToScreenPoint(worldVertex);
                        partToScreenVertexArrayForFlexibleObjectDashLines[i] = screenVertex;
                    }

                    // check intersection of brick and rubberband
                    isWidgetContained = IsContained(partToScreenVertexArrayForFlexibleObjectDashLines, rect);
                }

                if (isWidgetContained)
                {
                    _selectionManager.AddToSelection(referenceImage);
                }
                else
                {
                    _selectionManager.RemoveFromSelection(referenceImage);
                }
            }

            // Letting go of Ctrl and Command mid-sweep drops the snapshot, so the sweep replaces
            // the selection from then on.
            if (KeyboardShortCutManager.IsCommand == false && KeyboardShortCutManager.IsCtrl == false)
            {
                prevSeletingBricks = null;
            }

            if (prevSeletingBricks != null)
            {
                _selectionManager.addToSelection(prevSeletingBricks);
            }

            // A single change notification is sent after the whole pass.
            _selectionManager.NotifyChange();
        }

        /// <summary>
        /// A box counts when any corner lies inside the rectangle, or, for eight-corner boxes, when
        /// any rectangle edge crosses any projected box edge. A rectangle lying wholly inside a box
        /// outline, touching no corner or edge, is not counted.
        /// </summary>
        private bool IsContained(Vector2[] screenVertexArray, Rect rect)
        {
            // each vertex of part is contained in rectScreen?
            for (int jj = 0; jj < screenVertexArray.Length; jj++)
            {
                Vector2 vertex = screenVertexArray[jj];
                if (rect.Contains(vertex))
                {
                    return true;
                }
            }

            if (screenVertexArray.Length == 8)
            {
                SetupPartEdges(screenVertexArray);
                for (int ii = 0; ii < k_RectEdgeCount; ii++)
                {
                    for (int jj = 0; jj < k_BoxEdgeCount; jj++)
                    {
                        if (Edge2d.isIntersecting(_rectEdges[ii], _partEdges[jj]))
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Four edges in a closed loop: left, top, right, bottom.
        /// </summary>
        private void SetupRectEdges(float left, float right, float top, float bottom)
        {
            _rectEdges[0].v0 = new Vector2(left, bottom);
            _rectEdges[0].v1 = new Vector2(left, top);

            _rectEdges[1].v0 = new Vector2(left, top);
            _rectEdges[1].v1 = new Vector2(right, top);

            _rectEdges[2].v0 = new Vector2(right, top);
            _rectEdges[2].v1 = new Vector2(right, bottom);

            _rectEdges[3].v0 = new Vector2(right, bottom);
            _rectEdges[3].v1 = new Vector2(left, bottom);
        }

        /// <summary>
        /// Twelve edges that follow the corner order of s_UnitBoundsVertices: bottom loop, top
        /// loop, then the four verticals joining corner i to i + 4.
        /// </summary>
        private void SetupPartEdges(Vector2[] partToScreenVertexArray)
        {
            _partEdges[0].v0 = partToScreenVertexArray[0];
            _partEdges[0].v1 = partToScreenVertexArray[1];

            _partEdges[1].v0 = partToScreenVertexArray[1];
            _partEdges[1].v1 = partToScreenVertexArray[2];

            _partEdges[2].v0 = partToScreenVertexArray[2];
            _partEdges[2].v1 = partToScreenVertexArray[3];

            _partEdges[3].v0 = partToScreenVertexArray[3];
            _partEdges[3].v1 = partToScreenVertexArray[0];

            _partEdges[4].v0 = partToScreenVertexArray[4];
            _partEdges[4].v1 = partToScreenVertexArray[5];

            _partEdges[5].v0 = partToScreenVertexArray[5];
            _partEdges[5].v1 = partToScreenVertexArray[6];

            _partEdges[6].v0 = partToScreenVertexArray[6];
            _partEdges[6].v1 = partToScreenVertexArray[7];

            _partEdges[7].v0 = partToScreenVertexArray[7];
            _partEdges[7].v1 = partToScreenVertexArray[4];

            _partEdges[8].v0 = partToScreenVertexArray[0];
            _partEdges[8].v1 = partToScreenVertexArray[4];

            _partEdges[9].v0 = partToScreenVertexArray[1];
            _partEdges[9].v1 = partToScreenVertexArray[5];

            _partEdges[10].v0 = partToScreenVertexArray[2];
            _partEdges[10].v1 = partToScreenVertexArray[6];

            _partEdges[11].v0 = partToScreenVertexArray[3];
            _partEdges[11].v1 = partToScreenVertexArray[7];
        }

        /// <summary>
        /// 브릭의 월드 좌표 꼭지점에 대한 Dictionary를 갱신합니다.
        /// </summary>
        /// <param name="part">Part.</param>
        private void updatePartToWorldVertexListMap(LDrawPart part)
        {
            // A part without bounds returns early, keeping whatever entry and outlines it already
            // had.
            var vertexArray = part.getBoundsVertices();
            if (vertexArray == null)
            {
                return;
            }
            // While a submodel or assembly is being edited, part corners are in parent space and
            // are mapped through ParentCombinedTransformMatrix. Otherwise the returned array is
            // stored as is.
            if (SubModelEditingManager.Instance.EditingPart != null || _assemblyManager.EditingPart != null)
            {
                var subModelTransformMatrix = SubModelEditingManager.Instance.ParentCombinedTransformMatrix;
                Vector3[] worldVertexArray = new Vector3[vertexArray.Length];
                for (int j = 0; j < vertexArray.Length; j++)
                {
                    worldVertexArray[j] = subModelTransformMatrix.MultiplyPoint3x4(vertexArray[j]);
                }

                // add item to partToWorldVertexListMap
                partToWorldVertexListMap[part] = worldVertexArray;
            }
            else
            {
                partToWorldVertexListMap[part] = vertexArray;
            }

            // The outlines are derived from the old corners, so they are dropped and rebuilt on
            // the next draw.
            partToWorldBoundingLinesListMap.Remove(part);
        }

        private void updatePartToScreenVertexListMap(LDrawPart part)
        {
            // A part whose drawable was created in an earlier frame and has no renderer visible to
            // any camera (Renderer.isVisible) is removed from the screen map, so area selection
            // skips it. Drawables created this frame or marked -1 are kept.
            if (GameWorld.Current.LDrawPartToDrawableElementDic.TryGetValue(part, out var instance) &&
                instance.createdFrame < Time.frameCount && instance.createdFrame != -1)
            {
                bool isVisible = false;

                foreach (Renderer renderer in instance.ChildRenderers)
                {
                    isVisible |= renderer.isVisible;
                }

                if (!isVisible)
                {
                    partToScreenVertexListMap.Remove(part);
                    return;
                }
            }

            // The eight-slot array is made once per part and overwritten afterwards. If the part
            // has no world entry, it keeps its old values, or zeros when new.
            if (!partToScreenVertexListMap.TryGetValue(part, out var vector2s))
            {
                vector2s = new Vector2[8];
                partToScreenVertexListMap[part] = vector2s;
            }

            if (partToWorldVertexListMap.TryGetValue(part, out var worldVertexArray))

            {
                for (int i = 0; i < 8; i++)
                {
                    var screenVertex = raycastCamera.WorldToScreenPoint(worldVertexArray[i]);
                    vector2s[i] = new Vector2(screenVertex.x, screenVertex.y);
                }
            }
        }

        /// <summary>
        /// Rebuilds tracking for the current context: the edited assembly, the edited submodel, or
        /// the active model. All caches are cleared, IsNeedUpdateScreenVertex forces a full
        /// re-projection, every part is marked stale, and subscriptions are moved to the new parts.
        /// Removing before adding prevents duplicate handlers.
        /// </summary>
        private void HandleActiveModelChanged()
        {
            foreach (LDrawPart p in invalidWorldVertexPartSet)
            {
                if (p.Model != null)
                {
                    if (p.Model.IsSavedAsSubModel)
                    {
                        p.onModelModified -= OnLDrawPartModelModified;
                    }
                }
            }
            foreach (LDrawPart p in partToWorldVertexListMap.Keys)
            {
                if (p.Model != null)
                {
                    if (p.Model.IsSavedAsSubModel)
                    {
                        p.onModelModified -= OnLDrawPartModelModified;
                    }
                }
            }

            partToWorldVertexListMap.Clear();
            partToWorldBoundingLinesListMap.Clear();
            partToScreenVertexListMap.Clear();
            invalidWorldVertexPartSet.Clear();
            invalidScreenVertexPartSet.Clear();
            IsNeedUpdateScreenVertex = true;

            List<LDrawPart> subLDrawPartsList = null;
            if (_assemblyManager.EditingPart != null)
            {
                subLDrawPartsList = _assemblyManager.EditingPart.AllSubBricks;
            }
            else if (SubModelEditingManager.Instance.EditingPart != null)
            {
                subLDrawPartsList = SubModelEditingManager.Instance.AllSubBricks;
            }
            else
            {
                subLDrawPartsList = _loadedFileService.LoadedFile.ActiveModel.SubLDrawPartsList;
            }

            foreach (LDrawPart part in subLDrawPartsList)
            {
                invalidWorldVertexPartSet.Add(part);

                if (part.Model != null)
                {
                    if (part.Model.IsSavedAsSubModel)
                    {
                        part.onModelModified -= OnLDrawPartModelModified;
                        part.onModelModified += OnLDrawPartModelModified;
                    }
                }

                part.onHideChangedWithPrimitive -= OnPrimitiveHideStateChanged;
                part.onHideChangedWithPrimitive += OnPrimitiveHideStateChanged;
            }

            _selectionManager.ClearPreviousPointingBricks();
        }

        /// <summary>
        /// The camera or viewport changed, so every screen position is out of date.
        /// </summary>
        private void HandleUpdateAllScreenVertex()
        {
            ViewportsManager.Instance.NotifyViewportChanged();
            IsNeedUpdateScreenVertex = true;
        }

        private void OnAddPart(LDrawPart part)
        {
            // A new part is tracked only when it belongs to the active model, to a saved submodel,
            // or to the model of the submodel being edited.
            if (part.ParentStep.ParentModel == _loadedFileService.LoadedFile.ActiveModel ||
                part.ParentStep.ParentModel.IsSavedAsSubModel ||
                (SubModelEditingManager.Instance.EditingPart != null &&
                 part.ParentStep.ParentModel == SubModelEditingManager.Instance.EditingPart.Model)
               )
            {
                invalidWorldVertexPartSet.Add(part);
                if (part.Model != null)
                {
                    if (part.Model.IsSavedAsSubModel)
                    {
                        part.onModelModified -= OnLDrawPartModelModified;
                        part.onModelModified += OnLDrawPartModelModified;
                    }
                }
                part.onHideChangedWithPrimitive -= OnPrimitiveHideStateChanged;
                part.onHideChangedWithPrimitive += OnPrimitiveHideStateChanged;
            }
        }

        private void HandlePrimitivesTransformChanged(PrimitivesTransformChangedSignal signal)
        {
            foreach (var primitive in signal.Items)
            {
                if (primitive is LDrawPart drawPart)
                {
                    // A part without a parent step ends the whole loop, so later items in the same
                    // signal are not examined.
                    if (primitive.ParentStep == null)
                    {
                        return;
                    }

                    if (GameWorld.Current.LDrawPartToDrawableElementDic.ContainsKey(drawPart))
                    {
                        invalidWorldVertexPartSet.Add(drawPart);
                    }
                    else if (SubModelEditingManager.Instance.EditingPart != null)
                    {
                        // Moving a part in the editing chain changes the parent transform. The
                        // combined matrix is recomputed and every part of the edited submodel is
                        // marked stale.
                        if (SubModelEditingManager.Instance.EditingPartHList.Contains(drawPart))
                        {
                            SubModelEditingManager.Instance.updateParentCombinedTransfom();
                            var subLDrawPartsList = SubModelEditingManager.Instance.EditingPart.Model.SubLDrawPartsList;
                            foreach (LDrawPart part in subLDrawPartsList)
                            {
                                invalidWorldVertexPartSet.Add(part);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A modified submodel may change size, so its bounds are recomputed lazily.
        /// </summary>
        private void OnLDrawPartModelModified(LDrawPart part)
        {
            invalidWorldVertexPartSet.Add(part);
        }

        private void OnRemovePart(LDrawStep step, LDrawPart part)
        {
            // Removing the part being dragged ends the drag without a commit or a rollback.
            if (part == _selectionManager.DraggingBrick)
            {
                if (_selectionManager.IsOnDraggingBrick == true)
                {
                    _selectionManager.IsOnDraggingBrick = false;
                }
            }

            // Every cache and stale set forgets the part, so no entry outlives it.
            partToWorldVertexListMap.Remove(part);
            partToWorldBoundingLinesListMap.Remove(part);
            partToScreenVertexListMap.Remove(part);
            invalidWorldVertexPartSet.Remove(part);
            invalidScreenVertexPartSet.Remove(part);

            if (part.Model != null)
            {
                if (part.Model.IsSavedAsSubModel)
                {
                    part.onModelModified -= OnLDrawPartModelModified;
                }
            }

            part.onHideChangedWithPrimitive -= OnPrimitiveHideStateChanged;
        }

        private void OnPreparePasteBricks()
        {
            if (!IsHover)
            {
                return;
            }

            // A paste in the hovered viewport first drops any running drag, with the usual
            // collision rule.
            if (_selectionManager.IsOnDraggingBrick)
            {
                DragEndBrickAction();
            }
        }

        private void OnPasteBricks()
        {
            // Pasted bricks start attached to the cursor: the first selected brick becomes the
            // dragged brick, start hit and start brick positions are equal (zero offset), and the
            // paste flag makes DragEndBrickAction skip its save and lets a right click cancel.
            if (IsHover && _selectionManager.SelectingCount != 0)
            {
                _selectionManager.DraggingBrick = _selectionManager.SelectingList[0];
                _selectionManager.StartHitPosInWorld =
                    SubModelEditingManager.Instance.ParentCombinedTransformMatrix.MultiplyPoint3x4(
                        _selectionManager.DraggingBrick.Position);
                _selectionManager.StartBrickPosInWorld = _selectionManager.StartHitPosInWorld;
                _selectionManager.IsOnDraggingBrick = true;
                _selectionManager.PointingPosInWorld = LastHittedPos;

                _selectionManager.IsOnDraggingBrickByPaste = true;
            }
        }

        private void OnCompleteOpenModel()
        {
            // Palettes from the old file are closed before the caches are rebuilt for the new one.
            _actionPaletteService.DestroyAllActionPalettes();
            HandleActiveModelChanged();
        }

        private void initEventHandler()
        {
            UICamera.onMouseMove += OnMouseMove;
            _belleMex.onCompleteOpenModel += OnCompleteOpenModel;

            // Part add and remove events keep the caches in step. Camera, zoom and viewport events
            // force a full re-projection. Paste, submodel-editing and flexible-brick events start
            // the matching flows.
            GameWorld.Current.onAddedPart += OnAddPart;
            GameWorld.Current.onRemovedPart += OnRemovePart;

            _viewportCameraRig.UIViewport.onViewportUpdated += HandleUpdateAllScreenVertex;
            orbitControlForViewportCamera.onChangeZoom += HandleUpdateAllScreenVertex;
            orbitControlForViewportCamera.onChangePosition += HandleUpdateAllScreenVertex;
            orbitControlForViewportCamera.onSetTransform += HandleUpdateAllScreenVertex;
            SubModelEditingManager.Instance.onPostEditingSubModelChanged += HandleActiveModelChanged;
            CopyNPasteManager.Instance.onPasted += OnPasteBricks;
            CopyNPasteManager.Instance.onPreparePasted += OnPreparePasteBricks;
            FlexibleBrickManager.Instance.onActivate += HandleFlexibleBrickActivated;
            _signalBus.Subscribe<PrimitivesTransformChangedSignal>(HandlePrimitivesTransformChanged);
        }

        private void HandleFlexibleBrickActivated()
        {
            // Activation changes how the brick is tracked, so it is removed and re-added, which
            // purges its caches and re-subscribes it.
            OnRemovePart(FlexibleBrickManager.Instance.ActiveFlexibleBrick.ParentStep, FlexibleBrickManager.Instance.ActiveFlexibleBrick);
            OnAddPart(FlexibleBrickManager.Instance.ActiveFlexibleBrick);
        }

        private void OnPrimitiveHideStateChanged(LDrawPrimitive primitive)
        {
            // Only unhiding matters, since hidden parts are skipped wherever boxes are used. The
            // part must also belong to the current editing context.
            if (primitive.IsHided == false && primitive is LDrawPart)
            {
                LDrawPart part = primitive as LDrawPart;
                if (SubModelEditingManager.Instance.IsEditingPart)
                {
                    if (part.ParentStep.ParentModel != SubModelEditingManager.Instance.EditingPart.Model)
                    {
                        return;
                    }
                }
                else if (_assemblyManager.EditingPart != null)
                {
                    if (part.ParentStep.ParentModel != _assemblyManager.EditingPart.Model)
                    {
                        return;
                    }
                }
                else
                {
                    if (part.ParentStep.ParentModel != _loadedFileService.LoadedFile.ActiveModel)
                    {
                        return;
                    }
                }

                invalidWorldVertexPartSet.Add(part);
            }
        }

        private void UpdateAllInvalidPartToScreenVertex()
        {
            // Normally only stale parts are recomputed and re-projected. After a camera or model
            // change, every cached part is re-projected. Example: with three stale parts out of
            // 500, the first case projects 3 and the second 500.
            if (IsNeedUpdateScreenVertex == false)
            {
                foreach (LDrawPart part in invalidWorldVertexPartSet)
                {
                    // update partToWorldVertexListMap
                    updatePartToWorldVertexListMap(part);
                    invalidScreenVertexPartSet.Add(part);
                }

                foreach (LDrawPart part in invalidScreenVertexPartSet)
                {
                    // update partToScreenVertexListMap
                    updatePartToScreenVertexListMap(part);
                }
            }
            else
            {
                // update partToWorldVertexListMap
                foreach (LDrawPart part in invalidWorldVertexPartSet)
                {
                    updatePartToWorldVertexListMap(part);
                }

                foreach (LDrawPart part in partToWorldVertexListMap.Keys)
                {
                    updatePartToScreenVertexListMap(part);
                }

                IsNeedUpdateScreenVertex = false;
            }

            // Both stale sets are emptied after every run.
            invalidWorldVertexPartSet.Clear();
            invalidScreenVertexPartSet.Clear();
        }

        private void LateUpdate()
        {
            if (isFirstUpdate)
            {
                isFirstUpdate = false;
                if (_loadedFileService.LoadedFile != null)
                {
                    HandleActiveModelChanged();
                }
            }

            // Overlays are rebuilt every frame, after the Update work.
            drawAdditionalControlInfo();
        }

        /// <summary>
        /// Method injection by Zenject. Start relies on these fields (for example _belleMex and
        /// _signalBus in initEventHandler), so injection must happen before Start.
        /// </summary>
        [Inject]
        public void Init(IActionPaletteService actionPaletteService, Preferences preferences,
            SelectionManager selectionManager, IAssemblyManager assemblyManager, BelleMex belleMex, ISelectableTransformService selectableTransformService, BelleMexWrapper belleMexWrapper,
            IColorLibrary colorLibrary, ILoadedFileService loadedFileService, SignalBus signalBus)
        {
            _actionPaletteService = actionPaletteService;
            _preferences = preferences;
            _selectionManager = selectionManager;
            _assemblyManager = assemblyManager;
            _belleMex = belleMex;
            _selectableTransformService = selectableTransformService;
            _belleMexWrapper = belleMexWrapper;
            _colorLibrary = colorLibrary;
            _loadedFileService = loadedFileService;
            _signalBus = signalBus;
        }

        private void Start()
        {
            m_viewport = GetComponent<Viewport>();

            partToScreenVertexListMap = new Dictionary<LDrawPart, Vector2[]>();
            partToWorldVertexListMap = new Dictionary<LDrawPart, Vector3[]>();
            partToWorldBoundingLinesListMap = new Dictionary<LDrawPart, Vector3[,]>();

            // The first NGUI camera is used to turn screen positions into UI world positions for
            // the selection sprite.
            uiCamera = UICamera.list.buffer[0].GetComponent<UnityEngine.Camera>();

            // Expects child objects named ViewportCamera and AreaSelectionBox. The camera rig
            // provides the orbit control, the raycast camera and both line drawers.
            var tempGameObject = transform.Find("ViewportCamera");
            _viewportCameraRig = tempGameObject.GetComponent<ViewportCameraRig>();
            orbitControlForViewportCamera = _viewportCameraRig.OrbitControl;
            raycastCamera = _viewportCameraRig.RaycastCamera;
            popUpMenuForRightClick = GetComponent<SBPopupListRoot>();

            m_boundingBoxDraw = _viewportCameraRig.BoundingBoxDrawer;
            m_thickBoundingBoxDraw = _viewportCameraRig.ThickBoundingBoxDrawer;

            areaSelectionBox = transform.Find("AreaSelectionBox").GetComponent<UISprite>();
            areaSelectionBox.GetComponent<UISprite>().depth = -1;

            // Pick includes reference images. Locked images are a separate mask added only on
            // request. Drag collision includes locked images, and the plain Default mask is used
            // for paint strokes and flexible drags.
            _pickLayerMask = LayerMask.GetMask("Default", "Ignore Raycast", "ReferenceImage");
            _lockedLayerMask = LayerMask.GetMask("ReferenceImageLocked");
            _defaultAndIgnoreRaycastLayerMask = LayerMask.GetMask("Default", "Ignore Raycast");
            _dragCollisionLayerMask = LayerMask.GetMask("Default", "ReferenceImage", "ReferenceImageLocked");
            _defaultLayerMask = LayerMask.GetMask("Default");

            // Current is set just before the subscriptions, so it exists before any event fires.
            Current = this;

            initEventHandler();
        }

        private void OnDestroy()
        {
            UICamera.onMouseMove -= OnMouseMove;

            if (_belleMex != null)
            {
                _belleMex.onCompleteOpenModel -= HandleActiveModelChanged;
                _belleMex.onCompleteOpenModel -= OnCompleteOpenModel;
            }
            if (GameWorld.Current != null)
            {
                GameWorld.Current.onAddedPart -= OnAddPart;
                GameWorld.Current.onRemovedPart -= OnRemovePart;
            }

            CopyNPasteManager.Instance.onPasted -= OnPasteBricks;
            CopyNPasteManager.Instance.onPreparePasted -= OnPreparePasteBricks;

            SubModelEditingManager.Instance.onPostEditingSubModelChanged -= HandleActiveModelChanged;

            // Only parts with world corners are unsubscribed. A part that is still only in the
            // stale set keeps its handlers.
            foreach (LDrawPart p in partToWorldVertexListMap.Keys)
            {
                p.onModelModified -= OnLDrawPartModelModified;
                p.onHideChangedWithPrimitive -= OnPrimitiveHideStateChanged;
            }
            FlexibleBrickManager.Instance.onActivate -= HandleFlexibleBrickActivated;
            _signalBus.TryUnsubscribe<PrimitivesTransformChangedSignal>(HandlePrimitivesTransformChanged);
        }

        /// <summary>
        /// Consulted in list order by every pointer handler. The first handler that returns true
        /// consumes the event and skips all built-in behaviour.
        /// </summary>
        public readonly List<IViewportEventHandler> ViewportEventHandlers = new List<IViewportEventHandler>();
    }
}

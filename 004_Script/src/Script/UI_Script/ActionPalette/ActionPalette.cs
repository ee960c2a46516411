/*
 * A palette of mode buttons drawn next to the current selection in the active viewport. Awake
 * attaches the palette to the current viewport's panel. Start finds the cameras, wires the button
 * and signal handlers, and reads the target position from the selection. After that, each frame
 * Update moves the buttons to the target and shows only those that suit the selection, and it
 * closes the palette once nothing is selected. Each action button hands off to a tool, service or
 * dialog and then destroys the palette at once; OnDestroy drops every subscription and raises
 * OnDestroyed.
 */
using System;
using System.Collections.Generic;
using Script.FlexibleElement;
using Script.Preference;
using Script.Services;
using Script.StudioZenject.Signals.Model;
using Script.StudioZenject.Signals;
using Script.UI_Script.ActionPalette;
using Script.UI_Script.MoveTool;
using Script.UI_Script.Viewport;
using Script.UndoRedo;
using Studio.Connectivity;
using UnityEngine;
using Zenject;
using ILogger = Serilog.ILogger;
using Serilog;

namespace Script.UI_Script.ActionPalette
{
    public class ActionPalette : MonoBehaviour, IActionPaletteForReferenceImage
    {
        /// <summary>
        /// Zenject calls this [Inject] method to supply dependencies. Start, Update and the click
        /// handlers all read these fields, so it must run before Start.
        /// </summary>
        [Inject]
        public void Init(
            LockReferenceImageDialog.Factory lockReferenceImageDialogFactory,
            IReferenceImagePreferences referenceImagePreferences,
            IMoveTool.Factory translationToolFactory,
            IActionPaletteService actionPaletteService,
            IAssemblyManager assemblyManager,
            BelleMexWrapper belleMexWrapper,
            BelleMex belleMex,
            SelectionManager selectionManager,
            FlexibleBrickManager flexibleBrickManager,
            ISelectableHidingService selectableHidingService,
            SignalBus signalBus
            )
        {
            _lockReferenceImageDialogFactory = lockReferenceImageDialogFactory;
            _referenceImagePreferences = referenceImagePreferences;
            _translationToolFactory = translationToolFactory;
            _actionPaletteService = actionPaletteService;
            _assemblyManager = assemblyManager;
            _belleMexWrapper = belleMexWrapper;
            _belleMex = belleMex;
            _selectionManager = selectionManager;
            _flexibleBrickManager = flexibleBrickManager;
            _selectableHidingService = selectableHidingService;
            _signalBus = signalBus;
        }
        
        /// <summary>
        /// Raised from OnDestroy after the unsubscribes, however the palette closes: a button,
        /// Destroy(), a viewport layout change or an empty selection.
        /// </summary>
        public event Action OnDestroyed;

        /// <summary>
        /// SetParent keeps world scale by default, so local scale is reset to one afterwards.
        /// OnUpdate anchoring makes the panel follow the viewport's rect every frame.
        /// </summary>
        private void Awake()
        {
            transform.SetParent(ViewportsManager.Instance.CurrentViewport.transform);
            _uiPanel.SetAnchor(ViewportsManager.Instance.CurrentViewport.transform);
            _uiPanel.updateAnchors = UIRect.AnchorUpdate.OnUpdate;
            transform.localScale = Vector3.one;
            transform.position = ViewportsManager.Instance.CurrentViewport.transform.position;

            // Start reads this viewport's camera rig, and UpdateAnchors does nothing while it is
            // null.
            parentViewport = ViewportsManager.Instance.CurrentViewport;

            _uiPanel.UpdateAnchors();
        }

        private void UpdateAnchors()
        {
            if (parentViewport == null) return;
            // Zero absolute offsets make every panel edge sit exactly on the matching edge of the
            // anchor target.
            _uiPanel.bottomAnchor.absolute = _uiPanel.topAnchor.absolute = 0;
            _uiPanel.leftAnchor.absolute = _uiPanel.rightAnchor.absolute = 0;
            _uiPanel.UpdateAnchors();
        }

        private void updateLayout()
        {
            // Trace: a perspective camera with depth 2200 gives 2200/550 = 4, whose root 2 turns
            // the offset below into (30,-30,0). An orthographic size of 50 gives 0.5, which is
            // clamped to 1, so the offset stays at (15,-15,0) and never shrinks below that.
            var scalingFactor = _targetCamera.WorldToScreenPoint(_targetPosition).z / 550;
            if (_targetCamera.orthographic) scalingFactor = _targetCamera.orthographicSize / 100f;
            if (scalingFactor < 1) scalingFactor = 1;
            scalingFactor = Mathf.Sqrt(scalingFactor);
            if (_isDestroyed) return;
            // The target is projected with the viewport camera and placed back in world space with
            // the UI camera, so the palette root sits over the target on screen.
            var screenPosition = _targetCamera.WorldToScreenPoint(_targetPosition);
            transform.position = _uiCamera.ScreenToWorldPoint(screenPosition);
            screenPosition =
                _targetCamera.WorldToScreenPoint(_targetPosition + new Vector3(15, -15, 0) * scalingFactor);
            _manualMode_Tr.position = _uiCamera.ScreenToWorldPoint(screenPosition);
            // The flex button hangs 26 local units below the manual button.
            _flexMode_Tr.localPosition = _manualMode_Tr.localPosition + new Vector3(0, -26, 0);
            // The flex button shows only for exactly one selected part whose PartInfo is flexible,
            // and only while no flexible brick is already active.
            if (_selectionManager.SelectingCount == 1 && _flexibleBrickManager.ActiveFlexibleBrick == null &&
                _selectionManager.SelectingList[0].Model.PartInfo != null &&
                _selectionManager.SelectingList[0].Model.PartInfo.isFlexible)
            {
                _flexMode_Tr.gameObject.SetActive(true);
            }
            else
            {
                _flexMode_Tr.gameObject.SetActive(false);
            }

            // The assembly button follows the same rule for a single assembly part, hidden while
            // an assembly part is already being edited.
            if (_selectionManager.SelectingCount == 1 && _assemblyManager.EditingPart == null &&
                _selectionManager.SelectingList[0].Model.PartInfo != null &&
                _selectionManager.SelectingList[0].Model.PartInfo.isAssembly)
            {
                _assemblyMode_Tr.gameObject.SetActive(true);
            }
            else
            {
                _assemblyMode_Tr.gameObject.SetActive(false);
            }

            // Scale and lock show only when exactly one selectable is selected and no parts are.
            var scaleAndLockShouldEnable = _selectionManager.SelectingListSelectables.Count == 1 && _selectionManager.SelectingCount == 0;
            _scaleMode_Tr.gameObject.SetActive(scaleAndLockShouldEnable);
            _lockButton.gameObject.SetActive(scaleAndLockShouldEnable);

            // The sub-menu sits 24 units to the right of the manual button, on its y and z.
            _subMeuButtons_Tr.localPosition = new Vector3(_manualMode_Tr.localPosition.x + 24, _manualMode_Tr.localPosition.y, _manualMode_Tr.localPosition.z);

            // With selectables, the target is re-read every frame. With only parts,
            // _targetPosition changes only through the header-brick and transform-changed hooks.
            if (_selectionManager.SelectingListSelectables.Count > 0)
            {
                UpdateReferenceTransform();
            }
        }

        private void OnHoverSubMenuButtons(bool isHover)
        {
            if (!isHover)
            {
                _subMeuButtons_Tr.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Hovering the manual, assembly, rotate, slide or scale button opens the sub-menu and
        /// clears the tween flag. Leaving sets the flag but does not hide the sub-menu here.
        /// </summary>
        private void OnHoverManualMode(bool isHover)
        {
            if (isHover)
            {
                _subMeuButtons_Tr.gameObject.SetActive(true);
                _subMeuButtons_Tr.GetComponent<SBActiveTween>().IsSetToTween = false;
            }
            else
            {
                _subMeuButtons_Tr.GetComponent<SBActiveTween>().IsSetToTween = true;
            }
        }

        /// <summary>
        /// The manual button only closes the palette.
        /// </summary>
        private void OnClickConfirmButton()
        {
            Destroy();
        }

        private void OnClickFlexButton()
        {
            // Uses the first selected part, which is the only one when the flex button is visible.
            _belleMexWrapper.ActivateFlexibleBrick(_selectionManager.SelectingList[0], true);
            Destroy();
        }

        private void OnClickAssemblyButton()
        {
            _belleMexWrapper.EditAssemblyBrick(_selectionManager.SelectingList[0], true);
            Destroy();
        }

        /// <summary>
        /// If any parts are selected and the service reports them rotatable, the selectables are
        /// dropped from the selection and the part rotation tool opens with the connectivities.
        /// Otherwise the first selectable gets its own rotation tool. Every branch closes the
        /// palette.
        /// </summary>
        private void OnClickRotationMode(bool force = false)
        {
            if (_selectionManager.SelectingCount > 0 && _actionPaletteService.AreSelectedBricksRotatable(
                    out ICollection<IConnectivity> rotatableConnectivities, out var shouldOnlyShowSnappedConnectivities))
            {
                _selectionManager.ClearSelectionOnlySelectables();
                _actionPaletteService.ShowRotationTool(true, rotatableConnectivities, shouldOnlyShowSnappedConnectivities);
                Destroy();
            }
            else if (_selectionManager.SelectingListSelectables.Count > 0)
            {
                _actionPaletteService.ShowRotationToolSelectable(_selectionManager.SelectingListSelectables[0]);
                Destroy();
            }
            else
            {
                Destroy();
            }
        }

        private void OnClickSlidingMode(bool force = false)
        {
            // In NGUI, currentTouchID -1 is the left mouse button, so clicks with other buttons
            // are ignored unless forced.
            if (!force && UICamera.currentTouchID != -1) return;

            _translationToolFactory.Create();
            Destroy();
        }

        private void OnClickScaleMode(bool force = false)
        {
            if (!force && UICamera.currentTouchID != -1) return;

            // With no selectable the palette stays open.
            if (_selectionManager.SelectingListSelectables.Count > 0)
            {
                ScaleTool.Instance.TargetObject = _selectionManager.SelectingListSelectables[0];
                Destroy();
            }
        }

        private void OnClickLockButton()
        {
            // Depending on the preference, the whole selectable list goes either to an explanation
            // dialog or straight to locking as a new undo action. The palette closes in both
            // cases.
            if (_referenceImagePreferences.ShowLockExplanation.Value)
            {
                _lockReferenceImageDialogFactory.Create(_selectionManager.SelectingListSelectables);
            }
            else
            {
                _selectableHidingService.SetSelectablesLocked(_selectionManager.SelectingListSelectables, true, UndoType.NewAction);
            }
            Destroy();
        }

        private void UpdateChildGameObjectState()
        {
            _subMeuButtons_Tr.gameObject.SetActive(false);
        }

        /// <summary>
        /// Solves t = -n·(from-origin) / n·(to-from) and returns from + t·line. Example: origin
        /// (0,0,0), normal (0,1,0), from (0,2,0), to (0,-2,0) gives t = -2/-4 = 0.5, so (0,0,0). A
        /// near-parallel line or a negative t returns lineTo, and t above 1 is not clamped.
        /// </summary>
        private Vector3 lineToPlaneIntersection(Vector3 pOrigin, Vector3 pn, Vector3 lineFrom, Vector3 lineTo)
        {
            var line = lineTo - lineFrom;
            var tmp = lineFrom - pOrigin;
            var dot = Vector3.Dot(pn, line);
            var lineFactor = -Vector3.Dot(pn, tmp);
            if (Mathf.Abs(dot) < 0.0001f)
            {
                return lineTo;
            }

            var result = lineFactor / dot;
            if (result < 0f) return lineTo;
            return lineFrom + result * line;
        }

        /// <summary>
        /// The first selectable's position comes first. Otherwise the header brick's centre is
        /// mapped through the sub-model parent matrix. Rotation is always identity, and false
        /// leaves position at its default.
        /// </summary>
        private bool GetReferenceTransform(out Vector3 position, out Quaternion rotation)
        {
            rotation = Quaternion.identity;
            LDrawPart part;

            if (_selectionManager.SelectingListSelectables.Count > 0)
            {
                var selectable = _selectionManager.SelectingListSelectables[0];
                position = selectable.Position;
                return true;
            }
            else if ((part = _selectionManager.HeaderBrick) != null)
            {
                position = SubModelEditingManager.Instance.ParentCombinedTransformMatrix.MultiplyPoint3x4(part.getCenter());
                return true;
            }

            position = default;
            return false;
        }

        /// <summary>
        /// Casts a ray from the mouse against the "ActionPalette" layer only. With no camera or no
        /// hit, it returns null and a zero point.
        /// </summary>
        private Transform hittest(out Vector3 hitPoint)
        {
            if (_targetCamera == null)
            {
                hitPoint = Vector3.zero;
                return null;
            }

            var ray = _targetCamera.ScreenPointToRay(Input.mousePosition);
            if (UnityEngine.Physics.Raycast(ray, out var hit, Mathf.Infinity, 1 << LayerMask.NameToLayer("ActionPalette")))
            {
                var hitObj = hit.collider.transform;
                hitPoint = hit.point;
                return hitObj;
            }

            hitPoint = Vector3.zero;
            return null;
        }

        /// <summary>
        /// The plane faces along the camera's forward axis through (0,0,z). The raycast result is
        /// ignored, so when Unity reports no hit, the point comes from whatever distance it wrote.
        /// </summary>
        private Vector3 getWorldPositionOnPlane(Vector3 screenPosition, float z)
        {
            var ray = _targetCamera.ScreenPointToRay(screenPosition);
            var xy = new Plane(_targetCamera.transform.forward, new Vector3(0, 0, z));
            xy.Raycast(ray, out var distance);
            return ray.GetPoint(distance);
        }

        private void UpdateReferenceTransform()
        {
            GetReferenceTransform(out _targetPosition, out var _);
        }

        public bool OnDoubleClick()
        {
            return false;
        }
        
        /// <summary>
        /// Any viewport layout change closes the palette.
        /// </summary>
        private void HandleViewportChanged()
        {
            //exit sub model mode or whatever view like screenshot
            Destroy(gameObject);
        }
        
        /// <summary>
        /// The rotate and slide buttons are found by child name under the sub-menu, so renaming
        /// those children makes Find return null here.
        /// </summary>
        private void InitEventListener()
        {
            _manualMode_Tr.GetComponent<UIEventListener>().onHover += (obj, isOver) => { OnHoverManualMode(isOver); };
            _manualMode_Tr.GetComponent<UIEventListener>().onClick += (obj) => { OnClickConfirmButton(); };
            _flexMode_Tr.GetComponent<UIEventListener>().onClick += (obj) => { OnClickFlexButton(); };
            _assemblyMode_Tr.GetComponent<UIEventListener>().onClick += (obj) => { OnClickAssemblyButton(); };
            _assemblyMode_Tr.GetComponent<UIEventListener>().onHover += (obj, isOver) => { OnHoverManualMode(isOver); };

            _subMeuButtons_Tr.Find("RotateModeButton").GetComponent<UIEventListener>().onHover += (obj, isOver) =>
            {
                OnHoverManualMode(isOver);
            };
            _subMeuButtons_Tr.Find("RotateModeButton").GetComponent<UIEventListener>().onClick += (obj) =>
            {
                OnClickRotationMode();
            };

            _subMeuButtons_Tr.Find("SlideModeButton").GetComponent<UIEventListener>().onHover += (obj, isOver) =>
            {
                OnHoverManualMode(isOver);
            };
            _subMeuButtons_Tr.Find("SlideModeButton").GetComponent<UIEventListener>().onClick += (obj) =>
            {
                OnClickSlidingMode();
            };

            _scaleMode_Tr.GetComponent<UIEventListener>().onHover += (obj, isOver) =>
            {
                OnHoverManualMode(isOver);
            };
            _scaleMode_Tr.GetComponent<UIEventListener>().onClick += (obj) =>
            {
                OnClickScaleMode();
            };

            _lockButton.GetComponent<UIEventListener>().onClick += (obj) =>
            {
                OnClickLockButton();
            };

            // Parts have no per-frame refresh, so these two hooks keep _targetPosition current for
            // them. OnDestroy removes both.
            _selectionManager.onChangeHeaderBrick += UpdateReferenceTransform;

            _signalBus.Subscribe<ViewportLayoutChangedSignal>(HandleViewportChanged);
            _signalBus.Subscribe<PrimitivesTransformChangedSignal>(UpdateReferenceTransform);
        }

        private void GetChildComponents()
        {
            // The UI camera is the first NGUI UICamera registered. The raycast camera comes from
            // the viewport stored in Awake, and updateLayout needs both.
            _uiCamera = UICamera.list.buffer[0].GetComponent<Camera>();
            _targetCamera = parentViewport.ViewportCameraRig.RaycastCamera;
        }

        /// <summary>
        /// Cameras are resolved before anything that lays out. With an empty selection the error is
        /// logged, the layout still runs, and Update destroys the palette on the next frame.
        /// </summary>
        private void Start()
        {
            GetChildComponents();
            InitEventListener();
            UpdateChildGameObjectState();
            UpdateAnchors();
            if (!GetReferenceTransform(out _targetPosition, out var _))
            {
                Debug.LogError("ActionPalette created without anything selected.");
            }
            updateLayout();
        }

        private void Update()
        {
            if (_isDestroyed) return;
            // Closes the palette once neither parts nor selectables remain selected.
            if (_selectionManager.SelectingCount == 0 && _selectionManager.SelectingListSelectables.Count == 0)
            {
                Destroy(gameObject);
                return;
            }

            updateLayout();
        }

        /// <summary>
        /// TryUnsubscribe does not fail when the subscription never happened, for example if the
        /// palette is destroyed before Start. _isDestroyed stops later updates from touching the
        /// destroyed object.
        /// </summary>
        private void OnDestroy()
        {
            MouseCursorManager.Current.UpdateState(MouseCursorManager.MouseState.Normal);
            _selectionManager.onChangeHeaderBrick -= UpdateReferenceTransform;
            _signalBus.TryUnsubscribe<ViewportLayoutChangedSignal>(HandleViewportChanged);
            _signalBus.TryUnsubscribe<PrimitivesTransformChangedSignal>(UpdateReferenceTransform);
            _isDestroyed = true;
            OnDestroyed?.Invoke();
        }

        /// <summary>
        /// DestroyImmediate runs OnDestroy before the calling click handler returns, so each
        /// handler calls this as its last step.
        /// </summary>
        public void Destroy()
        {
            DestroyImmediate(transform.gameObject);
        }

        private IActionPaletteService _actionPaletteService;
        private IAssemblyManager _assemblyManager;
        private BelleMex _belleMex;
        private BelleMexWrapper _belleMexWrapper;
        [SerializeField]
        private Transform _assemblyMode_Tr;
        /// <summary>
        /// Set in OnDestroy and checked by Update and updateLayout.
        /// </summary>
        private bool _isDestroyed;

        private LockReferenceImageDialog.Factory _lockReferenceImageDialogFactory;
        [SerializeField]
        private UISprite _lockButton;
        private IMoveTool.Factory _translationToolFactory;
        [SerializeField]
        private Transform _manualMode_Tr;
        private IReferenceImagePreferences _referenceImagePreferences;
        [SerializeField]
        private Transform _scaleMode_Tr;
        private ISelectableHidingService _selectableHidingService;
        private SelectionManager _selectionManager;
        private SignalBus _signalBus;
        [SerializeField]
        private Transform _subMeuButtons_Tr;
        private Camera _targetCamera;
        /// <summary>
        /// The world point the palette follows, written by GetReferenceTransform.
        /// </summary>
        private Vector3 _targetPosition;
        private Camera _uiCamera;
        [SerializeField]
        private UIPanel _uiPanel;
        private bool isInitialized;
        private FlexibleBrickManager _flexibleBrickManager;
        [SerializeField]
        private Transform _flexMode_Tr;
        private Viewport.Viewport parentViewport;
    }
}

/*
 * Drives an on-screen rotation gizmo that turns the selected bricks around the pose of one
 * connectivity point. Zenject calls Init first; it stores the services and builds the gizmo's
 * control hierarchy from a prefab. Awake and Start then use those fields, and Start registers the
 * tool as an event handler of the current viewport. The viewport forwards press, drag, click and
 * mouse-move events, which move a three-state machine (None, StandByRotation, OnRotation). That
 * state decides which child objects are shown and how mouse angles, clicks, keys or typed degrees
 * become calls to _belleMexWrapper.rotateBricks. Update re-lays out the gizmo every frame and
 * destroys the tool once nothing is selected. OnDestroy commits any pending typed rotation and
 * releases the separate control hierarchy, subscriptions and cloned materials.
 */
using System;
using System.Collections.Generic;
using Infohazard.Core;
using Script;
using Script.Preference.Framework;
using Script.Services;
using Script.StudioZenject.Signals;
using Script.StudioZenject.Signals.Model;
using Script.UI_Script.Viewport;
using Studio.Common;
using Studio.Connectivity;
using UnityEngine;
using Zenject;

namespace Script.UI_Script.RotationTool
{
    /// <summary>
    /// Gizmo behaviour for one target connectivity. It keeps parallel lists of arrow roots and axis
    /// rotations, and a map from every arrow collider to its axis, so any hit can be turned back
    /// into an axis index and a material.
    /// </summary>
    public class RotationTool : MonoBehaviour, IRotationTool, IViewportEventHandler
    {
        /// <summary>
        /// Multiplier that pushes the current-degree bar along its own forward axis. The offset is
        /// localScale.z times 5, so with the default z of 2.1 and a zoom of 1 the bar's centre sits
        /// 10.5 units from the target.
        /// </summary>
        private const int k_DegreeBarLength = 5;
        /// <summary>
        /// Arrow distance from the target, passed to every
        /// RotationToolUtility.RepositionRotationArrows call together with the zoom factor.
        /// </summary>
        private const float k_ArrowDistance = 25;

        private Script.Preference.IAppearancePreferences _appearancePreferences;
        /// <summary>
        /// Set once BlinkArrows has replaced the three serialized arrow materials with runtime
        /// copies. OnDestroy destroys those copies only when this is true, so the shared assets
        /// themselves are never destroyed.
        /// </summary>
        private bool _areMaterialsCloned;

        [SerializeField] private GameObject _assemblyButton_Go;
        /// <summary>
        /// Parts connected to the target that rotate along with it in hinge mode. Parts already
        /// selected are stripped out, so deselecting this list later never removes the user's own
        /// selection.
        /// </summary>
        private List<LDrawPart> _cachedConnectedPartsListForRotation = new List<LDrawPart>();

        private BelleMex _belleMex;
        private BelleMexWrapper _belleMexWrapper;

        private Transform _centerCube_Tr;
        [SerializeField] private Material _centerCubeDefaultMaterial;
        [SerializeField] private Material _centerCubeHoverMaterial;

        private Transform _circle_Tr;
        private Transform _innerCircle_Tr;
        [SerializeField] private Material _circleDefaultMaterial;
        [SerializeField] private Material _circleHoverMaterial;

        private MeshRenderer _circleMeshRenderer;

        [SerializeField] private CollisionPreventerRotation _collisionPreventerRotation;
        private Transform _currentDegreeBar_Tr;

        [SerializeField] private Transform _degreeInputField_Tr;
        [SerializeField] private Material _degreePointDefaultMaterial;
        /// <summary>
        /// Snapped angle already applied in the current drag, measured from the drag's start. Each
        /// new drag step rotates only by the difference from this value.
        /// </summary>
        private float _draggingDegree;
        private Transform _draggingRegionForRotation_Tr;

        private Transform _draggingRegionForRotation5_Tr;

        private Transform _draggingRegionForRotation45_Tr;

        /// <summary>
        /// Base scales for the gizmo pieces. Reposition and RepositionRotationGuide multiply them
        /// by the zoom factor from UpdateLayout, so the gizmo keeps roughly the same on-screen
        /// size.
        /// </summary>
        private readonly Vector3 _defaultCenterCubeScale = new Vector3(4, 4, 4);
        private readonly Vector3 _defaultCircleScale = new Vector3(5, 5, 5);
        private readonly Vector3 _defaultCurrentDegreeBarScale = new Vector3(0.1f, 0.5f, 2.1f);
        private readonly Vector3 _defaultRotateArrowScale = new Vector3(1.25f, 1.25f, 1.25f);
        [SerializeField] private GameObject _flexibleButton_Go;

        [SerializeField] private GameObject _hingeButton_Go;
        /// <summary>
        /// World point where the press ray hit the gizmo. CalculateDegreePointPosition measures
        /// drag angles from this point.
        /// </summary>
        private Vector3 _hitPoint;
        private Transform _hitTransform;
        /// <summary>
        /// Target rotation captured at press time. While dragging, the guide circle keeps this
        /// orientation so it does not spin along with the bricks.
        /// </summary>
        private Quaternion _initialRotation;
        [SerializeField] private Material _innerCircleDefaultMaterial;
        [SerializeField] private Material _innerCircleHoverMaterial;

        private MeshRenderer _innerCircleMeshRenderer;

        private bool _isBlinkingArrows;

        /// <summary>
        /// Maps each arrow's collider transform to its axis. UpdateRotationArrowMaterial uses it to
        /// pick the per-axis material.
        /// </summary>
        private Dictionary<Transform, IRotationTool.RotationArrowAxisT> _rotationArrowAxisDic =
            new Dictionary<Transform, IRotationTool.RotationArrowAxisT>();

        private Script.UI_Script.Viewport.Viewport _parentViewport;
        private Preferences _preferences;
        private Transform _prevHoveredTransform;
        /// <summary>
        /// Sum of the offsets reported by the collision preventer's recover callback, kept in
        /// (-180, 180]. It is added to every raw drag angle.
        /// </summary>
        private float _recoverOffset;
        [SerializeField] private Material _rotateArrowHoverMaterial;
        [SerializeField] private Color _rotateArrowXBlinkColor;
        private Color _rotateArrowXDefaultColor;

        [SerializeField]
        private Material _rotateArrowXDefaultMaterial;

        [SerializeField] private Color _rotateArrowYBlinkColor;
        private Color _rotateArrowYDefaultColor;

        [SerializeField]
        private Material _rotateArrowYDefaultMaterial;

        [SerializeField] private Color _rotateArrowZBlinkColor;
        private Color _rotateArrowZDefaultColor;

        [SerializeField]
        private Material _rotateArrowZDefaultMaterial;

        [SerializeField] private GameObject _rotationArrowPrefab;
        /// <summary>
        /// Snap step in degrees for drag rotation. OnMouseMove sets it from the hovered region: 1,
        /// 5 or 90, and 0.1 when none is hovered.
        /// </summary>
        private float _rotationUnitForDragging = 1;

        /// <summary>
        /// Index of the active axis. It is valid for both rotate_TrList and
        /// rotationAxisQuaternionList, because AddRotationAxis always appends to both together.
        /// </summary>
        private int _rotationAxisIndex;
        private UIInput _rotationDegreeInput;

        private UILabel _rotationDegreeLabel;

        /// <summary>
        /// Every MeshCollider transform under every arrow. Hit results are checked against this
        /// list to tell arrow hits from other gizmo parts.
        /// </summary>
        private List<Transform> rotate_ChildTrList = new List<Transform>();
        /// <summary>
        /// Arrow root transforms. Entry i belongs to rotationAxisQuaternionList entry i.
        /// </summary>
        public List<Transform> rotate_TrList = new List<Transform>();
        /// <summary>
        /// Rotation that turns a Y-up arrow onto each axis. Entry 0 is the axis used by keyboard
        /// rotation outside OnRotation.
        /// </summary>
        public List<Quaternion> rotationAxisQuaternionList = new List<Quaternion>();

        [SerializeField] private GameObject _rotationToolControlPrefab;
        private Transform _rotationToolControlTr;
        private SelectionManager _selectionManager;
        private SignalBus _signalBus;
        private IConnectivity _targetConn;

        private Vector3 _targetPosition;

        // Cached transform properities
        private Quaternion _targetRotation;
        private ITooltipService _tooltipService;
        private float _tooltipTime;
        private Camera _uiCamera;
        private Camera _worldCamera;

        /// <summary>
        /// Step for a click on a CW or CCW arrow: 45 degrees while Shift is held, otherwise 90.
        /// </summary>
        private static int RotationDegreeOnClick
        {
            get { return KeyboardShortCutManager.IsShift ? 45 : 90; }
        }

        /// <summary>
        /// Extra arrow scale of 1.6 when the large-gizmo appearance preference is on, otherwise
        /// 1.0.
        /// </summary>
        private float GizmoScaleValue
        {
            get { return _appearancePreferences.UseLargeGizmo.Value ? 1.6f : 1.0f; }
        }

        /// <summary>
        /// Starts true so the first call to UpdateCachedSelectedPartsListForRotation fills the
        /// cache. It is set true again on every primitives-transform change.
        /// </summary>
        private bool IsCachedConnectedPartsListForRotationDirty { get; set; } = true;
        /// <summary>
        /// Set after a typed degree has rotated the bricks. ConfirmUpdateTargetBricks commits the
        /// change and clears it, either on the next state refresh or on destroy.
        /// </summary>
        private bool IsDegreeModified { get; set; }

        /// <summary>
        /// Setting the target adds another Y-axis arrow each time it is assigned. It then
        /// recomputes the gizmo pose and the center cube's collider state from the new
        /// connectivity.
        /// </summary>
        public IConnectivity TargetConn
        {
            get { return _targetConn; }
            set
            {
                _targetConn = value;

                AddRotationAxis(Quaternion.identity, IRotationTool.RotationArrowAxisT.Y);
                UpdateTargetPositionNRotation();
                UpdateCenterCubeState();
            }
        }

        /// <summary>
        /// Parent of the target connectivity as an LDrawPart. The as-cast gives null when the
        /// parent is some other transformable.
        /// </summary>
        private LDrawPart TargetConnParentPart
        {
            get { return _targetConn.ParentTransformable as LDrawPart; }
        }

        /// <summary>
        /// Static, so it is shared by every RotationTool instance. It is true from a press that hit
        /// the gizmo until the release or the drag end.
        /// </summary>
        public static bool IsOnDragging { get; private set; }

        private RotationToolStateT State { get; set; }
        public bool IsForHingeTool { get; set; }
        public bool ShowPoseOfFlexToolOnNoneState { get; set; }

        public float ArrowScaleFactor { get; set; } = 1f;

        public bool IsUsingGlobalRotation { get; set; }

        public event Action<IRotationTool> OnDestroyed;
        public event Action<IRotationTool> OnShowController;

        /// <summary>
        /// Raised by ShowController when the tool leaves a non-None state, just before the tool
        /// destroys itself.
        /// </summary>
        public static event System.Action Confirmed;
        public static event System.Action<RotationTool> Instantiated;

        /// <summary>
        /// Depends on _centerCube_Tr, which InitChildComponents sets from Init, so injection must
        /// have run before this. The center cube is shown only for the hinge tool.
        /// </summary>
        private void Awake()
        {
            transform.localScale = Vector3.one;
            transform.position = ViewportsManager.Instance.CurrentViewport.transform.position;

            _centerCube_Tr.gameObject.SetActive(IsForHingeTool);
        }

        /// <summary>
        /// Maps an axis name to the rotation that turns the Y-up arrow prefab onto that axis. X
        /// uses 90 degrees about Z, and Z uses Euler(90, 180, 0).
        /// </summary>
        public void AddRotationAxis(IRotationTool.RotationArrowAxisT axisT = IRotationTool.RotationArrowAxisT.Y)
        {
            Quaternion quat = axisT switch
            {
                IRotationTool.RotationArrowAxisT.Y => Quaternion.identity,
                IRotationTool.RotationArrowAxisT.X => Quaternion.Euler(0, 0, 90),
                IRotationTool.RotationArrowAxisT.Z => Quaternion.Euler(90, 180, 0)
            };

            AddRotationAxis(quat, axisT);
        }

        /// <summary>
        /// Does nothing if the arrows are already blinking. The first call records the default
        /// colours and clones the three materials, so UpdateColorBlink changes copies and not the
        /// shared assets. Every arrow is then given its material again so it uses the clone.
        /// </summary>
        public void BlinkArrows()
        {
            if (_isBlinkingArrows)
            {
                return;
            }

            if (!_areMaterialsCloned)
            {
                _rotateArrowXDefaultColor = _rotateArrowXDefaultMaterial.color;
                _rotateArrowYDefaultColor = _rotateArrowYDefaultMaterial.color;
                _rotateArrowZDefaultColor = _rotateArrowZDefaultMaterial.color;

                _rotateArrowXDefaultMaterial = Instantiate(_rotateArrowXDefaultMaterial);
                _rotateArrowYDefaultMaterial = Instantiate(_rotateArrowYDefaultMaterial);
                _rotateArrowZDefaultMaterial = Instantiate(_rotateArrowZDefaultMaterial);

                _areMaterialsCloned = true;
            }

            foreach (var rotationAxis in _rotationArrowAxisDic)
                UpdateRotationArrowMaterial(rotationAxis.Key);

            _isBlinkingArrows = true;
        }

        /// <summary>
        /// Appends the axis rotation and a new arrow instance in the same call, which keeps the two
        /// lists index-aligned. Every MeshCollider under the arrow is registered as clickable and
        /// tagged with the axis. The arrow is parented under the separate control root, so HitTest
        /// can find it.
        /// </summary>
        private void AddRotationAxis(Quaternion quat,
            IRotationTool.RotationArrowAxisT axisT = IRotationTool.RotationArrowAxisT.Y)
        {
            rotationAxisQuaternionList.Add(quat);

            Transform newRotationTr = Instantiate(_rotationArrowPrefab).transform;
            newRotationTr.SetParent(_rotationToolControlTr);
            rotate_TrList.Add(newRotationTr);

            foreach (var col in newRotationTr.GetComponentsInChildren<MeshCollider>())
            {
                var tr = col.transform;
                rotate_ChildTrList.Add(tr);
                _rotationArrowAxisDic[tr] = axisT;

                UpdateRotationArrowMaterial(tr);
            }
        }

        /// <summary>
        /// The center cube (the local/global toggle) can be clicked only for Outer_No_Snap
        /// connectivities. A null TargetConn yields false, which disables it.
        /// </summary>
        private void UpdateCenterCubeState()
        {
            _centerCube_Tr.GetComponent<Collider>().enabled = TargetConn?.ConnectivityType == ConnectivityType.Outer_No_Snap;
        }

        /// <summary>
        /// The hover material takes priority. Otherwise the per-axis material is used, and
        /// transforms missing from the map fall back to the Y material.
        /// </summary>
        private void UpdateRotationArrowMaterial(Transform rotationAxisTransform, bool isHover = false)
        {
            var material = isHover
                ? _rotateArrowHoverMaterial
                : _rotationArrowAxisDic.GetValueOrDefault(rotationAxisTransform, IRotationTool.RotationArrowAxisT.Y) switch
                {
                    IRotationTool.RotationArrowAxisT.X => _rotateArrowXDefaultMaterial,
                    IRotationTool.RotationArrowAxisT.Y => _rotateArrowYDefaultMaterial,
                    IRotationTool.RotationArrowAxisT.Z => _rotateArrowZDefaultMaterial
                };

            rotationAxisTransform.GetComponent<MeshRenderer>().material = material;
        }

        /// <summary>
        /// Places the center cube and the dragging region at the target, scaled by the zoom. The
        /// hinge, assembly and flexible buttons are placed by projecting world points through the
        /// world camera into UI-camera space, with z forced to 0 so they stay on the UI plane. The
        /// assembly and flexible buttons share one spot: bounds vertex 3 of the parent part, moved
        /// into the current submodel space.
        /// </summary>
        private void Reposition(float zoomDistance)
        {
            _centerCube_Tr.localScale = _defaultCenterCubeScale * zoomDistance;
            _centerCube_Tr.position = _targetPosition;
            _centerCube_Tr.localRotation = _targetRotation;

            _draggingRegionForRotation_Tr.position = _targetPosition;
            _draggingRegionForRotation_Tr.localScale = _defaultCircleScale * zoomDistance;

            var hingeButtonPos = _uiCamera.ScreenToWorldPoint(_worldCamera.WorldToScreenPoint(_targetPosition));
            hingeButtonPos.z = 0;
            _hingeButton_Go.transform.position = hingeButtonPos;

            var assemblyButtonPos =
                SubModelEditingManager.Instance.ParentCombinedTransformMatrix.MultiplyPoint3x4(
                    TargetConnParentPart.getBoundsVertices()[3]);
            var assemblyButtonScreenPos = _uiCamera.ScreenToWorldPoint(_worldCamera.WorldToScreenPoint(assemblyButtonPos));
            assemblyButtonScreenPos.z = 0;
            _assemblyButton_Go.transform.position = assemblyButtonScreenPos;
            _flexibleButton_Go.transform.position = assemblyButtonScreenPos;

            RotationToolUtility.RepositionRotationArrows(rotate_TrList, rotationAxisQuaternionList,
                k_ArrowDistance, _defaultRotateArrowScale * ArrowScaleFactor * GizmoScaleValue, zoomDistance, _targetPosition,
                _targetRotation);
        }

        /// <summary>
        /// Orients the guide for the active axis. The circle turns by that axis and by 90 degrees
        /// about Y, starting from the press-time rotation while dragging. The degree bar always
        /// uses the live _targetRotation, so during a drag the bar sweeps around a fixed circle and
        /// shows the current angle.
        /// </summary>
        private void RepositionRotationGuide(float zoomDistance)
        {
            _circle_Tr.position = _targetPosition;
            _circle_Tr.localScale = _defaultCircleScale * zoomDistance;

            _draggingRegionForRotation_Tr.position = _targetPosition;
            _draggingRegionForRotation_Tr.localScale = _defaultCircleScale * zoomDistance;

            var rotation = IsOnDragging ? _initialRotation : _targetRotation;

            _currentDegreeBar_Tr.localScale = _defaultCurrentDegreeBarScale * zoomDistance;
            if (State == RotationToolStateT.OnRotation)
            {
                _circle_Tr.localRotation =
                    rotation * rotationAxisQuaternionList[_rotationAxisIndex] * Quaternion.Euler(Vector3.up * 90);
                _currentDegreeBar_Tr.localRotation = _targetRotation * rotationAxisQuaternionList[_rotationAxisIndex] *
                                                     Quaternion.Euler(Vector3.up * -90);
                // Offsets the bar's centre along its own forward axis by scale.z times
                // k_DegreeBarLength, so its inner end sits near the pivot.
                _currentDegreeBar_Tr.position = _targetPosition +
                                                _currentDegreeBar_Tr.localRotation * Vector3.forward *
                                                (_currentDegreeBar_Tr.localScale.z * k_DegreeBarLength);
            }

            // Copies the circle's rotation so the drag hit areas stay in the circle's plane,
            // including in the None and StandBy states where the circle keeps its last rotation.
            _draggingRegionForRotation_Tr.localRotation = _circle_Tr.localRotation;

            RotationToolUtility.RepositionRotationArrows(rotate_TrList, rotationAxisQuaternionList, k_ArrowDistance,
                _defaultRotateArrowScale * GizmoScaleValue, zoomDistance, _targetPosition, _targetRotation);
        }

        /// <summary>
        /// Zoom factor from the target's depth. It is screen-space z divided by 550, or
        /// orthographicSize divided by 100 for an orthographic camera, clamped to at least 1 and
        /// then square-rooted. For example, a depth of 2200 gives 4, then 2, so the gizmo is drawn
        /// twice as large. A depth of 300 gives 0.55, which is clamped to 1.
        /// </summary>
        private void UpdateLayout()
        {
            var distanceToCamera = _worldCamera.WorldToScreenPoint(_targetPosition).z / 550;
            if (_worldCamera.orthographic) distanceToCamera = _worldCamera.orthographicSize / 100;
            if (distanceToCamera < 1) distanceToCamera = 1;
            distanceToCamera = Mathf.Sqrt(distanceToCamera);
            if (_worldCamera != null)
            {
                Reposition(distanceToCamera);
                if (State == RotationToolStateT.OnRotation)
                {
                    RepositionRotationGuide(distanceToCamera);
                    RotationToolUtility.RepositionRotationArrows(rotate_TrList, rotationAxisQuaternionList,
                        k_ArrowDistance, _defaultRotateArrowScale * GizmoScaleValue, distanceToCamera, _targetPosition,
                        _targetRotation);
                }
            }
        }

        /// <summary>
        /// Shows the current angle with two decimals and a backtick as the degree mark. The field
        /// is not overwritten while the user has it selected, so typing is not replaced every
        /// frame.
        /// </summary>
        private void UpdateRotationDegreeText()
        {
            var rotationDegree = CalculateAngleOfRotationOnCurrentAxis();
            if (!_rotationDegreeInput.isSelected)
            {
                _rotationDegreeInput.text = $"{rotationDegree:f2}`";
            }
        }

        /// <summary>
        /// Measures the target's twist about the active axis. The axis is the arrow rotation
        /// applied to up, and the zero direction is the same rotation applied to forward. Both are
        /// taken to world space by the parent rotation. The local zero is swung so the local axis
        /// lines up with the world axis, and the rotation from that swung zero to the world zero is
        /// the twist about the axis.
        /// </summary>
        private float CalculateAngleOfRotationOnCurrentAxis()
        {
            var parentTransformMatrix = TargetConn.ParentTransformable.TransformMatrix;
            var axisTransformMatrix = ((IPhysics)TargetConn).TransformMatrix;
            var unrotatedRotationAxis = rotationAxisQuaternionList[_rotationAxisIndex];
            var rotatedRotationAxis = axisTransformMatrix.rotation * unrotatedRotationAxis;

            // The arrow's up direction is the rotation axis, and its forward direction is the
            // zero-degree reference used below.
            var localAxis = rotatedRotationAxis * Vector3.up;
            var worldAxis = parentTransformMatrix.rotation * localAxis;

            var localZero = rotatedRotationAxis * Vector3.forward;
            var worldZero = parentTransformMatrix.rotation * localZero;
            var k = Quaternion.FromToRotation(Quaternion.FromToRotation(localAxis, worldAxis) * localZero, worldZero);
            k.ToAngleAxis(out var rotationDegree, out var rotationAxis);

            // Inverse the angle if axis and rotationAxis have different sign
            // Normally there are two possible results because the rotation axis can be opposite of original axis.
            // It depends on which order of Quaternion.FromToRotation is used.
            if (Vector3.Dot(rotationAxis, worldAxis) < 0)
            {
                rotationDegree *= -1;
            }

            // The sign-corrected angle is brought into MathUtility.NormalizeAngle's range before
            // it is shown or compared.
            rotationDegree = MathUtility.NormalizeAngle(rotationDegree);

            return rotationDegree;
        }

        /// <summary>
        /// Refreshes the visible child objects for State. It first hides the tooltip and commits
        /// any typed rotation that is still pending, so a typed change is committed before the
        /// gizmo leaves or enters rotation.
        /// </summary>
        private void UpdateChildGameObjectState()
        {
            _tooltipService.HideTooltip();

            if (IsDegreeModified)
            {
                ConfirmUpdateTargetBricks();
            }

            switch (State)
            {
                case RotationToolStateT.None:
                    _centerCube_Tr.gameObject.SetActive(false);
                    _hingeButton_Go.SetActive(true);
                    // In None, the assembly and flexible buttons appear only when the caller asked
                    // for them and exactly one part is selected. They are never shown for a
                    // multi-selection.
                    var isAssemblySelected = ShowPoseOfFlexToolOnNoneState &&
                                             _selectionManager.SelectingCount == 1 &&
                                             TargetConnParentPart.Model.IsAssembly;
                    var isFlexibleSelected = ShowPoseOfFlexToolOnNoneState &&
                                             _selectionManager.SelectingCount == 1 &&
                                             TargetConnParentPart.Model.IsFlexibleBrick;
                    _assemblyButton_Go.SetActive(isAssemblySelected);
                    _flexibleButton_Go.SetActive(isFlexibleSelected);
                    _degreeInputField_Tr.gameObject.SetActive(false);
                    _circle_Tr.gameObject.SetActive(false);
                    _currentDegreeBar_Tr.gameObject.SetActive(false);
                    _draggingRegionForRotation_Tr.gameObject.SetActive(false);
                    _draggingRegionForRotation5_Tr.gameObject.SetActive(false);
                    _draggingRegionForRotation45_Tr.gameObject.SetActive(false);

                    foreach (var r in rotate_TrList)
                        r.gameObject.SetActive(false);

                    break;
                // StandBy shows the center cube and all arrows. The assembly and flexible
                // shortcuts are offered again for a single selected assembly or flexible brick.
                case RotationToolStateT.StandByRotation:
                    _centerCube_Tr.gameObject.SetActive(true);
                    _hingeButton_Go.SetActive(false);
                    _assemblyButton_Go.SetActive(TargetConnParentPart.Model.IsAssembly && _selectionManager.SelectingCount == 1);
                    _flexibleButton_Go.SetActive(TargetConnParentPart.Model.IsFlexibleBrick && _selectionManager.SelectingCount == 1);
                    _degreeInputField_Tr.gameObject.SetActive(false);
                    _circle_Tr.gameObject.SetActive(false);
                    _currentDegreeBar_Tr.gameObject.SetActive(false);
                    _draggingRegionForRotation_Tr.gameObject.SetActive(false);
                    _draggingRegionForRotation5_Tr.gameObject.SetActive(false);
                    _draggingRegionForRotation45_Tr.gameObject.SetActive(false);

                    foreach (var r in rotate_TrList)
                        r.gameObject.SetActive(true);

                    break;
                case RotationToolStateT.OnRotation:
                    // The hinge tool adds the connected parts to the selection before the guide is
                    // shown, so they turn with the target during the drag.
                    SelectConnectedPartsForRotation();

                    _centerCube_Tr.gameObject.SetActive(false);
                    _hingeButton_Go.SetActive(false);
                    _assemblyButton_Go.SetActive(false);
                    _flexibleButton_Go.SetActive(false);
                    _degreeInputField_Tr.gameObject.SetActive(true);
                    _circle_Tr.gameObject.SetActive(true);
                    _currentDegreeBar_Tr.gameObject.SetActive(true);
                    _draggingRegionForRotation_Tr.gameObject.SetActive(true);
                    _draggingRegionForRotation5_Tr.gameObject.SetActive(true);
                    _draggingRegionForRotation45_Tr.gameObject.SetActive(true);

                    foreach (var r in rotate_TrList)
                        r.gameObject.SetActive(false);

                    break;
            }
        }

        /// <summary>
        /// Callback for the collision preventer's onRecover. It rotates back from _draggingDegree
        /// to the allowed angle, and adds 360 once when the difference is negative. For example, 30
        /// to 10 gives -20, which becomes 340, the same pose as 20 degrees back. The extra offset
        /// is accumulated and wrapped into (-180, 180] so later drag angles account for it.
        /// </summary>
        private void RecoverTargetBricksToAngle(float angle, float recoverOffsetToAdd)
        {
            var degree = angle - _draggingDegree;
            if (degree < 0)
            {
                degree += 360;
            }

            _recoverOffset += recoverOffsetToAdd;
            while (_recoverOffset > 180)
            {
                _recoverOffset -= 360;
            }

            while (_recoverOffset <= -180)
            {
                _recoverOffset += 360;
            }

            _draggingDegree = angle;

            RotateTargetBricks(degree);
        }

        /// <summary>
        /// Refreshes the connectivity orientation, then rotates about the given world axis through
        /// the connectivity position. The degree is negated before it is passed to rotateBricks.
        /// With an active flexible brick, only the target's parent part turns, with the axis
        /// brought into the brick's space by the inverse of the combined submodel and brick matrix.
        /// Otherwise the whole selection turns, with the axis brought into submodel space.
        /// </summary>
        private void RotateTargetBricks(float degree, Vector3 rotationAxis, bool useUndo = false)
        {
            _targetConn.updateConnectivityOrientationInfo();
            
            if (FlexibleBrickManager.Instance.ActiveFlexibleBrick != null)
            {
                var appliedPoseTransform = SubModelEditingManager.Instance.ParentCombinedTransformMatrix *
                                           FlexibleBrickManager.Instance.ActiveFlexibleBrick.TransformMatrix;
              
                var transformMatrixAdjuster = appliedPoseTransform.inverse;
                var list = new List<LDrawPart>();
                list.Add(TargetConnParentPart);
                _belleMexWrapper.rotateBricks(list, transformMatrixAdjuster.MultiplyVector(rotationAxis), -degree,
                   _targetConn.Position, useUndo);
            }
            else
            {
                var transformMatrixAdjuster =
                    SubModelEditingManager.Instance.ParentCombinedTransformMatrix.inverse;
                _belleMexWrapper.rotateBricks(_selectionManager.SelectingList,
                    transformMatrixAdjuster.MultiplyVector(rotationAxis), -degree,
                    _targetConn.Position, useUndo);
            }
            
            // Undoable rotations (clicks and keys) also refresh the selection's initial
            // transforms. Drags and typed values skip this step.
            if (useUndo)
            {
                SelectionManager.Instance.updateInitialTransform();
            }

            UpdateRotationDegreeText();
        }

        /// <summary>
        /// Uses the circle's up while OnRotation. Outside OnRotation it uses axis 0. A 90-degree
        /// turn about Y leaves Vector3.up unchanged, so that axis is simply the target rotation
        /// times the first axis rotation applied to up.
        /// </summary>
        private void RotateTargetBricks(float degree, bool useUndo = false)
        {
            var rotationAxis = _circle_Tr.up;
            if (State != RotationToolStateT.OnRotation)
            {
                rotationAxis = _targetRotation * rotationAxisQuaternionList[0] *
                               Quaternion.Euler(Vector3.up * 90) * Vector3.up;
            }

            RotateTargetBricks(degree, rotationAxis, useUndo);
        }

        /// <summary>
        /// Raycasts only the ActionPalette layer and keeps only the nearest hit. A hit counts only
        /// when it lies under this tool's control root, so a nearer object of another tool on that
        /// layer gives null and a zero hit point.
        /// </summary>
        private Transform HitTest(out Vector3 hitPoint)
        {
            var ray = _worldCamera.ScreenPointToRay(Input.mousePosition);
            if (UnityEngine.Physics.Raycast(ray, out RaycastHit hitInfo, float.PositiveInfinity, 1 << LayerMask.NameToLayer("ActionPalette")))
            {
                var hit = hitInfo.collider.transform;
                hitPoint = hitInfo.point;

                if (hit.IsChildOf(_rotationToolControlTr))
                {
                    return hit;
                }
            }

            hitPoint = Vector3.zero;
            return null;
        }

        /// <summary>
        /// Commits a typed rotation by translating the selection's header brick to its current
        /// matrix, passing true, and then refreshing the initial transforms. It does nothing when
        /// no change is pending or no header brick exists, and in that last case the flag stays
        /// set.
        /// </summary>
        private void ConfirmUpdateTargetBricks()
        {
            if (!IsDegreeModified)
            {
                return;
            }

            var selectingBrick = SelectionManager.Instance.HeaderBrick;
            if (selectingBrick == null)
            {
                return;
            }

            _belleMexWrapper.translateSelectingBricks(selectingBrick, selectingBrick.TransformMatrix, true);
            _selectionManager.updateInitialTransform();

            IsDegreeModified = false;
        }

        /// <summary>
        /// Intersects the mouse ray with a plane that faces the camera and passes through (0, 0,
        /// z). If the ray misses the plane, Plane.Raycast leaves the distance at 0 and the ray's
        /// origin is returned.
        /// </summary>
        private Vector3 getWorldPositionOnPlane(Vector3 screenPosition, float z)
        {
            Ray ray = _worldCamera.ScreenPointToRay(screenPosition);
            Plane xy = new Plane(_worldCamera.transform.forward, new Vector3(0, 0, z));
            float distance;
            xy.Raycast(ray, out distance);
            return ray.GetPoint(distance);
        }

        /// <summary>
        /// Projects both the mouse and the slider onto the camera-facing plane through the target.
        /// The mouse offset is then projected onto the slider direction to get how far to move
        /// along that direction.
        /// </summary>
        private Vector3 GetTargetPositionByDrag(Transform sliderTr)
        {
            var center = _targetPosition;

            var camTr = _worldCamera.transform;
            var camDir = camTr.forward;
            var localOrigin = camTr.position;
            var localPoint = getWorldPositionOnPlane(Input.mousePosition, (_targetPosition + camDir * 10000).z);
            var mouseDirection = RotationToolUtility.LineToPlaneIntersection(center, camDir, localOrigin, localPoint);
            var sliderWorldPosition = sliderTr.position;
            var sliderDirection =
                RotationToolUtility.LineToPlaneIntersection(center, camDir, localOrigin, sliderWorldPosition);
            var distanceToMouse = mouseDirection - center;
            var distanceToSlider = sliderDirection - center;
            // Angle between the mouse and slider offsets. It becomes NaN when either offset has
            // zero length, which is caught below.
            var angle = Mathf.Acos(Vector3.Dot(distanceToMouse, distanceToSlider) / distanceToMouse.magnitude /
                                   distanceToSlider.magnitude);
            // The mouse's distance along the slider direction minus the slider's own distance. For
            // example, a slider 10 from the centre and a mouse 14 away in the same direction give
            // a move of 4 units outward.
            var distanceToAddScalar = distanceToMouse.magnitude * Mathf.Cos(angle) - distanceToSlider.magnitude;
            var targetPosition = _targetPosition + (sliderWorldPosition - center).normalized * distanceToAddScalar;

            // A degenerate projection yields NaN components, so the slider's current position is
            // returned instead.
            if (float.IsNaN(targetPosition.x)
                || float.IsNaN(targetPosition.y)
                || float.IsNaN(targetPosition.z))
            {
                targetPosition = sliderTr.position;
            }

            return targetPosition;
        }

        /// <summary>
        /// Applies a typed angle only while OnRotation. The label text, with its backtick removed,
        /// is parsed as the wanted angle, and the current angle minus the input is passed to
        /// RotateTargetBricks, which negates it. For example, current 30 and input 90 give -60, so
        /// rotateBricks receives 60. The change is flagged for a later commit.
        /// </summary>
        private void OnDegreeTextFieldChanged()
        {
            if (State == RotationToolStateT.OnRotation)
            {
                var orgRotationDegree = CalculateAngleOfRotationOnCurrentAxis();
                if (float.TryParse(_rotationDegreeLabel.text.Replace("`", ""), out var inputRotationDegree))
                {
                    var targetRotationDegree = -inputRotationDegree;
                    orgRotationDegree += targetRotationDegree;
                }

                RotateTargetBricks(orgRotationDegree);

                IsDegreeModified = true;
            }
        }

        /// <summary>
        /// Each drag starts from a zero applied angle and a zero collision-recover offset.
        /// </summary>
        private void OnDragStartCurrentDegreePoint()
        {
            _draggingDegree = 0;
            _recoverOffset = 0;
        }

        /// <summary>
        /// Refreshes the text to the final angle and releases the connected parts that were added
        /// for the drag.
        /// </summary>
        private void OnDragEndCurrentDegreePoint()
        {
            _draggingDegree = 0;

            UpdateRotationDegreeText();
            DeselectConnectedPartsForRotation();
        }

        private void OnDragCurrentDegreePoint(Vector2 delta)
        {
            CalculateDegreePointPosition();
        }

        /// <summary>
        /// Intersects both the current mouse and the press point with the plane through the target
        /// that is normal to the circle's axis. The angle between the two directions comes from the
        /// dot product, and its sign from whether their cross product points along the axis. The
        /// recover offset is then added and the result wrapped into (-180, 180]. Returns false
        /// without rotating when the angle is NaN, for example when a point lands on the pivot.
        /// </summary>
        private bool CalculateDegreePointPosition()
        {
            var origin = _targetPosition;
            Vector3 axis = _circle_Tr.up;

            var prevMousePos = getWorldPositionOnPlane(Input.mousePosition, origin.z);
            var originPoint = _worldCamera.ScreenPointToRay(prevMousePos).origin;
            var intersectionPointPrev = RotationToolUtility.LineToPlaneIntersection(origin,
                axis, originPoint, prevMousePos);

            var hitPointOrigin = _worldCamera.ScreenPointToRay(_hitPoint).origin;
            var intersectionPointOld =
                RotationToolUtility.LineToPlaneIntersection(origin, axis, hitPointOrigin, _hitPoint);

            var directionPrev = intersectionPointPrev - origin;
            var directionOld = intersectionPointOld - origin;

            directionPrev.Normalize();
            directionOld.Normalize();

            var cosAngle = Vector3.Dot(directionPrev, directionOld);
            var rad = Mathf.Acos(cosAngle);
            var angle = Mathf.Rad2Deg * rad;
            if (Vector3.Dot(Vector3.Cross(directionPrev, directionOld), axis) < 0)
            {
                angle *= -1;
            }

            angle += _recoverOffset;

            while (angle > 180)
            {
                angle -= 360;
            }

            while (angle <= -180)
            {
                angle += 360;
            }

            if (float.IsNaN(angle))
            {
                return false;
            }

            // Snaps to the current unit. For example, 47.3 with unit 5 gives round(9.46) times 5 =
            // 45, so angleToAdd is -2.3.
            var angleToAdd = Mathf.Round(angle / _rotationUnitForDragging) * _rotationUnitForDragging - angle;
            var snappedAngle = angle + angleToAdd;

            // Rotation still to apply: the snapped angle minus what is already applied, made
            // non-negative. For example, from 45 to 40 gives -5, which becomes 355, the same pose
            // as -5.
            var deltaRotation = angle - _draggingDegree + angleToAdd;
            if (deltaRotation < 0)
            {
                deltaRotation += 360;
            }

            // With collision checking on, the step is applied only when the preventer accepts the
            // snapped angle. A rejected step leaves _draggingDegree unchanged, so the next step is
            // measured from the last accepted angle.
            if (_preferences.BelleMexConfig.UseCollisionCheck)
            {
                if (_collisionPreventerRotation.dragProcess(snappedAngle))
                {
                    RotateTargetBricks(deltaRotation);
                    _draggingDegree = snappedAngle;
                }
            }
            else
            {
                RotateTargetBricks(deltaRotation);
                _draggingDegree = snappedAngle;
            }

            UpdateRotationDegreeText();

            return true;
        }

        /// <summary>
        /// Returns false only when the press hit nothing on the gizmo. A click on the drag region
        /// is consumed without action. A click on an arrow either steps by the click angle or
        /// enters rotation mode. A click on the center cube toggles global rotation.
        /// </summary>
        public bool OnClick()
        {
            if (_hitTransform == null)
            {
                return false;
            }

            // When click blank space inside rotation tool
            if (_hitTransform == _draggingRegionForRotation_Tr ||
                _hitTransform == _draggingRegionForRotation5_Tr ||
                _hitTransform == _draggingRegionForRotation45_Tr)
            {
            }
            else if (rotate_ChildTrList.Contains(_hitTransform))
            {
                // Colliders sit two levels below the arrow root, so the grandparent is the entry
                // in rotate_TrList. IndexOf gives -1 if it is not there.
                _rotationAxisIndex = rotate_TrList.IndexOf(_hitTransform.parent.parent);

                // The collider's parent name tells the clockwise and counter-clockwise step
                // handles apart from the arrow body. Steps are undoable and use the clicked
                // arrow's axis.
                if (_hitTransform.parent.name == "rotation_CW")
                {
                    var rotationAxis = _targetRotation * rotationAxisQuaternionList[_rotationAxisIndex] *
                                       Quaternion.Euler(Vector3.up * 90) * Vector3.up;
                    RotateTargetBricks(RotationDegreeOnClick, rotationAxis, true);
                }
                else if (_hitTransform.parent.name == "rotation_CCW")
                {
                    var rotationAxis = _targetRotation * rotationAxisQuaternionList[_rotationAxisIndex] *
                                       Quaternion.Euler(Vector3.up * 90) * Vector3.up;
                    RotateTargetBricks(-RotationDegreeOnClick, rotationAxis, true);
                }
                else
                {
                    // A click on the arrow body switches to the rotation guide for that axis
                    // without rotating anything.
                    State = RotationToolStateT.OnRotation;
                    UpdateChildGameObjectState();
                    UpdateRotationDegreeText();
                }
            }
            else if (_hitTransform == _centerCube_Tr)
            {
                IsUsingGlobalRotation = !IsUsingGlobalRotation;
                UpdateTargetPositionNRotation();
            }
            else
            {
                if (_prevHoveredTransform &&
                    _prevHoveredTransform.GetComponent<MeshRenderer>() != null)
                {
                    _prevHoveredTransform.GetComponent<MeshRenderer>().material = _degreePointDefaultMaterial;
                }
            }

            return true;
        }

        /// <summary>
        /// A double click is handled exactly like a single click.
        /// </summary>
        public bool OnDoubleClick()
        {
            return OnClick();
        }

        /// <summary>
        /// On press, records the hit, and its point, for the later click or drag handlers, and
        /// starts a drag only when the gizmo was hit. On release, reports true only if a drag was
        /// active, so the viewport knows the event was consumed.
        /// </summary>
        public bool OnPress(bool isDown)
        {
            if (isDown)
            {
                _hitTransform = HitTest(out _hitPoint);

                if (_hitTransform != null)
                {
                    IsOnDragging = true;
                    _initialRotation = _targetRotation;

                    return true;
                }
            }
            else
            {
                var isOnDragging = IsOnDragging;
                IsOnDragging = false;

                if (isOnDragging)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Grabbing the guide's region only resets the drag counters. Grabbing an arrow first
        /// switches to OnRotation for that axis. The layout is updated before the children are
        /// toggled, so the circle is already oriented to the new axis when it appears. The
        /// collision preventer, when enabled, starts from degree 0 at the pivot.
        /// </summary>
        public bool OnDragStart()
        {
            if (IsOnDragging)
            {
                // Rotation brick
                if (_hitTransform == _draggingRegionForRotation_Tr ||
                    _hitTransform == _draggingRegionForRotation5_Tr ||
                    _hitTransform == _draggingRegionForRotation45_Tr)
                {
                    OnDragStartCurrentDegreePoint();

                    if (_preferences.BelleMexConfig.UseCollisionCheck)
                    {
                        _collisionPreventerRotation.dragStart(_draggingDegree, _targetPosition);
                    }
                }
                else if (rotate_ChildTrList.Contains(_hitTransform))
                {
                    State = RotationToolStateT.OnRotation;
                    _rotationAxisIndex = rotate_TrList.IndexOf(_hitTransform.parent.parent);

                    UpdateLayout();
                    UpdateChildGameObjectState();
                    OnDragStartCurrentDegreePoint();

                    if (_preferences.BelleMexConfig.UseCollisionCheck)
                    {
                        _collisionPreventerRotation.dragStart(_draggingDegree, _targetPosition);
                    }
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Arrow hits and region hits both go through the same angle computation. Any other hit is
        /// still reported as handled while dragging.
        /// </summary>
        public bool OnDrag(Vector2 delta)
        {
            if (IsOnDragging)
            {
                if (rotate_ChildTrList.Contains(_hitTransform))
                {
                    OnDragCurrentDegreePoint(delta);
                }
                else if (_hitTransform == _draggingRegionForRotation_Tr ||
                         _hitTransform == _draggingRegionForRotation5_Tr ||
                         _hitTransform == _draggingRegionForRotation45_Tr)
                {
                    OnDragCurrentDegreePoint(delta);
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns to StandBy after a rotation drag, ends the collision session, and always clears
        /// the static drag flag.
        /// </summary>
        public bool OnDragEnd()
        {
            if (IsOnDragging)
            {
                if (rotate_ChildTrList.Contains(_hitTransform) ||
                    _hitTransform == _draggingRegionForRotation_Tr ||
                    _hitTransform == _draggingRegionForRotation5_Tr ||
                    _hitTransform == _draggingRegionForRotation45_Tr)
                {
                    State = RotationToolStateT.StandByRotation;

                    UpdateChildGameObjectState();
                    OnDragEndCurrentDegreePoint();

                    if (_preferences.BelleMexConfig.UseCollisionCheck)
                    {
                        _collisionPreventerRotation.dragEnd();
                    }
                }

                IsOnDragging = false;

                return true;
            }

            return false;
        }

        /// <summary>
        /// The delta is not used, because hover is resolved from a fresh hit test.
        /// </summary>
        public bool OnMouseMove(Vector2 delta)
        {
            return OnMouseMove();
        }

        /// <summary>
        /// Any primitive transform change can alter which parts are connected, so the cache is
        /// marked stale before the gizmo pose is recomputed.
        /// </summary>
        private void HandlePrimitivesTransformChanged()
        {
            IsCachedConnectedPartsListForRotationDirty = true;
            UpdateTargetPositionNRotation();
        }

        /// <summary>
        /// Computes the pivot position and gizmo rotation in viewport space. MatrixItem targets
        /// take a path of their own, where the submodel matrix is added to the rotation only while
        /// a submodel or assembly is being edited. Other targets also include an active flexible
        /// brick's matrix. For them, global mode on an Outer_No_Snap connectivity gives identity
        /// while standing by, or only the twist about the active axis while rotating.
        /// </summary>
        public void UpdateTargetPositionNRotation()
        {
            var targetConnectable = TargetConn as MatrixItem;
            if (targetConnectable != null)
            {
                targetConnectable.updateConnectivityOrientationInfo();

                _targetPosition = SubModelEditingManager.Instance.ParentCombinedTransformMatrix
                    .MultiplyPoint3x4(targetConnectable.Position);
                Matrix4x4 transformMatrix;
                if (SubModelEditingManager.Instance.IsEditingSubmodelOrAssembly)
                {
                    transformMatrix =
                        SubModelEditingManager.Instance.ParentCombinedTransformMatrix *
                        targetConnectable.ParentTransformable.TransformMatrix *
                        targetConnectable.TransformMatrix;
                }
                else
                {
                    transformMatrix =
                        targetConnectable.ParentTransformable.TransformMatrix *
                        targetConnectable.TransformMatrix;
                }

                _targetRotation = Matrix4x4Utility.GetQuaternionFromTransformMatrix(transformMatrix);

                return;
            }

            TargetConn.updateConnectivityOrientationInfo();

            var submodelTransformMatrix = SubModelEditingManager.Instance.ParentCombinedTransformMatrix;
            if (FlexibleBrickManager.Instance.ActiveFlexibleBrick != null)
            {
                submodelTransformMatrix =
                    submodelTransformMatrix * FlexibleBrickManager.Instance.ActiveFlexibleBrick.TransformMatrix;
            }

            _targetPosition = submodelTransformMatrix.MultiplyPoint3x4(TargetConn.Position);

            if (IsUsingGlobalRotation && TargetConn.ConnectivityType == ConnectivityType.Outer_No_Snap)
            {
                if (State == RotationToolStateT.OnRotation)
                {
                    var rotationAxis = rotationAxisQuaternionList[_rotationAxisIndex] * Vector3.up;
                    _targetRotation = Quaternion.AngleAxis(CalculateAngleOfRotationOnCurrentAxis(), rotationAxis);
                }
                else
                {
                    _targetRotation = Quaternion.identity;
                }

                return;
            }

            // Full chain: submodel matrix, then the flexible brick if one is active, then the
            // parent part, then the connectivity's own matrix.
            submodelTransformMatrix *= TargetConnParentPart.TransformMatrix * ((IPhysics)_targetConn).TransformMatrix;
            _targetRotation = Matrix4x4Utility.GetQuaternionFromTransformMatrix(submodelTransformMatrix);
        }

        /// <summary>
        /// Resolves the hover target and the snap step, then updates the circle highlights during a
        /// drag, or otherwise the cursor, hover materials, connected-part preview and tooltip
        /// timer.
        /// </summary>
        private bool OnMouseMove()
        {
            var hitTransform = HitTest(out var hitPoint);

            _rotationUnitForDragging = 0.1f;
            if (State == RotationToolStateT.OnRotation)
            {
                // While rotating, Ctrl or Command acts as if the coarse region were hovered, so
                // dragging snaps to 90-degree steps.
                if (KeyboardShortCutManager.IsCommand || KeyboardShortCutManager.IsCtrl)
                {
                    hitTransform = _draggingRegionForRotation45_Tr;
                }
            }

            if (hitTransform == _draggingRegionForRotation_Tr)
            {
                _rotationUnitForDragging = 1;
            }
            else if (hitTransform == _draggingRegionForRotation5_Tr)
            {
                _rotationUnitForDragging = 5;
            }
            else if (hitTransform == _draggingRegionForRotation45_Tr)
            {
                _rotationUnitForDragging = 90;
            }


            // During a drag, only the highlight of the two circle rings is updated. The hovered
            // transform and the tooltip are left as they were.
            if (IsOnDragging == true)
            {
                if (hitTransform == _draggingRegionForRotation5_Tr)
                {
                    _circleMeshRenderer.material = _circleHoverMaterial;
                    _innerCircleMeshRenderer.material = _innerCircleDefaultMaterial;
                }
                else if (hitTransform == _draggingRegionForRotation45_Tr)
                {
                    _circleMeshRenderer.material = _circleDefaultMaterial;
                    _innerCircleMeshRenderer.material = _innerCircleHoverMaterial;
                }
                else
                {
                    _circleMeshRenderer.material = _circleDefaultMaterial;
                    _innerCircleMeshRenderer.material = _innerCircleDefaultMaterial;
                }

                return true;
            }

            if (hitTransform == _draggingRegionForRotation_Tr ||
                hitTransform == _draggingRegionForRotation5_Tr ||
                hitTransform == _draggingRegionForRotation45_Tr)
            {
                if (MouseCursorManager.Current != null)
                {
                    MouseCursorManager.Current.UpdateState(MouseCursorManager.MouseState.RotatingBrick);
                }
            }
            else
            {
                if (MouseCursorManager.Current != null)
                {
                    MouseCursorManager.Current.UpdateState(MouseCursorManager.MouseState.Normal);
                }
            }

            // Hovering the same gizmo part again changes nothing, so the tooltip timer keeps
            // running.
            if (hitTransform != null && hitTransform == _prevHoveredTransform)
            {
                return true;
            }

            // Toolips are only to show up for some time while the cursor is hold on to the same location.
            _tooltipTime = Time.unscaledTime + UICamera.current.tooltipDelay;

            // Restores the previous hover's look outside rotation mode. Leaving an arrow also
            // drops the connected parts that were selected as a preview.
            if (_prevHoveredTransform != null)
            {
                if (State != RotationToolStateT.OnRotation)
                {
                    if (rotate_ChildTrList.Contains(_prevHoveredTransform))
                    {
                        UpdateRotationArrowMaterial(_prevHoveredTransform);
                        DeselectConnectedPartsForRotation();
                    }
                    else if (_prevHoveredTransform == _centerCube_Tr)
                    {
                        _prevHoveredTransform.GetComponent<MeshRenderer>().sharedMaterial =
                            _centerCubeDefaultMaterial;
                    }
                }
            }

            _prevHoveredTransform = hitTransform;

            // Hovering nothing hides the tooltip and clears its timer. False tells the viewport
            // that the move was not for this tool.
            if (hitTransform == null)
            {
                _tooltipService.HideTooltip();
                _tooltipTime = 0;
                return false;
            }

            // Hovering an arrow previews the hinge by selecting the connected parts, and
            // highlights the arrow.
            if (rotate_ChildTrList.Contains(hitTransform))
            {
                SelectConnectedPartsForRotation();
                UpdateRotationArrowMaterial(_prevHoveredTransform, true);
            }
            else if (hitTransform == _centerCube_Tr)
            {
                hitTransform.GetComponent<MeshRenderer>().sharedMaterial = _centerCubeHoverMaterial;
            }

            return true;
        }

        /// <summary>
        /// Toggles the controller. From None it goes to StandBy. From StandBy or OnRotation it
        /// raises Confirmed and destroys the tool at once. Listeners to OnShowController are told
        /// first in both cases.
        /// </summary>
        public void ShowController()
        {
            OnShowController?.Invoke(this);
            if (State != RotationToolStateT.None)
            {
                State = RotationToolStateT.None;
                Confirmed?.Invoke();
                Destroy();
            }
            else
            {
                State = RotationToolStateT.StandByRotation;
            }

            UpdateChildGameObjectState();
        }

        /// <summary>
        /// Rebuilds the cache only when it is stale. The old entries are deselected first, so none
        /// of them stays selected after being replaced.
        /// </summary>
        private void UpdateCachedSelectedPartsListForRotation()
        {
            if (IsCachedConnectedPartsListForRotationDirty)
            {
                IsCachedConnectedPartsListForRotationDirty = false;

                DeselectConnectedPartsForRotation();

                _cachedConnectedPartsListForRotation.Clear();
                _cachedConnectedPartsListForRotation.AddRange(GlobalConnectivityManager.Instance
                    .getConnectedPartsForRotation(_targetConn));
                // Parts the user already selected are excluded, so they are never removed by a
                // later deselect.
                _cachedConnectedPartsListForRotation.RemoveAll(part => part.IsSelected);
            }
        }

        /// <summary>
        /// Only the hinge tool rotates connected parts. Other uses leave the selection unchanged.
        /// </summary>
        private void SelectConnectedPartsForRotation()
        {
            if (!IsForHingeTool)
            {
                return;
            }

            UpdateCachedSelectedPartsListForRotation();

            _selectionManager.addToSelection(_cachedConnectedPartsListForRotation, true);
        }

        /// <summary>
        /// Removes every cached part from the selection. The cache itself is kept for reuse.
        /// </summary>
        private void DeselectConnectedPartsForRotation()
        {
            foreach (var part in _cachedConnectedPartsListForRotation)
            {
                _selectionManager.removeFromSelection(part, true);
            }
        }

        private void HandleRotationGizmoSizeChanged(bool previousValue, bool newValue)
        {
            UpdateLayout();
        }

        /// <summary>
        /// Wires the callbacks that OnDestroy later removes for the signal bus and the gizmo-size
        /// preference. The assembly and flexible buttons act on the first selected part and then
        /// destroy this tool.
        /// </summary>
        private void InitEventListener()
        {
            _collisionPreventerRotation.onRecover += RecoverTargetBricksToAngle;

            _hingeButton_Go.GetComponent<UIEventListener>().onClick += (obj) => { ShowController(); };
            _assemblyButton_Go.GetComponent<UIEventListener>().onClick +=
                (obj) =>
                {
                    _belleMexWrapper.EditAssemblyBrick(_selectionManager.SelectingList[0], true);
                    Destroy(gameObject);
                };
            _flexibleButton_Go.GetComponent<UIEventListener>().onClick +=
                (obj) =>
                {
                    _belleMexWrapper.ActivateFlexibleBrick(_selectionManager.SelectingList[0], true);
                    Destroy(gameObject);
                };
            EventDelegate.Add(_degreeInputField_Tr.GetComponent<UIInput>().onChange, OnDegreeTextFieldChanged);

            _signalBus.Subscribe<ViewportLayoutChangedSignal>(HandleViewportChanged);
            _signalBus.Subscribe<PrimitivesTransformChangedSignal>(HandlePrimitivesTransformChanged);
            _appearancePreferences.UseLargeGizmo.ValueChanged += HandleRotationGizmoSizeChanged;
        }

        /// <summary>
        /// Creates the control hierarchy at the scene root rather than under this object, which is
        /// why OnDestroy must destroy it separately. The UI camera is the first registered
        /// UICamera, and world rays use the viewport's raycast camera. All child parts are looked
        /// up by name, so the prefab must keep those names.
        /// </summary>
        private void InitChildComponents()
        {
            var rotationGuide = Instantiate(_rotationToolControlPrefab, null);
            rotationGuide.transform.position = Vector3.one;
            _rotationToolControlTr = rotationGuide.transform;

            _parentViewport = ViewportsManager.Instance.CurrentViewport;
            _uiCamera = UICamera.list.buffer[0].GetComponent<Camera>();
            _worldCamera = _parentViewport.ViewportCameraRig.RaycastCamera;

            _rotationDegreeInput = _degreeInputField_Tr.GetComponent<UIInput>();
            _rotationDegreeLabel = _degreeInputField_Tr.Find("Label").GetComponent<UILabel>();

            _centerCube_Tr = _rotationToolControlTr.Find("CenterCube");
            _circle_Tr = _rotationToolControlTr.Find("Circle");
            _innerCircle_Tr = _circle_Tr.Find("InnerCircle");
            _circleMeshRenderer = _circle_Tr.GetComponent<MeshRenderer>();
            _innerCircleMeshRenderer = _innerCircle_Tr.GetComponent<MeshRenderer>();
            _currentDegreeBar_Tr = _rotationToolControlTr.Find("CurrentDegree_Bar");
            _draggingRegionForRotation_Tr = _rotationToolControlTr.Find("DraggingRegionForRotation");
            _draggingRegionForRotation5_Tr = _draggingRegionForRotation_Tr.Find("DraggingRegionForRotation 5");
            _draggingRegionForRotation45_Tr = _draggingRegionForRotation_Tr.Find("DraggingRegionForRotation 22.5");
        }

        /// <summary>
        /// Wires events before the first layout, then joins the viewport's handler list so pointer
        /// events start arriving. Instantiated is raised last, once the tool is fully set up.
        /// </summary>
        private void Start()
        {
            InitEventListener();

            UpdateChildGameObjectState();
            UpdateLayout();
            UpdateRotationDegreeText();

            KeyboardShortCutManager.onKey += HandleKeyNavigation;
            _parentViewport.ViewportBrickControl.ViewportEventHandlers.Add(this);

            Instantiated?.Invoke(this);
        }

        /// <summary>
        /// Keyboard control. Slash toggles local or global axes in StandBy. The arrow keys rotate
        /// only while OnRotation or when the tool has a single axis. Up and Right turn positive,
        /// Down and Left negative. The step is 5 with Shift, 1 with Ctrl or Command, 0.1 with Alt
        /// and 45 with no modifier, so Shift+Left turns by -5. Every key step is undoable.
        /// </summary>
        private void HandleKeyNavigation(KeyCode keyCode)
        {
            // if text field is focused, do not navigate and skip.
            if (KeyboardShortCutManager.IsFocusInTextBox())
            {
                return;
            }

            if (State == RotationToolStateT.None)
            {
                return;
            }

            // While rotation, toggle between local axis and global axis
            if (keyCode == KeyCode.Slash && State == RotationToolStateT.StandByRotation)
            {
                KeyboardShortCutManager.IsKeyHandled = true;

                IsUsingGlobalRotation = !IsUsingGlobalRotation;
                UpdateTargetPositionNRotation();

                return;
            }

            float degree = 1;
            if (!(State == RotationToolStateT.OnRotation || rotationAxisQuaternionList.Count == 1))
            {
                return;
            }

            switch (keyCode)
            {
                case KeyCode.DownArrow:
                case KeyCode.LeftArrow:
                    degree *= -1;

                    break;
                case KeyCode.UpArrow:
                case KeyCode.RightArrow:
                    break;
                default:
                    return;
            }

            if (KeyboardShortCutManager.IsShift)
            {
                degree *= 5;
            }
            else if (KeyboardShortCutManager.IsCtrl || KeyboardShortCutManager.IsCommand)
            {
                degree *= 1;
            }
            else if (KeyboardShortCutManager.IsAlt)
            {
                degree *= 0.1F;
            }
            else
            {
                degree *= 45;
            }

            KeyboardShortCutManager.IsKeyHandled = true;

            RotateTargetBricks(degree, true);
        }

        /// <summary>
        /// Shows the hovered part's tooltip once its delay has passed, then zeroes the timer so it
        /// is shown only once per hover.
        /// </summary>
        private void HandleShowTooltip()
        {
            if (_prevHoveredTransform != null)
            {
                if (_tooltipTime != 0 && Time.unscaledTime > _tooltipTime)
                {
                    var toolTipText = _prevHoveredTransform.GetComponent<ToolTipText>();
                    if (toolTipText != null)
                    {
                        toolTipText.ShowTooltip();
                    }

                    _tooltipTime = 0;
                }
            }
        }

        /// <summary>
        /// Blends each arrow's default colour towards its blink colour. The ratio is sin(2πt) * 0.5
        /// + 0.5, which runs from 0 to 1 with a one-second period; at t = 0.25 s it is 1, so the
        /// arrows show the full blink colour.
        /// </summary>
        private void UpdateColorBlink()
        {
            if (!_isBlinkingArrows)
            {
                return;
            }

            var ratio = Mathf.Sin(Time.time * 2 * Mathf.PI / 1) * 0.5f + 0.5f;
            _rotateArrowXDefaultMaterial.color =
                Color.Lerp(_rotateArrowXDefaultColor, _rotateArrowXBlinkColor, ratio);
            _rotateArrowYDefaultMaterial.color =
                Color.Lerp(_rotateArrowYDefaultColor, _rotateArrowYBlinkColor, ratio);
            _rotateArrowZDefaultMaterial.color =
                Color.Lerp(_rotateArrowZDefaultColor, _rotateArrowZBlinkColor, ratio);
        }

        /// <summary>
        /// Any viewport layout change removes the tool, because its cameras and screen positions
        /// belong to the old layout.
        /// </summary>
        private void HandleViewportChanged()
        {
            Destroy();
        }

        /// <summary>
        /// Removes the tool as soon as the selection is empty. The gizmo is re-laid out every frame
        /// so it follows camera moves.
        /// </summary>
        private void Update()
        {
            if (_selectionManager.SelectingCount == 0)
            {
                Destroy();
            }

            UpdateLayout();
            HandleShowTooltip();
            UpdateColorBlink();
        }

        /// <summary>
        /// Uses DestroyImmediate, so OnDestroy runs before this call returns.
        /// </summary>
        public void Destroy()
        {
            DestroyImmediate(gameObject);
        }

        /// <summary>
        /// Hides the tooltip and resets the cursor, leaves the viewport's handler list, and
        /// destroys the separate control root. It then commits any pending typed rotation, frees
        /// the cloned arrow materials, and removes the signal and preference subscriptions before
        /// telling listeners.
        /// </summary>
        private void OnDestroy()
        {
            _tooltipService.HideTooltip();
            if (MouseCursorManager.Current != null)
            {
                MouseCursorManager.Current.UpdateState(MouseCursorManager.MouseState.Normal);
            }

            if (_parentViewport != null)
            {
                _parentViewport.ViewportBrickControl.ViewportEventHandlers.Remove(this);
            }

            if (_rotationToolControlTr != null)
            {
                Destroy(_rotationToolControlTr.gameObject);
            }

            KeyboardShortCutManager.onKey -= HandleKeyNavigation;

            if (IsDegreeModified)
            {
                ConfirmUpdateTargetBricks();
            }

            if (_areMaterialsCloned)
            {
                DestroyImmediate(_rotateArrowXDefaultMaterial);
                DestroyImmediate(_rotateArrowYDefaultMaterial);
                DestroyImmediate(_rotateArrowZDefaultMaterial);
            }

            _signalBus.TryUnsubscribe<ViewportLayoutChangedSignal>(HandleViewportChanged);
            _signalBus.TryUnsubscribe<PrimitivesTransformChangedSignal>(
                HandlePrimitivesTransformChanged);
            _appearancePreferences.UseLargeGizmo.ValueChanged -= HandleRotationGizmoSizeChanged;

            OnDestroyed?.Invoke(this);
        }

        /// <summary>
        /// Zenject injection entry point. Besides storing the services, it builds the child
        /// components that Awake and Start rely on.
        /// </summary>
        [Inject]
        public void Init(BelleMexWrapper belleMexWrapper, BelleMex belleMex, Preferences preferences,
            ITooltipService tooltipService, SelectionManager selectionManager, SignalBus signalBus,
            Script.Preference.IAppearancePreferences appearancePreferences)
        {
            _belleMexWrapper = belleMexWrapper;
            _belleMex = belleMex;
            _preferences = preferences;
            _tooltipService = tooltipService;
            _selectionManager = selectionManager;
            _signalBus = signalBus;
            _appearancePreferences = appearancePreferences;

            InitChildComponents();
        }

        /// <summary>
        /// None shows only the hinge button, and the assembly and flexible buttons when enabled.
        /// StandByRotation shows the arrows and the center cube. OnRotation shows the circle guide,
        /// the degree bar and the input field.
        /// </summary>
        public enum RotationToolStateT
        {
            None,
            StandByRotation,
            OnRotation
        }
    }
}

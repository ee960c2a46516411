/*
 * A viewport gizmo that moves the current selection (the header brick and the list of selectables)
 * by dragging one of three axis sliders, by arrow keys, or by typing coordinates. Awake parents it
 * under the current viewport and spawns a separate control object holding the center cube and the
 * sliders. Start finds those parts, subscribes to events and joins the viewport's handler list,
 * and OnDestroy undoes all of that. Each frame it destroys itself once nothing is selected and
 * otherwise repositions the gizmo. Every move path first sets _targetPosition and then calls
 * MoveTargetBricks, which applies the difference from the selection's current reference point.
 */
using System;
using Script.Preference;
using Script.Preference.Framework;
using Script.Services;
using Script.StudioZenject.Signals;
using Script.StudioZenject.Signals.Model;
using Script.UI_Script.Viewport;
using Script.UndoRedo;
using UnityEngine;
using UnityEngine.Serialization;
using Zenject;


namespace Script.UI_Script.MoveTool
{
    public class MoveTool : MonoBehaviour, IMoveTool, IViewportEventHandler
    {
        #region inject & init
        private ILoadedFileService _loadedFileService;
        private Preferences _preferences;
        private BelleMex _belleMex;
        private BelleMexWrapper _belleMexWrapper;
        private SelectionManager _selectionManager;
        private ITooltipService _tooltipService;
        /// <summary>
        /// Unscaled time after which the hovered part's tooltip appears; 0 means no tooltip is
        /// pending.
        /// </summary>
        private float _tooltipTime;

        private SignalBus _signalBus;
        private IAppearancePreferences _appearancePreferences;

        /// <summary>
        /// Zenject method injection that only stores the services; all setup happens in Awake and
        /// Start.
        /// </summary>
        [Inject]
        public void Init(
            ILoadedFileService loadedFileService,
            Preferences preferences,
            BelleMex belleMex,
            BelleMexWrapper belleMexWrapper,
            ITooltipService tooltipService,
            SelectionManager selectionManager,
            SignalBus signalBus,
            IAppearancePreferences appearancePreferences
        )
        {
            _loadedFileService = loadedFileService;
            _preferences = preferences;
            _belleMex = belleMex;
            _belleMexWrapper = belleMexWrapper;
            _tooltipService = tooltipService;
            _selectionManager = selectionManager;
            _signalBus = signalBus;
            _appearancePreferences = appearancePreferences;
        }
        #endregion

        #region Values
        /// <summary>
        /// Base scales that are multiplied by the zoom factor; the sliders are also multiplied by
        /// GizmoScaleValue, while the center cube is not.
        /// </summary>
        private readonly Vector3 _defaultCenterCubeScale = new(4, 4, 4);
        private readonly Vector3 _defaultSliderScale = new(1, 1, 1);
        
        /// <summary>
        /// Extra slider scale: 1.3 when the large-gizmo preference is on, else 1.
        /// HandleGizmoSizeChanged relayouts as soon as the preference changes.
        /// </summary>
        private float GizmoScaleValue
        {
            get
            {
                if (!_appearancePreferences.UseLargeGizmo.Value)
                    return 1;

                return 1.3f;
            }
        }
        #endregion
        
        #region Inspector Serialized
        /// <summary>
        /// FormerlySerializedAs keeps values saved under the old field name. Awake instantiates
        /// this prefab as a standalone object, so it must have children named CenterCube, Slider_X,
        /// Slider_Y and Slider_Z for GetChildComponents to find.
        /// </summary>
        [FormerlySerializedAs("_translationControlPrefab")]
        [SerializeField]
        private GameObject _moveControlPrefab;

        /// <summary>
        /// Coordinate input panel; RepositionMoveGuide keeps it 80 px right of and 20 px above the
        /// target's screen point.
        /// </summary>
        [SerializeField]
        private Transform _coordination_Tr;
        [SerializeField]
        private UIInput _coordinationInputX, _coordinationInputY, _coordinationInputZ;
        
        [SerializeField]
        private UIPanel _uiPanel;

        private Transform _centerCube_Tr;
        private Transform _moveControlTr; // instantiated clone of _moveControlPrefab

        [SerializeField]
        private Material _centerCubeDefaultMaterial;
        [SerializeField]
        private Material _centerCubeHoverMaterial;

        /// <summary>
        /// Gizmo part hit by the last press; the click and drag handlers compare it with the
        /// sliders and the center cube.
        /// </summary>
        private Transform _hitTransform;
        [FormerlySerializedAs("_collisionPreventerTranslation")]
        [SerializeField]
        private CollisionPreventerTranslation collisionPreventerMove;

        [SerializeField]
        private Material _sliderXDefaultMaterial;
        [SerializeField]
        private Material _sliderZDefaultMaterial;
        [SerializeField]
        private Material _sliderHoverMaterial;
        [SerializeField]
        private Material _sliderYDefaultMaterial;
        #endregion

        #region Status
        /// <summary>
        /// Viewport that was current at Awake; the gizmo, its panel and its camera all belong to
        /// it.
        /// </summary>
        private Script.UI_Script.Viewport.Viewport _parentViewport;
        /// <summary>
        /// Gizmo part currently drawn with a hover material and owning the pending tooltip.
        /// </summary>
        private Transform _prevHoveredTransform;

        private float _recoverOffset;

        private Transform _sliderX_Tr, _sliderY_Tr, _sliderZ_Tr;
        public event Action OnDestroyed;
        /// <summary>
        /// Static, so every instance shares it: set when a press hits a gizmo part, cleared on
        /// release or at drag end.
        /// </summary>
        public static bool IsOnDragging { get; private set; }

        /// <summary>
        /// Axis position computed on the previous drag step; each step moves the target by the
        /// difference from it. ConfirmUpdateTargetBricks zeroes it.
        /// </summary>
        private Vector3 _startDragPos;
        private Vector3 _startHitPoint;

        /// <summary>
        /// Raycast camera of the parent viewport; hit tests and drag projections use it, while
        /// _uiCamera converts screen points back into UI space.
        /// </summary>
        private Camera _targetCamera;
        /// <summary>
        /// World position the gizmo sits at and the selection is moved toward; _targetRotation
        /// orients the sliders and stays identity in global mode.
        /// </summary>
        private Vector3 _targetPosition;
        private Quaternion _targetRotation;

        private Camera _uiCamera;
        #endregion
        #region Start & Awake
        /// <summary>
        /// The control object is created without a parent, so OnDestroy has to destroy it
        /// explicitly.
        /// </summary>
        private void Awake()
        {
            _parentViewport = ViewportsManager.Instance.CurrentViewport;
            transform.SetParent(_parentViewport.transform);

            _uiPanel.SetAnchor(_parentViewport.transform);
            _uiPanel.updateAnchors = UIRect.AnchorUpdate.OnUpdate;

            transform.localScale = Vector3.one;
            transform.position = _parentViewport.transform.position * 1;

            // When the collision preventer rejects a drag it can hand back a position, and the
            // selection is moved back there.
            collisionPreventerMove.onRecover += RecoverTargetBricksToPosition;

            var moveControlObj = Instantiate(_moveControlPrefab);
            moveControlObj.transform.position = Vector3.one;
            _moveControlTr = moveControlObj.transform;

            _uiPanel.UpdateAnchors();
        }

        /// <summary>
        /// The order matters: GetChildComponents sets the cameras and slider transforms that
        /// UpdateLayout uses, and InitEventListener needs the coordinate inputs. With nothing
        /// selected the error is only logged, so _targetPosition keeps its default value.
        /// </summary>
        private void Start()
        {
            GetChildComponents();
            InitEventListener();
            UpdateAnchors();

            if (!GetReferenceTransform(out _targetPosition, out _targetRotation))
            {
                Debug.LogError("MoveTool created without anything selected.");
            }

            UpdateLayout();
            UpdateCoordinationText();

            // Joins the viewport's handler list so that OnPress, OnDrag and the other handlers
            // receive mouse events; OnDestroy removes it again.
            _parentViewport.ViewportBrickControl.ViewportEventHandlers.Add(this);
        }
        #endregion
        #region Update
        /// <summary>
        /// Self-destructs once both selection counts are zero; otherwise follows the target each
        /// frame. Destroy is deferred to the end of the frame, so the tooltip check still runs on
        /// that frame.
        /// </summary>
        private void Update()
        {
            if (IsDestroyed)
                return;

            if (_selectionManager.SelectingCount == 0 && _selectionManager.SelectingListSelectables.Count == 0)
            {
                Destroy(gameObject);
            }
            else
            {
                UpdateLayout();
            }

            HandleShowTooltip();
        }
        #endregion
       

        #region Destroy

        /// <summary>
        /// DestroyImmediate runs OnDestroy, and with it the OnDestroyed event, before this call
        /// returns.
        /// </summary>
        public void Destroy()
        {
            DestroyImmediate(gameObject);
        }
        /// <summary>
        /// Reverses every subscription made in InitEventListener and Start, resets the cursor and
        /// the tooltip, removes the standalone control object, and raises OnDestroyed last, after
        /// all of that cleanup.
        /// </summary>
        private void OnDestroy()
        {
            _tooltipService.HideTooltip();
            MouseCursorManager.Current.UpdateState(MouseCursorManager.MouseState.Normal);

            _selectionManager.onChangeHeaderBrick -= UpdateReferenceTransform;

            if (_parentViewport != null)
            {
                _parentViewport.ViewportBrickControl.ViewportEventHandlers.Remove(this);
            }
            KeyboardShortCutManager.onKey -= HandleNavigationForMove;

            _signalBus.TryUnsubscribe<ViewportLayoutChangedSignal>(HandleViewportChanged);
            _signalBus.TryUnsubscribe<PrimitivesTransformChangedSignal>(UpdateReferenceTransform);
            _appearancePreferences.UseLargeGizmo.ValueChanged -= HandleGizmoSizeChanged;
            
            if (_moveControlTr != null)
                Destroy(_moveControlTr.gameObject);

            OnDestroyed?.Invoke();
        }

        
        #endregion
        #region Utility
        
        private bool IsDestroyed { get; set; }
        
        private bool IsUsingGlobalMove { get; set; }

        /// <summary>
        /// Every part is centered on the target. The extra Euler rotations turn each slider mesh's
        /// local up onto a different axis of _targetRotation; the drag and keyboard code use that
        /// up vector as the slider's direction.
        /// </summary>
        private void RepositionMoveGuide(float zoomDistance)
        {
            _centerCube_Tr.localScale = _defaultCenterCubeScale * zoomDistance;
            _centerCube_Tr.position = _targetPosition;
            _centerCube_Tr.localRotation = _targetRotation;

            _sliderX_Tr.localRotation = _targetRotation * Quaternion.Euler(Vector3.forward * 90);
            _sliderX_Tr.position = _targetPosition;
            _sliderX_Tr.localScale = _defaultSliderScale * zoomDistance * GizmoScaleValue;

            _sliderY_Tr.localRotation = _targetRotation * Quaternion.Euler(Vector3.left * 180);
            _sliderY_Tr.position = _targetPosition;
            _sliderY_Tr.localScale = _defaultSliderScale * zoomDistance * GizmoScaleValue;

            _sliderZ_Tr.localRotation = _targetRotation * Quaternion.Euler(Vector3.right * 90);
            _sliderZ_Tr.position = _targetPosition;
            _sliderZ_Tr.localScale = _defaultSliderScale * zoomDistance * GizmoScaleValue;

            // The screen point keeps the target's depth in z, so ScreenToWorldPoint on the UI
            // camera places the panel at that pixel offset.
            _coordination_Tr.position = _uiCamera.ScreenToWorldPoint(_targetCamera.WorldToScreenPoint(_targetPosition) + new Vector3(80, 20, 0));
        }

        /// <summary>
        /// Zeroing the absolute offsets makes the panel fill the viewport rect it was anchored to
        /// in Awake.
        /// </summary>
        private void UpdateAnchors()
        {
            if (_parentViewport == null)
                return;

            _uiPanel.bottomAnchor.absolute = _uiPanel.topAnchor.absolute = 0;
            _uiPanel.leftAnchor.absolute = _uiPanel.rightAnchor.absolute = 0;
        }

        /// <summary>
        /// Zoom factor: perspective depth / 550, or orthographicSize / 100, clamped to at least 1
        /// and then square-rooted. For example, depth 1100 gives 2 and then about 1.41; depth 300
        /// gives 0.55, clamped to 1; ortho size 400 gives 4 and then 2. The square root makes the
        /// gizmo grow more slowly than the distance.
        /// </summary>
        private void UpdateLayout()
        {
            var zoomDistance = _targetCamera.WorldToScreenPoint(_targetPosition).z / 550;

            if (_targetCamera.orthographic)
            {
                zoomDistance = _targetCamera.orthographicSize / 100;
            }
            if (zoomDistance < 1)
                zoomDistance = 1;

            zoomDistance = Mathf.Sqrt(zoomDistance);

            // 예외가 발생해서 종료될 수 있으므로 확인해줌. 매 프레임마다 지속적으로 제대로 제거되는지 확인해줌.
            if (IsDestroyed)
                return;
            var screenFocusPoint = _targetCamera.WorldToScreenPoint(_targetPosition);
            // Moves this UI root onto the target's screen position, as seen through the UI camera.
            transform.position = _uiCamera.ScreenToWorldPoint(screenFocusPoint);

            if (_targetCamera != null)
                RepositionMoveGuide(zoomDistance);
        }

        /// <summary>
        /// Shows each coordinate to one decimal, so x = 12.345 shows as 12.3. A field the user is
        /// editing is skipped so the typing is not overwritten.
        /// </summary>
        private void UpdateCoordinationText()
        {
            if (_coordinationInputX == null)
            {
                GetChildComponents();
            }
            if (!_coordinationInputX.isSelected)
            {
                _coordinationInputX.Set($"{_targetPosition.x:f1}", false);
            }
            if (!_coordinationInputY.isSelected)
            {
                _coordinationInputY.Set($"{_targetPosition.y:f1}", false);
            }
            if (!_coordinationInputZ.isSelected)
            {
                _coordinationInputZ.Set($"{_targetPosition.z:f1}", false);
            }
        }
        
        /// <summary>
        /// Intersects the line lineFrom + t·(lineTo − lineFrom) with the plane through pOrigin with
        /// normal pn, where t = dot(pn, pOrigin − lineFrom) / dot(pn, direction). If the line is
        /// parallel or the hit lies behind lineFrom (t &lt; 0), it returns lineTo. Example: plane z
        /// = 10 with normal (0,0,1) and a line from (0,0,0) to (0,0,2) gives numerator 2,
        /// denominator 10, t = 5, result (0,0,10).
        /// </summary>
        private Vector3 LineToPlaneIntersection(Vector3 pOrigin, Vector3 pn, Vector3 lineFrom, Vector3 lineTo)
        {
            var planeToLine = lineTo - lineFrom;
            var fromToPlane = lineFrom - pOrigin;

            var numerator = Vector3.Dot(pn, planeToLine);
            var denominator = -Vector3.Dot(pn, fromToPlane);

            // 평행할 경우 lineTo 리턴
            if (Mathf.Abs(numerator) < 0.0001f)
            {
                return lineTo;
            }

            var t = denominator / numerator;

            if (t < 0)
            {
                return lineTo;
            }

            return lineFrom + t * planeToLine;
        }

        /// <summary>
        /// Collision preventer callback: adopts the given position and moves the selection there.
        /// </summary>
        private void RecoverTargetBricksToPosition(Vector3 position)
        {
            _targetPosition = position;
            MoveTargetBricks();
        }
        #endregion
        #region Related With Move

        /// <summary>
        /// Selectables take precedence: the first one supplies the position and the rotation.
        /// Otherwise the header brick's center is mapped from sub-model local space to world space,
        /// and its rotation is combined with the parent matrix rotation. In global mode the
        /// rotation stays identity. With neither present it returns false and a default position.
        /// </summary>
        private bool GetReferenceTransform(out Vector3 position, out Quaternion rotation)
        {
            rotation = Quaternion.identity;

            if (_selectionManager.SelectingListSelectables.Count > 0)
            {
                var first = _selectionManager.SelectingListSelectables[0];
                position = first.Position;
                if (!IsUsingGlobalMove)
                    rotation = first.Rotation;

                return true;
            }
            else
            {
                var first = _selectionManager.HeaderBrick;
                if (first != null)
                {
                    position = SubModelEditingManager.Instance.ParentCombinedTransformMatrix.MultiplyPoint3x4(first.getCenter());
                    
                    if (!IsUsingGlobalMove)
                        rotation = Studio.Common.Matrix4x4Utility.GetQuaternionFromTransformMatrix(
                            SubModelEditingManager.Instance.ParentCombinedTransformMatrix) * first.Rotation;

                    return true;
                }

                position = default;
                return false;
            }
        }

        /// <summary>
        /// Moves everything by the difference between _targetPosition and the current reference
        /// point; for example, reference (10,0,0) and target (14,0,0) give a delta of (4,0,0). The
        /// header brick's position goes to world space, gets the delta, and goes back to local
        /// space through the inverse matrix. Here the false flag is passed, while the commit in
        /// ConfirmUpdateTargetBricks passes true. Because the reference is read again on every
        /// call, a repeat call with the same target gives a zero delta. When both kinds are
        /// selected, the delta is measured from the first selectable but is also applied to the
        /// header brick.
        /// </summary>
        private void MoveTargetBricks()
        {
            GetReferenceTransform(out var referencePoint, out _);

            var deltaPosition = _targetPosition - referencePoint;
            var first = _selectionManager.HeaderBrick;
            if (first != null)
            {
                var oldPosition = SubModelEditingManager.Instance.ParentCombinedTransformMatrix.MultiplyPoint3x4(first.Position);
                
                var newPosition = oldPosition + deltaPosition;
                var newPositionLocal = SubModelEditingManager.Instance.ParentCombinedTransformMatrix.inverse.MultiplyPoint3x4(newPosition);
                
                _belleMexWrapper.translateSelectingBricks(first, newPositionLocal, false);
            }
            
            
            // Selectables are shifted directly by the same world delta, and the loaded file is
            // flagged as modified.
            if (_selectionManager.SelectingListSelectables.Count > 0)
            {
                foreach (var selectable in _selectionManager.SelectingListSelectables)
                {
                    selectable.Position += deltaPosition;
                }

                _loadedFileService.LoadedFile.IsModified = true;
            }
        }
        #endregion
        #region Hit Test & Drag
        /// <summary>
        /// Casts a ray from the mouse through the viewport camera against the ActionPalette layer
        /// only, and returns whichever collider was hit. Callers decide whether it is a slider or
        /// the cube. With no camera or no hit it returns null and a zero point.
        /// </summary>
        private Transform HitTest(out Vector3 hitPoint)
        {
            if (_targetCamera == null)
            {
                hitPoint = Vector3.zero;
                return null;
            }

            var hitResult = UnityEngine.Physics.Raycast(_targetCamera.ScreenPointToRay(Input.mousePosition), out var raycastHit, float.PositiveInfinity,
                1 << LayerMask.NameToLayer("ActionPalette"));
            if (hitResult)
            {
                var retTr = raycastHit.collider.transform;
                hitPoint = raycastHit.point;
                return retTr;
            }

            hitPoint = Vector3.zero;
            return null;
        }

        /// <summary>
        /// Commits the drag: the header brick is translated to its own current matrix with the
        /// final flag, and the selection's initial transforms are refreshed. It returns false when
        /// there is no header brick, so OnDragEnd records no undo step in that case.
        /// </summary>
        private bool ConfirmUpdateTargetBricks()
        {
            _startDragPos.Set(0, 0, 0);

            var first = _selectionManager.HeaderBrick;
            if (first == null)
                return false;

            _belleMexWrapper.translateSelectingBricks(first, first.TransformMatrix, true);
            _selectionManager.updateInitialTransform();
            return true;
        }
        
        /// <summary>
        /// The plane faces the camera's forward axis and passes through (0,0,z). The result of
        /// Raycast is ignored; for a parallel ray Unity sets the distance to 0, which yields the
        /// ray origin.
        /// </summary>
        private Vector3 GetWorldPositionOnPlane(Vector3 screenPosition, float z)
        {
            var ray = _targetCamera.ScreenPointToRay(screenPosition);
            var plane = new Plane(_targetCamera.transform.forward, new Vector3(0, 0, z));
            plane.Raycast(ray, out var distance);
            return ray.GetPoint(distance);
        }

        /// <summary>
        /// Projects the mouse onto the slider axis. The plane is perpendicular to the view and
        /// passes through the target. newZ runs from the target to the point where the mouse ray
        /// meets that plane; newY is the projection of one unit along the axis. The result is
        /// |newZ|·cos θ − |newY|, the mouse offset along the projected axis minus a constant that
        /// cancels when OnDragSlider takes differences. Example: |newZ| = 9, θ = 0, |newY| = 1
        /// gives 8 before grid snapping. The result is snapped with the Y rule for the Y slider and
        /// the general rule otherwise.
        /// </summary>
        private Vector3 GetTargetPositionByDrag(Transform sliderTr)
        {
            var sliderPosition = _targetPosition;
            var testOffsetPosition = sliderTr.position + sliderTr.localRotation * Vector3.up;
            var cameraTr = _targetCamera.transform;
            var cameraZVector = cameraTr.forward;
            var cameraPos = cameraTr.position;
            // Only the z of a point 10000 units ahead of the target along the view is used, as the
            // far plane on which the mouse ray is sampled.
            var zPositionDown = (_targetPosition + cameraTr.forward * 10000).z;
            var cameraUpPoint = GetWorldPositionOnPlane(Input.mousePosition, zPositionDown);
            var downIntersection = LineToPlaneIntersection(sliderPosition, cameraZVector, cameraPos, cameraUpPoint);
            var upIntersection = LineToPlaneIntersection(sliderPosition, cameraZVector, cameraPos, testOffsetPosition);

            var newZ = downIntersection - sliderPosition;
            var newY = upIntersection - sliderPosition;

            var theta = Mathf.Acos(Vector3.Dot(newZ, newY) / newZ.magnitude / newY.magnitude);
            var result = newZ.magnitude * Mathf.Cos(theta) - newY.magnitude;
            var movingRay = (testOffsetPosition - sliderPosition).normalized;

            if (sliderTr == _sliderY_Tr)
            {
                result = Extenstions.RoundToGridUnitY(_preferences.BelleMexConfig.GridType, result);
            }
            else
            {
                result = Extenstions.RoundToGridUnit(_preferences.BelleMexConfig.GridType, result);
            }

            var ret = _targetPosition + movingRay * result;
            // A zero-length newZ or newY makes the angle NaN; in that case the axis tip is
            // returned instead.
            if (float.IsNaN(ret.x) || float.IsNaN(ret.y) || float.IsNaN(ret.z))
            {
                ret = testOffsetPosition;
            }
            return ret;
        }
        #endregion
        #region Related With Event
        /// <summary>
        /// Moves the target by the change in axis position since the last step; for example, a
        /// previous position of (10,0,0) and a new one of (14,0,0) shift the target by (4,0,0).
        /// _startDragPos advances even when the collision check rejects the step, so rejected
        /// motion is dropped and not accumulated.
        /// </summary>
        private void OnDragSlider(Transform targetSlider)
        {
            var position = GetTargetPositionByDrag(targetSlider);
            // slider가 camera의 up 벡터와 평행한 상황에서는 line-plane 계산에 이상이 발생함.
            if ((position - _startDragPos).magnitude > 1000)
            {
                position = _startDragPos;
            }

            var newTargetPosition = _targetPosition + (position - _startDragPos);
            _startDragPos = position;

            if (_preferences.BelleMexConfig.UseCollisionCheck)
            {
                if (collisionPreventerMove.dragProcess(newTargetPosition))
                {
                    _targetPosition = newTargetPosition;
                    MoveTargetBricks();
                }
            }
            else
            {
                _targetPosition = newTargetPosition;
                MoveTargetBricks();
            }
        }

        /// <summary>
        /// Puts the target and the coordinate text back in line with the selection; used on header
        /// brick changes, on the primitive transform signal, and when toggling global or local
        /// mode.
        /// </summary>
        private void UpdateReferenceTransform()
        {
            GetReferenceTransform(out _targetPosition, out _targetRotation);
            UpdateCoordinationText();
        }

        #endregion
        #region Handle Event From MouseHandler
        /// <summary>
        /// Any gizmo part under the last press consumes the click; only the center cube toggles
        /// between global and local orientation.
        /// </summary>
        public bool OnClick()
        {
            if (_hitTransform == null)
                return false;

            if (_hitTransform != _sliderX_Tr && _hitTransform != _sliderY_Tr && _hitTransform != _sliderZ_Tr &&
                _hitTransform == _centerCube_Tr)
            {
                IsUsingGlobalMove = !IsUsingGlobalMove;
                UpdateReferenceTransform();
            }

            return true;
        }

        public bool OnDoubleClick()
        {
            return false;
        }

        /// <summary>
        /// A press on a gizmo part claims the mouse and starts dragging mode; a release always
        /// returns false so other handlers still receive it.
        /// </summary>
        public bool OnPress(bool isDown)
        {
            if (isDown)
            {
                _hitTransform = HitTest(out _);
                if (_hitTransform != null)
                {
                    IsOnDragging = true;
                    return true;
                }
            }
            else
            {
                IsOnDragging = false;
            }

            return false;
        }

        /// <summary>
        /// The baseline is taken at the grab point, so the first OnDrag step moves only by how far
        /// the mouse has travelled since. The center cube still returns true, which consumes the
        /// drag even though nothing moves.
        /// </summary>
        public bool OnDragStart()
        {
            _tooltipService.HideTooltip();

            if (IsOnDragging)
            {
                if (_hitTransform == _sliderX_Tr ||
                    _hitTransform == _sliderY_Tr ||
                    _hitTransform == _sliderZ_Tr)
                {
                    _startDragPos = GetTargetPositionByDrag(_hitTransform);

                    if (_preferences.BelleMexConfig.UseCollisionCheck)
                    {
                        collisionPreventerMove.dragStart(_targetPosition);
                    }

                    SelectableTransformService.Instance.BeginTransformingSelectables(_selectionManager.SelectingListSelectables);
                }

                return true;
            }

            return false;
        }

        public bool OnDrag(Vector2 delta)
        {
            if (IsOnDragging)
            {
                if (_hitTransform == _sliderX_Tr ||
                    _hitTransform == _sliderY_Tr ||
                    _hitTransform == _sliderZ_Tr)
                {
                    OnDragSlider(_hitTransform);
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Commits and records an undo step only when a header brick was translated; collision
        /// tracking ends after the commit.
        /// </summary>
        public bool OnDragEnd()
        {
            if (IsOnDragging)
            {
                if (_hitTransform == _sliderX_Tr || _hitTransform == _sliderY_Tr || _hitTransform == _sliderZ_Tr)
                {
                    var isMoved = ConfirmUpdateTargetBricks();
                    SelectableTransformService.Instance.EndTransformingSelectables(isMoved ? UndoType.SubAction : UndoType.None);

                    if (_preferences.BelleMexConfig.UseCollisionCheck)
                    {
                        collisionPreventerMove.dragEnd();
                    }
                }

                IsOnDragging = false;
                return true;
            }

            return false;
        }
        public bool OnMouseMove(Vector2 delta)
        {
            return OnMouseMove();
        }

        /// <summary>
        /// If the hovered part has not changed, nothing is updated. Otherwise the previous part
        /// gets its default material back, the tooltip timer restarts with NGUI's tooltip delay,
        /// and the new part is highlighted. It returns false when nothing is hovered.
        /// </summary>
        public bool OnMouseMove()
        {
            var hit = HitTest(out _);
            if (hit != null && hit == _prevHoveredTransform)
            {
                return true;
            }

            if (_prevHoveredTransform != null)
            {
                Material material = null;
                if (_prevHoveredTransform == _sliderX_Tr)
                {
                    material = _sliderXDefaultMaterial;
                }
                else if (_prevHoveredTransform == _sliderY_Tr)
                {
                    material = _sliderYDefaultMaterial;
                }
                else if (_prevHoveredTransform == _sliderZ_Tr)
                {
                    material = _sliderZDefaultMaterial;
                }
                else if (_prevHoveredTransform == _centerCube_Tr)
                {
                    material = _centerCubeDefaultMaterial;
                }

                _prevHoveredTransform.GetComponent<MeshRenderer>().material = material;
            }

            _tooltipTime = Time.unscaledTime + UICamera.current.tooltipDelay;
            _prevHoveredTransform = hit;

            if (hit == null)
            {
                _tooltipService.HideTooltip();
                _tooltipTime = 0;
                return false;
            }
            if (hit == _sliderX_Tr || hit == _sliderY_Tr || hit == _sliderZ_Tr)
            {
                hit.GetComponent<MeshRenderer>().material = _sliderHoverMaterial;
            }
            else if (hit == _centerCube_Tr)
            {
                hit.GetComponent<MeshRenderer>().material = _centerCubeHoverMaterial;
            }

            return true;
        }
        #endregion
        /// <summary>
        /// Called every frame from Update. The tooltip is shown once, and then the timer is zeroed
        /// until the hover changes; with a 0.5 s delay and hovering that starts at t = 10, it
        /// appears on the first frame after 10.5.
        /// </summary>
        void HandleShowTooltip()
        {
            if (_prevHoveredTransform != null && _tooltipTime != 0 && Time.unscaledTime > _tooltipTime)
            {
                var tooltipText = _prevHoveredTransform.GetComponent<ToolTipText>();
                if (tooltipText != null)
                {
                    tooltipText.ShowTooltip();
                }

                _tooltipTime = 0;
            }
        }

        #region Event From Control
        /// <summary>
        /// Runs when any field loses focus and dims the panel. A field that fails to parse keeps
        /// its old value, and the bricks move only if a value changed. The closing refresh rewrites
        /// the text, so "abc" reverts to the current value and "3" shows as "3.0".
        /// </summary>
        void OnChangeCoordination()
        {
            var prevPosition = _targetPosition;
            _coordination_Tr.GetComponent<UIWidget>().alpha = 0.6f;

            if (float.TryParse(_coordinationInputX.value, out var x))
            {
                _targetPosition.x = x;
            }
            if (float.TryParse(_coordinationInputY.value, out var y))
            {
                _targetPosition.y = y;
            }
            if (float.TryParse(_coordinationInputZ.value, out var z))
            {
                _targetPosition.z = z;
            }

            if (_targetPosition != prevPosition)
            {
                MoveTargetBricks();
            }

            UpdateCoordinationText();
        }

        /// <summary>
        /// Full opacity while a coordinate field is being edited.
        /// </summary>
        void OnSelectCoordinationField()
        {
            _coordination_Tr.GetComponent<UIWidget>().alpha = 1;
        }
        #endregion
        
        private void HandleViewportChanged()
        {
            // Signal 에서 뷰포트 레이아웃 변경시 인스턴스 자체를 새로 생성하기 때문에 해당 인스턴스는 삭제.
            Destroy(gameObject);
        }

        /// <summary>
        /// Slider scale depends on GizmoScaleValue, so the layout is redone immediately instead of
        /// waiting for the next frame.
        /// </summary>
        private void HandleGizmoSizeChanged(bool previousValue, bool newValue)
        {
            UpdateLayout();
        }
        
        /// <summary>
        /// Submitting a field drops its focus, and leaving a field (onDeselected) is what applies
        /// the typed values. Every subscription here has a matching removal in OnDestroy.
        /// </summary>
        void InitEventListener()
        {
            EventDelegate.Add(_coordinationInputX.onSubmit, _coordinationInputX.RemoveFocus);
            EventDelegate.Add(_coordinationInputY.onSubmit, _coordinationInputY.RemoveFocus);
            EventDelegate.Add(_coordinationInputZ.onSubmit, _coordinationInputZ.RemoveFocus);

            EventDelegate.Add(_coordinationInputX.onDeselected, OnChangeCoordination);
            EventDelegate.Add(_coordinationInputY.onDeselected, OnChangeCoordination);
            EventDelegate.Add(_coordinationInputZ.onDeselected, OnChangeCoordination);

            EventDelegate.Add(_coordinationInputX.onSelected, OnSelectCoordinationField);
            EventDelegate.Add(_coordinationInputY.onSelected, OnSelectCoordinationField);
            EventDelegate.Add(_coordinationInputZ.onSelected, OnSelectCoordinationField);

            _selectionManager.onChangeHeaderBrick += UpdateReferenceTransform;
            KeyboardShortCutManager.onKey += HandleNavigationForMove;
           
            _signalBus.Subscribe<ViewportLayoutChangedSignal>(HandleViewportChanged);
            _signalBus.Subscribe<PrimitivesTransformChangedSignal>(UpdateReferenceTransform);
            _appearancePreferences.UseLargeGizmo.ValueChanged += HandleGizmoSizeChanged;
        }

        /// <summary>
        /// Uses the first NGUI UI camera. The names looked up must match the children of the
        /// control prefab, because Find returns null otherwise.
        /// </summary>
        private void GetChildComponents()
        {
            _uiCamera = UICamera.list.buffer[0].GetComponent<Camera>();
            _targetCamera = _parentViewport.ViewportCameraRig.RaycastCamera;

            _centerCube_Tr = _moveControlTr.Find("CenterCube");

            _sliderX_Tr = _moveControlTr.Find("Slider_X");
            _sliderY_Tr = _moveControlTr.Find("Slider_Y");
            _sliderZ_Tr = _moveControlTr.Find("Slider_Z");
        }

        /// <summary>
        /// Slash toggles global or local mode unless a text box has focus. Arrows are ignored while
        /// a coordinate field is selected. Non-arrow keys leave moveDir at zero and are not marked
        /// as handled.
        /// </summary>
        private void HandleNavigationForMove(KeyCode keyCode)
        {
            if (KeyboardShortCutManager.IsFocusInTextBox())
            {
                return;
            }

            if (keyCode == KeyCode.Slash)
            {
                KeyboardShortCutManager.IsKeyHandled = true;
                IsUsingGlobalMove = !IsUsingGlobalMove;
                UpdateReferenceTransform();
                return;
            }

            if (_coordinationInputX.isSelected || _coordinationInputY.isSelected || _coordinationInputZ.isSelected)
                return;

            var moveDir = Vector3.zero;
            var stepSize = 4f;
            var cameraTr = ViewportsManager.Instance.CurrentViewport.ViewportCameraRig.RaycastCamera.transform;
            switch (keyCode)
            {
                // Picks the slider whose up vector is most aligned with the camera's up, and keeps
                // that slider's sign so Up moves toward the top of the screen. Example: dots of
                // 0.3, −0.9 and 0.1 pick Y, and moveDir becomes −Y.up.
                case KeyCode.UpArrow:
                case KeyCode.DownArrow:
                    var dot_cu_screenUp = Vector3.Dot(cameraTr.transform.up, _sliderX_Tr.up);
                    var dot_cu_height = Vector3.Dot(cameraTr.up, _sliderY_Tr.up);
                    var dot_cu_screenFront = Vector3.Dot(cameraTr.up, _sliderZ_Tr.up);
                    if (Mathf.Abs(dot_cu_screenUp) >= Mathf.Abs(dot_cu_height) &&
                        Mathf.Abs(dot_cu_screenUp) >= Mathf.Abs(dot_cu_screenFront))
                    {
                        moveDir = _sliderX_Tr.up * dot_cu_screenUp / Mathf.Abs(dot_cu_screenUp);
                    }
                    else if (Mathf.Abs(dot_cu_height) >= Mathf.Abs(dot_cu_screenUp) &&
                             Mathf.Abs(dot_cu_height) >= Mathf.Abs(dot_cu_screenFront))
                    {
                        moveDir = _sliderY_Tr.up * dot_cu_height / Mathf.Abs(dot_cu_height);
                    }
                    else
                    {
                        moveDir = _sliderZ_Tr.up * dot_cu_screenFront / Mathf.Abs(dot_cu_screenFront);
                    }

                    moveDir *= (keyCode == KeyCode.UpArrow ? 1 : -1);
                    break;
                // Same rule with the camera's right vector, so Right moves toward the right of the
                // screen.
                case KeyCode.LeftArrow:
                case KeyCode.RightArrow:
                    var dot_cr_screenUp = Vector3.Dot(cameraTr.right, _sliderX_Tr.up);
                    var dot_cr_height = Vector3.Dot(cameraTr.right, _sliderY_Tr.up);
                    var dot_cr_screenFront = Vector3.Dot(cameraTr.right, _sliderZ_Tr.up);
                    if (Mathf.Abs(dot_cr_screenUp) >= Mathf.Abs(dot_cr_height) &&
                        Mathf.Abs(dot_cr_screenUp) >= Mathf.Abs(dot_cr_screenFront))
                    {
                        moveDir = _sliderX_Tr.up * dot_cr_screenUp / Mathf.Abs(dot_cr_screenUp);
                    }
                    else if (Mathf.Abs(dot_cr_height) >= Mathf.Abs(dot_cr_screenUp) &&
                             Mathf.Abs(dot_cr_height) >= Mathf.Abs(dot_cr_screenFront))
                    {
                        moveDir = _sliderY_Tr.up * dot_cr_height / Mathf.Abs(dot_cr_height);
                    }
                    else
                    {
                        moveDir = _sliderZ_Tr.up * dot_cr_screenFront / Mathf.Abs(dot_cr_screenFront);
                    }

                    moveDir *= (keyCode == KeyCode.RightArrow ? 1 : -1);
                    break;
            }

            // Step sizes: 4 by default, 1 with Alt, 20 with Shift, and 8 with Ctrl or Command,
            // checked in that order, so Alt wins. Shift + Right moves 20 units along the chosen
            // axis.
            if (KeyboardShortCutManager.IsAlt)
            {
                stepSize = 1.0f;
            }
            else if (KeyboardShortCutManager.IsShift)
            {
                stepSize = 20.0f;
            }
            else if (KeyboardShortCutManager.IsCommand || KeyboardShortCutManager.IsCtrl)
            {
                stepSize = 8.0f;
            }

            if (moveDir != Vector3.zero)
            {
                _targetPosition += moveDir * stepSize;
                MoveTargetBricks();
                KeyboardShortCutManager.IsKeyHandled = true;
            }
        }
    }
}

/*
 * Shows rotation arrows around one selectable and turns it while an arrow is dragged in the
 * viewport. Start needs Init to have run first: it takes the current viewport's raycast camera,
 * registers the tool as a viewport event handler and subscribes to layout changes. Update destroys
 * the tool once its target leaves the selection, and otherwise lays the arrows out each frame. A
 * press on an arrow arms a drag. OnDragStart picks that arrow's axis and opens a transform with
 * the transform service. OnDrag sets the rotation from the angle swept since the drag began, and
 * OnDragEnd, or destruction mid-drag, closes the transform as a new undo action.
 */
using System;
using System.Collections.Generic;
using Script.Preference;
using Script.Services;
using Script.StudioZenject.Signals;
using Script.UI_Script.Viewport;
using Script.UndoRedo;
using UnityEngine;
using Zenject;

namespace Script.UI_Script.RotationTool
{
    /// <summary>
    /// Rotation gizmo for a selectable object: an arrow per added axis around the target; dragging
    /// an arrow turns the target about that axis, recorded as one undo step when the drag ends.
    /// </summary>
    public class RotationToolSelectable : MonoBehaviour, IRotationToolSelectable, IViewportEventHandler
    {
        /// <summary>
        /// Base distance from the target to each arrow; RepositionRotationArrows multiplies it by
        /// the zoom factor from UpdateLayout.
        /// </summary>
        private const float k_ArrowDistance = 25;

        /// <summary>
        /// Base arrow scale, multiplied by GizmoScaleValue (1.6 with the large gizmo, giving 2.0)
        /// and then by the zoom factor.
        /// </summary>
        private readonly Vector3 _defaultRotateArrowScale = new Vector3(1.25f, 1.25f, 1.25f);

        [SerializeField] private GameObject _rotationArrowPrefab;

        /// <summary>
        /// Parallel to _rotationAxisQuaternionList: arrow i is drawn in axis frame i, so an arrow's
        /// index picks its axis.
        /// </summary>
        private readonly List<Transform> _rotateTrList = new List<Transform>();
        private readonly List<Quaternion> _rotationAxisQuaternionList = new List<Quaternion>();

        private IAppearancePreferences _appearancePreferences;
        private ISelectableTransformService _selectableTransformService;
        private SelectionManager _selectionManager;
        private SignalBus _signalBus;

        /// <summary>
        /// Set in Start; while it is still null, OnDestroy skips removing the handler.
        /// </summary>
        private Script.UI_Script.Viewport.Viewport _parentViewport;
        private Camera _worldCamera;
        private Transform _hitTransform;
        private bool _isOnDragging;
        /// <summary>
        /// Index into both lists, set from the hit arrow in OnDragStart and read by RotationAxis.
        /// </summary>
        private int _rotationAxisIndex;
        private Quaternion _initialRotation;
        private Vector3 _dragStartScreenPosition;
        private Vector3 _targetPosition;
        private Quaternion _targetRotation;

        public event Action OnDestroyed;

        public ISelectable TargetObject { get; set; }

        private float GizmoScaleValue
        {
            get { return _appearancePreferences.UseLargeGizmo.Value ? 1.6f : 1.0f; }
        }

        /// <summary>
        /// Same arrow frames as RotationTool: X tilts the Y arrow by 90 about Z, Z uses Euler(90, 180, 0).
        /// </summary>
        public void AddRotationAxis(IRotationToolSelectable.RotationArrowAxisT axisT = IRotationToolSelectable.RotationArrowAxisT.Y)
        {
            // Each call adds one frame and one arrow, so adding the same axis twice gives two
            // arrows. Y, the default, is the identity frame, so its axis is the target's own up.
            _rotationAxisQuaternionList.Add(axisT switch
            {
                IRotationToolSelectable.RotationArrowAxisT.X => Quaternion.Euler(0, 0, 90),
                IRotationToolSelectable.RotationArrowAxisT.Z => Quaternion.Euler(90, 180, 0),
                _ => Quaternion.identity
            });

            // The arrow is parented to the tool and appended at the same index as its frame.
            _rotateTrList.Add(Instantiate(_rotationArrowPrefab, transform).transform);
        }

        public void UpdateTargetPositionNRotation()
        {
            _targetPosition = TargetObject.Position;
            // While dragging, the frame stays at the rotation saved on press, so neither the
            // arrows nor the drag axis turn along with the target.
            _targetRotation = _isOnDragging ? _initialRotation : TargetObject.Rotation;
        }

        private void UpdateLayout()
        {
            // Start sets the camera, so nothing is laid out before Start.
            if (_worldCamera == null)
            {
                return;
            }

            UpdateTargetPositionNRotation();
            // Same zoom rule as RotationTool: screen depth / 550 (or orthographic size / 100), at least 1, square-rooted.
            var distanceToCamera = _worldCamera.orthographic
                ? _worldCamera.orthographicSize / 100
                : _worldCamera.WorldToScreenPoint(_targetPosition).z / 550;
            // Example: a perspective target at screen depth 2200 gives 4, and its root is 2. A
            // depth of 300 gives 0.55, which is raised to 1. An orthographic size of 400 gives 4,
            // and its root is 2.
            distanceToCamera = Mathf.Sqrt(Mathf.Max(distanceToCamera, 1));

            RotationToolUtility.RepositionRotationArrows(_rotateTrList, _rotationAxisQuaternionList, k_ArrowDistance,
                _defaultRotateArrowScale * GizmoScaleValue, distanceToCamera, _targetPosition, _targetRotation);
        }

        private Vector3 RotationAxis
        {
            // World axis of the drag. For X, Euler(0, 0, 90) turns up into (-1, 0, 0) before the
            // target's rotation applies.
            get { return _targetRotation * _rotationAxisQuaternionList[_rotationAxisIndex] * Vector3.up; }
        }

        private Transform HitTest()
        {
            var ray = _worldCamera.ScreenPointToRay(Input.mousePosition);
            // Only hits on the "ActionPalette" layer count, and only if the collider is one of
            // this tool's own arrows.
            if (UnityEngine.Physics.Raycast(ray, out RaycastHit hitInfo, float.PositiveInfinity, 1 << LayerMask.NameToLayer("ActionPalette"))
                && _rotateTrList.Contains(hitInfo.collider.transform))
            {
                return hitInfo.collider.transform;
            }

            return null;
        }

        /// <summary>
        /// Where the pointer's ray meets the plane of rotation through the target.
        /// </summary>
        private Vector3 GetPointOnRotationPlane(Vector3 screenPosition)
        {
            var ray = _worldCamera.ScreenPointToRay(screenPosition);
            // The line runs from the ray origin through a point one unit along the ray. If the ray
            // is parallel to the plane or meets it behind the origin, the utility returns that
            // point instead.
            return RotationToolUtility.LineToPlaneIntersection(_targetPosition, RotationAxis, ray.origin, ray.GetPoint(1));
        }

        public bool OnClick()
        {
            // The click is consumed only when the last press hit an arrow.
            return _hitTransform != null;
        }

        public bool OnDoubleClick()
        {
            return false;
        }

        public bool OnPress(bool isDown)
        {
            if (isDown)
            {
                _hitTransform = HitTest();
                _isOnDragging = _hitTransform != null;
                // Saved so the arrows and the axis keep this frame for the whole drag.
                _initialRotation = TargetObject.Rotation;
                return _isOnDragging;
            }

            // On release, reports whether the press had hit an arrow and clears the flag, so later
            // drag events are not consumed.
            var isOnDragging = _isOnDragging;
            _isOnDragging = false;
            return isOnDragging;
        }

        public bool OnDragStart()
        {
            if (!_isOnDragging)
            {
                return false;
            }

            // The hit transform came from _rotateTrList, so IndexOf finds its index.
            _rotationAxisIndex = _rotateTrList.IndexOf(_hitTransform);
            // _isOnDragging is already true here, so the frame used becomes _initialRotation.
            UpdateTargetPositionNRotation();
            _dragStartScreenPosition = Input.mousePosition;
            _selectableTransformService.BeginTransformingSelectable(TargetObject);
            return true;
        }

        public bool OnDrag(Vector2 delta)
        {
            if (!_isOnDragging)
            {
                return false;
            }

            // Both points are taken relative to the target on the same plane. Example with axis
            // up: from along +X and to along +Z gives SignedAngle -90.
            var from = GetPointOnRotationPlane(_dragStartScreenPosition) - _targetPosition;
            var to = GetPointOnRotationPlane(Input.mousePosition) - _targetPosition;
            var degree = Vector3.SignedAngle(from, to, RotationAxis);
            if (!float.IsNaN(degree))
            {
                // The angle is always applied to the rotation saved on press rather than added up,
                // so each frame sets the total turn since the drag began.
                TargetObject.Rotation = Quaternion.AngleAxis(degree, RotationAxis) * _initialRotation;
            }

            return true;
        }

        public bool OnDragEnd()
        {
            if (!_isOnDragging)
            {
                return false;
            }

            _isOnDragging = false;
            // Closes the transform that OnDragStart opened, as one undo step.
            _selectableTransformService.EndTransformingSelectables(UndoType.NewAction);
            return true;
        }

        public bool OnMouseMove(Vector2 delta)
        {
            // Mouse moves are consumed while dragging or while the pointer is over an arrow.
            return _isOnDragging || HitTest() != null;
        }

        private void HandleViewportChanged()
        {
            Destroy();
        }

        private void Start()
        {
            _parentViewport = ViewportsManager.Instance.CurrentViewport;
            _worldCamera = _parentViewport.ViewportCameraRig.RaycastCamera;
            // Removed again in OnDestroy.
            _parentViewport.ViewportBrickControl.ViewportEventHandlers.Add(this);
            _signalBus.Subscribe<ViewportLayoutChangedSignal>(HandleViewportChanged);
            UpdateLayout();
        }

        /// <summary>
        /// The tool lives while its target stays selected.
        /// </summary>
        private void Update()
        {
            if (TargetObject == null || !_selectionManager.SelectingListSelectables.Contains(TargetObject))
            {
                Destroy();
                return;
            }

            UpdateLayout();
        }

        public void Destroy()
        {
            // DestroyImmediate runs OnDestroy at once, so the handler and the subscription are
            // gone before the caller continues.
            DestroyImmediate(gameObject);
        }

        private void OnDestroy()
        {
            // If the tool is destroyed mid-drag, the transform is still closed, so the turn made
            // so far becomes an undo step.
            if (_isOnDragging)
            {
                _selectableTransformService.EndTransformingSelectables(UndoType.NewAction);
            }

            if (_parentViewport != null)
            {
                _parentViewport.ViewportBrickControl.ViewportEventHandlers.Remove(this);
            }

            // TryUnsubscribe does not throw when there is no subscription.
            _signalBus.TryUnsubscribe<ViewportLayoutChangedSignal>(HandleViewportChanged);
            OnDestroyed?.Invoke();
        }

        [Inject]
        public void Init(IAppearancePreferences appearancePreferences, ISelectableTransformService selectableTransformService,
            SelectionManager selectionManager, SignalBus signalBus)
        {
            _appearancePreferences = appearancePreferences;
            _selectableTransformService = selectableTransformService;
            _selectionManager = selectionManager;
            _signalBus = signalBus;
        }
    }
}

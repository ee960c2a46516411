/*
 * Box selection and reorder lookup for the part list in the step editor viewport. OnPress records
 * the mouse start, and OnDragStart caches the part items with their colliders and shows the box.
 * OnDrag, and scrolling during a drag, recompute the box in world space. Each recompute adds or
 * removes parts so the selection matches the overlap. OnDragEnd hides the box.
 * GetNearestPartItemFromMousePointingRowForReorder separately picks the item in the mouse's row
 * that is closest along X.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Infohazard.Core;
using UnityEngine;

namespace Script.InstructionMaker.StepEditor
{
    public class Ins_StepEditor_Viewport_PartListBoxSelect : MonoBehaviour
    {
        private const int k_RectEdgeCount = 4;
        
        [SerializeField]
        UISprite _areaSelectionBox;
        
        [SerializeField]
        Transform _partViewParent;
        
        private readonly Edge2d[] _rectEdges = new Edge2d[k_RectEdgeCount];

        /// <summary>
        /// A snapshot taken at drag start; items created during the drag aren't tested.
        /// </summary>
        private List<(Ins_StepEditor_PartItem part, BoxCollider collider)> _partViews;

        private Camera _uiCamera;

        private Vector2 _dragStartMousePos;
        
        private bool _isDraggingBox;

        private bool _needsBoxUpdate;
        
        void Start()
        {
            // The first registered UI camera does all screen-to-world conversions here.
            _uiCamera = UICamera.list.buffer[0].cachedCamera;
            UICamera.onScroll += UICamera_OnScroll;
        }

        private void OnPress()
        {
            // The start is kept in screen pixels; GetSelectionBoxRect converts both corners to
            // world space.
            _dragStartMousePos.x = UnityEngine.Input.mousePosition.x;
            _dragStartMousePos.y = UnityEngine.Input.mousePosition.y;
        }

        private void OnClick()
        {
            // A click here clears the whole selection.
            SelectionManager.Instance.clearSelection();
        }

        private void OnDragStart()
        {
            _partViews = _partViewParent
                        .GetComponentsInChildren<Ins_StepEditor_PartItem>()
                        .Select(i => (part: i, collider: i.GetComponent<BoxCollider>()))
                        .ToList();
            _areaSelectionBox.gameObject.SetActive(true);
            _isDraggingBox = true;
        }
        
        private void OnDragEnd()
        {
            _areaSelectionBox.gameObject.SetActive(false);
            _isDraggingBox = false;
        }

        private void OnDrag(Vector2 delta)
        {
            UpdateSelectionBox();
        }
        
        private void UICamera_OnScroll(GameObject go, float delta)
        {
            // Scrolling moves items under a stationary mouse, so the box and selection need
            // recomputing; the flag defers this to LateUpdate, at most once per frame.
            if(_isDraggingBox) _needsBoxUpdate = true;
        }

        private void LateUpdate()
        {
            if (_isDraggingBox && _needsBoxUpdate)
            {
                UpdateSelectionBox();
            }
        }

        private void UpdateSelectionBox()
        {
            // Cleared first so a drag update and a scroll in the same frame don't recompute twice.
            _needsBoxUpdate = false;
            GetSelectionBoxRect(out var localSize, out var worldRect);
            UpdateSelectionBoxVisual(worldRect, localSize);
            UpdateSelectedParts(worldRect);
        }

        private void UpdateSelectedParts(Rect worldRect)
        {
            // Only parts whose state differs are changed, and each change passes false as the
            // second argument.
            foreach (var partView in _partViews)
            {
                Bounds colliderBounds = partView.collider.bounds;
                // The overlap test uses only X and Y; depth is ignored.
                Rect colliderRect = new Rect(colliderBounds.min.ToXY(), colliderBounds.size.ToXY());

                var part = partView.part.PartItemMeta.Part;
                var shouldBeSelected = colliderRect.Overlaps(worldRect);
                var currentlySelected = part.IsSelected;

                if (shouldBeSelected && !currentlySelected)
                {
                    SelectionManager.Instance.addToSelection(part, false);
                }
                else if(!shouldBeSelected & currentlySelected)
                {
                    SelectionManager.Instance.removeFromSelection(part, false);
                }
            }
        }

        private void UpdateSelectionBoxVisual(Rect worldRect, Vector2 localSize)
        {
            // The sprite is placed at the rect's top-left corner (xMin, yMax).
            _areaSelectionBox.transform.position = new Vector3(worldRect.xMin, worldRect.yMax);
            _areaSelectionBox.width = Mathf.RoundToInt(localSize.x);
            _areaSelectionBox.height = Mathf.RoundToInt(localSize.y);
        }

        private void GetSelectionBoxRect(out Vector2 localSize, out Rect worldRect)
        {
            var currentMousePos = (Vector2) UnityEngine.Input.mousePosition;
            // Ordering the corners allows a drag in any direction, e.g. start (300,100) and
            // current (200,250) give left 200, right 300, bottom 100, top 250.
            var left = Mathf.Min(_dragStartMousePos.x, currentMousePos.x);
            var top = Mathf.Max(_dragStartMousePos.y, currentMousePos.y);
            var right = Mathf.Max(_dragStartMousePos.x, currentMousePos.x);
            var bottom = Mathf.Min(_dragStartMousePos.y, currentMousePos.y);

            var min = _uiCamera.ScreenToWorldPoint(new Vector3(left, bottom)).ToXY();
            var max = _uiCamera.ScreenToWorldPoint(new Vector3(right, top)).ToXY();
            var worldSize = max - min;

            // The world size is turned into the sprite's local units to set width and height.
            localSize = _areaSelectionBox.transform.InverseTransformVector(worldSize.AsXY()).ToXY();
            worldRect = new Rect(min, worldSize);
        }
        
        public Ins_StepEditor_PartItem GetNearestPartItemFromMousePointingRowForReorder()
        {
            Ins_StepEditor_PartItem nearestItem = null;
            var mousePos = (Vector2) UnityEngine.Input.mousePosition;
            var worldMousePos = _uiCamera.ScreenToWorldPoint(mousePos);

            float mostXDistance = float.MaxValue;
            
            // Among the items in the mouse's row, pick the one closest along the X axis
            foreach (var partItem in _partViewParent.GetComponentsInChildren<Ins_StepEditor_PartItem>())
            {
                UIWidget widget = partItem.GetComponent<UIWidget>();
                var worldCorners = widget.worldCorners;

                // The lower edge is inclusive and the upper edge exclusive, so a mouse on a shared
                // edge falls into one row.
                if (worldMousePos.y >= worldCorners[0].y && worldMousePos.y < worldCorners[1].y)
                {
                    float xDistance = Mathf.Abs(worldMousePos.x - widget.worldCenter.x);

                    if (xDistance < mostXDistance)
                    {
                        mostXDistance = xDistance;
                        nearestItem = partItem;
                    }
                }
            }
            
            return nearestItem;
        }
    }
}

/*
 * Holds the current selection as two separate lists: parts, and selectables. Parts also carry a
 * header part, a sub-selection set and the matrix each had when it was added. Every add or remove
 * that changes a list runs the onChanged delegates once. HeaderBrick and IsOnDraggingBrick raise
 * their own callbacks, but only when their value actually changes. clearSelection resets every
 * piece of state, including the drag maps and flags. The constructor publishes the instance
 * through Instance, and the same object is also passed in where it is injected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Script.Supports;
using UnityEngine;

/// <summary>
/// The selected parts and selectables, the part the pointer is over, and the state of a drag. The
/// header brick is the part the tools are anchored to; parts added as a sub selection (such as the
/// parts a rotation carries along) never become it.
/// </summary>
public class SelectionManager
{
    /// <summary>
    /// Order of addition is kept; the header falls back to the first non-sub part in this order.
    /// </summary>
    private readonly List<LDrawPart> selectingList = new List<LDrawPart>();
    private readonly List<ISelectable> selectingListSelectables = new List<ISelectable>();
    /// <summary>
    /// Parts added as a sub selection; AddPart never makes them the header.
    /// </summary>
    private readonly HashSet<LDrawPart> subSelection = new HashSet<LDrawPart>();
    private LDrawPart headerBrick;
    private bool isOnDraggingBrick;

    /// <summary>
    /// EventDelegate lists run through NotifyChange, clearSelection and
    /// NotifyonChangeDraggingState.
    /// </summary>
    public List<EventDelegate> onChanged = new List<EventDelegate>();
    public List<EventDelegate> onCleared = new List<EventDelegate>();
    public List<EventDelegate> onChangeDraggingState = new List<EventDelegate>();
    public Action onChangeHeaderBrick;
    public Action onPostChangeDraggingState;
    public Action onPrepareClear;

    public static SelectionManager Instance { get; private set; }

    public SelectionManager()
    {
        // Each construction replaces Instance, so the static points at the last one made.
        Instance = this;
    }

    public List<LDrawPart> SelectingList => selectingList;
    public List<ISelectable> SelectingListSelectables => selectingListSelectables;
    public int SelectingCount => selectingList.Count;

    /// <summary>
    /// The selection in model order: by step, then by place in the step.
    /// </summary>
    public List<LDrawPart> SortedSelectingList =>
        selectingList.OrderBy(p => p.ParentStep?.Index ?? int.MaxValue).ThenBy(p => p.ParentStep?.SubPrimitives.IndexOf(p) ?? 0).ToList();

    public LDrawPart HeaderBrick
    {
        get => headerBrick;
        set {
            // Setting the same part again raises no onChangeHeaderBrick.
            if (headerBrick == value)
                return;
            headerBrick = value;
            onChangeHeaderBrick?.Invoke();
        }
    }

    public LDrawPart SelectingSubBrick { get; set; }
    public LDrawPart DraggingBrick { get; set; }
    public ISelectable DraggingSelectable { get; set; }
    public bool IsOnDraggingBrickByPaste { get; set; }

    public bool IsOnDraggingBrick
    {
        get => isOnDraggingBrick;
        set {
            // Only a real change runs the dragging-state callbacks.
            if (isOnDraggingBrick == value)
                return;
            isOnDraggingBrick = value;
            NotifyonChangeDraggingState();
        }
    }

    public PointingBrickInfo PointingBrickInfo { get; set; } = new PointingBrickInfo();
    /// <summary>
    /// Filled by ShiftPreviousPointingBricks and reset by ClearPreviousPointingBricks.
    /// </summary>
    public PointingBrickInfo PreviousPointingBrickInfo { get; private set; } = new PointingBrickInfo();
    public Vector3 PointingPosInWorld { get; set; }
    public Vector3 StartBrickPosInWorld { get; set; }
    public Vector3 StartHitPosInWorld { get; set; }

    /// <summary>
    /// Where the selected parts stood when they were picked up, for the undo of a move.
    /// </summary>
    public Dictionary<LDrawPart, Matrix4x4> InitialTransformMap { get; } = new Dictionary<LDrawPart, Matrix4x4>();

    /// <summary>
    /// Where the selection stood when the drag began.
    /// </summary>
    public Dictionary<LDrawPart, Matrix4x4> DraggingTransformMap { get; } = new Dictionary<LDrawPart, Matrix4x4>();
    /// <summary>
    /// Filled by updateDraggingTransform as TRS matrices of each selectable's position, rotation
    /// and scale.
    /// </summary>
    public Dictionary<ISelectable, Matrix4x4> DraggingTransformMapSelectables { get; } = new Dictionary<ISelectable, Matrix4x4>();

    /// <summary>
    /// The lowest part: the one whose bounds reach furthest down (+y).
    /// </summary>
    public LDrawPart BottomBrick => selectingList.Count == 0 ? null : selectingList.OrderByDescending(p => p.getRightBottomFarCorner().y).First();

    /// <summary>
    /// With no known geometry this is the origin, because the bounds fall back to zero at the
    /// origin.
    /// </summary>
    public Vector3 CenterOfSelectingList => getBoundsOfSelectingBricks().center;
    public Vector3 CenterOfSelectingListSelectables => GetBoundsOfSelectingSelectables().center;

    #region Parts

    public bool isAlreadySelecting(LDrawPart part)
    {
        // A null part counts as not selected.
        return part != null && selectingList.Contains(part);
    }

    public void addToSelection(LDrawPart part, bool isSubSelection = false)
    {
        // NotifyChange runs only when the part was actually added.
        if (AddPart(part, isSubSelection))
            NotifyChange();
    }

    public void addToSelection(IEnumerable<LDrawPart> partList, bool isSubSelection = false)
    {
        // The input is copied first, and at most one notification is sent for the whole batch.
        // Example: [a, b, a] with a and b new adds a and b, skips the second a, and notifies once.
        bool changed = false;
        foreach (var part in partList.ToList())
            changed |= AddPart(part, isSubSelection);
        if (changed)
            NotifyChange();
    }

    private bool AddPart(LDrawPart part, bool isSubSelection)
    {
        // Null and duplicate parts are ignored and report no change.
        if (part == null || selectingList.Contains(part))
            return false;
        selectingList.Add(part);
        part.IsSelected = true;
        // Remembers where the part stood on selection; removeFromSelection and clearSelection drop
        // the entry.
        InitialTransformMap[part] = part.TransformMatrix;
        // Only a non-sub part can become the header, and only while there is none. Example: adding
        // s as a sub part and then b makes b the header.
        if (isSubSelection)
            subSelection.Add(part);
        else if (headerBrick == null)
            HeaderBrick = part;
        return true;
    }

    public void removeFromSelection(LDrawPart part, bool isSubSelection = false)
    {
        // Parts not in the list are ignored without notification.
        if (part == null || !selectingList.Remove(part))
            return;
        part.IsSelected = false;
        InitialTransformMap.Remove(part);
        subSelection.Remove(part);
        if (SelectingSubBrick == part)
            SelectingSubBrick = null;
        // The header passes to the first remaining non-sub part, or to null. Example: with [s
        // (sub), b, c] and b the header, removing b makes c the header.
        if (headerBrick == part)
            HeaderBrick = selectingList.FirstOrDefault(p => !subSelection.Contains(p));
        NotifyChange();
    }

    public void clearSelection()
    {
        // Called before anything is cleared, so listeners still see the old selection.
        onPrepareClear?.Invoke();
        foreach (var part in selectingList)
            part.IsSelected = false;
        foreach (var selectable in selectingListSelectables)
            selectable.IsSelected = false;
        selectingList.Clear();
        selectingListSelectables.Clear();
        subSelection.Clear();
        InitialTransformMap.Clear();
        DraggingTransformMap.Clear();
        DraggingTransformMapSelectables.Clear();
        SelectingSubBrick = null;
        DraggingBrick = null;
        DraggingSelectable = null;
        IsOnDraggingBrickByPaste = false;
        // Through the setter, so the dragging callbacks run only if a drag was on.
        IsOnDraggingBrick = false;
        HeaderBrick = null;
        // onCleared runs before onChanged.
        EventDelegate.Execute(onCleared);
        NotifyChange();
    }

    #endregion

    #region Selectables

    public void AddToSelection(ISelectable selectable)
    {
        // Selectables have no header or sub selection; null and duplicates are ignored.
        if (selectable == null || selectingListSelectables.Contains(selectable))
            return;
        selectingListSelectables.Add(selectable);
        selectable.IsSelected = true;
        NotifyChange();
    }

    public void RemoveFromSelection(ISelectable selectable)
    {
        if (selectable == null || !selectingListSelectables.Remove(selectable))
            return;
        selectable.IsSelected = false;
        DraggingTransformMapSelectables.Remove(selectable);
        NotifyChange();
    }

    public void ClearSelectionOnlySelectables()
    {
        // Returns without notifying when nothing is selected, unlike clearSelection.
        if (selectingListSelectables.Count == 0)
            return;
        foreach (var selectable in selectingListSelectables)
            selectable.IsSelected = false;
        selectingListSelectables.Clear();
        DraggingTransformMapSelectables.Clear();
        DraggingSelectable = null;
        NotifyChange();
    }

    #endregion

    #region Transforms and bounds

    public void updateInitialTransform()
    {
        // Rebuilt from the current matrices of the selected parts.
        InitialTransformMap.Clear();
        foreach (var part in selectingList)
            InitialTransformMap[part] = part.TransformMatrix;
    }

    public void updateDraggingTransform()
    {
        // Snapshots both lists at once, as matrices of their current transforms.
        DraggingTransformMap.Clear();
        foreach (var part in selectingList)
            DraggingTransformMap[part] = part.TransformMatrix;
        DraggingTransformMapSelectables.Clear();
        foreach (var selectable in selectingListSelectables)
            DraggingTransformMapSelectables[selectable] = Matrix4x4.TRS(selectable.Position, selectable.Rotation, selectable.Scale);
    }

    public Bounds getBoundsOfSelectingBricks()
    {
        return getBoundsBricks(selectingList);
    }

    /// <summary>
    /// The bounds around the parts whose geometry is known; empty at the origin when none is.
    /// </summary>
    public static Bounds getBoundsBricks(IEnumerable<LDrawPart> parts)
    {
        // The bounds start at the first known corner with zero size, so a single corner yields a
        // zero-size box. Parts whose corners are null are skipped.
        Bounds? bounds = null;
        foreach (var part in parts)
        {
            var corners = part.getBoundsVertices();
            if (corners == null)
                continue;
            foreach (var corner in corners)
            {
                if (bounds == null)
                    bounds = new Bounds(corner, Vector3.zero);
                else
                {
                    var b = bounds.Value;
                    b.Encapsulate(corner);
                    bounds = b;
                }
            }
        }
        // With no parts, or no known corners, the result is a zero box at the origin.
        return bounds ?? new Bounds(Vector3.zero, Vector3.zero);
    }

    public Bounds GetBoundsOfSelectingSelectables()
    {
        Bounds? bounds = null;
        foreach (var selectable in selectingListSelectables)
        {
            // Each box is centred on the selectable's Position, sized by LocalSize scaled per
            // component by Scale. Example: (2, 1, 1) at scale (3, 1, 1) gives (6, 1, 1).
            var b = new Bounds(selectable.Position, Vector3.Scale(selectable.LocalSize, selectable.Scale));
            if (bounds == null)
                bounds = b;
            else
            {
                var all = bounds.Value;
                all.Encapsulate(b);
                bounds = all;
            }
        }
        return bounds ?? new Bounds(Vector3.zero, Vector3.zero);
    }

    #endregion

    #region Pointing and notification

    public void ShiftPreviousPointingBricks()
    {
        // The current info becomes the previous one, and pointing starts again from a fresh info.
        PreviousPointingBrickInfo = PointingBrickInfo;
        PointingBrickInfo = new PointingBrickInfo();
    }

    public void ClearPreviousPointingBricks()
    {
        PreviousPointingBrickInfo = new PointingBrickInfo();
    }

    public void NotifyChange()
    {
        EventDelegate.Execute(onChanged);
    }

    public void NotifyonChangeDraggingState()
    {
        // The EventDelegate list runs first, then the post callback.
        EventDelegate.Execute(onChangeDraggingState);
        onPostChangeDraggingState?.Invoke();
    }

    #endregion
}

/*
 * The connection map is built lazily: change events only set a dirty flag, and the next query
 * rebuilds it from the edited model's parts. Snapping rebuilds its screen grid on every call. All
 * other parts' connectivities are sampled into cells, and the dragged part's connectivities are
 * placed at the candidate transform. The nearest connectable pair of the same kind is then
 * searched in the 3×3 cells around each dragged sample. The index table is shared by both builds:
 * the grid build clears it, so it must run before the dragging infos register theirs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Script.Services;
using Script.Supports;
using Script.Supports.Utils;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Mathematics;
using UnityEngine;

/// <summary>
/// The connections between the parts of the model being edited, rebuilt after it changes, and the
/// snapping of dragged parts: the connectivities of the model are sampled on a screen-space grid,
/// and a dragged connectivity snaps to the nearest connectable sample around it on screen.
/// </summary>
public class GlobalConnectivityManager
{
    private readonly ConnectivityTool _tool = new ConnectivityTool();
    /// <summary>
    /// Each Register call appends here, so the Index stored in a native info leads back to its
    /// connectivity through GetConnectivityAtIndex. The list is cleared at the start of each grid
    /// build, so indices are only valid for the current snap.
    /// </summary>
    private readonly List<IConnectivity> _indexedConnectivities = new List<IConnectivity>();
    /// <summary>
    /// Starts true, so the first query builds the map.
    /// </summary>
    private bool _isDirty = true;
    /// <summary>
    /// The grid's cell counts along x and y; cell (x, y) is stored at x + y * width.
    /// </summary>
    private int2 _gridDimensions;

    /// <summary>
    /// Holds the most recently constructed manager.
    /// </summary>
    public static GlobalConnectivityManager Instance { get; private set; }

    /// <summary>
    /// Raised on each MarkDirty, before any rebuild; the rebuild itself waits for the next query.
    /// </summary>
    public event Action Updated;

    public GridType ConnectivityGridSize { get; } = GridType.Coarse;
    /// <summary>
    /// The grid and both dragging lists are replaced on each snap attempt.
    /// </summary>
    public NativeArray<ScreenSpaceGridCell> ScreenSpaceConnectivityGrid { get; private set; } = new NativeArray<ScreenSpaceGridCell>(0, Allocator.Temp);
    public NativeList<NativeConnectivityInfo> DraggingConnInfoList { get; private set; } = new NativeList<NativeConnectivityInfo>(Allocator.Temp);
    public NativeList<NativeConnectivityInfo> DraggingMatrixItemInfoList { get; private set; } = new NativeList<NativeConnectivityInfo>(Allocator.Temp);

    public GlobalConnectivityManager()
    {
        Instance = this;
    }

    public Dictionary<IConnectivity, HashSet<IConnectivity>> connectionMap => Built.connectionMap;

    private ConnectivityTool Built
    {
        get
        {
            // Clears the flag before rebuilding. With no edited model, the map is built from an
            // empty part list.
            if (_isDirty)
            {
                _isDirty = false;
                _tool.RebuildAll(EditedModel?.SubLDrawPartsList ?? new List<LDrawPart>());
            }
            return _tool;
        }
    }

    private static LDrawModel EditedModel
    {
        get
        {
            // A part being edited as an assembly comes first, then a submodel being edited.
            // Without either, the loaded file's active model is used.
            var editingPart = AssemblyManager.Instance?.EditingPart ?? SubModelEditingManager.Instance?.EditingPart;
            return editingPart != null ? editingPart.Model : LoadedFileService.Instance?.LoadedFile?.ActiveModel;
        }
    }

    public void initEventListenerForGameWorld()
    {
        LoadedFileService.Instance.FileChanged += MarkDirty;
        LoadedFileService.Instance.ActiveModelChanged += MarkDirty;
        if (UndoRedoManager.Instance != null)
            UndoRedoManager.Instance.onChanged += MarkDirty;
    }

    /// <summary>
    /// The arguments are not read: any addition or removal marks the whole map stale.
    /// </summary>
    public void addPart(LDrawPart part) => MarkDirty();

    public void removePart(LDrawStep step, LDrawPart part) => MarkDirty();

    private void MarkDirty()
    {
        _isDirty = true;
        Updated?.Invoke();
    }

    public IConnectivity GetConnectivityAtIndex(int index) => _indexedConnectivities[index];

    /// <summary>
    /// Goes to ConnectivityTool.Instance rather than through Built, so this check does not trigger
    /// a rebuild.
    /// </summary>
    public static bool IsRotatableConnectedConnection(IConnectivity connA, IConnectivity connB) =>
        ConnectivityTool.Instance.IsRotatiblyConnectedConnection(connA, connB);

    public ICollection<IConnectivity> getDirectlyConnectedConnectivities(IConnectivity conn) => Built.getDirectlyConnectedConnectivities(conn);

    public ICollection<IConnectivity> getDirectlyConnectedConnectivitiesWithRotatible(IConnectivity conn) =>
        Built.getDirectlyConnectedConnectivitiesWithRotatible(conn);

    /// <summary>
    /// The connectivities joined to conn that belong to selected parts.
    /// </summary>
    public ICollection<IConnectivity> getDirectlyConnectedConnectivitiesOfSelectingBricks(IConnectivity conn) =>
        getDirectlyConnectedConnectivities(conn)?.Where(c => SelectionManager.Instance.isAlreadySelecting(c.ParentTransformable as LDrawPart)).ToList();

    public ICollection<LDrawPart> getConnectedParts(LDrawPart part) => Built.getConnectedParts(part);

    /// <summary>
    /// The parts that turn with the part of conn about conn, that part included; when given, only
    /// parts in includedParts and none in excludedParts.
    /// </summary>
    public ICollection<LDrawPart> getConnectedPartsForRotation(IConnectivity conn, ICollection<LDrawPart> includedParts = null, ICollection<LDrawPart> excludedParts = null)
    {
        var parts = Built.getConnectedPartsForRotation(conn);
        // With neither filter given, the built result is returned as it is. Otherwise a filtered
        // copy is returned.
        if (includedParts == null && excludedParts == null)
            return parts;
        return parts.Where(p => (includedParts == null || includedParts.Contains(p)) && (excludedParts == null || !excludedParts.Contains(p))).ToList();
    }

    /// <summary>
    /// Where the dragged brick snaps when brought to brickPos: true with its new transform when one
    /// of its connectivities lands near a connectable one of the model on screen.
    /// </summary>
    public bool getTransformToSnapIn(out Matrix4x4 newTransform, ViewportCameraRig cameraRig, bool isNotOnBrick, Vector3 brickPos, Vector3 hittedPos,
        LDrawPart draggingBrick, bool isNothingHitted)
    {
        newTransform = Matrix4x4.identity;
        // Returns false, with an identity transform, when there is no dragged brick or snap-in is
        // turned off.
        if (draggingBrick == null || !Preferences.Instance.BelleMexConfig.UseSnapIn)
            return false;
        var selectionManager = SelectionManager.Instance;
        // The rotation comes from the drag's transform map, else from the initial transform map,
        // else from the brick's current transform.
        if (!selectionManager.DraggingTransformMap.TryGetValue(draggingBrick, out var initial) &&
            !selectionManager.InitialTransformMap.TryGetValue(draggingBrick, out initial))
            initial = draggingBrick.TransformMatrix;
        // The candidate keeps only that rotation, placed at brickPos with unit scale.
        var candidate = Matrix4x4.TRS(brickPos, initial.rotation, Vector3.one);
        // The whole selection counts as moving, so none of the selected parts is a snap target.
        return TrySnap(cameraRig.RaycastCamera, draggingBrick, candidate, selectionManager.SelectingList, out newTransform);
    }

    /// <summary>
    /// The same for a part inside the flexible part being shaped, brought to hittedPos.
    /// </summary>
    public bool getTransformToSnapInForSubBrick(out Matrix4x4 newTransform, ViewportCameraRig cameraRig, Vector3 hittedPos, LDrawPart subBrick,
        bool isOnPlaneInSight)
    {
        newTransform = Matrix4x4.identity;
        var flexiblePart = FlexibleBrickManager.Instance.ActiveFlexibleBrick;
        if (subBrick == null || flexiblePart == null)
            return false;
        // The sub part's world transform is the flexible part's transform applied to the sub
        // part's own.
        var world = flexiblePart.TransformMatrix * subBrick.TransformMatrix;
        var candidate = Matrix4x4.TRS(hittedPos, world.rotation, Vector3.one);
        // The flexible part is left out of the grid, so the sub part cannot snap to it.
        return TrySnap(cameraRig.RaycastCamera, subBrick, candidate, new List<LDrawPart> { flexiblePart }, out newTransform);
    }

    private bool TrySnap(Camera camera, LDrawPart part, Matrix4x4 candidate, ICollection<LDrawPart> movingParts, out Matrix4x4 newTransform)
    {
        newTransform = Matrix4x4.identity;
        // The grid must be built before the dragging info: the grid build clears the index table
        // that the dragging infos then register into.
        var projection = ProjectionInfo.FromCamera(camera, SubModelEditingManager.Instance);
        BuildScreenSpaceGrid(projection, movingParts);
        BuildDraggingInfo(part, candidate);

        var unit = ConnectivityGridSize.UnitValueXZ();
        // Uses the same rounded origin as the grid build, so both map samples to the same cells.
        var origin = (int2)math.round(projection.ViewportMin);
        var bestDistance = float.MaxValue;
        IConnectivity bestFrom = null, bestTo = null;
        float bestDepth = 0;
        // Walks plain connectivities first, then matrix items, as one sequence. An index past the
        // first list is shifted into the second.
        for (var i = 0; i < DraggingConnInfoList.Length + DraggingMatrixItemInfoList.Length; i++)
        {
            var info = i < DraggingConnInfoList.Length ? DraggingConnInfoList[i] : DraggingMatrixItemInfoList[i - DraggingConnInfoList.Length];
            var from = GetConnectivityAtIndex(info.Index);
            foreach (var sample in new ConnectivityScreenSpacePositionSet(info, projection, ConnectivityGridSize))
            {
                // For example, with a unit of 8, a sample at (37, 20) from the origin falls in
                // cell (4, 2). Cells 3 to 5 along x and 1 to 3 along y are then searched.
                var cell = (sample.ScreenPositionRounded - origin) / unit;
                for (var dx = -1; dx <= 1; dx++)
                for (var dy = -1; dy <= 1; dy++)
                {
                    int x = cell.x + dx, y = cell.y + dy;
                    if (x < 0 || y < 0 || x >= _gridDimensions.x || y >= _gridDimensions.y)
                        continue;
                    var gridCell = ScreenSpaceConnectivityGrid[x + y * _gridDimensions.x];
                    for (var k = 0; k < gridCell.Count; k++)
                    {
                        var target = gridCell[k];
                        var distance = math.distance(sample.ScreenPosition, target.ScreenPosition);
                        // The distance test comes before the connectability test; on equal
                        // distances the first pair found stays.
                        if (distance >= bestDistance)
                            continue;
                        var to = GetConnectivityAtIndex(target.Connectivity.Index);
                        // Matrix items only pair with matrix items and other connectivities only
                        // with others. The dragged one must also accept the target.
                        if ((from is MatrixItem) != (to is MatrixItem) || !from.isConnectable(to))
                            continue;
                        bestDistance = distance;
                        bestFrom = from;
                        bestTo = to;
                        // The depth gap between target and sample is passed on to the connection
                        // transform.
                        bestDepth = target.Depth - sample.Depth;
                    }
                }
            }
        }

        // BuildDraggingInfo oriented these at the candidate transform. They are updated again here
        // without it, whether or not a pair was found.
        foreach (var conn in (part.ConnectivityList ?? new List<IConnectivity>()).Concat(part.StudMatrixItemList).Concat(part.HoleMatrixItemList))
            conn.updateConnectivityOrientationInfo();
        if (bestFrom == null)
            return false;
        // The connectivity returns a correction, which is applied on top of the candidate
        // (correction × candidate).
        var result = bestFrom.getTransformMatrixForConnection(camera, bestDepth, candidate, bestTo);
        if (!result.IsSuccess)
            return false;
        newTransform = result.NewTransform * candidate;
        return true;
    }

    /// <summary>
    /// Samples every connectivity of the edited model, apart from the moving parts, on a grid of
    /// screen cells ConnectivityGridSize wide.
    /// </summary>
    private void BuildScreenSpaceGrid(ProjectionInfo projection, ICollection<LDrawPart> movingParts)
    {
        // Disposes the previous grid's cells before it is replaced.
        for (var i = 0; i < ScreenSpaceConnectivityGrid.Length; i++)
            ScreenSpaceConnectivityGrid[i].Dispose();
        _indexedConnectivities.Clear();

        var unit = ConnectivityGridSize.UnitValueXZ();
        // Two extra cells are added on each axis. A 800×600 viewport with a unit of 8 gives 102 ×
        // 77 cells.
        _gridDimensions = new int2((int)(projection.ViewportSize.x / unit) + 2, (int)(projection.ViewportSize.y / unit) + 2);
        var grid = new NativeArray<ScreenSpaceGridCell>(_gridDimensions.x * _gridDimensions.y, Allocator.Temp);
        var origin = (int2)math.round(projection.ViewportMin);
        foreach (var part in EditedModel?.SubLDrawPartsList ?? new List<LDrawPart>())
        {
            // Skips moving and removed parts.
            if (movingParts.Contains(part) || part.IsRemoved)
                continue;
            var connectivities = (part.ConnectivityList ?? new List<IConnectivity>()).Concat(part.StudMatrixItemList).Concat(part.HoleMatrixItemList);
            foreach (var conn in connectivities)
            {
                // Each connectivity is registered once, however many samples it yields. Matrix
                // items use their own overload of Create.
                var info = conn is MatrixItem item ? NativeConnectivityInfo.Create(item, Register(conn)) : NativeConnectivityInfo.Create(conn, Register(conn));
                foreach (var sample in new ConnectivityScreenSpacePositionSet(info, projection, ConnectivityGridSize))
                {
                    var index2 = (sample.ScreenPositionRounded - origin) / unit;
                    // Samples falling outside the grid are dropped.
                    if (index2.x < 0 || index2.y < 0 || index2.x >= _gridDimensions.x || index2.y >= _gridDimensions.y)
                        continue;
                    var index = index2.x + index2.y * _gridDimensions.x;
                    var cell = grid[index];
                    // A cell's two lists are created together, on its first sample, with room for
                    // 4 samples each.
                    if (!cell.ConnectivityList.IsCreated)
                    {
                        cell.ConnectivityList = new UnsafeList<NativeConnectivitySampleInfo>(4, Allocator.Temp);
                        cell.MatrixItemList = new UnsafeList<NativeConnectivitySampleInfo>(4, Allocator.Temp);
                    }
                    if (conn is MatrixItem)
                        cell.MatrixItemList.Add(sample);
                    else
                        cell.ConnectivityList.Add(sample);
                    // The cell is a copy, so it is written back to keep the added sample.
                    grid[index] = cell;
                }
            }
        }
        ScreenSpaceConnectivityGrid = grid;
    }

    /// <summary>
    /// The connectivities of the dragged part, placed where the candidate transform puts them.
    /// </summary>
    private void BuildDraggingInfo(LDrawPart part, Matrix4x4 candidate)
    {
        // Fresh lists are made on each call.
        DraggingConnInfoList = new NativeList<NativeConnectivityInfo>(Allocator.Temp);
        DraggingMatrixItemInfoList = new NativeList<NativeConnectivityInfo>(Allocator.Temp);
        foreach (var conn in part.ConnectivityList ?? new List<IConnectivity>())
        {
            conn.updateConnectivityOrientationInfo(candidate);
            DraggingConnInfoList.Add(NativeConnectivityInfo.Create(conn, Register(conn)));
        }
        foreach (var item in part.StudMatrixItemList.Concat(part.HoleMatrixItemList))
        {
            item.updateConnectivityOrientationInfo(candidate);
            DraggingMatrixItemInfoList.Add(NativeConnectivityInfo.Create(item, Register(item)));
        }
    }

    private int Register(IConnectivity conn)
    {
        _indexedConnectivities.Add(conn);
        // The returned index is the new entry's position in the table.
        return _indexedConnectivities.Count - 1;
    }
}

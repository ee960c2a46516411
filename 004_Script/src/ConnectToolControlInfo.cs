/*
 * Draws small square markers over the connection points of the brick under the cursor while the
 * connect tool is active, and records the marker nearest the cursor as the snap source or target.
 * On the first click it lists the points of the selected pointing brick and stores the nearest one
 * as FromConnectivity and FromOffset on ToolBar_SnapTool.Current. On the second click it
 * highlights that stored source, then lists the points of an unselected pointing brick that pass
 * isConnectable against it, and stores the nearest as ToConnectivity and ToOffset. Start must fill
 * the two box textures before OnGUI draws with them.
 */
using UnityEngine;

public class ConnectToolControlInfo : MonoBehaviour
{
    /// <summary>
    /// Style for plain markers; Start fills in its background texture.
    /// </summary>
    private readonly GUIStyle guiStyle = new GUIStyle();
    /// <summary>
    /// Style for the nearest marker and for the stored source marker.
    /// </summary>
    private readonly GUIStyle guiStyle_highlight = new GUIStyle();
    /// <summary>
    /// Marker edge in pixels. boxHalfSize is half of it and moves a screen point to the top-left
    /// corner of a box centred on that point, so a point at x 200 gives a box from 195 to 205.
    /// </summary>
    private readonly int boxSize = 10;
    private readonly int boxHalfSize = 5;

    private void Start()
    {
        // Builds two 2x2 single-colour textures, one per style. Apply uploads the SetPixel changes
        // so the GUI draws the filled colour.
        var tex = new Texture2D(2, 2);
        var tex_highlight = new Texture2D(2, 2);
        var color = ColorLibrary.Instance.VeryLightCyan;
        var color_highlight = ColorLibrary.Instance.Cyan;
        for (var y = 0; y < tex.height; y++)
        for (var x = 0; x < tex.width; x++)
        {
            tex.SetPixel(x, y, color);
            tex_highlight.SetPixel(x, y, color_highlight);
        }

        tex.Apply();
        tex_highlight.Apply();
        guiStyle.normal.background = tex;
        guiStyle_highlight.normal.background = tex_highlight;
    }

    private void OnGUI()
    {
        // Unity's immediate-mode GUI can call OnGUI several times per frame, so the whole search
        // and every write to the snap tool repeat on each call.
        var cam = ViewportsManager.Instance.CurrentViewport.ViewportCameraRig.RaycastCamera;
        Vector2 rayCastPoint =
            cam.WorldToScreenPoint(ViewportsManager.Instance.CurrentViewport.ViewportBrickControl.LastHittedPos);
        // WorldToScreenPoint measures y from the bottom, while GUI rectangles measure it from the
        // top, so y is flipped to compare the cursor hit point with marker positions.
        rayCastPoint = new Vector2(rayCastPoint.x, Screen.height - rayCastPoint.y);

        var isEditingSubmodelOrAssembly = SubModelEditingManager.Instance.IsEditingSubmodelOrAssembly;
        // When editing inside a submodel or assembly, point positions are carried through this
        // parent transform before they are projected to the screen.
        var parentTransformMat = SubModelEditingManager.Instance.ParentCombinedTransformMatrix;
        // Unless the connect tool mode is active, nothing is drawn and the snap tool state is left
        // untouched.
        if (Preferences.Instance.BelleMexConfig.ToolMode == ToolModeT.ConnectTool)
        {
            // closestDist stays float.MaxValue until some marker is drawn, and the final check
            // uses that to skip the highlight when no marker was visible.
            var closestPoint = Vector2.zero;
            var closestDist = float.MaxValue;

            // First click: choose the source point on a selected brick.
            if (!ToolBar_SnapTool.Current.IsSecondClick)
            {
                var pointingBrick = SelectionManager.Instance.PointingBrickInfo.PointingBrick;
                if (pointingBrick != null && pointingBrick.IsSelected)
                {
                    //Show all the connectivity can be connected from this PointingBrick
                    var csList =
                        new System.Collections.Generic.List<IConnectivity>();
                    // A point is listed only if it belongs to the pointed part inside the
                    // submodel. If the brick's model is a modified flexible or assembly brick,
                    // every point of the brick qualifies instead. Connectivity entries of zero
                    // length are dropped here.
                    foreach (Connectivity connectivity in pointingBrick
                        .ConnectivityList)
                        if (connectivity.OriginalParentTransformable ==
                            SelectionManager.Instance.PointingBrickInfo.PointingBrickInSubModel ||
                            pointingBrick.Model.IsModifiedFlexibleOrAssemblyBrick)
                            if (connectivity.Length != 0)
                                csList.Add(connectivity);
                    // Studs pass the same ownership test and are kept only where both the column
                    // and row index are odd. For example, (1,3) is kept and (2,3) is skipped.
                    foreach (MatrixItem studItem in pointingBrick
                        .StudMatrixItemList)
                        if (studItem.OriginalParentTransformable ==
                            SelectionManager.Instance.PointingBrickInfo.PointingBrickInSubModel ||
                            pointingBrick.Model.IsModifiedFlexibleOrAssemblyBrick)
                            if (studItem.ColumnIndex % 2 == 1 && studItem.RowIndex % 2 == 1)
                                csList.Add(studItem);
                    // Holes pass the same ownership test and have no further filter.
                    foreach (MatrixItem holeItem in pointingBrick
                        .HoleMatrixItemList)
                        if (holeItem.OriginalParentTransformable ==
                            SelectionManager.Instance.PointingBrickInfo.PointingBrickInSubModel ||
                            pointingBrick.Model.IsModifiedFlexibleOrAssemblyBrick)
                            csList.Add(holeItem);

                    foreach (IConnectivity cs in csList)
                    {
                        // Refreshes the orientation data before Position, DirectionVector and
                        // Length are read below.
                        cs.updateConnectivityOrientationInfo();
                        // A point with a length becomes a segment that runs from Position back
                        // along DirectionVector by Length, with markers spaced along it. A
                        // zero-length point gets a single marker.
                        if (cs.Length != 0)
                        {
                            Vector3 point1;
                            Vector3 point2;
                            if (!isEditingSubmodelOrAssembly)
                            {
                                point1 = cam.WorldToScreenPoint(cs.Position);
                                point2 = cam.WorldToScreenPoint(cs.Position +
                                                                cs.DirectionVector *
                                                                cs.Length * -1);
                            }
                            else
                            {
                                point1 = cam.WorldToScreenPoint(
                                    parentTransformMat.MultiplyPoint3x4(cs.Position));
                                point2 =
                                    cam.WorldToScreenPoint(
                                        parentTransformMat.MultiplyPoint3x4(cs.Position +
                                                                            cs.DirectionVector *
                                                                            cs.Length * -1));
                            }

                            // dir and distance are measured in screen pixels between the two
                            // projected ends.
                            var dir = point2 - point1;
                            var distance = Vector2.Distance(point1, point2);
                            // n is a pixel offset that steps by the medium-grid unit. With
                            // distance 35 and a step of 10, markers fall at 0, 10, 20 and 30, so
                            // the far end gets a marker only when distance is a multiple of the
                            // step.
                            for (var n = 0; n <= distance; n += Extenstions.UnitValueXZ(GridType.Medium))
                            {
                                Vector2 point = point1 + n * dir / distance;
                                // Samples outside the camera's pixel rectangle are not drawn and
                                // cannot become the nearest.
                                if (!cam.pixelRect.Contains(point))
                                    continue;
                                point = new Vector2(point.x - boxHalfSize,
                                    Screen.height - point.y - boxHalfSize);
                                GUI.Box(
                                    new Rect(point,
                                        new Vector2(boxSize, boxSize)),
                                    GUIContent.none, guiStyle);

                                // Distance runs from the flipped cursor point to the box corner.
                                // The smallest value so far wins across all points and samples, so
                                // the last assignment that stands is the nearest one.
                                if ((rayCastPoint - point).magnitude < closestDist)
                                {
                                    closestPoint = point;
                                    closestDist = (rayCastPoint - point).magnitude;
                                    ToolBar_SnapTool.Current.FromConnectivity = cs;
                                    // The sample is recomputed as a Vector3 so it keeps the
                                    // interpolated depth that ScreenToWorldPoint needs. The stored
                                    // offset runs from the point's Position to the chosen sample
                                    // in world space.
                                    ToolBar_SnapTool.Current.FromOffset =
                                        cam.ScreenToWorldPoint(point1 + n * dir / distance) - (Vector3)cs.Position;
                                }
                            }
                        }
                        else
                        {
                            Vector2 point;
                            if (!isEditingSubmodelOrAssembly)
                                point = cam.WorldToScreenPoint(cs.Position);
                            else
                                point = cam.WorldToScreenPoint(
                                    parentTransformMat.MultiplyPoint3x4(cs.Position));

                            if (!cam.pixelRect.Contains(point))
                                continue;
                            point = new Vector2(point.x - boxHalfSize,
                                Screen.height - point.y - boxHalfSize);
                            GUI.Box(
                                new Rect(point,
                                    new Vector2(boxSize, boxSize)),
                                GUIContent.none, guiStyle);

                            if ((rayCastPoint - point).magnitude < closestDist)
                            {
                                closestPoint = point;
                                closestDist = (rayCastPoint - point).magnitude;
                                ToolBar_SnapTool.Current.FromConnectivity = cs;
                                // A single marker sits at Position itself, so the stored offset is
                                // zero.
                                ToolBar_SnapTool.Current.FromOffset = Vector3.zero;
                            }
                        }
                    }
                    
                    // The highlight is drawn after all the markers so it covers the nearest box.
                    // closestPoint already holds that box's corner.
                    if (closestDist != float.MaxValue)
                        GUI.Box(
                            new Rect(closestPoint,
                                new Vector2(boxSize, boxSize)),
                            GUIContent.none, guiStyle_highlight);
                }
            }
            else
            {
                // Second click: re-projects the stored source point plus its offset and highlights
                // it. This branch depends on the first click having set FromConnectivity.
                Vector2 fromPoint = cam.WorldToScreenPoint(ToolBar_SnapTool.Current.FromConnectivity.Position + ToolBar_SnapTool.Current.FromOffset);
                fromPoint = new Vector2(fromPoint.x - boxHalfSize, Screen.height - fromPoint.y - boxHalfSize);
                GUI.Box(
                    new Rect(fromPoint,
                        new Vector2(boxSize, boxSize)),
                    GUIContent.none, guiStyle_highlight);

                var pointingBrick = SelectionManager.Instance.PointingBrickInfo.PointingBrick;
                // Targets come only from a brick that is not selected.
                if (pointingBrick != null && !pointingBrick.IsSelected)
                {
                    //Show all the connectivity can be connected from this PointingBrick
                    var csList =
                        new System.Collections.Generic.List<IConnectivity>();
                    // Uses the same ownership test as the first click. Instead of the length or
                    // stud-index filters, each point must pass isConnectable against the stored
                    // source.
                    foreach (Connectivity connectivity in pointingBrick.ConnectivityList)
                        if (connectivity.OriginalParentTransformable ==
                            SelectionManager.Instance.PointingBrickInfo.PointingBrickInSubModel ||
                            pointingBrick.Model.IsModifiedFlexibleOrAssemblyBrick)
                            if (connectivity.isConnectable(ToolBar_SnapTool.Current.FromConnectivity))
                                csList.Add(connectivity);
                    foreach (MatrixItem studItem in pointingBrick.StudMatrixItemList)
                        if (studItem.OriginalParentTransformable ==
                            SelectionManager.Instance.PointingBrickInfo.PointingBrickInSubModel ||
                            pointingBrick.Model.IsModifiedFlexibleOrAssemblyBrick)
                            if (studItem.isConnectable(ToolBar_SnapTool.Current.FromConnectivity))
                                csList.Add(studItem);
                    foreach (MatrixItem holeItem in pointingBrick.HoleMatrixItemList)
                        if (holeItem.OriginalParentTransformable ==
                            SelectionManager.Instance.PointingBrickInfo.PointingBrickInSubModel ||
                            pointingBrick.Model.IsModifiedFlexibleOrAssemblyBrick)
                            if (holeItem.isConnectable(ToolBar_SnapTool.Current.FromConnectivity))
                                csList.Add(holeItem);

                    foreach (var cs in csList)
                    {
                        cs.updateConnectivityOrientationInfo();
                        // Marker spacing, clipping and the nearest-point search match the
                        // first-click branch, but the results go to ToConnectivity and ToOffset.
                        if (cs.Length != 0)
                        {
                            Vector3 point1;
                            Vector3 point2;

                            if (!isEditingSubmodelOrAssembly)
                            {
                                point1 = cam.WorldToScreenPoint(cs.Position);
                                point2 = cam.WorldToScreenPoint(cs.Position +
                                                                cs.DirectionVector *
                                                                cs.Length * -1);
                            }
                            else
                            {
                                point1 = cam.WorldToScreenPoint(
                                    parentTransformMat.MultiplyPoint3x4(cs.Position));
                                point2 =
                                    cam.WorldToScreenPoint(
                                        parentTransformMat.MultiplyPoint3x4(cs.Position +
                                                                            cs.DirectionVector *
                                                                            cs.Length * -1));
                            }

                            var dir = point2 - point1;
                            var distance = Vector2.Distance(point1, point2);
                            for (var n = 0; n <= distance; n += Extenstions.UnitValueXZ(GridType.Medium))
                            {
                                Vector2 point = point1 + n * dir / distance;
                                if (!cam.pixelRect.Contains(point))
                                    continue;
                                point = new Vector2(point.x - boxHalfSize,
                                    Screen.height - point.y - boxHalfSize);
                                GUI.Box(
                                    new Rect(point,
                                        new Vector2(boxSize, boxSize)),
                                    GUIContent.none, guiStyle);

                                if ((rayCastPoint - point).magnitude < closestDist)
                                {
                                    closestPoint = point;
                                    closestDist = (rayCastPoint - point).magnitude;
                                    ToolBar_SnapTool.Current.ToConnectivity = cs;
                                    ToolBar_SnapTool.Current.ToOffset =
                                        cam.ScreenToWorldPoint(point1 + n * dir / distance) - (Vector3)cs.Position;
                                }
                            }
                        }
                        else
                        {
                            Vector2 point;
                            if (!isEditingSubmodelOrAssembly)
                                point = cam.WorldToScreenPoint(cs.Position);
                            else
                                point = cam.WorldToScreenPoint(
                                    parentTransformMat.MultiplyPoint3x4(cs.Position));

                            if (!cam.pixelRect.Contains(point))
                                continue;
                            point = new Vector2(point.x - boxHalfSize,
                                Screen.height - point.y - boxHalfSize);
                            GUI.Box(
                                new Rect(point,
                                    new Vector2(boxSize, boxSize)),
                                GUIContent.none, guiStyle);

                            if ((rayCastPoint - point).magnitude < closestDist)
                            {
                                closestPoint = point;
                                closestDist = (rayCastPoint - point).magnitude;
                                ToolBar_SnapTool.Current.ToConnectivity = cs;
                                // A zero-length target stores no offset.
                                ToolBar_SnapTool.Current.ToOffset = Vector3.zero;
                            }
                        }
                    }

                    // Highlights the nearest target marker on top of the others.
                    if (closestDist != float.MaxValue)
                        GUI.Box(
                            new Rect(closestPoint,
                                new Vector2(boxSize, boxSize)),
                            GUIContent.none, guiStyle_highlight);
                }
            }
        }
    }
}

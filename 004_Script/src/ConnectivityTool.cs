/*
 * Keeps a spatial index of every part's connection points (connectivities, studs and holes) and
 * derives from it which parts are joined, so callers can ask for directly or transitively
 * connected parts. RebuildAll is the entry point. It clears all maps and rounds each
 * connectivity's sampled positions to the medium grid into posInMediumToConnectivitySet. It then
 * pairs connectivities of different parts that share a cell and pass isConnectableWithTransform
 * into the symmetric connectionMap, and counts connection pairs per neighbouring part. The query
 * methods read only these maps, so their answers reflect the last RebuildAll; breadth-first walks
 * over them return whole connected groups, groups held by enough connection pairs, or groups that
 * move with a rotation about a connectivity.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Studio.Connectivity;

/// <summary>
/// Shared through Instance; every query assumes RebuildAll has been run for the current set of
/// parts.
/// </summary>
public class ConnectivityTool
{
    #region fields

    /// <summary>
    /// Symmetric adjacency between connectivities of different parts: if b is in connectionMap[a],
    /// a is in connectionMap[b]. A connectivity that matched nothing has no key at all, which is
    /// why lookups can yield null.
    /// </summary>
    public Dictionary<IConnectivity, HashSet<IConnectivity>> connectionMap = new Dictionary<IConnectivity, HashSet<IConnectivity>>();

    /// <summary>
    /// Spatial index from a medium-grid cell to every indexed connectivity in it. Dictionary
    /// lookups need exactly equal keys, which is why every position is rounded with RoundToGridUnit
    /// before being used here.
    /// </summary>
    public Dictionary<Vector3, HashSet<IConnectivity>> posInMediumToConnectivitySet = new Dictionary<Vector3, HashSet<IConnectivity>>();

    #region cache fields for updating

    /// <summary>
    /// Every medium cell covered by a connectivity with nonzero Length, filled while indexing and
    /// read back by updateConnection.
    /// </summary>
    Dictionary<IConnectivity, HashSet<Vector3>> connectivityToPosSetInMediumMap = new Dictionary<IConnectivity, HashSet<Vector3>>();

    /// <summary>
    /// The single medium cell of each zero-length connectivity and of every stud and hole.
    /// </summary>
    Dictionary<IConnectivity, Vector3> connectivityToPosInMedium = new Dictionary<IConnectivity, Vector3>();

    #endregion cache fields for updating

    /// <summary>
    /// For each part, every directly connected part mapped to the list of (own connectivity, other
    /// connectivity) pairs joining them; the list length is what getConnectedPartsWithClutchPower
    /// compares with its clutchPower argument.
    /// </summary>
    public Dictionary<LDrawPart, ICollection<KeyValuePair<LDrawPart, List<KeyValuePair<IConnectivity, IConnectivity>>>>> partToDirectlyConnectingPartListWithClutchPowerMap = new Dictionary<LDrawPart, ICollection<KeyValuePair<LDrawPart, List<KeyValuePair<IConnectivity, IConnectivity>>>>>();

    #region definitions

    /// <summary>
    /// Tolerances for IsRotatiblyConnectedConnection: 0.02 is the distance under which two
    /// positions coincide, 0.98 the absolute dot product above which two directions count as
    /// parallel, and 2 the largest distance between their axes that still counts as sharing one.
    /// </summary>
    const float PRECISION_FLOAT_ZERO = 0.02f;
    const float PRECISION_FLOAT_ONE = 0.98f;
    const float PRECISION_Brick_SnapIn = 2f;

    #endregion definitions

    #endregion fields

    #region singleton

    private static ConnectivityTool _instance = null;

    private static object syncRoot = new object();

    public static ConnectivityTool Instance
    {
        get
        {
            // Only the lazy creation is locked; the maps themselves are read and written without
            // any lock.
            lock (syncRoot)
            {
                if (_instance == null)
                {
                    _instance = new ConnectivityTool();
                }
            }

            return _instance;
        }
    }

    #endregion

    #region implement logic

    /// <summary>
    /// Each part may appear only once in partList, since both indexing and the final Add into
    /// partToDirectlyConnectingPartListWithClutchPowerMap throw on a key that is already present.
    /// </summary>
    public void RebuildAll(List<LDrawPart> partList)
    {
        // Required before re-indexing because the maps are filled with Dictionary.Add, which
        // throws on keys left from a previous build.
        clear();

        // Parts are indexed one at a time, so each part pairs only with parts indexed before it;
        // because updateConnection records both directions, every pair is still complete once the
        // later part of the two has been processed.
        foreach (LDrawPart part in partList)
        {
            updateConnectivityPosMapNConnections(part);
        }

        LDrawPart outerTargetPart = null;
        // This pass runs only after connectionMap is complete, so each part's neighbour lists see
        // connections to parts that come later in partList too.
        for (int i = 0; i < partList.Count; i++)
        {
            outerTargetPart = partList[i];
            // Keyed by neighbouring part; a neighbour joined through three connectivity pairs ends
            // with a list of three.
            Dictionary<LDrawPart, List<KeyValuePair<IConnectivity, IConnectivity>>> dic = new Dictionary<LDrawPart, List<KeyValuePair<IConnectivity, IConnectivity>>>();

            foreach (var conn in outerTargetPart.ConnectivityList ?? new List<IConnectivity>())
            {
                // NOTE: leave singleClutchPower to getConnectedPartsWithClutchPower
                if (conn.ConnectivityType == ConnectivityType.ConnectingPoint || conn.ConnectivityType == ConnectivityType.RotateType || conn.ConnectivityType == ConnectivityType.SingleClutchPower || conn.ConnectivityType == ConnectivityType.ExtendingSingleClutchPower) continue;

                // Each result is (neighbouring part, its connectivity), stored here together with
                // this part's own connectivity as one pair.
                foreach (var item in getDirectlyConnectedPartsWithConnectivity(conn))
                {
                    if (!dic.TryGetValue(item.Key, out List<KeyValuePair<IConnectivity, IConnectivity>> list))
                    {
                        list = new List<KeyValuePair<IConnectivity, IConnectivity>>();
                        dic.Add(item.Key, list);
                    }
                    list.Add(new KeyValuePair<IConnectivity, IConnectivity>(conn, item.Value));
                }
            }
            // Studs and holes are counted without any type filter.
            foreach (var conn in outerTargetPart.StudMatrixItemList)
            {
                foreach (var item in getDirectlyConnectedPartsWithConnectivity(conn))
                {
                    if (!dic.TryGetValue(item.Key, out List<KeyValuePair<IConnectivity, IConnectivity>> list))
                    {
                        list = new List<KeyValuePair<IConnectivity, IConnectivity>>();
                        dic.Add(item.Key, list);
                    }
                    list.Add(new KeyValuePair<IConnectivity, IConnectivity>(conn, item.Value));
                }
            }
            foreach (var conn in outerTargetPart.HoleMatrixItemList)
            {
                foreach (var item in getDirectlyConnectedPartsWithConnectivity(conn))
                {
                    if (!dic.TryGetValue(item.Key, out List<KeyValuePair<IConnectivity, IConnectivity>> list))
                    {
                        list = new List<KeyValuePair<IConnectivity, IConnectivity>>();
                        dic.Add(item.Key, list);
                    }
                    list.Add(new KeyValuePair<IConnectivity, IConnectivity>(conn, item.Value));
                }
            }

            // Stored even when empty, so a part with no neighbours still has an entry.
            partToDirectlyConnectingPartListWithClutchPowerMap.Add(outerTargetPart, dic);
        }
    }

    /// <summary>
    /// Also drops the position caches, so the next indexing starts from empty maps.
    /// </summary>
    public void clear()
    {
        connectionMap.Clear();
        posInMediumToConnectivitySet.Clear();
        connectivityToPosSetInMediumMap.Clear();
        connectivityToPosInMedium.Clear();
        partToDirectlyConnectingPartListWithClutchPowerMap.Clear();
    }

    /// <summary>
    /// Two passes: first every connectivity of the part is put into the position index, then each
    /// one is matched against whatever is indexed so far.
    /// </summary>
    void updateConnectivityPosMapNConnections(LDrawPart part)
    {
        // for updating
        Vector3 posTmp;
        HashSet<IConnectivity> hashSetTmp;

        // Except of ConnectivityType.Connecting, All of connectivityList is AxleNSlider. this is just how it is, so don't missunderstand and refactor...
        if (part.ConnectivityList != null)
        {
            foreach (Connectivity conn in part.ConnectivityList)
            {
                var connType = conn.ConnectivityType;
                // ConnectingPoint and RotateType are never indexed, so they never get a
                // connectionMap entry and every later lookup for them is empty.
                if (connType == ConnectivityType.ConnectingPoint || connType == ConnectivityType.RotateType) continue;

                conn.updateConnectivityOrientationInfo();

                // A zero-length connectivity occupies one cell; anything longer is sampled along
                // its length.
                if (conn.Length == 0)
                {
                    posTmp = Extenstions.RoundToGridUnit(GridType.Medium, conn.Position);
                    connectivityToPosInMedium[conn] = posTmp;
                    if (!posInMediumToConnectivitySet.TryGetValue(posTmp, out hashSetTmp))
                    {
                        hashSetTmp = new HashSet<IConnectivity>();
                        posInMediumToConnectivitySet.Add(posTmp, hashSetTmp);
                    }
                    hashSetTmp.Add(conn);
                }
                else
                {
                    // Sampled on the fine grid and then rounded to the medium grid, so several
                    // fine samples can collapse into one medium cell, and the HashSet keeps each
                    // cell once.
                    var posList = getPosListForAxleNSlider(conn, true);
                    foreach (Vector3 pos in posList)
                    {
                        posTmp = Extenstions.RoundToGridUnit(GridType.Medium, pos);
                        if (!posInMediumToConnectivitySet.TryGetValue(posTmp, out hashSetTmp))
                        {
                            hashSetTmp = new HashSet<IConnectivity>();
                            posInMediumToConnectivitySet.Add(posTmp, hashSetTmp);
                        }
                        hashSetTmp.Add(conn);

                        // cache for updating the others
                        if (!connectivityToPosSetInMediumMap.TryGetValue(conn, out HashSet<Vector3> posSetInMedium))
                        {
                            posSetInMedium = new HashSet<Vector3>();
                            connectivityToPosSetInMediumMap.Add(conn, posSetInMedium);
                        }
                        posSetInMedium.Add(posTmp);
                    }
                }
            }
        }

        // Studs and holes always take one cell at their Position, whatever their Length.
        if (part.StudMatrixItemList != null)
        {
            foreach (IConnectivity conn in part.StudMatrixItemList)
            {
                conn.updateConnectivityOrientationInfo();

                posTmp = Extenstions.RoundToGridUnit(GridType.Medium, conn.Position);
                connectivityToPosInMedium[conn] = posTmp;
                if (!posInMediumToConnectivitySet.TryGetValue(posTmp, out hashSetTmp))
                {
                    hashSetTmp = new HashSet<IConnectivity>();
                    posInMediumToConnectivitySet.Add(posTmp, hashSetTmp);
                }
                hashSetTmp.Add(conn);
            }
        }

        if (part.HoleMatrixItemList != null)
        {
            foreach (IConnectivity conn in part.HoleMatrixItemList)
            {
                conn.updateConnectivityOrientationInfo();

                posTmp = Extenstions.RoundToGridUnit(GridType.Medium, conn.Position);
                connectivityToPosInMedium[conn] = posTmp;
                if (!posInMediumToConnectivitySet.TryGetValue(posTmp, out hashSetTmp))
                {
                    hashSetTmp = new HashSet<IConnectivity>();
                    posInMediumToConnectivitySet.Add(posTmp, hashSetTmp);
                }
                hashSetTmp.Add(conn);
            }
        }

        // connection map
        if (part.ConnectivityList != null)
        {
            // Runs after this part's own connectivities are all indexed; same-part matches are
            // skipped anyway, so what matters is that parts indexed earlier are already present.
            foreach (Connectivity conn in part.ConnectivityList)
            {
                var connType = conn.ConnectivityType;
                if (connType == ConnectivityType.ConnectingPoint || connType == ConnectivityType.RotateType) continue;
                updateConnection(conn);
            }
        }
        if (part.StudMatrixItemList != null)
        {
            foreach (IConnectivity conn in part.StudMatrixItemList)
            {
                updateConnection(conn);
            }
        }
        if (part.HoleMatrixItemList != null)
        {
            foreach (IConnectivity conn in part.HoleMatrixItemList)
            {
                updateConnection(conn);
            }
        }
    }

    /// <summary>
    /// Adds conn to connectionMap only when something matches, and adds conn to each match's set as
    /// well. connectionMap.Add expects conn to have no entry yet, which holds because a
    /// connectivity is matched only while its own part is indexed and earlier parts could not have
    /// found it.
    /// </summary>
    void updateConnection(IConnectivity conn)
    {
        // for updating maps
        HashSet<IConnectivity> connSetTmp = null, connSetTmp2 = null;

        // Length chooses which cache holds the cells; a connectivity absent from that cache is
        // left without connections.
        if (conn.Length == 0)
        {
            if (!connectivityToPosInMedium.TryGetValue(conn, out Vector3 pos))
            {
                return;
            }
            // The indexer cannot miss here because the cell was stored together with
            // connectivityToPosInMedium.
            var connSet = posInMediumToConnectivitySet[pos];
            foreach (IConnectivity connItem in connSet)
            {
                // Connectivities on the same part never connect to each other.
                if (connItem.ParentTransformable == conn.ParentTransformable) continue;
                if (!conn.isConnectableWithTransform(connItem)) continue;

                // Created on the first match only, so connectivities without matches stay out of
                // connectionMap.
                if (connSetTmp == null)
                {
                    connSetTmp = new HashSet<IConnectivity>();
                    connectionMap.Add(conn, connSetTmp);
                }
                connSetTmp.Add(connItem);

                if (!connectionMap.TryGetValue(connItem, out connSetTmp2))
                {
                    connSetTmp2 = new HashSet<IConnectivity>();
                    connectionMap.Add(connItem, connSetTmp2);
                }
                connSetTmp2.Add(conn);
            }
        }
        else
        {
            if (!connectivityToPosSetInMediumMap.TryGetValue(conn, out HashSet<Vector3> posSet))
            {
                return;
            }

            // A neighbour found in several of the cells is still recorded once, since both sides
            // are sets.
            foreach (Vector3 pos in posSet)
            {

                var connSet = posInMediumToConnectivitySet[pos];
                foreach (IConnectivity connItem in connSet)
                {
                    if (connItem.ParentTransformable == conn.ParentTransformable) continue;
                    if (!conn.isConnectableWithTransform(connItem)) continue;

                    if (connSetTmp == null)
                    {
                        connSetTmp = new HashSet<IConnectivity>();
                        connectionMap.Add(conn, connSetTmp);
                    }
                    connSetTmp.Add(connItem);

                    if (!connectionMap.TryGetValue(connItem, out connSetTmp2))
                    {
                        connSetTmp2 = new HashSet<IConnectivity>();
                        connectionMap.Add(connItem, connSetTmp2);
                    }
                    connSetTmp2.Add(conn);
                }
            }
        }
    }

    #endregion implement logic

    #region public

    /// <summary>
    /// Walks back from Position against DirectionVector in steps of the grid unit's magnitude while
    /// the distance stays below Length, then adds the far end. With step s and Length 2.5s the
    /// samples lie at 0, s and 2s, and the end point at 2.5s follows. Length 0 yields only
    /// Position.
    /// </summary>
    private HashSet<Vector3> getPosListForAxleNSlider(IConnectivity conn, bool isUsingFine = false)
    {
        GridType gridType = GridType.Medium;
        if (isUsingFine) gridType = GridType.Fine;

        HashSet<Vector3> returnPosSet = new HashSet<Vector3>();

        Vector3 temp_measurement_point = conn.Position;
        while ((temp_measurement_point - conn.Position).magnitude < conn.Length)
        {
            returnPosSet.Add(temp_measurement_point);
            temp_measurement_point -= gridType.UnitValue().magnitude * conn.DirectionVector;
        }

        // Ensures the far end is covered even when Length is not a whole number of steps.
        returnPosSet.Add(conn.Position - conn.DirectionVector * conn.Length);
        return returnPosSet;
    }

    /// <summary>
    /// Returns null for a connectivity without connections, and otherwise the stored set itself, so
    /// changing the result changes connectionMap.
    /// </summary>
    public ICollection<IConnectivity> getDirectlyConnectedConnectivities(IConnectivity targetConn)
    {
        connectionMap.TryGetValue(targetConn, out HashSet<IConnectivity> connSet);
        return connSet;
    }

    /// <summary>
    /// Only studs and holes are considered; for each neighbouring part the positions of this part's
    /// own studs or holes touching it are collected.
    /// </summary>
    public void getDirectlyConnectedPartsWithConnectionPoints(LDrawPart part, out Dictionary<LDrawPart, List<Vector3>> connectingInfoDic)
    {
        connectingInfoDic = new Dictionary<LDrawPart, List<Vector3>>();

        List<Vector3> connectedPointListTmp = null;

        foreach (var conn in part.StudMatrixItemList)
        {
            foreach (var item in getDirectlyConnectedParts(conn))
            {
                if (!connectingInfoDic.TryGetValue(item, out connectedPointListTmp))
                {
                    connectedPointListTmp = new List<Vector3>();
                    connectingInfoDic.Add(item, connectedPointListTmp);
                }

                // getDirectlyConnectedParts returns a set, so each stud or hole adds its position
                // at most once per neighbouring part.
                connectingInfoDic[item].Add(conn.Position);
            }
        }

        foreach (var conn in part.HoleMatrixItemList)
        {
            foreach (var item in getDirectlyConnectedParts(conn))
            {
                if (!connectingInfoDic.TryGetValue(item, out connectedPointListTmp))
                {
                    connectedPointListTmp = new List<Vector3>();
                    connectingInfoDic.Add(item, connectedPointListTmp);
                }

                connectingInfoDic[item].Add(conn.Position);
            }
        }
    }

    // for eyeball gathering
    public void getDirectlyConnectedParts(LDrawPart part, bool isCameraInverted, out List<LDrawPart> upwardList, out List<LDrawPart> downwardList)
    {
        // Both lists may hold the same part more than once, since connections are appended without
        // deduplication.
        upwardList = new List<LDrawPart>();
        downwardList = new List<LDrawPart>();

        List<LDrawPart> listTmp;

        // All ConnectivityList neighbours count as upward whatever their direction;
        // ConnectingPoint and RotateType entries contribute nothing, as they have no connections.
        foreach (var conn in part.ConnectivityList)
        {
            foreach (var item in getDirectlyConnectedParts(conn))
            {
                upwardList.Add(item);
            }
        }

        foreach (var conn in part.StudMatrixItemList)
        {
            // The dot product is rounded to three decimals, so a stud facing sideways with a tiny
            // negative value such as -0.0004 rounds to zero and still counts as upward;
            // isCameraInverted flips the sign.
            if (Math.Round(Vector3.Dot(conn.DirectionVector, Vector3.up) * (isCameraInverted ? -1 : 1), 3) < 0)
            {
                listTmp = downwardList;
            }
            else
            {
                listTmp = upwardList;
            }

            foreach (var item in getDirectlyConnectedParts(conn))
            {
                listTmp.Add(item);
            }
        }

        foreach (var conn in part.HoleMatrixItemList)
        {
            // Holes are compared with down, so a hole facing down counts as upward just as a stud
            // facing up does.
            if (Math.Round(Vector3.Dot(conn.DirectionVector, Vector3.down) * (isCameraInverted ? -1 : 1), 3) < 0)
            {
                listTmp = downwardList;
            }
            else
            {
                listTmp = upwardList;
            }

            foreach (var item in getDirectlyConnectedParts(conn))
            {
                listTmp.Add(item);
            }
        }
    }

    /// <summary>
    /// Same split as above without rounding the dot product, so here only exact zero or positive
    /// values pass, and the result is a set.
    /// </summary>
    public ICollection<LDrawPart> getDirectlyConnectedPartsWithOnlyUpward(LDrawPart part, bool isCameraInverted)
    {
        HashSet<LDrawPart> returnSet = new HashSet<LDrawPart>();

        foreach (var conn in part.ConnectivityList)
        {
            foreach (var item in getDirectlyConnectedParts(conn))
            {
                returnSet.Add(item);
            }
        }

        foreach (var conn in part.StudMatrixItemList)
        {
            if (Vector3.Dot(conn.DirectionVector, Vector3.up) * (isCameraInverted ? -1 : 1) < 0) continue;

            foreach (var item in getDirectlyConnectedParts(conn))
            {
                returnSet.Add(item);
            }
        }

        foreach (var conn in part.HoleMatrixItemList)
        {
            if (Vector3.Dot(conn.DirectionVector, Vector3.down) * (isCameraInverted ? -1 : 1) < 0) continue;

            foreach (var item in getDirectlyConnectedParts(conn))
            {
                returnSet.Add(item);
            }
        }

        return returnSet;
    }

    // NOTE: NOT INCLUDING PART ITSELF
    public ICollection<LDrawPart> getDirectlyConnectedParts(IConnectivity targetConn)
    {
        // Never returns null; a connectivity without connections gives an empty set.
        HashSet<LDrawPart> returnSet = new HashSet<LDrawPart>();

        ICollection<IConnectivity> connSet = getDirectlyConnectedConnectivities(targetConn);
        if (connSet == null) return returnSet;

        foreach (var conn in connSet)
        {
            // A parent that is not an LDrawPart is added as null.
            returnSet.Add(conn.ParentTransformable as LDrawPart);
        }

        return returnSet;
    }

    /// <summary>
    /// Returns (neighbouring part, neighbour's connectivity) pairs over all of the part's
    /// connectivities, studs and holes; equal pairs reached from different own connectivities
    /// collapse in the set.
    /// </summary>
    public ICollection<KeyValuePair<LDrawPart, IConnectivity>> getDirectlyConnectedPartsWithConnectivity(LDrawPart targetPart)
    {
        HashSet<KeyValuePair<LDrawPart, IConnectivity>> returnSet = new HashSet<KeyValuePair<LDrawPart, IConnectivity>>();

        foreach (var conn in targetPart.ConnectivityList)
        {
            if (conn.ConnectivityType == ConnectivityType.ConnectingPoint || conn.ConnectivityType == ConnectivityType.RotateType) continue;

            ICollection<IConnectivity> connSet = getDirectlyConnectedConnectivities(conn);
            if (connSet == null) continue;
            foreach (var part in connSet)
            {
                returnSet.Add(new KeyValuePair<LDrawPart, IConnectivity>(part.ParentTransformable as LDrawPart, part));
            }
        }
        foreach (var conn in targetPart.StudMatrixItemList)
        {
            ICollection<IConnectivity> connSet = getDirectlyConnectedConnectivities(conn);
            if (connSet == null) continue;
            foreach (var part in connSet)
            {
                returnSet.Add(new KeyValuePair<LDrawPart, IConnectivity>(part.ParentTransformable as LDrawPart, part));
            }
        }
        foreach (var conn in targetPart.HoleMatrixItemList)
        {
            ICollection<IConnectivity> connSet = getDirectlyConnectedConnectivities(conn);
            if (connSet == null) continue;
            foreach (var part in connSet)
            {
                returnSet.Add(new KeyValuePair<LDrawPart, IConnectivity>(part.ParentTransformable as LDrawPart, part));
            }
        }

        return returnSet;
    }

    /// <summary>
    /// Used by RebuildAll to list, for one connectivity, each connected connectivity with its part.
    /// </summary>
    public ICollection<KeyValuePair<LDrawPart, IConnectivity>> getDirectlyConnectedPartsWithConnectivity(IConnectivity targetConn)
    {
        HashSet<KeyValuePair<LDrawPart, IConnectivity>> returnSet = new HashSet<KeyValuePair<LDrawPart, IConnectivity>>();

        ICollection<IConnectivity> connSet = getDirectlyConnectedConnectivities(targetConn);
        if (connSet == null) return returnSet;

        foreach (var conn in connSet)
        {
            returnSet.Add(new KeyValuePair<LDrawPart, IConnectivity>(conn.ParentTransformable as LDrawPart, conn));
        }

        return returnSet;
    }

    /// <summary>
    /// Returns null when targetConn has no connections, otherwise a new set without axle neighbours
    /// where both sides are cross type. When a neighbour is an Axle, targetConn is cast to Axle as
    /// well and is expected to be one.
    /// </summary>
    public ICollection<IConnectivity> getDirectlyConnectedConnectivitiesWithRotatible(IConnectivity targetConn)
    {
        HashSet<IConnectivity> returnSet = new HashSet<IConnectivity>();

        if (!connectionMap.TryGetValue(targetConn, out HashSet<IConnectivity> connSet)) return null;
        foreach (var conn in connSet)
        {
            if (conn.ConnectivityType == ConnectivityType.Axle && ((Axle)targetConn).IsCrossType && ((Axle)conn).IsCrossType) continue;
            returnSet.Add(conn);
        }

        return returnSet;
    }

    /// <summary>
    /// Lists targetConn's neighbours that would be carried along by a rotation about originalConn:
    /// neighbours sharing originalConn's axis are dropped, since they can turn freely, except where
    /// both are cross-type axles, which stay locked. Returns null when targetConn has no
    /// connections.
    /// </summary>
    public ICollection<IConnectivity> getDirectlyConnectedConnectivitiesForRotation(IConnectivity originalConn, IConnectivity targetConn)
    {
        HashSet<IConnectivity> returnSet = new HashSet<IConnectivity>();

        if (!connectionMap.TryGetValue(targetConn, out HashSet<IConnectivity> connSet)) return null;
        foreach (var conn in connSet)
        {
            if (conn == targetConn) continue;
            if (conn.ConnectivityType == ConnectivityType.Axle)
            {
                // An axle neighbour is dropped when it is coaxial with originalConn unless both it
                // and targetConn are cross type.
                if (!(((Axle)targetConn).IsCrossType && ((Axle)conn).IsCrossType) && IsRotatiblyConnectedConnection(originalConn, conn)) continue;
            }
            else
            {
                // These types are dropped only when coaxial with originalConn; any other type is
                // kept whatever its alignment.
                switch (conn.ConnectivityType)
                {
                    // apart of Axle and CrossConnectivity, other type of connectivity must follow general connection rule
                    case ConnectivityType.ConnectingPoint:
                    case ConnectivityType.RotateType:
                    case ConnectivityType.Slider:
                    case ConnectivityType.PointConnectorStud:
                    {
                        if (IsRotatiblyConnectedConnection(originalConn, conn)) continue;
                        break;
                    }
                }
            }

            returnSet.Add(conn);
        }

        return returnSet;
    }

    // assume that conns are somewhat rotatible it's assignment is mesh business.
    // this only check for whether two conns are stucked.
    public bool IsRotatiblyConnectedConnection(IConnectivity connA, IConnectivity connB)
    {
        // Both directions must be parallel or antiparallel. Then either the positions coincide, or
        // the distance from connB to the line through connA along its (unit) direction is under 2.
        // With directions (0,1,0) and offset (1,5,0): 26 - 5² = 1, root 1, so true; offset (3,0,0)
        // gives 3, so false.
        if (Mathf.Abs(Vector3.Dot(connA.DirectionVector, connB.DirectionVector)) > PRECISION_FLOAT_ONE)
        {
            Vector3 pos = connA.Position - connB.Position;
            if (pos.magnitude < PRECISION_FLOAT_ZERO) return true;
            // isParallel
            else if (Mathf.Sqrt(Mathf.Abs(pos.sqrMagnitude - Mathf.Pow(Vector3.Dot(pos, connA.DirectionVector), 2))) < PRECISION_Brick_SnapIn) return true;
        }

        return false;
    }

    // NOTE: NOT INCLUDING PART ITSELF
    public ICollection<LDrawPart> getDirectlyConnectedPartsForRotation(IConnectivity originalConn, IConnectivity targetConn)
    {
        // Never returns null; an empty set means nothing follows the rotation through targetConn.
        HashSet<LDrawPart> returnSet = new HashSet<LDrawPart>();

        ICollection<IConnectivity> connSet = getDirectlyConnectedConnectivitiesForRotation(originalConn, targetConn);
        if (connSet == null) return returnSet;

        foreach (var conn in connSet)
        {
            returnSet.Add(conn.ParentTransformable as LDrawPart);
        }

        return returnSet;
    }

    /// <summary>
    /// Breadth-first walk that crosses from a part to a neighbour only when more than clutchPower
    /// pairs join them, as counted from the dequeued part's side. With clutchPower 2, a neighbour
    /// joined by two pairs is not followed and one joined by three is. The start part is always in
    /// the result.
    /// </summary>
    public ICollection<LDrawPart> getConnectedPartsWithClutchPower(LDrawPart targetPart, int clutchPower)
    {
        Queue<LDrawPart> queue = new Queue<LDrawPart>();
        HashSet<LDrawPart> returnSet = new HashSet<LDrawPart>();

        queue.Enqueue(targetPart);

        while (queue.Count != 0)
        {
            targetPart = queue.Dequeue();
            // A part can be queued twice before it is visited; the second dequeue is skipped here.
            if (returnSet.Contains(targetPart)) continue;
            returnSet.Add(targetPart);

            // Parts missing from the map, for instance when RebuildAll did not include them, are
            // returned but not expanded.
            if (!partToDirectlyConnectingPartListWithClutchPowerMap.TryGetValue(targetPart, out var list)) continue;

            foreach (var del in list)
            {
                if (returnSet.Contains(del.Key)) continue;
                if (del.Value.Count <= clutchPower) continue;

                queue.Enqueue(del.Key);
            }
        }

        return returnSet;
    }

    public ICollection<LDrawPart> getConnectedParts(LDrawPart targetPart)
    {
        // With 0 every neighbour joined by at least one pair is followed.
        return getConnectedPartsWithClutchPower(targetPart, 0);
    }

    // NOTE: INCLUDING targetPart ITSELF
    public ICollection<LDrawPart> getConnectedPartsForRotation(IConnectivity targetConn)
    {
        // Breadth-first walk from targetConn's part, following only the neighbours that
        // getDirectlyConnectedPartsForRotation keeps for a rotation about targetConn, so parts
        // that can spin freely on that axis end the walk.
        LDrawPart targetPart = targetConn.ParentTransformable as LDrawPart;
        HashSet<LDrawPart> returnSet = new HashSet<LDrawPart>();

        Queue<LDrawPart> queue = new Queue<LDrawPart>();
        queue.Enqueue(targetPart);

        while (queue.Count != 0)
        {
            var part = queue.Dequeue();

            returnSet.Add(part);

            foreach (var conn in part.ConnectivityList)
            {
                // For a zero-length targetConn, the connectivity sharing its OriginalConn is not
                // followed at all.
                if (conn.OriginalConn == targetConn.OriginalConn && targetConn.Length == 0)
                {
                    continue;
                }

                var list = getDirectlyConnectedPartsForRotation(targetConn, conn);
                if (list == null) continue;
                if (list.Count == 0) continue;

                foreach (var item in list)
                {
                    // The owning part is in the result from the start and is never queued again.
                    if (item == targetPart) continue;
                    if (returnSet.Contains(item)) continue;
                    // Queue.Contains is a linear scan, so large groups make each check slower.
                    if (queue.Contains(item)) continue;

                    queue.Enqueue(item);
                }
            }

            foreach (var conn in part.StudMatrixItemList)
            {
                var list = getDirectlyConnectedPartsForRotation(targetConn, conn);
                if (list == null) continue;
                if (list.Count == 0) continue;

                foreach (var item in list)
                {
                    if (item == targetPart) continue;
                    if (returnSet.Contains(item)) continue;
                    if (queue.Contains(item)) continue;

                    queue.Enqueue(item);
                }
            }

            foreach (var conn in part.HoleMatrixItemList)
            {
                var list = getDirectlyConnectedPartsForRotation(targetConn, conn);
                if (list == null) continue;
                if (list.Count == 0) continue;

                foreach (var item in list)
                {
                    if (item == targetPart) continue;
                    if (returnSet.Contains(item)) continue;
                    if (queue.Contains(item)) continue;

                    queue.Enqueue(item);
                }
            }
        }

        return returnSet;
    }

    // NOTE: INCLUDING targetPart ITSELF
    public ICollection<LDrawPart> getConnectedParts(IConnectivity targetConn)
    {
        // Seeds the walk with the parts directly connected to targetConn, not with its own part;
        // the owning part enters only if the walk reaches it back.
        Dictionary<LDrawPart, bool> returnDic = new Dictionary<LDrawPart, bool>();
        Queue<LDrawPart> queue = new Queue<LDrawPart>();

        var list = getDirectlyConnectedParts(targetConn);
        foreach (var part in list)
        {
            queue.Enqueue(part);
        }

        while (queue.Count != 0)
        {
            var part = queue.Dequeue();
            // Hidden parts are neither returned nor expanded, so the walk does not pass through
            // them.
            if (part.IsHided) continue;

            returnDic[part] = true;

            foreach (var conn in part.ConnectivityList)
            {
                if (conn.ConnectivityType == ConnectivityType.ConnectingPoint 
                    || conn.ConnectivityType == ConnectivityType.RotateType) 
                    continue;

                list = getDirectlyConnectedParts(conn);
                if (list == null) continue;
                foreach (var item in list)
                {
                    if (returnDic.ContainsKey(item)) continue;
                    if (queue.Contains(item)) continue;

                    queue.Enqueue(item);
                }
            }
            foreach (var conn in part.StudMatrixItemList)
            {
                list = getDirectlyConnectedParts(conn);
                if (list == null) continue;
                foreach (var item in list)
                {
                    if (returnDic.ContainsKey(item)) continue;
                    if (queue.Contains(item)) continue;

                    queue.Enqueue(item);
                }
            }
            foreach (var conn in part.HoleMatrixItemList)
            {
                list = getDirectlyConnectedParts(conn);
                if (list == null) continue;
                foreach (var item in list)
                {
                    if (returnDic.ContainsKey(item)) continue;
                    if (queue.Contains(item)) continue;

                    queue.Enqueue(item);
                }
            }
        }

        return returnDic.Keys;
    }

    /// <summary>
    /// Same walk as getConnectedParts(IConnectivity), except that targetPart is never queued, so
    /// parts reachable only through it are left out. Seeds from targetConn are not filtered, so
    /// targetPart is still returned if it is directly connected to targetConn.
    /// </summary>
    public ICollection<LDrawPart> getConnectedPartsWOTargetPart(LDrawPart targetPart, IConnectivity targetConn)
    {
        Dictionary<LDrawPart, bool> returnDic = new Dictionary<LDrawPart, bool>();
        Queue<LDrawPart> queue = new Queue<LDrawPart>();

        var list = getDirectlyConnectedParts(targetConn);
        foreach (var part in list)
        {
            queue.Enqueue(part);
        }

        while (queue.Count != 0)
        {
            var part = queue.Dequeue();
            if (part.IsHided) continue;

            returnDic[part] = true;

            foreach (var conn in part.ConnectivityList)
            {
                if (conn.ConnectivityType == ConnectivityType.ConnectingPoint || conn.ConnectivityType == ConnectivityType.RotateType) continue;

                list = getDirectlyConnectedParts(conn);
                if (list == null) continue;
                foreach (var item in list)
                {
                    // Blocking targetPart here is what keeps the walk on targetConn's side of it.
                    if (item == targetPart) continue;
                    if (returnDic.ContainsKey(item)) continue;
                    if (queue.Contains(item)) continue;

                    queue.Enqueue(item);
                }
            }
            foreach (var conn in part.StudMatrixItemList)
            {
                list = getDirectlyConnectedParts(conn);
                if (list == null) continue;
                foreach (var item in list)
                {
                    if (item == targetPart) continue;
                    if (returnDic.ContainsKey(item)) continue;
                    if (queue.Contains(item)) continue;

                    queue.Enqueue(item);
                }
            }
            foreach (var conn in part.HoleMatrixItemList)
            {
                list = getDirectlyConnectedParts(conn);
                if (list == null) continue;
                foreach (var item in list)
                {
                    if (item == targetPart) continue;
                    if (returnDic.ContainsKey(item)) continue;
                    if (queue.Contains(item)) continue;

                    queue.Enqueue(item);
                }
            }
        }

        return returnDic.Keys;
    }

    #endregion public
}

/*
 * A Burst-compiled parallel job that collects candidate connections for dragged items. Each
 * Execute index takes one dragged item and projects its connection points to screen space. It
 * probes the screen-space grid cell at each snap offset and filters the samples found there by
 * pin/cross compatibility and hollow-stud flags. Each surviving pair is written as a test case
 * with its screen distance into that index's slot of a NativeStream.
 */
using Script.Supports;
using Script.Supports.Utils;
using Unity.Burst;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Jobs;
using Unity.Mathematics;
using static Unity.Mathematics.math;
using UnityEngine;

namespace Script.Jobs
{
[BurstCompile]
public struct CreateMatrixItemTestCasesJob : IJobParallelFor
{
    public ProjectionInfo ProjectionInfo;
    public int2 GridDimensions;
    public GridType GridType;
    [ReadOnly] public NativeList<NativeConnectivityInfo> DraggingMatrixItemList;
    [ReadOnly] public NativeArray<ScreenSpaceGridCell> ScreenSpaceGrid;
    [ReadOnly] public NativeList<int2> SnapScreenOffsets;
    /// <summary>
    /// Writes go between Begin and EndForEachIndex for this index only, so the stream needs at
    /// least as many indices as dragged items.
    /// </summary>
    [WriteOnly] public NativeStream.Writer TestCaseWriter;

    public void Execute(int index)
    {
        TestCaseWriter.BeginForEachIndex(index);

        NativeConnectivityInfo draggingMatrixItem = DraggingMatrixItemList[index];
        var draggingMatrixItemConnectivityPositions = new ConnectivityScreenSpacePositionSet(in draggingMatrixItem, in ProjectionInfo, GridType);

        foreach (var connectivityInfo in draggingMatrixItemConnectivityPositions)
        {
            foreach (int2 offset in SnapScreenOffsets)
            {
                // Each offset probes a nearby cell; a probe that lands outside the grid returns -1
                // and is skipped.
                int gridCellIndex = RoundedScreenPosToConnectivityGridIndex(connectivityInfo.ScreenPositionRounded + offset);

                if (gridCellIndex < 0)
                {
                    continue;
                }

                UnsafeList<NativeConnectivitySampleInfo> connectivitySamples = ScreenSpaceGrid[gridCellIndex].MatrixItemList;

                // Cells that were never populated hold an uncreated list.
                if (!connectivitySamples.IsCreated)
                {
                    continue;
                }

                foreach (var connectivityInfo2 in connectivitySamples)
                {
                    if (!MatrixItemIsConnectable(draggingMatrixItem, connectivityInfo2.Connectivity))
                    {
                        continue;
                    }

                    // A flag for connecting to a bar keeps a pair only when the dragged item's
                    // subtype is 30; a flag for connecting to a hole keeps it only otherwise. Both
                    // rules are checked for the sample here and then for the dragged point.
                    if (connectivityInfo2.IsHollowStudConnectingToBar && draggingMatrixItem.SubType != 30)
                    {
                        continue;
                    }

                    if (connectivityInfo2.IsHollowStudConnectingToHole && draggingMatrixItem.SubType == 30)
                    {
                        continue;
                    }

                    if (connectivityInfo.IsHollowStudConnectingToBar && draggingMatrixItem.SubType != 30)
                    {
                        continue;
                    }

                    if (connectivityInfo.IsHollowStudConnectingToHole && draggingMatrixItem.SubType == 30)
                    {
                        continue;
                    }

                    NativeConnectivityTestCase testCase = new NativeConnectivityTestCase()
                    {
                        ConnectionInfoFrom = connectivityInfo,
                        ConnectionInfoTo = connectivityInfo2,
                        ScreenDistance = distance(connectivityInfo.ScreenPosition, connectivityInfo2.ScreenPosition)
                    };

                    TestCaseWriter.Write(testCase);
                }
            }
        }

        TestCaseWriter.EndForEachIndex();
    }

    /// <summary>
    /// Only Cross–Pin pairs, in either order, can connect. The subtypes are reordered so conn1Type
    /// is the Cross's and conn2Type the Pin's, e.g. Pin 20 with Cross 10 gives 10 and 20, which
    /// passes.
    /// </summary>
    private static bool MatrixItemIsConnectable(in NativeConnectivityInfo conn1, in NativeConnectivityInfo conn2)
    {
        int conn1Type;
        int conn2Type;
        if (conn1.ConnectivityType == LDrawConnectivityType.Cross)
        {
            if (conn2.ConnectivityType != LDrawConnectivityType.Pin)
            {
                return false;
            }

            conn1Type = conn1.SubType;
            conn2Type = conn2.SubType;
        }
        else if (conn1.ConnectivityType == LDrawConnectivityType.Pin)
        {
            if (conn2.ConnectivityType != LDrawConnectivityType.Cross)
            {
                return false;
            }

            conn1Type = conn2.SubType;
            conn2Type = conn1.SubType;
        }
        else
        {
            return false;
        }

        #region Pin-Cross connectivity

        // Cross subtype -2 accepts any pin and -1 none; unlisted subtypes are rejected.
        switch (conn1Type)
        {
            case -2:
                return true;
            case -1:
                return false;
            case 3:
                return conn2Type == 20;
            case 10:
                return conn2Type == 10 || conn2Type == 20;
            case 20:
                return conn2Type == 10 || conn2Type == 20 || conn2Type == 30;
            case 40:
                return conn2Type == 40;
            case 50:
                return conn2Type == 50;
            case 60:
                return conn2Type == 20;
            default:
                return false;
        }

        #endregion Pin-Cross connectivity
    }

    private int RoundedScreenPosToConnectivityGridIndex(int2 roundedScreenPos)
    {
        // The position is taken relative to the rounded viewport minimum and divided by the grid
        // unit, e.g. relative (17,9) with unit 8 gives cell (2,1).
        int2 unitIndex = (roundedScreenPos - (int2)round(ProjectionInfo.ViewportMin)) / GridType.UnitValueXZ();
        if (unitIndex.x < 0 || unitIndex.y < 0 || unitIndex.x >= GridDimensions.x || unitIndex.y >= GridDimensions.y)
        {
            return -1;
        }
        // Cells are row-major, so (2,1) becomes 2 + 1 × GridDimensions.x.
        return unitIndex.x + unitIndex.y * GridDimensions.x;
    }
}
}

using Script.LDrawFiles;
using Script.Systems.ECSAuthoring;
using Serilog;
using Unity.Burst;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Jobs;
using Unity.Mathematics;
using UnityEngine;

namespace Script.Jobs
{
#region MeshCombingSystem

/// <summary>
/// Welds vertices that share a spatial cell, color and, unless skipped, a similar normal, then
/// rewrites Indices to point into MergedVertices.
/// </summary>
[BurstCompile]
public struct MergeVerticesJob : IJob
{
    [ReadOnly] public NativeArray<VertexData> OriginalVertices;
    public NativeArray<int> Indices;
    public NativeList<VertexData> MergedVertices;

    /// <summary>
    /// Uses a cell width to ensure that only points located very close to each other (within the same block) are compared to determine whether they should be merged.
    /// </summary>
    public float CellSize;

    /// <summary>
    /// Determines whether two positions should be merged by using dot product to calculate the angle between their normals.<br />
    /// The threshold represents the cosine of the maximum allowable angle. If the angle between the normals is smaller than this threshold, the positions are merged.
    /// </summary>
    public float MergeDotThreshold;

    /// <summary>
    /// Skip positions normal check
    /// </summary>
    public bool SkipNormalCheck;

    public unsafe void Execute()
    {
        UnsafeHashMap<int3, UnsafeList<int>> positionToVertex = new UnsafeHashMap<int3, UnsafeList<int>>(OriginalVertices.Length, Allocator.Temp);
        for (int i = 0; i < OriginalVertices.Length; i++)
        {
            float4 wsPosition = OriginalVertices[i].Position;
            // Positions are quantised by rounding to CellSize, so only vertices in the same
            // rounded cell are ever compared; two vertices just either side of a cell boundary are
            // not merged even if very close.
            var key = (int3)math.round(wsPosition.xyz / CellSize);

            if (!positionToVertex.TryGetValue(key, out var list))
            {
                list = new UnsafeList<int>(16, Allocator.Temp);
            }

            list.Add(i);
            positionToVertex[key] = list;
        }

        // One int per vertex; filling every byte with 0xff makes each entry -1, meaning "not yet
        // assigned a merged index".
        int bitsLen = OriginalVertices.Length * 4;
        int* bits = (int*)Unity.Collections.LowLevel.Unsafe.UnsafeUtility.MallocTracked(bitsLen, Unity.Collections.LowLevel.Unsafe.UnsafeUtility.AlignOf<int>(), Allocator.Temp, 0);
        Unity.Collections.LowLevel.Unsafe.UnsafeUtility.MemSet(bits, 0xff, bitsLen);

        for (int i = 0; i < OriginalVertices.Length; i++)
        {
            VertexData original = OriginalVertices[i];
            if (bits[i] >= 0)
            {
                continue;
            }

            // The first unassigned vertex in a group becomes the representative and receives the
            // next merged index before its neighbours are tested.
            bits[i] = MergedVertices.Length;
            float4 normal = original.Normal;

            int3 key = (int3)math.round(original.Position.xyz / CellSize);
            if (positionToVertex.TryGetValue(key, out var list))
            {
                foreach (var index in list)
                {
                    if (index == i)
                    {
                        continue;
                    }

                    if (bits[index] >= 0)
                    {
                        continue;
                    }

                    VertexData other = OriginalVertices[index];
                    if (AreMergeable(original, other))
                    {
                        bits[index] = MergedVertices.Length;
                        // Normals of merged vertices are summed and normalised afterwards, giving
                        // an averaged normal for the welded vertex.
                        normal += other.Normal;
                    }
                }

                normal = math.normalize(normal);
                original.Normal = normal;

                MergedVertices.Add(original);
            }
        }

        for (int i = 0; i < Indices.Length; i++)
        {
            // Every original index must have been assigned above, otherwise the -1 sentinel would
            // be written into Indices.
            Indices[i] = bits[Indices[i]];
        }

        Unity.Collections.LowLevel.Unsafe.UnsafeUtility.FreeTracked(bits, Allocator.Temp);
        // Inner lists were allocated separately and must be disposed before the map itself.
        foreach (var kvPair in positionToVertex)
        {
            kvPair.Value.Dispose();
        }

        positionToVertex.Dispose();
    }

    public bool AreMergeable(VertexData a, VertexData b)
    {
        if (a.ColorCode != b.ColorCode)
        {
            return false;
        }

        if (!SkipNormalCheck && math.dot(a.Normal.xyz, b.Normal.xyz) < MergeDotThreshold)
        {
            return false;
        }

        return true;
    }
}

#endregion MeshCombingSystem
}

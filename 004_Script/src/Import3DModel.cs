using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Places 1x1 plates, studs out, on the surface cells of a voxelised 3D model. A cell is
/// 20 x 24 x 20 LDU with y going up; along the cell's normal axis the Depth slots 0, 1 and 2 put a
/// plate one plate height below, at, or above the cell's centre.
/// </summary>
public static class Import3DModel
{
    private const float k_CellWidth = 20f;
    private const float k_CellHeight = 24f;
    private const float k_PlateHeight = 8f;

    /// <summary>
    /// One plate for each Depth slot set on the axis of the cell's normal, turned so that its studs
    /// point along the normal.
    /// </summary>
    public static List<Matrix4x4> GetTransformFor(WorldInfo wi, int x, int y, int z)
    {
        var result = new List<Matrix4x4>();
        int axis;
        Vector3 axisDir;
        Quaternion rotation;
        // A plate's studs point to LDraw -Y, which is up.
        switch (wi.NormalDirection)
        {
            case NormalDirectionT.XPlus: axis = 0; axisDir = Vector3.right; rotation = Quaternion.Euler(0, 0, 90); break;
            case NormalDirectionT.XMinus: axis = 0; axisDir = Vector3.right; rotation = Quaternion.Euler(0, 0, -90); break;
            case NormalDirectionT.YMinus: axis = 1; axisDir = Vector3.down; rotation = Quaternion.Euler(180, 0, 0); break;
            case NormalDirectionT.ZPlus: axis = 2; axisDir = Vector3.forward; rotation = Quaternion.Euler(-90, 0, 0); break;
            case NormalDirectionT.ZMinus: axis = 2; axisDir = Vector3.forward; rotation = Quaternion.Euler(90, 0, 0); break;
            default: axis = 1; axisDir = Vector3.down; rotation = Quaternion.identity; break;
        }

        Vector3 center = new Vector3(x * k_CellWidth, y * -k_CellHeight, z * k_CellWidth);
        for (int slot = 0; slot < 3; slot++)
        {
            if (wi.Depth == null || !wi.Depth[axis, slot])
                continue;
            Vector3 position = center + axisDir * ((slot - 1) * k_PlateHeight);
            result.Add(Matrix4x4.TRS(position, rotation, Vector3.one));
        }
        return result;
    }
}

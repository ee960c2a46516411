/*
 * Describes a brick type by name and grid size; its metadata and integer-keyed prices are set
 * after construction.
 */
#nullable enable

using Script.BLObjects;
using System.Collections.Generic;
using UnityEngine;

internal class MosaicBrickInfo
{
    public string partName { get; set; }
    public int SizeX { get; set; }
    public int SizeY { get; set; }
    public bool IsCorner { get; set; }

    public MosaicBrickInfo(string name, int sizeX, int sizeY, bool isCorner = false)
    {
        partName = name;
        SizeX = sizeX;
        SizeY = sizeY;
        IsCorner = isCorner;
    }

    /// <summary>
    /// Stays null until a caller assigns it.
    /// </summary>
    public BLBrickMetaInfo MetaInfo { get; set; } = null!;
    public Dictionary<int, double> UnitPrice { get; set; } = null!;

    public int Size
    {
        get
        {
            if (!IsCorner)
            {
                return SizeX * SizeY;
            }
            else
            {
                // Corners cover three quarters of the rectangle; multiplying before dividing keeps
                // 2x2 at 4*3/4 = 3.
                return SizeX * SizeY *3/ 4;
            }
        }
    }
}

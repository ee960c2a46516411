/*
 * Maps each GridType to cell sizes, with one horizontal size shared by X and Z and a separate
 * vertical size, then snaps positions and scalars to multiples of those sizes. The snapping
 * methods read sizes through UnitValueXZ and UnitValueY and hold no state, so they can be called
 * in any order. Round, floor and ceil variants differ only in which Mathf integer conversion picks
 * the cell.
 */
using UnityEngine;

public static class Extenstions
{
    /// <summary>
    /// Returns X, Y and Z cell sizes in one vector; these match UnitValueXZ and UnitValueY for
    /// every listed case, and unlisted types fall back to a unit cube.
    /// </summary>
    public static Vector3 UnitValue(this GridType grid){
        switch (grid){
            case GridType.CoarseX16: return new Vector3(300f , 360f, 300f );
            case GridType.CoarseX10: return new Vector3(200f , 240f, 200f );
            case GridType.CoarseX3: return new Vector3(60f , 72f, 60f );
            case GridType.CoarseX2: return new Vector3(40f , 48f, 40f );
            case GridType.Coarse: return new Vector3(20f , 24f, 20f );
            case GridType.Medium: return new Vector3(10f , 12f, 10f );
            case GridType.Medium_Plate: return new Vector3(10f , 8f, 10f );
            case GridType.MediumFine: return new Vector3(7f , 5f, 7f );
            case GridType.Fine: return new Vector3(1f, 1f, 1f);
            default: return Vector3.one;
        }
    }

    public static int UnitValueXZ(this GridType grid)
    {
        switch (grid)
        {
            case GridType.CoarseX16: return 300;
            case GridType.CoarseX10: return 200;
            case GridType.CoarseX3: return 60;
            case GridType.CoarseX2: return 40;
            case GridType.Coarse: return 20;
            case GridType.Medium_Plate: return 10;
            case GridType.Medium: return 10;
            case GridType.MediumFine: return 7;
            default: return 1;
        }
    }

    /// <summary>
    /// Vertical size differs from the horizontal one for most types, for example 12 against 10 for
    /// Medium.
    /// </summary>
    public static int UnitValueY(this GridType grid)
    {
        switch (grid)
        {
            case GridType.CoarseX16: return 360;
            case GridType.CoarseX10: return 240;
            case GridType.CoarseX3: return 72;
            case GridType.CoarseX2: return 48;
            case GridType.Coarse: return 24;
            case GridType.Medium: return 12;
            case GridType.Medium_Plate: return 8;
            case GridType.MediumFine: return 5;
            default: return 1;
        }
    }

    public static Vector3 RoundToGridUnit(this GridType grid,Vector3 pos){
        Vector3 ret = new Vector3();
        int gridSizeInt = grid.UnitValueXZ();
        int gridSizeHeight = grid.UnitValueY();
        // Types whose horizontal size is at least Coarse's 20 snap to a lattice shifted by
        // Medium's horizontal size, so X and Z land on odd multiples of 10 while Y keeps no
        // offset.
        if (gridSizeInt >= Extenstions.UnitValueXZ(GridType.Coarse)){
            var pivot = Extenstions.UnitValue(GridType.Medium);
            pivot.y = 0;
            var pivotAdjPos = pos - pivot;

            // Example for Coarse: x = 25 becomes 15 after the shift, 15 / 20 = 0.75 rounds to 1,
            // giving 20, and the shift back yields 30.
            ret.x = Mathf.RoundToInt(pivotAdjPos.x / gridSizeInt) * gridSizeInt;
            ret.y = Mathf.RoundToInt(pivotAdjPos.y / gridSizeHeight) * gridSizeHeight;
            ret.z = Mathf.RoundToInt(pivotAdjPos.z / gridSizeInt) * gridSizeInt;

            ret += pivot;
        }
        else{
            // The small bias pushes exact halfway values upward, which Mathf.RoundToInt would
            // otherwise send to the even integer. For Medium, x = 25 gives 2.5 + 0.05, which
            // rounds to 3, so the result is 30 rather than 20.
            ret.x = Mathf.RoundToInt((pos.x / gridSizeInt) + (gridSizeInt * .005f)) * gridSizeInt;
            ret.y = Mathf.RoundToInt((pos.y / gridSizeHeight) + (gridSizeHeight * .005f)) * gridSizeHeight;
            ret.z = Mathf.RoundToInt((pos.z / gridSizeInt) + (gridSizeInt * .005f)) * gridSizeInt;
        }
        return ret;
    }

    /// <summary>
    /// Both components use the horizontal size, with no pivot shift or bias, so results can differ
    /// from the Vector3 overload on Coarse and larger grids.
    /// </summary>
    public static Vector2 RoundToGridUnit(this GridType grid, Vector2 pos) {
        Vector2 ret = new Vector2();
        int gridSizeInt = grid.UnitValueXZ();
        ret.x = Mathf.RoundToInt( pos.x / gridSizeInt) * gridSizeInt;
        ret.y = Mathf.RoundToInt( pos.y / gridSizeInt) * gridSizeInt;
        return ret;
    }

    public static int RoundToGridUnit(this GridType grid,float value){
        int gridSizeInt = grid.UnitValueXZ();
        return Mathf.RoundToInt(value / gridSizeInt) * gridSizeInt;
    }

    public static int RoundToGridUnitY(this GridType grid, float value)
    {
        int gridSizeInt = grid.UnitValueY();
        return Mathf.RoundToInt(value / gridSizeInt) * gridSizeInt;
    }
    
    /// <summary>
    /// Ceiling gives the nearest multiple at or above the value, for example 13 on Medium gives 24.
    /// </summary>
    public static int CeilToGridUnitY(this GridType grid, float value)
    {
        int gridSizeInt = grid.UnitValueY();
        return Mathf.CeilToInt(value / gridSizeInt) * gridSizeInt;
    }

    /// <summary>
    /// Floor and ceil keep every axis on plain multiples of the cell size, without the pivot or
    /// bias used in RoundToGridUnit.
    /// </summary>
    public static Vector3 FloorToGridUnit(this GridType grid,Vector3 pos){
        Vector3 ret = new Vector3();
        int gridSizeInt = grid.UnitValueXZ();
        int gridSizeHeight = grid.UnitValueY();
        ret.x = Mathf.FloorToInt( pos.x / gridSizeInt) * gridSizeInt;
        ret.y = Mathf.FloorToInt( pos.y / gridSizeHeight) * gridSizeHeight;
        ret.z = Mathf.FloorToInt( pos.z / gridSizeInt) * gridSizeInt;
        return ret;
    }

    public static Vector3 CeilToGridUnit(this GridType grid,Vector3 pos){
        Vector3 ret = new Vector3();
        int gridSizeInt = grid.UnitValueXZ();
        int gridSizeHeight = grid.UnitValueY();
        ret.x = Mathf.CeilToInt( pos.x / gridSizeInt) * gridSizeInt;
        ret.y = Mathf.CeilToInt( pos.y / gridSizeHeight) * gridSizeHeight;
        ret.z = Mathf.CeilToInt( pos.z / gridSizeInt) * gridSizeInt;
        return ret;
    }
}

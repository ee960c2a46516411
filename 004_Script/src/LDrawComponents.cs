/*
 * Hands out reusable edge and triangle-face objects from pools, and reads and writes three kinds
 * of LDraw line: comments, two-point lines and four-point conditional lines. EdgePool and FacePool
 * each keep a main and a sub instance. Each instance hands out objects from a growing array until
 * Reset rewinds its cursor, after which the same objects are overwritten by later Generate calls.
 * The primitive classes parse a line span with LDrawLineParsingTool and negate Z when reading.
 * They negate Z again when writing, so written coordinates match the ones read.
 */
using Unity.Profiling;

using UnityEngine;
using UnityEngine.Rendering;
using System.Collections.Generic;
using Unity.Mathematics;
using Unity.Collections;
using Script;
using System.Linq;
using System;
using Script.LDrawFiles;
using Studio.Connectivity;
using Script.Supports;
using Unity.Services.Analytics;
using Ionic.Zip;
using System.Text;
using Studio;


public class EdgePool
{
    /// <summary>
    /// Slots below initializedIndex hold constructed Edge objects that are reused after Reset
    /// instead of being allocated again.
    /// </summary>
    Edge[] m_pool;

    /// <summary>
    /// Starting capacity, doubled each time the cursor reaches the end: 80000, then 160000, then
    /// 320000.
    /// </summary>
    long maxSize = 80000;
    /// <summary>
    /// Cursor to the next slot handed out; never greater than initializedIndex.
    /// </summary>
    long index;

    long initializedIndex;

    /// <summary>
    /// Two independent pools, so one consumer's Reset does not rewind the other's edges.
    /// </summary>
    static EdgePool s_mainPool = new EdgePool();
    static EdgePool s_subPool = new EdgePool();

    public static EdgePool GetPool(bool main = true)
    {
        if (main) return s_mainPool;
        else return s_subPool;
    }

    /// <summary>
    /// Creates the array lazily on the first call. When the cursor hits capacity, a doubled array
    /// replaces the old one and both counters restart at zero, so edges already handed out keep
    /// their values but are never reused.
    /// </summary>
    public Edge GenerateEdge(int vIndex0, int vIndex1)
    {
        if (m_pool == null)
        {
            m_pool = new Edge[maxSize];
        }
        else if (index >= maxSize)
        {
            maxSize *= 2;
            m_pool = new Edge[maxSize];
            index = initializedIndex = 0;
            Debug.Log("Increase EdgePool Size: " + maxSize);
        }

        // Constructs an Edge only when the cursor enters unconstructed slots; after a Reset with
        // 500 constructed slots, the next 500 calls reuse existing objects.
        if (index >= initializedIndex)
        {
            m_pool[initializedIndex++] = new Edge();
        }

        // Set overwrites a reused object, so a caller still holding an edge from before Reset sees
        // its indices change.
        return m_pool[index++].Set(vIndex0, vIndex1);
    }

    /// <summary>
    /// Keeps the array and its constructed objects; only the cursor moves back.
    /// </summary>
    public void Reset()
    {
        index = 0;
    }
}


/// <summary>
/// A triangle stored as three indices into a vertex list kept elsewhere; every mutator edits the
/// shared index array in place.
/// </summary>
public class Face : IMesh
{
    public Face()
    {
        vertexIndexes = new int[3];
    }

    public Face(int vIndex0, int vIndex1, int vIndex2) : this()
    {
        vertexIndexes[0] = vIndex0;
        vertexIndexes[1] = vIndex1;
        vertexIndexes[2] = vIndex2;
    }

    public Face Set(int vIndex0, int vIndex1, int vIndex2)
    {
        vertexIndexes[0] = vIndex0;
        vertexIndexes[1] = vIndex1;
        vertexIndexes[2] = vIndex2;
        return this;
    }

    public void ChangeVertexIndex(int index, int newValue)
    {
        vertexIndexes[index] = newValue;
    }

    /// <summary>
    /// Shifts all three indices by an offset; after appending this face's vertices behind 100
    /// existing ones, (0,1,2) becomes (100,101,102).
    /// </summary>
    public void AddVertexIndex(int value)
    {
        vertexIndexes[0] = vertexIndexes[0] + value;
        vertexIndexes[1] = vertexIndexes[1] + value;
        vertexIndexes[2] = vertexIndexes[2] + value;
    }

    /// <summary>
    /// Swaps the first and third index, so (a,b,c) becomes (c,b,a), reversing winding order and
    /// therefore the facing direction.
    /// </summary>
    public void Invert()
    {
        int temp = vertexIndexes[2];
        vertexIndexes[2] = vertexIndexes[0];
        vertexIndexes[0] = temp;
    }

    public int[] vertexIndexes = null;
}

/// <summary>
/// Same growth, reuse and Reset rules as EdgePool, applied to Face objects.
/// </summary>
public class FacePool
{
    Face[] m_pool;

    long maxSize = 80000;
    long index;

    long initializedIndex;

    static FacePool s_mainPool = new FacePool();
    static FacePool s_subPool = new FacePool();

    public static FacePool GetPool(bool main = true)
    {
        if (main) return s_mainPool;
        else return s_subPool;
    }

    public Face GenerateFace(int vIndex0, int vIndex1, int vIndex2)
    {
        if (m_pool == null)
        {
            m_pool = new Face[maxSize];
        }
        else if (index >= maxSize)
        {
            maxSize *= 2;
            m_pool = new Face[maxSize];
            index = initializedIndex = 0;
            Debug.Log("Increase FacePool Size: " + maxSize);
        }

        if (index >= initializedIndex)
        {
            m_pool[initializedIndex++] = new Face();
        }

        // A reused face's indices are overwritten here, so faces handed out before Reset must no
        // longer be in use.
        return m_pool[index++].Set(vIndex0, vIndex1, vIndex2);
    }

    public void Reset()
    {
        index = 0;
    }
}


/**
 * A comment primitive in ldraw model
 */
public class LDrawComment : LDrawPrimitive
{

    public LDrawComment()
    {
    }

    public LDrawComment(LDrawComment original) : this()
    {
        this.strValue = original.strValue;
    }

    /// <summary>
    /// The getter prefixes "0 " while the setter stores the bare text, so setting "Name: x" reads
    /// back as "0 Name: x".
    /// </summary>
    public string StrValue
    {
        get
        {
            return "0 " + this.strValue;
        }
        set
        {
            this.strValue = value;
        }
    }

    private string strValue;

    public override void invert()
    {
    }

    static readonly ProfilerMarker s_InitWithLineMarker = new ProfilerMarker("LDrawComment.InitWithLine");
    public override bool initWithLine(System.ReadOnlySpan<char> line)
    {
        using var _ = s_InitWithLineMarker.Auto();

        // Drops the first two characters, the line type and its separator; "0 Hello" stores
        // "Hello", and a line of two characters or fewer stores an empty string.
        if (line.Length > 2)
        {
            strValue = line.Slice(2, line.Length - 2).ToString();
        }
        else
        {
            strValue = string.Empty;
        }

        return true;
    }

    public override void writeToBuilder(bool withBLId, System.Text.StringBuilder stringBuilder, bool oldVersion = true, Dictionary<string, string> nameConversionDic = null)
    {
        
        stringBuilder.Append("0 " + strValue);

        
    }	
}


//------------------------------------------------------------

/**
 * A conditional line primitive in ldraw model
 */
public class LDrawConditionalLine : LDrawPrimitive
{
    public LDrawConditionalLine()
    {
        vertices = new Vector3[4];
    }

    public LDrawConditionalLine(LDrawLine original):base(original)
    { 
    }

    public override void invert()
    {
    }


    static readonly ProfilerMarker s_InitWithLineMarker = new ProfilerMarker("LDrawConditionalLine.InitWithLine");
    /// <summary>
    /// Reads the colour, then four points in order, each parse continuing from the offset the
    /// previous one returned.
    /// </summary>
    public override bool initWithLine(System.ReadOnlySpan<char> line)
    {
        using var _ = s_InitWithLineMarker.Auto();
        if (line.IsEmptyOrNull())
            return false;

        var colorOfLine = LDrawLineParsingTool.ParseLDrawColor(line, out var offset);
        colorCode = StudioColor.parseColorCodeFromString(colorOfLine.ToString());
        LDrawLineParsingTool.ParseVector3(line, offset, out offset, out var v0);
        LDrawLineParsingTool.ParseVector3(line, offset, out offset, out var v1);
        LDrawLineParsingTool.ParseVector3(line, offset, out offset, out var v2);
        LDrawLineParsingTool.ParseVector3(line, offset, out offset, out var v3);
        // Z is negated on input; writeToBuilder negates it again, so a read followed by a write
        // round-trips the coordinates.
        vertices[0] = new Vector3(v0.x, v0.y, -v0.z);
        vertices[1] = new Vector3(v1.x, v1.y, -v1.z);
        vertices[2] = new Vector3(v2.x, v2.y, -v2.z);
        vertices[3] = new Vector3(v3.x, v3.y, -v3.z);

        return true;
    }

    public override void writeToBuilder(bool withBLId, System.Text.StringBuilder stringBuilder, bool oldVersion = true, Dictionary<string, string> nameConversionDic = null)
    {
        var blColorid = colorCode;
        // With withBLId set, the LDraw colour code is mapped through ColorLibrary before writing.
        if (withBLId)
        {
            blColorid = ColorLibrary.Instance.GetBLColorIdFromLDrawId(colorCode);
        }
        // The conditional line is written with line type 5 and its four stored vertices.
        stringBuilder.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "5 {0} {1:f3} {2:f3} {3:f3} {4:f3} {5:f3} {6:f3} {7:f3} {8:f3} {9:f3} {10:f3} {11:f3} {12:f3}", blColorid, vertices[0].x, vertices[0].y, -vertices[0].z, vertices[1].x, vertices[1].y, -vertices[1].z, vertices[2].x, vertices[2].y, -vertices[2].z, vertices[3].x, vertices[3].y, -vertices[3].z);
    }
}

//------------------------------------------------------------

public class LDrawLine : LDrawPrimitive
{
    public LDrawLine()
    {
        vertices = new Vector3[2];
    }

    public LDrawLine(LDrawLine original):base(original)
    {   
    }

    public override void invert()
    {
    }


    static readonly ProfilerMarker s_InitWithLineMarker = new ProfilerMarker("LDrawLine.InitWithLine");
    public override bool initWithLine(System.ReadOnlySpan<char> line)
    {
        using var _ = s_InitWithLineMarker.Auto();
        if (line.IsEmptyOrNull())
            return false;

        var colorOfLine = LDrawLineParsingTool.ParseLDrawColor(line, out var offset);
        colorCode = StudioColor.parseColorCodeFromString(colorOfLine.ToString());
        LDrawLineParsingTool.ParseVector3(line, offset, out offset, out var v0);
        LDrawLineParsingTool.ParseVector3(line, offset, out offset, out var v1);
        vertices[0] = new Vector3(v0.x, v0.y, -v0.z);
        vertices[1] = new Vector3(v1.x, v1.y, -v1.z);

        return true;
    }

    public override void writeToBuilder(bool withBLId, System.Text.StringBuilder stringBuilder, bool oldVersion = true, Dictionary<string, string> nameConversionDic = null)
    {
        var blColorid = colorCode.ToString() ?? "";
        if(withBLId)
        {
            blColorid = ColorLibrary.Instance.GetBLColorIdFromLDrawId(colorCode).ToString() ?? "";
        }
        // Negative colour codes are written as "0x2" followed by the RGB hex of the resolved
        // studio colour, overriding the plain or mapped code.
        if(colorCode<0)
        {
            blColorid = "0x2" + ColorLibrary.Instance.GetStudioColorForLDrawCode(colorCode).toRGBHexString(false, false);
        }

        // Invariant culture with f3 always gives three decimals and a dot separator, so 1.5 is
        // written as "1.500" in any locale.
        stringBuilder.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "2 {0} {1:f3} {2:f3} {3:f3} {4:f3} {5:f3} {6:f3}", blColorid, vertices[0].x, vertices[0].y, -vertices[0].z, vertices[1].x, vertices[1].y, -vertices[1].z);
    }
}

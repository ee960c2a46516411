/*
 * Abstract base for LDraw line primitives, holding the shared color code, hidden flag, owning step
 * and vertex array. Change callbacks fire from the ColorCode and IsHided setters. Subclasses
 * override initWithLine, writeToBuilder, invert and hitTest, and write wraps writeToBuilder in a
 * fresh StringBuilder. The static helpers snap parsed and written floats to a 0.00001 grid.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;


public abstract class LDrawPrimitive
{
    protected int colorCode;
    protected bool isHidden;

    public delegate void IntDelegate(int colorCode);

    public VoidDelegate onColorChanged;
    public VoidDelegate onHideChanged;
    public LDrawPrimitiveDelegate onHideChangedWithPrimitive;

    protected LDrawStep parentStep;

    // could store individual points but would be quite wasteful.
    // vertices[0] = x1,y1,z1; vertices[1] = x2,y2,z2; etc.
    // depends on the type (lines have 2 points, triangles 3, quads 4).
    protected Vector3[] vertices;

    public LDrawPrimitive()
    {
        // 16 is the LDraw code for the color inherited from the enclosing part.
        colorCode = 16;
    }

    /// <summary>
    /// The vertices are copied into a new array, so applyTransform on the copy leaves the
    /// original's points unchanged, since Vector3 is a value type.
    /// </summary>
    public LDrawPrimitive(LDrawPrimitive original)
        : this()
    {
        vertices = new Vector3[original.vertices.Length];
        for (int i = 0; i < vertices.Length; i++)
            vertices[i] = original.vertices[i];
        colorCode = original.ColorCode;
    }

    public int Index { get; set; }

    /// <summary>
    /// Both hide callbacks fire on every set, even when the value is unchanged.
    /// </summary>
    public bool IsHided
    {
        get => isHidden;
        set {
            isHidden = value;
            if (onHideChanged != null)
                onHideChanged();
            if (onHideChangedWithPrimitive != null)
                onHideChangedWithPrimitive(this);
        }
    }

    public LDrawStep ParentStep
    {
        get => parentStep;
        set => parentStep = value;
    }

    public Vector3[] Vertices => vertices;

    public StudioColor LDrawColor => ColorLibrary.Instance.GetStudioColorForLDrawCode(ColorCode);

    public Color Color => ColorLibrary.Instance.GetColorForLDrawCode(ColorCode);

    public int ColorCode
    {
        get => colorCode;
        set {
            colorCode = value;
            if (onColorChanged != null)
                onColorChanged();
        }
    }

    /// <summary>
    /// Transforms the vertices in place with the affine part of the matrix; the projective row is
    /// ignored.
    /// </summary>
    public void applyTransform(Matrix4x4 matrix)
    {
        for (int i = 0; i < vertices.Length; i++)
            vertices[i] = matrix.MultiplyPoint3x4(vertices[i]);
    }

    public abstract void invert();

    public virtual bool initWithLine(System.ReadOnlySpan<char> line)
    {
        return true;
    }

    /// <summary>
    /// Parses with invariant culture and snaps to the precision, so "1.234567" gives about 1.23457.
    /// If float parsing throws, it retries as double and casts; if that also throws, it returns 0.
    /// </summary>
    public static float parseFloat(string str, float precision = 0.00001f)
    {
        try
        {
            return Mathf.Round(float.Parse(str, CultureInfo.InvariantCulture) / precision) * precision;
        }
        catch
        {
            try
            {
                return Mathf.Round((float)double.Parse(str, CultureInfo.InvariantCulture) / precision) * precision;
            }
            catch
            {
                return 0.0f;
            }
        }
    }

    /// <summary>
    /// Applies the same snapping to an existing value, so 0.1234567 becomes about 0.12346.
    /// </summary>
    public static float roundFloat(float fValue, float precision = 0.00001f)
    {
        return Mathf.Round(fValue / precision) * precision;
    }

    public virtual void hitTest(Ray pickRay, Matrix4x4 transform, Hashtable hits)
    {
    }

    /// <summary>
    /// Uses writeToBuilder's defaults: the old-version format and no name conversion.
    /// </summary>
    public virtual string write(bool withBLId)
    {
        var sb = new StringBuilder();
        writeToBuilder(withBLId, sb);
        return sb.ToString();
    }

    public virtual void writeToBuilder(bool withBLId, StringBuilder stringBuilder, bool oldVersion = true, Dictionary<string, string> nameConversionDic = null)
    {

    }

    #region Delegate

    public delegate void LDrawPrimitiveDelegate(LDrawPrimitive primitive);

    public delegate void VoidDelegate();

    #endregion
}

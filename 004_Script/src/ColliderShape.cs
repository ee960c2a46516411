/*
 * Base for collider shapes read from collider file lines. It holds a Unity transform matrix and
 * converts it to and from the LDraw line layout. parseString and writeString apply the same sign
 * flips on the Z row and column, so a written line parses back to the same matrix. Translations
 * are rounded to hundredths on read.
 */
using System;
using System.Globalization;
using UnityEngine;

public abstract class ColliderShape : ICollider, IPhysics
{
    #region Static

    //used for copy constructor
    public static ICollider copy(ICollider original)
    {
        ICollider returnCollider = null;
        // For ColliderBox this uses the box's copy constructor.
        switch (original.ColliderType)
        {
            case PhysicalT.ColliderBox:
                returnCollider = new ColliderBox(original as ColliderBox);
                break;
            case PhysicalT.ColliderSphere:
                break;
            case PhysicalT.ColliderCylinder:
                break;
        }

        return returnCollider;
    }

    #endregion

    #region Data Members

    protected Matrix4x4 transformMatrix;
    PhysicalT colliderType;

    #endregion

    #region Interface

    public virtual PhysicalT PhysicsType
    {
        get
        {
            // ColliderLibrary keeps only shapes whose PhysicsType is not Connectivity, so a shape
            // reporting Collider is cached.
            return PhysicalT.Collider;
        }
    }

    public virtual PhysicalT ColliderType
    {
        get
        {
            return colliderType;
        }
        set
        {
            colliderType = value;
        }
    }

    public Matrix4x4 TransformMatrix
    {
        get
        {
            return transformMatrix;
        }
        set
        {
            transformMatrix = value;
        }
    }

    #endregion

    #region Member Functions

    public ColliderShape()
    {
        transformMatrix = Matrix4x4.identity;
    }

    /// <summary>
    /// The line argument is not read; the transform is left as identity until parseString is
    /// called.
    /// </summary>
    public ColliderShape(string line)
        : this()
    {
        //Nothing to do
    }

    public int parseString(string line)
    {
        // Token 0 is the type and token 1 the colour. Tokens 2 to 10 are the rotation, column by
        // column, and tokens 11 to 13 the translation. A line with fewer than 14 tokens throws.
        var tokens = line.Split(' ');

        //LDraw'sXZY to UTXYZ
        //  L an R conversion
        transformMatrix.m03 = parseFloat(tokens[11]);
        // Only the translation goes through parseFloat, so it is rounded to hundredths; rotation
        // entries keep full precision.
        transformMatrix.m13 = parseFloat(tokens[12]);
        // Z is negated to switch handedness. For example, a translation of "10 20 30" gives
        // m03=10, m13=20, m23=-30.
        transformMatrix.m23 = -parseFloat(tokens[13]);

        transformMatrix.m00 = float.Parse(tokens[2], CultureInfo.InvariantCulture);
        transformMatrix.m01 = float.Parse(tokens[5], CultureInfo.InvariantCulture);
        transformMatrix.m02 = -float.Parse(tokens[8], CultureInfo.InvariantCulture);
        transformMatrix.m10 = float.Parse(tokens[3], CultureInfo.InvariantCulture);
        transformMatrix.m11 = float.Parse(tokens[6], CultureInfo.InvariantCulture);
        transformMatrix.m12 = -float.Parse(tokens[9], CultureInfo.InvariantCulture);
        transformMatrix.m20 = -float.Parse(tokens[4], CultureInfo.InvariantCulture);
        transformMatrix.m21 = -float.Parse(tokens[7], CultureInfo.InvariantCulture);
        // m22 sits on both the negated Z row and the negated Z column, so its sign is unchanged.
        transformMatrix.m22 = float.Parse(tokens[10], CultureInfo.InvariantCulture);
        return 13;
    }

    public virtual string writeString()
    {
        // The initial value is overwritten by the formatted line below.
        var returnString = " ";

        //LDraw'sXZY to UTXYZ
        //  L an R conversion
        returnString = string.Format(CultureInfo.InvariantCulture, "{0} {1} {2} {3} {4} {5} {6} {7} {8} {9} {10} {11} {12} {13}",
            (int) ColliderType, //Type
            0, //Color always black
            transformMatrix.m00, //Matrix
            transformMatrix.m10,
            -transformMatrix.m20,
            transformMatrix.m01,
            transformMatrix.m11,
            -transformMatrix.m21,
            -transformMatrix.m02,
            -transformMatrix.m12,
            transformMatrix.m22,
            transformMatrix.m03,
            transformMatrix.m13,
            -transformMatrix.m23
        );

        return returnString;
    }

    /// <summary>
    /// Rounds to two decimals, so "1.234" gives 1.23. If float parsing throws, the string is parsed
    /// as a double and cast. An exception from that second parse reaches the caller.
    /// </summary>
    protected float parseFloat(string str)
    {
        try
        {
            var ret = Mathf.Round(float.Parse(str, CultureInfo.InvariantCulture) * 100f) / 100f;
            return ret;
        }
        catch
        {
            var ret = Mathf.Round((float) double.Parse(str, CultureInfo.InvariantCulture) * 100f) / 100f;
            return ret;
        }
    }

    #endregion
}

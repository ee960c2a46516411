/*
 * Box-shaped collider: a size vector on top of the base shape's transform, read from text after
 * the base tokens and written back with the invariant culture.
 */
using UnityEngine;
using System.Globalization;
using Studio.Common;

public class ColliderBox : ColliderShape
{
    private Vector3 mSize;

    public Vector3 Size
    {
        get
        {
            return mSize;
        }
        set
        {
            mSize = value;
        }
    }
    public ColliderBox() : base()
    {
        ColliderType = PhysicalT.ColliderBox;
        mSize = Vector3.zero;
    }

    public ColliderBox(ColliderBox original) : this()
    {
        mSize = original.mSize;
        transformMatrix = original.transformMatrix;
    }
    public ColliderBox(string line) : this()
    {
        int transformOffset = parseString(line);
        var items = line.Split(' ');
        // Size is the three tokens after the offset the base parser returns.
        mSize = new Vector3(parseFloat(items[transformOffset + 1]), parseFloat(items[transformOffset + 2]), parseFloat(items[transformOffset + 3]));
    }

    public override string writeString()
    {
        // Appends x, y and z after the base text, in the order the text constructor reads them.
        var w = string.Format(CultureInfo.InvariantCulture, "{0} {1} {2} {3}", base.writeString(), mSize.x, mSize.y, mSize.z);
        return w;
    }
}

using System.Globalization;
using System.Xml;
using UnityEngine;

/// <summary>
/// The bone of a part in a design file: its refID and its transformation, twelve comma separated
/// numbers column by column (rotation, then position).
/// </summary>
public class Bone
{
    public int refID;
    public Matrix4x4 transformation = Matrix4x4.identity;

    public Bone(XmlNode node)
    {
        var refIdNode = node.Attributes.GetNamedItem("refID");
        if (refIdNode != null)
            refID = int.Parse(refIdNode.InnerText);
        var values = node.Attributes.GetNamedItem("transformation").InnerText.Split(',');
        for (var i = 0; i < 12; i++)
            transformation[i % 3, i / 3] = float.Parse(values[i], CultureInfo.InvariantCulture);
    }
}

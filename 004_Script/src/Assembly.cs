using System.Collections.Generic;
using System.Xml;

/// <summary>
/// An assembly of the LDD mapping file: its LEGO and LDraw names and the parts it is made of.
/// </summary>
public class Assembly
{
    public string lego;
    public string ldraw;
    public List<AssemblyPart> parts = new List<AssemblyPart>();

    public void insert(XmlNode node)
    {
        lego = node.Attributes["lego"]?.Value.ToLower();
        ldraw = node.Attributes["ldraw"]?.Value.ToLower();
        foreach (XmlNode child in node.ChildNodes)
        {
            if (child.NodeType == XmlNodeType.Element)
                parts.Add(new AssemblyPart { lego = child.Attributes["lego"]?.Value.ToLower(), ldraw = child.Attributes["ldraw"]?.Value.ToLower() });
        }
    }
}

public class AssemblyPart
{
    public string lego;
    public string ldraw;
}

/*
 * Loads and saves a user-made slot layout as a CustomLayout XML element holding an id, a list of
 * resize bars and, for each slot, a Vector4 of bar indices. The constructor and WriteToXML use the
 * same element and attribute names, so a written layout reads back the same. The lists are public
 * fields and raise no change notification.
 */
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

/// <summary>
/// A slot layout made by the user: its dividers, and for each slot the dividers that bound it
/// (x left, y right, z bottom, w top; -1 for the page edge).
/// </summary>
public class Ins_CustomLayoutData
{
    public string id;
    public List<Ins_PageItemData_ResizeBar> resizeBars = new List<Ins_PageItemData_ResizeBar>();
    public List<Vector4> rectRefs = new List<Vector4>();

    public Ins_CustomLayoutData(XmlElement xmlElement)
    {
        id = xmlElement.GetAttribute("id");
        foreach (XmlElement bar in xmlElement.SelectNodes("ResizeBar"))
        {
            // Missing attributes give a horizontal bar that references nothing (-1, -1) at offset
            // 0.5.
            resizeBars.Add(new Ins_PageItemData_ResizeBar(bar.GetBool("isVertical", false), bar.GetInt("refIndex1", -1),
                bar.GetInt("refIndex2", -1), bar.GetFloat("offset", 0.5f)));
        }
        foreach (XmlElement rect in xmlElement.SelectNodes("Rect"))
        {
            // A Rect without refs gets -1 on all four sides, so it is bounded by the page edges.
            rectRefs.Add(rect.GetVector("refs", new Vector4(-1, -1, -1, -1)));
        }
    }

    public void WriteToXML(XmlDocument xmlDoc, XmlNode parentNode)
    {
        var element = xmlDoc.CreateElement("CustomLayout");
        parentNode.AppendChild(element);
        element.SetAttribute("id", id);
        foreach (var bar in resizeBars)
        {
            var barElement = xmlDoc.CreateElement("ResizeBar");
            element.AppendChild(barElement);
            barElement.SetAttribute("isVertical", bar.isVertical.ToString());
            barElement.SetAttribute("refIndex1", bar.refIndex1.ToString());
            barElement.SetAttribute("refIndex2", bar.refIndex2.ToString());
            barElement.SetAttribute("offset", bar.offset.ToString());
        }
        foreach (var refs in rectRefs)
        {
            var rectElement = xmlDoc.CreateElement("Rect");
            element.AppendChild(rectElement);
            // The refs are written with the style helper's Vector4 formatter and read back with
            // GetVector.
            rectElement.SetAttribute("refs", Ins_StyleHelper.StringFormatter.Vector4(refs));
        }
    }
}

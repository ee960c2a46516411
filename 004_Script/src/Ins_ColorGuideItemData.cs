using System.Collections.Generic;
using System.Xml;
using UnityEngine;

/// <summary>
/// A list of parts in the colours used, to show colours that are hard to tell apart. The sizes in
/// each entry are measured by the view and not saved.
/// </summary>
public class Ins_ColorGuideItemData : Ins_IContentItemData
{
    public delegate void VoidDelegate();

    public VoidDelegate onDataChanged;
    public VoidDelegate onComponentDepthChanged;

    private int m_depth = -10;
    private Rect m_contentRect;

    public Ins_SlotItemData ParentSlotItemData { get; set; }
    public List<ColorGuidePartInfo> PartInfoList { get; private set; } = new List<ColorGuidePartInfo>();

    public int Depth
    {
        get => m_depth;
        set
        {
            if (m_depth == value)
                return;
            m_depth = value;
            if (onComponentDepthChanged != null)
                onComponentDepthChanged();
        }
    }

    /// <summary>
    /// Position as fractions of the page canvas; the size follows the entries.
    /// </summary>
    public Rect ContentRect
    {
        get => m_contentRect;
        set
        {
            if (m_contentRect == value)
                return;
            m_contentRect = value;
            if (onDataChanged != null)
                onDataChanged();
        }
    }

    public Ins_ColorGuideItemData()
    {
    }

    public Ins_ColorGuideItemData(List<ColorGuidePartInfo> partInfoList)
    {
        PartInfoList = new List<ColorGuidePartInfo>(partInfoList);
    }

    public void InitWithXml(Ins_InsData insData, XmlElement e)
    {
        m_depth = e.GetInt("Depth", m_depth);
        m_contentRect = e.GetRect("Rect", m_contentRect);
        PartInfoList.Clear();
        foreach (XmlElement part in e.SelectNodes("Part"))
        {
            PartInfoList.Add(new ColorGuidePartInfo(part.GetAttribute("name"), part.GetInt("color", LDrawTable.MAIN_COLOR),
                part.GetBool("currentPage", false), Vector2.zero, Vector2.zero, Vector2.zero));
        }
    }

    public void WriteToXML(XmlDocument xmlDoc, XmlNode parentNode)
    {
        var e = xmlDoc.CreateElement("ColorGuide");
        parentNode.AppendChild(e);
        e.SetAttribute("Depth", Depth.ToString());
        e.SetAttribute("Rect", Ins_XmlHelper.ToAttribute(ContentRect));
        foreach (var info in PartInfoList)
        {
            var part = xmlDoc.CreateElement("Part");
            e.AppendChild(part);
            part.SetAttribute("name", info.partName);
            part.SetAttribute("color", info.colorCode.ToString());
            part.SetAttribute("currentPage", info.isForCurrentPage.ToString());
        }
    }

    /// <summary>
    /// A copy one level above the original; no listeners or slot.
    /// </summary>
    public Ins_ColorGuideItemData Clone()
    {
        var xmlDoc = new XmlDocument();
        var root = xmlDoc.CreateElement("root");
        WriteToXML(xmlDoc, root);
        var clone = new Ins_ColorGuideItemData();
        clone.InitWithXml(null, (XmlElement)root.FirstChild);
        clone.m_depth = m_depth + 1;
        return clone;
    }
}

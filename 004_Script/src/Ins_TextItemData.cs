using System.Collections.Generic;
using System.Xml;
using UnityEngine;

/// <summary>
/// A text box placed on a page.
/// </summary>
public class Ins_TextItemData : Ins_IContentItemData
{
    public delegate void VoidDelegate();

    public VoidDelegate onDataChanged;
    public VoidDelegate onStyleChanged;
    public VoidDelegate onComponentDepthChanged;

    private int m_depth = -8;
    private string m_text = "Text";
    private Rect m_contentRect = new Rect(0.1f, 0.9f, 0f, 0f);
    private string m_fontFamily = "Arial";
    private FontStyle m_fontStyle = FontStyle.Normal;
    private int m_fontSize = 12;
    private Color m_fontColor = Color.black;

    public Ins_SlotItemData ParentSlotItemData { get; set; }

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

    public string Text
    {
        get => m_text;
        set
        {
            if (m_text == value)
                return;
            m_text = value;
            if (onDataChanged != null)
                onDataChanged();
        }
    }

    /// <summary>
    /// Top-left corner as fractions of the page canvas; a zero size fits the text.
    /// </summary>
    public Rect ContentRect { get => m_contentRect; set => SetStyle(ref m_contentRect, value); }
    public string FontFamily { get => m_fontFamily; set => SetStyle(ref m_fontFamily, value); }
    public FontStyle FontStyle { get => m_fontStyle; set => SetStyle(ref m_fontStyle, value); }
    public int FontSize { get => m_fontSize; set => SetStyle(ref m_fontSize, value); }
    public Color FontColor { get => m_fontColor; set => SetStyle(ref m_fontColor, value); }

    public Ins_TextItemData()
    {
    }

    public Ins_TextItemData(Ins_InsData insData, XmlElement e)
    {
        m_depth = e.GetInt("Depth", m_depth);
        m_text = e.GetAttribute("Text");
        m_contentRect = e.GetRect("Rect", m_contentRect);
        m_fontFamily = e.HasAttribute("FontFamily") ? e.GetAttribute("FontFamily") : m_fontFamily;
        m_fontStyle = e.GetEnum("FontStyle", m_fontStyle);
        m_fontSize = e.GetInt("FontSize", m_fontSize);
        m_fontColor = e.GetColor("FontColor", m_fontColor);
    }

    private void SetStyle<T>(ref T field, T value)
    {
        if (EqualityComparer<T>.Default.Equals(field, value))
            return;
        field = value;
        if (onStyleChanged != null)
            onStyleChanged();
    }

    public void WriteToXML(XmlDocument xmlDoc, XmlNode parentNode)
    {
        var e = xmlDoc.CreateElement("Text");
        parentNode.AppendChild(e);
        e.SetAttribute("Depth", Depth.ToString());
        e.SetAttribute("Text", Text);
        e.SetAttribute("Rect", Ins_XmlHelper.ToAttribute(ContentRect));
        e.SetAttribute("FontFamily", FontFamily);
        e.SetAttribute("FontStyle", FontStyle.ToString());
        e.SetAttribute("FontSize", FontSize.ToString());
        e.SetAttribute("FontColor", MyColorUtil.ColorToString(FontColor));
    }

    /// <summary>
    /// A copy one level above the original; no listeners or slot.
    /// </summary>
    public Ins_TextItemData Clone()
    {
        var xmlDoc = new XmlDocument();
        var root = xmlDoc.CreateElement("root");
        WriteToXML(xmlDoc, root);
        return new Ins_TextItemData(null, (XmlElement)root.FirstChild) { m_depth = m_depth + 1 };
    }
}

/*
 * Holds a part size guide's parts and all its style settings, and raises events so views can
 * react: every style setter raises onStyleChanged only on a real change, and Depth raises
 * onComponentDepthChanged. InitWithXml and WriteToXML mirror each other attribute by attribute,
 * with one Part child per part for name and colour. Clone copies the settings by writing and
 * reading that XML. The measured texture sizes and the cached label size stay in memory only.
 */
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

/// <summary>
/// Parts shown at real size with their length in studs, framed and labelled. The parts are kept by
/// file name and colour; the sizes measured by the view are cached here.
/// </summary>
public class Ins_SizeGuideItemData : Ins_IContentItemData
{
    public delegate void VoidDelegate();

    public VoidDelegate onDataChanged;
    public VoidDelegate onStyleChanged;
    public VoidDelegate onComponentDepthChanged;

    /// <summary>
    /// These initial values are what a load keeps when an attribute is missing, since InitWithXml
    /// passes each field as its own fallback.
    /// </summary>
    private int m_depth = -10;
    private Rect m_contentRect;
    private bool m_useGlobalStyle = true;
    private bool m_useBackground = true;
    private Color m_bgColor = Color.white;
    private bool m_useBorder = true;
    private Color m_borderColor = Color.black;
    private int m_borderThickness = 1;
    private int m_borderRadius = 4;
    private string m_fontFamily = "Arial";
    private FontStyle m_fontStyle = FontStyle.Normal;
    private int m_fontSize = 10;
    private Color m_fontColor = Color.black;
    private Vector4 m_paddingInMili = new Vector4(2f, 2f, 2f, 2f);
    private Vector2 m_assemblyMarginInMili = new Vector2(2f, 2f);
    private Ins_StyleHelper.LengthUnitT m_paddingUnit = Ins_StyleHelper.LengthUnitT.Millimeters;
    private bool m_useLengthIndicator = true;
    private bool m_useLengthBackground = true;
    private Color m_lengthBgColor = Color.white;
    private bool m_useLengthBorder = true;
    private Color m_lengthBorderColor = Color.black;
    private int m_lengthBorderThickness = 1;
    private string m_lengthFontFamily = "Arial";
    private FontStyle m_lengthFontStyle = FontStyle.Bold;
    private int m_lengthFontSize = 8;
    private Color m_lengthFontColor = Color.black;

    public Ins_SlotItemData ParentSlotItemData { get; set; }
    /// <summary>
    /// Only the list constructor and Clone replace the list; InitWithXml refills it in place, so a
    /// held reference sees the loaded parts.
    /// </summary>
    public List<LDrawPart> Parts { get; private set; } = new List<LDrawPart>();
    /// <summary>
    /// Not written to XML, so loaded or cloned guides start with this list empty.
    /// </summary>
    public List<Vector2> TextureSizeList { get; } = new List<Vector2>();
    /// <summary>
    /// Also memory-only; a loaded or cloned guide has Vector2.zero here.
    /// </summary>
    public Vector2 LabelSizeCached { get; set; }

    public int Depth
    {
        get => m_depth;
        set
        {
            // Setting an equal depth does nothing; the event fires only on a real change.
            if (m_depth == value)
                return;
            m_depth = value;
            if (onComponentDepthChanged != null)
                onComponentDepthChanged();
        }
    }

    /// <summary>
    /// Position as fractions of the page canvas, size in millimetres.
    /// </summary>
    public Rect ContentRect { get => m_contentRect; set => SetStyle(ref m_contentRect, value); }
    /// <summary>
    /// Like ContentRect, each setter below goes through SetStyle, so an equal value raises nothing
    /// and any real change raises onStyleChanged.
    /// </summary>
    public bool IsPartSizeGuideUseGlobalStyle { get => m_useGlobalStyle; set => SetStyle(ref m_useGlobalStyle, value); }
    public bool IsPartSizeGuideUseBackground { get => m_useBackground; set => SetStyle(ref m_useBackground, value); }
    public Color PartSizeGuideBgColor { get => m_bgColor; set => SetStyle(ref m_bgColor, value); }
    public bool IsPartSizeGuideUseBorder { get => m_useBorder; set => SetStyle(ref m_useBorder, value); }
    public Color PartSizeGuideBorderColor { get => m_borderColor; set => SetStyle(ref m_borderColor, value); }
    public int PartSizeGuideBorderThickness { get => m_borderThickness; set => SetStyle(ref m_borderThickness, value); }
    public int PartSizeGuideBorderRadius { get => m_borderRadius; set => SetStyle(ref m_borderRadius, value); }
    public string PartSizeGuideFontFamily { get => m_fontFamily; set => SetStyle(ref m_fontFamily, value); }
    public FontStyle PartSizeGuideFontStyle { get => m_fontStyle; set => SetStyle(ref m_fontStyle, value); }
    public int PartSizeGuideFontSize { get => m_fontSize; set => SetStyle(ref m_fontSize, value); }
    public Color PartSizeGuideFontColor { get => m_fontColor; set => SetStyle(ref m_fontColor, value); }
    public Vector4 PartSizeGuidePaddingInMili { get => m_paddingInMili; set => SetStyle(ref m_paddingInMili, value); }
    public Vector2 PartSizeGuideAssemblyMarginInMili { get => m_assemblyMarginInMili; set => SetStyle(ref m_assemblyMarginInMili, value); }
    public Ins_StyleHelper.LengthUnitT PaddingUnit { get => m_paddingUnit; set => SetStyle(ref m_paddingUnit, value); }
    public bool IsPartSizeGuideUseLengthIndicator { get => m_useLengthIndicator; set => SetStyle(ref m_useLengthIndicator, value); }
    public bool IsPartSizeGuideUseLengthBackground { get => m_useLengthBackground; set => SetStyle(ref m_useLengthBackground, value); }
    public Color PartSizeGuideLengthBgColor { get => m_lengthBgColor; set => SetStyle(ref m_lengthBgColor, value); }
    public bool IsPartSizeGuideUseLengthBorder { get => m_useLengthBorder; set => SetStyle(ref m_useLengthBorder, value); }
    public Color PartSizeGuideLengthBorderColor { get => m_lengthBorderColor; set => SetStyle(ref m_lengthBorderColor, value); }
    public int PartSizeGuideLengthBorderThickness { get => m_lengthBorderThickness; set => SetStyle(ref m_lengthBorderThickness, value); }
    public string PartSizeGuideLengthFontFamily { get => m_lengthFontFamily; set => SetStyle(ref m_lengthFontFamily, value); }
    public FontStyle PartSizeGuideLengthFontStyle { get => m_lengthFontStyle; set => SetStyle(ref m_lengthFontStyle, value); }
    public int PartSizeGuideLengthFontSize { get => m_lengthFontSize; set => SetStyle(ref m_lengthFontSize, value); }
    public Color PartSizeGuideLengthFontColor { get => m_lengthFontColor; set => SetStyle(ref m_lengthFontColor, value); }

    public Ins_SizeGuideItemData()
    {
    }

    /// <summary>
    /// The list is copied, so later edits to the caller's list do not reach the guide, though the
    /// LDrawPart objects are shared.
    /// </summary>
    public Ins_SizeGuideItemData(List<LDrawPart> parts)
    {
        Parts = new List<LDrawPart>(parts);
    }

    private void SetStyle<T>(ref T field, T value)
    {
        // Values are compared with the type's own Equals, so colours and vectors compare by
        // components and strings by content; e.g. assigning a new "Arial" string over "Arial"
        // raises nothing.
        if (EqualityComparer<T>.Default.Equals(field, value))
            return;
        field = value;
        if (onStyleChanged != null)
            onStyleChanged();
    }

    /// <summary>
    /// Fields are written directly, so loading raises no change events.
    /// </summary>
    public void InitWithXml(Ins_InsData insData, XmlElement e)
    {
        m_depth = e.GetInt("Depth", m_depth);
        m_contentRect = e.GetRect("Rect", m_contentRect);
        m_useGlobalStyle = e.GetBool("UseGlobalStyle", m_useGlobalStyle);
        m_useBackground = e.GetBool("UseBackground", m_useBackground);
        m_bgColor = e.GetColor("BgColor", m_bgColor);
        m_useBorder = e.GetBool("UseBorder", m_useBorder);
        m_borderColor = e.GetColor("BorderColor", m_borderColor);
        m_borderThickness = e.GetInt("BorderThickness", m_borderThickness);
        m_borderRadius = e.GetInt("BorderRadius", m_borderRadius);
        // HasAttribute is checked because XmlElement.GetAttribute returns an empty string for a
        // missing attribute, which would otherwise replace the font.
        m_fontFamily = e.HasAttribute("FontFamily") ? e.GetAttribute("FontFamily") : m_fontFamily;
        m_fontStyle = e.GetEnum("FontStyle", m_fontStyle);
        m_fontSize = e.GetInt("FontSize", m_fontSize);
        m_fontColor = e.GetColor("FontColor", m_fontColor);
        m_paddingInMili = e.GetVector("Padding", m_paddingInMili);
        m_assemblyMarginInMili = e.GetVector("AssemblyMargin", m_assemblyMarginInMili);
        m_paddingUnit = e.GetEnum("PaddingUnit", m_paddingUnit);
        m_useLengthIndicator = e.GetBool("UseLengthIndicator", m_useLengthIndicator);
        m_useLengthBackground = e.GetBool("UseLengthBackground", m_useLengthBackground);
        m_lengthBgColor = e.GetColor("LengthBgColor", m_lengthBgColor);
        m_useLengthBorder = e.GetBool("UseLengthBorder", m_useLengthBorder);
        m_lengthBorderColor = e.GetColor("LengthBorderColor", m_lengthBorderColor);
        m_lengthBorderThickness = e.GetInt("LengthBorderThickness", m_lengthBorderThickness);
        m_lengthFontFamily = e.HasAttribute("LengthFontFamily") ? e.GetAttribute("LengthFontFamily") : m_lengthFontFamily;
        m_lengthFontStyle = e.GetEnum("LengthFontStyle", m_lengthFontStyle);
        m_lengthFontSize = e.GetInt("LengthFontSize", m_lengthFontSize);
        m_lengthFontColor = e.GetColor("LengthFontColor", m_lengthFontColor);
        // Parts are replaced, not appended; each Part child becomes a new LDrawPart by name, with
        // the main colour code when color is missing.
        Parts.Clear();
        foreach (XmlElement part in e.SelectNodes("Part"))
            Parts.Add(new LDrawPart(part.GetAttribute("name")) { ColorCode = part.GetInt("color", LDrawTable.MAIN_COLOR) });
    }

    public void WriteToXML(XmlDocument xmlDoc, XmlNode parentNode)
    {
        // The guide is written as its own SizeGuide child of parentNode, which is the element
        // InitWithXml expects to be given.
        var e = xmlDoc.CreateElement("SizeGuide");
        parentNode.AppendChild(e);
        // Attribute names here must match those read in InitWithXml; a name that differs loads as
        // the default without error.
        e.SetAttribute("Depth", Depth.ToString());
        e.SetAttribute("Rect", Ins_XmlHelper.ToAttribute(ContentRect));
        e.SetAttribute("UseGlobalStyle", m_useGlobalStyle.ToString());
        e.SetAttribute("UseBackground", m_useBackground.ToString());
        e.SetAttribute("BgColor", MyColorUtil.ColorToString(m_bgColor));
        e.SetAttribute("UseBorder", m_useBorder.ToString());
        e.SetAttribute("BorderColor", MyColorUtil.ColorToString(m_borderColor));
        e.SetAttribute("BorderThickness", m_borderThickness.ToString());
        e.SetAttribute("BorderRadius", m_borderRadius.ToString());
        e.SetAttribute("FontFamily", m_fontFamily);
        e.SetAttribute("FontStyle", m_fontStyle.ToString());
        e.SetAttribute("FontSize", m_fontSize.ToString());
        e.SetAttribute("FontColor", MyColorUtil.ColorToString(m_fontColor));
        e.SetAttribute("Padding", Ins_StyleHelper.StringFormatter.Vector4(m_paddingInMili));
        e.SetAttribute("AssemblyMargin", Ins_StyleHelper.StringFormatter.Vector2(m_assemblyMarginInMili));
        e.SetAttribute("PaddingUnit", m_paddingUnit.ToString());
        e.SetAttribute("UseLengthIndicator", m_useLengthIndicator.ToString());
        e.SetAttribute("UseLengthBackground", m_useLengthBackground.ToString());
        e.SetAttribute("LengthBgColor", MyColorUtil.ColorToString(m_lengthBgColor));
        e.SetAttribute("UseLengthBorder", m_useLengthBorder.ToString());
        e.SetAttribute("LengthBorderColor", MyColorUtil.ColorToString(m_lengthBorderColor));
        e.SetAttribute("LengthBorderThickness", m_lengthBorderThickness.ToString());
        e.SetAttribute("LengthFontFamily", m_lengthFontFamily);
        e.SetAttribute("LengthFontStyle", m_lengthFontStyle.ToString());
        e.SetAttribute("LengthFontSize", m_lengthFontSize.ToString());
        e.SetAttribute("LengthFontColor", MyColorUtil.ColorToString(m_lengthFontColor));
        // Only name and colour are stored per part; nothing else on an LDrawPart survives a save.
        foreach (var part in Parts)
        {
            var partElement = xmlDoc.CreateElement("Part");
            e.AppendChild(partElement);
            partElement.SetAttribute("name", part.PartName);
            partElement.SetAttribute("color", part.ColorCode.ToString());
        }
    }

    /// <summary>
    /// A copy one level above the original, sharing its parts; no listeners or slot.
    /// </summary>
    public Ins_SizeGuideItemData Clone()
    {
        // The copy goes through XML so every serialized setting is copied by one path; the root
        // element only holds the written SizeGuide child.
        var xmlDoc = new XmlDocument();
        var root = xmlDoc.CreateElement("root");
        WriteToXML(xmlDoc, root);
        var clone = new Ins_SizeGuideItemData();
        clone.InitWithXml(null, (XmlElement)root.FirstChild);
        // The parts made from XML are then replaced by the original LDrawPart objects, in a new
        // list.
        clone.Parts = new List<LDrawPart>(Parts);
        // Depth is one above the source, e.g. a guide at -10 clones to -9; it is set on the field,
        // so no event fires.
        clone.m_depth = m_depth + 1;
        return clone;
    }
}

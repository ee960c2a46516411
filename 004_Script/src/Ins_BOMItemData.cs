/*
 * Holds the settings of one page of a bill of materials and saves or loads them as a "BOM" XML
 * element. Each property setter compares the new value with the old one and acts only on a change.
 * Layout settings raise onDataChanged, colour and border settings raise onStyleChanged, and Depth
 * raises onComponentDepthChanged. Loading writes the fields directly, so it raises none of these
 * delegates. The copy constructor goes through WriteToXML and InitWithXml, and the XML constructor
 * registers the page with BOMManager unless a page with the same ID and Index is already there.
 */
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

/// <summary>
/// One page of a bill of materials. Pages of one list share an ID and are ordered by Index; the
/// parts are spread over them by BOMManager, which also makes the pages that follow a full one.
/// </summary>
public class Ins_BOMItemData : Ins_IContentItemData
{
    /// <summary>
    /// Saved by member name through ToString, so renaming a member changes what is written to
    /// files.
    /// </summary>
    public enum IdStyleT
    {
        DoNotShow,
        ItemNo_ColorCode,
        ItemNo_ColorID,
        ItemNo_ColorName,
        ElementID
    }

    /// <summary>
    /// Also saved by member name.
    /// </summary>
    public enum OrderT
    {
        Color_Size_Ascending,
        Color_Size_Descending,
        Part_Size_Ascending,
        Part_Size_Descending
    }

    /// <summary>
    /// The delegate fields are public, so any code can replace all subscribers with "=" or call
    /// them.
    /// </summary>
    public delegate void VoidDelegate();

    /// <summary>
    /// Raised by setters that go through SetData.
    /// </summary>
    public VoidDelegate onDataChanged;
    public VoidDelegate onStyleChanged;
    public VoidDelegate onComponentDepthChanged;
    public VoidDelegate onPartsListChanged;

    /// <summary>
    /// The fallback Depth when the XML has no Depth attribute, and the default for a page made with
    /// the parameterless constructor.
    /// </summary>
    private int m_depth = -30;
    private Rect m_contentRect;
    private IdStyleT m_idStyle = IdStyleT.ItemNo_ColorName;
    private OrderT m_orderType = OrderT.Color_Size_Ascending;
    private string m_fontFamily = "Arial";
    private FontStyle m_fontStyle = FontStyle.Normal;
    private int m_fontSize = 10;
    private Color m_fontColor = Color.black;
    private Vector4 m_paddingInMili = new Vector4(3f, 3f, 3f, 3f);
    private Vector2 m_marginInMili = new Vector2(2f, 2f);
    private float m_itemScale = 1f;
    private bool m_enableLargeBrickScale;
    private float m_largeBrickScale = 0.5f;
    private bool m_enableLargeBrickSeparatePage;
    private bool m_isShownAsRow;
    private bool m_isUseBackground;
    private Color m_backgroundColor = Color.white;
    private bool m_isUseBorder;
    private Color m_borderColor = Color.black;
    private int m_borderThickness = 1;
    private int m_borderRadius;

    /// <summary>
    /// Not saved to XML, so a copy made by the copy constructor starts with null.
    /// </summary>
    public Ins_SlotItemData ParentSlotItemData { get; set; }
    public int ID { get; set; }
    public int Index { get; set; }
    /// <summary>
    /// A plain property: it is saved, but setting it raises no delegate.
    /// </summary>
    public bool IsUsingCustomizedContentRect { get; set; }
    /// <summary>
    /// Not saved either, so a copy always starts with false.
    /// </summary>
    public bool IsHasNewlyAddedFollowingBOMData { get; set; }

    /// <summary>
    /// Raises onComponentDepthChanged only when the value really changes; setting the same depth
    /// does nothing.
    /// </summary>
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
    /// Position and size in page pixels at component scale 1. A change lays the parts out again.
    /// </summary>
    public Rect ContentRect { get => m_contentRect; set => SetData(ref m_contentRect, value); }
    /// <summary>
    /// Every setter from here through IsShownAsRow goes through SetData, so only a real change
    /// raises onDataChanged.
    /// </summary>
    public IdStyleT IdStyle { get => m_idStyle; set => SetData(ref m_idStyle, value); }
    public OrderT OrderType { get => m_orderType; set => SetData(ref m_orderType, value); }
    public int FontSize { get => m_fontSize; set => SetData(ref m_fontSize, value); }
    /// <summary>
    /// Saved under the attribute name FontFamily.
    /// </summary>
    public string FontFamilty { get => m_fontFamily; set => SetData(ref m_fontFamily, value); }
    public FontStyle FontStyle { get => m_fontStyle; set => SetData(ref m_fontStyle, value); }
    public Vector4 PaddingInMili { get => m_paddingInMili; set => SetData(ref m_paddingInMili, value); }
    public Vector2 MarginInMili { get => m_marginInMili; set => SetData(ref m_marginInMili, value); }
    public float ItemScale { get => m_itemScale; set => SetData(ref m_itemScale, value); }
    public bool EnableLargeBrickScale { get => m_enableLargeBrickScale; set => SetData(ref m_enableLargeBrickScale, value); }
    public float LargeBrickScale { get => m_largeBrickScale; set => SetData(ref m_largeBrickScale, value); }
    public bool EnableLargeBrickSeparatePage { get => m_enableLargeBrickSeparatePage; set => SetData(ref m_enableLargeBrickSeparatePage, value); }
    public bool IsShownAsRow { get => m_isShownAsRow; set => SetData(ref m_isShownAsRow, value); }

    /// <summary>
    /// These setters go through SetStyle, so they raise onStyleChanged and never onDataChanged.
    /// </summary>
    public Color FontColor { get => m_fontColor; set => SetStyle(ref m_fontColor, value); }
    public bool IsUseBackground { get => m_isUseBackground; set => SetStyle(ref m_isUseBackground, value); }
    public Color BackgroundColor { get => m_backgroundColor; set => SetStyle(ref m_backgroundColor, value); }
    public bool IsUseBorder { get => m_isUseBorder; set => SetStyle(ref m_isUseBorder, value); }
    public Color BorderColor { get => m_borderColor; set => SetStyle(ref m_borderColor, value); }
    public int BorderThickness { get => m_borderThickness; set => SetStyle(ref m_borderThickness, value); }
    public int BorderRadius { get => m_borderRadius; set => SetStyle(ref m_borderRadius, value); }

    public Ins_BOMItemData()
    {
    }

    /// <summary>
    /// A following page of the same list: same ID and look, no listeners.
    /// </summary>
    public Ins_BOMItemData(Ins_BOMItemData original)
    {
        // A round trip through XML copies every saved setting, Index included and unchanged.
        // Delegates, ParentSlotItemData and IsHasNewlyAddedFollowingBOMData keep their defaults.
        var xmlDoc = new XmlDocument();
        var root = xmlDoc.CreateElement("root");
        original.WriteToXML(xmlDoc, root);
        // WriteToXML appends exactly one child to the empty root, so FirstChild is that BOM
        // element.
        InitWithXml((XmlElement)root.FirstChild);
    }

    /// <summary>
    /// Registers with BOMManager, which lays the parts out over the pages of the list, unless a page
    /// of the list at this index is registered already (a copy of a loaded page).
    /// </summary>
    public Ins_BOMItemData(Ins_InsData insData, XmlElement xmlElement)
    {
        // Reads ID and Index first, because the registration check below depends on them.
        InitWithXml(xmlElement);
        var list = BOMManager.Instance?.GetBomDataList(ID);
        // For example, if ID 5 already holds pages with Index 0 and 1, a loaded page with Index 1
        // is not registered again. With no BOMManager, no page is registered at all.
        if (BOMManager.Instance != null && (list == null || !list.Exists(x => x.Index == Index)))
            BOMManager.Instance.Register(this);
    }

    /// <summary>
    /// Writes fields, not properties, so loading raises no change delegates. Each reader gets the
    /// current field value as its fallback, except ID and Index, which fall back to 0, and
    /// IsUsingCustomizedContentRect, which falls back to false.
    /// </summary>
    private void InitWithXml(XmlElement e)
    {
        ID = e.GetInt("ID", 0);
        Index = e.GetInt("Index", 0);
        m_depth = e.GetInt("Depth", m_depth);
        m_contentRect = e.GetRect("ContentRect", m_contentRect);
        IsUsingCustomizedContentRect = e.GetBool("IsUsingCustomizedContentRect", false);
        m_idStyle = e.GetEnum("IdStyle", m_idStyle);
        m_orderType = e.GetEnum("OrderType", m_orderType);
        // XmlElement.GetAttribute returns an empty string for a missing attribute, so HasAttribute
        // keeps the "Arial" default instead.
        m_fontFamily = e.HasAttribute("FontFamily") ? e.GetAttribute("FontFamily") : m_fontFamily;
        m_fontStyle = e.GetEnum("FontStyle", m_fontStyle);
        m_fontSize = e.GetInt("FontSize", m_fontSize);
        m_fontColor = e.GetColor("FontColor", m_fontColor);
        // The attribute names Padding and Margin differ from the property names and must match
        // those in WriteToXML.
        m_paddingInMili = e.GetVector("Padding", m_paddingInMili);
        m_marginInMili = e.GetVector("Margin", m_marginInMili);
        m_itemScale = e.GetFloat("ItemScale", m_itemScale);
        m_enableLargeBrickScale = e.GetBool("EnableLargeBrickScale", m_enableLargeBrickScale);
        m_largeBrickScale = e.GetFloat("LargeBrickScale", m_largeBrickScale);
        m_enableLargeBrickSeparatePage = e.GetBool("EnableLargeBrickSeparatePage", m_enableLargeBrickSeparatePage);
        m_isShownAsRow = e.GetBool("IsShownAsRow", m_isShownAsRow);
        m_isUseBackground = e.GetBool("IsUseBackground", m_isUseBackground);
        m_backgroundColor = e.GetColor("BackgroundColor", m_backgroundColor);
        m_isUseBorder = e.GetBool("IsUseBorder", m_isUseBorder);
        m_borderColor = e.GetColor("BorderColor", m_borderColor);
        m_borderThickness = e.GetInt("BorderThickness", m_borderThickness);
        m_borderRadius = e.GetInt("BorderRadius", m_borderRadius);
    }

    /// <summary>
    /// Each call appends a new BOM element under parentNode, so calling it twice on one parent
    /// writes two elements. Every attribute name here must match its reader in InitWithXml.
    /// </summary>
    public void WriteToXML(XmlDocument xmlDoc, XmlNode parentNode)
    {
        var e = xmlDoc.CreateElement("BOM");
        parentNode.AppendChild(e);
        e.SetAttribute("ID", ID.ToString());
        e.SetAttribute("Index", Index.ToString());
        e.SetAttribute("Depth", Depth.ToString());
        // ContentRect and the style values use the helpers whose formats the Get readers parse
        // back.
        e.SetAttribute("ContentRect", Ins_XmlHelper.ToAttribute(ContentRect));
        e.SetAttribute("IsUsingCustomizedContentRect", IsUsingCustomizedContentRect.ToString());
        e.SetAttribute("IdStyle", IdStyle.ToString());
        e.SetAttribute("OrderType", OrderType.ToString());
        e.SetAttribute("FontFamily", FontFamilty);
        e.SetAttribute("FontStyle", FontStyle.ToString());
        e.SetAttribute("FontSize", FontSize.ToString());
        e.SetAttribute("FontColor", MyColorUtil.ColorToString(FontColor));
        e.SetAttribute("Padding", Ins_StyleHelper.StringFormatter.Vector4(PaddingInMili));
        e.SetAttribute("Margin", Ins_StyleHelper.StringFormatter.Vector2(MarginInMili));
        e.SetAttribute("ItemScale", ItemScale.ToString());
        e.SetAttribute("EnableLargeBrickScale", EnableLargeBrickScale.ToString());
        e.SetAttribute("LargeBrickScale", LargeBrickScale.ToString());
        e.SetAttribute("EnableLargeBrickSeparatePage", EnableLargeBrickSeparatePage.ToString());
        e.SetAttribute("IsShownAsRow", IsShownAsRow.ToString());
        e.SetAttribute("IsUseBackground", IsUseBackground.ToString());
        e.SetAttribute("BackgroundColor", MyColorUtil.ColorToString(BackgroundColor));
        e.SetAttribute("IsUseBorder", IsUseBorder.ToString());
        e.SetAttribute("BorderColor", MyColorUtil.ColorToString(BorderColor));
        e.SetAttribute("BorderThickness", BorderThickness.ToString());
        e.SetAttribute("BorderRadius", BorderRadius.ToString());
    }

    /// <summary>
    /// Unlike the ContentRect setter, this raises no delegate. An onDataChanged handler can
    /// therefore store a computed rect without being called again.
    /// </summary>
    public void SetContentRectWithoutNotify(Rect rect)
    {
        m_contentRect = rect;
    }

    /// <summary>
    /// The parts list has no setter of its own, so this is the only place onPartsListChanged is
    /// raised.
    /// </summary>
    public void NotifyPartsListChanged()
    {
        if (onPartsListChanged != null)
            onPartsListChanged();
    }

    /// <summary>
    /// Shared by the layout setters. For example, setting FontSize to 10 when it is already 10
    /// returns early, and no delegate fires.
    /// </summary>
    private void SetData<T>(ref T field, T value)
    {
        // Colors and vectors compare by exact component values, so even a tiny float difference
        // counts as a change.
        if (EqualityComparer<T>.Default.Equals(field, value))
            return;
        field = value;
        if (onDataChanged != null)
            onDataChanged();
    }

    /// <summary>
    /// Same compare-then-notify rule as SetData, but it raises onStyleChanged.
    /// </summary>
    private void SetStyle<T>(ref T field, T value)
    {
        if (EqualityComparer<T>.Default.Equals(field, value))
            return;
        field = value;
        if (onStyleChanged != null)
            onStyleChanged();
    }
}

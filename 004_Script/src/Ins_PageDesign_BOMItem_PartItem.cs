/*
 * Shows one parts-list entry: a label with the count and an optional part ID, a centered part
 * texture, and a material sprite. The setters only store values and raise dirty flags. UpdateAll
 * rebuilds the label text when the count or ID style changed and a part is set, and it refreshes
 * the material scale on every call. UpdateLayout centers the texture and then calls
 * UpdateFontStyle. UpdateFontStyle sizes and styles the label, calls UpdateAll, and then shrinks
 * the label to its printed text. Zenject must inject the font manager before the font style is
 * updated.
 */
using UnityEngine;
using Zenject;

public class Ins_PageDesign_BOMItem_PartItem : MonoBehaviour
{
    Ins_FontManager _insFontManager;
    public UILabel m_count;
    public UITexture m_texture;
    public UISprite m_Material;
    Ins_BOMItemData.IdStyleT m_IdStyle = Ins_BOMItemData.IdStyleT.ItemNo_ColorName;
    bool m_isNeedUpdateCount;
    bool m_isNeedUpdateTexture;
    bool m_isForRendering;
    int m_componentScale = 1;


    int m_countValue;
    LDrawPart m_part;
    string m_fontFamily = "Arial";
    FontStyle m_fontStyle = FontStyle.Bold;
    int m_fontSize = 14;
    Color m_fontcolor = Color.black;

    [Inject]
    public void Init(Ins_FontManager insFontManager)
    {
        this._insFontManager = insFontManager;
    }

    public bool IsNeedUpdateAll
    {
        set
        {
            m_isNeedUpdateCount = value;
            m_isNeedUpdateTexture = value;
        }
    }

    public Ins_BOMItemData.IdStyleT IdStyle
    {
        get
        {
            return m_IdStyle;
        }
        set
        {
            // Setting the same style again leaves the count dirty flag untouched.
            if (m_IdStyle == value)
                return;
            m_IdStyle = value;
            m_isNeedUpdateCount = true;
        }
    }

    public bool IsForRendering
    {
        get
        {
            return this.m_isForRendering;
        }
        set
        {
            this.m_isForRendering = value;
        }
    }

    public int TextureWidth { get; set; }

    public int TextureHeight { get; set; }

    public int Count
    {
        set
        {
            if (m_countValue == value)
                return;
            m_countValue = value;
            m_isNeedUpdateCount = true;
        }
    }

    public LDrawPart Part
    {
        get
        {
            return m_part;
        }
        set
        {
            m_part = value;
            m_isNeedUpdateTexture = true;
        }
    }

    public Ins_BOMItemData BomData
    {
        get;
        set;
    }

    /// <summary>
    /// Only stores the scale. The new scale takes effect at the next UpdateFontStyle or UpdateAll
    /// call.
    /// </summary>
    public void SetComponentScale(int newScale)
    {
        if (newScale == this.m_componentScale)
        {
            return;
        }
        this.m_componentScale = newScale;
    }

    public void UpdateLayout()
    {
        UIWidget widget = this.GetComponent<UIWidget>();
        // Centers the texture in the widget. With a 100x100 widget and a 60x60 texture, x = 20 and
        // y = -100 + 20 = -80.
        this.m_texture.SetRect((widget.width - TextureWidth) / 2, -widget.height + (widget.height - TextureHeight) / 2, TextureWidth, TextureHeight);
        UpdateFontStyle();
    }

    public void SetFontStyle(string fontFamily, FontStyle fontStyle, int fontSize, Color fontcolor)
    {
        this.m_fontFamily = fontFamily;
        this.m_fontStyle = fontStyle;
        this.m_fontSize = fontSize;
        this.m_fontcolor = fontcolor;
    }

    public void UpdateFontStyle()
    {
        // The point size is converted to pixels and then multiplied by the component scale, so the
        // label grows along with the component.
        int pixelSize = Ins_FontManager.ConvertFontSizePointsToPixels(this.m_fontSize) * this.m_componentScale;
        UIWidget widget = this.GetComponent<UIWidget>();
        this.m_count.SetRect(4 * this.m_componentScale, -widget.height + 4 * this.m_componentScale - pixelSize, pixelSize * 6, pixelSize);

        // The font manager is only called when the family, style or pixel size actually differs
        // from what the label already has.
        if (!this.m_count.ambigiousFont.name.Equals(this.m_fontFamily) ||
            this.m_count.fontStyle != this.m_fontStyle ||
            this.m_count.fontSize != pixelSize)
        {
            _insFontManager.ChangeFontForLabel(this.m_count, this.m_fontFamily, this.m_fontStyle, pixelSize);
        }

        this.m_count.color = this.m_fontcolor;
        // Refreshes the text before measuring, so the printed size below matches the current count
        // and label.
        UpdateAll();
        // Loads this label's settings into NGUIText so that CalculatePrintedSize measures with its
        // font and size.
        this.m_count.UpdateNGUIText();
        Vector2 textSize = NGUIText.CalculatePrintedSize(this.m_count.text, false);
        this.m_count.width = Mathf.CeilToInt(textSize.x);
        this.m_count.height = Mathf.CeilToInt(textSize.y);
    }

    /// <summary>
    /// Gets the label.
    /// </summary>
    /// <param name="idStyle">Identifier style.</param>
    /// <param name="part">Part.</param>
    public static string GetLabel(Ins_BOMItemData.IdStyleT idStyle, LDrawPart part)
    {
        // Stays empty for DoNotShow and for parts that are not BL items. ElementID falls back to a
        // line break plus "Unknown" when no element info is found.
        string label = "";

        if (idStyle != Ins_BOMItemData.IdStyleT.DoNotShow && part.Model.IsBLItem)
        {
            if (idStyle == Ins_BOMItemData.IdStyleT.ItemNo_ColorID)
            {
                label = part.Model.ModelName + ", " + part.LDrawColor.BLColorID;
            }
            else if (idStyle == Ins_BOMItemData.IdStyleT.ItemNo_ColorName)
            {
                label = part.Model.ModelName + "\r\n" + part.LDrawColor.ColorName;
            }
            else if (idStyle == Ins_BOMItemData.IdStyleT.ElementID)
            {
                label = "\r\n" + "Unknown";
                if (!string.IsNullOrEmpty(part.Model.PartInfo.blItemNo))
                {
                    var elemInfo = PartIdInfoManager.Instance.getElementInfo(part.Model.PartInfo.blItemNo, part.LDrawColor.BLColorID);
                    if (elemInfo != null)
                    {
                        label = elemInfo.elementId;
                    }
                }


            }
        }
        return label;
    }

    public void UpdateAll(bool forRendering = false)
    {
        // Returns early if the label has not been assigned yet.
        if (this.m_count == null) // not initialized
        {
            return;
        }

        if (m_isNeedUpdateCount == true && m_part != null)
        {
            // For a count of 3 with ItemNo_ColorName, this gives "3x", then the model name, then
            // the color name, each on its own line.
            this.m_count.text = this.m_countValue.ToString() + "x" + "\r\n" + GetLabel(IdStyle, m_part);
            m_isNeedUpdateCount = false;
        }


        if (this.Part != null && this.BomData != null)
        {
            // The scale is the base scale times the item scale, and it is multiplied again by
            // LargeBrickScale for large parts when that option is enabled.
            float fNewScale = Ins_PageDesign_BOMItem.BOMItemScaleBase * this.BomData.ItemScale;

            if (this.BomData.EnableLargeBrickScale && Ins_PageDesign_BOMItem.IsLargePart(this.Part))
            {
                fNewScale *= this.BomData.LargeBrickScale;
            }
            Ins_PageDesign_StepItem_PartItem.updateMaterial(this.m_Material, this.Part, fNewScale, this.m_componentScale);
        }

    }
}

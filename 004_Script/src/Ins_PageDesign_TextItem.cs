/*
 * Draws a text component from its data: UpdateContents sets font, colour and text, sizes the
 * rectangle from the stored millimetre size or, for a side of zero, from the label's printed size,
 * and places it at the data's canvas fractions. While the meta is editing and the view is not a
 * render copy, the input replaces the label. Its submit handler, added in Start, writes the value
 * back to the data, and a move writes only the new position.
 */
using UnityEngine;
using Zenject;

/// <summary>
/// View of a text on the page. While the text is being edited an input field shows it; submitting
/// the input keeps the new text.
/// </summary>
public class Ins_PageDesign_TextItem : Ins_PageDesign_ContentItemBase<Ins_TextItemData>
{
    public UILabel m_Label;
    public UIInput m_Input;

    private Ins_FontManager _insFontManager;

    public override int Depth { set => ItemMeta.ItemData.Depth = value; }
    protected override int DataDepth => ItemMeta.ItemData.Depth;

    protected override void Start()
    {
        base.Start();
        if (m_Input != null)
            EventDelegate.Add(m_Input.onSubmit, () => ItemMeta.ItemData.Text = m_Input.value);
    }

    public void UpdateAll()
    {
        UpdateContents();
    }

    protected override void UpdateContents()
    {
        var data = ItemMeta.ItemData;
        // Point size is turned into pixels, then multiplied by the component scale.
        var fontSize = Ins_FontManager.ConvertFontSizePointsToPixels(data.FontSize) * ComponentScale;
        _insFontManager.ChangeFontForLabel(m_Label, data.FontFamily, data.FontStyle, fontSize);
        m_Label.color = data.FontColor;
        m_Label.text = data.Text;
        var printedSize = m_Label.printedSize;
        // A stored side of 0 or less means auto size: the label's printed size rounded up.
        m_Rect.width = data.ContentRect.width > 0 ? Mathf.RoundToInt(Ins_StyleHelper.LengthUnit.ConvertUnitsFromMiliToPixel(data.ContentRect.width) * ComponentScale) : Mathf.CeilToInt(printedSize.x);
        m_Rect.height = data.ContentRect.height > 0 ? Mathf.RoundToInt(Ins_StyleHelper.LengthUnit.ConvertUnitsFromMiliToPixel(data.ContentRect.height) * ComponentScale) : Mathf.CeilToInt(printedSize.y);
        PlaceRect(new Vector2(data.ContentRect.x, data.ContentRect.y));

        var isEditing = !IsForRendering && ((Ins_PageDesign_TextItemMeta)ItemMeta).IsEditing;
        if (m_Input != null)
        {
            m_Input.gameObject.SetActive(isEditing);
            if (isEditing)
                m_Input.value = data.Text;
        }
        m_Label.gameObject.SetActive(!isEditing);
    }

    protected override void CommitPosition(Vector2 canvasFraction)
    {
        var data = ItemMeta.ItemData;
        data.ContentRect = new Rect(canvasFraction.x, canvasFraction.y, data.ContentRect.width, data.ContentRect.height);
    }

    [Inject]
    public void Init(Ins_FontManager insFontManager)
    {
        _insFontManager = insFontManager;
    }
}

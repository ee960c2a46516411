/*
 * Rebuilds the colour guide view from scratch on each update. Every entry gets a fresh row with a
 * rendered part image and its colour name, and rows stack downward. The measured row, image and
 * label sizes are written back into the entry. m_Rect is then sized to the widest row and the
 * summed height, and placed at the stored fraction. A drag changes only the stored x and y and
 * keeps the stored width and height.
 */
using UnityEngine;

/// <summary>
/// View of a colour guide: one row per entry, the part in its colour and the colour's name. The
/// sizes of each row are kept in the entry.
/// </summary>
public class Ins_PageDesign_ColorGuideItem : Ins_PageDesign_ContentItemBase<Ins_ColorGuideItemData>
{
    public UIWidget m_Container;
    public GameObject m_ItemPrefab;

    public override int Depth { set => ItemMeta.ItemData.Depth = value; }
    protected override int DataDepth => ItemMeta.ItemData.Depth;

    protected override void UpdateContents()
    {
        // Old rows are removed first, so repeated updates do not pile up rows.
        NGUITools.DestroyChildren(m_Container.transform);
        var data = ItemMeta.ItemData;
        float y = 0f;
        float width = 0f;
        foreach (var info in data.PartInfoList)
        {
            var part = new LDrawPart(info.partName) { ColorCode = info.colorCode };
            var obj = Instantiate(m_ItemPrefab, m_Container.transform);
            obj.SetActive(true);
            obj.transform.localScale = Vector3.one;
            obj.transform.localPosition = new Vector3(0f, y);
            var texture = obj.transform.Find("Texture").GetComponent<UITexture>();
            texture.mainTexture = RenderTextureGenerator.makeTexture(part, texture.width, texture.height, true);
            var label = obj.transform.Find("Label").GetComponent<UILabel>();
            label.text = part.LDrawColor.ColorName;
            var widget = obj.GetComponent<UIWidget>();
            info.itemSize = new Vector2(widget.width, widget.height);
            info.textureSize = new Vector2(texture.width, texture.height);
            info.labelSize = label.printedSize;
            // y goes negative as rows stack. Rows 30 and 40 high end at y = -70, which the height
            // step below turns into 70.
            y -= widget.height;
            width = Mathf.Max(width, widget.width);
        }
        m_Rect.width = Mathf.CeilToInt(width);
        m_Rect.height = Mathf.CeilToInt(-y);
        PlaceRect(new Vector2(data.ContentRect.x, data.ContentRect.y));
    }

    protected override void CommitPosition(Vector2 canvasFraction)
    {
        var data = ItemMeta.ItemData;
        data.ContentRect = new Rect(canvasFraction.x, canvasFraction.y, data.ContentRect.width, data.ContentRect.height);
    }
}

/*
 * Draws an image item and sends drags back through the injected BelleMexWrapper. UpdateContents
 * decodes the cached image bytes only when the array reference changed, destroying the old
 * texture. It then sizes m_Rect and the texture from the stored millimetre size times
 * ComponentScale. CommitPosition passes the dragged position to Ins_PageDesign_ChangeImageItem
 * along with every other current value, instead of writing the data itself.
 */
using UnityEngine;
using Zenject;

/// <summary>
/// View of an image on the page: the picture at its size in millimetres (its own size when none is
/// set), turned, flipped and faded as the data says.
/// </summary>
public class Ins_PageDesign_ImageItem : Ins_PageDesign_ContentItemBase<Ins_ImageItemData>
{
    public UITexture m_Texture;

    private byte[] m_loadedImageData;
    private BelleMexWrapper _belleMexWrapper;

    public override int Depth { set => ItemMeta.ItemData.Depth = value; }
    protected override int DataDepth => ItemMeta.ItemData.Depth;

    protected override void UpdateContents()
    {
        var data = ItemMeta.ItemData;
        // This is a reference comparison, so new bytes written into the same array are not
        // reloaded.
        if (data.CachedImageData != m_loadedImageData)
        {
            m_loadedImageData = data.CachedImageData;
            // With null bytes the item keeps a blank 1x1 texture. An unset size then gives a 1x1
            // pixel box.
            var texture = new Texture2D(1, 1);
            if (m_loadedImageData != null)
                texture.LoadImage(m_loadedImageData);
            if (m_Texture.mainTexture != null)
                Destroy(m_Texture.mainTexture);
            m_Texture.mainTexture = texture;
        }
        var mainTexture = m_Texture.mainTexture;
        // A width of zero or less falls back to the texture's own pixel width. For example, width
        // 0 with a 640 px image and ComponentScale 2 gives 1280.
        float width = data.ContentRect.width > 0 ? Ins_StyleHelper.LengthUnit.ConvertUnitsFromMiliToPixel(data.ContentRect.width) : mainTexture.width;
        float height = data.ContentRect.height > 0 ? Ins_StyleHelper.LengthUnit.ConvertUnitsFromMiliToPixel(data.ContentRect.height) : mainTexture.height;
        m_Rect.width = m_Texture.width = Mathf.RoundToInt(width * ComponentScale);
        m_Rect.height = m_Texture.height = Mathf.RoundToInt(height * ComponentScale);
        // A scale of -1 on an axis mirrors the texture on that axis. Rotation then turns it around
        // z by data.Rotation degrees.
        m_Texture.transform.localScale = new Vector3(data.IsFliped_H ? -1f : 1f, data.IsFliped_V ? -1f : 1f, 1f);
        m_Texture.transform.localRotation = Quaternion.Euler(0f, 0f, data.Rotation);
        m_Texture.alpha = data.Opacity;
        PlaceRect(new Vector2(data.ContentRect.x, data.ContentRect.y));
    }

    protected override void CommitPosition(Vector2 canvasFraction)
    {
        var data = ItemMeta.ItemData;
        _belleMexWrapper.Ins_PageDesign_ChangeImageItem(data, new Rect(canvasFraction.x, canvasFraction.y, data.ContentRect.width, data.ContentRect.height),
            data.Rotation, data.IsFliped_H, data.IsFliped_V, data.Opacity, data.CachedImageData);
    }

    [Inject]
    public void Init(BelleMexWrapper belleMexWrapper)
    {
        _belleMexWrapper = belleMexWrapper;
    }
}

using System;
using UnityEngine;

/// <summary>
/// The crop rect over the mosaic preview. It is laid out top left in the preview image, whose
/// pixels are the adjusted picture's pixels times the shown scale; dragging it moves the crop.
/// </summary>
public class Mosaic_CropRect : MonoBehaviour
{
    public UIWidget m_Widget_Rect;
    public UITexture m_UITexture_Image;

    public event Action onChanged;

    private float Scale
    {
        get
        {
            var texture = m_UITexture_Image.mainTexture as Texture2D;
            if (texture == null)
                return 1f;
            return m_UITexture_Image.width / (float)Mosaic_Preview.GetAdjutedTetureSize(texture).x;
        }
    }

    public void UpdatePositionAndSize(MosaicConfig config)
    {
        float scale = Scale;
        Vector4 rect = config.CropRect;
        m_Widget_Rect.transform.localPosition = new Vector3(rect.x * scale, -rect.y * scale, 0f);
        m_Widget_Rect.width = Mathf.RoundToInt(rect.z * scale);
        m_Widget_Rect.height = Mathf.RoundToInt(rect.w * scale);
    }

    public void ExtractPositionAndSize(MosaicConfig config)
    {
        float scale = Scale;
        Vector3 position = m_Widget_Rect.transform.localPosition;
        config.CropRect = new Vector4(Mathf.Round(position.x / scale), Mathf.Round(-position.y / scale),
            Mathf.Round(m_Widget_Rect.width / scale), Mathf.Round(m_Widget_Rect.height / scale));
    }

    /// <summary>
    /// Keeps the rect inside the image while it is dragged.
    /// </summary>
    private void OnDrag(Vector2 delta)
    {
        Vector3 position = m_Widget_Rect.transform.localPosition + new Vector3(delta.x, delta.y, 0f);
        position.x = Mathf.Clamp(position.x, 0f, Mathf.Max(0f, m_UITexture_Image.width - m_Widget_Rect.width));
        position.y = Mathf.Clamp(position.y, -Mathf.Max(0f, m_UITexture_Image.height - m_Widget_Rect.height), 0f);
        m_Widget_Rect.transform.localPosition = position;
        onChanged?.Invoke();
    }
}

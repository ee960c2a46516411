using UnityEngine;

/// <summary>
/// The building palette's gallery of part thumbnails.
/// </summary>
public class GalleryPanel : MonoBehaviour
{
    public static GalleryPanel current;

    void Awake()
    {
        current = this;
    }

    void OnDestroy()
    {
        if (current == this) current = null;
    }

    /// <summary>
    /// Every thumbnail renders again, e.g. after the parts' preview angles were reloaded.
    /// </summary>
    public void ReDraw()
    {
        foreach (BrickTexture texture in GetComponentsInChildren<BrickTexture>(true))
            texture.IsNeedReDraw = true;
    }
}

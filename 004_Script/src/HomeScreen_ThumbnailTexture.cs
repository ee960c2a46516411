/*
 * Shows one image scaled to fit a 60 pixel box, with a background sprite sized to match, and
 * passes clicks on together with the ImageWithThumbnail it holds.
 */
using Studio.NorveVik.Models.Gallery;
using UnityEngine;

public class HomeScreen_ThumbnailTexture : MonoBehaviour
{
    public ImageWithThumbDelegate onClick;
    public GameObject m_GameObject_Highlight;
    public UITexture m_Texture;

    public void SetHighLight(bool enable)
    {
        m_GameObject_Highlight.SetActive(enable);
    }

    public bool IsOnLoading { get; set; }

    public void SetTexture(Texture2D texture)
    {
        // The longer side becomes 60 and the other side keeps the aspect ratio. Example: 200 by
        // 100 gives 60 by 30, and 100 by 150 gives 40 by 60.
        if (texture.width == texture.height)
        {
            m_Texture.width = 60;
            m_Texture.height = 60;
        }
        else if (texture.width > texture.height)
        {
            m_Texture.width = 60;
            m_Texture.height = Mathf.RoundToInt(60.0f / texture.width * texture.height);
        }
        else
        {
            m_Texture.height = 60;
            m_Texture.width = Mathf.RoundToInt(60.0f / texture.height * texture.width);
        }

        // Rounds odd sizes up to even, so 41 becomes 42.
        m_Texture.width += m_Texture.width % 2;
        m_Texture.height += m_Texture.height % 2;

        // The background is 10 pixels taller than the image.
        GetComponent<UISprite>().height = m_Texture.height + 10;

        m_Texture.mainTexture = texture;
        m_Texture.transform.localPosition = Vector3.zero;

        GetComponent<UISprite>().UpdateAnchors();
    }

    public ImageWithThumbnail ImageWithThumbnail { get; set; }

    /// <summary>
    /// NGUI sends OnClick to this component, and it passes on the stored image.
    /// </summary>
    private void OnClick()
    {
        if (onClick != null) onClick(ImageWithThumbnail);
    }

    public delegate void ImageWithThumbDelegate(ImageWithThumbnail fileInfo);
}

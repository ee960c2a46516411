/*
 * A card view follows its page card meta. Setting ItemMeta moves the change and selection handlers
 * to the new meta and redraws. UpdateAll shows the meta's cached thumbnail. When there is none, it
 * asks Ins_RenderTextureWorldExtension to render the page and stores the result in the meta.
 * Clicks are passed to Ins_PageDesign_PageCardList, which gets the range handler when Shift is
 * held.
 */
using UnityEngine;

/// <summary>
/// A page in the page card list: the page's thumbnail, rendered off screen when missing, its number
/// and its selection. A click selects the page; with Shift it selects the pages in between.
/// </summary>
public class Ins_PageDesign_PageCardItem : MonoBehaviour
{
    public UITexture m_texture;
    public UILabel m_pageNumber;
    public GameObject m_selected;

    private Ins_PageDesign_PageCardItemMeta m_itemMeta;

    public Ins_PageDesign_PageCardItemMeta ItemMeta
    {
        get => m_itemMeta;
        set
        {
            if (m_itemMeta == value)
                return;
            Hook(false);
            m_itemMeta = value;
            Hook(true);
            UpdateAll();
        }
    }

    private void Hook(bool add)
    {
        if (m_itemMeta == null)
            return;
        if (add)
        {
            m_itemMeta.onChanged += UpdateAll;
            m_itemMeta.onSelectionStateChanged += UpdateSelection;
        }
        else
        {
            m_itemMeta.onChanged -= UpdateAll;
            m_itemMeta.onSelectionStateChanged -= UpdateSelection;
        }
    }

    public void Resize(int width, int height)
    {
        var widget = GetComponent<UIWidget>();
        widget.width = width;
        widget.height = height;
        // The card's own size varies, but the thumbnail size always comes from the list's shared
        // static values.
        m_texture.width = Ins_PageDesign_PageCardList.s_TextureWidth;
        m_texture.height = Ins_PageDesign_PageCardList.s_TextureHeight;
    }

    public void PageNumber(int number)
    {
        m_pageNumber.text = number.ToString();
    }

    public void UpdateAll()
    {
        // Selection is updated before the null check, so a card without a meta hides its marker.
        UpdateSelection();
        if (m_itemMeta == null)
            return;
        m_texture.mainTexture = m_itemMeta.CachedTexture;
        if (m_itemMeta.CachedTexture == null && Ins_RenderTextureWorldExtension.Current != null)
        {
            // The meta is captured so a late render still caches on the page that asked for it.
            // The card shows the texture only if it still exists, which is Unity's
            // destroyed-object check, and still shows that same meta.
            var meta = m_itemMeta;
            Ins_RenderTextureWorldExtension.Current.RenderInsPage(meta.PageItemMeta, (pageItemMeta, texture) =>
            {
                meta.CachedTexture = texture;
                if (this != null && m_itemMeta == meta)
                    m_texture.mainTexture = texture;
            });
        }
    }

    private void UpdateSelection()
    {
        if (m_selected != null)
            m_selected.SetActive(m_itemMeta != null && m_itemMeta.IsSelected);
    }

    private void OnClick()
    {
        if (Ins_KeyboardShortCutManager.IsShift)
            Ins_PageDesign_PageCardList.Current.HandleOnClickWithShift(m_itemMeta);
        else
            Ins_PageDesign_PageCardList.Current.HandleOnClick(m_itemMeta);
    }

    private void OnDestroy()
    {
        // Unhooking keeps the meta from calling into a destroyed card.
        Hook(false);
    }
}

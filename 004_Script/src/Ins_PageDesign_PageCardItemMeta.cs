using UnityEngine;

/// <summary>
/// A page in the page card list: the page meta, its selection in the list, and the page's thumbnail
/// while it is valid. Any change of the page drops the thumbnail.
/// </summary>
public class Ins_PageDesign_PageCardItemMeta
{
    public delegate void VoidDelegate();

    public VoidDelegate onChanged;
    public VoidDelegate onSelectionStateChanged;

    private Ins_PageDesign_PageItemMeta m_pageItemMeta;
    private bool m_isSelected;

    public Texture CachedTexture { get; set; }

    public Ins_PageDesign_PageItemMeta PageItemMeta
    {
        get => m_pageItemMeta;
        set
        {
            if (m_pageItemMeta == value)
                return;
            if (m_pageItemMeta != null)
                m_pageItemMeta.onChildStateChanged -= NotifyChanged;
            m_pageItemMeta = value;
            if (m_pageItemMeta != null)
                m_pageItemMeta.onChildStateChanged += NotifyChanged;
            NotifyChanged();
        }
    }

    public bool IsSelected
    {
        get => m_isSelected;
        set
        {
            m_isSelected = value;
            if (onSelectionStateChanged != null)
                onSelectionStateChanged();
        }
    }

    public Ins_PageDesign_PageCardItemMeta(Ins_PageDesign_PageItemMeta pageItemMeta)
    {
        PageItemMeta = pageItemMeta;
    }

    public void NotifyChanged()
    {
        if (CachedTexture != null)
            Object.Destroy(CachedTexture);
        CachedTexture = null;
        if (onChanged != null)
            onChanged();
    }

    public void Destroy()
    {
        if (m_pageItemMeta != null)
            m_pageItemMeta.onChildStateChanged -= NotifyChanged;
        NotifyChanged();
    }
}

using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// An entry of an SBPopUpList. A click on an enabled entry with no sub entries is reported to the
/// list; an entry with sub entries, or with a sub list prefab of its own entries, opens them as its
/// own list, whose clicks it reports through onClickItem. The shown text is the "name" label child.
/// </summary>
public class SBMenuItem : MonoBehaviour
{
    public delegate void MenuItemDelegate(SBMenuItem item);

    public MenuItemDelegate onClickItem;
    public List<SBMenuItemInfo> subItems = new List<SBMenuItemInfo>();
    public string mValue;
    public object mData;
    [SerializeField] protected SBPopUpList subListPrefab;
    [SerializeField] protected SBMenuItem subItemPrefab;
    [SerializeField] protected GameObject separatorPrefab;
    [SerializeField] string mOriginalText;
    [SerializeField] bool mIsDisable;
    protected SBPopUpList mSubList;

    public string OriginalText
    {
        get => mOriginalText;
        set
        {
            mOriginalText = value;
            SetLabel(value);
        }
    }

    public bool IsDisable
    {
        get => mIsDisable;
        set
        {
            mIsDisable = value;
            Collider c = GetComponent<Collider>();
            if (c != null) c.enabled = !value;
            UILabel label = transform.Find("name")?.GetComponent<UILabel>();
            if (label != null) label.alpha = value ? 0.4f : 1f;
        }
    }

    public void disable() => IsDisable = true;

    public void enable() => IsDisable = false;

    protected void SetLabel(string text)
    {
        UILabel label = transform.Find("name")?.GetComponent<UILabel>();
        if (label != null) label.text = text;
    }

    protected virtual void OnClick()
    {
        if (mIsDisable) return;
        if (subItems.Count > 0 || subListPrefab != null)
        {
            if (mSubList == null) OpenSubList();
            return;
        }
        GetComponentInParent<SBPopUpList>()?.Select(this);
    }

    protected virtual void OnHover(bool isOver)
    {
        if (isOver && !mIsDisable && (subItems.Count > 0 || subListPrefab != null) && mSubList == null) OpenSubList();
    }

    /// <summary>
    /// The sub list sits beside the owning list, so a click in it is not taken for one in the owner;
    /// a sibling's open sub list closes first.
    /// </summary>
    protected virtual void OpenSubList()
    {
        SBPopUpList owner = GetComponentInParent<SBPopUpList>();
        if (owner != null)
            foreach (SBMenuItem sibling in owner.GetComponentsInChildren<SBMenuItem>()) sibling.CloseSubList();
        mSubList = SBPopUpList.Create(subListPrefab, owner != null ? owner.transform.parent : transform.parent, gameObject);
        foreach (SBMenuItemInfo info in subItems)
        {
            if (info.IsSeparator)
            {
                mSubList.addMenuItem(separatorPrefab != null ? Instantiate(separatorPrefab) : new GameObject("Separator"));
                continue;
            }
            SBMenuItem item = subItemPrefab != null ? Instantiate(subItemPrefab) : new GameObject(info.Text).AddComponent<SBMenuItem>();
            item.name = info.Text;
            item.OriginalText = info.Text;
            item.mValue = info.Value;
            mSubList.addMenuItem(item.gameObject);
        }
        mSubList.init();
    }

    public void CloseSubList()
    {
        if (mSubList == null) return;
        foreach (SBMenuItem item in mSubList.GetComponentsInChildren<SBMenuItem>()) item.CloseSubList();
        Destroy(mSubList.gameObject);
        mSubList = null;
    }
}

using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The open list of an SBPopupListRoot or of an SBMenuItem's sub entries. Parent is the object
/// that opened it; a chosen entry is reported up the chain of lists to the root.
/// </summary>
public class SBPopUpList : MonoBehaviour
{
    public GameObject Parent;
    public int mWidth = 200;
    [SerializeField] UIFlow flowLayout;

    Transform Content => flowLayout != null ? flowLayout.transform : transform;

    public static SBPopUpList Create(SBPopUpList prefab, Transform parent, GameObject opener)
    {
        SBPopUpList list = prefab != null ? Instantiate(prefab, parent) : new GameObject("PopUpList").AddComponent<SBPopUpList>();
        if (prefab == null) list.transform.SetParent(parent, false);
        list.Parent = opener;
        return list;
    }

    public void addMenuItem(GameObject item)
    {
        item.transform.SetParent(Content, false);
        item.transform.localScale = Vector3.one;
    }

    /// <summary>
    /// Fits the entries to the list width and lays them out.
    /// </summary>
    public void init()
    {
        foreach (Transform item in GetMenuItems())
        {
            UIWidget widget = item.GetComponent<UIWidget>();
            if (widget != null) widget.width = mWidth;
        }
        if (flowLayout != null) flowLayout.Reposition();
    }

    public List<Transform> GetMenuItems()
    {
        List<Transform> items = new List<Transform>();
        foreach (Transform child in Content)
            if (child.GetComponent<SBMenuItem>() != null) items.Add(child);
        return items;
    }

    /// <summary>
    /// History runs from the chosen entry up to the top-level entry; the entry owning this list
    /// hears of the choice through its onClickItem.
    /// </summary>
    public void Select(SBMenuItem item)
    {
        List<SBMenuItem> history = new List<SBMenuItem> { item };
        SBPopUpList list = this;
        SBMenuItem owner = Parent != null ? Parent.GetComponent<SBMenuItem>() : null;
        owner?.onClickItem?.Invoke(item);
        while (owner != null)
        {
            history.Add(owner);
            list = owner.GetComponentInParent<SBPopUpList>();
            owner = list != null && list.Parent != null ? list.Parent.GetComponent<SBMenuItem>() : null;
        }
        SBPopupListRoot root = list != null && list.Parent != null ? list.Parent.GetComponent<SBPopupListRoot>() : null;
        if (root != null) root.HandleSelect(item, history);
    }
}

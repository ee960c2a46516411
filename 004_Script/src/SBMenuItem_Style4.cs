using UnityEngine;

/// <summary>
/// Menu entry that opens a (scrolling) sub list filled from subItems. MainText relabels the entry
/// and keeps OriginalText, which handlers compare against.
/// </summary>
public class SBMenuItem_Style4 : SBMenuItem
{
    public int initialScrollPosItemIndex = -1;

    public string MainText
    {
        get => transform.Find("name")?.GetComponent<UILabel>()?.text;
        set => SetLabel(value);
    }

    /// <summary>
    /// Call once subItems is filled: the indicator shows only for an entry with sub entries.
    /// </summary>
    public void init()
    {
        transform.Find("indicator")?.gameObject.SetActive(subItems.Count > 0);
    }

    protected override void OpenSubList()
    {
        base.OpenSubList();
        UIProgressBar bar = mSubList.GetComponentInChildren<UIScrollView>()?.verticalScrollBar;
        if (bar != null && initialScrollPosItemIndex >= 0 && subItems.Count > 1)
            bar.value = (float)initialScrollPosItemIndex / (subItems.Count - 1);
    }
}

using UnityEngine;

/// <summary>
/// Panel that folds to its title bar (goTitle) and unfolds to originalHeight. The fold is
/// applied at once; onFinishTween follows every change.
/// </summary>
public class CollapsableWidget : MonoBehaviour
{
    public delegate void VoidDelegate(bool isCollapsed);

    public GameObject goTitle;
    public bool isCollapsed;
    public int originalHeight;
    public VoidDelegate onFinishTween;

    UIWidget Widget => GetComponent<UIWidget>();

    void Start()
    {
        if (originalHeight == 0) updateOriginalHeight();
        CollapseNExpansion();
    }

    /// <summary>
    /// Takes the widget's present height as the unfolded height, when it is unfolded.
    /// </summary>
    public void updateOriginalHeight()
    {
        if (!isCollapsed && Widget != null) originalHeight = Widget.height;
    }

    public void ChangeOriginalHeight(int height)
    {
        originalHeight = height;
        CollapseNExpansion();
    }

    public void OnClickCollapseButton(GameObject obj = null)
    {
        isCollapsed = !isCollapsed;
        CollapseNExpansion();
    }

    public void CollapseNExpansion()
    {
        UIWidget title = goTitle != null ? goTitle.GetComponent<UIWidget>() : null;
        if (Widget != null) Widget.height = isCollapsed ? (title != null ? title.height : 0) : originalHeight;
        onFinishTween?.Invoke(isCollapsed);
    }
}

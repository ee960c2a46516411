using UnityEngine;

/// <summary>
/// The category list of the bottom (horizontal) building palette; its scroll bar follows the
/// list's content.
/// </summary>
public class BottomPanel_Category : MonoBehaviour
{
    public static BottomPanel_Category Current;

    [SerializeField] UIScrollView scrollView;

    void Awake()
    {
        Current = this;
    }

    void OnDestroy()
    {
        if (Current == this) Current = null;
    }

    public void resetScrollBarPos()
    {
        if (scrollView != null) scrollView.ResetPosition();
    }

    public void updateScrollBar()
    {
        if (scrollView != null) scrollView.UpdatePosition();
    }
}

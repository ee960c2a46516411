using UnityEngine;

/// <summary>
/// The page design's left panel, holding the page card list.
/// </summary>
public class Ins_PageDesign_Navigator : MonoBehaviour
{
    public static Ins_PageDesign_Navigator Current;

    public bool IsHide => !gameObject.activeSelf;

    private void Awake()
    {
        Current = this;
    }

    private void OnDestroy()
    {
        if (Current == this)
            Current = null;
    }

    public void Show()
    {
        gameObject.SetActive(true);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }
}

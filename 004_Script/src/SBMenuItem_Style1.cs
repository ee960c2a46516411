using UnityEngine;

/// <summary>
/// Menu entry with an optional icon before the text and a sub-menu indicator after it.
/// </summary>
public class SBMenuItem_Style1 : SBMenuItem
{
    public void showIndicator(bool show)
    {
        transform.Find("indicator")?.gameObject.SetActive(show);
    }

    public void showIcon(bool show, string spriteName = null)
    {
        Transform icon = transform.Find("icon");
        if (icon == null) return;
        icon.gameObject.SetActive(show);
        UISprite sprite = icon.GetComponent<UISprite>();
        if (show && spriteName != null && sprite != null) sprite.spriteName = spriteName;
    }
}

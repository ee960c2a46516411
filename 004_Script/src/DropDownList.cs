using UnityEngine;

/// <summary>
/// Drop-down box over the SBPopupListRoot on the same object: shows the chosen entry's text in
/// targetLabel (and, with updateSprite, the entry's icon in targetSprite) and passes the choice on
/// through onItemSelect; onCancel reports a list closed without a choice.
/// </summary>
public class DropDownList : MonoBehaviour
{
    public UILabel targetLabel;
    public UISprite targetSprite;
    public bool updateSprite = true;
    public SBPopupListRoot.MenuItemDelegate onItemSelect;
    public SBPopupListRoot.VoidDelegate onCancel;

    void Start()
    {
        SBPopupListRoot root = GetComponent<SBPopupListRoot>();
        if (root == null) return;
        root.onSelectMenuItem += OnSelectMenuItem;
        root.onCancel += () => onCancel?.Invoke();
    }

    public void SetText(string text)
    {
        if (targetLabel != null) targetLabel.text = text;
    }

    public void SetSpriteByName(string spriteName)
    {
        if (targetSprite != null) targetSprite.spriteName = spriteName;
    }

    void OnSelectMenuItem(SBMenuItem item)
    {
        SetText(item.OriginalText);
        UISprite icon = item.transform.Find("icon")?.GetComponent<UISprite>();
        if (updateSprite && icon != null) SetSpriteByName(icon.spriteName);
        onItemSelect?.Invoke(item);
    }
}

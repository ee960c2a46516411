/*
 * Turns a pick in the unit popup into a ReferenceImageSizeUnit by parsing the chosen item's object
 * name, which the popup sets to the enum member name; SetInitialText only sets the dropdown text.
 */
using System;
using Script.Preference;
using UnityEngine;

/// <summary>
/// ブリック情報画面での行パネルのプルダウン表示を制御します。
/// </summary>
public class BrickInfo_ReferenceImage_SizeUnit : MonoBehaviour
{
    [SerializeField] private SBPopupListRoot _popup;
    [SerializeField] private DropDownList _dropDown;

    public event Action<ReferenceImageSizeUnit> SelectionChanged;

    private void OnSelectMenuItem(SBMenuItem menuItem)
    {
        SelectionChanged?.Invoke(Enum.Parse<ReferenceImageSizeUnit>(menuItem.name));
    }

    private void Awake()
    {
        _popup.onSelectMenuItem += OnSelectMenuItem;
    }

    public void SetInitialText(string text)
    {
        _dropDown.SetText(text);
    }
}

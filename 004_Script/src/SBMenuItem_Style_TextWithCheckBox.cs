using UnityEngine;

/// <summary>
/// Menu entry with a check box after the text; the owner sets the check.
/// </summary>
public class SBMenuItem_Style_TextWithCheckBox : SBMenuItem
{
    [SerializeField] bool mIsChecked;

    public bool IsChecked
    {
        get => mIsChecked;
        set
        {
            mIsChecked = value;
            SBButton checkBox = GetComponentInChildren<SBButton>();
            if (checkBox != null) checkBox.IsChecked = value;
        }
    }
}

/// <summary>
/// One entry of a submenu that an SBMenuItem builds when it opens. Value tells command entries
/// ("New Palette...") apart from entries named by the user; it is empty for the latter.
/// </summary>
[System.Serializable]
public class SBMenuItemInfo
{
    public string Text;
    public bool IsSeparator;
    public bool IsCommand;
    public bool ShowIcon;
    public string Value;

    public SBMenuItemInfo(string text, bool isSeparator, bool isCommand = false, bool showIcon = false)
    {
        Text = text;
        IsSeparator = isSeparator;
        IsCommand = isCommand;
        ShowIcon = showIcon;
    }
}

/// <summary>
/// Menu bar entry whose text is relabelled while the menu is open.
/// </summary>
public class SBMenuItem_Style6 : SBMenuItem
{
}

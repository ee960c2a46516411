/// <summary>
/// Plain text menu entry of the step list's pop-up menus.
/// </summary>
public class SBMenuItem_Style3 : SBMenuItem
{
}

/// <summary>
/// Eleven tool modes numbered 0 to 10, from Select to Hinge.
/// </summary>
public enum ToolModeT
{
    Select,
    Move,
    Clone,
    Hide,
    EyeDropper,
    PaintBucket,
    Ruler,
    ConnectTool,
    FlexibleElementTool,
    Hand,
    Hinge
}

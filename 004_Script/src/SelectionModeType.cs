/// <summary>
/// Seven selection modes numbered 0 to 6, from Default to Move.
/// </summary>
public enum SelectionModeType
{
    Default,
    Color,
    Connected,
    Type,
    ColorNType,
    Rotate,
    Move
}

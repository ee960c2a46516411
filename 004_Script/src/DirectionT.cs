/// <summary>
/// The direction a resize handle drags in.
/// </summary>
public enum DirectionT
{
    Horizontal,
    Vertical,
    Diagonal_LeftTop,
    Diagonal_RightTop,
}

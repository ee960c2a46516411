/// <summary>
/// What a key set (arrow keys or WASD) does to the selected parts.
/// </summary>
public enum KeySetT
{
    Move,
    Rotate,
}

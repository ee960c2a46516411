/// <summary>
/// Four repeat modes, Loop, Clamp, PingPong and None, numbered 0 to 3.
/// </summary>
public enum MegaRepeatMode
{
    Loop,
    Clamp,
    PingPong,
    None
}

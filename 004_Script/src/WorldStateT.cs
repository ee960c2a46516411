/// <summary>
/// Five world states numbered 0 to 4: None, Outside, Surface, ESurface, Used.
/// </summary>
public enum WorldStateT
{
    None,
    Outside,
    Surface,
    ESurface,
    Used
}

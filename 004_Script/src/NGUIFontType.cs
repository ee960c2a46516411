/// <summary>
/// Four font kinds: Auto is 0, then Bitmap, Reference and Dynamic.
/// </summary>
public enum NGUIFontType
{
    Auto,
    Bitmap,
    Reference,
    Dynamic
}

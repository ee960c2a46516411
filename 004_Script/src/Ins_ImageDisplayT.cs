/// <summary>
/// How a page background image is fitted to the page.
/// </summary>
public enum Ins_ImageDisplayT
{
    Fill,
    Fit,
    Stretch,
    Center,
    Tile
}

/// <summary>
/// A building palette view and the palette it shows.
/// </summary>
public interface IBucketLibraryInstance
{
    BrickPalette BrickPaletteInstance { get; set; }
}

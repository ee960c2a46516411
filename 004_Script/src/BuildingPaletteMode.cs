/// <summary>
/// How the building palette groups its parts. BL is the older name of Type (BrickLink categories),
/// kept so saved settings still parse.
/// </summary>
public enum BuildingPaletteMode
{
    Shape,
    Type,
    Color,
    Brick,
    BL = Type,
}

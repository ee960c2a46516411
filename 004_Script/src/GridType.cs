/// <summary>
/// The grid a move snaps to; Extenstions gives each its step in LDraw units.
/// </summary>
public enum GridType
{
    Coarse,
    Medium,
    Fine,
    Medium_Plate,
    MediumFine,
    CoarseX2,
    CoarseX3,
    CoarseX10,
    CoarseX16
}

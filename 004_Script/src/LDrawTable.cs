/// <summary>
/// Color codes with a fixed meaning in model files.
/// </summary>
public static class LDrawTable
{
    // A primitive in this color takes the color of the part that places it.
    public const int MAIN_COLOR = 16;
}

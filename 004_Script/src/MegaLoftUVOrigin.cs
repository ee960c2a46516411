/// <summary>
/// Two origin choices: SplineStart is 0 and LoftStart is 1.
/// </summary>
public enum MegaLoftUVOrigin
{
    SplineStart,
    LoftStart
}

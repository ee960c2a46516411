/// <summary>
/// Two ease kinds: Linear is 0 and Sine is 1.
/// </summary>
public enum MegaShapeEase
{
    Linear,
    Sine
}

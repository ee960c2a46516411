/// <summary>
/// Two walk modes: Alpha is 0 and Distance is 1.
/// </summary>
public enum MegaWalkMode
{
    Alpha,
    Distance
}

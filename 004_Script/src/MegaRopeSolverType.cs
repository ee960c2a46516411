/// <summary>
/// Two rope solver kinds: Euler is 0 and Verlet is 1.
/// </summary>
public enum MegaRopeSolverType
{
    Euler,
    Verlet
}

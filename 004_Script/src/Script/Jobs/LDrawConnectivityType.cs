using Studio.Connectivity;

namespace Script.Jobs
{
    /// <summary>
    /// The grid connectivity kinds in LDraw terms: the male side (studs) and the female side (holes
    /// and tubes).
    /// </summary>
    public static class LDrawConnectivityType
    {
        public const ConnectivityType Cross = ConnectivityType.Stud;
        public const ConnectivityType Pin = ConnectivityType.Hole;
    }
}

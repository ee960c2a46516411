// Stand-in for the Unity engine's UnityEngine.Analytics: the session id is made once per run; nothing is recorded or sent.
namespace UnityEngine.Analytics
{
    public static class AnalyticsSessionInfo
    {
        public static long sessionId { get; } = System.Random.Shared.NextInt64(1, long.MaxValue);
    }
}

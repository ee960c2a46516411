using System.Collections.Generic;
using System.Diagnostics;

/// <summary>
/// Numbered timers for measuring in logs: Reset starts a slot, Check logs the time since.
/// </summary>
public static class StudioStopWatch
{
    private static readonly Dictionary<int, Stopwatch> s_stopwatches = new Dictionary<int, Stopwatch>();

    public static void Reset(int slot)
    {
        lock (s_stopwatches)
            s_stopwatches[slot] = Stopwatch.StartNew();
    }

    public static void Check(int slot, string text)
    {
        Stopwatch stopwatch;
        lock (s_stopwatches)
            s_stopwatches.TryGetValue(slot, out stopwatch);
        UnityEngine.Debug.Log($"{text} ({stopwatch?.ElapsedMilliseconds ?? 0} ms)");
    }
}

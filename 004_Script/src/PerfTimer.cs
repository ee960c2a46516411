using System.Diagnostics;

/// <summary>
/// Fixed pool of ten stopwatches addressed by index. Initialize must run before any other call, or
/// the slots are null.
/// </summary>
public static class PerfTimer
{
    /// <summary>
    /// k_swCount is a const, so this initializer can use it even though it is declared below.
    /// </summary>
    private static Stopwatch[] _sw = new Stopwatch[k_swCount];
    private const int k_swCount = 10; //number of stop watches allocated (increase if you need more)

    //call this first (or any time you need to reset the stop watches) to make sure they are initialized
    public static void Initialize() { for (int i = 0; i < k_swCount; ++i) { _sw[i] = new Stopwatch(); } }

    //start the stop watch (only starts if it hasn't already been started)
    public static void Start(int index) { if (index < k_swCount && !_sw[index].IsRunning) { _sw[index].Start(); } }

    //stop the stopwatch (only stops if it has an elapsed time to stop)
    public static void Stop(int index) {  if (index < k_swCount && _sw[index].IsRunning) { _sw[index].Stop(); } }

    //reset the stopwatch so it can be run again
    public static void Reset(int index) { if (index < k_swCount && !_sw[index].IsRunning) { _sw[index].Reset(); } }

    //gets the elapsed time from the stopwatch in milliseconds
    public static long ElaspedMilliseconds(int index) { return index < k_swCount ? _sw[index].ElapsedMilliseconds : -1; }
}

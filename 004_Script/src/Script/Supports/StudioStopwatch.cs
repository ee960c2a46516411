/*
 * Wraps a System.Diagnostics.Stopwatch behind IStopwatch, passing every member straight through,
 * so code that times work can be handed a different IStopwatch.
 */
using System;
using System.Diagnostics;

namespace Script.Supports
{
    public class StudioStopwatch : IStopwatch
    {
        private readonly Stopwatch _stopwatch = new Stopwatch();

        public TimeSpan Elapsed => _stopwatch.Elapsed;
        public long ElapsedMilliseconds => _stopwatch.ElapsedMilliseconds;
        public long ElapsedTicks => _stopwatch.ElapsedTicks;
        public bool IsRunning => _stopwatch.IsRunning;

        public void Reset() => _stopwatch.Reset();
        public void Start() => _stopwatch.Start();
        public void Stop() => _stopwatch.Stop();
        public void Restart() => _stopwatch.Restart();
    }
}

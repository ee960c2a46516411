/*
 * Wraps stopwatch behaviour behind an interface, with elapsed time as a span, milliseconds or
 * ticks, plus start, stop, reset and restart, created through a Zenject factory.
 */
using System;
using Zenject;

namespace Script.Supports
{
    public interface IStopwatch
    {
        TimeSpan Elapsed { get; }
        
        long ElapsedMilliseconds { get; }
        
        long ElapsedTicks { get; }

        bool IsRunning { get; }

        void Reset();

        void Start();

        void Stop();
        
        
        void Restart();

        public class Factory : PlaceholderFactory<IStopwatch>
        {
        }
    }
}

// Stand-in for Unity.Profiling: ProfilerMarker records nothing.
using System;

namespace Unity.Profiling
{
    public readonly struct ProfilerMarker
    {
        public ProfilerMarker(string name) { }

        /// <summary>
        /// Unity's Auto begins a profiler sample that Dispose ends; here neither call records or
        /// ends anything.
        /// </summary>
        public AutoScope Auto() => default;

        public readonly struct AutoScope : IDisposable
        {
            public void Dispose() { }
        }
    }
}

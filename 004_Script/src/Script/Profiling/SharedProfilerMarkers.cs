/*
 * Holds two shared Unity profiler markers, labelled File IO and Debug Logs.
 */
#nullable enable
using Unity.Profiling;

namespace Script.Profiling
{
    public static class SharedProfilerMarkers
    {
        public static readonly ProfilerMarker FileIOMarker = new("File IO");
        public static readonly ProfilerMarker DebugLogMarker = new("Debug Logs");
    }
}

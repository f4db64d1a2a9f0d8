// Stand-in for the Unity engine's UnityEngine.Profiling.Profiler: memory figures from the .NET runtime.
namespace UnityEngine.Profiling
{
    public static class Profiler
    {
        public static long GetTotalAllocatedMemory() { return System.GC.GetTotalMemory(false); }
        public static long GetTotalReservedMemory() { return System.GC.GetGCMemoryInfo().HeapSizeBytes; }
    }
}

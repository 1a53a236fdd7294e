// Stand-in for Unity: UnityEngine.Profiling (the namespace is imported; the profiler is off).
namespace UnityEngine.Profiling
{
    public static class Profiler
    {
        /// <summary>
        /// Stored only: setting it true profiles nothing, unlike Unity.
        /// </summary>
        public static bool enabled { get; set; }
    }
}

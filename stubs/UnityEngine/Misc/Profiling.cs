// Stand-in for UnityEngine.Profiling.Profiler (UnityEngine.CoreModule): samples are no-ops.
namespace UnityEngine.Profiling
{
    /// <summary>
    /// Every sample call returns at once and records nothing, where Unity's Profiler would record
    /// it.
    /// </summary>
    public static class Profiler
    {
        public static void BeginSample(string name)
        {
        }

        public static void BeginSample(string name, Object targetObject)
        {
        }

        public static void EndSample()
        {
        }
    }
}

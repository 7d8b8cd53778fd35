// Stand-in for UnityEngine.Profiling (plain: callers import the namespace; nothing of it is called).
namespace UnityEngine.Profiling
{
    public static class Profiler
    {
    }
}

// Stand-in for the engine's memory profiler query: an object's own size estimate.
namespace UnityEngine.Profiling;

public static partial class Profiler
{
    public static long GetRuntimeMemorySizeLong(Object o) => o ? o.RuntimeMemorySize : 0;
}

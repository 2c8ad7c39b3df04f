// Stand-in for UnityEngine.Profiling.Profiler (Unity engine, not available here): samples are not
// measured.
namespace UnityEngine.Profiling {
  public static class Profiler {
    public static void BeginSample(string name) { }
    public static void EndSample() { }
  }
}

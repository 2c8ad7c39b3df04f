// Stand-in for UnityEngine.Debug.DrawLine (Unity engine, not available here): draws nothing.
namespace UnityEngine {
  public static partial class Debug {
    public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
  }
}

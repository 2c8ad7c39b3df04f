// Stand-in for UnityEngine.Gizmos (Unity editor drawing, engine not available here): draws
// nothing; color and matrix are kept.
namespace UnityEngine {
  public static class Gizmos {
    public static Color color { get; set; } = Color.white;
    public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;

    public static void DrawLine(Vector3 from, Vector3 to) { }
    public static void DrawSphere(Vector3 center, float radius) { }
    public static void DrawWireSphere(Vector3 center, float radius) { }
    public static void DrawCube(Vector3 center, Vector3 size) { }
    public static void DrawWireCube(Vector3 center, Vector3 size) { }
    public static void DrawIcon(Vector3 center, string name, bool allowScaling = true) { }
    public static void DrawWireMesh(Mesh mesh, Vector3 position, Quaternion rotation, Vector3 scale) { }
  }
}

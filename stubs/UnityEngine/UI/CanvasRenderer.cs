// Stand-in for UnityEngine.CanvasRenderer (Unity engine, not available here): receives the mesh a Graphic builds.
// Nothing is drawn; the last mesh set stays readable through mesh.
namespace UnityEngine {
  public sealed class CanvasRenderer : Component {
    public Mesh mesh { get; private set; }

    public void SetMesh(Mesh mesh) { this.mesh = mesh; }
  }
}

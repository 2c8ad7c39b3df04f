// Stand-in for UnityEngine.Mesh and MeshFilter (Unity engine, not available here): nothing is
// drawn; a mesh stores its vertex data and computes its bounds and normals. Its arrays are copied
// in and out, as in Unity; MeshFilter.mesh gives the filter its own copy of its shared mesh.
using System.Collections.Generic;

namespace UnityEngine {
  public class Mesh : Object {
    Vector3[] verts = new Vector3[0], norms = new Vector3[0];
    Vector2[] uv0 = new Vector2[0];
    Color[] cols = new Color[0];
    int[] tris = new int[0];
    [System.NonSerialized] internal MeshFilter instanceOwner;

    public Bounds bounds { get; set; }
    public int vertexCount => verts.Length;

    public Vector3[] vertices { get => (Vector3[])verts.Clone(); set => verts = (Vector3[])value.Clone(); }
    public Vector3[] normals { get => (Vector3[])norms.Clone(); set => norms = (Vector3[])value.Clone(); }
    public Vector2[] uv { get => (Vector2[])uv0.Clone(); set => uv0 = (Vector2[])value.Clone(); }
    public Color[] colors { get => (Color[])cols.Clone(); set => cols = (Color[])value.Clone(); }

    // Setting the triangles recalculates the bounds, as in Unity.
    public int[] triangles {
      get => (int[])tris.Clone();
      set { tris = (int[])value.Clone(); RecalculateBounds(); }
    }

    public void Clear() {
      verts = new Vector3[0];
      norms = new Vector3[0];
      uv0 = new Vector2[0];
      cols = new Color[0];
      tris = new int[0];
    }

    public void SetVertices(List<Vector3> list) => verts = list.ToArray();

    public void SetColors(List<Color32> list) => cols = list.ConvertAll(c => (Color)c).ToArray();

    // Only channel 0 (uv) is kept.
    public void SetUVs(int channel, List<Vector2> list) {
      if (channel == 0) uv0 = list.ToArray();
    }

    public void SetTriangles(List<int> list, int submesh) => triangles = list.ToArray();

    public void RecalculateBounds() {
      if (verts.Length == 0) {
        bounds = new Bounds();
        return;
      }
      var b = new Bounds(verts[0], Vector3.zero);
      foreach (var v in verts) b.Encapsulate(v);
      bounds = b;
    }

    // Each vertex gets the normalised sum of the normals of the triangles that use it.
    public void RecalculateNormals() {
      norms = new Vector3[verts.Length];
      for (int i = 0; i + 2 < tris.Length; i += 3) {
        Vector3 a = verts[tris[i]], b = verts[tris[i + 1]], c = verts[tris[i + 2]];
        var n = Vector3.Cross(b - a, c - a);
        norms[tris[i]] += n;
        norms[tris[i + 1]] += n;
        norms[tris[i + 2]] += n;
      }
      for (int i = 0; i < norms.Length; i++) norms[i] = norms[i].normalized;
    }

    // The arrays are never written in place, so the copy may share them.
    internal Mesh Copy() => new Mesh { name = name + " Instance", verts = verts, norms = norms, uv0 = uv0, cols = cols, tris = tris, bounds = bounds };
  }

  public class MeshFilter : Component {
    public Mesh sharedMesh { get; set; }

    public Mesh mesh {
      get {
        if (sharedMesh != null && sharedMesh.instanceOwner != this) {
          sharedMesh = sharedMesh.Copy();
          sharedMesh.instanceOwner = this;
        }
        return sharedMesh;
      }
      set => sharedMesh = value;
    }
  }
}

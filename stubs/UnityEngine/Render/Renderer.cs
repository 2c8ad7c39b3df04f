// Stand-in for UnityEngine.Renderer, MeshRenderer, SkinnedMeshRenderer and LineRenderer (Unity
// engine, not available here): nothing is drawn; they hold their materials
// and settings. As in Unity, reading .material or .materials gives this renderer its own copies of
// its shared materials, while sharedMaterials returns a copy of the array to assign back.
namespace UnityEngine {
  public class Renderer : Component {
    Material[] shared = new Material[0];

    public bool enabled { get; set; } = true;
    public int lightmapIndex { get; set; } = -1;
    public Vector4 lightmapScaleOffset { get; set; } = new Vector4(1, 1, 0, 0);

    public Material[] sharedMaterials {
      get => (Material[])shared.Clone();
      set => shared = value == null ? new Material[0] : (Material[])value.Clone();
    }

    public Material sharedMaterial {
      get => shared.Length > 0 ? shared[0] : null;
      set {
        var m = shared.Length > 0 ? (Material[])shared.Clone() : new Material[1];
        m[0] = value;
        shared = m;
      }
    }

    public Material material {
      get => Instance(0);
      set => sharedMaterial = value;
    }

    public Material[] materials {
      get {
        for (int i = 0; i < shared.Length; i++) Instance(i);
        return sharedMaterials;
      }
      set => sharedMaterials = value;
    }

    Material Instance(int i) {
      if (i >= shared.Length || shared[i] == null) return null;
      if (shared[i].instanceOwner != this) {
        var m = (Material[])shared.Clone();
        m[i] = new Material(shared[i]) { name = shared[i].name + " (Instance)", instanceOwner = this };
        shared = m;
      }
      return shared[i];
    }

    internal virtual Mesh BoundsMesh => null;

    // The world-space box around the renderer's mesh (a point at its position without one).
    public Bounds bounds {
      get {
        var mesh = BoundsMesh;
        if (mesh == null) return new Bounds(transform.position, Vector3.zero);
        Bounds local = mesh.bounds, world = new Bounds(transform.TransformPoint(local.min), Vector3.zero);
        for (int i = 1; i < 8; i++) {
          var corner = new Vector3((i & 1) == 0 ? local.min.x : local.max.x, (i & 2) == 0 ? local.min.y : local.max.y, (i & 4) == 0 ? local.min.z : local.max.z);
          world.Encapsulate(transform.TransformPoint(corner));
        }
        return world;
      }
    }
  }

  public class MeshRenderer : Renderer {
    internal override Mesh BoundsMesh => GetComponent<MeshFilter>()?.sharedMesh;
  }

  public class SkinnedMeshRenderer : Renderer {
    public Mesh sharedMesh { get; set; }
    internal override Mesh BoundsMesh => sharedMesh;
  }

  public class LineRenderer : Renderer {
    Vector3[] positions = new Vector3[2];

    public Color startColor { get; set; } = Color.white;
    public Color endColor { get; set; } = Color.white;

    public int positionCount {
      get => positions.Length;
      set => System.Array.Resize(ref positions, value);
    }

    public void SetPosition(int index, Vector3 position) => positions[index] = position;

    public Vector3 GetPosition(int index) => positions[index];

    public void SetColors(Color start, Color end) {
      startColor = start;
      endColor = end;
    }
  }
}

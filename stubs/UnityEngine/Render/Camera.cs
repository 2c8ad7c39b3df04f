// Stand-in for UnityEngine.Camera (Unity engine, not available here): nothing is rendered, but the
// projection is real: from the camera's transform (looking along its forward), its field of view
// or orthographic size, and the screen size (or its target texture's size).
namespace UnityEngine {
  public enum TransparencySortMode { Default, Perspective, Orthographic, CustomAxis }

  public class Camera : Behaviour {
    public float fieldOfView { get; set; } = 60;
    public bool orthographic { get; set; }
    public float orthographicSize { get; set; } = 5;
    public float nearClipPlane { get; set; } = 0.3f;
    public float farClipPlane { get; set; } = 1000;
    public RenderTexture targetTexture { get; set; }
    public TransparencySortMode transparencySortMode { get; set; }

    // Every camera made but the destroyed ones and the prefabs' (pruned in main), so main need not search the scene.
    static readonly System.Collections.Generic.List<Camera> made = new System.Collections.Generic.List<Camera>();

    public Camera() { made.Add(this); }

    // The first enabled camera on an active object tagged "MainCamera"; the scene order decides only among several.
    public static Camera main {
      get {
        made.RemoveAll(c => c.destroyed || (c.owner != null && c.owner.isAsset));
        Camera only = null;
        int count = 0;
        foreach (var c in made) if (c.isActiveAndEnabled && c.CompareTag("MainCamera")) { only = c; count++; }
        if (count < 2) return only;
        foreach (var c in Object.FindObjectsOfType<Camera>()) {
          if (c.isActiveAndEnabled && c.CompareTag("MainCamera")) return c;
        }
        return null;
      }
    }

    public int pixelWidth => targetTexture != null ? targetTexture.width : Screen.width;
    public int pixelHeight => targetTexture != null ? targetTexture.height : Screen.height;
    public Rect pixelRect => new Rect(0, 0, pixelWidth, pixelHeight);
    public float aspect => pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1;

    // Half the height of the view at distance z in front of the camera.
    float HalfHeight(float z) => orthographic ? orthographicSize : z * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);

    // Screen pixels, with z the distance in front of the camera in world units.
    public Vector3 WorldToScreenPoint(Vector3 position) {
      var v = Quaternion.Inverse(transform.rotation) * (position - transform.position);
      float h = HalfHeight(v.z);
      return new Vector3((v.x / (h * aspect) + 1) * 0.5f * pixelWidth, (v.y / h + 1) * 0.5f * pixelHeight, v.z);
    }

    public Vector3 ScreenToWorldPoint(Vector3 position) {
      float h = HalfHeight(position.z);
      var v = new Vector3((position.x / pixelWidth * 2 - 1) * h * aspect, (position.y / pixelHeight * 2 - 1) * h, position.z);
      return transform.position + transform.rotation * v;
    }

    // From the near plane, through the screen point.
    public Ray ScreenPointToRay(Vector3 position) {
      var origin = ScreenToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
      var direction = orthographic ? transform.forward : origin - transform.position;
      return new Ray(origin, direction);
    }
  }
}

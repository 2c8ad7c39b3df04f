// Stand-in for UnityEngine.Texture, Texture2D, RenderTexture, Sprite, MovieTexture and
// GUIStyleState (Unity engine, not available here): nothing is drawn. Textures have their size,
// a Texture2D stores its pixels, a MovieTexture plays for its duration (real time).
namespace UnityEngine {
  public enum RenderTextureFormat { ARGB32, Depth, ARGBHalf, Shadowmap, RGB565, ARGB4444, ARGB1555, Default, ARGB2101010, DefaultHDR }

  public class Texture : Object {
    public int width { get; set; }
    public int height { get; set; }
  }

  public class Texture2D : Texture {
    static Texture2D white;
    Color[] pixels;

    public Texture2D(int width, int height) {
      this.width = width;
      this.height = height;
      pixels = new Color[width * height];
    }

    public static Texture2D whiteTexture {
      get {
        if (white == null) {
          white = new Texture2D(4, 4) { name = "UnityWhite" };
          for (int i = 0; i < 16; i++) white.pixels[i] = Color.white;
        }
        return white;
      }
    }

    // Coordinates outside the texture are clamped to its edge.
    public Color GetPixel(int x, int y) => pixels[Mathf.Clamp(y, 0, height - 1) * width + Mathf.Clamp(x, 0, width - 1)];
    public void SetPixel(int x, int y, Color color) {
      if (x >= 0 && y >= 0 && x < width && y < height) pixels[y * width + x] = color;
    }
    public void Apply() { }
  }

  public class RenderTexture : Texture {
    bool created;

    public int depth { get; set; }
    public RenderTextureFormat format { get; set; }

    public RenderTexture(int width, int height, int depth, RenderTextureFormat format = RenderTextureFormat.Default) {
      this.width = width;
      this.height = height;
      this.depth = depth;
      this.format = format;
    }

    public bool Create() => created = true;
    public bool IsCreated() => created;
  }

  public class Sprite : Object {
    public Texture2D texture { get; private set; }
    public Rect rect { get; private set; }

    public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100) {
      // Pivot and pixelsPerUnit are dropped, while Unity's sprite keeps them as its pivot and
      // pixelsPerUnit.
      return new Sprite { texture = texture, rect = rect };
    }
  }

  public class MovieTexture : Texture {
    float startedAt = -1;

    // Set by the host's content.
    public AudioClip audioClip { get; set; }
    public float duration { get; set; }
    public bool loop { get; set; }

    public bool isPlaying => startedAt >= 0 && (loop || Time.realtimeSinceStartup - startedAt < duration);
    public void Play() { if (!isPlaying) startedAt = Time.realtimeSinceStartup; }
    public void Stop() => startedAt = -1;
  }

  public class GUIStyleState {
    public Texture2D background { get; set; }
    public Color textColor { get; set; }
  }
}

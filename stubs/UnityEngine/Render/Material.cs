// Stand-in for UnityEngine.Material and Shader (Unity engine, not available here): nothing is
// drawn. A material stores the properties set on it (HasProperty tells which are set);
// Shader keeps the global properties.
using System.Collections.Generic;

namespace UnityEngine {
  public class Shader : Object {
    static readonly Dictionary<string, Shader> found = new Dictionary<string, Shader>();
    internal static readonly Dictionary<string, object> globals = new Dictionary<string, object>();

    public static Shader Find(string name) {
      // Unity's Shader.Find returns null for an unknown name; here every name gets a shader,
      // cached so the same name always gives the same object.
      if (!found.TryGetValue(name, out var s)) found[name] = s = new Shader { name = name };
      return s;
    }

    public static void SetGlobalFloat(string name, float value) => globals[name] = value;
    public static void SetGlobalVector(string name, Vector4 value) => globals[name] = value;
    public static void SetGlobalTexture(string name, Texture value) => globals[name] = value;
    public static float GetGlobalFloat(string name) => globals.TryGetValue(name, out var v) && v is float f ? f : 0;
    public static Vector4 GetGlobalVector(string name) => globals.TryGetValue(name, out var v) && v is Vector4 f ? f : Vector4.zero;
    public static Texture GetGlobalTexture(string name) => globals.TryGetValue(name, out var v) ? v as Texture : null;
  }

  public class Material : Object {
    Dictionary<string, object> properties = new Dictionary<string, object>();
    // The renderer this material is the own copy of (see Renderer.material).
    [System.NonSerialized] internal Renderer instanceOwner;

    public Shader shader { get; set; }

    public Material(Shader shader) { this.shader = shader; }

    public Material(Material source) {
      shader = source.shader;
      name = source.name;
      properties = new Dictionary<string, object>(source.properties);
    }

    public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
    public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
    public Vector2 mainTextureOffset { get => GetTextureOffset("_MainTex"); set => SetTextureOffset("_MainTex", value); }
    public Vector2 mainTextureScale { get => GetTextureScale("_MainTex"); set => SetTextureScale("_MainTex", value); }

    /// <summary>
    /// Unity answers HasProperty from the shader's declared properties, so a declared property that
    /// was never set is true there but false here.
    /// </summary>
    public bool HasProperty(string name) => properties.ContainsKey(name);

    T Get<T>(string name, T fallback) => properties.TryGetValue(name, out var v) && v is T t ? t : fallback;

    public void SetFloat(string name, float value) => properties[name] = value;
    public float GetFloat(string name) => Get(name, 0f);
    public void SetColor(string name, Color value) => properties[name] = value;
    public Color GetColor(string name) => Get(name, new Color(0, 0, 0, 0));
    public void SetVector(string name, Vector4 value) => properties[name] = value;
    public Vector4 GetVector(string name) => Get(name, Vector4.zero);
    public void SetTexture(string name, Texture value) => properties[name] = value;
    public Texture GetTexture(string name) => Get<Texture>(name, null);

    // Scale and offset are kept as Unity does, in "<name>_ST": scale in x, y and offset in z, w.
    Vector4 ST(string name) => Get(name + "_ST", new Vector4(1, 1, 0, 0));
    public void SetTextureOffset(string name, Vector2 value) { var st = ST(name); properties[name + "_ST"] = new Vector4(st.x, st.y, value.x, value.y); }
    public Vector2 GetTextureOffset(string name) { var st = ST(name); return new Vector2(st.z, st.w); }
    public void SetTextureScale(string name, Vector2 value) { var st = ST(name); properties[name + "_ST"] = new Vector4(value.x, value.y, st.z, st.w); }
    public Vector2 GetTextureScale(string name) { var st = ST(name); return new Vector2(st.x, st.y); }
  }
}

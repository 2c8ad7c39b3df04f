// The game's content that Unity would load from its asset files (prefabs, ScriptableObject data), built in code with
// blank placeholder art. Each part of the game adds its content in a file of its own (partial class); a piece is built
// once, on first use, and Reset forgets it all, as a new start of the program.
using System;
using System.Collections.Generic;
using UnityEngine;

public static partial class Content {
  static readonly Dictionary<string, object> cache = new Dictionary<string, object>();

  public static void Reset() => cache.Clear();

  /// <summary>Builds the named piece of content on first use and keeps it.</summary>
  static T Once<T>(string key, Func<T> build) where T : class {
    if (cache.TryGetValue(key, out var found)) return (T)found;
    var built = build();
    cache[key] = built;
    return built;
  }

  /// <summary>A data asset with its fields set, as Unity would load it.</summary>
  static T Data<T>(string name, Action<T> init = null) where T : ScriptableObject {
    var data = ScriptableObject.CreateInstance<T>();
    data.name = name;
    init?.Invoke(data);
    return data;
  }

  /// <summary>A new child object under parent (world position stays at the parent's).</summary>
  public static GameObject Child(GameObject parent, string name, Vector3 localPosition = default) {
    var go = new GameObject(name);
    go.transform.SetParent(parent.transform, false);
    go.transform.localPosition = localPosition;
    return go;
  }

  public static T Child<T>(GameObject parent, string name, Vector3 localPosition = default) where T : Component =>
    typeof(T) == typeof(Transform) ? (T)(Component)Child(parent, name, localPosition).transform : Child(parent, name, localPosition).AddComponent<T>();

  /// <summary>Blank placeholder art.</summary>
  public static Sprite BlankSprite(string name) {
    var sprite = Sprite.Create(Texture2D.whiteTexture, new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f));
    sprite.name = name;
    return sprite;
  }

  public static Material BlankMaterial(string name) => new Material(Shader.Find("Standard")) { name = name };

  /// <summary>A silent clip of the given length (seconds).</summary>
  public static AudioClip Clip(string name, float length) => AudioClip.Create(name, (int)(length * 44100), 1, 44100, false);
}

// Stand-in for UnityEngine.PlayerPrefs (Unity engine, not available here): a real store kept in a file
// in Application.persistentDataPath, read on first use and written by Save and on quit.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine {

  /// <summary>
  /// No call in this stub throws this exception, while Unity throws it when a set call would go
  /// over the storage space available.
  /// </summary>
  public class PlayerPrefsException : System.Exception {
    public PlayerPrefsException(string error) : base(error) { }
  }

  public static class PlayerPrefs {
    static Dictionary<string, JsonElement> values;

    static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

    static Dictionary<string, JsonElement> Values {
      get {
        if (values == null) {
          values = new Dictionary<string, JsonElement>();
          if (File.Exists(FilePath))
            values = JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(FilePath)) ?? values;
        }
        return values;
      }
    }

    public static void SetInt(string key, int value) => Values[key] = JsonSerializer.SerializeToElement(value);

    public static void SetFloat(string key, float value) => Values[key] = JsonSerializer.SerializeToElement(new[] { value });

    public static void SetString(string key, string value) => Values[key] = JsonSerializer.SerializeToElement(value ?? "");

    public static int GetInt(string key, int defaultValue = 0) =>
      Values.TryGetValue(key, out var v) && v.ValueKind == JsonValueKind.Number ? v.GetInt32() : defaultValue;

    public static float GetFloat(string key, float defaultValue = 0f) =>
      Values.TryGetValue(key, out var v) && v.ValueKind == JsonValueKind.Array ? v[0].GetSingle() : defaultValue;

    public static string GetString(string key, string defaultValue = "") =>
      Values.TryGetValue(key, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() : defaultValue;

    public static bool HasKey(string key) => Values.ContainsKey(key);

    public static void DeleteKey(string key) => Values.Remove(key);

    public static void DeleteAll() => Values.Clear();

    public static void Save() {
      if (values == null) return;
      Directory.CreateDirectory(Application.persistentDataPath);
      File.WriteAllText(FilePath, JsonSerializer.Serialize(values));
    }

    /// <summary>Forgets the values read (a new start of the program reads the file again).</summary>
    internal static void Reset() => values = null;
  }
}

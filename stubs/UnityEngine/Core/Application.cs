// Stand-in for UnityEngine.Application, Screen, Resolution, QualitySettings, Cursor and the platform enums
// (Unity engine, not available here): plain values that the host sets; the quality level is kept in PlayerPrefs and
// the system language comes from the environment's locale (LANG).
using System;
using System.Globalization;
using System.IO;

namespace UnityEngine {

  public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17 }

  public enum SystemLanguage {
    Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese,
    Finnish, French, German, Greek, Hebrew, Hugarian, Icelandic, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian,
    Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish,
    Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown, Hungarian = 18
  }

  public static class Application {
    static string dataPath;

    /// <summary>The folder of PlayerPrefs and the game's files; the host sets it from its command line.</summary>
    public static string persistentDataPath {
      get => dataPath ??= Path.Combine(Path.GetTempPath(), "game-data");
      set { dataPath = value; PlayerPrefs.Reset(); }
    }

    public static bool isEditor => false;
    public static bool isPlaying => true;
    public static bool isWebPlayer => false;
    public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;
    public static SystemLanguage systemLanguage { get; set; } = Language(Environment.GetEnvironmentVariable("LANG"));
    public static string version { get; set; } = "1.0";
    public static int targetFrameRate { get; set; } = -1;
    public static bool runInBackground { get; set; }

    /// <summary>Set by Quit: the host ends its loop.</summary>
    public static bool quitRequested { get; private set; }

    public static void Quit() {
      if (quitRequested) return;
      quitRequested = true;
      foreach (var mb in PlayerLoop.behaviours.ToArray())
        if (!Object.IsNull(mb)) Messages.Send(mb, "OnApplicationQuit", null);
      PlayerPrefs.Save();
    }

    public static void OpenURL(string url) => Debug.Log("OpenURL: " + url);

    internal static void Reset() => quitRequested = false;

    // The machine's language, from a locale such as fr_FR.UTF-8 (language_territory.codeset); C, POSIX or none is English.
    static SystemLanguage Language(string locale) {
      string code = (locale ?? "").Split('_', '.', '@')[0];
      if (code == "" || code == "C" || code == "POSIX") return SystemLanguage.English;
      try {
        return Enum.TryParse(new CultureInfo(code).EnglishName.Split(' ')[0], out SystemLanguage language) ? language : SystemLanguage.Unknown;
      } catch (CultureNotFoundException) {
        return SystemLanguage.Unknown;
      }
    }
  }

  public struct Resolution {
    public int width { get; set; }
    public int height { get; set; }
    public int refreshRate { get; set; }
    public override string ToString() => width + " x " + height + " @ " + refreshRate + "Hz";
  }

  public static class Screen {
    public static int width { get; set; } = 1280;
    public static int height { get; set; } = 720;
    public static bool fullScreen { get; set; }
    public static float dpi { get; set; } = 96f;

    /// <summary>The display's resolutions; the host sets the list.</summary>
    public static Resolution[] resolutions { get; set; } = {
      new Resolution { width = 1280, height = 720, refreshRate = 60 },
      new Resolution { width = 1920, height = 1080, refreshRate = 60 },
    };

    public static Resolution currentResolution => new Resolution { width = width, height = height, refreshRate = 60 };

    public static void SetResolution(int width, int height, bool fullscreen) {
      Screen.width = width;
      Screen.height = height;
      fullScreen = fullscreen;
    }
  }

  public static class QualitySettings {
    // The player keeps the chosen level between starts among the PlayerPrefs, under this key; level 3 until one is chosen.
    const string Key = "UnityGraphicsQuality";

    public static string[] names { get; set; } = { "Fastest", "Fast", "Simple", "Good", "Beautiful", "Fantastic" };

    public static int GetQualityLevel() => PlayerPrefs.GetInt(Key, 3);

    public static void SetQualityLevel(int index) => SetQualityLevel(index, true);

    public static void SetQualityLevel(int index, bool applyExpensiveChanges) => PlayerPrefs.SetInt(Key, Mathf.Clamp(index, 0, names.Length - 1));

    public static void IncreaseLevel(bool applyExpensiveChanges = false) => SetQualityLevel(GetQualityLevel() + 1);

    public static void DecreaseLevel(bool applyExpensiveChanges = false) => SetQualityLevel(GetQualityLevel() - 1);
  }

  public enum CursorLockMode { None = 0, Locked = 1, Confined = 2 }

  public static class Cursor {
    public static bool visible { get; set; } = true;
    public static CursorLockMode lockState { get; set; }
  }
}

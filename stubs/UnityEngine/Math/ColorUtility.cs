// Stand-in for UnityEngine.ColorUtility (Unity engine, not available here): colors as HTML hex strings.
namespace UnityEngine {
  public static class ColorUtility {
    /// "RRGGBBAA" in upper-case hex, each channel clamped and rounded to a byte.
    public static string ToHtmlStringRGBA(Color color) {
      Color32 c = color;
      return $"{c.r:X2}{c.g:X2}{c.b:X2}{c.a:X2}";
    }
  }
}

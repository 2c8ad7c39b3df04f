// Stand-in for UnityEngine.Gradient (Unity engine, not available here): color keys and alpha keys, each blended
// linearly between neighbouring keys by time and held beyond the first and last key. New gradients are opaque white.
using System;

namespace UnityEngine {
  [Serializable]
  public class Gradient {
    GradientColorKey[] m_ColorKeys = { new GradientColorKey(Color.white, 0), new GradientColorKey(Color.white, 1) };
    GradientAlphaKey[] m_AlphaKeys = { new GradientAlphaKey(1, 0), new GradientAlphaKey(1, 1) };

    public GradientColorKey[] colorKeys {
      get => (GradientColorKey[])m_ColorKeys.Clone();
      set { m_ColorKeys = (GradientColorKey[])value.Clone(); Array.Sort(m_ColorKeys, (a, b) => a.time.CompareTo(b.time)); }
    }
    public GradientAlphaKey[] alphaKeys {
      get => (GradientAlphaKey[])m_AlphaKeys.Clone();
      set { m_AlphaKeys = (GradientAlphaKey[])value.Clone(); Array.Sort(m_AlphaKeys, (a, b) => a.time.CompareTo(b.time)); }
    }

    public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys) {
      this.colorKeys = colorKeys;
      this.alphaKeys = alphaKeys;
    }

    /// <summary>
    /// Keys are always blended linearly; Unity's Gradient also has a mode whose Fixed setting holds
    /// each key until the next, which this stub lacks.
    /// </summary>
    public Color Evaluate(float time) {
      Color c = Color.white;
      float a = 1;
      for (int i = 0; i < m_ColorKeys.Length; i++) {
        GradientColorKey k = m_ColorKeys[i];
        if (i == 0 || time >= k.time) { c = k.color; continue; }
        GradientColorKey p = m_ColorKeys[i - 1];
        c = Color.Lerp(p.color, k.color, (time - p.time) / (k.time - p.time));
        break;
      }
      for (int i = 0; i < m_AlphaKeys.Length; i++) {
        GradientAlphaKey k = m_AlphaKeys[i];
        if (i == 0 || time >= k.time) { a = k.alpha; continue; }
        GradientAlphaKey p = m_AlphaKeys[i - 1];
        a = Mathf.Lerp(p.alpha, k.alpha, (time - p.time) / (k.time - p.time));
        break;
      }
      c.a = a;
      return c;
    }
  }
}

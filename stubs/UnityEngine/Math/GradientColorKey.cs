// Stand-in for UnityEngine.GradientColorKey (Unity engine, not available here): a color at a time in [0, 1] of a Gradient.
using System;

namespace UnityEngine {
  [Serializable]
  public struct GradientColorKey {
    public Color color;
    public float time;

    public GradientColorKey(Color col, float time) { color = col; this.time = time; }
  }
}

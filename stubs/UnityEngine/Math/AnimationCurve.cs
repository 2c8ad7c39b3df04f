// Stand-in for UnityEngine.AnimationCurve (Unity engine, not available here): keys sorted by time, evaluated as
// cubic Hermite segments from each key's value and tangents, wrapped before and after the keys by their wrap modes.
using System;

namespace UnityEngine {
  [Serializable]
  public class AnimationCurve {
    Keyframe[] m_Keys;

    public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }
    public AnimationCurve() : this(new Keyframe[0]) { }

    /// <summary>
    /// When timeStart equals timeEnd, Unity's Linear returns a one-key curve, so Evaluate always
    /// gives valueStart; this stub still builds two keys at the same time, and Evaluate after that
    /// time returns whichever key sorts last.
    /// </summary>
    public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd) {
      float slope = timeEnd != timeStart ? (valueEnd - valueStart) / (timeEnd - timeStart) : 0;
      return new AnimationCurve(new Keyframe(timeStart, valueStart, 0, slope), new Keyframe(timeEnd, valueEnd, slope, 0));
    }

    public Keyframe[] keys {
      get => (Keyframe[])m_Keys.Clone();
      set {
        m_Keys = value != null ? (Keyframe[])value.Clone() : new Keyframe[0];
        Array.Sort(m_Keys, (a, b) => a.time.CompareTo(b.time));
      }
    }
    public int length => m_Keys.Length;
    public Keyframe this[int index] => m_Keys[index];
    public WrapMode preWrapMode { get; set; } = WrapMode.ClampForever;
    public WrapMode postWrapMode { get; set; } = WrapMode.ClampForever;

    public float Evaluate(float time) {
      int n = m_Keys.Length;
      if (n == 0) return 0;
      Keyframe first = m_Keys[0], last = m_Keys[n - 1];
      if (n == 1) return first.value;
      float span = last.time - first.time;
      WrapMode mode = time < first.time ? preWrapMode : time > last.time ? postWrapMode : WrapMode.Clamp;
      if (span > 0 && mode == WrapMode.Loop) time = first.time + Mathf.Repeat(time - first.time, span);
      else if (span > 0 && mode == WrapMode.PingPong) time = first.time + Mathf.PingPong(time - first.time, span);
      if (time <= first.time) return first.value;
      if (time >= last.time) return last.value;
      int i = 1;
      while (m_Keys[i].time < time) i++;
      Keyframe k0 = m_Keys[i - 1], k1 = m_Keys[i];
      float dt = k1.time - k0.time;
      if (dt <= 0) return k1.value;
      if (float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent)) return k0.value;
      float s = (time - k0.time) / dt, s2 = s * s, s3 = s2 * s;
      return (2 * s3 - 3 * s2 + 1) * k0.value + (s3 - 2 * s2 + s) * k0.outTangent * dt
        + (-2 * s3 + 3 * s2) * k1.value + (s3 - s2) * k1.inTangent * dt;
    }
  }
}

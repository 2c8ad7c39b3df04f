// Stand-in for UnityEngine.Random (Unity engine, not available here): a seeded xorshift128 generator, so the same
// seed gives the same sequence. It starts from a fixed seed (Unity seeds from the clock) so that runs repeat.
using System;

namespace UnityEngine {
  public static class Random {
    [Serializable]
    public struct State {
      internal uint s0, s1, s2, s3;
    }

    const int DefaultSeed = 0;
    static State s;

    static Random() {
      InitState(DefaultSeed);
      PlayerLoop.reset += ResetState;
    }

    /// Back to the start-up seed when PlayerLoop.Reset clears the engine state (tests).
    internal static void ResetState() { InitState(DefaultSeed); }

    public static void InitState(int seed) {
      s.s0 = (uint)seed;
      s.s1 = s.s0 * 1812433253u + 1;
      s.s2 = s.s1 * 1812433253u + 1;
      s.s3 = s.s2 * 1812433253u + 1;
    }

    public static State state { get => s; set => s = value; }

    static uint Next() {
      uint t = s.s0 ^ (s.s0 << 11);
      s.s0 = s.s1; s.s1 = s.s2; s.s2 = s.s3;
      s.s3 = s.s3 ^ (s.s3 >> 19) ^ t ^ (t >> 8);
      return s.s3;
    }

    /// Uniform in [0, 1], both ends included.
    public static float value => (Next() & 0x7FFFFF) / 8388607f;

    /// Uniform in [min, max], both ends included.
    public static float Range(float min, float max) => min + (max - min) * value;

    /// Uniform in [min, max): max is excluded; min when they are equal; (max, min] when max is less than min.
    public static int Range(int min, int max) {
      if (min == max) return min;
      long span = Math.Abs((long)max - min);
      long r = Next() % span;
      return (int)(min < max ? min + r : min - r);
    }

    public static Vector3 onUnitSphere {
      get {
        float z = Range(-1f, 1f), phi = Range(0f, 2 * Mathf.PI), r = MathF.Sqrt(1 - z * z);
        return new Vector3(r * MathF.Cos(phi), r * MathF.Sin(phi), z);
      }
    }
    public static Vector3 insideUnitSphere => onUnitSphere * MathF.Cbrt(value);
    public static Vector2 insideUnitCircle {
      get {
        float phi = Range(0f, 2 * Mathf.PI), r = MathF.Sqrt(value);
        return new Vector2(r * MathF.Cos(phi), r * MathF.Sin(phi));
      }
    }
  }
}

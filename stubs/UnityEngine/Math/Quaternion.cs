// Stand-in for UnityEngine.Quaternion (Unity engine, not available here): unit quaternion rotations with Unity's
// conventions (left-handed; Euler applies z, then x, then y; angles in degrees; == compares by dot product).
using System;
using System.Globalization;

namespace UnityEngine {
  [Serializable]
  public struct Quaternion : IEquatable<Quaternion> {
    public const float kEpsilon = 1e-6f;
    public float x, y, z, w;

    public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

    public static Quaternion identity => new Quaternion(0, 0, 0, 1);

    public Quaternion normalized => Normalize(this);
    public void Normalize() { this = Normalize(this); }
    public static Quaternion Normalize(Quaternion q) {
      float m = MathF.Sqrt(Dot(q, q));
      return m < Mathf.Epsilon ? identity : new Quaternion(q.x / m, q.y / m, q.z / m, q.w / m);
    }

    public static float Dot(Quaternion a, Quaternion b) => a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;

    public static Quaternion Inverse(Quaternion q) {
      float n = Dot(q, q);
      return n < Mathf.Epsilon ? identity : new Quaternion(-q.x / n, -q.y / n, -q.z / n, q.w / n);
    }

    public static Quaternion AngleAxis(float angle, Vector3 axis) {
      Vector3 n = axis.normalized;
      if (n == Vector3.zero) return identity;
      float h = angle * Mathf.Deg2Rad * 0.5f, s = MathF.Sin(h);
      return new Quaternion(n.x * s, n.y * s, n.z * s, MathF.Cos(h));
    }

    /// Rotation by z degrees around z, then x around x, then y around y.
    public static Quaternion Euler(float x, float y, float z) {
      float hx = x * Mathf.Deg2Rad * 0.5f, hy = y * Mathf.Deg2Rad * 0.5f, hz = z * Mathf.Deg2Rad * 0.5f;
      return new Quaternion(0, MathF.Sin(hy), 0, MathF.Cos(hy)) * new Quaternion(MathF.Sin(hx), 0, 0, MathF.Cos(hx))
        * new Quaternion(0, 0, MathF.Sin(hz), MathF.Cos(hz));
    }
    public static Quaternion Euler(Vector3 euler) => Euler(euler.x, euler.y, euler.z);

    /// The angles (each in [0, 360)) that Euler turns back into this rotation.
    public Vector3 eulerAngles {
      get {
        Quaternion q = Normalize(this);
        float m12 = 2 * (q.y * q.z - q.w * q.x);
        float ex, ey, ez;
        if (Math.Abs(m12) < 0.99999f) {
          ex = MathF.Asin(-m12);
          ey = MathF.Atan2(2 * (q.x * q.z + q.w * q.y), 1 - 2 * (q.x * q.x + q.y * q.y));
          ez = MathF.Atan2(2 * (q.x * q.y + q.w * q.z), 1 - 2 * (q.x * q.x + q.z * q.z));
        } else {
          // Gimbal lock: x is +-90 degrees, so all of the roll goes into y.
          ex = -MathF.CopySign(MathF.PI / 2, m12);
          ey = MathF.Atan2(-2 * (q.x * q.z - q.w * q.y), 1 - 2 * (q.y * q.y + q.z * q.z));
          ez = 0;
        }
        return new Vector3(Wrap(ex), Wrap(ey), Wrap(ez));
      }
      set { this = Euler(value); }
    }
    static float Wrap(float rad) {
      float d = Mathf.Repeat(rad * Mathf.Rad2Deg, 360);
      return d >= 359.9999f ? 0 : d;
    }

    /// Rotation whose z axis looks along forward and whose y axis lies as close to upwards as it can.
    public static Quaternion LookRotation(Vector3 forward, Vector3 upwards) {
      Vector3 f = forward.normalized;
      // Unity logs a message that the viewing vector is zero before returning identity; this stub
      // returns identity silently.
      if (f == Vector3.zero) return identity;
      Vector3 r = Vector3.Cross(upwards, f);
      if (r.sqrMagnitude < 1e-12f) return FromToRotation(Vector3.forward, f);
      r.Normalize();
      return FromAxes(r, Vector3.Cross(f, r), f);
    }
    public static Quaternion LookRotation(Vector3 forward) => LookRotation(forward, Vector3.up);

    /// The rotation whose x, y and z axes are the given orthonormal vectors.
    internal static Quaternion FromAxes(Vector3 r, Vector3 u, Vector3 f) {
      float t = r.x + u.y + f.z, s;
      if (t > 0) {
        s = MathF.Sqrt(t + 1) * 2;
        return new Quaternion((u.z - f.y) / s, (f.x - r.z) / s, (r.y - u.x) / s, 0.25f * s);
      }
      if (r.x >= u.y && r.x >= f.z) {
        s = MathF.Sqrt(1 + r.x - u.y - f.z) * 2;
        return new Quaternion(0.25f * s, (u.x + r.y) / s, (f.x + r.z) / s, (u.z - f.y) / s);
      }
      if (u.y >= f.z) {
        s = MathF.Sqrt(1 + u.y - r.x - f.z) * 2;
        return new Quaternion((u.x + r.y) / s, 0.25f * s, (f.y + u.z) / s, (f.x - r.z) / s);
      }
      s = MathF.Sqrt(1 + f.z - r.x - u.y) * 2;
      return new Quaternion((f.x + r.z) / s, (f.y + u.z) / s, 0.25f * s, (r.y - u.x) / s);
    }

    public static Quaternion FromToRotation(Vector3 from, Vector3 to) {
      Vector3 a = from.normalized, b = to.normalized;
      float d = Vector3.Dot(a, b);
      if (d > 1 - kEpsilon) return identity;
      if (d < -1 + kEpsilon) {
        Vector3 axis = Vector3.Cross(Vector3.right, a);
        if (axis.sqrMagnitude < 1e-6f) axis = Vector3.Cross(Vector3.up, a);
        return AngleAxis(180, axis);
      }
      return AngleAxis(MathF.Acos(d) * Mathf.Rad2Deg, Vector3.Cross(a, b));
    }

    public static float Angle(Quaternion a, Quaternion b) {
      float d = Math.Min(Math.Abs(Dot(a, b)), 1);
      return d > 1 - kEpsilon ? 0 : MathF.Acos(d) * 2 * Mathf.Rad2Deg;
    }

    public static Quaternion Lerp(Quaternion a, Quaternion b, float t) => LerpUnclamped(a, b, Mathf.Clamp01(t));
    public static Quaternion LerpUnclamped(Quaternion a, Quaternion b, float t) {
      if (Dot(a, b) < 0) b = new Quaternion(-b.x, -b.y, -b.z, -b.w);
      return Normalize(new Quaternion(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t, a.w + (b.w - a.w) * t));
    }

    public static Quaternion Slerp(Quaternion a, Quaternion b, float t) => SlerpUnclamped(a, b, Mathf.Clamp01(t));
    public static Quaternion SlerpUnclamped(Quaternion a, Quaternion b, float t) {
      float d = Dot(a, b);
      if (d < 0) { b = new Quaternion(-b.x, -b.y, -b.z, -b.w); d = -d; }
      if (d > 0.9995f) return LerpUnclamped(a, b, t);
      float th = MathF.Acos(d), s = MathF.Sin(th);
      float wa = MathF.Sin((1 - t) * th) / s, wb = MathF.Sin(t * th) / s;
      return Normalize(new Quaternion(a.x * wa + b.x * wb, a.y * wa + b.y * wb, a.z * wa + b.z * wb, a.w * wa + b.w * wb));
    }

    public static Quaternion RotateTowards(Quaternion from, Quaternion to, float maxDegreesDelta) {
      float angle = Angle(from, to);
      if (angle == 0) return to;
      return SlerpUnclamped(from, to, Math.Min(1, maxDegreesDelta / angle));
    }

    public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(
      a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
      a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
      a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
      a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

    public static Vector3 operator *(Quaternion q, Vector3 v) {
      Vector3 u = new Vector3(q.x, q.y, q.z);
      Vector3 t = 2 * Vector3.Cross(u, v);
      return v + q.w * t + Vector3.Cross(u, t);
    }

    public static bool operator ==(Quaternion a, Quaternion b) => Dot(a, b) > 1 - kEpsilon;
    public static bool operator !=(Quaternion a, Quaternion b) => !(a == b);

    public bool Equals(Quaternion o) => x.Equals(o.x) && y.Equals(o.y) && z.Equals(o.z) && w.Equals(o.w);
    public override bool Equals(object o) => o is Quaternion q && Equals(q);
    public override int GetHashCode() => HashCode.Combine(x, y, z, w);
    public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:F1}, {1:F1}, {2:F1}, {3:F1})", x, y, z, w);
  }
}

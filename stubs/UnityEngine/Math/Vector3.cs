// Stand-in for UnityEngine.Vector3 (Unity engine, not available here): a 3D vector (left-handed, y up, z forward)
// with Unity's operators, approximate equality and the usual static helpers.
using System;
using System.Globalization;

namespace UnityEngine {
  [Serializable]
  public struct Vector3 : IEquatable<Vector3> {
    public const float kEpsilon = 1e-5f;
    public float x, y, z;

    public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
    public Vector3(float x, float y) { this.x = x; this.y = y; z = 0; }

    public float this[int i] {
      get => i switch { 0 => x, 1 => y, 2 => z, _ => throw new IndexOutOfRangeException("Invalid Vector3 index!") };
      set { switch (i) { case 0: x = value; break; case 1: y = value; break; case 2: z = value; break; default: throw new IndexOutOfRangeException("Invalid Vector3 index!"); } }
    }

    public static Vector3 zero => new Vector3(0, 0, 0);
    public static Vector3 one => new Vector3(1, 1, 1);
    public static Vector3 up => new Vector3(0, 1, 0);
    public static Vector3 down => new Vector3(0, -1, 0);
    public static Vector3 left => new Vector3(-1, 0, 0);
    public static Vector3 right => new Vector3(1, 0, 0);
    public static Vector3 forward => new Vector3(0, 0, 1);
    public static Vector3 back => new Vector3(0, 0, -1);

    public float sqrMagnitude => x * x + y * y + z * z;
    public float magnitude => MathF.Sqrt(x * x + y * y + z * z);
    public Vector3 normalized => Normalize(this);

    public void Normalize() { this = Normalize(this); }
    public static Vector3 Normalize(Vector3 v) {
      float m = v.magnitude;
      return m > kEpsilon ? v / m : zero;
    }
    public void Scale(Vector3 s) { x *= s.x; y *= s.y; z *= s.z; }

    public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
    public static Vector3 Cross(Vector3 a, Vector3 b) => new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
    public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;
    public static Vector3 Scale(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
    public static Vector3 Min(Vector3 a, Vector3 b) => new Vector3(Math.Min(a.x, b.x), Math.Min(a.y, b.y), Math.Min(a.z, b.z));
    public static Vector3 Max(Vector3 a, Vector3 b) => new Vector3(Math.Max(a.x, b.x), Math.Max(a.y, b.y), Math.Max(a.z, b.z));
    public static Vector3 Lerp(Vector3 a, Vector3 b, float t) => LerpUnclamped(a, b, Mathf.Clamp01(t));
    public static Vector3 LerpUnclamped(Vector3 a, Vector3 b, float t) => new Vector3(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t);
    public static Vector3 Reflect(Vector3 dir, Vector3 normal) => dir - 2f * Dot(normal, dir) * normal;

    public static Vector3 ClampMagnitude(Vector3 v, float maxLength) {
      float m = v.sqrMagnitude;
      return m > maxLength * maxLength ? v / MathF.Sqrt(m) * maxLength : v;
    }

    public static Vector3 Project(Vector3 v, Vector3 onNormal) {
      float n = onNormal.sqrMagnitude;
      return n < Mathf.Epsilon ? zero : onNormal * (Dot(v, onNormal) / n);
    }

    public static Vector3 ProjectOnPlane(Vector3 v, Vector3 planeNormal) => v - Project(v, planeNormal);

    /// Unsigned angle in degrees between the two directions (0 if either is zero).
    public static float Angle(Vector3 from, Vector3 to) {
      float d = MathF.Sqrt(from.sqrMagnitude * to.sqrMagnitude);
      if (d < 1e-15f) return 0;
      return MathF.Acos(Mathf.Clamp(Dot(from, to) / d, -1, 1)) * Mathf.Rad2Deg;
    }

    /// Angle in degrees, negative when the turn from `from` to `to` is clockwise seen along `axis`.
    public static float SignedAngle(Vector3 from, Vector3 to, Vector3 axis) =>
      Angle(from, to) * Mathf.Sign(Dot(axis, Cross(from, to)));

    public static Vector3 MoveTowards(Vector3 current, Vector3 target, float maxDistanceDelta) {
      Vector3 d = target - current;
      float m = d.magnitude;
      if (m <= maxDistanceDelta || m == 0) return target;
      return current + d / m * maxDistanceDelta;
    }

    /// Interpolates the direction by angle and the length linearly, t clamped to [0, 1].
    public static Vector3 Slerp(Vector3 a, Vector3 b, float t) {
      t = Mathf.Clamp01(t);
      float ma = a.magnitude, mb = b.magnitude;
      if (ma < kEpsilon || mb < kEpsilon) return LerpUnclamped(a, b, t);
      Vector3 na = a / ma, nb = b / mb;
      float angle = MathF.Acos(Mathf.Clamp(Dot(na, nb), -1, 1));
      if (angle < 1e-4f) return LerpUnclamped(a, b, t);
      Vector3 axis = Cross(na, nb);
      if (axis.sqrMagnitude < 1e-12f) axis = Cross(na, Math.Abs(na.x) < 0.9f ? right : up);
      Vector3 dir = Quaternion.AngleAxis(angle * t * Mathf.Rad2Deg, axis) * na;
      return dir * (ma + (mb - ma) * t);
    }

    public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
    public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
    public static Vector3 operator -(Vector3 a) => new Vector3(-a.x, -a.y, -a.z);
    public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
    public static Vector3 operator *(float d, Vector3 a) => new Vector3(a.x * d, a.y * d, a.z * d);
    public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);
    public static bool operator ==(Vector3 a, Vector3 b) => (a - b).sqrMagnitude < kEpsilon * kEpsilon;
    public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);

    public bool Equals(Vector3 o) => x.Equals(o.x) && y.Equals(o.y) && z.Equals(o.z);
    public override bool Equals(object o) => o is Vector3 v && Equals(v);
    /// <summary>
    /// Unity builds this hash by shifting and XOR-ing the hashes of the components, so a vector
    /// hashes the same in every run. HashCode.Combine here is seeded per process, so these values
    /// differ from Unity's and change from one run to the next.
    /// </summary>
    public override int GetHashCode() => HashCode.Combine(x, y, z);
    public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:F1}, {1:F1}, {2:F1})", x, y, z);
  }
}

// Stand-in for UnityEngine.Bounds (Unity engine, not available here): an axis-aligned box given by center and extents.
using System;
using System.Globalization;

namespace UnityEngine {
  /// <summary>
  /// Unity's Bounds defines == and != (and IEquatable), but this stub defines neither, so comparing
  /// two Bounds with == does not compile here and Equals falls back to the default struct field
  /// comparison.
  /// </summary>
  [Serializable]
  public struct Bounds {
    Vector3 m_Center, m_Extents;

    public Bounds(Vector3 center, Vector3 size) { m_Center = center; m_Extents = size * 0.5f; }

    public Vector3 center { get => m_Center; set => m_Center = value; }
    public Vector3 extents { get => m_Extents; set => m_Extents = value; }
    public Vector3 size { get => m_Extents * 2; set => m_Extents = value * 0.5f; }
    public Vector3 min { get => m_Center - m_Extents; set => SetMinMax(value, max); }
    public Vector3 max { get => m_Center + m_Extents; set => SetMinMax(min, value); }

    public void SetMinMax(Vector3 min, Vector3 max) { m_Extents = (max - min) * 0.5f; m_Center = min + m_Extents; }
    public void Encapsulate(Vector3 p) => SetMinMax(Vector3.Min(min, p), Vector3.Max(max, p));
    public void Encapsulate(Bounds b) { Encapsulate(b.min); Encapsulate(b.max); }
    public void Expand(float amount) => m_Extents += Vector3.one * (amount * 0.5f);

    public bool Contains(Vector3 p) {
      Vector3 lo = min, hi = max;
      return p.x >= lo.x && p.x <= hi.x && p.y >= lo.y && p.y <= hi.y && p.z >= lo.z && p.z <= hi.z;
    }
    public bool Intersects(Bounds b) {
      Vector3 lo = min, hi = max, blo = b.min, bhi = b.max;
      return lo.x <= bhi.x && hi.x >= blo.x && lo.y <= bhi.y && hi.y >= blo.y && lo.z <= bhi.z && hi.z >= blo.z;
    }
    /// The point of the box nearest to p (p itself when inside).
    public Vector3 ClosestPoint(Vector3 p) => Vector3.Min(Vector3.Max(p, min), max);
    public float SqrDistance(Vector3 p) => (ClosestPoint(p) - p).sqrMagnitude;

    /// Slab test; distance is where the ray enters the box (0 when it starts inside).
    public bool IntersectRay(Ray ray, out float distance) {
      float tMin = float.NegativeInfinity, tMax = float.PositiveInfinity;
      Vector3 lo = min, hi = max, o = ray.origin, d = ray.direction;
      for (int i = 0; i < 3; i++) {
        if (Math.Abs(d[i]) < 1e-12f) {
          if (o[i] < lo[i] || o[i] > hi[i]) { distance = 0; return false; }
          continue;
        }
        float t1 = (lo[i] - o[i]) / d[i], t2 = (hi[i] - o[i]) / d[i];
        tMin = Math.Max(tMin, Math.Min(t1, t2));
        tMax = Math.Min(tMax, Math.Max(t1, t2));
      }
      distance = Math.Max(tMin, 0);
      return tMax >= tMin && tMax >= 0;
    }
    public bool IntersectRay(Ray ray) => IntersectRay(ray, out _);

    public override string ToString() => string.Format(CultureInfo.InvariantCulture, "Center: {0}, Extents: {1}", m_Center, m_Extents);
  }
}

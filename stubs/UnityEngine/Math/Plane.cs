// Stand-in for UnityEngine.Plane (Unity engine, not available here): the points p with Dot(normal, p) + distance == 0.
using System;

namespace UnityEngine {
  public struct Plane {
    Vector3 m_Normal;

    public Plane(Vector3 inNormal, Vector3 inPoint) { m_Normal = inNormal.normalized; distance = -Vector3.Dot(m_Normal, inPoint); }
    public Plane(Vector3 inNormal, float d) { m_Normal = inNormal.normalized; distance = d; }

    public Vector3 normal { get => m_Normal; set => m_Normal = value; }
    public float distance { get; set; }

    public float GetDistanceToPoint(Vector3 p) => Vector3.Dot(m_Normal, p) + distance;
    /// True when the point is on the side the normal points to.
    public bool GetSide(Vector3 p) => GetDistanceToPoint(p) > 0;

    /// Distance along the ray to the plane; false (enter 0) when parallel, false with a negative enter when behind.
    public bool Raycast(Ray ray, out float enter) {
      float vd = Vector3.Dot(ray.direction, m_Normal), nd = -GetDistanceToPoint(ray.origin);
      if (Mathf.Approximately(vd, 0)) { enter = 0; return false; }
      enter = nd / vd;
      return enter > 0;
    }
  }
}

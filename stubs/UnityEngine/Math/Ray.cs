// Stand-in for UnityEngine.Ray (Unity engine, not available here): an origin and a normalized direction.
using System;

namespace UnityEngine {
  public struct Ray {
    Vector3 m_Direction;

    public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; m_Direction = direction.normalized; }

    public Vector3 origin { get; set; }
    public Vector3 direction { get => m_Direction; set => m_Direction = value.normalized; }

    public Vector3 GetPoint(float distance) => origin + direction * distance;
    public override string ToString() => $"Origin: {origin}, Dir: {direction}";
  }
}

// Stand-in for MeltaRa.Effects.Trails.TrailRenderer_Base (MeltaRa trail effects, not available here): a trail that,
// while Emit is on, drops a point wherever the object has moved MinVertexDistance since the last one; points live
// Lifetime seconds. Nothing is drawn: the points are kept for whoever reads them.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace MeltaRa.Effects.Trails {
  public class TrailRenderer_Base : MonoBehaviour {
    public bool Emit = true;
    public float Lifetime = 1f;
    public float MinVertexDistance = 0.1f;

    protected class TrailPoint {
      public Vector3 Position;
      public Vector3 Velocity;
      public float Born;
    }

    protected readonly List<TrailPoint> points = new List<TrailPoint>();

    /// <summary>The live points, oldest first.</summary>
    public IEnumerable<Vector3> Points => points.Select(p => p.Position);

    /// <summary>Shifts every point already emitted by the offset (in world space).</summary>
    public void Translate(Vector3 offset) {
      foreach (var p in points) p.Position += offset;
    }

    protected virtual void LateUpdate() {
      points.RemoveAll(p => Time.time - p.Born > Lifetime);
      if (!Emit) return;
      Vector3 position = transform.position;
      if (points.Count == 0 || Vector3.Distance(points[points.Count - 1].Position, position) >= MinVertexDistance)
        points.Add(new TrailPoint { Position = position, Born = Time.time });
    }
  }
}

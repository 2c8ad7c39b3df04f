// Stand-in for MeltaRa.Effects.Trails.SmokePlume (MeltaRa trail effects, not available here): a trail whose points
// drift away under a constant force (an acceleration in world units per second squared).
using UnityEngine;

namespace MeltaRa.Effects.Trails {
  public class SmokePlume : TrailRenderer_Base {
    public Vector3 ConstantForce;

    protected override void LateUpdate() {
      float dt = Time.deltaTime;
      foreach (var p in points) {
        p.Velocity += ConstantForce * dt;
        p.Position += p.Velocity * dt;
      }
      base.LateUpdate();
    }
  }
}

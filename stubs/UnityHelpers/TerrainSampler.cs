// Stand-in for UnityHelpers.TerrainSampler (UnityHelpers library, not available here): measures the ground under a
// square around the sampler by casting rays straight down at Resolution x Resolution points spread over
// 2*Radius, and aggregates the heights hit into their mean.
using UnityEngine;

namespace UnityHelpers {
  public class TerrainSampler : MonoBehaviour {
    public float Radius = 1f;
    public int Resolution = 3;
    /// <summary>Rays start this far above the sampler and reach as far below it.</summary>
    public float RayHeight = 100f;
    public LayerMask Layers = -1;

    /// <summary>The mean height of the ground hit under the samples; negative infinity when no ray hits.</summary>
    public float ComputeAggregate() {
      Vector3 center = transform.position;
      int n = Mathf.Max(1, Resolution);
      float sum = 0f;
      int hits = 0;
      for (int i = 0; i < n; i++)
        for (int j = 0; j < n; j++) {
          float u = n == 1 ? 0f : i / (n - 1f) * 2f - 1f;
          float v = n == 1 ? 0f : j / (n - 1f) * 2f - 1f;
          var origin = new Vector3(center.x + u * Radius, center.y + RayHeight, center.z + v * Radius);
          if (Physics.Raycast(new Ray(origin, Vector3.down), out RaycastHit hit, 2f * RayHeight, Layers)) {
            sum += hit.point.y;
            hits++;
          }
        }
      return hits == 0 ? float.NegativeInfinity : sum / hits;
    }
  }
}

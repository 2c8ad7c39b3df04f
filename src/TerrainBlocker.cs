/*
 * At start only, turns every blocker on when the sampled terrain height lies above the sampler's
 * own height, and off otherwise.
 */
using UnityEngine;
using UnityHelpers;

public class TerrainBlocker : MonoBehaviour
{
  public TerrainSampler sampler;
  public GameObject[] blockers;

  public void Start()
  {
    float waterHeight = sampler.transform.position.y;
    float terrainHeight = sampler.ComputeAggregate();
    bool isBlocked = terrainHeight > waterHeight;
    foreach(GameObject blocker in blockers) {
      blocker.SetActive(isBlocked);
    }
  }
}

/* DistributorSetup */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Base for steps that place SpawnerDistributor instances on grid cells and register them with a
/// MutantSpawner.
/// </summary>
public abstract class DistributorSetup : MonoBehaviour {

    public AreaGenerator generator;
    public MutantSpawner spawner;
    public SpawnerDistributor distributorPrefab;
    public List<SpawnerDistributor> spawnedDistributors;

    public abstract void SpawnDistributors();

    /// <summary>
    /// Registers the distributor with spawner but does not add it to spawnedDistributors. The
    /// caller has to do that, or UnspawnDistributors will not find it.
    /// </summary>
    protected SpawnerDistributor SpawnDistributor(AreaNode node) {
        var pos = generator.grid.GetNodePosition(node.index);
        var rot = Quaternion.identity;
        var obj = Spawn(distributorPrefab.transform, pos, rot);
        var distributor = obj.GetComponent<SpawnerDistributor>();
        spawner.distributors.Add(distributor);
        return distributor;
    }
    /// <summary>
    /// Removes each tracked distributor from the spawner's list before destroying it, skipping
    /// entries already destroyed, then starts a fresh list.
    /// </summary>
    public virtual void UnspawnDistributors() {
        foreach(var distributor in spawnedDistributors) {
            if(distributor == null) continue;
            spawner.distributors.Remove(distributor);
            DestroyImmediate(distributor.gameObject);
        }
        spawnedDistributors = new List<SpawnerDistributor>();
    }
    protected Transform Spawn(Transform prefab, Vector3 position, Quaternion rotation) {
        return Spawner.Spawn(prefab, position, rotation, transform);
    }
}

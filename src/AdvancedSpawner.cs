using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// An advanced procedural multi spawn script.
/// </summary>
public class AdvancedSpawner : Spawner {

    [Header("Other")]
    public int spawnsMin = 1;
    public int spawnsMax = 1;

    [Range(0f, 1f)]
    public float spawnProbability = 1.0f;

    public bool spendPrefabs = true;
    public bool spendDistributors = true;
    public bool mustSpawnAll = true;

    public SpawnerSupplier supplier;
    public List<SpawnerDistributor> distributors;

    private List<Transform> spawnedTotal = new List<Transform>();

    /// <summary>
    /// Returns the live list; UnspawnAll replaces it, so held references go stale.
    /// </summary>
    public override List<Transform> GetSpawned() {
        return spawnedTotal;
    }

    public override List<Transform> SpawnAll() {
        float chance = Random.Range(0.0f, 1.0f);

        // Validate spawn probability or skip (full chance = 1.0)
        if (chance <= spawnProbability || spawnProbability >= 1f) {
            // The int Range excludes its maximum, so +1 makes spawnsMax reachable.
            return SpawnCount(Random.Range(spawnsMin, spawnsMax + 1));
        } else {
            return new List<Transform>();
        }
    }

    /// <summary>
    /// Contextual main function - Spawn count entities which traverses the nodes
    /// provided to find appropriate spawning positions and randomises them with the
    /// prefabs this spawner is configured with.
    /// </summary>
    /// <param name="count">Count.</param>
    public override List<Transform> SpawnCount(int count) {
        var objects = new List<Transform>();
        // The list is copied so that spending distributors never shrinks the configured list.
        var pool = distributors != null ? new List<SpawnerDistributor>(distributors) : null;

        if (pool == null || pool.Count == 0) {
            Debug.LogError("Distributors missing", this);
            return objects;
        }

        if (supplier == null) {
            Debug.LogError("Supplier missing", this);
            return objects;
        }

        // Retrieve prefabs
        var prefabs = supplier.GetPrefabs(count, spendPrefabs);

        for (int i = 0; i < count; i++ ) {
            if (pool.Count == 0) {
                break;
            }

            if (i >= prefabs.Count) {
                break;
            }

            // Find random stuff
            SpawnerDistributor distributor = SelectAtRandom(pool, spendDistributors);

            // Spawn prefab
            var spawned = distributor.Spawn(prefabs[i]);

            if (spawned != null) {
                objects.Add(spawned);
            }

            // Null entries from failed placements are added here too; UnspawnAll skips them.
            spawnedTotal.Add(spawned);
        }

        if (objects.Count != count && mustSpawnAll) {
            Debug.LogWarning("Did not spawn correct amount: " + objects.Count + " of " + count, this);
        }

        return objects;
    }

    /// <summary>
    /// Spawn a single entity of prefab type at random anchor
    /// </summary>
    /// <param name="prefab">Prefab.</param>
    public Transform Spawn(Transform prefab) {
        // This does not spend distributors and does not check for a null or empty list.
        SpawnerDistributor distributor = SelectAtRandom(distributors, false);

        // Spawn prefab
        var spawned = distributor.Spawn(prefab);
        spawnedTotal.Add(spawned);
        return spawned;
    }

    public override void UnspawnAll() {
        foreach (Transform entity in spawnedTotal) {
            if (entity == null) {
                continue;
            }

            // DestroyImmediate is used so that unspawning also works in edit mode.
            DestroyImmediate(entity.gameObject);
        }

        spawnedTotal = new List<Transform>();
    }
}

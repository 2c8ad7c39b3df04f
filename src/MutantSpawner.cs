using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A spawner used to distribute enemies with respect to the settings configured.
/// Works with respect to a distributor which samples points in accordance with
/// its configuration variables.
/// </summary>
public class MutantSpawner : Spawner {

    public List<SpawnerDistributor> distributors;
    public AreaGenerator generator;

    public bool spawnNemesis = true;
    public bool scaleUsingPath = true;
    public int spawnsMin = 1;
    public int spawnsMax = 1;

    public bool spendPrefabs = true;
    public bool spendDistributors = true;

    private List<Transform> spawnedTotal = new List<Transform>();

    /// <summary>
    /// Retrieve the total spawned.
    /// </summary>
    public override List<Transform> GetSpawned() {
        return spawnedTotal;
    }

    public override List<Transform> SpawnAll() {
        if (scaleUsingPath) {
            // Solve revision number={min,max} inverse lerping with path.count, to use properly.
            AreaPathConnector pathConnector = generator.pathConnector;
            int min = pathConnector.minimumLength;
            int max = pathConnector.maximumLength;
            int count = pathConnector.path.Count;
            float alpha = Mathf.InverseLerp(min, max, count);
            // This mode is deterministic and ignores spawn probability; it needs generator and
            // pathConnector to be set.
            int enemyCount = Mathf.RoundToInt(Mathf.Lerp(spawnsMin, spawnsMax, alpha));

            // Final secret sauce to find balanced ratio between outpost sizes and spawning count.
            return SpawnCount(enemyCount);

        } else {
            // Fallback logic
            int spawns = Random.Range(spawnsMin, spawnsMax + 1);
            return SpawnCount(spawns);
        }
    }

    /// <summary>
    /// Contextual main function - Spawn count entities which traverses the nodes
    /// provided to find appropriate spawning positions and randomises them with the
    /// prefabs this spawner is configured with.
    /// </summary>
    /// <param name="count">Count.</param>
    public override List<Transform> SpawnCount(int count) {
        PlaySession session = PlaySession.Instance();
        DifficultySetup difficultySetup = session.GetDifficultySetup();

        // Retrieve distributed points and prefabs
        var poolAnchors = new List<SpawnerDistributor>(distributors);
        var poolPrefabs = difficultySetup.GetMutantPrefabs(count);
        var entities = new List<Transform>();
        
        for (int i = 0; i < count; i++) {
            if (poolAnchors.Count == 0) {
                break;
            }

            if (i >= poolPrefabs.Count) {
                break;
            }

            // Find random stuff
            SpawnerDistributor distributor = SelectAtRandom(poolAnchors, spendDistributors);

            // Spawn prefab

            var spawned = distributor.Spawn(poolPrefabs[i]);
            
            if (spawned != null) {
                entities.Add(spawned);
                spawnedTotal.Add(spawned);
            }
            
        }

        if (entities.Count != count) {
            Debug.LogWarning("Did not spawn correct amount: " + entities.Count + " of " + count, this);
        }

        // Apply already defeated enemies.
        // If possible replace these with other mutants.
        if (spawnNemesis && Application.isPlaying) {
            // This runs only in play mode and after placement, so it can act on the entities
            // already spawned.
            GameSession.current.persistency.ApplyEvolvedEvents(this);
        }
		
        return entities;
    }
    
    public override void UnspawnAll() {
        foreach(Transform entity in spawnedTotal) {
            if (entity == null) {
                continue;
            }

            DestroyImmediate(entity.gameObject);
        }

        spawnedTotal = new List<Transform>();
    }   
}

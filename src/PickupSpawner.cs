/*
 * Spawns crate pickups. SpawnAll picks a count, and SpawnCount draws a distributor for each
 * pickup, picks a resource type, gets that type's crate from the difficulty setup and spawns it
 * there. Each pickup that spawns gets its type and the resource flag, and is recorded in
 * spawnedTotal, which UnspawnAll destroys and empties.
 */
using System.Collections.Generic;
using UnityEngine;

public class PickupSpawner : Spawner {

    public bool resource;

	[Header("Other")]
	public int spawnsMin = 1;
	public int spawnsMax = 1;

	public bool spendPrefabs = true;
	public bool spendDistributors = true;

	public List<SpawnerDistributor> distributors;

	private List<Transform> spawnedTotal = new List<Transform>();

    /// <summary>
    /// The integer overload of Random.Range excludes its upper bound, so the +1 makes spawnsMax
    /// reachable: min 1 and max 3 gives 1, 2 or 3.
    /// </summary>
    public override List<Transform> SpawnAll() {
        return SpawnCount(Random.Range(spawnsMin, spawnsMax + 1));
    }

    public override List<Transform> GetSpawned() {
        return spawnedTotal;
    }

	   /// <summary>
    /// Contextual main function - Spawn count entities which traverses the nodes
    /// provided to find appropriate spawning positions and randomises them with the
    /// prefabs this spawner is configured with.
    /// </summary>
    /// <param name="count">Count.</param>
    public override List<Transform> SpawnCount(int count) {
        // The copy lets spent distributors be removed without changing the configured list.
        var poolAnchors = new List<SpawnerDistributor>(distributors);
        var objects = new List<Transform>();

        for (int i = 0; i < count; i++) {
            if (poolAnchors.Count == 0) {
                break;
            }


            // Find random stuff
            SpawnerDistributor distributor = SelectAtRandom(poolAnchors, spendDistributors);

            // Spawn prefab
            ResourceType resourceType = GetResourceType();

           

            CratePickup pickup = distributor.Spawn(GetPrefab(resourceType));

            // A null result means no pickup was placed, so the returned list can be shorter than
            // count.
            if (pickup != null) {
                pickup.resourceType = resourceType;
                pickup.resource = resource;
                objects.Add(pickup.transform);
                spawnedTotal.Add(pickup.transform);
            }
        }
        return objects;
    }

    public override void UnspawnAll() {
         foreach (Transform entity in spawnedTotal) {
            if (entity == null) {
                continue;
            }

            DestroyImmediate(entity.gameObject);
        }

        // Clearing in place keeps the same list object, so a list already returned by GetSpawned
        // shows as empty too.
        spawnedTotal.Clear();
    }

    public CratePickup GetPrefab(ResourceType resourceType) {
        PlaySession session = PlaySession.Instance();
        DifficultySetup difficultySetup = session.GetDifficultySetup();
        return difficultySetup.GetResourceCrate(resourceType);
    }

    public ResourceType GetResourceType() {
        PlaySession session = PlaySession.Instance();

        // In edit mode this returns before any resource lookup.
        if (Application.isEditor && !Application.isPlaying) {
            Debug.LogWarning("Defaulting to generic in edit mode");
            return ResourceType.Undefined;
        }

        if (resource) {
            var areaResource = session.GetCurrentAreaResource();

            // Generic
            if (areaResource == ResourceType.Undefined) {
                // When the area has no resource of its own, one of these five weapon types is
                // picked with equal chance.
                var possibleTypes = new ResourceType[] {
                    ResourceType.WeaponsBullet,
                    ResourceType.WeaponsEnergy,
                    ResourceType.WeaponsExplosive,
                    ResourceType.WeaponsMelee,
                    ResourceType.WeaponsShell
                };

                int randomResource = Random.Range(0, possibleTypes.Length);
                return possibleTypes[randomResource];
            }

            return areaResource;
        }

        return ResourceType.Undefined;
    }

}

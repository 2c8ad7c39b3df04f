using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// An advanced procedural multi spawn script, LRO LEGACY which doesn't really
/// perform that well.
/// </summary>
public class LegacySpawner : Spawner {

    /// <summary>
    /// Supported offset modes.
    /// </summary>
    public enum OffsetMode
    {
        Polar,
        Cartesian,
    };


    [Header("Occlusion")]
    public int occlusionRetries = 0;

    public LayerMask occlusionHitLayers = 0;
    public LayerMask occlusionCullLayers = 0;
    public float occlusionDistance = 100f;
    public float occlusionRadius = 0;
    public bool occlusionSpawnAtHit = false;

    [Header("Offset")]
    public OffsetMode offsetMode;


    [Header("Anchors")]
    public Transform[] anchors = new Transform[0];
    public bool spendAnchors = true;

    [Header("Prefabs")]
    public Transform[] prefabs = new Transform[0];
    public bool spendPrefabs = true;

    public List<Transform> spawnedTotal = new List<Transform>();

    [Header("Rotation")]
    public Vector3 orientationDeviationMax = Vector3.zero;

    public Vector3 offsetCartesianMax = Vector3.zero;

    public Vector3 offsetDeviationMax = Vector3.zero;
    public Vector2 offsetDistanceRange = Vector2.zero;

    [Header("Other")]
    public int spawnsMin = 1;
    public int spawnsMax = 1;

    public bool attachToAnchors = true;

    [Range(0f,1f)]
    public float spawnProbability = 1.0f;

    public override List<Transform> GetSpawned() {
        return spawnedTotal;
    }

	public override List<Transform> SpawnAll() {
        float chance = Random.Range(0.0f, 1.0f);

        // Validate spawn probability or skip
        if (chance <= spawnProbability || spawnProbability >= 1f) {
            return SpawnCount(Random.Range(spawnsMin, spawnsMax + 1));
        } else {
            return new List<Transform>();
        }
	}

    /// <summary>
    /// Contextual main function - SPawn X entities which traverses the nodes
    /// provided to find appropriate spawning positions and randomises them with the
    /// prefabs this spawner is configured with.
    /// </summary>
    /// <param name="spawns">Spawns.</param>
    public override List<Transform> SpawnCount(int spawns) {
        // The copies let spending remove items per call without changing the serialized arrays.
        var pool = new List<Transform>(anchors);
        var fabs = new List<Transform>(prefabs);
        var spawned = new List<Transform>();

        for(int i = 0; i < spawns; i++) {

            // Empty pool = No prefabs left throughout spawning routine.
            if(fabs.Count == 0) {
                break;
            }
			
            // Empty pool = No anchors left throughout spawning routine.
            if(pool.Count == 0) {
                break;
            }

            // RandomZ anchor and fab indices
            int fabIndex = UnityEngine.Random.Range(0, fabs.Count);
            int poolIndex = UnityEngine.Random.Range(0, pool.Count);

            // Retrieve actual anchor and fab indices
            Transform fab = fabs[fabIndex];
            Transform anchor = pool[poolIndex];
			
            if(spendPrefabs) {
                // Removal happens before spawning, so an anchor or prefab is used up even when
                // occlusion rejects the spawn.
                fabs.RemoveAt(fabIndex); // spend fab
            }
			
            if(spendAnchors) {
                pool.RemoveAt(poolIndex); // spend anchor
            }
			
            Transform spawn = Spawn(anchor, fab);

            if(spawn != null) {
                if(attachToAnchors) {
                    // Parenting happens after placement, so the world pose is kept.
                    spawn.parent = anchor;
                }
				
                spawned.Add(spawn);
            }
        }

        spawnedTotal.AddRange(spawned);
        return spawned;
    }


    /// <summary>
    /// Spawn prefab on anchor position.
    /// </summary>
    /// <param name="anchor">Anchor.</param>
    /// <param name="prefab">Prefab.</param>
    private Transform Spawn(Transform anchor, Transform prefab) {
        // Retry a few times:
        //  -1 if first attempt
        //   0..retries
        for (int attempt = -1; attempt < occlusionRetries; attempt++) {
            Quaternion rotation = RandomRotation(orientationDeviationMax);

            // Apply anchor rotation
            rotation = anchor.rotation * rotation;
            
            // Find world position
            Vector3 offset = ComputeOffset(anchor);
            Vector3 position = anchor.position + offset;

            // Offset from camera
            if (UsingOcclusion() && Occlude(ref position)) {
                // Retry
                continue;
            }

            // The object is always spawned unparented; SpawnCount parents it afterwards when
            // attachToAnchors is set.
            Transform spawned = Spawner.Spawn(prefab, position, rotation, null);
            spawned.name = prefab.name;

            return spawned;
        }

        return null;
    }

    /// <summary>
    /// Are we using occlusion*?
    /// Occlusion will hit against collidable layers. First hit will become the position the mesh is placed.
    /// * This is still very basic.
    /// </summary>
    /// <returns><c>true</c>, if using occlusion was ued, <c>false</c> otherwise.</returns>
    private bool UsingOcclusion() {
        return GetHitMask() != 0;
    }

    /// <summary>
    /// Occlude, find the first point from camera to position.
    /// This is doing a simple approach with raycast hit from above towards down
    /// to the end point.
    /// Returns true if occlude failed.
    /// </summary>
    /// <param name="position">Position.</param>
    private bool Occlude(ref Vector3 position) {
        // 1de4ed42-9ef1-4297-95ea-f5334287e68f
        var distance = occlusionDistance;
        var radius = occlusionRadius;
        LayerMask mask = GetHitMask();
        var ray = CreateOcclusionRay(position);

        RaycastHit hit;
        bool foundHit;

        // Perform raycast or spherecast if radius is height than 0.
        if (radius > 0) {
            foundHit = Physics.SphereCast(ray, radius, out hit, distance, mask);
        } else {
            foundHit = Physics.Raycast(ray, out hit, distance, mask);
        }
        
        if (!foundHit) {
            return false;
        }

        if (occlusionSpawnAtHit) {
            position = hit.point;
        }

        // Check if collided with something that we should 
        // not spawn on - For example we don't want to spawn rocks
        // on top of landing pads.
        var hitLayer = hit.transform.gameObject.layer;

        // Cull index position.
        return ((1 << hitLayer) & occlusionCullLayers) != 0;
    }

    /// <summary>
    /// Gets the hit mask, usable by either raycast or spherecast.
    /// </summary>
    /// <returns>The hit mask.</returns>
    private int GetHitMask() {
        return occlusionHitLayers | occlusionCullLayers;
    }


    /// <summary>
    /// Creates the occlusion ray, a ray that starts above the spawn point, used to cast onto the landscape for occlusion detection
    /// </summary>
    /// <returns>The occlusion ray.</returns>
    /// <param name="position">Position.</param>
    private Ray CreateOcclusionRay(Vector3 position) {
        // Offset from camera
        Vector3 from = position;
        Vector3 direction = Vector3.down;

        // Start from above terrain.
        from.y += occlusionDistance / 2;

        return new Ray(from, direction);
    }

    /// <summary>
    /// Computes the offset of anchor given current nonlinear configuration.
    /// </summary>
    /// <returns>The offset.</returns>
    /// <param name="anchor">Anchor.</param>
    private Vector3 ComputeOffset(Transform anchor) {
        if (offsetMode == OffsetMode.Cartesian) {
            return ComputeCartesianOffset(anchor);
        }

        if (offsetMode== OffsetMode.Polar) {
            return ComputePolarOffset(anchor);
        }

        throw new UnityException("Offset mode not implmented: " + offsetMode);
    }

    /// <summary>
    /// Computes the offset with cartesian configuration.
    /// </summary>
    /// <returns>The cartesian offset.</returns>
    private Vector3 ComputeCartesianOffset(Transform anchor) {
        Vector3 randomUnit = new Vector3(
                                 RandomUniform(-1.0f, +1.0f),
                                 RandomUniform(-1.0f, +1.0f),
                                 RandomUniform(-1.0f, +1.0f)
                             );

        // Scale random axis vector with max
        Vector3 offset = Vector3.Scale(randomUnit, offsetCartesianMax);

        // Transform offset to be relative to the parent anchor.
        return anchor.TransformDirection(offset);
    }

    /// <summary>
    /// Computes the offset with polar configuration.
    /// </summary>
    /// <returns>The polar offset.</returns>
    /// <param name="anchor">Anchor.</param>
    private Vector3 ComputePolarOffset(Transform anchor) {
        float distance = RandomRange(offsetDistanceRange);
        Quaternion rotation = RandomRotation(offsetDeviationMax);

        // Move forward relative to Geometry which is what we 
        // intended to work with.
        Vector3 forward = rotation * anchor.forward;

        return forward * distance;
    }

    public override void UnspawnAll() {
        foreach (Transform entity in spawnedTotal) {
            if (entity == null) {
                continue;
            }

            DestroyImmediate(entity.gameObject);
        }

        spawnedTotal = new List<Transform>();
    }

    /// <summary>
    /// Convenience method to create a random range from vector.
    /// </summary>
    /// <returns>The range.</returns>
    /// <param name="range">Range to work with.</param>
    private float RandomRange(Vector2 range) {
        return RandomUniform(range.x, range.y);
    }

    /// <summary>
    /// Creates a random rotation.
    /// </summary>
    /// <returns>The rotation.</returns>
    /// <param name="deviationMax">Deviation max.</param>
    private Quaternion RandomRotation(Vector3 deviationMax) {
        var pitch = RandomUniform(-1.0f, +1.0f) * deviationMax.x;
        var yaw = RandomUniform(-1.0f, +1.0f) * deviationMax.y;
        var roll = RandomUniform(-1.0f, +1.0f) * deviationMax.z;

        // Create random Euler rotation.
        Vector3 euler = new Vector3(pitch, yaw, roll);

        return Quaternion.Euler(euler);
    }

    /// <summary>
    /// Random the uniform.
    /// </summary>
    /// <returns>The uniform.</returns>
    /// <param name="min">Minimum.</param>
    /// <param name="max">Maximum.</param>
    private float RandomUniform(float min, float max) {
        return UnityEngine.Random.Range(min, max);
    }

    /// <summary>
    /// Draw gym representation of all anchors
    /// </summary>
    protected void OnDrawGizmos() {
        foreach(Transform anchor in anchors) {
            if(anchor != null) {
                Gizmos.DrawIcon(anchor.position, "anchor-2-512");
            }
        }
    }

    /// <summary>
    /// Draw debug gizmos for all anchors
    /// </summary>
    protected void OnDrawGizmosSelected() {
        foreach (Transform anchor in anchors) {
            if (anchor == null) {
                continue;
            }
				
            // Anchor mode
            if (offsetMode == OffsetMode.Polar) {
                Gizmos.color = new Color(0,0,1,0.25f);
                Gizmos.DrawSphere(anchor.position, offsetDistanceRange.x);
					
                Gizmos.color = new Color(0,1,0,0.25f);
                Gizmos.DrawSphere(anchor.position, offsetDistanceRange.y);
            }

            // Anchor mode
            if (offsetMode == OffsetMode.Cartesian) {
                Gizmos.color = new Color(0,1,0,0.25f);
					
                // Find corner - the 2* is here because we want to represent
                // around X and Y not in positive axis only which is what
                // max would represent on its own
                Vector3 cube = 2 * offsetCartesianMax;
                // TransformDirection can make components negative; the size only approximates a
                // rotated anchor, because DrawCube is axis-aligned.
                cube = anchor.TransformDirection(cube);
					
                // Draw around with centre
                Gizmos.DrawCube(anchor.position, cube);
            }

            // If using occlusion, draw it as cylinder cast
            if (UsingOcclusion()) {
                Gizmos.color = new Color(1, 0, 0, 0.5f);

                var ray = CreateOcclusionRay(anchor.position);

                // Draw ray as line from source to how far it goes
                // not sure if draw sphere is really needed here.
                Vector3 from = ray.origin;
                Vector3 to = from + Vector3.down * occlusionDistance;

                if (occlusionRadius > 0) {
                    Gizmos.DrawSphere(from, occlusionRadius);
                    Gizmos.DrawSphere(to, occlusionRadius);
                }

                // Draw line from camera source to its hit
                Gizmos.DrawLine(from, to);
            }
        }
    }
}

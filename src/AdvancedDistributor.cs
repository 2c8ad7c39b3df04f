using UnityEngine;

/// <summary>
/// Responsible for spawning prefabs in relation to itself.
/// Primarily controls position and rotation post spawn.
/// If spawning fails, then it will retry a couple of times.
/// Otherwise just silently generated no content whatsoever.
/// </summary>
public class AdvancedDistributor : SpawnerDistributor
{
    /// <summary>
    /// Supported offset modes.
    /// </summary>
    public enum OffsetMode
    {
        Polar,
        Cartesian,
        UniformDisc,
    };


    /// <summary>
    /// Total attempts are occlusionRetries + 1; a value of 0 means one try with no retry.
    /// </summary>
    [Header("Occlusion")]
    public int occlusionRetries = 0;

    public LayerMask occlusionHitLayers = 0;
    public LayerMask occlusionCullLayers = 0;
    /// <summary>
    /// The ray starts occlusionDistance/2 above the point and runs occlusionDistance down, so the
    /// distance must be finite.
    /// </summary>
    public float occlusionDistance = 100f;
    public float occlusionRadius = 0;
    /// <summary>
    /// When this is false, a hit only decides whether to cull; the position stays at the computed
    /// offset.
    /// </summary>
    public bool occlusionSpawnAtHit = false;

    [Header("Offset")]
    public OffsetMode offsetMode;

    /// <summary>
    /// Whether or not we should take the rotation of the anchors into account
    /// when spawning.
    /// </summary>
    [Header("Orientation")]
    public bool inheritRotation = true;
    public Vector3 orientationDeviationMax = Vector3.zero;

    public Vector3 offsetCartesianMax = Vector3.zero;

    public Vector3 offsetDeviationMax = Vector3.zero;
    public Vector2 offsetDistanceRange = Vector2.zero;

    [Header("Other")]
    public bool attachToTransform = true;

    // Main spawn function.
    public override T Spawn<T>(T prefab) {
        // Retry a few times:
        //  -1 if first attempt
        //   0..retries
        for (int attempt = -1; attempt < occlusionRetries; attempt++) {
            // Rotation and offset are drawn again on every attempt, so a retry samples a new
            // random placement.
            Quaternion rotation = ComputeRotation();

            // Find world position
            Vector3 offset = ComputeOffset(transform);
            Vector3 position = transform.position + offset;

            // Offset from camera
            if (UsingOcclusion() && Occlude(ref position)) {
                // Retry
                continue;
            }

            Transform anchor = null;
            
            // Attach to anchor?
            if (attachToTransform) {
                anchor = transform;
            }

            // The anchor is passed as the parent only when attachToTransform is set; otherwise the
            // spawn is left unparented.
            T spawned = Spawner.Spawn(prefab, position, rotation, anchor);
            spawned.name = prefab.name;

            return spawned;
        }

        // Reached only when every attempt was culled; callers have to handle null.
        return null;
    }

    /// <summary>
    /// Compute rotation based on configuration.
    /// </summary>
    /// <returns>The rotation.</returns>
    private Quaternion ComputeRotation() {
        Quaternion rotation = Quaternion.identity;

        // Inherit rotation?
        if (inheritRotation) {
            // The deviation is applied after the inherited rotation, so it acts in the anchor's
            // local frame.
            rotation *= transform.rotation;
        } 

        // Apply deviation rotation
        rotation *= RandomRotation(orientationDeviationMax);

        return rotation;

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
            // SphereCast starts at the ray origin, so a collider already overlapping the start
            // sphere is not reported.
            foundHit = Physics.SphereCast(ray, radius, out hit, distance, mask);
        } else {
            foundHit = Physics.Raycast(ray, out hit, distance, mask);
        }

        if (!foundHit) {
            // No hit counts as success: the spawn keeps its offset position, even over empty
            // space.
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
        // Cull layers are included in the cast mask so that hitting them can be detected; the
        // first surface hit decides.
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
        if (offsetMode == OffsetMode.UniformDisc) {
            return ComputeUniformDiscOffset(anchor);
        }

        // Any enum value without a branch above ends here and throws at spawn time.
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
        // Assumes x <= y; if the range is (0,0) every offset is zero.
        float distance = RandomRange(offsetDistanceRange);
        Quaternion rotation = RandomRotation(offsetDeviationMax);

        // Move forward relative to Geometry which is what we 
        // intended to work with.
        Vector3 forward = rotation * anchor.forward;

        return forward * distance;
    }

    /// <summary>
    /// Computes the offset with uniform disc configuration.
    /// </summary>
    /// <returns>The uniform disc offset.</returns>
    /// <param name="anchor">Anchor.</param>
    private Vector3 ComputeUniformDiscOffset(Transform anchor) {
        // Compute distances with equal distribution across disc.
        // Naive approach: distance = Uniform(min,max)
        // Uniform distribution approach: distance = lerp(d_min, d_max, sqrt(Uniform(0, 1)))
        float uniformDistance01 = Mathf.Sqrt(RandomUniform(0,1));
        float diskDistance = Mathf.Lerp(offsetDistanceRange.x, offsetDistanceRange.y, uniformDistance01);

        // Find normal to anchor, we can rotate the normal from the up vector with a rotation.
        // The rotation axis will simply be the rotation of the up vector.
        // Also apply offset deviation configuration.
        Vector3 rotationAxis = RandomRotation(offsetDeviationMax) * anchor.up;
        

        // Compute a random angle around the axis
        float rotationAngle = RandomUniform(0.0f, 360.0f);

        // Create quaternion representing a random angle around the axis.
        Quaternion rotation = Quaternion.AngleAxis(rotationAngle, rotationAxis);

        // Use rotation on forward axis. We should probably change to being on any axis.
        Vector3 diskNormal = rotation * anchor.forward;

        // Finalize result
        return diskNormal * diskDistance;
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
    /// Draw gym representation of the distributor
    /// </summary>
    protected void OnDrawGizmos() {
        Gizmos.DrawIcon(transform.position, "anchor-2-512");
    }

    /// <summary>
    /// Draw debug gizmos for the distributor
    /// </summary>
    protected void OnDrawGizmosSelected() {
        // Work with relative transform
        Gizmos.matrix = transform.localToWorldMatrix;
        

        // Anchor mode
        if (offsetMode == OffsetMode.Polar) {
            Gizmos.color = new Color(0, 0, 1, 0.25f);
            Gizmos.DrawSphere(Vector3.zero, offsetDistanceRange.x);

            Gizmos.color = new Color(0, 1, 0, 0.25f);
            Gizmos.DrawSphere(Vector3.zero, offsetDistanceRange.y);
        }

        // Anchor mode
        if (offsetMode == OffsetMode.UniformDisc) {
            Gizmos.color = new Color(0, 0, 1, 0.25f);
            Gizmos.DrawSphere(Vector3.zero, offsetDistanceRange.x);

            Gizmos.color = new Color(0, 1, 0, 0.25f);
            Gizmos.DrawSphere(Vector3.zero, offsetDistanceRange.y);
        }

        // Anchor mode
        if (offsetMode == OffsetMode.Cartesian) {
            Gizmos.color = new Color(0, 1, 0, 0.25f);

            // Find corner - the 2* is here because we want to represent
            // around X and Y not in positive axis only which is what
            // max would represent on its own
            Vector3 cube = 2 * offsetCartesianMax;
            
            // Draw around origo
            Gizmos.DrawCube(Vector3.zero, cube);
        }

        // If using occlusion, draw it as cylinder cast
        if (UsingOcclusion()) {
            Gizmos.color = new Color(1, 0, 0, 0.5f);

            // A zero position is used because Gizmos.matrix is already set to the local frame.
            var ray = CreateOcclusionRay(Vector3.zero);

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

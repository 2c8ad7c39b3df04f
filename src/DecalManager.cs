/*
 * Creates decal instances, queues them by priority and renders at most one per LateUpdate, with
 * renders spaced at least renderDelay apart. SpawnDecal instantiates the prefab, gives it the
 * renderer list built by CacheDecalAffected and hands it to ScheduleDecal. ScheduleDecal destroys
 * the decal instead of queueing it when its estimated wait would exceed maxScheduleDelay. The
 * high-priority queue always drains before the low one. Rendered decals are kept, so
 * RerenderDecals can select their targets again and redraw them. CacheDecalAffected should run
 * before any spawn, because until then decalAffected is null.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class DecalManager : MonoBehaviour {
    public int largeTriangleCount = 4048;
    public int largeObjectCount = 16;

    public bool warnLargeDecals = true;

    public float decalGravity = 10.0f;

    public LayerMask affectedLayers = 0;

    /// <summary>
    /// Every decal that RenderDecal draws is appended here, and nothing in this class removes
    /// entries, so RerenderDecals walks all of them.
    /// </summary>
    List<Decal> renderedDecals = new List<Decal>();

    // Schedule decals in descending priority
    Queue<Decal> scheduledLow = new Queue<Decal>(8);
    Queue<Decal> scheduledHigh = new Queue<Decal>(8);

    /// <summary>
    /// Seconds between two renders, and also the per-decal unit used to estimate queue wait. With
    /// 0.05 and a 0.25 limit and no cooldown left, about five queued decals are enough to fill the
    /// budget.
    /// </summary>
    private float renderDelay = 0.05f;
    private float maxScheduleDelay = 0.25f;
    /// <summary>
    /// Counts decals that were dropped at scheduling time; it is only ever incremented.
    /// </summary>
    private int cancelledSchedules = 0;
    private List<Renderer> decalAffected;
    /// <summary>
    /// Counts down every LateUpdate and is reset to renderDelay after each render, so it goes
    /// negative while idle; ScheduleDecal clamps it to zero for that reason.
    /// </summary>
    private float decalCooldown;

    private List<ObstacleFader> faders = new List<ObstacleFader>();

    /// <summary>
    /// Only one decal is dequeued per frame, and only once the cooldown has passed below zero, so a
    /// burst of spawns is spread over several frames.
    /// </summary>
    protected void LateUpdate() {
        decalCooldown -= Time.deltaTime;
        if (decalCooldown < 0) {
            if (scheduledHigh.Count > 0) {
                RenderDecal(scheduledHigh.Dequeue());
            } else if (scheduledLow.Count > 0) {
                RenderDecal(scheduledLow.Dequeue());
            }
        }
    }
    /// <summary>
    /// Every spawn goes through the static path; important only selects the high-priority queue and
    /// its tighter wait estimate.
    /// </summary>
    public void SpawnDecal(Decal prefab, Vector3 position, Quaternion rotation,
            bool important) {
        SpawnDecalOnStatic(prefab, position, rotation, important);
    }

    private void SpawnDecalOnFadersOpaque(Decal prefab, Vector3 position, Quaternion rotation, bool important) {
        foreach (ObstacleFader fader in faders) {
            TrySpawnDecalOnFader(prefab, fader, false, position, rotation, important);
        }
    }

    private void SpawnDecalOnFadersFading(Decal prefab, Vector3 position, Quaternion rotation, bool important) {
        foreach (ObstacleFader fader in faders) {
            TrySpawnDecalOnFader(prefab, fader, true, position, rotation, important);
        }
    }

    /// <summary>
    /// Spawns a decal onto one fader's fading or opaque renderers, but only when the decal's bounds
    /// at unit scale overlap the bounds of at least one of the fader's occluders.
    /// </summary>
    private void TrySpawnDecalOnFader(Decal prefab, ObstacleFader fader,
            bool fading, Vector3 position, Quaternion rotation, bool important) {
        Bounds affvolume = prefab.GetBounds(position, rotation, Vector3.one);
        bool intersect = false;
        foreach (Collider c in fader.occluders) {
            intersect |= c.bounds.Intersects(affvolume);
        }
        // Returning before instantiation means that a fader whose occluders miss the decal volume
        // gets no instance at all.
        if (!intersect) return;
        Transform root = fading ? fader.fadingRoot.transform : fader.opaqueRoot.transform;
        List<Renderer> affected = fading ? fader.fadingRenderers : fader.opaqueRenderers;

        // Add faded decals to list of faded decals
        Decal decal = Object.Instantiate(prefab, position, rotation);

        decal.SetAffectedObjectsFiltered(affected, false);
        ScheduleDecal(decal, important);

        if (fading) {
            // Association prevents decals from being duplicated into
            // both fading and opaque objects
            fader.AddFadedDecal(decal);
        }
        // The decal is parented after it has been scheduled, so it stays queued and then follows
        // whichever root it was moved under.
        decal.transform.parent = root;

        // Move decals to opaque/transparent roots so they can follow how
        // visible those decals should be
    }
    /// <summary>
    /// Uses the cached list of static renderers, then anchors the decal's transform through
    /// Level.current.buildingControl.
    /// </summary>
    private void SpawnDecalOnStatic(Decal prefab, Vector3 position, Quaternion rotation, bool important) {
        Decal decal = Object.Instantiate(prefab, position, rotation);

        decal.SetAffectedObjectsFiltered(decalAffected, true);

        ScheduleDecal(decal, important);

        // Add anchors to keep attached object
        Level.current.buildingControl.Anchor(decal.transform);
    }

    /// <summary>
    /// Re-selects targets from the current decalAffected list and renders each decal immediately,
    /// bypassing both the queues and the cooldown.
    /// </summary>
    public void RerenderDecals() {
        foreach (Decal decal in renderedDecals) {
            // Redo selection
            decal.SetAffectedObjectsFiltered(decalAffected, true);
            decal.Render();
        }
    }

    /// <summary>
    /// Rebuilds decalAffected from every enabled MeshRenderer in the scene that has a MeshFilter,
    /// sits on a layer in affectedLayers and carries no Decal component.
    /// </summary>
    public void CacheDecalAffected() {
        decalAffected = new List<Renderer>();
        MeshRenderer[] rends = GameObject.FindObjectsOfType<MeshRenderer>();
        foreach (Renderer rend in rends) {
            MeshFilter filter = rend.GetComponent<MeshFilter>();
            if (filter == null) {
                Debug.LogWarning("Missing mesh filter: ", rend);
                continue;
            }
            if (!rend.enabled) continue;
            GameObject go = rend.gameObject;
            int layer = go.layer;

            // Also check layer restriction

            // Prevent decals from rendering on top of other decals
            bool affected = (affectedLayers & (1 << layer)) != 0;
            bool isDecal = rend.GetComponent<Decal>() != null;
            if (!affected || isDecal) continue;

            decalAffected.Add(rend);
        }
    }

    /// <summary>
    /// Disables the decal while it waits in a queue. An important decal counts only the high queue,
    /// since that queue drains first; a normal decal counts both queues. Example: with 3 high and 1
    /// low queued and a cooldown of 0.02, a normal decal estimates 4 * 0.05 + 0.02 = 0.22 and is
    /// accepted, while an important one estimates 3 * 0.05 + 0.02 = 0.17.
    /// </summary>
    public void ScheduleDecal(Decal decal, bool important) {
        decal.enabled = false;

        if (important) {
            // Keep all high priority queued
            int high = scheduledHigh.Count;
            float delay = high * renderDelay + Mathf.Max(decalCooldown, 0);
            if (delay <= maxScheduleDelay) {
                scheduledHigh.Enqueue(decal);
            } else {
                // A dropped decal is destroyed.
                cancelledSchedules++;
                Destroy(decal.gameObject);
            }
        } else {
            // Check if we should push this beyond the limit
            int high = scheduledHigh.Count;
            int low = scheduledLow.Count;
            int total = low + high;
            float delay = total * renderDelay + Mathf.Max(decalCooldown, 0);
            if (delay <= maxScheduleDelay) {
                scheduledLow.Enqueue(decal);
            } else {
                // Cancel the low priority scheduled rendering
                cancelledSchedules++;
                Destroy(decal.gameObject);
            }
        }
    }

    /// <summary>
    /// Renders the decal, checks its size warnings, records it for RerenderDecals and restarts the
    /// cooldown that LateUpdate waits on.
    /// </summary>
    void RenderDecal(Decal decal) {
        decal.Render();
        CheckDecalWarnings(decal);
        renderedDecals.Add(decal);

        decalCooldown = renderDelay;
    }

    public void AddFader(ObstacleFader fader) {
        faders.Add(fader);
    }

    /// <summary>
    /// Projects direction onto the XZ plane and returns without spawning if nothing horizontal
    /// remains. The offset is direction times decalSpraySpeed without normalising, so a longer
    /// direction lands farther away. The height is snapped to root, and the decal faces the
    /// horizontal direction with a 30 degree tilt about X and a random yaw of up to 18 degrees
    /// either way.
    /// </summary>
    public void SprayDecalInDirection(Transform root, Decal prefab,
            Vector3 point, Vector3 direction, float decalSpraySpeed) {
        Vector3 moveDecalDir =
            new Vector3(direction.x, 0, direction.z);
        if (moveDecalDir != Vector3.zero) {
            Vector3 position = point;
            position += moveDecalDir * decalSpraySpeed;
            position.y = root.position.y;
            Quaternion rot = Quaternion.LookRotation(moveDecalDir);
            float randz = Random.Range(-1.0f, 1.0f) * 18;
            rot = rot * Quaternion.Euler(30.0f, randz, 0.0f);
            SpawnDecal(prefab, position, rot, false);
        }
    }

    /// <summary>
    /// Faces the main camera, adds a random roll of up to a full turn about Z, and queues the decal
    /// as important on the current level's manager.
    /// </summary>
    public static void SpawnDecalOnGround(Decal prefab, Vector3 position) {
        Quaternion rotation = Camera.main.transform.rotation;
        float randz = Random.Range(-1.0f, 1.0f) * 360;
        rotation *= Quaternion.Euler(0.0f, 0.0f, randz);

        Level.current.decalManager.SpawnDecal(
            prefab, position,
            rotation, true);
    }
    public static void SpawnDecalOnGround(Decal prefab, Vector3 position,
            Quaternion rotation) {

        Level.current.decalManager.SpawnDecal(
            prefab, position,
            rotation, true);
    }

    /// <summary>
    /// Example: with the default limits, a decal touching 20 objects (more than 16) or 5000
    /// triangles in total (more than 4048) logs a warning.
    /// </summary>
    void CheckDecalWarnings(Decal decal) {
        if (!warnLargeDecals) return;
        int affectedCount = decal.affectedObjects.Count;

        if (affectedCount > largeObjectCount) {
            Debug.LogWarning("Building decal for a large number of objects (" +
                affectedCount + ")", decal);
        }

        int triangleCount = 0;
        foreach (Decal.AffectedMeshInfo info in decal.affectedMeshInfo) {
            triangleCount += info.triangles;
        }
        if (triangleCount > largeTriangleCount) {
            Debug.LogWarning("Building decal with large number of triangles " +
                "affected: " + triangleCount, decal);
        }
    }
}

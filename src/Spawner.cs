using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// Base of the scripts that place prefabs in an area. A dynamic spawner (spawnOnAwake) spawns when
/// it wakes; the others are run by their area or populator through SpawnRecursively.
/// </summary>
public abstract class Spawner : MonoBehaviour {

    public bool spawnOnAwake = false;

    public abstract List<Transform> SpawnAll();

    public abstract List<Transform> SpawnCount(int count);

    public abstract void UnspawnAll();

    public abstract List<Transform> GetSpawned();

    protected void Awake() {
        if (spawnOnAwake) {
            SpawnAll();
        }
    }

    /// <summary>
    /// Picks an entry of the pool at random; spending takes it out of the pool, so the next pick
    /// cannot return it again.
    /// </summary>
    protected static T SelectAtRandom<T>(List<T> pool, bool spend) {
        int index = UnityEngine.Random.Range(0, pool.Count);
        T selected = pool[index];
        if (spend) {
            pool.RemoveAt(index);
        }
        return selected;
    }

    public static T Spawn<T>(T prefab) where T : Object {
        return Instantiate(prefab);
    }

    public static T Spawn<T>(T prefab, Vector3 position, Quaternion rotation, Transform parent) where T : Object {
        return Instantiate(prefab, position, rotation, parent);
    }

    /// <summary>
    /// Spawns the prefab under the anchor, keeping the prefab's local pose; an empty prefab slot
    /// gives null.
    /// </summary>
    public static T TrySpawn<T>(T prefab, Transform anchor) where T : Object {
        if (prefab == null) {
            return null;
        }
        return Instantiate(prefab, anchor);
    }

    /// <summary>
    /// Runs SpawnAll on every spawner in the hierarchy under root that the filter accepts, parents
    /// before children, so spawners inside what was just spawned under a spawner run too.
    /// </summary>
    public static void SpawnRecursively(Transform root, Func<Spawner, bool> filter) {
        foreach (Spawner spawner in root.GetComponents<Spawner>()) {
            if (filter(spawner)) {
                spawner.SpawnAll();
            }
        }
        foreach (Transform child in Children(root)) {
            SpawnRecursively(child, filter);
        }
    }

    public static void UnspawnRecursively(Transform root, Func<Spawner, bool> filter) {
        foreach (Spawner spawner in root.GetComponentsInChildren<Spawner>(true)) {
            if (filter(spawner)) {
                spawner.UnspawnAll();
            }
        }
    }

    private static List<Transform> Children(Transform root) {
        var children = new List<Transform>();
        for (int i = 0; i < root.childCount; i++) {
            children.Add(root.GetChild(i));
        }
        return children;
    }
}

using UnityEngine;

/// <summary>
/// Places what a spawner hands it in relation to itself; a failed placement gives null.
/// </summary>
public abstract class SpawnerDistributor : MonoBehaviour
{
    public abstract T Spawn<T>(T prefab) where T : Object;
}

/* AreaPopulator */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Base for decorators that spawn objects for a generated area and record them in spawned, so that
/// Unpopulate can remove them.
/// </summary>
public abstract class AreaPopulator : MonoBehaviour {

    public AreaGenerator generator;
    public List<Transform> spawned = new List<Transform>();
    public abstract void Populate();

    protected int LeftColoumn() {return generator.grid.LeftColoumn();}
    protected int RightColoumn() {return generator.grid.RightColoumn();}
    protected int BottomRow() {return generator.grid.BottomRow();}
    protected int TopRow() {return generator.grid.TopRow();}

    /// <summary>
    /// Null entries are objects already destroyed elsewhere. DestroyImmediate removes the rest at
    /// once, which also works outside play mode, and then the list is replaced.
    /// </summary>
    public void Unpopulate() {
        foreach(Transform trans in spawned) {
            if(trans == null) continue;
            DestroyImmediate(trans.gameObject);
        }
        spawned = new List<Transform>();
    }

    /// <summary>
    /// Parents the instance under this component's transform and records it, so Unpopulate removes
    /// only objects made here.
    /// </summary>
    protected Transform Spawn(Transform prefab, Vector3 position, Quaternion rotation) {
        Transform result = Spawner.Spawn(prefab, position, rotation, transform);
        spawned.Add(result);
        return result;
    }

}

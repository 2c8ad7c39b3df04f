/* AreaNodePopulator */
using UnityEngine;

/// <summary>
/// Spawns an optional prefab at one grid cell, then overwrites that cell's type and height and runs
/// the child spawners.
/// </summary>
public class AreaNodePopulator : AreaPopulator {

    public Transform prefab;
    public Vector3 rotation = new Vector3(-90, 90, 0);
    public AreaNode.Coordinate coordinate;
    public AreaNode.NodeType type;
    public int height = -1;

    public override void Populate() {
        var grid = generator.grid;
        // Throws if coordinate lies off the grid.
        var node = grid.GetNode(coordinate);

        if(prefab != null) {
            var pos = grid.GetNodePosition(node.index);
            var rot = Quaternion.Euler(rotation);
            Spawn(prefab, pos, rot);
        }

        // Unmodified, and a negative height such as the default -1, leave the node's values as
        // they are.
        if(type != AreaNode.NodeType.Unmodified) {
            node.type = type;
        }
        if(height >= 0) {
            node.height = height;
        }

        // The predicate accepts only spawners whose spawnOnAwake is false and whose object isn't
        // tagged Props.
        Spawner.SpawnRecursively(transform, (Spawner spawner) => {
            return !spawner.spawnOnAwake && !spawner.gameObject.CompareTag("Props");
        });
    }

}

/* AreaPathPopulator */
using UnityEngine;

/// <summary>
/// Spawns a prefab on each grid cell away from the border, chosen by the cell's path connections,
/// with optional special prefabs for the first and last node of generator.pathConnector.path.
/// </summary>
public class AreaPathPopulator : AreaPopulator {

    public Transform nodeFirstPrefab;
    public Transform nodeLastPrefab;
    /// <summary>
    /// Sixteen slots, one for each ConnectionType mask value from 0 to 15. Slot 0 serves every cell
    /// that isn't Path.
    /// </summary>
    public Transform[] nodePrefabs = new Transform[1<<4];
    /// <summary>
    /// Cells within this many steps of the border get nothing, and 0 skips only the outer ring.
    /// </summary>
    public int edgeOffset = 0;

    public override void Populate() {
        PopulateNodes();

        Spawner.SpawnRecursively(transform, (Spawner spawner) => {
            return !spawner.spawnOnAwake && !spawner.gameObject.CompareTag("Props");
        });
    }
    private void PopulateNodes() {
        foreach(var node in generator.grid.nodes) {
            if(generator.grid.IsEdgeNode(node, edgeOffset)) continue;

            // path must hold at least one node, since an empty list makes path[0] throw.
            var path = generator.pathConnector.path;
            var firstNode = path[0];
            var lastNode = path[path.Count-1];

            Transform prefab = GetNodePrefab(node, firstNode, lastNode);
            if(prefab != null) {
                var pos = generator.grid.GetNodePosition(node.index);
                var rot = Quaternion.Euler(0, 90, 0);
                var obj = Spawn(prefab, pos, rot);

                if(node == firstNode) obj.name += "(First Node)";
                if(node == lastNode)  obj.name += "(Last Node)";
            }
        }
    }

    /// <summary>
    /// First and last prefabs take priority when set, and otherwise the connection mask picks the
    /// slot. Example: a path cell with path neighbours below and to the left gets Bottom 8 | Left 1
    /// = 9, so nodePrefabs[9] is used. A null slot spawns nothing.
    /// </summary>
    private Transform GetNodePrefab(AreaNode node, AreaNode firstNode, AreaNode lastNode) {
        if(node == firstNode && nodeFirstPrefab != null)
            return nodeFirstPrefab;
        if(node == lastNode  && nodeLastPrefab  != null)
            return nodeLastPrefab;
        int linking = generator.grid.GetConnectionType(node);
        return nodePrefabs[linking];
    }

}

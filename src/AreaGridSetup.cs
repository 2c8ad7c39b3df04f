/* AreaGridSetup */
using UnityEngine;

public class AreaGridSetup : AreaGridGenerator {

    /// <summary>
    /// Each entry targets the absolute grid cell given by its offset. An Unmodified type or a
    /// negative height leaves that part of the node unchanged.
    /// </summary>
    public AreaNode.Modification[] modifications;

    public override void Clear() {}
    public override void Generate() {
        foreach(var mod in modifications) {
            var offset = mod.offset;
            // GetNode throws for an offset off the grid, which stops the remaining modifications.
            var node = generator.grid.GetNode(offset.x, offset.y);
            if(mod.type != AreaNode.NodeType.Unmodified) {
                node.type = mod.type;
            }
            if(mod.height >= 0) {
                node.height = mod.height;
            }
        }
    }

    public void OnDrawGizmosSelected() {
        if(generator == null) return;
        if(generator.grid == null) return;

        foreach(var mod in modifications) {
            // Off-grid entries are skipped here rather than thrown on, so the gizmo still draws
            // while the list is being edited.
            if(!generator.grid.IsValidNode(mod.offset.x, mod.offset.y)) continue;
            int index = generator.grid.GetNodeIndex(mod.offset.x, mod.offset.y);
            generator.grid.DrawNodeGizmos(index, mod.type, mod.height);
        }
    }
}

/* AreaPathGenerator */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Shared base for path searches. It holds the current path list and the push and pop helpers that
/// mark nodes as Path and undo that when backtracking.
/// </summary>
public abstract class AreaPathGenerator : AreaGridGenerator {

    public List<AreaNode> path;
    /// <summary>
    /// Height written into every node the path visits.
    /// </summary>
    public int height = 1;

    protected abstract string GetInfo();

    protected int LeftColoumn() {return generator.grid.LeftColoumn();}
    protected int RightColoumn() {return generator.grid.RightColoumn();}
    protected int BottomRow() {return generator.grid.BottomRow();}
    protected int TopRow() {return generator.grid.TopRow();}

    public override void Clear() {path = null;}


    /// <summary>
    /// Pops strictly in stack order: the node must be the last in path, or a UnityException is
    /// thrown. Become then restores type and height from the snapshot that VisitNode took.
    /// </summary>
    protected void UnvisitNode(AreaNode node, AreaNode copy) {
        if(path[path.Count-1] != node)
            throw new UnityException();
        path.RemoveAt(path.Count-1);
        node.Become(copy);
    }
    /// <summary>
    /// Returns a snapshot taken before marking, which the caller keeps and hands back to
    /// UnvisitNode when backtracking. path must already be non-null, as the subclasses'
    /// InitializePath ensures.
    /// </summary>
    protected AreaNode VisitNode(AreaNode node) {
        var copy = new AreaNode(node);
        node.type = AreaNode.NodeType.Path;
        node.height = height;
        path.Add(node);
        return copy;
    }


    /// <summary>
    /// Joins consecutive path nodes with blue lines in visit order.
    /// </summary>
    protected void OnDrawGizmosSelected() {
        if(path != null) {
            for(int i = 0; i < path.Count - 1; i++) {
                var node = path[i];
                var next = path[i+1];

                var nodePos = generator.grid.GetNodePosition(node.index);
                var nextPos = generator.grid.GetNodePosition(next.index);

                Gizmos.color = new Color(0, 0, 1, 1);
                Gizmos.DrawLine(nodePos, nextPos);
            }
        }
    }

}

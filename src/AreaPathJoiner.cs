/* AreaPathJoiner */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Grows a side path from a start cell until it meets a Path cell outside this path, using
/// randomized depth-first search with backtracking. With no such cell reachable, the search runs
/// out of options and Generate throws.
/// </summary>
public class AreaPathJoiner : AreaPathGenerator {
    /// <summary>
    /// Offsets from a grid corner, mirrored according to fromLeft and fromBottom in InitializePath.
    /// </summary>
    public int initialNodeX,  initialNodeY;

    public bool fromLeft   = true;
    public bool fromBottom = true;

    /// <summary>
    /// When true, no step may go to a non-destination cell while the current node touches a
    /// destination cell, so the path joins at the first chance.
    /// </summary>
    public bool prioritizeConnecting = false;

    private int pathFailures  = -1;
    private int nodesVisited  = -1;


    public override void Clear() {
        base.Clear();
        pathFailures  = -1;
        nodesVisited  = -1;
    }

    public override void Generate() {
        AreaNode node = InitializePath();
        if(GeneratePathRecursive(node)) {
            string success = "Reached path!";
            Debug.Log(success + "\n" + GetInfo(), this);
        }
        else {
            string error = "Never reached path!";
            throw new UnityException(error + "\n" + GetInfo());
        }
    }


    private AreaNode InitializePath() {
        path          = new List<AreaNode>();
        pathFailures  = 0;
        nodesVisited  = 0;
        // Example: width 8 (right column 7) with fromLeft false and initialNodeX 2 gives x 5.
        int x         = fromLeft
                      ? initialNodeX
                      : RightColoumn() - initialNodeX;
        int y         = fromBottom
                      ? initialNodeY
                      : TopRow() - initialNodeY;
        // Throws if the mirrored coordinates lie off the grid.
        AreaNode node = generator.grid.GetNode(x, y);
        VisitNode(node);
        return node;
    }



    protected override string GetInfo() {
        return "Length: "       + path.Count    + " | "
             + "Failures: "     + pathFailures  + " | "
             + "Visited: "      + nodesVisited  + ".";
    }

    private bool GeneratePathRecursive(AreaNode node) {
        nodesVisited++;

        // Get the neighbours of this node.
        var neighbours = new List<int>(node.neighbours);
        // Shuffle that so we don't always try the same things!
        AreaGenerator.ShuffleList(neighbours);
        // For all its neighbours.
        foreach(int nextIndex in neighbours) {
            AreaNode next = generator.grid.nodes[nextIndex];

            // Complete connection for debugging.
            if(IsDestinationNode(next) && IsPathValidLength()) {
                VisitNode(next);
                return true;
            }

            if(!AllowPathThrough(next, node)) continue;

            // Otherwise, try it out!
            AreaNode copy = VisitNode(next);
            // Edge nodes are pushed but never expanded, so the path cannot run along the border,
            // and such a node is popped again right away.
            if(!generator.grid.IsEdgeNode(next) && GeneratePathRecursive(next))
                return true;
            UnvisitNode(next, copy);
        }

        // Counts dead ends for GetInfo, and no limit is applied here.
        pathFailures++;
        return false;
    }
    private bool IsPathValidLength() {
        return true;
    }

    /// <summary>
    /// Only Path cells laid outside this path qualify, so the path never ends on itself.
    /// </summary>
    private bool IsDestinationNode(AreaNode node) {
        return node.type == AreaNode.NodeType.Path && !path.Contains(node);
    }

    private bool AllowPathThrough(AreaNode node, AreaNode source) {

        // path.Contains scans the list, so each check costs time proportional to the path length.
        if(path.Contains(node)) return false;

        if(prioritizeConnecting && !IsDestinationNode(node)) {
            // Don't touch other ways around source
            foreach(int index in source.neighbours) {
                var other = generator.grid.nodes[index];
                if(IsDestinationNode(other))
                    return false;
            }
        }

        // Don't touch other ways around node.
        foreach(int index in node.neighbours) {
            // Only this path's own cells are checked, so the path may run beside a foreign Path
            // cell, which the destination test then joins on a later step.
            AreaNode other = generator.grid.nodes[index];
            if(other == source) continue;
            if(path.Contains(other)) return false;
        }

        return true;
    }
}

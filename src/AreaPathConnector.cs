/* AreaPathConnector */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Grows one path from pathStart to pathEnd by randomized depth-first search with backtracking,
/// keeping its length between minimumLength and maximumLength and keeping it from touching itself
/// or other Path cells.
/// </summary>
public class AreaPathConnector : AreaPathGenerator {

    public int minimumLength, maximumLength;
    public AreaGrid.Padding padding;
    public AreaNode.Coordinate pathStart;
    public AreaNode.Coordinate pathEnd;

    /// <summary>
    /// These counters are -1 when no run has started and are reset to 0 by InitializePath. GetInfo
    /// reports them.
    /// </summary>
    private int pathFailures  = -1;
    private int nodesVisited  = -1;
    private int heuristicUses = -1;

    /// <summary>
    /// Selects the row that the remaining-rows estimate in AllowPathThrough counts toward: the top
    /// row when true, row 0 when false.
    /// </summary>
    public bool reversed = true;

    public override void Clear() {
        base.Clear();
        pathFailures  = -1;
        nodesVisited  = -1;
        heuristicUses = -1;
    }

    /// <summary>
    /// Success only logs. When the search ends without reaching pathEnd, Generate throws a
    /// UnityException carrying the counters.
    /// </summary>
    public override void Generate() {
        AreaNode node = InitializePath();
        if(GeneratePathRecursive(node, true)) {
            string success = "Reached destination!";
            Debug.Log(success + "\n" + GetInfo(), this);
        }
        else {
            string error = "Never reached destination!";
            throw new UnityException(error + "\n" + GetInfo());
        }
    }


    private AreaNode InitializePath() {
        path          = new List<AreaNode>();
        pathFailures  = 0;
        nodesVisited  = 0;
        heuristicUses = 0;
        // The start node is marked Path and counts toward the length, so path.Count includes both
        // ends.
        AreaNode node = generator.grid.GetNode(pathStart);
        VisitNode(node);
        return node;
    }
    protected override string GetInfo() {
        return "Length: "       + path.Count    + " | "
             + "Failures: "     + pathFailures  + " | "
             + "Heuristics: "   + heuristicUses + " | "
             + "Visited: "      + nodesVisited  + ".";
    }

    /// <summary>
    /// entering stays true while the walk is still in the padding margin near its start, and in
    /// that state each step must move farther from the border. Once a node inside the padding is
    /// reached, the flag stays false for the rest of that branch.
    /// </summary>
    private bool GeneratePathRecursive(AreaNode node, bool entering) {
        nodesVisited++;

        // Get the neighbours of this node.
        var neighbours = new List<int>(node.neighbours);
        // Shuffle that so we don't always try the same things!
        AreaGenerator.ShuffleList(neighbours);
        // For all its neighbours.
        foreach(int nextIndex in neighbours) {
            AreaNode next = generator.grid.nodes[nextIndex];

            // The destination must also pass AllowPathThrough, so it cannot be reached by a step
            // the filter rejects.
            if(!AllowPathThrough(next, node, entering)) continue;

            // If it is the destination node, we're done!
            if(IsDestinationNode(next)) {
                // Counts the destination as the added node. Example: with minimumLength 8 and
                // maximumLength 12, a path of 7 nodes accepts the destination, while a path of 12
                // skips it and the search continues with other neighbours.
                if(IsPathValidLength(path.Count + 1)) {
                    VisitNode(next);
                    return true;
                }
                continue;
            }

            // Otherwise, try it out!
            AreaNode copy = VisitNode(next);
            bool isInside = generator.grid.IsInside(next, padding);
            bool enter    = entering && !isInside;
            if(GeneratePathRecursive(next, enter)) return true;
            // On failure the node is popped and its type and height are restored before the next
            // neighbour is tried.
            UnvisitNode(next, copy);
        }

        // Every dead end counts, and past 1000 the whole search aborts with an exception instead
        // of backtracking further.
        pathFailures++;
        if(pathFailures > 1000) throw new UnityException("Too many failures!");
        return false;
    }
    private bool IsPathValidLength(int length) {
        if(length < minimumLength) return false;
        if(length > maximumLength) return false;
        return true;
    }
    private bool IsDestinationNode(AreaNode node) {
        int x = generator.grid.GetNodeX(node.index);
        int y = generator.grid.GetNodeY(node.index);
        return x == pathEnd.x && y == pathEnd.y;
    }

    /// <summary>
    /// Rejects Path cells, margin steps that move the wrong way relative to the border, cells whose
    /// remaining-row count would push the path past maximumLength, and cells touching any Path cell
    /// other than source.
    /// </summary>
    private bool AllowPathThrough(AreaNode node, AreaNode source, bool entering) {
        if(node.type == AreaNode.NodeType.Path) return false;

        bool isInside = generator.grid.IsInside(node, padding);
        if(!isInside) {
            // Don't go back towards edge!
            int distNext = generator.grid.DistanceToEdge(node);
            int distLast = generator.grid.DistanceToEdge(source);
            // Example: from a node 1 step from the border, a next node outside the padding must be
            // 2 or more steps away while entering, and must be 0 steps away once entering is
            // false.
            if(entering  && distNext <= distLast) return false;
            if(!entering && distNext >= distLast) return false;
        }
        // Pathway can't lead to nowhere.
        int nodeY = generator.grid.GetNodeY(node.index);
        // Example: depth 10 (top row 9) with reversed set, node row 3 and 5 path nodes give 6 + 5
        // = 11, which is rejected when maximumLength is 10.
        int rowsLeft = reversed
                  ? TopRow()    - nodeY
                  : BottomRow() + nodeY;

        int leastLength = rowsLeft + path.Count;
        if(leastLength > maximumLength) {
            heuristicUses++;
            return false;
        }

        // Don't touch other ways.
        foreach(int index in node.neighbours) {
            // This tests the Path type rather than membership in this path, so it also keeps the
            // path clear of Path cells written by other steps.
            AreaNode other = generator.grid.nodes[index];
            if(other == source) continue;
            if(other.type == AreaNode.NodeType.Path) return false;
        }

        return true;
    }
}

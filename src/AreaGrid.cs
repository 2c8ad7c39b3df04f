/* AreaGrid */
using UnityEngine;

/// <summary>
/// Owns a width-by-depth grid of AreaNode stored row by row in one flat array, and answers the
/// coordinate, bounds, neighbour and shape queries that the generators and populators run against
/// it. Node (x, y) lives at index x + width * y, with x along the local X axis and y along local Z.
/// </summary>
public class AreaGrid : MonoBehaviour {
    /// <summary>
    /// Flat row-major storage. It is null until GenerateNodes runs and again after ClearNodes, and
    /// OnDrawGizmosSelected checks for that.
    /// </summary>
    public AreaNode[] nodes;
    public int width, depth;


    public void ClearNodes() {nodes = null;}
    public void GenerateNodes() {
        // Rebuilds every node as Unused at height 0, so any earlier types, heights and paths are
        // discarded. Example: width 4 and depth 3 give 12 nodes with indices 0 to 11.
        int count = width * depth;
        nodes = new AreaNode[count];
        for(int i = 0; i < count; i++) nodes[i] = new AreaNode(i);
        AssignNeighbours();
    }
    /// <summary>
    /// Four passes append the up, down, left and right neighbour indices in that order. Each pass
    /// skips the row or column that has no cell on that side, so a corner node ends with 2 entries,
    /// a border node with 3 and an interior node with 4. It appends rather than replaces, so each
    /// call adds another set to the existing lists.
    /// </summary>
    public void AssignNeighbours() {
        for(int x = LeftColoumn(); x <= RightColoumn(); x++)
            for(int y = BottomRow(); y <= TopRow() - 1; y++)
                GetNode(x, y).neighbours.Add( GetNodeIndex(x, y+1) );

        for(int x = LeftColoumn(); x <= RightColoumn(); x++)
            for(int y = BottomRow() + 1; y <= TopRow(); y++)
                GetNode(x, y).neighbours.Add( GetNodeIndex(x, y-1) );

        for(int x = LeftColoumn() + 1; x <= RightColoumn(); x++)
            for(int y = BottomRow(); y <= TopRow(); y++)
                GetNode(x, y).neighbours.Add( GetNodeIndex(x-1, y) );

        for(int x = LeftColoumn(); x <= RightColoumn() - 1; x++)
            for(int y = BottomRow(); y <= TopRow(); y++)
                GetNode(x, y).neighbours.Add( GetNodeIndex(x+1, y) );
    }


    public int LeftColoumn()    {return 0;}
    public int RightColoumn()   {return width - 1;}
    public int BottomRow()      {return 0;}
    public int TopRow()         {return depth - 1;}
    /// <summary>
    /// With offset 0 only the outermost ring of nodes counts as an edge.
    /// </summary>
    public bool IsEdgeNode(AreaNode node) {
        return IsEdgeNode(node, 0);
    }
    /// <summary>
    /// Treats every node within offset steps of the border as an edge, so offset 1 covers the two
    /// outer rings.
    /// </summary>
    public bool IsEdgeNode(AreaNode node, int offset) {
        return DistanceToEdge(node) <= offset;
    }
    /// <summary>
    /// Padding shrinks the accepted rectangle from each side by the given number of cells. Example:
    /// width 10 with left 2 and right 3 accepts x from 2 to 6.
    /// </summary>
    public bool IsInside(AreaNode node, Padding pad) {
        int x = GetNodeX(node.index);
        int y = GetNodeY(node.index);
        if(x < LeftColoumn()    + pad.left)     return false;
        if(x > RightColoumn()   - pad.right)    return false;
        if(y < BottomRow()      + pad.bottom)   return false;
        if(y > TopRow()         - pad.top)      return false;
        return true;
    }

    /// <summary>
    /// Returns the smallest number of steps to any border row or column. Example: width 6, depth 4
    /// and node (1, 2) give horizontal min(1, 4) = 1 and vertical min(2, 1) = 1, so the result is
    /// 1.
    /// </summary>
    public int DistanceToEdge(AreaNode node) {
        int index = node.index;
        int x = GetNodeX(index);
        int y = GetNodeY(index);
        int hor = Mathf.Min(x - LeftColoumn(), RightColoumn() - x);
        int ver = Mathf.Min(y - BottomRow(), TopRow() - y);
        return Mathf.Min(hor, ver);
    }

    /// <summary>
    /// Centres the grid on the transform by mapping the grid's middle to the local origin, then
    /// TransformPoint applies position, rotation and scale. Example: width 5 and depth 3 shift by
    /// (2, 0, 1), so node (0, 0) sits at local (-2, 0, -1). The offset is added in local grid
    /// units.
    /// </summary>
    public Vector3 GetNodePosition(int x, int y, Vector3 offset=new Vector3()) {
        var move = new Vector3(width-1, 0, depth-1) / 2;
        var pos = new Vector3(x, 0, y) - move;
        return transform.TransformPoint(pos + offset);
    }
    public Vector3 GetNodePosition(int index, Vector3 offset=new Vector3()) {
        int x = GetNodeX(index);
        int y = GetNodeY(index);
        return GetNodePosition(x, y, offset);
    }

    /// <summary>
    /// Inverse of GetNodeIndex. Example: width 4 and index 9 give x 1 and y 2.
    /// </summary>
    public int GetNodeX(int index) {return index % width;}
    public int GetNodeY(int index) {return index / width;}


    /// <summary>
    /// Bounds-checked lookup that returns null instead of throwing for coordinates off the grid.
    /// </summary>
    public AreaNode TryGetNode(int x, int y) {
        if(IsValidNode(x, y))
            return GetNode(x, y);
        return null;
    }
    /// <summary>
    /// Throws a UnityException for coordinates off the grid. The per-axis check matters because an
    /// x of width or more would otherwise wrap into the next row's index.
    /// </summary>
    public AreaNode GetNode(int x, int y) {
        if(x < 0 || x >= width)
            throw new UnityEngine.UnityException("X out of bounds [0;"+width+"[: "+x);
        if(y < 0 || y >= depth)
            throw new UnityEngine.UnityException("Y out of bounds [0;"+depth+"[: "+y);
        int index = GetNodeIndex(x, y);
        return nodes[index];
    }
    public AreaNode GetNode(AreaNode.Coordinate coordinate) {
        int x = coordinate.x;
        int y = coordinate.y;
        return GetNode(x, y);
    }
    public int GetNodeIndex(int x, int y) {
        return x + width * y;
    }
    public bool IsValidNode(int x, int y) {
        if(x < LeftColoumn() || x > RightColoumn()) return false;
        if(y < BottomRow() || y > TopRow()) return false;
        return true;
    }
    /// <summary>
    /// Off-grid coordinates count as not in use, so callers can probe past the border without
    /// checking bounds first.
    /// </summary>
    public bool IsValidInUse(int x, int y) {
        if(!IsValidNode(x, y)) return false;
        var node = GetNode(x, y);
        bool inUse = node.type != AreaNode.NodeType.Unused;
        return inUse;
    }
    /// <summary>
    /// The height range is inclusive at both ends, and off-grid cells fail.
    /// </summary>
    public bool IsValidAtHeight(int x, int y, int minHeight, int maxHeight) {
        if(!IsValidNode(x, y)) return false;
        var node = GetNode(x, y);
        return node.height >= minHeight && node.height <= maxHeight;
    }
    public bool IsValidPath(int x, int y) {
        if(!IsValidNode(x, y)) return false;
        var node = GetNode(x, y);
        bool isPath = node.type == AreaNode.NodeType.Path;
        return isPath;
    }
    /// <summary>
    /// Builds a 4-bit mask of the orthogonal neighbours that are also Path, giving values 0 to 15,
    /// and a node that isn't Path yields 0. Example: path cells above and to the right give Top 4 |
    /// Right 2 = 6. Off-grid neighbours never set a bit.
    /// </summary>
    public int GetConnectionType(AreaNode node) {
        if(node.type != AreaNode.NodeType.Path) {
            return (int)ConnectionType.None;
        }
        int i=node.index, x=GetNodeX(i), y=GetNodeY(i);
        var type = ConnectionType.None;
        if(IsValidPath(x, y-1)) type |= ConnectionType.Bottom;
        if(IsValidPath(x, y+1)) type |= ConnectionType.Top;
        if(IsValidPath(x-1, y)) type |= ConnectionType.Left;
        if(IsValidPath(x+1, y)) type |= ConnectionType.Right;
        return (int)type;
    }
    /// <summary>
    /// Passing the full int range makes any on-grid cell count, whatever its height.
    /// </summary>
    public int GetCornerType(int x, int y) {
        return GetCornerType(x, y, int.MinValue, int.MaxValue);
    }
    public int GetCornerType(int x, int y, int height) {
        return GetCornerType(x, y, height, height);
    }
    /// <summary>
    /// Treats (x, y) as a corner point shared by cells (x-1, y-1), (x-1, y), (x, y) and (x, y-1),
    /// setting one bit for each of those cells that exists and has a height in range. x may run
    /// from 0 to width and y from 0 to depth. Example: point (0, 0) has only cell (0, 0) on the
    /// grid, so at most TopRight 4 is set.
    /// </summary>
    public int GetCornerType(int x, int y, int minHeight, int maxHeight) {
        var type = CornerType.Nothing;
        if( IsValidAtHeight(x-1, y-1, minHeight, maxHeight) )
            type |= CornerType.BottomLeft;
        if( IsValidAtHeight(x-1, y  , minHeight, maxHeight) )
            type |= CornerType.TopLeft;
        if( IsValidAtHeight(x  , y  , minHeight, maxHeight) )
            type |= CornerType.TopRight;
        if( IsValidAtHeight(x  , y-1, minHeight, maxHeight) )
            type |= CornerType.BottomRight;
        return (int)type;
    }


    /// <summary>
    /// Builds a fresh table on each call. Only the four concrete types are keys, so Unmodified or a
    /// combined mask makes the indexer throw KeyNotFoundException.
    /// </summary>
    public static Color GetNodeTypeColor(AreaNode.NodeType type) {
        var dict = new System.Collections.Generic.Dictionary<AreaNode.NodeType, Color>()
        {
            {AreaNode.NodeType.Unused,  new Color(1, 0, 0,    0.5f)},
            {AreaNode.NodeType.Path,    new Color(0, 1, 0,    0.5f)},
            {AreaNode.NodeType.Blocked, new Color(0, 0, 1,    0.5f)},
            {AreaNode.NodeType.Open,    new Color(1, 1, 1,    0.5f)},
        };
        return dict[type];
    }


    /// <summary>
    /// Draws each node, plus a stub a quarter of the way toward each listed neighbour, so every
    /// link shows from its own end and a two-way link appears as two separate stubs.
    /// </summary>
    protected void OnDrawGizmosSelected() {
        if(nodes == null) return;
        foreach(var node in nodes) {
            DrawNodeGizmos(node.index, node.type, node.height);
            var nodePos = GetNodePosition(node.index);
            foreach(var otherIndex in node.neighbours) {
                var otherPos = GetNodePosition(otherIndex);
                Gizmos.DrawLine(nodePos, Vector3.Lerp(nodePos, otherPos, 0.25f));
            }
        }
    }
    /// <summary>
    /// Draws a half-size box whose height scales with nodeHeight while its bottom stays at one
    /// level. Example: height 1 gives local size (0.5, 0.5, 0.5) centred on the node with its
    /// bottom at -0.25, and height 3 gives a size y of 1.5 raised by 0.5, with its bottom still at
    /// -0.25. Negative heights draw like 0, as a flat box at -0.25.
    /// </summary>
    public void DrawNodeGizmos(int nodeIndex, AreaNode.NodeType nodeType, int nodeHeight) {
        var pos = GetNodePosition(nodeIndex);
        Gizmos.color = GetNodeTypeColor(nodeType);

        int height = Mathf.Max(0, nodeHeight);
        var cube = new Vector3(1, 1 * height, 1);
        var size = transform.TransformVector(0.5f * cube);
        var extra = new Vector3(0, (height - 1) / 2f, 0);
        var extraSize = transform.TransformVector(0.5f * extra);
        var raisedPos = pos + extraSize;
        Gizmos.DrawWireCube(raisedPos, size);
        Gizmos.DrawCube(raisedPos, size);
    }

    /// <summary>
    /// Per-side margins, in cells, used by IsInside.
    /// </summary>
    [System.Serializable] public struct Padding {
        public int left;
        public int right;
        public int top;
        public int bottom;
    }

    /// <summary>
    /// These bits match the mask GetConnectionType returns, which AreaPathPopulator uses as an
    /// index into its 16-entry prefab array.
    /// </summary>
    [System.Flags] public enum ConnectionType {
        None   = 0,
        Left   = (1 << 0),
        Right  = (1 << 1),
        Top    = (1 << 2),
        Bottom = (1 << 3) };

    [System.Flags] public enum CornerType {
        Nothing     = 0,
        BottomLeft  = (1 << 0),
        TopLeft     = (1 << 1),
        TopRight    = (1 << 2),
        BottomRight = (1 << 3) };
}

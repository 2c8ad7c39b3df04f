/* AreaNode */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class AreaNode {
    public int index;
    public NodeType type;
    public int height;
    /// <summary>
    /// Indices into AreaGrid.nodes, filled by AssignNeighbours.
    /// </summary>
    public List<int> neighbours;
    public List<Requirement> requirements;

    public AreaNode(int index) {
        this.index = index;
        this.type = NodeType.Unused;
        this.height = 0;
        this.neighbours = new List<int>();
        this.requirements = new List<Requirement>();
    }
    /// <summary>
    /// Copies only the list references, so the copy and its source share the same neighbours and
    /// requirements lists. VisitNode uses such copies as snapshots of type and height.
    /// </summary>
    public AreaNode(AreaNode source) {
        this.index = source.index;
        this.type = source.type;
        this.height = source.height;
        this.neighbours = source.neighbours;
        this.requirements = source.requirements;
    }

    /// <summary>
    /// Overwrites this instance in place rather than replacing it, so references held in
    /// AreaGrid.nodes and in path lists keep pointing at the restored node.
    /// </summary>
    public void Become(AreaNode source) {
        this.index = source.index;
        this.type = source.type;
        this.height = source.height;
        this.neighbours = source.neighbours;
        this.requirements = source.requirements;
    }



    [System.Serializable]
    public class Coordinate {
        public int x, y;
        public Coordinate(int x, int y) {
            this.x = x;
            this.y = y;
        }
        /// <summary>
        /// Direction 0 keeps the vector, 1 maps (x, y) to (y, -x), 2 negates it and 3 maps it to
        /// (-y, x), which are quarter turns. Any other direction throws IndexOutOfRangeException.
        /// Example: (2, 1) with direction 1 becomes (1, -2).
        /// </summary>
        public Coordinate Rotate(int direction) {
            int[] xRotate = new int[] { x, y, -x, -y };
            int[] yRotate = new int[] { y, -x, -y, x };
            int rx = xRotate[direction];
            int ry = yRotate[direction];
            return new Coordinate(rx, ry);
        }
        public Coordinate Offset(int x, int y) {
            return new Coordinate(this.x + x, this.y + y);
        }
        /// <summary>
        /// Rotates first, then adds the offset. Example: (2, 1) with direction 1 and offset (5, 5)
        /// gives (6, 3).
        /// </summary>
        public Coordinate Offset(int x, int y, int direction) {
            return Rotate(direction).Offset(x, y);
        }
        public override string ToString() {
            return "Coordinate(" + "" + x + "," + y + ")";
        }
    }

    [System.Serializable]
    public class Requirement {
        public Coordinate offset;
        public int maxHeight;
        public bool requireValid = false;
        public bool allowOpen = false;
        public bool allowUnused = false;
        public bool allowPath = false;
        public bool allowBlocked = false;
        /// <summary>
        /// Combines the allow flags into one NodeType mask, where 0 means no type restriction.
        /// </summary>
        public NodeType types {
            get {
                NodeType t = 0;
                if(allowOpen)       t |= NodeType.Open;
                if(allowPath)       t |= NodeType.Path;
                if(allowBlocked)    t |= NodeType.Blocked;
                if(allowUnused)     t |= NodeType.Unused;
                return t;
            }
        }
        /// <summary>
        /// Passes when the node type intersects the mask, or no mask is set, and when its height is
        /// at most maxHeight. A negative maxHeight disables the height check.
        /// </summary>
        public bool IsValidNode(AreaNode node) {
            if(types != 0) {
                bool valid = (node.type & types) != 0;
                if(!valid) return false;
            }
            if(maxHeight >= 0) {
                bool valid = node.height <= maxHeight;
                if(!valid) return false;
            }
            return true;
        }
        /// <summary>
        /// Checks only what the modification would set: an Unmodified type or a negative height
        /// skips that test, because the node keeps its current value there.
        /// </summary>
        public bool IsValidModification(Modification mod) {
            bool hasTypes = types != 0;
            bool modHasType = mod.type != NodeType.Unmodified;
            if(hasTypes && modHasType) {
                bool valid = (mod.type & types) != 0;
                if(!valid) return false;
            }
            bool modHasHeight = mod.height >= 0;
            bool hasMaxHeight = maxHeight >= 0;
            if(modHasHeight && hasMaxHeight) {
                bool valid = mod.height <= maxHeight;
                if(!valid) return false;
            }
            return true;
        }
    }

    /// <summary>
    /// Type Unmodified and a negative height are sentinels meaning leave as is wherever
    /// modifications are applied.
    /// </summary>
    [System.Serializable] public struct Modification {
        public Coordinate offset;
        public int          height;
        public NodeType     type;
    }

    /// <summary>
    /// Single-bit flags so requirements can combine several types in one mask; 0 (Unmodified)
    /// means unset.
    /// </summary>
    [System.Flags]
    public enum NodeType {
        Unmodified = 0,
        Unused    = (1<<0),
        Path      = (1<<1),
        Blocked   = (1<<2),
        Open      = (1<<3),
    }
}

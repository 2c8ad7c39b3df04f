// Stand-in for AstarPath of the A* Pathfinding Project (outside library, not available here): one grid graph set by
// plain fields (centre, width by depth nodes of nodeSize on the XZ plane, at the centre's height). Scan marks a node
// unwalkable when a capsule standing on its centre (collisionDiameter * nodeSize wide, collisionHeight tall) touches
// a collider in obstacleMask. Each Update answers the path requests of earlier frames: A* over the walkable nodes
// (eight neighbours, no corner cutting), from the walkable node nearest the start to the node nearest the end that
// the start can reach, then the Seeker's callback.
using System.Collections.Generic;
using Pathfinding;
using UnityEngine;

public class AstarPath : MonoBehaviour {
  public static AstarPath active;

  public Vector3 center;
  public int width = 100, depth = 100;
  public float nodeSize = 1f;
  public LayerMask obstacleMask;
  public float collisionDiameter = 1f;
  public float collisionHeight = 2f;

  internal readonly List<Path> queue = new List<Path>();
  bool[] walkable;
  int[] area;

  void Awake() { active = this; }

  void OnDestroy() { if (active == this) active = null; }

  public void Scan() {
    int count = width * depth;
    walkable = new bool[count];
    area = new int[count];
    float radius = collisionDiameter * nodeSize * 0.5f;
    for (int i = 0; i < count; i++) {
      Vector3 p = Position(i);
      walkable[i] = !Physics.CheckCapsule(p, p + Vector3.up * collisionHeight, radius, obstacleMask);
    }
    // Areas: nodes joined by walkable neighbours share a number (diagonal steps need both sides free, so the
    // four straight neighbours decide it).
    int areas = 0;
    var open = new Stack<int>();
    for (int i = 0; i < count; i++) {
      if (!walkable[i] || area[i] != 0) continue;
      area[i] = ++areas;
      open.Push(i);
      while (open.Count > 0) {
        int n = open.Pop();
        foreach (int m in Neighbours(n, false)) {
          if (area[m] == 0) { area[m] = areas; open.Push(m); }
        }
      }
    }
  }

  void Update() {
    foreach (var path in queue.ToArray()) {
      if (path.frame >= Time.frameCount) continue;
      queue.Remove(path);
      if (path.seeker == null || path.seeker.pending != path) continue;
      Compute(path);
      path.seeker.pending = null;
      path.callback?.Invoke(path);
    }
  }

  Vector3 Position(int i) {
    return center + new Vector3((i % width + 0.5f - width * 0.5f) * nodeSize, 0f, (i / width + 0.5f - depth * 0.5f) * nodeSize);
  }

  IEnumerable<int> Neighbours(int n, bool diagonals) {
    int x = n % width, z = n / width;
    bool l = x > 0 && walkable[n - 1], r = x < width - 1 && walkable[n + 1];
    bool d = z > 0 && walkable[n - width], u = z < depth - 1 && walkable[n + width];
    if (l) yield return n - 1;
    if (r) yield return n + 1;
    if (d) yield return n - width;
    if (u) yield return n + width;
    if (!diagonals) yield break;
    if (l && d && walkable[n - width - 1]) yield return n - width - 1;
    if (r && d && walkable[n - width + 1]) yield return n - width + 1;
    if (l && u && walkable[n + width - 1]) yield return n + width - 1;
    if (r && u && walkable[n + width + 1]) yield return n + width + 1;
  }

  /// The walkable node nearest to the point (in the given area unless it is 0), or -1.
  int Nearest(Vector3 point, int inArea) {
    // The node whose square holds the point is the nearest one.
    Vector3 local = (point - center) / nodeSize;
    int x = Mathf.FloorToInt(local.x + width * 0.5f), z = Mathf.FloorToInt(local.z + depth * 0.5f);
    int cell = z * width + x;
    if (x >= 0 && x < width && z >= 0 && z < depth && walkable[cell] && (inArea == 0 || area[cell] == inArea)) return cell;
    int best = -1;
    float bestDistance = float.MaxValue;
    for (int i = 0; i < walkable.Length; i++) {
      if (!walkable[i] || (inArea != 0 && area[i] != inArea)) continue;
      Vector3 delta = Position(i) - point;
      float distance = delta.x * delta.x + delta.z * delta.z;
      if (distance < bestDistance) { bestDistance = distance; best = i; }
    }
    return best;
  }

  Vector3 ClosestOnNode(int n, Vector3 point) {
    Vector3 c = Position(n);
    float h = nodeSize * 0.5f;
    return new Vector3(Mathf.Clamp(point.x, c.x - h, c.x + h), point.y, Mathf.Clamp(point.z, c.z - h, c.z + h));
  }

  void Compute(Path path) {
    int start = walkable == null ? -1 : Nearest(path.start, 0);
    if (start < 0) { path.Fail("Couldn't find a node close to the start point"); return; }
    int end = Nearest(path.end, area[start]);
    var cost = new float[walkable.Length];
    var parent = new int[walkable.Length];
    var closed = new bool[walkable.Length];
    for (int i = 0; i < cost.Length; i++) cost[i] = float.MaxValue;
    var open = new PriorityQueue<int, float>();
    Vector3 goal = Position(end);
    cost[start] = 0f;
    parent[start] = -1;
    open.Enqueue(start, Vector3.Distance(Position(start), goal));
    while (open.Count > 0) {
      int n = open.Dequeue();
      if (n == end) break;
      if (closed[n]) continue;
      closed[n] = true;
      foreach (int m in Neighbours(n, true)) {
        float g = cost[n] + Vector3.Distance(Position(n), Position(m));
        if (closed[m] || g >= cost[m]) continue;
        cost[m] = g;
        parent[m] = n;
        open.Enqueue(m, g + Vector3.Distance(Position(m), goal));
      }
    }
    var nodes = new List<Vector3>();
    for (int n = end; n >= 0; n = parent[n]) nodes.Add(Position(n));
    nodes.Reverse();
    nodes[0] = ClosestOnNode(start, path.start);
    if (nodes.Count == 1) nodes.Add(nodes[0]);
    nodes[nodes.Count - 1] = ClosestOnNode(end, path.end);
    path.vectorPath = nodes;
  }
}

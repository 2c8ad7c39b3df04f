// Stand-in for Pathfinding.Seeker of the A* Pathfinding Project (outside library, not available here): hands path
// requests to AstarPath.active, which answers them on a later frame through the given callback. A new request
// replaces one still pending, whose callback then never comes.
using UnityEngine;

namespace Pathfinding {
  public class Seeker : MonoBehaviour {
    internal Path pending;

    public bool IsDone() { return pending == null; }

    public Path StartPath(Vector3 start, Vector3 end, OnPathDelegate callback = null) {
      var path = new Path { start = start, end = end, callback = callback, seeker = this, frame = Time.frameCount };
      if (pending != null) pending.Fail("Canceled path because a new one was requested");
      if (AstarPath.active == null) {
        Debug.LogError("There is no AstarPath object in the scene");
        path.Fail("There is no AstarPath object in the scene");
        pending = null;
        return path;
      }
      pending = path;
      AstarPath.active.queue.Add(path);
      return path;
    }
  }
}

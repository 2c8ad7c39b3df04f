// Stand-in for Pathfinding.Path and Pathfinding.OnPathDelegate of the A* Pathfinding Project (outside library, not
// available here): one path request from a start to an end point; once computed, vectorPath holds the way points
// (the exact start, the centres of the grid nodes between, the exact end), or error and errorLog say why it failed.
using System.Collections.Generic;
using UnityEngine;

namespace Pathfinding {
  public delegate void OnPathDelegate(Path p);

  public class Path {
    public List<Vector3> vectorPath = new List<Vector3>();
    public bool error { get; private set; }
    public string errorLog { get; private set; } = "";

    internal Vector3 start, end;
    internal OnPathDelegate callback;
    internal Seeker seeker;
    internal int frame;

    internal void Fail(string message) {
      error = true;
      errorLog += message;
    }
  }
}

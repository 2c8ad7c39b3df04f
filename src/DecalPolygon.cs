using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds a convex polygon that starts as a triangle and is clipped one plane at a time. Two lists
/// are swapped between passes, so clipping reuses their storage.
/// </summary>
public class DecalPolygon
{
	private List<Vector3> vertices1;
	private List<Vector3> vertices2;

	public DecalPolygon ()
	{
		vertices1 = new List<Vector3> (9);
		vertices2 = new List<Vector3> (9);
	}

	public void Initialize (Vector3 v1, Vector3 v2, Vector3 v3)
	{
		vertices1.Clear ();
		vertices2.Clear ();
		vertices1.Add (v1);
		vertices1.Add (v2);
		vertices1.Add (v3);
	}

	public bool Clip (Plane plane)
	{
		// Each plane adds at most one vertex to a convex polygon, so a triangle clipped by six
		// planes reaches 9. Any more vertices would overrun this array.
		bool[] isInside = new bool[9]; //only relevant for at most 8 + 1 vertices
		int insideCount = 0;

		//determine vertices inside and outside the plane
		for (int i = 0; i < vertices1.Count; i++) {
			// GetSide is true on the normal's side, so "inside" means behind the plane.
			isInside [i] = !plane.GetSide (vertices1 [i]);
			if (isInside [i])
				insideCount++;
		}

		//polygon lies entirely outside the plane
		if (insideCount == 0)
			return false;

		//no clamping necessary
		if (insideCount == vertices1.Count)
			return true;

		vertices2.Clear ();

		for (int i = 0; i < vertices1.Count; i++) {
			//this vertex should stay in the polygon after clamping
			if (isInside [i])
				vertices2.Add (vertices1 [i]);

			int nextIndex = (i + 1) % vertices1.Count;

			//clamping needed here
			if (isInside [i] != isInside [nextIndex]) {
				Vector3 a = vertices1 [nextIndex];
				Vector3 b = vertices1 [i];
				// This edge crosses the plane, so the ray from one end toward the other meets it
				// between the two vertices.
				Vector3 point = LineCast (plane, a, b);
				vertices2.Add (point);
			}
		}

		//swap vertices1 and vertices2 efficiently
		List<Vector3> temp = vertices1;
		// After the swap vertices2 holds stale points, which the next clip clears before use.
		vertices1 = vertices2;
		vertices2 = temp;

		return true;
	}

	public List<Vector3> GetVertices ()
	{
		return vertices1;
	}

	private static Vector3 LineCast (Plane plane, Vector3 a, Vector3 b)
	{
		float dir;
		Ray ray = new Ray (a, b - a);
		plane.Raycast (ray, out dir);
		return ray.GetPoint (dir);
	}
}

using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds a convex polygon that starts as a triangle and is clipped one plane at a time. Two lists
/// are swapped between passes, so clipping reuses their storage.
/// </summary>
public class DecalPolygon
{
	private List<Vector3> vertices;
	private List<Vector3> nextVertices;

	public DecalPolygon ()
	{
		vertices = new List<Vector3> (9);
		nextVertices = new List<Vector3> (9);
	}

	public void Initialize (Vector3 v1, Vector3 v2, Vector3 v3)
	{
		vertices.Clear ();
		nextVertices.Clear ();
		vertices.Add (v1);
		vertices.Add (v2);
		vertices.Add (v3);
	}

	public bool Clip (Plane plane)
	{
		// Each plane adds at most one vertex to a convex polygon, so a triangle clipped by six
		// planes reaches 9. Any more vertices would overrun this array.
		bool[] isInside = new bool[9]; //only relevant for at most 8 + 1 vertices
		int insideCount = 0;

		//determine vertices inside and outside the plane
		for (int i = 0; i < vertices.Count; i++) {
			// GetSide is true on the normal's side, so "inside" means behind the plane.
			isInside [i] = !plane.GetSide (vertices [i]);
			if (isInside [i])
				insideCount++;
		}

		//polygon lies entirely outside the plane
		if (insideCount == 0)
			return false;

		//no clamping necessary
		if (insideCount == vertices.Count)
			return true;

		nextVertices.Clear ();

		for (int i = 0; i < vertices.Count; i++) {
			//this vertex should stay in the polygon after clamping
			if (isInside [i])
				nextVertices.Add (vertices [i]);

			int nextIndex = (i + 1) % vertices.Count;

			//clamping needed here
			if (isInside [i] != isInside [nextIndex]) {
				Vector3 a = vertices [nextIndex];
				Vector3 b = vertices [i];
				// This edge crosses the plane, so the ray from one end toward the other meets it
				// between the two vertices.
				Vector3 point = LineCast (plane, a, b);
				nextVertices.Add (point);
			}
		}

		//swap vertices and nextVertices efficiently
		List<Vector3> temp = vertices;
		// After the swap nextVertices holds stale points, which the next clip clears before use.
		vertices = nextVertices;
		nextVertices = temp;

		return true;
	}

	public List<Vector3> GetVertices ()
	{
		return vertices;
	}

	private static Vector3 LineCast (Plane plane, Vector3 a, Vector3 b)
	{
		float distance;
		Ray ray = new Ray (a, b - a);
		plane.Raycast (ray, out distance);
		return ray.GetPoint (distance);
	}
}

using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A box projector: Render cuts the triangles of the affected meshes that face it down to its unit
/// box (the transform's scale sets its size, and it projects along its forward axis) and shows them
/// as its own mesh, mapped over the box. It stays disabled until rendered.
/// </summary>
public class Decal : MonoBehaviour
{
	public struct AffectedMeshInfo
	{
		public int triangles;
	}

	/// <summary>
	/// Lift towards the projector, in box units, so the decal is not hidden inside the surface.
	/// </summary>
	public float offset = 0.005f;

	public List<Renderer> affectedObjects = new List<Renderer> ();
	public List<AffectedMeshInfo> affectedMeshInfo = new List<AffectedMeshInfo> ();

	private static readonly Plane[] boxPlanes = {
		new Plane (Vector3.right, Vector3.right * 0.5f),
		new Plane (Vector3.left, Vector3.left * 0.5f),
		new Plane (Vector3.up, Vector3.up * 0.5f),
		new Plane (Vector3.down, Vector3.down * 0.5f),
		new Plane (Vector3.forward, Vector3.forward * 0.5f),
		new Plane (Vector3.back, Vector3.back * 0.5f)
	};

	/// <summary>
	/// The world box this decal would cover if placed at position and rotation, with its own scale
	/// multiplied by scale.
	/// </summary>
	public Bounds GetBounds (Vector3 position, Quaternion rotation, Vector3 scale)
	{
		Matrix4x4 box = Matrix4x4.TRS (position, rotation, Vector3.Scale (transform.localScale, scale));
		Bounds bounds = new Bounds (position, Vector3.zero);
		for (int i = 0; i < 8; i++) {
			Vector3 corner = new Vector3 ((i & 1) - 0.5f, ((i >> 1) & 1) - 0.5f, ((i >> 2) & 1) - 0.5f);
			bounds.Encapsulate (box.MultiplyPoint3x4 (corner));
		}
		return bounds;
	}

	/// <summary>
	/// With requireOverlap only the renderers whose bounds overlap this decal's box are kept;
	/// otherwise all of them are, and clipping leaves out what lies outside.
	/// </summary>
	public void SetAffectedObjectsFiltered (List<Renderer> renderers, bool requireOverlap)
	{
		Bounds bounds = GetBounds (transform.position, transform.rotation, Vector3.one);
		affectedObjects = new List<Renderer> ();
		foreach (Renderer renderer in renderers) {
			if (renderer == null)
				continue;
			if (!requireOverlap || renderer.bounds.Intersects (bounds))
				affectedObjects.Add (renderer);
		}
	}

	public void Render ()
	{
		var vertices = new List<Vector3> ();
		var uvs = new List<Vector2> ();
		var triangles = new List<int> ();
		var polygon = new DecalPolygon ();
		affectedMeshInfo = new List<AffectedMeshInfo> ();

		foreach (Renderer renderer in affectedObjects) {
			if (renderer == null)
				continue;
			MeshFilter filter = renderer.GetComponent<MeshFilter> ();
			Mesh mesh = filter == null ? null : filter.sharedMesh;
			if (mesh == null)
				continue;

			Matrix4x4 toDecal = transform.worldToLocalMatrix * renderer.transform.localToWorldMatrix;
			Vector3[] meshVertices = mesh.vertices;
			int[] meshTriangles = mesh.triangles;
			for (int t = 0; t + 2 < meshTriangles.Length; t += 3) {
				Vector3 a = toDecal.MultiplyPoint3x4 (meshVertices [meshTriangles [t]]);
				Vector3 b = toDecal.MultiplyPoint3x4 (meshVertices [meshTriangles [t + 1]]);
				Vector3 c = toDecal.MultiplyPoint3x4 (meshVertices [meshTriangles [t + 2]]);
				// Only faces turned towards the projector (normal against forward) take the decal.
				if (Vector3.Cross (b - a, c - a).z >= 0f)
					continue;
				polygon.Initialize (a, b, c);
				if (ClipToBox (polygon))
					AddPolygon (polygon.GetVertices (), vertices, uvs, triangles);
			}
			affectedMeshInfo.Add (new AffectedMeshInfo { triangles = meshTriangles.Length / 3 });
		}

		Mesh decalMesh = new Mesh ();
		decalMesh.SetVertices (vertices);
		decalMesh.SetUVs (0, uvs);
		decalMesh.SetTriangles (triangles, 0);
		decalMesh.RecalculateNormals ();
		GetComponent<MeshFilter> ().sharedMesh = decalMesh;
		enabled = true;
	}

	private static bool ClipToBox (DecalPolygon polygon)
	{
		foreach (Plane plane in boxPlanes) {
			if (!polygon.Clip (plane))
				return false;
		}
		return true;
	}

	/// <summary>
	/// A convex polygon becomes a fan of triangles; box x and y become the texture coordinates.
	/// </summary>
	private void AddPolygon (List<Vector3> polygon, List<Vector3> vertices, List<Vector2> uvs, List<int> triangles)
	{
		int first = vertices.Count;
		foreach (Vector3 vertex in polygon) {
			vertices.Add (vertex + Vector3.back * offset);
			uvs.Add (new Vector2 (vertex.x + 0.5f, vertex.y + 0.5f));
		}
		for (int i = 1; i + 1 < polygon.Count; i++) {
			triangles.Add (first);
			triangles.Add (first + i);
			triangles.Add (first + i + 1);
		}
	}
}

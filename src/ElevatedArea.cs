using UnityEngine;

/// <summary>
/// Holds the terrain at this object's height around it: flat within innerRadius, blending back to
/// the natural ground at outerRadius.
/// </summary>
public class ElevatedArea : MonoBehaviour {

	public float innerRadius = 2f;
	public float outerRadius = 4f;
	public bool inside;

	public void AddToLevelTerrain() {
		TerrainGenerator terrain = Level.current.GetTerrain(inside);
		if (terrain == null) {
			return;
		}

		Vector3 position = transform.position;
		var area = new TerrainGenerator.ControlledArea();
		area.height = position.y;
		area.innerRadius = innerRadius;
		area.outerRadius = outerRadius;
		area.origin = new Vector2(position.x, position.z);
		terrain.controllers.Add(area);
	}
}

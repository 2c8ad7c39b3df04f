using UnityEngine;

/// <summary>
/// The user's marker on the world map. Travelling moves it along the path's nodes from one area
/// to the next, then tells the map the animation has completed.
/// </summary>
public class UserIcon : MonoBehaviour
{
	public WorldMap map;
	public NemesisIcon nemesisIcon;
	public Animator iconAnimator;
	public float travelSpeed = 200f;

	private Vector3[] waypoints;
	private int nextWaypoint;

	public void MoveTo(Vector3 position)
	{
		transform.position = position;
	}

	public void StartTravelAnimation(AreaButton from, AreaButton to, TravelPath path)
	{
		var points = new System.Collections.Generic.List<Vector3>();
		points.Add(from.transform.position);
		if (path != null)
		{
			foreach (TravelNode node in path.nodes) points.Add(node.transform.position);
		}
		points.Add(to.transform.position);
		waypoints = points.ToArray();
		nextWaypoint = 1;
		MoveTo(waypoints[0]);
	}

	protected void Update()
	{
		if (waypoints == null) return;

		// Menus pause the game, so the icon moves on unscaled time.
		Vector3 target = waypoints[nextWaypoint];
		Vector3 position = Vector3.MoveTowards(transform.position, target, travelSpeed * Time.unscaledDeltaTime);
		transform.position = position;
		// Compared before it goes through the parents, whose rounding could keep it from ever matching.
		if (position != target) return;

		if (++nextWaypoint < waypoints.Length) return;
		waypoints = null;
		map.CompletedTravelAnimation();
	}
}

using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Owns the enter/exit state machine: a transition flag is set before the fade-out and cleared only
/// in the fade-in callback, so no second transition can start in between.
/// </summary>
public class BuildingController : MonoBehaviour
{
	public Level level;
	private int buildingIndex;

	private Building occupiedBuilding;

	private bool enteringBuilding;
	private bool exitingBuilding;

	// Offset for entering and exiting a building
	public Vector3 InteriorOffset = Vector3.down * 100.0f;

	// Entrances
	public float erosionOpenOffset		= -1.0f;
	public float erosionJammedOffset	= 2.0f;
	public float erosionInnerRadius	= 8.0f;
	public float erosionOuterRadius	= 12.0f;

	// Fading parameters
	public float fadeDuration = 0.25f;

	// List of buildings
	private List<Building> buildings = new List<Building>();
	private List<Entrance> entrances = new List<Entrance>();

	public float uncoverAllPriority = 1000.0f;
	public float facingCameraPriority = 100.0f;

	public void AddBuilding(Building building)
	{
		buildings.Add(building);
	}

	public void AddEntrance(Entrance entrance)
	{
		entrances.Add(entrance);
	}

	public int GetNextBuildingIndex()
	{
		// Post-increment: the first call returns 0, the second 1, and so on.
		return buildingIndex++;
	}

	/// <summary>
	/// Entrances up to maxOpenEntrances in sorted order are dug open; the rest are buried. With
	/// maxOpenEntrances of zero or less all are buried.
	/// </summary>
	public void SetupEntrances(int maxOpenEntrances)
	{
		Debug.Log("Setting up entrances: " + entrances.Count, this);

		Level level = Level.current;

		List<KeyValuePair<Entrance, float>> entranceHeights = new List<KeyValuePair<Entrance, float>>();

		// First pass: determine the expected height above/below each entrance.
		// This is an initial estimate, and we will refine these numbers before applying.
		foreach (Entrance entrance in entrances)
		{
			Vector3 position = entrance.erosionReference.position;
			// Terrain height sampled at the entrance's x/z, before any controlled areas from this
			// pass are added.
			float height = level.exteriorTerrain.CurveHeight(position.x, position.z);

			entranceHeights.Add(new KeyValuePair<Entrance, float>(entrance, height));
		}

		// Sort the entrances by height
		entranceHeights.Sort(	(KeyValuePair<Entrance, float> fst, KeyValuePair<Entrance, float> snd) =>
								{
									float fstHeight = fst.Value;
									float sndHeight = snd.Value;

									Building fstBuilding = fst.Key.GetBuilding();
									Building sndBuilding = snd.Key.GetBuilding();

									// Move buildings selected for the full-open effect to the front
									if (fstBuilding.uncoverAllEntrances) fstHeight -= uncoverAllPriority;
									if (sndBuilding.uncoverAllEntrances) sndHeight -= uncoverAllPriority;

									// Move buildings which face the camera to the front
									if (IsFacingCamera(fstBuilding))	fstHeight -= facingCameraPriority;
									// Both priorities stack: an uncover-all building facing the
									// camera is offset by 1100 with the defaults.
									if (IsFacingCamera(sndBuilding))	sndHeight -= facingCameraPriority;

									return fstHeight.CompareTo(sndHeight);
								}
						);

		// Second pass: apply erosion and set the doorway state to either open or jammed.
		// Now we have accurate height information, and the entrances are sorted.
		for (int i = 0; i < entrances.Count; ++i)
		{
			KeyValuePair<Entrance, float> tuple = entranceHeights[i];
			Entrance entrance = tuple.Key;
			float height = tuple.Value;

			// Index i counts in sorted order, so with maxOpenEntrances 3 the entries at positions
			// 0, 1 and 2 stay open.
			bool jammed = i >= maxOpenEntrances;

			if (jammed)	CoverEntrance(entrance, height);
			else		UncoverEntrance(entrance, height);
		}

		foreach (Building building in buildings)
		{
			building.CheckAccessibility();
		}
	}

	private bool IsFacingCamera(Building building)
	{
		Vector3 cameraForward = Camera.main.transform.forward;

		// Compute the vector pointing away from the building door
		Quaternion rotation					= building.transform.rotation;
		// The building's local +X is taken as the direction pointing away from its door.
		Vector3 buildingReferenceForward	= rotation * Vector3.right;

		// Check whether the camera faces towards the building
		float dot = Vector3.Dot(cameraForward, buildingReferenceForward);
		// A negative dot means the camera looks against that direction, that is toward the door
		// side.
		return dot < 0.0f;
	}

	private void CoverEntrance(Entrance entrance, float height)
	{
		// We can't totally close the door, so we move the dirt only on one side of the door
		Vector3 position	= entrance.erosionReference.position;
		float offset		= erosionJammedOffset;
		// Never lowers the terrain: earth is raised to at least the reference height plus
		// erosionJammedOffset, which is 2 units by default.
		float actualHeight	= Mathf.Max(position.y + offset, height);

		// Erode
		Erode(position, actualHeight);

		// We jam the door
		entrance.doorway.SetJamStatus(true);
		// Both branches disable the doorway; Entrance.Start warns if it is still enabled and then
		// evaluates it.
		entrance.doorway.enabled = false;
	}

	private void UncoverEntrance(Entrance entrance, float height)
	{
		// Establish entrance
		Vector3 position	= entrance.erosionReference.position;
		float offset		= erosionOpenOffset;
		// Never raises the terrain: the ground is cut to at most the reference height plus
		// erosionOpenOffset, which is 1 unit below it by default.
		float actualHeight	= Mathf.Min(position.y + offset, height);

		// Remove stuff from the entrance
		Erode(position, actualHeight);

		// Open doorways
		entrance.doorway.SetJamStatus(false);
		entrance.doorway.enabled = false;
	}

	private void Erode(Vector3 position, float height)
	{
		TerrainGenerator.ControlledArea area = new TerrainGenerator.ControlledArea();

		area.height			= height;
		area.innerRadius	= erosionInnerRadius;
		area.outerRadius	= erosionOuterRadius;
		area.origin			= new Vector2(position.x, position.z);

		// Only queues a controlled area on the exterior terrain; the height change takes effect
		// when that terrain processes its controllers.
		level.exteriorTerrain.controllers.Add(area);
	}

	public bool IsEnteringBuilding()
	{
		return enteringBuilding;
	}

	public bool IsExitingBuilding()
	{
		return exitingBuilding;
	}

	public bool CanEnterBuilding()
	{
		return !enteringBuilding && !exitingBuilding;
	}

	public bool CanExitBuilding()
	{
		return !enteringBuilding && !exitingBuilding;
	}

	public void EnterBuilding(Building building, Transform[] teleportRefs)
	{
		Debug.Log("Enter building");

		// Begin entering process
		enteringBuilding = true;
		
		FadeOut(delegate () {
			EnterBuildingNow(building, true, true, teleportRefs);
		});
	}

	public void EnterBuildingNow(Building building, bool fade, bool offset, Transform[] teleportRefs)
	{
		Debug.Log("Entering building now");

		UserPlayer[] users = level.users;

		// Move refs
		if (offset)
		{
			// Interior space sits InteriorOffset away from the exterior, 100 units down by
			// default; ExitBuildingNow subtracts the same amount, so the two calls must stay
			// paired.
			level.playerRoot.position += InteriorOffset;

			for (int i = 0; i < users.Length; ++i)
			{
				// teleportRefs is indexed per user, so it needs at least as many entries as
				// level.users; null entries leave that user in place.
				if (teleportRefs != null && teleportRefs[i] != null) users[i].MoveTo(teleportRefs[i]);
			}

			// Set start position to current position
			foreach (var user in users)
			{
				// Must follow MoveTo so the stored start position is the post-teleport one.
				user.UpdateStartPosition();
			}

			// Move view root
			if (level.offsetMapController)	level.mapController.transform.position += InteriorOffset;
		}
		
		// Set before UpdateInsideState, which reads occupiedBuilding to decide which building
		// shows its interior.
		occupiedBuilding = building;

		// Align terrain
		if (level.interiorTerrain != null)	level.interiorTerrain.BlendMaterials();

		UpdateInsideState();

		// Offset aim origins
		foreach (UserPlayer user in users)
		{
			// Done on every call, even when offset is false, so aim origins shift although players
			// did not move.
			user.terrainAim.floorOrigin += InteriorOffset;
		}

		// With fade false the flag clears at once; callers passing false never go through
		// EnterBuilding, so enteringBuilding was never set by this path.
		if (!fade) CompleteBuildingEntering(building);
		else
		{
			FadeIn(delegate() {
				CompleteBuildingEntering(building);
			});
		}
	}

	private void FadeIn(FadeOverlay.Completed callback)
	{
		IngameUI.current.fadeOverlay.Fadein(fadeDuration, callback);
	}

	private void FadeOut(FadeOverlay.Completed callback)
	{
		IngameUI.current.fadeOverlay.Fadeout(Color.black, fadeDuration, callback);
	}

	private void CompleteBuildingEntering(Building building)
	{
		enteringBuilding = false;

		building.UpdateExterior(false);
	}

	public void ExitBuilding(Transform[] teleportRefs)
	{
		// Captured now because ExitBuildingNow runs later, inside the fade callback.
		Building building = occupiedBuilding;

		Debug.Log("Exit building!");

		// Start exit process
		exitingBuilding = true;

		FadeOut (delegate() {
			ExitBuildingNow(building, true, true, teleportRefs);
		});
	}

	private void CompleteBuildingExiting(Building building)
	{
		exitingBuilding = false;

		building.UpdateInterior(false);
	}

	public void ExitBuildingNow(Building building, bool fade, bool offset, Transform[] teleportRefs)
	{
		Debug.Log("Exiting building now");

		UserPlayer[] users = level.users;

		// Move root position and player position
		if (offset)
		{
			level.playerRoot.position -= InteriorOffset;

			for (int i = 0; i < users.Length; ++i)
			{
				if (teleportRefs != null && teleportRefs[i] != null) users[i].MoveTo(teleportRefs[i]);
			}

			// Set start position to the current position
			foreach (var user in users)
			{
				user.UpdateStartPosition();
			}

			// Move view root
			if (level.offsetMapController)	level.mapController.transform.position -= InteriorOffset;
		}

		// Cleared before UpdateInsideState so every building shows as not occupied.
		occupiedBuilding = null;

		// Align terrain
		if (level.exteriorTerrain != null)	level.exteriorTerrain.BlendMaterials();

		UpdateInsideState();

		// Offset aim origins
		foreach (UserPlayer user in users)
		{
			user.terrainAim.floorOrigin -= InteriorOffset;
		}

		if (!fade) CompleteBuildingExiting(building);
		else
		{
			FadeIn(delegate () {
				CompleteBuildingExiting(building);
			});
		}
	}

	public Building GetOccupiedBuilding()
	{
		return occupiedBuilding;
	}

	public bool IsOccupyingBuilding()
	{
		return occupiedBuilding != null;
	}

	public void Anchor(Transform transform)
	{
		if (IsOccupyingBuilding())
		{
			Building building = GetOccupiedBuilding();
			// Parents to the occupied building's main room only, never to an entrance room.
			transform.parent = building.room.interiorRoot;
		}
		else
		{
			transform.parent = level.outsideRoot;
		}
	}

	public void UpdateInsideState()
	{
		UpdateInsideState(IsOccupyingBuilding());
	}

	private void UpdateInsideState(bool inside)
	{
		Debug.Log("Update inside state: " + inside);

		// Update objects in the cycle
		foreach (GameObject insideObject in level.insideObjects)
		{
			insideObject.SetActive(inside);
		}

		foreach (GameObject outsideObject in level.outsideObjects)
		{
			outsideObject.SetActive(!inside);
		}

		foreach (Building building in buildings)
		{
			building.UpdateExterior(true);
			// Every building gets its exterior refreshed; only the occupied one gets the inside
			// state.
			building.UpdateInterior(building == occupiedBuilding);
		}
	}
}

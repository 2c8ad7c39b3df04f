/*
 * Registers each building with the level's BuildingController at Awake and builds its interior:
 * the main room plus one Entrance spawned per anchor. The rooms and doorways of those entrances
 * are gathered into shared lists. Room visibility updates from the controller are forwarded to
 * every gathered room. Accessibility objects switch on only once some entrance doorway is
 * unjammed. Door triggers call TryEnterBuilding or TryExitBuilding, which defer to the
 * controller's busy checks before it starts its fade and teleport.
 */
using UnityEngine;
using System.Collections.Generic;

public class Building : MonoBehaviour
{
	// Control
	public LayerMask userLayer;
	/// <summary>
	/// Entrance doorways are appended to whatever this list already holds, and every entry gets
	/// OnVisited on entry.
	/// </summary>
	public List<Doorway> doors = new List<Doorway>();

	public Room room;
	public Transform[] entranceAnchors;
	public Entrance entrancePrefab;
	public DoorTrigger[] doorTriggers;

	private int buildingIndex;
	private List<Room> rooms = new List<Room>();
	private List<Entrance> spawnedEntrances = new List<Entrance>();

	public bool uncoverAllEntrances;

	private bool accessible;
	public GameObject[] activeWhileAccessible;

	protected void Awake()
	{
		Level level = Level.current;
		BuildingController buildingControl = level.buildingControl;

		// Assign building index
		buildingIndex = buildingControl.GetNextBuildingIndex();

		buildingControl.AddBuilding(this);

		Initialize();
	}

	private void Initialize()
	{
		// Disable accessibility-dependent objects
		foreach (GameObject gameObject in activeWhileAccessible)
		{
			// These start hidden; CheckAccessibility turns them on later if an entrance is open.
			gameObject.SetActive(false);
		}

		// Add interior
		rooms.Add(room);

		// Spawn and initialize entrances
		foreach (Transform anchor in entranceAnchors)
		{
			Entrance entrance = SpawnEntrance(anchor);
			// The entrance's Awake already registered it with the controller during Instantiate,
			// so the building link its sorting relies on is set only here, afterwards.
			entrance.SetBuilding(this);
			rooms.Add(entrance.room);
			doors.Add(entrance.doorway);
			spawnedEntrances.Add(entrance);
		}

		ResetActive();
	}

	public void CheckAccessibility()
	{
		accessible = IsAccessible();

		// Set accessibility-dependent objects
		foreach (GameObject gameObject in activeWhileAccessible)
		{
			gameObject.SetActive(accessible);
		}
	}

	private bool IsAccessible()
	{
		foreach (Entrance entrance in spawnedEntrances)
		{
			// One unjammed doorway is enough; with no spawned entrances the building counts as
			// inaccessible.
			if (!entrance.doorway.IsJammed())	return true;
		}
		return false;
	}

	public int GetBuildingIndex()
	{
		return buildingIndex;
	}

	private Entrance SpawnEntrance(Transform anchor)
	{
		Entrance entrance = Instantiate(entrancePrefab);

		Transform entranceTransform = entrance.transform;
		entranceTransform.parent		= anchor;
		// A zeroed local transform puts the entrance exactly at its anchor's pose.
		entranceTransform.localPosition	= Vector3.zero;
		entranceTransform.localRotation	= Quaternion.identity;
		entranceTransform.localScale	= Vector3.one;

		return entrance;
	}

	public bool TryEnterBuilding(Transform[] teleportRefs)
	{
		Level level = Level.current;
		BuildingController buildingControl = level.buildingControl;

		// Cannot enter - bail
		if (!buildingControl.CanEnterBuilding())	return false;

		Debug.Log("Enter building", gameObject);

		// Enable the door triggers
		foreach (DoorTrigger trigger in doorTriggers)
		{
			// Every trigger is re-enabled here, including the calling one; DoorTrigger then
			// disables its own collider after this returns true, which leaves only the others
			// active.
			trigger.GetComponent<Collider>().enabled = true;
		}

		// Teleport between buildings as necessary
		buildingControl.EnterBuilding(this, teleportRefs);

		// Uncover entrances of interior doors (since we can now visit other buildings)
		foreach (Doorway doorway in doors)
		{
			doorway.OnVisited();
		}

		return true;
	}

	public bool TryExitBuilding(Transform[] teleportRefs)
	{
		Level level = Level.current;
		BuildingController buildingControl = level.buildingControl;

		// Cannot exit - bail
		if (!buildingControl.CanExitBuilding())	return false;

		Debug.Log("Exit building", gameObject);

		// Enable the other door trigger
		foreach (DoorTrigger trigger in doorTriggers)
		{
			trigger.GetComponent<Collider>().enabled = true;
		}

		// Teleport between buildings as necessary
		buildingControl.ExitBuilding(teleportRefs);

		return true;
	}

	public void ResetActive()
	{
		// Disable/Enable the rooms accordingly
		foreach (Room room in rooms)
		{
			room.ResetActive();
		}
	}

	public void UpdateInterior(bool inside)
	{
		// Entrance rooms are in this list too, so the controller's inside and outside updates
		// reach them as well.
		foreach (Room room in rooms)
		{
			room.UpdateInterior(inside);
		}
	}

	public void UpdateExterior(bool inside)
	{
		foreach (Room room in rooms)
		{
			room.UpdateExterior(inside);
		}
	}
}

/*
 * Belongs to one Building, which sets the link after spawning it. On Awake it registers with the
 * controller. On Start it reads the doorway's jam state to show either the jammed or the default
 * interior, along with the matching sign.
 */
using UnityEngine;

public class Entrance : MonoBehaviour
{
	public Doorway doorway;
	public Transform interiorDefault;
	public Transform interiorJammed;

	public Room room;

	public Transform signAnchor;
	public GameObject signToggleOn;
	public GameObject signToggleOff;

	private Building building;

	public Transform erosionReference;

	public void SetBuilding(Building building)
	{
		this.building = building;
	}

	public Building GetBuilding()
	{
		return building;
	}

	protected void Awake()
	{
		// Both interior variants share one position, so switching between them never shifts the
		// layout.
		interiorJammed.position = interiorDefault.position;

		Level.current.buildingControl.AddEntrance(this);
	}

	protected void Start()
	{
		CheckJamStatus();
	}

	private void CheckJamStatus()
	{
		// Runtime sanity check, it shouldn't happen in the first place
		if (doorway.enabled)
		{
			Debug.LogWarning("Doorway enabled", gameObject);
		}

		// Inform the doorway it is evaluated late
		doorway.CheckJamStatus();
		bool jammed = doorway.IsJammed();

		interiorJammed.gameObject.SetActive(jammed);
		interiorDefault.gameObject.SetActive(!jammed);

		// Toggle signs
		signToggleOff.SetActive(jammed);
		signToggleOn.SetActive(!jammed);
	}

	private void AttachNumberSign(Transform[] prefabs)
	{
		int buildingIndex = building.GetBuildingIndex();
		// For example, index 2 with three prefabs uses prefabs[2]; index 3 logs a warning and
		// attaches nothing.
		if (buildingIndex >= prefabs.Length || buildingIndex < 0)
		{
			Debug.LogWarning("No entrance sign for building index: " + buildingIndex, gameObject);
			return;
		}

		AttachNumberSign(prefabs[buildingIndex]);
	}

	private void AttachNumberSign(Transform prefab)
	{
		if (prefab != null)
		{
			Transform sign = Instantiate(prefab);

			sign.parent			= signAnchor;
			sign.localPosition	= Vector3.zero;
			sign.localRotation	= Quaternion.identity;
			sign.localScale		= Vector3.one;
		}
		else
		{
			Debug.LogError("Invalid prefab");
		}
	}
}

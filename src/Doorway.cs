using UnityEngine;

/// <summary>
/// A building's door, open or jammed. The BuildingController sets the jam status during setup and
/// the entrance applies it late (CheckJamStatus), after every status is known.
/// </summary>
public class Doorway : MonoBehaviour
{
	public GameObject[] activeWhileJammed;
	public GameObject[] activeWhileOpen;
	// Covers the door from inside until the building has been visited once.
	public GameObject[] hiddenOnceVisited;

	private bool jammed;

	public void SetJamStatus(bool jammed)
	{
		this.jammed = jammed;
	}

	public bool IsJammed()
	{
		return jammed;
	}

	public void CheckJamStatus()
	{
		foreach (GameObject jammedObject in activeWhileJammed)
		{
			jammedObject.SetActive(jammed);
		}
		foreach (GameObject openObject in activeWhileOpen)
		{
			openObject.SetActive(!jammed);
		}
	}

	public void OnVisited()
	{
		foreach (GameObject cover in hiddenOnceVisited)
		{
			cover.SetActive(false);
		}
	}
}

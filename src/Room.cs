using UnityEngine;

/// <summary>
/// A building's space as seen from inside and from outside: the interior root (where objects are
/// anchored while the building is occupied) shows only inside, the exterior objects only outside.
/// </summary>
public class Room : MonoBehaviour
{
	public Transform interiorRoot;
	public GameObject[] exteriorObjects;

	/// <summary>
	/// The state before anyone enters: interior hidden, exterior shown.
	/// </summary>
	public void ResetActive()
	{
		UpdateInterior(false);
		UpdateExterior(true);
	}

	public void UpdateInterior(bool visible)
	{
		interiorRoot.gameObject.SetActive(visible);
	}

	public void UpdateExterior(bool visible)
	{
		foreach (GameObject exteriorObject in exteriorObjects)
		{
			exteriorObject.SetActive(visible);
		}
	}
}

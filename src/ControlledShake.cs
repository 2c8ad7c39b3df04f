using UnityEngine;

/// <summary>
/// Shakes this transform at the strength its owner keeps setting, such as a hazard the users
/// stand close to; 0 holds it still.
/// </summary>
public class ControlledShake : MonoBehaviour
{
	public float strength;

	protected void LateUpdate()
	{
		transform.localPosition = Random.insideUnitSphere * strength;
	}
}

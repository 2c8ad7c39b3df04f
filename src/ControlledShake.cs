using UnityEngine;

/// <summary>
/// A shake driven from outside: whoever owns it sets strength (every physics step, for example),
/// and each frame this transform is moved off its rest position by a random offset of that size.
/// A strength of zero holds it still at rest.
/// </summary>
public class ControlledShake : MonoBehaviour {

	public float strength;

	private Vector3 restPosition;

	protected void Awake() {
		restPosition = transform.localPosition;
	}

	protected void LateUpdate() {
		transform.localPosition = restPosition + Random.insideUnitSphere * strength;
	}
}

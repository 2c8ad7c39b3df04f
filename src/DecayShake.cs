using UnityEngine;

/// <summary>
/// Shakes this transform about its rest position after blows such as explosions: a new blow
/// raises the strength to at least its own, and the strength then halves every halfLife seconds.
/// </summary>
public class DecayShake : MonoBehaviour
{
	public float halfLife = 0.15f;
	private float strength;
	private Vector3 restPosition;

	protected void Awake()
	{
		restPosition = transform.localPosition;
	}

	public void ApplyShake(float strength)
	{
		this.strength = Mathf.Max(this.strength, strength);
	}

	protected void LateUpdate()
	{
		strength *= Mathf.Pow(0.5f, Time.deltaTime / halfLife);
		transform.localPosition = restPosition + Random.insideUnitSphere * strength;
	}
}

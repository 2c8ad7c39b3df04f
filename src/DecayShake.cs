using UnityEngine;

/// <summary>
/// Shakes this transform after blows such as explosions: a new blow raises the strength to at
/// least its own, and the strength then halves every halfLife seconds.
/// </summary>
public class DecayShake : MonoBehaviour
{
	public float halfLife = 0.15f;
	private float strength;

	public void ApplyShake(float strength)
	{
		this.strength = Mathf.Max(this.strength, strength);
	}

	protected void LateUpdate()
	{
		strength *= Mathf.Pow(0.5f, Time.deltaTime / halfLife);
		transform.localPosition = Random.insideUnitSphere * strength;
	}
}

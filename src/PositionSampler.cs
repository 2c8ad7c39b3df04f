using UnityEngine;

/// <summary>
/// Samples the position every physics step, in step with an animator that animates physics, and
/// gives the velocity between the last two samples.
/// </summary>
public class PositionSampler : MonoBehaviour
{
	private Vector3 previousPosition;
	private Vector3 velocity;
	private bool sampled;

	protected void FixedUpdate()
	{
		Vector3 position = transform.position;
		// The first sample has nothing before it, so the velocity stays zero.
		if (sampled && Time.deltaTime > 0f)
		{
			velocity = (position - previousPosition) / Time.deltaTime;
		}
		previousPosition = position;
		sampled = true;
	}

	public Vector3 GetVelocity()
	{
		return velocity;
	}
}

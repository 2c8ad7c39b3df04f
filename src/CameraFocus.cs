/*
 * Moves the camera focus each frame toward a weighted average of every user's focus point.
 * UpdateWeights grows a per-user weight, clamps it to 0–1 and stores each point.
 * UpdateInterpolations turns the normalized weights into a focus point, look-ahead and spread, and
 * UpdatePosition lerps toward the result. The arrays are sized once in Awake from the local user
 * count, so the level's user list must not be longer.
 */
using UnityEngine;

public class CameraFocus : MonoBehaviour
{
	private Vector3 destination;

	private Vector3[] positions;

	private float[] weights;

	private float totalWeight;

	public float weightIncreaseRate = 1f;

	public float weightDecreaseRate = 1f;

	private Vector3 lookAheadOffset;

	public AnimationCurve zoomOutBySeperation;

	private float zoomOutDistance;

	public float transitionInterpolationAlpha = 1f;

	protected void Awake()
	{
		int localUserCount = PlaySession.current.LocalUserCount();
		positions = new Vector3[localUserCount];
		weights = new float[localUserCount];
		for (int i = 0; i < localUserCount; i++)
		{
			weights[i] = 1f;
		}
	}

	public void UpdateWeights()
	{
		float weightSum = 0f;
		UserPlayer[] users = Level.current.users;
		for (int i = 0; i < users.Length; i++)
		{
			weights[i] += weightIncreaseRate * Time.deltaTime;
			positions[i] = users[i].GetCameraFocusPoint();
			weights[i] = Mathf.Clamp01(weights[i]);
			weightSum += weights[i];
		}
		totalWeight = weightSum;
	}

	public void UpdateInterpolations()
	{
		if (!(totalWeight <= 0f))
		{
			Vector3 position = base.transform.position;
			Vector3 focusPoint = Vector3.zero;
			Vector2 lookAhead = Vector2.zero;
			float separation = 0f;
			UserPlayer[] users = Level.current.users;
			for (int i = 0; i < users.Length; i++)
			{
				// Each share is the weight over the total; two users at weight 1 each get 0.5,
				// which puts the focus point at their midpoint.
				float share = weights[i] / totalWeight;
				focusPoint += positions[i] * share;
				lookAhead += users[i].inputController.GetLookAheadOffset() * share;
				separation += Vector3.Distance(position, positions[i]) * share;
			}
			bool isLocalCoop = PlaySession.current.IsLocalCoop();
			// In local co-op the camera zooms out by the weighted distance from itself to the
			// users and drops look-ahead; otherwise it keeps look-ahead and does not zoom.
			zoomOutDistance = (isLocalCoop ? zoomOutBySeperation.Evaluate(separation) : 0f);
			lookAheadOffset = (isLocalCoop ? Vector2.zero : lookAhead);
			destination = focusPoint;
		}
	}

	public void MoveToPosition(Vector3 position)
	{
		base.transform.position = position;
	}

	public void Update()
	{
		UpdateWeights();
		UpdateInterpolations();
		UpdatePosition(transitionInterpolationAlpha);
	}

	public void UpdatePosition(float alpha)
	{
		base.transform.position = Vector3.Lerp(base.transform.position, destination, alpha);
	}

	public Vector2 GetLookAheadOffset()
	{
		return lookAheadOffset;
	}

	public float GetZoomOutDistance()
	{
		return zoomOutDistance;
	}
}

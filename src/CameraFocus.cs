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

	/// <summary>
	/// The arrays are sized from the local user count, and Level.current.users is indexed against
	/// them, so the two counts must match.
	/// </summary>
	protected void Awake()
	{
		int num = PlaySession.current.LocalUserCount();
		positions = new Vector3[num];
		weights = new float[num];
		for (int i = 0; i < num; i++)
		{
			weights[i] = 1f;
		}
	}

	public void UpdateWeights()
	{
		float num = 0f;
		UserPlayer[] array = Level.current.users;
		for (int i = 0; i < array.Length; i++)
		{
			// The weight is clamped to 0–1 after increasing, so every local user reaches full
			// weight within 1/weightIncreaseRate seconds.
			weights[i] += weightIncreaseRate * Time.deltaTime;
			positions[i] = array[i].GetCameraFocusPoint();
			weights[i] = Mathf.Clamp01(weights[i]);
			num += weights[i];
		}
		totalWeight = num;
	}

	public void UpdateInterpolations()
	{
		// A zero total weight would divide by zero, so the previous destination is kept.
		if (!(totalWeight <= 0f))
		{
			Vector3 position = base.transform.position;
			Vector3 zero = Vector3.zero;
			Vector2 zero2 = Vector2.zero;
			float num = 0f;
			UserPlayer[] array = Level.current.users;
			for (int i = 0; i < array.Length; i++)
			{
				float num2 = weights[i] / totalWeight;
				zero += positions[i] * num2;
				zero2 += array[i].inputController.GetLookAheadOffset() * num2;
				// Separation is the weighted average distance of each focus point from the camera.
				// It drives zoom only in local co-op.
				num += Vector3.Distance(position, positions[i]) * num2;
			}
			bool flag = PlaySession.current.IsLocalCoop();
			zoomOutDistance = (flag ? zoomOutBySeperation.Evaluate(num) : 0f);
			// Look-ahead is turned off in local co-op so that one player's aim cannot pull the
			// shared camera.
			lookAheadOffset = (flag ? Vector2.zero : zero2);
			destination = zero;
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

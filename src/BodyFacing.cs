/*
 * Turns this object about the vertical axis to face a target transform on each LateUpdate. Its
 * angular speed ramps up by maxAcceleration and eases off near the goal. Rotations with NaN or
 * infinite components are logged and never applied, so bad input leaves the current facing
 * unchanged.
 */
using UnityEngine;

public class BodyFacing : MonoBehaviour
{
	public Transform target;

	private float speed;

	public float easeOutDistance = 30f;

	public float maxAcceleration = 30f;

	public float maxSpeed = 30f;

	protected void LateUpdate()
	{
		UpdateRotation();
	}

	public void UpdateRotation()
	{
		// Skipped on paused frames with zero deltaTime and when no target is set; the speed is not
		// ramped then.
		if (!(Time.deltaTime <= 0f) && !(target == null))
		{
			UpdateRotation(target.position);
		}
	}

	public void UpdateRotation(Vector3 destination)
	{
		Vector3 offset = destination - base.transform.position;
		// A zero offset has no look direction, so the object keeps its facing.
		if (!(offset == Vector3.zero))
		{
			Quaternion rotation = base.transform.rotation;
			Quaternion targetRotation = Quaternion.LookRotation(offset);
			// Keeping only the yaw stops the body tilting toward targets above or below it.
			targetRotation = Quaternion.Euler(0f, targetRotation.eulerAngles.y, 0f);
			if (CheckRotationValidity(rotation) && CheckRotationValidity(targetRotation))
			{
				float angleDegrees = Quaternion.Angle(rotation, targetRotation);
				// maxDegrees caps this frame's turn, and RotateTowards does not overshoot, so a 5°
				// gap with a 12° cap finishes the turn.
				float maxDegrees = UpdateRotationSpeed(angleDegrees) * Time.deltaTime;
				Quaternion newRotation = Quaternion.RotateTowards(rotation, targetRotation, maxDegrees);
				if (CheckRotationValidity(newRotation))
				{
					base.transform.rotation = newRotation;
				}
			}
		}
	}

	private bool CheckRotationValidity(Quaternion rotation)
	{
		if (!IsRotationValid(rotation))
		{
			Debug.LogError("Invalid rotation: " + rotation);
			return false;
		}
		return true;
	}

	/// <summary>
	/// Speed ramps toward maxSpeed by maxAcceleration per second, then scales by the remaining
	/// angle divided by easeOutDistance. For example, 15° left with a 30° ease gives half speed.
	/// The ramped speed is kept and the scaled value returned, so speed drops as the turn closes.
	/// </summary>
	private float UpdateRotationSpeed(float angleDegrees)
	{
		float easeOut = 1f;
		if (easeOutDistance > 0f)
		{
			easeOut = Mathf.InverseLerp(0f, easeOutDistance, angleDegrees);
		}
		float maxDelta = maxAcceleration * Time.deltaTime;
		speed = Mathf.MoveTowards(speed, maxSpeed, maxDelta);
		return speed * easeOut;
	}

	private bool IsRotationValid(Quaternion rotation)
	{
		if (!IsComponentValid(rotation.x))
		{
			return false;
		}
		if (!IsComponentValid(rotation.y))
		{
			return false;
		}
		if (!IsComponentValid(rotation.z))
		{
			return false;
		}
		if (!IsComponentValid(rotation.w))
		{
			return false;
		}
		return true;
	}

	private bool IsComponentValid(float component)
	{
		if (float.IsNaN(component))
		{
			return false;
		}
		if (float.IsInfinity(component))
		{
			return false;
		}
		return true;
	}
}

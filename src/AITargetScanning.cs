/*
 * Chooses an attack target for an AI player and steers its aim cursor toward it. UpdateScanning
 * runs on a fixed interval: it drops a target that fails the validity checks, then looks for a
 * user in view. MoveCursorTowards eases a stored destination toward a point and derives a
 * predicted velocity, then passes both to the player. The destination and last prediction position
 * persist between calls; AssignTarget seeds them through AssignDestination the first time if
 * nothing else has.
 */
using System.Collections.Generic;
using UnityEngine;

public class AITargetScanning : MonoBehaviour
{
	private float scanCooldown;

	private Target attackTarget;

	public AIPlayer player;

	private Vector3 predictionPosition;

	private Vector3 predictionVelocity;

	private Vector3 destination;

	public bool destinationAssigned;

	public bool canLoseSight = true;

	[Range(0f, 1f)]
	public float prediction = 0.5f;

	[Range(0f, 1f)]
	public float tracking = 0.5f;

	private static readonly float ScanDelay = 0.25f;

	public void Initialize()
	{
		// A random first delay within one scan period spreads the scans of many agents over
		// different frames.
		scanCooldown = Random.Range(0f, ScanDelay);
	}

	private bool IsTargetValid()
	{
		return IsTargetValid(attackTarget);
	}

	private bool CanLookForTarget()
	{
		Vector3 position = base.transform.position;
		if (Level.current.IsPointObscured(position))
		{
			return false;
		}
		return true;
	}

	private bool IsTargetValid(Target target)
	{
		if (!target.isActiveAndEnabled)
		{
			return false;
		}
		if (PlaySession.current.cheating.spectatorCheating)
		{
			return false;
		}
		if (target.destructible.GetHealthValue() <= 0f)
		{
			return false;
		}
		Vector3 position = target.transform.position;
		if (Level.current.IsPointObscured(position))
		{
			return false;
		}
		View activeVision = player.GetActiveVision();
		// With canLoseSight off this view test is skipped, so a living target stays valid out of
		// view as long as its point is not obscured.
		if (canLoseSight && !activeVision.InView(target.transform, 1f, 0f))
		{
			return false;
		}
		return true;
	}

	public void UpdateScanning(bool keepTarget)
	{
		scanCooldown -= Time.deltaTime;
		if (scanCooldown <= 0f)
		{
			if (attackTarget != null && !IsTargetValid())
			{
				LoseTarget();
			}
			// With keepTarget false a scan runs every interval even while a target is held; a user
			// found in view replaces it, and if none is found the current target stays.
			if (attackTarget == null || !keepTarget)
			{
				TryLookForTarget();
			}
			scanCooldown = ScanDelay;
		}
	}

	public void LoseTarget()
	{
		attackTarget = null;
		player.bodyFacing.target = player.cursor;
	}

	public Target GetTarget()
	{
		return attackTarget;
	}

	public void AssignTarget(Target target)
	{
		if ((bool)target)
		{
			// The first target assigned seeds the destination at this object's own position, so
			// smoothing starts here rather than from the zero vector.
			if (!destinationAssigned)
			{
				AssignDestination(base.transform.position);
			}
			if (IsTargetValid(target))
			{
				attackTarget = target;
			}
		}
		else
		{
			Debug.LogWarning("Target was null", this);
		}
	}

	public void AssignDestination(Vector3 destination)
	{
		destinationAssigned = true;
		this.destination = destination;
		predictionPosition = destination;
		// Setting the prediction position to the new point and zeroing velocity stops the next
		// UpdatePrediction reading the jump as target motion.
		predictionVelocity = Vector3.zero;
		player.MoveCursorTo(destination);
		player.SetAimInformation(destination, predictionVelocity);
	}

	public void ReassignDestination()
	{
		AssignDestination(destination);
	}

	public bool HasTarget()
	{
		return attackTarget != null;
	}

	public float DistanceToTarget()
	{
		if (!HasTarget())
		{
			return float.PositiveInfinity;
		}
		Vector3 position = attackTarget.transform.position;
		return DistanceToDestination(position);
	}

	public float DistanceToDestination(Vector3 destination)
	{
		View activeVision = player.GetActiveVision();
		Vector3 position = activeVision.transform.position;
		return (destination - position).magnitude;
	}

	private void TryLookForTarget()
	{
		if (PlaySession.current.cheating.spectatorCheating || !CanLookForTarget())
		{
			return;
		}
		Vector3 origin = base.transform.position;
		float maxDistance = float.PositiveInfinity;
		foreach (KeyValuePair<UserPlayer, float> item in Level.current.GetUsersByDistance(origin, maxDistance))
		{
			UserPlayer user = item.Key;
			if (user == null || !user.gameObject.activeInHierarchy)
			{
				continue;
			}
			Target damageTarget = user.damageTarget;
			if (player.GetActiveVision().InView(damageTarget.transform, 1f, 0f))
			{
				AssignTarget(damageTarget);
				break;
			}
		}
	}

	private Vector3 TargetVelocity(Vector3 destination)
	{
		Vector3 displacement = destination - predictionPosition;
		return displacement / Time.deltaTime;
	}

	public void TryMoveCursorTowardsTarget()
	{
		if (HasTarget())
		{
			MoveCursorTowards(attackTarget.transform.position);
		}
	}

	public void MoveCursorTowards(Vector3 position)
	{
		UpdateDestination(position);
		UpdatePrediction(destination);
		player.MoveCursorTo(destination);
		player.SetAimInformation(destination, predictionVelocity);
	}

	private void UpdateDestination(Vector3 position)
	{
		Vector3 origin = base.transform.position;
		Vector3 targetOffset = position - origin;
		Vector3 destinationOffset = destination - origin;
		// Slerping offsets from this object swings the aim around it: tracking 0 leaves the
		// destination unchanged, 1 snaps to the target, and 0.5 goes halfway in both angle and
		// length.
		destinationOffset = Vector3.Slerp(destinationOffset, targetOffset, tracking);
		destination = destinationOffset + origin;
	}

	public void UpdatePrediction(Vector3 position)
	{
		// Example: the destination moved 0.5 units during a 0.05 s frame, giving 10 units/s; with
		// prediction 0.5 the aim receives 5 units/s.
		predictionVelocity = TargetVelocity(position) * prediction;
		predictionPosition = position;
	}
}

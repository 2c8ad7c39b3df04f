/*
 * Checks this object's position at fixed intervals against the level's reachable volume. After
 * several checks in a row outside it, the object moves every listed rigidbody to a random active
 * user, or else back to its start point, and clears their velocity.
 */
using System.Collections.Generic;

using UnityEngine;


public class KeepInReachableArea : MonoBehaviour
{
	public List<Rigidbody> bodies;

	public float checkDelay = 0.25f;
	public bool ignoreInsideState = true;
	public int unreachableChecksThreshold = 4;

	private Vector3 startPosition;

	private float checkTimer;
	private int unreachableChecksCount;

	protected void Reset()
	{
		if( bodies == null )
		{
			bodies = new List<Rigidbody>();
		}

		// Includes inactive children.
		bodies.AddRange( GetComponentsInChildren<Rigidbody>( true ) );
	}

	protected void Start()
	{
		startPosition = transform.position;
		// A random starting offset spreads the checks of many instances over different frames.
		checkTimer = UnityEngine.Random.Range(0f, checkDelay);
	}

	protected void FixedUpdate()
	{
		// Inside FixedUpdate, Time.deltaTime returns the fixed timestep.
		this.checkTimer += Time.deltaTime;
		if(this.checkTimer > checkDelay)
		{
			this.checkTimer = 0;

			CheckReachableState();
		}
	}

	private bool IsInReachableVolume(Vector3 position)
	{
		Level level = Level.current;
		// When ignoreInsideState is false, the building-occupancy state is passed along so the
		// level can judge the volume by it.
		if(ignoreInsideState)
		{
			return level.IsInReachableVolume(position);
		}
		else
		{
			bool buildingState = level.buildingControl.IsOccupyingBuilding();
			return level.IsInReachableVolume(position, buildingState);
		}
	}

	private void CheckReachableState()
	{
		Vector3 position = this.transform.position;
		if(IsInReachableVolume(position))
		{
			this.unreachableChecksCount = 0;
			return;
		}

		this.unreachableChecksCount += 1;

		if(this.unreachableChecksCount == 1)
		{
			Debug.LogError(this + " is now outside reachable volumes", this);
		}

		// The counter is not cleared after a reset, so each later check outside the volume resets
		// again. With checkDelay 0.25 and a threshold of 4, the first reset comes about one second
		// after leaving the volume.
		if(this.unreachableChecksCount >= this.unreachableChecksThreshold)
		{
			ResetPosition();
		}		
	}

	protected void ResetPosition()
	{
		if(!TryResetPositionToAliveUser())
		{
			ResetPosition(this.startPosition);
		}
	}

	private bool TryResetPositionToAliveUser()
	{
		// The list is copied before shuffling, so the level's own users list keeps its order.
		var users = new List<UserPlayer>(Level.current.users);
		PlaySession.ShuffleList(users);

		foreach(UserPlayer user in users)
		{
			if(!user.isActiveAndEnabled)
			{
				continue;
			}

			// The first active user in shuffled order is taken, and the bodies are placed one unit
			// above them.
			ResetPosition(user.transform.position + Vector3.up);
			return true;
		}
		return false;
	}
	
	protected void ResetPosition(Vector3 position)
	{
		Debug.LogError("Resetting position of " + this, this);

		foreach(Rigidbody body in bodies)
		{
			body.position = position;
			body.velocity = Vector3.zero;
		}
	}
}

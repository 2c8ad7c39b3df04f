using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Fires only when every user is touching it in the same physics step, from the side its forward
/// axis points to.
/// </summary>
public class DoorTrigger : MonoBehaviour
{
	public Building building;
	public bool interior;

	private List<UserPlayer> touchingUsers = new List<UserPlayer>();

	[SerializeField]
	private Transform teleportReferenceSingleUser;

	[SerializeField]
	private Transform[] teleportReferencesMultiUser = new Transform[2];

	protected void FixedUpdate()
    {
		UserPlayer[] users = Level.current.users;

		// We didn't enter the door with enough users; play waiting animations
		if (touchingUsers.Count < users.Length)
		{
			foreach (UserPlayer user in touchingUsers)
			{
				IngameUI.current.GetWarningUI(user).ShowCoopWaiting(1.0f);
			}
		}

		touchingUsers.Clear();
	}

	protected void OnTriggerStay(Collider other)
	{
		Rigidbody body = other.attachedRigidbody;

		// Rigidbody might be null if a Collider was returned instead
		if (body == null)	return;

		TouchRigidbody(body);
	}

	protected void OnCollisionStay(Collision collision)
	{
		Rigidbody body = collision.rigidbody;

		// Rigidbody might be null if a Collider was returned instead
		if (body == null)	return;

		TouchRigidbody(body);
	}

	protected void TouchRigidbody(Rigidbody body)
	{
		UserPlayer user = body.GetComponent<UserPlayer>();
		if (user == null)								return;
		// A user with several colliders in the trigger is counted once.
		if (touchingUsers.Contains(user))				return;

		// Check if the user is facing the correct direction
		Vector3 displacement	= user.transform.position - transform.position;
		// Users behind the trigger plane are ignored, so only approach from the forward side
		// counts.
		bool sameSide			= Vector3.Dot(displacement, transform.forward) > 0.0f;
		if (!sameSide)
		{
			return;
		}

		touchingUsers.Add(user);
		CheckTrigger();
	}

	protected void CheckTrigger()
	{
		// No user touched the trigger, so there's nothing to do
		if (touchingUsers.Count <= 0)		return;

		// We are playing in local coop and not every user has touched the door yet; bail
		UserPlayer[] users = Level.current.users;
		// Counts touching users against all users, so in single player one user is enough.
		if (touchingUsers.Count < users.Length)	return;

		// Disable the waiting sign
		foreach (UserPlayer user in users)
		{
			IngameUI.current.GetWarningUI(user).ClearCoopWaiting();
		}

		Trigger();
	}

	protected void Trigger()
	{
		// In local co-op the multi-user array is passed as is; its length must cover every user
		// index.
		Transform[] teleportRefs = PlaySession.current.IsLocalCoop() ? teleportReferencesMultiUser : new Transform[]{teleportReferenceSingleUser};

		if (interior)
		{
			if (building.TryExitBuilding(teleportRefs))
			{
				// Enter possible
				GetComponent<Collider>().enabled = false;
			}
		}
		else
		{
			if (building.TryEnterBuilding(teleportRefs))
			{
				// Exit possible
				GetComponent<Collider>().enabled = false;
			}
		}
	}
}

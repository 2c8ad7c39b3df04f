/*
 * Runs a tutorial puzzle in which a power source pickup moves between sockets and switches two
 * forcefield animators. Start spawns the source in socket 0 and subscribes to its drop and equip
 * events. Dropping it within socketRange of a socket inserts it there, and picking it up while it
 * sits in a socket removes it and updates the forcefields and equip animators. Completion depends
 * only on the enemies list, and on completion it plays feedback, sets a persistent flag and
 * disables the component.
 */
using UnityEngine;

public class TutorialForcefields : MonoBehaviour
{
	public Animator[] forcefields;
	/// <summary>
	/// Mirrors the "Active" bool of each forcefield animator so that OnEnable can restore it; Awake
	/// sets every entry to true.
	/// </summary>
	bool[] forcefieldStates;

	public Transform[] sockets;
	public float socketRange;
	public ItemPickup powerSourcePrefab;
	/// <summary>
	/// Holds -1 when the source sits in no socket, and it starts at 0 to match Start placing the
	/// source in socket 0.
	/// </summary>
	int activeSocket;

	public Transform enemyAnchor;
	public AIPlayer[] enemies;

	public Animation completionAnimation;
	public AudioEmitter completionSound;

	public Animator[] equipTurnedOff;
	public Animator[] equipTurnedOn;
	public Animator[] powerdownTurnedOff;

	ItemPickup sourcePickup;

	/// <summary>
	/// Called every frame.
	/// </summary>
	public void Update()
	{
		bool isCompleted = IsCompleted();

		if (isCompleted)
		{
			if (completionAnimation != null)
			{
				completionAnimation.Play();
			}
			if (completionSound != null)
			{
				completionSound.Emit();
			}

			Persistency.CompletedTutorial2.value = true;

			enabled = false;
		}
	}

	bool IsCompleted()
	{
		return AreAllEnemiesDead();
	}

	bool AreAllEnemiesDead()
	{
		foreach (var enemy in enemies)
		{
			// Destroyed Unity objects compare equal to null, so enemies that have been destroyed
			// count as dead.
			if (enemy != null)
			{
				return false;
			}
		}

		return true;
	}

	protected void Awake()
	{
		forcefieldStates = new bool[forcefields.Length];
		for (var i = 0; i < forcefields.Length; i++)
		{
			forcefieldStates[i] = true;
		}
	}
	
	/// <summary>
	/// Called once after component initialization.
	/// </summary>
	protected void Start()
	{
		Debug.Log("Initializing forcefields");

		// start off with source in first socket
		sourcePickup = Instantiate(powerSourcePrefab);
		sourcePickup.onDropped += DroppedPowerSource;
		sourcePickup.onEquipped += PickedUpPowerSource;
		// Requires at least one socket.
		AttachToSocket(sourcePickup, sockets[0]);

		// reparent to anchor
		foreach (var enemy in enemies)
		{
			enemy.transform.SetParent(enemyAnchor, true);
		}
	}

	/// <summary>
	/// Called when script is enabled.
	/// </summary>
	protected void OnEnable()
	{
		ResetForcefields();
	}

	/// <summary>
	/// Called when this object is destroyed.
	/// </summary>
	protected void OnDestroy()
	{
		if (sourcePickup != null)
		{
			sourcePickup.onDropped -= DroppedPowerSource;
			sourcePickup.onEquipped -= PickedUpPowerSource;
		}
	}

	void SetForcefieldState(int index, bool state)
	{
		forcefieldStates[index] = state;
		forcefields[index].SetBool("Active", state);
	}

	void ResetForcefields()
	{
		for (var i = 0; i < forcefields.Length; i++)
		{
			if (forcefieldStates[i])
			{
				forcefields[i].SetBool("Active", true);
				// A normalized time of 1 jumps to the end of the state, so re-enabling shows the
				// settled On or Off look without replaying the transition.
				forcefields[i].Play("On", -1, 1f);
			}
			else
			{
				forcefields[i].SetBool("Active", false);
				forcefields[i].Play("Off", -1, 1f);
			}
		}
	}

	void AttachToSocket(ItemPickup pickup, Transform socket)
	{
		// Parents without keeping the world position and then snaps to the socket pose, and the
		// body is made kinematic so physics doesn't pull it away.
		pickup.transform.SetParent(socket, false);
		pickup.transform.position = socket.position;
		pickup.transform.rotation = socket.rotation;
		pickup.GetComponent<Rigidbody>().isKinematic = true;
	}

	void DetachFromSocket(Pickup pickup)
	{
		pickup.GetComponent<Rigidbody>().isKinematic = false;
	}
	
	/// <summary>
	/// Socket 0 keeps both fields on, while socket 1 turns field 1 off and also switches off the
	/// powerdown animators; any other index only records the socket and attaches the pickup.
	/// </summary>
	void InsertInSocket(ItemPickup pickup, int socketIndex)
	{
		if (socketIndex == 0)
		{
			SetForcefieldState(0, true);
			SetForcefieldState(1, true);
		}
		if (socketIndex == 1)
		{
			SetForcefieldState(0, true);
			SetForcefieldState(1, false);
		}

		if (socketIndex == 1)
		{
			foreach (var animator in powerdownTurnedOff)
			{
				animator.SetBool("State", false);
			}
		}

		activeSocket = socketIndex;
		AttachToSocket(pickup, sockets[socketIndex]);
	}

	void RemoveFromSocket(Pickup pickup)
	{
		foreach (var animator in equipTurnedOff)
		{
			animator.SetBool("State", false);
		}
		foreach (var animator in equipTurnedOn)
		{
			animator.SetBool("State", true);
		}

		// Whichever socket held the source, removal leaves field 0 off and field 1 on.
		if (activeSocket == 0)
		{
			SetForcefieldState(0, false);
			SetForcefieldState(1, true);
		}
		if (activeSocket == 1)
		{
			SetForcefieldState(0, false);
			SetForcefieldState(1, true);
		}
		activeSocket = -1;
		DetachFromSocket(pickup);
	}

	public void DroppedPowerSource(ItemPickup source)
	{
		Debug.Log("DroppedPowerSource: " + source, source);
		var position = source.transform.position;
		// The loop never breaks, so if socket ranges overlap, each socket in range is inserted
		// into in turn and the highest index ends up as activeSocket.
		for (var i = 0; i < sockets.Length; i++)
		{
			var socket = sockets[i];
			var socketPosition = socket.position;
			var distance = Vector3.Distance(position, socketPosition);
			if (distance < socketRange)
			{
				// insert in socket
				InsertInSocket(source, i);
			}
		}
	}

	public void PickedUpPowerSource(ItemPickup source)
	{
		Debug.Log("PickupUpPowerSource: " + source, source);
		// The source is skipped when it was last dropped away from every socket, because it has
		// nothing to leave.
		if (activeSocket != -1)
		{
			// remove from socket
			RemoveFromSocket(source);
		}
	}
	
	protected void OnDrawGizmosSelected()
	{
		foreach (var socket in sockets)
		{
			Gizmos.DrawWireSphere(socket.position, socketRange);
		}
	}
}

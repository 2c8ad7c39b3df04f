using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Ragdoll body of a slain character that can be gibbed, drops its items and clears its persistency
/// event once gibbed.
/// </summary>
public class CorpseBody : CharacterBody
{

	[Header("Components")]
	public GibManager gibManager;
	public Text nameText;		// Text box with the name of the corpse, used for debugging multiple ones.
	public CorpseEvent corpseEvent; // Event registered in the persistency manager for this corpse
	public Spawner dropOnDeath; // Drop items (weapons) on death

	[Header("Settings")]
	public float massMultiplier = 1.25f; // When corpse is floating, the rigid bodies are massless. Mass only influences collisions, so make it a bit heavier, so the corpse doesnt bounce
	public float collisionDamageMultiplier = 0.5f;

	/// <summary>
	/// The collision multiplier is set on ragdoll and gib parts before the gib manager hides the
	/// parts, so both share the same damage scale.
	/// </summary>
	public void Initialize(Transform anchor, CorpseEvent corpseEvent)
	{
		base.Initialize(anchor);
		this.corpseEvent = corpseEvent;

		ragdoll.SetCollisionDamageMultiplier(collisionDamageMultiplier);
		gibManager.SetCollisionDamageMultiplier(collisionDamageMultiplier);
		gibManager.Initialize(root);
		ragdoll.SetRagdollActive(true);
		gibManager.onGibbed += OnGibbed;
		// Undefined team, so any side can damage the corpse into gibs.
		gibManager.MakeDestructible(Team.Undefined);
	}

	public void DropItemsOnDeath()
	{
		if (dropOnDeath == null)
		{
			return;
		}
		
		// Each spawned item must carry a Pickup component, or the launch call below throws.
		System.Collections.Generic.List<Transform> spawned = dropOnDeath.SpawnAll();
		foreach (Transform item in spawned)
		{
			// Reparented next to the corpse, so items outlive the corpse object when it is
			// destroyed.
			item.parent = this.transform.parent;
			item.GetComponent<Pickup>().LaunchAtRandom();
		}
	}

	public void OnGibbed() 
	{
		DropItemsOnDeath();
		
		Debug.Log("Removing corpse event: " + corpseEvent, this);
		// Runs on every gib; corpseEvent must be set by Initialize first.
		GameSession.current.persistency.RemoveEvent(corpseEvent.eventId);
	}

	protected void Start() 
	{
		ScaleBodyMass(massMultiplier);
	}

	/// <summary>
	/// Multiplies rather than sets, so each call compounds: 1.25 twice gives 1.5625 times the mass.
	/// Inactive children are included.
	/// </summary>
	public void ScaleBodyMass(float scale)
	{
		Rigidbody[] rigidbodies = GetComponentsInChildren<Rigidbody>(true);
		foreach (Rigidbody rigidbody in rigidbodies)
		{
			rigidbody.mass *= scale;
		}
	}
}

using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A character that fights, the user's or a mutant: the parts both have, and their stun and
/// electrify states counted down every physics step.
/// </summary>
public abstract class Player : MonoBehaviour
{
	[Header("Player Components")]
	public Rigidbody body;
	public Destructible destructible;
	public Target damageTarget;
	public BodyFacing bodyFacing;
	public Transform cursor;
	public Transform meleeAttackSource;
	public PlayerMovement movement;
	public PlayerFeet feet;
	public PositionSampler tubeSampler;
	public Equipment equipment;
	public List<Collider> aliveColliders = new List<Collider>();

	[Header("States")]
	public StatusManager stunManager = new StatusManager();
	public StatusManager electrifyManager = new StatusManager();

	protected PlayerBody playerBody;

	public Team team
	{
		get { return destructible.team; }
	}

	public abstract Transform GetInfoTarget();

	public abstract PlayerVoice GetVoice();

	public abstract CharacterProfile GetCharacterInfo();

	public PlayerBody GetPlayerBody()
	{
		return playerBody;
	}

	public bool IsStunned()
	{
		return stunManager.IsAffected();
	}

	/// <summary>
	/// An electrified character is frozen in place.
	/// </summary>
	public bool IsFrozen()
	{
		return electrifyManager.IsAffected();
	}

	public bool OwnsCollider(Collider collider)
	{
		return aliveColliders.Contains(collider);
	}

	public virtual void OnHeldItemUpdated(int setupIndex, bool primary)
	{
	}

	public virtual void OnArmorItemUpdated()
	{
	}

	public virtual void OnFiredWeapon(Weapon weapon)
	{
	}

	protected virtual void FixedUpdate()
	{
		stunManager.Step(Time.deltaTime);
		electrifyManager.Step(Time.deltaTime);
	}
}

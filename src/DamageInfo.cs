using UnityEngine;

/// <summary>
/// One hit on a Destructible. It is a class so that damage modifiers can change the hit in place
/// before it is taken.
/// </summary>
public class DamageInfo
{
	public float amount;
	public float stun;
	public float electrify;
	public Vector3 point;
	public Vector3 direction;
	public Player attacker;
	public Weapon weapon;

	public DamageInfo(float amount, float stun, float electrify, Vector3 point, Vector3 direction, Player attacker, Weapon weapon)
	{
		this.amount = amount;
		this.stun = stun;
		this.electrify = electrify;
		this.point = point;
		this.direction = direction;
		this.attacker = attacker;
		this.weapon = weapon;
	}

	/// <summary>
	/// A copy that can be changed without touching the original hit.
	/// </summary>
	public DamageInfo(DamageInfo other)
		: this(other.amount, other.stun, other.electrify, other.point, other.direction, other.attacker, other.weapon)
	{
	}
}

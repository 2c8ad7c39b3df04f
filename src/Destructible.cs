/*
 * Holds a target's health and routes incoming harm through it. Impact and area helpers build
 * DamageInfo values, DealDamage halves same-team attacks and runs the registered modifiers, and
 * TakeDamage applies the amount to the health container and reports it to the play session and
 * onDamaged listeners. Force helpers spread a push across the listed rigidbodies, and Heal
 * notifies onHealed listeners.
 */
using System.Collections.Generic;
using UnityEngine;

public class Destructible : MonoBehaviour
{
	public delegate void DamageDealt(Destructible victim, DamageInfo damage, float absorbed);
	public delegate void DamageHealed(Destructible victim, float amount);
	public bool highPriority;
	public bool spawnHitEffects;
	public HealthContainer health;
	public bool reportDamageByUser;
	public bool activatesFallbackWeapon;
	public List<Rigidbody> bodies = new List<Rigidbody>();
	List<DamageModifier> modifiers = new List<DamageModifier>();
	public Team team;
	public CullGroup culling;
	public bool evading;
	public event DamageDealt onDamaged;
	public event DamageHealed onHealed;

    public delegate void DamageModifier(DamageInfo damage);
    public void AddDamageModifier(DamageModifier modifier)
	{
		modifiers.Add(modifier);
	}
	public void RemoveDamageModifier(DamageModifier modifier)
	{
		modifiers.Remove(modifier);
	}

	public void DealImpactDamage(Vector3 point, Vector3 direction, DamageProperties damageProperties, Player attacker, Weapon weapon)
	{
		float damage = damageProperties.impactDamage;
		float stun = damageProperties.stunPower;
		float electrify = damageProperties.electrifyPower;
		DealDamage(new DamageInfo(damage, stun, electrify, point, direction, attacker, weapon));
	}
	public void ApplyImpactForce(Vector3 origin, Vector3 direction, DamageProperties damage)
	{
		ApplyForce(origin, direction, damage.impactForce);
	}
	public void ApplyAreaForce(Vector3 origin, float magnitude, float range)
	{
		// The total magnitude is split evenly across bodies, e.g. 90 over 3 bodies gives 30 each.
		float bodyMagnitude = magnitude / bodies.Count;
		foreach (var body in bodies)
		{
			DamageUtil.ApplyAreaForce(body, origin, bodyMagnitude, range);
		}
	}
	public void ApplyForce(Vector3 origin, Vector3 direction, float forceMagnitude)
	{
		float bodyMagnitude = forceMagnitude / bodies.Count;
		Vector3 bodyForce = direction * bodyMagnitude;
		foreach (Rigidbody body in bodies)
		{
			// Dividing by mass turns the share into a velocity change, so a body of mass 2 moves
			// half as fast as one of mass 1 under the same share.
			body.velocity += bodyForce / body.mass;
		}
	}
	public float ComputeCullingFactor(Vector3 origin)
	{
		if (culling == null)
		{
			return 1f;
		}
		return culling.ComputeCullingFactor(origin);
	}
	public void DealAreaDamage(Vector3 origin, DamageProperties damageProperties, float multiplier, Player attacker, Weapon weapon)
	{
		//Make a copy because some bodies might be spawned during the damage step
		damageProperties.stunPower *= multiplier;
		damageProperties.electrifyPower *= multiplier;
		damageProperties.areaDamage *= multiplier;
		List<Rigidbody> bodyCopy = new List<Rigidbody>(bodies);
		foreach (Rigidbody body in bodyCopy)
		{
			if (body == null)
			{
				Debug.LogError("Body was null", gameObject);
				continue;
			}
			DealAreaDamage(body, origin, damageProperties, attacker, weapon);
		}
	}
	void DealAreaDamage(Rigidbody body, Vector3 origin, DamageProperties damageProperties, Player attacker, Weapon weapon)
	{
		var center = body.transform.position;
		var diff = center - origin;
		var dir = diff.normalized;
		float distance = diff.magnitude;
		float r = damageProperties.areaOfEffect;
		// Bodies within half the radius take full values, and the rest fall off quadratically to
		// zero at the edge. For r = 10: distance 5 gives t = 0 and falloff 1, distance 7.5 gives t
		// = 0.5 and falloff 0.75, and distance 10 or more deals nothing.
		if (distance < r)
		{
			float t = Mathf.InverseLerp(r / 2f, r, distance);
			float falloff = 1f - Mathf.Pow(t, 2f);
			float damage = Mathf.Lerp(0f, damageProperties.areaDamage, falloff);
			float stun = Mathf.Lerp(0f, damageProperties.stunPower, falloff);
			float electrify = Mathf.Lerp(0f, damageProperties.electrifyPower, falloff);
			DealDamage(new DamageInfo(damage, stun, electrify, center, dir, attacker, weapon));
		}
	}

    public float Heal (float amount)
    {
		float healed = health.Heal(amount);
		if (onHealed != null)
		{
			onHealed(this, healed);
		}
        return healed;
    }
	public float DealDamage(DamageInfo damage)
	{
		if (damage.attacker != null && damage.attacker.team == this.team)
		{
			// halve the player's damage done
			damage.amount /= 2f;
		}
		// Modifiers run in the order they were added, after the same-team halving and before
		// health absorbs the amount.
		foreach (var c in modifiers)
		{
			c(damage);
		}
		return TakeDamage(damage);
	}
	/// <summary>
	/// Returns what the health container reports as absorbed. The play session is told only for
	/// weapon damage, while onDamaged listeners hear every hit, including zero absorption.
	/// </summary>
	protected float TakeDamage(DamageInfo damage)
	{
		float absorbed = health.DealDamage(damage.amount);
		if (damage.weapon != null)
		{
			PlaySession.current.OnDamageInflicted(this, damage, absorbed);
		}

		if (onDamaged != null)
		{
			onDamaged(this, damage, absorbed);
		}
		return absorbed;
	}
	public float GetHealthValue()
	{
		return this.health.GetValue();
	}
	public float GetHealthRatio()
	{
		return this.health.GetRatio();
	}
    public float GetHealthMax()
    {
        return health.max;
    }
	/// <summary>
	/// Appends to the given lists without clearing them, so callers reusing lists must clear them
	/// first.
	/// </summary>
	public static void AssignPriority(IEnumerable<Destructible> targets, List<Destructible> lowPriority, List<Destructible> highPriority)
	{
		foreach (Destructible target in targets)
		{
			if (target.highPriority)
			{
				highPriority.Add(target);
			}
			else
			{
				lowPriority.Add(target);
			}
		}
	}
}

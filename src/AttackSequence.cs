/*
 * A composite attack that forwards each Attack call to its child attacks, so a weapon can use
 * several attacks as one. Firing triggers every child in the same frame, or, with a positive delay
 * and more than one child, runs through them on a coroutine spaced by delay divided by attack
 * speed. Range and travel time merge into one span from the smallest minimum to the largest
 * maximum, and AI priority is the children's average.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections;


public class AttackSequence : Attack
{
	public Attack[] attacks;
	
	public float delay;
	
	public bool sliceDuration = true;
	
	
	public override void BuildAttackDescription(List<object> description, Weapon weapon)
	{
		// A single instance listed several times is described once. With an empty array the check
		// returns true, and indexing attacks[0] then throws.
		if(AreAllAttacksTheSame())
			attacks[0].BuildAttackDescription(description, weapon);
		else
		{
			foreach(Attack attack in attacks)
			{
				attack.BuildAttackDescription(description, weapon);
			}
		}
	}

	
	private bool AreAllAttacksTheSame()
	{
		foreach(Attack attack in attacks)
		{
			// This compares object instances, not settings, so separate attacks with equal values
			// count as different.
			if(attack != attacks[0])
				return false;
		}
		
		return true;
	}
	
	
	public override bool CanAttack()
	{
		foreach(Attack attack in attacks)
		{
			if(!attack.CanAttack())
				return false;
		}
		
		return true;
	}
	
	
	public override void Cleanup()
	{
		foreach(Attack attack in attacks)
		{
			attack.Cleanup();
		}
	}
	
	
	public override void FireAttack(float duration, float attackSpeed)
	{
		// With zero delay or a single child, everything fires at once and no coroutine is started.
		if(delay > 0f && attacks.Length > 1)
			FireInSequence(duration, attackSpeed);
		else
			FireAllAtOnce(duration, attackSpeed);			
	}
	
	
	public void FireAllAtOnce(float duration, float attackSpeed)
	{
		foreach(Attack attack in attacks)
		{
			attack.FireAttack(duration, attackSpeed);
		}
	}
	
	
	private void FireInSequence(float duration, float attackSpeed)
	{
		StartCoroutine(FireInSequenceScripted(duration, attackSpeed));
	}

	
	private IEnumerator FireInSequenceScripted(float duration, float attackSpeed)
	{
		for(int i = 0; i < attacks.Length; ++i)
		{
			Attack attack = attacks[i];

			// With delay 0.5 at attackSpeed 2, children fire 0.25 s apart and each one's duration
			// is capped at 0.25, so its animation ends before the next child fires.
			if(sliceDuration)
				duration = Mathf.Min(delay / attackSpeed, duration);
			
			attack.FireAttack(duration, attackSpeed);
			// WaitForSeconds uses scaled time, and the coroutine still waits once more after the
			// last child.
			yield return new WaitForSeconds(delay / attackSpeed);
		}
	}
	
	
	public override void Initialize(Player owner, Equipment equipment, 	Weapon weapon, bool primaryHand)
	{
		foreach(Attack attack in attacks)
		{
			attack.Initialize(owner, equipment, weapon, primaryHand);
		}
	}
	
	
	/// <summary>
	/// A position counts as outside only when it is outside every child's area.
	/// </summary>
	public override bool IsOutsideAreaOfEffect(Vector3 position)
	{
		foreach(Attack attack in attacks)
		{
			if(!attack.IsOutsideAreaOfEffect(position))
				return false;
		}
		
		return true;
	}
	
	
	public override float AttackRange(float alpha, bool useAiRange)
	{
		// Children spanning 2–4 and 3–6 give 2–6, so alpha 0.5 returns 4.
		float min = float.PositiveInfinity;
		float max = float.NegativeInfinity;
		foreach(Attack attack in attacks)
		{
			min = Mathf.Min(min, attack.AttackRange(0f, useAiRange));
			max = Mathf.Max(max, attack.AttackRange(1f, useAiRange));
		}
			
		return Mathf.Lerp(min, max, alpha);
	}
	
	
	public override float TravelTime(float alpha)
	{
		float min = float.PositiveInfinity;
		float max = float.NegativeInfinity;
		foreach(Attack attack in attacks)
		{
			min = Mathf.Min(min, attack.TravelTime(0f));
			max = Mathf.Max(max, attack.TravelTime(1f));
		}
		
		return Mathf.Lerp(min, max, alpha);
	}
	
	
	public override float AiPriority ()
	{
		float priority = 0f;
		foreach(Attack attack in attacks)
		{
			priority += attack.AiPriority();
		}
		
		// An empty array divides 0 by 0, giving NaN.
		return priority / attacks.Length;
	}
	
	
	public override void UpdateAttack()
	{
		foreach(Attack attack in attacks)
		{
			attack.UpdateAttack();
		}
	}
}  

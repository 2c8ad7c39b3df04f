using System.Collections.Generic;
using UnityEngine;


/// <summary>
/// What a weapon fires: an attack is bound to its owner, equipment and weapon by Initialize, fired
/// with the shot's duration and attack speed, and answers the AI's and the tooltip's questions.
/// </summary>
public abstract class Attack : MonoBehaviour
{
	protected Player owner;
	
	protected Equipment equipment;
	
	protected Weapon weapon;
	
	protected bool userOwned;
	
	protected bool primaryHand;
	
	
	public abstract void Initialize(Player owner, Equipment equipment, Weapon weapon, bool primaryHand);
	
	public abstract void Cleanup();
	
	public abstract void UpdateAttack();
	
	/// <summary>
	/// Duration is the weapon's cooldown for this shot; attackSpeed is 1 at normal speed and higher
	/// when spun up or hastened.
	/// </summary>
	public abstract void FireAttack(float duration, float attackSpeed);
	
	/// <summary>
	/// Alpha runs from the shortest (0) to the longest (1) reach of the attack.
	/// </summary>
	public abstract float AttackRange(float alpha, bool useAiRange);
	
	public abstract float TravelTime(float alpha);
	
	public abstract float AiPriority();
	
	public abstract bool IsOutsideAreaOfEffect(Vector3 position);
	
	public abstract bool CanAttack();
	
	public abstract void BuildAttackDescription(List<object> description, Weapon weapon);
}

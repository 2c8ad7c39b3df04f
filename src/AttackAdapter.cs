/*
 * Base class for concrete attacks. Initialize binds the owner, equipment and weapon. FireAttack
 * then either finishes at once or waits for the character animation's impact callback before
 * calling the subclass's CompleteAttack. Subclasses supply the origin, travel speed, range,
 * completion and muzzle flash, and can call PlayEffects for one shot's thrust, recoil, shake,
 * sound, animation and flash. Recoil and muzzle flash keep per-instance timers that Update counts
 * down every frame, which limits how often they repeat during rapid fire. Static helpers push
 * rigidbodies and destructibles on impact.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using System.Collections;


public abstract class AttackAdapter : Attack
{	
	protected Transform cursor;
	
	public CharacterAnimation.AttackAnimationType animationType;
	
	public DamageProperties damageProperties;
	
	public bool pitchFireSound = true;
	
	public AudioEmitter fireSound;
	
	public bool emitMeleeAttackSound;

	/// <summary>
	/// The fraction of the full range reported for AI queries, so 0.75 turns a 10-unit attack into
	/// 7.5 for the AI.
	/// </summary>
	[Range(0f, 1f)]	
	public float aiRangeModifier = 0.75f;
	
	public float animatedThrustStrength;
	
	public AnimationCurve animatedThrustCurve;
	
	public float shakeStrength = 0.1f;
	
	public float shakeDuration = 0.1f;
	
	public float recoil;
	
	/// <summary>
	/// Recoil already applied and not yet decayed. Update lowers it by RECOIL_DECAY_RATE per
	/// second, down to 0, and ApplyRecoilForce pushes only the part of recoil above it.
	/// </summary>
	private float recoilValue;
	
	[Range(0f, 1f)]
	public float noise = 1f;
	
	public float actionIncreaseAmount = 0.1f;

	[FormerlySerializedAs("animationControlledImpact")]
	public bool animatedCompletion;

	public float muzzleFlashTime;

	/// <summary>
	/// Seconds left before another muzzle flash may fire. It keeps falling below zero while idle,
	/// and TryFireMuzzleFlash treats any value at or below zero as ready.
	/// </summary>
	private float muzzleFlashCooldown;
	
	private static readonly float RECOIL_MULTIPLIER = 1.33f;
	
	private static readonly float RECOIL_DECAY_RATE = 200f;

	public static bool OnlyUserEmitsNoise = true;
	
	
	public delegate void Action();
	
	
	public override void Initialize(Player owner, Equipment equipment, Weapon weapon, bool primaryHand)
	{
		this.owner = owner;
		this.equipment = equipment;
		this.weapon = weapon;
		this.userOwned = equipment.userOwned;
		this.primaryHand = primaryHand;
	}
	
	
	public override void Cleanup()
	{
		this.owner = null;
		this.equipment = null;
	}
	
	
	protected Vector3 CursorPosition()
	{
		return equipment.GetCursorPosition();
	}
	
	
	public bool IsUserEquipped()
	{
		return userOwned;
	}
	
	
	public override void UpdateAttack()
	{
		
	}
	
	
	/// <summary>
	/// Uses the straight-line distance from GetOrigin to the cursor at the speed for alpha, so 12
	/// units at speed 6 gives 2 seconds. This is float division, so a speed of 0 gives infinity (or
	/// NaN at zero distance) instead of throwing.
	/// </summary>
	public override float TravelTime(float alpha)
	{
		float speed = TravelSpeed(alpha);
		float distance = DistanceToCursor();
		return distance/speed;
	}
	
	
	
	public abstract Vector3 GetOrigin();
	
	public abstract float TravelSpeed(float alpha);


	private float DistanceToCursor()
	{
		Vector3 origin = GetOrigin();
		Vector3 target = equipment.GetCursorPosition();
		return (target - origin).magnitude;
	}
	
	
	/// <summary>
	/// Only AI queries are scaled by aiRangeModifier; all others get the subclass range unchanged.
	/// </summary>
	public override float AttackRange(float alpha, bool useAiRange)
	{
		float range = AttackRange(alpha);
		return (useAiRange ? aiRangeModifier : 1f)*range;
	}
	
	
	public override float AiPriority ()
	{
		return 1f;
	}
	
	
	
	protected abstract float AttackRange(float alpha);
	
	
	/// <summary>
	/// Waits in scaled game time on a coroutine owned by this component. The action is lost if the
	/// GameObject is deactivated or destroyed before the delay ends.
	/// </summary>
	protected void ScheduleDelayedAction(Action action, float delay)
	{
		StartCoroutine(DelayedAction(action, delay));
	}
	
	
	protected IEnumerator DelayedAction(Action action, float delay)
	{
		yield return new WaitForSeconds(delay);
		action();
	}
	
	
	/// <summary>
	/// Camera shake happens only for the user's own equipment. Recoil and muzzle flash can be
	/// skipped here while their timers are still running.
	/// </summary>
	protected void PlayEffects(float duration, float attackSpeed)
	{
		ApplyAnimatedThrust();
		ApplyRecoilForce();
		ApplyCameraShake();
		IncreaseAction();
		EmitFireSound(attackSpeed);
		PlayAttackSound();
		PlayAttackAnimation(duration);
		TryFireMuzzleFlash();
	}
	
	
	protected void EmitFireSound(float attackSpeed)
	{
		if(fireSound == null)
			return;
		
		// Emit can return null, so the pitch is set from attackSpeed only when an emitter came
		// back.
		OneshotAudioSource emitter = fireSound.Emit();
		if(emitter != null && pitchFireSound)
			emitter.SetDefaultPitch(attackSpeed);
	}
	
	
	public override void FireAttack(float duration, float attackSpeed)
	{
		if(animatedCompletion)
			equipment.characterAnimation.ScheduleMeleeImpact(ImpactAnimationCompleted, primaryHand);
		else
			CompleteAttack();
	}
	
	
	/// <summary>
	/// The animation callback can arrive after Cleanup has cleared equipment, so a late impact for
	/// an unequipped weapon is dropped.
	/// </summary>
	private void ImpactAnimationCompleted()
	{
		if(equipment == null)
			return;
		
		CompleteAttack();
	}
	
	
	protected abstract void CompleteAttack();
	
	
	protected void PlayAttackSound()
	{
		if(emitMeleeAttackSound)
			owner.GetVoice().TryEmitMeleeAttack();
	}
	
	
	protected void PlayAttackAnimation(float duration)
	{
		if(animationType == CharacterAnimation.AttackAnimationType.None)
			return;
		
		equipment.characterAnimation.SetWaitingForCalmEvent(false);
		equipment.characterAnimation.TriggerAttack(animationType, duration, primaryHand);
	}
	
	
	protected void TryEmit(AudioEmitter emitter)
	{
		if(emitter != null)
			emitter.Emit();
	}
	
	
	protected void TryEmit(AudioEmitter emitter, Vector3 position)
	{
		if(emitter != null)
			emitter.EmitAtPoint(position);
	}
	
	
	private void ApplyCameraShake()
	{
		if(!IsUserEquipped())
			return;
		
		if(shakeStrength > 0f)
		{
			MultiShake shake = Level.current.cameraControl.multiShake;
			shake.ApplyShake(shakeStrength, shakeDuration);
		}
	}
	
	
	private void ApplyAnimatedThrust()
	{
		if(animatedThrustStrength == 0f)
			return;
		
		AnimationCurve thrustCurve = animatedThrustCurve;
		float thrustStrength = animatedThrustStrength;
		owner.movement.AddAnimatedThrust(thrustCurve, thrustStrength);
	}
	
	
	private void ApplyRecoilForce()
	{
		if(recoil <= 0f)
			return;
		
		// With recoil 5 and 3 still undecayed, only 2 is applied. recoilValue then jumps back to 5
		// and decays at 200 per second, so after 0.025 s a full 5 applies again.
		float currentRecoil = Mathf.Max(0f, recoil - recoilValue);
		
		if(currentRecoil <= 0f)
			return;
		
		recoilValue = Mathf.Max(recoilValue, recoil);
		
		// The push is opposite the attack's facing, flattened so it never lifts the owner. The
		// velocity change is force over mass: recoil 3 gives 3.99, which on a mass-2 body adds
		// about 2.
		Vector3 recoilDirection = -transform.forward;
		recoilDirection.y = 0f;
		Rigidbody body = owner.body;
		float force = currentRecoil*RECOIL_MULTIPLIER;
		body.velocity += recoilDirection * force / body.mass;
	}
	
	
	private void IncreaseAction()
	{
		Level.current.cameraControl.TryIncreaseAction(actionIncreaseAmount);
	}
	
	
	private void TryFireMuzzleFlash()
	{
		// The flash fires at most once per muzzleFlashTime; with a time of 0, every shot flashes.
		if(muzzleFlashCooldown <= 0f)
		{
			FireMuzzleFlash();
			muzzleFlashCooldown = muzzleFlashTime;
		}
	}
	
	
	protected void Update()
	{
		muzzleFlashCooldown -= Time.deltaTime;
		recoilValue -= RECOIL_DECAY_RATE * Time.deltaTime;
		recoilValue = Mathf.Max(0f, recoilValue);
	}
	
	
	protected abstract void FireMuzzleFlash();
	
	
	/// <summary>
	/// hitPoint is ignored here. The impulse along direction is scaled by impactForce, and the
	/// physics engine divides it by the body's mass.
	/// </summary>
	public static void ImpactRigidbody(Rigidbody rigidbody, Vector3 hitPoint, Vector3 direction, DamageProperties damage)
	{
		ApplyForce(rigidbody, direction, damage.impactForce);
	}
	
	
	protected static void ApplyForce(Rigidbody rigidbody, Vector3 direction, float strength)
	{
		rigidbody.AddForce(direction * strength, ForceMode.Impulse);
	}
	
	
	public static void ImpactDestructible(Destructible destructible, Vector3 hitPoint, Vector3 direction, 
	                                   DamageProperties damage, Player attacker, Weapon weapon)
	{
		destructible.ApplyImpactForce(hitPoint, direction, damage);
		destructible.DealImpactDamage(hitPoint, direction, damage, attacker, weapon);
	}
	
	
	/// <summary>
	/// Editor view: red shows the area of effect, and green shows the range at alpha 0 and alpha 1.
	/// </summary>
	protected virtual void OnDrawGizmosSelected()
	{
		Gizmos.color = new Color(1f, 0f, 0f, 0.25f);
		Gizmos.DrawSphere(transform.position, damageProperties.areaOfEffect);
		Gizmos.color = new Color(0f, 1f, 0f, 0.25f);
		Gizmos.DrawSphere(transform.position, AttackRange(0f));
		Gizmos.DrawSphere(transform.position, AttackRange(1f));		
	}
}  

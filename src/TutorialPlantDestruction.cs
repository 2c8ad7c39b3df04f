/*
 * Tracks a tutorial plant until its health reaches zero, then flips the on and off animators,
 * plays completion feedback and disables itself. Each damage event resets a timer, and the plant
 * animation's playback speed follows damageReactionSpeed evaluated at the time since the last hit.
 */
using UnityEngine;

public class TutorialPlantDestruction : MonoBehaviour
{
	/// <summary>
	/// Point that indicates where to shoot.
	/// </summary>
	public Target target;

	public Destructible plant;
	public Animation completionAnimation;
	public AudioEmitter completionSound;
	public Animation plantAnimation;
	public AnimationCurve damageReactionSpeed;
	float damageReactionTimer;
	
	public Animator[] animatorsTurnedOn;
	public Animator[] animatorsTurnedOff;

	public void Start()
	{
		plant.onDamaged += HandlePlantDamage;
	}
	
	/// <summary>
	/// Called every frame.
	/// </summary>
	public void Update()
	{
		var isPlantDead = IsPlantDead();
		
		if (isPlantDead)
		{
			foreach (var animator in animatorsTurnedOn)
			{
				animator.SetBool("State", true);
			}
			foreach (var animator in animatorsTurnedOff)
			{
				animator.SetBool("State", false);
			}

			if (completionAnimation != null)
			{
				completionAnimation.Play();
			}

			if (completionSound != null)
			{
				completionSound.Emit();
			}

			enabled = false;
		}

		// Still runs in the frame the component disables itself, and not after that.
		UpdateDamageReaction();
	}

	void UpdateDamageReaction()
	{
		damageReactionTimer += Time.deltaTime;
		var time = damageReactionTimer;
		var speed = damageReactionSpeed.Evaluate(time);
		var clip = plantAnimation.clip;
		// Looks up the state by the clip's name, so plantAnimation.clip must be set.
		var state = plantAnimation[clip.name];
		state.speed = speed;
	}

	public void HandlePlantDamage(Destructible victim, DamageInfo info, float absorbed)
	{
		damageReactionTimer = 0f;
	}

	bool IsPlantDead()
	{
		return plant.GetHealthValue() <= 0;
	}
}

/*
 * Drives a projectile through Inactive, Countdown, Triggering and Exploding. Awake routes the
 * projectile's callbacks to this component. Contact while inactive starts the countdown, and
 * expiry while inactive jumps straight to triggering. Update advances a shared timer and moves on
 * once the current state's delay passes: triggering plays the sound and effects, exploding calls
 * Explode, and Destroy follows after explodeDelay. Every state change resets the timer and can
 * fire an animator trigger.
 */
using UnityEngine;

public class TimedActivator : MonoBehaviour{

	[SerializeField]
	private Projectile projectile;

	[Header("CountDown")]
	[SerializeField]
	private float countdownDelay = 3.0f;
	[SerializeField]
	private float triggerDelay = 0.25f;

	[Header("Triggering")]
	[SerializeField]
	private EffectPool triggerWorldEffect;
	[SerializeField]
	private EffectPool triggerLocalEffect;
	[SerializeField]
	private AudioEmitter triggerSound;
	[Header("Exploding")]
	[SerializeField]
	private float explodeDelay;

	[Header("Animation")]
	public Animator animator;
	public string animatorTriggerInactive;
	public string animatorTriggerCountdown;
	public string animatorTriggerTriggering;
	public string animatorTriggerExploding;

	public enum State {
		Inactive,
		Countdown,
		Triggering,
		Exploding
	}

	private State state;
	private float stateTimer;

	protected void Awake() {
		// Both impact variants and the trigger handler lead to the same countdown start.
		projectile.onImpactCollision = HandleImpact;
		projectile.onImpactCollider = HandleImpact;
		projectile.onInitialize = HandleInitialize;
		projectile.onTrigger = HandleTrigger;
		projectile.onExpire = HandleExpire;
	}

	public void HandleInitialize( Projectile source ) {
		Become( State.Inactive, animatorTriggerInactive );
	}

	public void HandleImpact( Projectile source, Collision collision ) {
		HandleImpact( source, collision.collider );
	}

	public void HandleImpact( Projectile source, Collider collider ) {

		// Only the first contact counts; later hits during the countdown do not restart it.
		if( state == State.Inactive ) {
			StartCountdown();
		}
	}

	public void HandleTrigger( Projectile source, Collider other ) {

		if( state == State.Inactive ) {
			StartCountdown();
		}
	}

	public void HandleExpire( Projectile source ) {

		// Expiry before any contact skips the countdown.
		if( state == State.Inactive ) {
			StartTriggering();
		}
	}

	private void StartTriggering() {
		Become( State.Triggering, animatorTriggerTriggering );

		if( triggerSound != null ) {
			triggerSound.Emit();
		}
		if( triggerLocalEffect.prototype != null ) {
			triggerLocalEffect.FireAndCleanup();
		}
		if( triggerWorldEffect.prototype != null ) {
			// The world effect goes under the level's temporary root rather than under the
			// projectile, starting at its own root's current position.
			var parentTransform = Level.current.temporaryRoot;
			var origin = triggerWorldEffect.root.position;
			triggerWorldEffect.FireAndCleanup( parentTransform, origin );
		}
	}

	private void StartCountdown() {
		Become( State.Countdown, animatorTriggerCountdown );
	}

	private void StartExploding() {
		Become( State.Exploding, animatorTriggerExploding );
		projectile.Explode();
	}

	private void Become( State state, string triggerName ) {

		this.state = state;
		this.stateTimer = 0.0f;

		if( animator != null ) {
			// An empty name means no animator trigger for that state.
			if( triggerName.Length > 0 ) {
				animator.SetTrigger( triggerName );
			}
		}
	}

	public void Update() {
		
		// The timer also runs while Inactive, but no check reads it in that state.
		stateTimer += Time.deltaTime;

		// Become zeroes the timer, so later checks in the same frame fail when delays are not
		// negative. With the defaults, the explosion comes just over 3.25 seconds after the first
		// contact.
		if(state == State.Countdown && stateTimer > countdownDelay ) {
			StartTriggering();
		}

		if( state == State.Triggering && stateTimer > triggerDelay ) {
			StartExploding();
		}

		if( state == State.Exploding && stateTimer > explodeDelay ) {
			projectile.Destroy();
		}
	}
}

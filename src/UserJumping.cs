/*
 * Handles jumping and dodging for one user. Update ticks the jump cooldown and passes a Jump press
 * to TryJump. While the animator is in the jumping or flying state, Update watches for a body that
 * is not rising near the ground and plays the landing trigger and sound. TryJump checks CanJump,
 * fires the jump animation and starts a coroutine that applies the force. awaitingForceApplication
 * blocks new jumps and landing checks until that coroutine ends.
 */
using UnityEngine;
using System.Collections;

public class UserJumping : MonoBehaviour {

	public PlayerFeet feet;
	public UserPlayer user;

	public Animator animator {
		get {
			return user.animator;
		}
	}

	public PlayerMovement movement {
		get {
			return user.movement;
		}
	}

	[Header("Effects")]
	public EffectPool jumpEffects;
	public EffectPool dodgeEffectsVertical;
	public EffectPool dodgeEffectsLeft;
	public EffectPool dodgeEffectsRight;

	[Header("Sounds")]
	public AudioEmitter jumpSoundSand;
	public AudioEmitter jumpSoundGround;
	public AudioEmitter landSoundSand;
	public AudioEmitter landSoundGround;

	[Header("Animator")]
	public string jumpingStateName = "Jumping";
	public string flyingStateName = "Flying";
	public string movingStateName = "Walking";
	public string jumpTriggerName = "JumpStart";

	[Header("Settings")]
	public float jumpDelay = 1.5f;
	public float jumpSpeed = 1.5f;
	public float dodgeSpeedDirectional = 1.5f;
	public float dodgeSpeedUpwards = 1.5f;
	public bool  jumpRequiresMovingState = false;
	public float landingHeight = 0.1f;
	public float jumpAnticipationDelay = 0.1f;
	public float dodgeSidewaysDeviationDegrees = 30.0f;
			
	private float  jumpCooldown = 0.0f;
	private bool   awaitingForceApplication = false;

	public void Update() {

		// The cooldown does not tick while the level is not playing.
		if( !Level.current.IsPlaying() ) {
			return;
		}

		jumpCooldown -= Time.deltaTime;

		InputController input = user.inputController;

		if( input.GetInputPressed( InputType.Jump ) ) {
			TryJump( true );
		}

		if( CanLand() ) {
			if( user.body.velocity.y <= 0 && feet.CastBelow( landingHeight, feet.groundLayers ) ) {

				// Play landing effects & animations
				animator.SetTrigger("JumpEnd");

				// Play the landing sound
				bool sand = feet.CastBelow( landingHeight, feet.sandLayers );

				if( sand ) {
					landSoundSand.Emit();
				} else {
					landSoundGround.Emit();
				}
			}
		}
	}

	private bool CanLand() {

		if( awaitingForceApplication ) {
			return false;
		}

		if( animator.IsInTransition(0) ) {
			return false;
		}

		return InJumpingState() || InFlyingState();
	}

	private void TryJump( bool debug ) {

		if( !CanJump( debug ) ) {
			return;
		}

		user.ActivateDodging();


		// Speak
		user.voice.TryEmitJump();

		// Start playing jump animation
		animator.SetTrigger( jumpTriggerName );
		// Apply the actual jump force after the user has jumped up
		awaitingForceApplication = true;
		this.StartCoroutine( ApplyJumpForceScripted() );
	}

	public bool CanJump( bool debug ) {

		bool inTransition = animator.IsInTransition( 0 );
		bool inMovingState = InMovingState();

		// Can't jump while interacting with something
		if( inTransition ) {
			return false;
		}

		// Can only jump when walking
		if( !inMovingState && jumpRequiresMovingState ) {
			return false;
		}

		// Check if onGround
		if( !feet.IsOnGround() ) {
			return false;
		}

		// Check if cooled down
		if( jumpCooldown > 0.0f ) {
			return false;
		}

		// Blocks another jump until the coroutine finishes. For a plain jump, that takes at least
		// jumpAnticipationDelay.
		if( awaitingForceApplication ) {
			return false;
		}
		
		return true;
	}

	private bool InJumpingState() {
		return animator.GetCurrentAnimatorStateInfo(0).IsName( jumpingStateName );
	}

	private bool InFlyingState() {
		return animator.GetCurrentAnimatorStateInfo(0).IsName( flyingStateName );
	}

	private bool InMovingState() {
		return animator.GetCurrentAnimatorStateInfo(0).IsName( movingStateName );
	}

	private IEnumerator ApplyJumpForceScripted() {

		float multiplier = 1.0f;

		Vector3 upDirection = Vector3.up;
		// The direction is read once, at jump time. With no move input it is zero, so no dodge is
		// attempted.
		Vector3 dodgeDirection = movement.GetMove().normalized;
		bool  dodgePossible = dodgeDirection != Vector3.zero;

		// The mutation is only tried when there is a direction. A failed try falls back to a plain
		// jump.
		if( dodgePossible && user.mutations.TryUseMutation( MutationType.Dodging ) ) {

			// Example: move (1,0,0) with both dodge speeds at 1.5 adds (1.5,1.5,0). The thrust is
			// added to the current velocity, not set as the velocity.
			Vector3 thrust = dodgeDirection * dodgeSpeedDirectional + upDirection * dodgeSpeedUpwards;

			user.body.velocity += thrust * multiplier;

			// A dodge applies at once with no anticipation wait. The cooldown starts when the
			// force is applied, not when the key is pressed.
			jumpCooldown = jumpDelay;

			// Dodge effects
			EffectPool dodgeEffects = GetDodgeEffectPool( dodgeDirection ); 
			if( dodgeEffects.prototype != null ) {
				Vector3 origin = user.transform.position;
				// The effect is fired along -thrust, opposite the dodge.
				dodgeEffects.Fire( user.transform, origin, -thrust, true );
			}

		} else {

			yield return new WaitForSeconds( jumpAnticipationDelay );

			Vector3 thrust = upDirection * jumpSpeed;
			user.body.velocity += thrust * multiplier;

			jumpCooldown = jumpDelay;

			if( jumpEffects.prototype != null ) {
				Vector3 origin = user.transform.position;
				jumpEffects.Fire( user.transform, origin, true );
			}
		}

		// The surface is sampled when the force lands, which for a plain jump is after the wait.
		if( feet.IsOnSand() ) {
			jumpSoundSand.Emit();
		} else {
			jumpSoundGround.Emit();
		}

		// Cleared last, so jumping and landing checks stay blocked for the whole coroutine.
		awaitingForceApplication = false;
	}

	private EffectPool GetDodgeEffectPool( Vector3 dodgeDirection ) {

		Transform reference = Level.current.cameraControl.rotationTransform;

		// Get North-West movement vector
		Vector3 movementNW = reference.InverseTransformDirection( -dodgeDirection );
		// Convert to horizontal degrees angle
		float movementDegrees = Mathf.Atan2( movementNW.z, movementNW.x ) * Mathf.Rad2Deg;

		// West is 180 degrees
		float leftDegrees = 180.0f;
		// East is 0 degrees
		float rightDegrees = 0.0f;

		// By default face upwards
		var dodgeEffects = dodgeEffectsVertical;

		// Deviate slightly for each direction 
		float toLeft = Mathf.Abs( Mathf.DeltaAngle( movementDegrees, leftDegrees ) );
		// With a 30° deviation: a dodge along local +x reverses to 180° and picks the left pool. A
		// dodge along +z gives -90°, which is 90° from both sides, so the vertical pool stays.
		if( toLeft < dodgeSidewaysDeviationDegrees ) {
			dodgeEffects = dodgeEffectsLeft;
		} else {
			float toRight = Mathf.Abs( Mathf.DeltaAngle( movementDegrees, rightDegrees ) );
			if( toRight < dodgeSidewaysDeviationDegrees ) {
				dodgeEffects = dodgeEffectsRight;
			}
		}

		return dodgeEffects;
	}
}

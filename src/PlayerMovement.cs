using UnityEngine;

/// <summary>
/// Moves a character's body by a move vector (length 1 is full speed), adds the animated thrust of
/// attacks, feeds the speed to the animator and plays footsteps.
/// </summary>
public class PlayerMovement : MonoBehaviour
{
	public Rigidbody body;
	public PlayerFeet feet;
	public Transform facing;

	public float maxSpeed = 4f;
	public float acceleration = 40f;

	/// <summary>
	/// The share of acceleration left in the air, so jumps and dodges keep their momentum.
	/// </summary>
	[Range(0f, 1f)]
	public float airControl = 0.1f;

	[Header("Animator")]
	public string speedParameter = "Speed";

	[Header("Footsteps")]
	public AudioEmitter footstepSoundGround;
	public AudioEmitter footstepSoundSand;
	public float stepLength = 1.2f;

	private Animator animator;
	private Vector3 move;
	private AnimationCurve thrustCurve;
	private float thrustStrength;
	private float thrustTime;
	private float stepProgress;

	public void Initialize(Animator animator)
	{
		this.animator = animator;
	}

	public void SetMove(Vector3 move)
	{
		this.move = move;
	}

	public Vector3 GetMove()
	{
		return move;
	}

	public void ResetMove()
	{
		move = Vector3.zero;
	}

	/// <summary>
	/// The curve gives the thrust along the facing over time since the attack, times strength; a
	/// new thrust replaces the one running.
	/// </summary>
	public void AddAnimatedThrust(AnimationCurve curve, float strength)
	{
		thrustCurve = curve;
		thrustStrength = strength;
		thrustTime = 0f;
	}

	private Vector3 GetThrust()
	{
		if (thrustCurve == null || thrustCurve.length == 0)
		{
			return Vector3.zero;
		}
		float end = thrustCurve.keys[thrustCurve.length - 1].time;
		if (thrustTime > end)
		{
			return Vector3.zero;
		}
		return facing.forward * thrustCurve.Evaluate(thrustTime) * thrustStrength;
	}

	/// <summary>
	/// Without updateVelocity (a stunned character) the body keeps whatever velocity it has.
	/// Only the horizontal velocity is steered; falling is left to gravity.
	/// </summary>
	public void UpdateMovement(bool updateVelocity)
	{
		thrustTime += Time.deltaTime;
		if (!updateVelocity)
		{
			return;
		}
		Vector3 target = move * maxSpeed + GetThrust();
		target.y = 0f;
		Vector3 velocity = body.velocity;
		Vector3 horizontal = new Vector3(velocity.x, 0f, velocity.z);
		float control = feet.IsOnGround() ? 1f : airControl;
		horizontal = Vector3.MoveTowards(horizontal, target, acceleration * control * Time.deltaTime);
		body.velocity = new Vector3(horizontal.x, velocity.y, horizontal.z);
	}

	private float GetHorizontalSpeed()
	{
		Vector3 velocity = body.velocity;
		return new Vector2(velocity.x, velocity.z).magnitude;
	}

	/// <summary>
	/// The speed parameter is 1 at maxSpeed.
	/// </summary>
	public void UpdateAnimation()
	{
		animator.SetFloat(speedParameter, GetHorizontalSpeed() / maxSpeed);
	}

	/// <summary>
	/// One step sound for every stepLength walked on the ground; the air counts for nothing.
	/// </summary>
	public void UpdateFootsteps()
	{
		if (!feet.IsOnGround())
		{
			return;
		}
		stepProgress += GetHorizontalSpeed() * Time.deltaTime;
		if (stepProgress < stepLength)
		{
			return;
		}
		stepProgress -= stepLength;
		AudioEmitter sound = feet.IsOnSand() ? footstepSoundSand : footstepSoundGround;
		if (sound != null)
		{
			sound.Emit();
		}
	}
}

using UnityEngine;

/// <summary>
/// Passes a body's collisions on to its owner, which deals the damage; hard enough impacts also
/// play the collision sound.
/// </summary>
public class CollisionDamage : MonoBehaviour
{
	public delegate void CollisionHandler(GameObject source, Collision collision);

	/// <summary>
	/// Impacts at or below this speed deal nothing.
	/// </summary>
	public static readonly float minSpeed = 5f;
	public static readonly float damagePerSpeed = 2f;

	public AudioEmitter collisionSound;

	private CollisionHandler onCollision;

	public void Initialize(CollisionHandler onCollision)
	{
		this.onCollision = onCollision;
	}

	/// <summary>
	/// Damage grows with the speed above minSpeed. Example: 8 m/s deals (8 - 5) * 2 = 6.
	/// </summary>
	public static float ComputeDamage(float speed)
	{
		return Mathf.Max(0f, speed - minSpeed) * damagePerSpeed;
	}

	protected void OnCollisionEnter(Collision collision)
	{
		if (collisionSound != null && ComputeDamage(collision.relativeVelocity.magnitude) > 0f)
		{
			collisionSound.Emit();
		}
		if (onCollision != null)
		{
			onCollision(gameObject, collision);
		}
	}
}

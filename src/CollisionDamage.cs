using UnityEngine;

/// <summary>
/// Reports the collisions of its body to a handler, which deals the damage, and plays a sound when
/// a collision is hard enough to hurt.
/// </summary>
public class CollisionDamage : MonoBehaviour
{
	public delegate void CollisionHandler(GameObject source, Collision collision);

	// Collisions at or below this speed do no damage.
	private static readonly float MIN_DAMAGE_SPEED = 5f;

	// Damage per unit of speed above MIN_DAMAGE_SPEED.
	private static readonly float DAMAGE_PER_SPEED = 2f;

	public AudioEmitter collisionSound;
	private CollisionHandler onCollision;

	public void Initialize(CollisionHandler onCollision)
	{
		this.onCollision = onCollision;
	}

	/// <summary>
	/// 5 m/s or less does nothing and 8 m/s deals 6.
	/// </summary>
	public static float ComputeDamage(float speed)
	{
		return Mathf.Max(0f, speed - MIN_DAMAGE_SPEED) * DAMAGE_PER_SPEED;
	}

	protected void OnCollisionEnter(Collision collision)
	{
		if (collisionSound != null && ComputeDamage(collision.relativeVelocity.magnitude) > 0f)
		{
			collisionSound.Emit();
		}
		onCollision(gameObject, collision);
	}
}

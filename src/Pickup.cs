using UnityEngine;

/// <summary>
/// Something lying in the level that a user can take by touching it or by selecting it and pressing
/// an equip button. Its trigger collider is tagged "Pickup"; UserPickups finds this component in the
/// collider's parents. A launched pickup can't be taken until its pickup delay has passed, and a
/// pickup bound to a user serves only that user.
/// </summary>
public abstract class Pickup : MonoBehaviour
{
	public string popupName;
	public ResourceType resourceType;
	public int level;
	public Sprite icon;
	public Rigidbody body;

	[Header("Launch")]
	public float pickupDelay = 0.5f;
	public float launchSpeed = 2f;
	public float launchHeight = 4f;

	private UserPlayer boundUser;
	private float usableTime = float.NegativeInfinity;
	/// <summary>
	/// Set once a single-use pickup has served, so a second user touching it in the same step gets
	/// nothing.
	/// </summary>
	protected bool spent;

	public virtual bool CanUse(UserPlayer user)
	{
		if (spent || Time.time < usableTime)
		{
			return false;
		}
		return boundUser == null || boundUser == user;
	}

	public abstract void Use(UserPlayer user);

	/// <summary>
	/// Ends a single-use pickup; the object goes at the end of the frame.
	/// </summary>
	protected void Spend()
	{
		spent = true;
		Destroy(gameObject);
	}

	public virtual int GetLevel()
	{
		return level;
	}

	public virtual bool IsRusty()
	{
		return false;
	}

	public virtual Sprite GetIcon()
	{
		return icon;
	}

	public void SetUserBound(UserPlayer user)
	{
		boundUser = user;
	}

	public void RemovePickupDelay()
	{
		usableTime = float.NegativeInfinity;
	}

	protected void StartPickupDelay()
	{
		usableTime = Time.time + pickupDelay;
	}

	/// <summary>
	/// Tosses the pickup up and out in a random horizontal direction, e.g. from a crate or a dying
	/// mutant, and starts its pickup delay.
	/// </summary>
	public void LaunchAtRandom()
	{
		Vector2 direction = Random.insideUnitCircle.normalized;
		Launch(new Vector3(direction.x, 0f, direction.y) * launchSpeed + Vector3.up * launchHeight);
	}

	protected void Launch(Vector3 velocity)
	{
		body.isKinematic = false;
		body.velocity = velocity;
		StartPickupDelay();
	}
}

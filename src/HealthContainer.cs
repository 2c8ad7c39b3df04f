using UnityEngine;

/// <summary>
/// Health between zero and max. Damage takes at most what is left, healing fills at most to max.
/// </summary>
public class HealthContainer : MonoBehaviour
{
	public float value = 100f;
	public float max = 100f;

	public float GetValue()
	{
		return value;
	}

	/// <summary>
	/// NaN when max is zero.
	/// </summary>
	public float GetRatio()
	{
		return value / max;
	}

	public bool IsFull()
	{
		return value >= max;
	}

	/// <summary>
	/// Returns the health actually added. Example: 30 on 90/100 adds 10.
	/// </summary>
	public float Heal(float amount)
	{
		float healed = Mathf.Clamp(amount, 0f, Mathf.Max(0f, max - value));
		value += healed;
		return healed;
	}

	/// <summary>
	/// Returns the health actually taken. Example: 50 on 30 health takes 30 and leaves 0.
	/// </summary>
	public float DealDamage(float amount)
	{
		float absorbed = Mathf.Clamp(amount, 0f, Mathf.Max(0f, value));
		value -= absorbed;
		return absorbed;
	}
}

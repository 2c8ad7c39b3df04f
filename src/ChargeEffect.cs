using UnityEngine;

/// <summary>
/// Visual shown while a weapon charges: shown or hidden with the charge, its animators follow the
/// charge ratio, and pausing freezes them.
/// </summary>
public class ChargeEffect : MonoBehaviour
{
	public Animator[] animators;
	public string ratioParameter = "Charge";

	public void SetState(bool charging)
	{
		gameObject.SetActive(charging);
	}

	public void SetPaused(bool paused)
	{
		foreach (Animator animator in animators)
		{
			animator.speed = paused ? 0f : 1f;
		}
	}

	/// <summary>
	/// The ratio is passed on unclamped, so a charge held past its duration reads above 1.
	/// </summary>
	public void SetChargeRatio(float ratio)
	{
		foreach (Animator animator in animators)
		{
			animator.SetFloat(ratioParameter, ratio);
		}
	}
}

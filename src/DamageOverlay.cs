/*
 * Drives a full-screen damage tint. Damage raises a target intensity from two curves, one on the
 * absorbed amount and one on its share of total max health, and restarts the animation clock.
 * Update decays the target at a rate read from the health ratio, but only while a user is active
 * and the game is not over. LateUpdate eases a smoothed copy toward the target and mixes the tint
 * by that value times an animated curve.
 */
using UnityEngine;
using UnityEngine.UI;

public class DamageOverlay : MonoBehaviour 
{
	public Image image;
	private float animationTime = 0f;

	[Header("Smoothing")]
	private float smoothIntensity;
	public float animationSpeed = 1f;
	public float decayRateMultiplier = 1f;
	public float smoothingSpeed = 10f;
	public AnimationCurve animatedMultiplier;

	private float intensity;
	public AnimationCurve intensityFromDamageValue;
	public AnimationCurve intensityFromDamageRatio;
	public AnimationCurve decayFromHealthRatio;

	[Header("Tint")]
	public Color lowIntensityTint = new Color(1f, 0f, 0f, 0f);
	public Color highIntensityTint = new Color(1f, 0f, 0f, 0.5f);

	public void InitializeUI()
	{
		// Visibility comes from a persisted setting and is applied only when a level exists.
		if(Level.current != null)
		{
			SetVisible(Persistency.VignetteVisible.value);
		}
	}

	public void ResetUI()
	{
		smoothIntensity = 0f;
		intensity = 0f;
		animationTime = 0f;
	}

	public void SetVisible(bool visible)
	{
		gameObject.SetActive(visible);
	}

	public void ShowUI()
	{
		gameObject.SetActive(true);
	}

	public void HideUI()
	{
		gameObject.SetActive(false);
	}

	protected void Update()
	{
		UpdateUI();
	}

	public void UpdateUI()
	{
		animationTime += animationSpeed * Time.deltaTime;

		if(!Level.current.HasActiveUser(null))
			return;

		if(PlaySession.current.IsGameOver()) 
			return;

		DecayIntensity();
	}

	private void DecayIntensity()
	{
		var level = Level.current;
		
		float healthValue = level.GetTotalHealthValue();
		float healthMax = level.GetTotalHealthMax();
		float healthRatio = healthValue / healthMax;

		float basedOnHealth = decayFromHealthRatio.Evaluate(healthRatio);
		float decay = decayRateMultiplier * basedOnHealth * Time.deltaTime;
		// The clamp to the 0..1 range keeps decay from pushing the intensity below zero.
		intensity = Mathf.Clamp01(intensity - decay);
	}

	public void HandleOnHealed(Destructible victim, float amount)
	{
		// Healing snaps the smoothed value to the current target instead of letting it ease.
		smoothIntensity = intensity;
	}

	public void HandleOnDamaged(Destructible victim, DamageInfo info, float absorbed)
	{
		if(info.amount <= 0f)
			return;

		var level = Level.current;

		float damage = absorbed;
		float ratio = damage / level.GetTotalHealthMax();
		float intensity = intensityFromDamageValue.Evaluate(damage) + intensityFromDamageRatio.Evaluate(ratio);

		// Taking the max with the old value means a negative curve sum never lowers the intensity;
		// for example, 0.3 plus -0.1 stays 0.3.
		this.intensity = Mathf.Max(this.intensity + intensity, this.intensity);
		this.smoothIntensity = this.intensity;
		animationTime = 0f;
	}

	private void LateUpdate()
	{
		SmoothIntensity();
		UpdateTint();
	}

	private void SmoothIntensity()
	{
		// An infinite speed disables easing. Otherwise Mathf.Lerp clamps alpha to 1, so a long
		// frame jumps straight to the target.
		if(float.IsPositiveInfinity(smoothingSpeed))
		{
			smoothIntensity = intensity;
		}
		else
		{
			float alpha = smoothingSpeed * Time.deltaTime;
			smoothIntensity = Mathf.Lerp(smoothIntensity, intensity, alpha);
		}
	}

	private void UpdateTint()
	{
		float multiplier = animatedMultiplier.Evaluate(animationTime);
		float mixRatio = multiplier * smoothIntensity;
		image.color = Color.Lerp(lowIntensityTint, highIntensityTint, mixRatio);
	}
}

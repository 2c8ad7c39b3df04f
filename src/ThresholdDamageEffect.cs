/*
 * Fires the damage effect once absorbed damage adds up to the threshold, then resets the total.
 * For example, with a threshold of 10, hits of 4, 4 and 3 fire on the third.
 */
using UnityEngine;

public class ThresholdDamageEffect : DamageEffect
{
	public float damageEffectThreshold = 10f;
	public bool storeDamageAmount = true;
	float damageEffectCapacity;
	public override bool EvaluateDamage(DamageInfo info, float absorbed)
	{
		if (absorbed > 0f)
		{
			damageEffectCapacity += absorbed;
			if (damageEffectCapacity >= damageEffectThreshold)
			{
				damageEffectCapacity = 0f;
				CreateDamageEffect(info, absorbed);
				return true;
			}
		}
		// With storeDamageAmount off, any total below the threshold is discarded, so a single hit
		// must reach it on its own.
		if (!storeDamageAmount)
		{
			damageEffectCapacity = 0f;
		}
		return false;
	}
}

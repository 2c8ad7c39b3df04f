using UnityEngine;

/// <summary>
/// Shows that a body was hurt: splats at the hit, a decal sprayed along the hit's direction and a
/// sound. This base fires on every hit that took damage; subclasses decide when to fire.
/// </summary>
public class DamageEffect : MonoBehaviour
{
	public EffectPool splats;
	public Decal decal;
	public float decalSpraySpeed = 3f;
	public AudioEmitter sound;

	/// <summary>
	/// Returns whether the effect fired.
	/// </summary>
	public virtual bool EvaluateDamage(DamageInfo info, float absorbed)
	{
		if (absorbed <= 0f)
		{
			return false;
		}
		CreateDamageEffect(info, absorbed);
		return true;
	}

	protected void CreateDamageEffect(DamageInfo info, float absorbed)
	{
		// A spray needs a horizontal direction; without one only the decal is skipped.
		if (decal != null && info.direction != Vector3.zero)
		{
			Level.current.decalManager.SprayDecalInDirection(transform, decal, info.point, info.direction, decalSpraySpeed);
		}
		Transform temporaryRoot = Level.current.temporaryRoot;
		splats.TryFireAndCleanup(temporaryRoot, info.point, -info.direction);
		if (sound != null)
		{
			sound.Emit();
		}
	}
}

using UnityEngine;

/// <summary>
/// A prop that can be shot apart: its model shows its damage, and when its health runs out it plays
/// its dying effects and is removed.
/// </summary>
public class DestructibleProp : MonoBehaviour
{
	public Destructible destructible;
	public DestructibleModel model;

	[Header("Dying Effects")]
	public EffectPool dyingEffects;
	public Decal dyingDecal;
	public AudioEmitter dyingSound;

	protected void Awake()
	{
		destructible.onDamaged += HandleDamage;
	}

	/// <summary>
	/// Only a hit that took health can kill, so the prop dies once.
	/// </summary>
	private void HandleDamage(Destructible victim, DamageInfo info, float absorbed)
	{
		if (model != null)
		{
			model.TryUpdateModel(destructible.GetHealthRatio());
		}
		if (absorbed > 0f && destructible.GetHealthValue() <= 0f)
		{
			CreateDyingEffect();
			Destroy(gameObject);
		}
	}

	public virtual void CreateDyingEffect()
	{
		Vector3 position = transform.position;
		dyingEffects.TryFireAndCleanup(Level.current.temporaryRoot, position, transform.rotation);
		if (dyingDecal != null)
		{
			DecalManager.SpawnDecalOnGround(dyingDecal, position);
		}
		if (dyingSound != null)
		{
			dyingSound.EmitAtPoint(position);
		}
	}
}

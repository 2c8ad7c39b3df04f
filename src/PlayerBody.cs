using UnityEngine;

/// <summary>
/// The body of a character that fights: its animator, where its info panel points, and the
/// effects of hits taken by its armor.
/// </summary>
public class PlayerBody : CharacterBody
{
	[Header("Player Components")]
	public Animator animator;
	public Transform infoTarget;

	[Header("Armor Damage Effects")]
	public DamageEffect armorDamageEffect;

	/// <summary>
	/// Hits the worn armor takes show the armor's effect rather than the body's.
	/// </summary>
	public virtual void OnArmorDamageTaken(Destructible victim, DamageInfo info, float absorbed)
	{
		if (armorDamageEffect != null)
		{
			armorDamageEffect.EvaluateDamage(info, absorbed);
		}
	}
}

using UnityEngine;

/// <summary>
/// The body of a character that fights, which also shows the hits its armor takes.
/// </summary>
public class PlayerBody : CharacterBody
{
	[Header("Armor Damage Effects")]
	public DamageEffect armorDamageEffect;

	/// <summary>
	/// Hits the worn armor takes show the armor's effect rather than the body's.
	/// </summary>
	public void OnArmorDamageTaken(Destructible victim, DamageInfo info, float absorbed)
	{
		if (armorDamageEffect != null)
		{
			armorDamageEffect.EvaluateDamage(info, absorbed);
		}
	}
}

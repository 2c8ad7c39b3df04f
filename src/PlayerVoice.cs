using UnityEngine;

/// <summary>
/// The lines every character speaks, under CharacterVoice's rules.
/// </summary>
public class PlayerVoice : CharacterVoice
{
	public AudioEmitter meleeAttackSound;

	public void TryEmitMeleeAttack()
	{
		TryEmitSound(meleeAttackSound, false);
	}
}

using UnityEngine;

/// <summary>
/// The user's character lines. Damage and death cut off whatever is being said; the others wait
/// for silence.
/// </summary>
public class UserVoice : PlayerVoice
{
	public AudioEmitter jumpSound;
	public AudioEmitter healedSound;
	public AudioEmitter seeNemesisSound;
	public AudioEmitter damagedSound;
	public AudioEmitter deathSound;

	public void TryEmitJump()
	{
		TryEmitSound(jumpSound, false);
	}

	public void TryEmitHealed()
	{
		TryEmitSound(healedSound, false);
	}

	public void TryEmitSeeNemesis()
	{
		TryEmitSound(seeNemesisSound, false);
	}

	public void TryEmitDamaged()
	{
		TryEmitSound(damagedSound, true);
	}

	public void TryEmitDeath()
	{
		TryEmitSound(deathSound, true);
	}
}

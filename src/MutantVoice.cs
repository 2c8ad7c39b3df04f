/*
 * Spawns one emitter per sound prefab under an anchor and offers one emit method per mutant sound,
 * plus a pain loop that keeps cycling looping clips. Initialize must run before any other call.
 * StartPainLoop marks the loop active and fades it in, Update replaces the current clip whenever
 * it stops playing while active, and StopPainLoop fades it out. Update stops any clip whose volume
 * reaches zero. All pain-loop work is skipped when no pain-loop prefabs are set.
 */
using UnityEngine;

public class MutantVoice : PlayerVoice
{
	[Header("Audio Emitters")]
	public AudioEmitter alertSoundPrefab;
	public AudioEmitter alertedSoundPrefab;
	public AudioEmitter idleSoundPrefab; 	// When inactive, its just lonesome bird production
	public AudioEmitter exploreSoundPrefab; 		// hm... hm-hm
	public AudioEmitter recognizeSoundPrefab; 	// GRRR!
	public AudioEmitter aimSoundPrefab; 		// RRrrrrrrrr
	public AudioEmitter attackSoundPrefab; 		// AHGH!
	public AudioEmitter roarSoundPrefab; 		// BRROORARARARRRRRRRAAA!!!!
	public AudioEmitter pukeSoundPrefab;		// When grabbing, burbeling of acid
	public AudioEmitter inhaleSoundPrefab;		// PAH!, before getting grabbed
	public AudioEmitter damagedSoundPrefab;
	public AudioEmitter deathSoundPrefab;

	AudioEmitter alertSound;
	AudioEmitter alertedSound;
	AudioEmitter idleSound;
	AudioEmitter exploreSound;
	AudioEmitter recognizeSound;
	AudioEmitter aimSound;
	AudioEmitter attackSound;
	AudioEmitter roarSound;
	AudioEmitter pukeSound;
	AudioEmitter inhaleSound;
	AudioEmitter damagedSound;
	AudioEmitter deathSound;

	[Header("Pain Loop")]
	public AudioLoop[] painLoopSoundPrefabs;
	AudioLoop[] painLoopSounds;
	int painLoopIndex;
	bool painLoopActive;		// Whether the pain loop is active
	public float painLoopSmoothDuration = 0.1f;	// How many seconds the pain loop needs to fade in/out

	public void Initialize(Transform anchor) 
	{
		alertSound = Spawner.TrySpawn(alertSoundPrefab, anchor);
		alertedSound = Spawner.TrySpawn(alertedSoundPrefab, anchor);
		idleSound = Spawner.TrySpawn(idleSoundPrefab, anchor);
		exploreSound = Spawner.TrySpawn(exploreSoundPrefab, anchor);
		recognizeSound = Spawner.TrySpawn(recognizeSoundPrefab, anchor);
		aimSound = Spawner.TrySpawn(aimSoundPrefab, anchor);
		attackSound = Spawner.TrySpawn(attackSoundPrefab, anchor);
		roarSound = Spawner.TrySpawn(roarSoundPrefab, anchor);
		pukeSound = Spawner.TrySpawn(pukeSoundPrefab, anchor);
		inhaleSound = Spawner.TrySpawn(inhaleSoundPrefab, anchor);
		damagedSound = Spawner.TrySpawn(damagedSoundPrefab, anchor);
		deathSound = Spawner.TrySpawn(deathSoundPrefab, anchor);

		if (SupportPainLoop())
		{
			int count = painLoopSoundPrefabs.Length;
			// Random.Range with ints excludes the upper bound, so the starting index is 0 to
			// count-1.
			painLoopIndex = Random.Range(0, count);
			painLoopSounds = new AudioLoop[count];
			for (int i = 0; i < count; i++)
			{
				painLoopSounds[i] = Spawner.TrySpawn(painLoopSoundPrefabs[i], anchor);
			}
		}
	}

	public void TryEmitAlert() 
	{
		TryEmitSound(alertSound, false);
	}

	public void TryEmitAlerted() 
	{
		TryEmitSound(alertedSound, false);
	}

	public void TryEmitIdle() 
	{
		TryEmitSound(idleSound, false);
	}

	public void TryEmitExplore() 
	{
		TryEmitSound(exploreSound, false);
	}

	public void TryEmitRecognize() 
	{
		TryEmitSound(recognizeSound, false);
	}

	public void TryEmitAim() 
	{
		TryEmitSound(aimSound, false);
	}

	public void TryEmitAttack() 
	{
		TryEmitSound(attackSound, false);
	}

	public void TryEmitInhale() 
	{
		TryEmitSound(inhaleSound, true);
	}

	public void TryEmitRoar() 
	{
		TryEmitSound(roarSound, true);
	}

	public void TryEmitPuke() 
	{
		TryEmitSound(pukeSound, true);
	}

	public void TryEmitDamaged() 
	{
		TryEmitSound(damagedSound, true);
	}

	public void TryEmitDeath() 
	{
		TryEmitSound(deathSound, true);
	}

	public void StartPainLoop()
	{
		if (SupportPainLoop() == false)
		{
			return;
		}

		painLoopActive = true;
		
		// It's possible to start playing a pain sound when already dead, that also stops immediately.
		if (painLoopSound.AudioSource().isPlaying == false)
		{
			StartRandomPainLoop();
		}
		// Rate is 1 / painLoopSmoothDuration, which is 10 per second with the default 0.1 seconds.
		painLoopSound.SetVolumeVelocity(1 / painLoopSmoothDuration);
	}

	/// <summary>
	/// Only valid after Initialize has filled painLoopSounds, which happens only when
	/// SupportPainLoop is true.
	/// </summary>
	AudioLoop painLoopSound { get { return painLoopSounds[painLoopIndex]; } }

	protected void Update()
	{
		if (SupportPainLoop() == false)
		{
			return;
		}
		
		// Silent clips are stopped before the playing check, so a clip that faded to zero is
		// replaced in the same frame if the loop is still active.
		StopSilentPainLoops();
		
		// Whenever active and not currently playing, start a new one
		if (painLoopActive && painLoopSound.AudioSource().isPlaying == false)
		{
			StartRandomPainLoop();
		}
	}

	private void StopSilentPainLoops()
	{
		// Stop inactive pain loops, in case they're still playing
		foreach (AudioLoop sound in painLoopSounds)
		{
			if (sound.AudioSource().volume <= 0)
			{
				sound.AudioSource().Stop();
			}
		}
	}

	private void StartRandomPainLoop()
	{
		var count = painLoopSoundPrefabs.Length;
		// Adding 1 to count-1 and wrapping moves to a different clip whenever count > 1. For
		// example, with 3 clips at index 2, adding 2 gives 4 % 3 = 1. With one clip the index
		// stays 0.
		painLoopIndex += Random.Range(1, count);
		painLoopIndex = painLoopIndex % count;
		// The new clip starts at the upper volume limit, so it is heard at once without a fade-in.
		painLoopSound.SetVolume(painLoopSound.volumeLimits.y);
		painLoopSound.AudioSource().Play();
	}

	public void StopPainLoop()
	{
		if (SupportPainLoop() == false)
		{
			return;
		}
		
		painLoopActive = false;
		AudioLoop sound = painLoopSounds[painLoopIndex];
		// A negative rate fades the clip out, and StopSilentPainLoops stops its source once the
		// volume reaches zero.
		sound.SetVolumeVelocity(-1 / painLoopSmoothDuration);
	}

	public bool SupportPainLoop()
	{
		return painLoopSoundPrefabs != null && painLoopSoundPrefabs.Length > 0;
	}
}

using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Music of the intro, the main menu and the in-game menus, kept across scene loads; the first
/// instance wins. Music plays at the saved music volume and ambience at the saved ambience volume;
/// the master volume is AudioListener's.
/// </summary>
public class IntroAudio : MonoBehaviour
{
	public static IntroAudio current;

	public AudioSource mainMenuMusic;
	/// <summary>
	/// Seconds of the main menu music that go with the intro; skipping the intro jumps past them.
	/// </summary>
	public float introDuration;
	public AudioSource defaultMenuMusic;
	public AudioSource mutateMenuMusic;
	public AudioSource arrivalMusic;
	public AudioSource[] ambienceSources;
	public float fadeoutDuration = 1;

	private List<AudioSource> fading = new List<AudioSource>();

	protected void Awake()
	{
		if (current != null) {
			Destroy(gameObject);
			return;
		}
		current = this;
		DontDestroyOnLoad(gameObject);
	}

	protected void Start()
	{
		UpdateVolume();
	}

	public void PlayMainMenu()
	{
		FadeOut(defaultMenuMusic);
		FadeOut(mutateMenuMusic);
		FadeOut(arrivalMusic);
		Play(mainMenuMusic);
	}

	public void SkipIntro()
	{
		if (!mainMenuMusic.isPlaying)
			Play(mainMenuMusic);
		if (mainMenuMusic.time < introDuration)
			mainMenuMusic.time = introDuration;
	}

	/// <summary>
	/// continuing is true when coming from another dialog: the track then goes on if it plays.
	/// </summary>
	public void PlayMutateMenuMusic(bool continuing)
	{
		PlayMenuMusic(mutateMenuMusic, defaultMenuMusic, continuing);
	}

	public void PlayDefaultMenuMusic(bool continuing)
	{
		PlayMenuMusic(defaultMenuMusic, mutateMenuMusic, continuing);
	}

	private void PlayMenuMusic(AudioSource music, AudioSource other, bool continuing)
	{
		FadeOut(other);
		if (continuing && music.isPlaying && !fading.Contains(music))
			return;
		Play(music);
	}

	public void FadeoutMenuMusic()
	{
		FadeOut(defaultMenuMusic);
		FadeOut(mutateMenuMusic);
	}

	/// <summary>
	/// The music of the menus winds down and the arrival music starts.
	/// </summary>
	public void PlayArrival()
	{
		FadeOut(mainMenuMusic);
		FadeoutMenuMusic();
		Play(arrivalMusic);
	}

	public void UpdateVolume()
	{
		float musicVolume = Persistency.musicVolume.value;
		foreach (AudioSource music in new AudioSource[] { mainMenuMusic, defaultMenuMusic, mutateMenuMusic, arrivalMusic }) {
			// A fading track only gets quieter.
			if (!fading.Contains(music) || music.volume > musicVolume)
				music.volume = musicVolume;
		}
		foreach (AudioSource ambience in ambienceSources)
			ambience.volume = Persistency.ambienceVolume.value;
	}

	private void Play(AudioSource music)
	{
		fading.Remove(music);
		music.volume = Persistency.musicVolume.value;
		music.Play();
	}

	private void FadeOut(AudioSource music)
	{
		if (music.isPlaying && !fading.Contains(music))
			fading.Add(music);
	}

	/// <summary>
	/// On unscaled time, as the in-game menus pause the game.
	/// </summary>
	protected void Update()
	{
		float step = Persistency.musicVolume.value * Time.unscaledDeltaTime / fadeoutDuration;
		foreach (AudioSource music in fading.ToArray()) {
			music.volume -= step;
			if (music.volume <= 0) {
				music.Stop();
				fading.Remove(music);
			}
		}
	}
}

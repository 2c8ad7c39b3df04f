using UnityEngine;

/// <summary>
/// The area's ambience and music: day and night ambience by the time of day, an interior
/// ambience inside buildings, tension music by the tension, all faded out while a dialog pauses
/// the game.
/// </summary>
public class IngameAudioLoops : MonoBehaviour
{
	public AudioSource dayAmbience;
	public AudioSource nightAmbience;
	public AudioSource interiorAmbience;
	public AudioSource tensionMusic;

	/// <summary>
	/// Seconds for a full fade; counted in real time, as dialogs stop game time.
	/// </summary>
	public float fadeDuration = 0.5f;
	public float interiorFadeDuration = 1f;

	private float timeOfDay;
	private float tension;
	private float interior;
	private bool interiorTarget;
	private float fade = 1f;
	private float fadeTarget = 1f;

	/// <summary>
	/// The cycle alpha: 0 and 1 are midnight, 0.5 noon.
	/// </summary>
	public void SetTimeOfDay(float alpha)
	{
		timeOfDay = alpha;
	}

	public void SetTension(float tension)
	{
		this.tension = Mathf.Clamp01(tension);
	}

	public void SetInterior(bool inside)
	{
		interiorTarget = inside;
	}

	public void FadeOutAudio()
	{
		fadeTarget = 0f;
	}

	public void FadeInAudio()
	{
		fadeTarget = 1f;
	}

	protected void Update()
	{
		float deltaTime = Time.unscaledDeltaTime;
		fade = Mathf.MoveTowards(fade, fadeTarget, deltaTime / fadeDuration);
		interior = Mathf.MoveTowards(interior, interiorTarget ? 1f : 0f, deltaTime / interiorFadeDuration);

		float ambience = Persistency.ambienceVolume.value * fade;
		float day = 0.5f - 0.5f * Mathf.Cos(timeOfDay * 2f * Mathf.PI);
		SetVolume(dayAmbience, ambience * day * (1f - interior));
		SetVolume(nightAmbience, ambience * (1f - day) * (1f - interior));
		SetVolume(interiorAmbience, ambience * interior);
		SetVolume(tensionMusic, Persistency.musicVolume.value * fade * tension);
	}

	private static void SetVolume(AudioSource source, float volume)
	{
		if (source == null)
			return;
		source.volume = volume;
		if (volume > 0f && !source.isPlaying)
			source.Play();
	}
}

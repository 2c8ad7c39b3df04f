using UnityEngine;

/// <summary>
/// The level's ambience and music loops. Day and night ambience cross over by the time of day
/// (daylight over the cycle), the tension loop follows the tension, and inside a building the
/// interior loop takes over from the outside ones. FadeOutAudio and FadeInAudio fade everything
/// over fadeDuration of real time, as dialogs stop game time.
/// </summary>
public class IngameAudioLoops : MonoBehaviour
{
	public AudioLoop dayLoop;
	public AudioLoop nightLoop;
	public AudioLoop tensionLoop;
	public AudioLoop interiorLoop;
	public AnimationCurve daylight = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(0.5f, 0f), new Keyframe(1f, 1f));
	public float interiorBlendRate = 2f;
	public float fadeDuration = 1f;

	private float timeOfDay;
	private float tension;
	private bool interior;
	private float interiorWeight;
	private float master = 1f;
	private float masterGoal = 1f;

	protected void Start()
	{
		foreach (var loop in new AudioLoop[] { dayLoop, nightLoop, tensionLoop, interiorLoop }) {
			loop.AudioSource().Play();
		}
	}

	public void SetTimeOfDay(float alpha)
	{
		timeOfDay = alpha;
	}

	public void SetTension(float value)
	{
		tension = value;
	}

	public void SetInterior(bool inside)
	{
		interior = inside;
	}

	public void FadeOutAudio()
	{
		masterGoal = 0f;
	}

	public void FadeInAudio()
	{
		masterGoal = 1f;
	}

	protected void Update()
	{
		float deltaTime = Time.unscaledDeltaTime;
		interiorWeight = Mathf.MoveTowards(interiorWeight, interior ? 1f : 0f, interiorBlendRate * deltaTime);
		master = Mathf.MoveTowards(master, masterGoal, deltaTime / fadeDuration);

		float outside = (1f - interiorWeight) * master;
		float day = Mathf.Clamp01(daylight.Evaluate(timeOfDay));
		dayLoop.SetVolume(day * outside);
		nightLoop.SetVolume((1f - day) * outside);
		interiorLoop.SetVolume(interiorWeight * master);
		tensionLoop.SetVolume(tension * master);
	}
}

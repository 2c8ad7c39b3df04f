using UnityEngine;

/// <summary>
/// Plays one clip and expires when it ends, or earlier through TryExpire; onExpired then decides
/// what happens to it (an AudioEmitter returns it to its pool).
/// </summary>
public class OneshotAudioSource : MonoBehaviour
{
	public delegate void ExpireHandler(OneshotAudioSource source);

	public ExpireHandler onExpired = DestroyOnExpire;

	private AudioSource source;
	private bool playing;

	protected void Awake()
	{
		source = GetComponent<AudioSource>();
		source.playOnAwake = false;
	}

	private static void DestroyOnExpire(OneshotAudioSource source)
	{
		Destroy(source.gameObject);
	}

	/// <summary>
	/// Starts the clip at the default pitch of 1.
	/// </summary>
	public void Play(AudioClip clip)
	{
		source.clip = clip;
		source.pitch = 1;
		source.Play();
		playing = true;
	}

	public void SetDefaultPitch(float pitch)
	{
		source.pitch = pitch;
	}

	protected void Update()
	{
		if (playing && !source.isPlaying)
			TryExpire();
	}

	/// <summary>
	/// Stops the clip and hands the source to onExpired; false when it has already expired.
	/// </summary>
	public bool TryExpire()
	{
		if (!playing)
			return false;

		playing = false;
		source.Stop();
		onExpired(this);
		return true;
	}
}

using UnityEngine;

/// <summary>
/// A looping AudioSource whose volume can be set or moved at a velocity (volume per second),
/// always kept within volumeLimits.
/// </summary>
public class AudioLoop : MonoBehaviour
{
	[MinMaxSlider(0, 1)]
	public Vector2 volumeLimits = new Vector2(0, 1);

	private AudioSource source;
	private float volumeVelocity;

	protected void Awake()
	{
		source = GetComponent<AudioSource>();
		source.loop = true;
	}

	public AudioSource AudioSource()
	{
		return source;
	}

	public void SetVolume(float volume)
	{
		source.volume = Mathf.Clamp(volume, volumeLimits.x, volumeLimits.y);
	}

	public void SetVolumeVelocity(float velocity)
	{
		volumeVelocity = velocity;
	}

	protected void Update()
	{
		if (volumeVelocity != 0)
			SetVolume(source.volume + volumeVelocity * Time.deltaTime);
	}
}

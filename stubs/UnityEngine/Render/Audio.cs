// Stand-in for UnityEngine.AudioSource, AudioClip and AudioListener (Unity engine, not available
// here): nothing is heard. A source plays its clip for the clip's length divided by its pitch (on
// unscaled time, held while AudioListener.pause), then stops unless it loops; one-shots keep it
// playing for their own length.
namespace UnityEngine {
  public class AudioClip : Object {
    public int samples { get; private set; }
    public int channels { get; private set; }
    public int frequency { get; private set; }
    public float length => frequency > 0 ? (float)samples / frequency : 0;

    // How the host's content makes a clip: a length of lengthSamples / frequency seconds.
    public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) {
      return new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency };
    }
  }

  public static class AudioListener {
    public static float volume = 1;
    public static bool pause;
  }

  public class AudioSource : Behaviour, IEngineTicked {
    bool playing, paused;
    float oneShotLeft;

    public AudioClip clip { get; set; }
    public float volume { get; set; } = 1;
    public float pitch { get; set; } = 1;
    public bool loop { get; set; }
    public bool playOnAwake { get; set; } = true;
    public float spatialBlend { get; set; }
    // Seconds into the clip.
    public float time { get; set; }

    public AudioSource() { EngineTicks.Ensure(); }

    public bool isPlaying => !paused && (playing || oneShotLeft > 0);

    public void Play() {
      if (clip == null) return;
      playing = true;
      paused = false;
      time = 0;
    }

    public void PlayOneShot(AudioClip clip, float volumeScale = 1) {
      if (clip != null && pitch > 0) oneShotLeft = Mathf.Max(oneShotLeft, clip.length / pitch);
    }

    public void Stop() {
      playing = paused = false;
      oneShotLeft = 0;
      time = 0;
    }

    public void Pause() => paused = isPlaying;
    public void UnPause() => paused = false;

    public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume = 1) {
      var go = new GameObject("One shot audio");
      go.transform.position = position;
      var source = go.AddComponent<AudioSource>();
      source.clip = clip;
      source.spatialBlend = 1;
      source.volume = volume;
      source.Play();
      Object.Destroy(go, clip.length * Mathf.Max(Time.timeScale, 0.01f));
    }

    void IEngineTicked.Enabled() {
      if (playOnAwake) Play();
    }

    void IEngineTicked.Disabled() => Stop();

    void IEngineTicked.Tick() {
      if (paused || AudioListener.pause) return;
      float step = Time.unscaledDeltaTime * pitch;
      oneShotLeft -= Time.unscaledDeltaTime;
      if (!playing || clip == null) return;
      time += step;
      if (time < clip.length) return;
      if (loop && clip.length > 0) time %= clip.length;
      else {
        playing = false;
        time = 0;
      }
    }
  }
}

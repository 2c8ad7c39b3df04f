// Stand-in for UnityEngine.ParticleSystem (Unity engine, not available here): no particles are
// drawn, only the system's life is kept. A playing system emits (while its emission is enabled)
// for its duration, or forever when it loops; its particles live startLifetime seconds after they
// are emitted; IsAlive while it will emit or has particles left. Time is scaled game time.
namespace UnityEngine {
  public class ParticleSystem : Component, IEngineTicked {
    bool playing, paused, emissionEnabled = true;
    float time, clock, aliveUntil = -1;

    public bool playOnAwake { get; set; } = true;
    public bool loop { get; set; } = true;
    // Set by the host's content (Unity's defaults).
    public float duration { get; set; } = 5;
    public float startLifetime { get; set; } = 5;

    public struct EmissionModule {
      readonly ParticleSystem system;
      internal EmissionModule(ParticleSystem system) { this.system = system; }
      public bool enabled { get => system.emissionEnabled; set => system.emissionEnabled = value; }
    }

    public EmissionModule emission => new EmissionModule(this);

    public ParticleSystem() { EngineTicks.Ensure(); }

    public bool isPlaying => playing && !paused;

    ParticleSystem[] Family(bool withChildren) => withChildren ? GetComponentsInChildren<ParticleSystem>() : new[] { this };

    // Resumes a paused system, or starts a stopped one from its beginning.
    public void Play(bool withChildren = true) {
      foreach (var ps in Family(withChildren)) {
        if (!ps.playing) ps.time = 0;
        ps.playing = true;
        ps.paused = false;
      }
    }

    // Stops emitting; particles already out live on.
    public void Stop(bool withChildren = true) {
      foreach (var ps in Family(withChildren)) ps.playing = ps.paused = false;
    }

    public void Clear(bool withChildren = true) {
      foreach (var ps in Family(withChildren)) ps.aliveUntil = ps.clock;
    }

    // Runs the system t seconds (from its beginning when restart) and leaves it paused.
    public void Simulate(float t, bool withChildren = true, bool restart = true) {
      foreach (var ps in Family(withChildren)) {
        if (restart) {
          ps.aliveUntil = ps.clock;
          ps.time = 0;
        }
        ps.playing = true;
        ps.paused = false;
        ps.Advance(t);
        ps.paused = ps.playing;
      }
    }

    public bool IsAlive(bool withChildren = true) {
      foreach (var ps in Family(withChildren)) {
        if (ps.playing || ps.clock < ps.aliveUntil) return true;
      }
      return false;
    }

    void Advance(float dt) {
      if (paused) return;
      clock += dt;
      if (!playing) return;
      time += dt;
      float emittingUntil = loop ? clock : clock - Mathf.Max(0, time - duration);
      if (emissionEnabled && emittingUntil > clock - dt) aliveUntil = Mathf.Max(aliveUntil, emittingUntil + startLifetime);
      if (!loop && time >= duration && clock >= aliveUntil) playing = false;
    }

    void IEngineTicked.Enabled() {
      if (playOnAwake) Play(false);
    }

    void IEngineTicked.Disabled() {
      Stop(false);
      Clear(false);
    }

    void IEngineTicked.Tick() => Advance(Time.deltaTime);
  }
}

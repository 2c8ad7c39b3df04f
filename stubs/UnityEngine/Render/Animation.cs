// Stand-in for UnityEngine.Animation, AnimationState and AnimationClip (Unity's legacy
// animation, engine not available here): state only. Clips have the length the host's content
// gives them; playing states advance each frame on scaled time and stop at their end unless their
// wrap mode keeps them going.
using System;
using System.Collections.Generic;

namespace UnityEngine {
  public class AnimationClip : Object {
    // Set by the host's content.
    public float length { get; set; }
    public WrapMode wrapMode { get; set; }
  }

  public class AnimationState {
    public AnimationClip clip { get; internal set; }
    public string name { get; set; }
    public bool enabled { get; set; }
    public float speed { get; set; } = 1;
    public float time { get; set; }
    public WrapMode wrapMode { get; set; }
    public float length => clip.length;

    public float normalizedTime {
      get => length > 0 ? time / length : 0;
      set => time = value * length;
    }
  }

  public class Animation : Behaviour, IEngineTicked {
    List<(AnimationClip clip, string name)> clips = new List<(AnimationClip, string)>();
    [NonSerialized] List<AnimationState> states;

    public AnimationClip clip { get; set; }
    public bool playAutomatically { get; set; } = true;
    public WrapMode wrapMode { get; set; }

    public Animation() { EngineTicks.Ensure(); }

    // One state per clip: the default clip and the added ones; Instantiate does not copy them.
    List<AnimationState> States {
      get {
        if (states != null) return states;
        states = new List<AnimationState>();
        var all = new List<(AnimationClip clip, string name)>(clips);
        if (clip != null && !all.Exists(c => c.name == clip.name)) all.Insert(0, (clip, clip.name));
        foreach (var c in all) {
          states.Add(new AnimationState { clip = c.clip, name = c.name, wrapMode = c.clip.wrapMode == WrapMode.Default ? wrapMode : c.clip.wrapMode });
        }
        return states;
      }
    }

    public void AddClip(AnimationClip clip, string newName) {
      clips.Add((clip, newName));
      states = null;
    }

    public AnimationState this[string name] => States.Find(s => s.name == name);

    public bool isPlaying => States.Exists(s => s.enabled);

    public bool Play() => clip != null && Play(clip.name);

    // Stops the other states; a state already playing goes on without rewinding.
    public bool Play(string animation) {
      var target = this[animation];
      if (target == null) return false;
      foreach (var s in States) {
        if (s != target) Stop(s);
      }
      target.enabled = true;
      return true;
    }

    public void Stop() {
      foreach (var s in States) Stop(s);
    }

    static void Stop(AnimationState s) {
      s.enabled = false;
      s.time = 0;
    }

    public void Rewind() {
      foreach (var s in States) s.time = 0;
    }

    void IEngineTicked.Enabled() {
      if (playAutomatically) Play();
    }

    void IEngineTicked.Disabled() => Stop();

    void IEngineTicked.Tick() {
      foreach (var s in States) {
        if (!s.enabled) continue;
        s.time += Time.deltaTime * s.speed;
        if (s.time < s.length) continue;
        if (s.wrapMode == WrapMode.Loop || s.wrapMode == WrapMode.PingPong) s.time = s.length > 0 ? s.time % s.length : 0;
        else if (s.wrapMode == WrapMode.ClampForever) s.time = s.length;
        else Stop(s);
      }
    }
  }
}

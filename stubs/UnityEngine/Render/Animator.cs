// Stand-in for UnityEngine.Animator and its controller types (Unity engine, not available here):
// state only, nothing is animated. The host gives an Animator its content through a
// RuntimeAnimatorController: layers, parameters, states (length, looping, speed, animation events)
// and transitions. Each frame the Animator takes the transitions whose conditions hold, advances
// its states and sends each animation event the state passes to the object's components with
// SendMessage, as Unity does.
using System;
using System.Collections.Generic;

namespace UnityEngine {
  public enum AnimatorUpdateMode { Normal, AnimatePhysics, UnscaledTime }

  public enum AnimatorControllerParameterType { Float = 1, Int = 3, Bool = 4, Trigger = 9 }

  public class AnimatorControllerParameter {
    public string name;
    public AnimatorControllerParameterType type;
    public float defaultValue;
  }

  // A state of a controller layer, as the host's content describes it.
  public class AnimatorStateContent {
    public string name;
    public int layer;
    public float length;
    public bool loop;
    public float speed = 1;
    // A float parameter that multiplies the speed (Unity's state speed multiplier), or null.
    public string speedParameter;
    // Animation events: the method sent to the object's components when the state reaches time.
    public (float time, string function)[] events;
  }

  // The host's content for Animators: shared by every Animator that uses it, like Unity's asset.
  public class RuntimeAnimatorController : Object {
    internal readonly List<string> layers = new List<string> { "Base Layer" };
    internal readonly List<float> layerWeights = new List<float> { 1 };
    internal readonly List<AnimatorControllerParameter> parameters = new List<AnimatorControllerParameter>();
    internal readonly List<AnimatorStateContent> states = new List<AnimatorStateContent>();
    internal readonly List<(string from, string condition, AnimatorStateContent to, float duration)> transitions =
      new List<(string, string, AnimatorStateContent, float)>();

    public int AddLayer(string name, float weight = 0) {
      layers.Add(name);
      layerWeights.Add(weight);
      return layers.Count - 1;
    }

    public void AddParameter(string name, AnimatorControllerParameterType type, float defaultValue = 0) {
      parameters.Add(new AnimatorControllerParameter { name = name, type = type, defaultValue = defaultValue });
    }

    // The first state added to a layer is its default state.
    public AnimatorStateContent AddState(string name, float length, params (float time, string function)[] events) {
      return AddState(0, name, length, events);
    }

    public AnimatorStateContent AddState(int layer, string name, float length, params (float time, string function)[] events) {
      var s = new AnimatorStateContent { name = name, layer = layer, length = length, events = events };
      states.Add(s);
      return s;
    }

    // A transition into toState, on toState's layer. from: the state it leaves, or null for any
    // state. condition: a trigger (consumed when taken) or bool parameter that must be set, "!name"
    // for a bool that must be false, or null to leave `from` once it has played its length.
    // duration: seconds during which the Animator is in transition.
    public void AddTransition(string from, string condition, string toState, float duration = 0) {
      var to = states.Find(s => s.name == toState) ?? throw new ArgumentException("No state " + toState);
      transitions.Add((from, condition, to, duration));
    }
  }

  public struct AnimatorStateInfo {
    internal AnimatorStateContent state;
    internal string layerName;
    internal float time;

    public bool IsName(string name) {
      int h = Animator.StringToHash(name);
      return state != null && (h == shortNameHash || h == fullPathHash);
    }

    public int shortNameHash => state == null ? 0 : Animator.StringToHash(state.name);
    public int fullPathHash => state == null ? 0 : Animator.StringToHash(layerName + "." + state.name);
    public float length => state == null ? 0 : state.length;
    public float normalizedTime => state == null || state.length <= 0 ? 0 : time / state.length;
  }

  public class Animator : Behaviour, IEngineTicked {
    class Layer {
      public AnimatorStateContent cur, next;
      public float time, nextTime, transitionLeft, weight;
      public bool fresh, nextFresh;
    }

    // Per-Animator state, rebuilt when the controller changes, on Rebind and on disable; not
    // copied by Instantiate.
    class Runtime {
      public RuntimeAnimatorController controller;
      public readonly Dictionary<string, AnimatorControllerParameterType> types = new Dictionary<string, AnimatorControllerParameterType>();
      public readonly Dictionary<string, float> values = new Dictionary<string, float>();
      public readonly List<Layer> layers = new List<Layer>();
    }

    [NonSerialized] Runtime rt;

    public RuntimeAnimatorController runtimeAnimatorController { get; set; }
    public AnimatorUpdateMode updateMode { get; set; }
    public float speed { get; set; } = 1;

    public Animator() { EngineTicks.Ensure(); }

    Runtime R {
      get {
        var c = runtimeAnimatorController;
        if (rt != null && rt.controller == c) return rt;
        rt = new Runtime { controller = c };
        if (c == null) {
          rt.layers.Add(new Layer { weight = 1 });
          return rt;
        }
        foreach (var p in c.parameters) {
          rt.types[p.name] = p.type;
          rt.values[p.name] = p.defaultValue;
        }
        for (int i = 0; i < c.layers.Count; i++) {
          rt.layers.Add(new Layer { weight = c.layerWeights[i], cur = c.states.Find(s => s.layer == i), fresh = true });
        }
        return rt;
      }
    }

    public static int StringToHash(string name) {
      unchecked {
        int h = (int)2166136261;
        foreach (char ch in name) h = (h ^ ch) * 16777619;
        return h;
      }
    }

    public AnimatorControllerParameter[] parameters {
      get {
        var list = new List<AnimatorControllerParameter>();
        foreach (var p in R.types) list.Add(new AnimatorControllerParameter { name = p.Key, type = p.Value });
        return list.ToArray();
      }
    }

    // A parameter the content does not declare is declared by its first use.
    void Set(string name, AnimatorControllerParameterType type, float value) {
      var r = R;
      if (!r.types.ContainsKey(name)) r.types[name] = type;
      r.values[name] = value;
    }

    float Get(string name) => R.values.TryGetValue(name, out float v) ? v : 0;

    public void SetBool(string name, bool value) => Set(name, AnimatorControllerParameterType.Bool, value ? 1 : 0);
    public bool GetBool(string name) => Get(name) != 0;
    public void SetFloat(string name, float value) => Set(name, AnimatorControllerParameterType.Float, value);
    public float GetFloat(string name) => Get(name);
    public void SetTrigger(string name) => Set(name, AnimatorControllerParameterType.Trigger, 1);
    public void ResetTrigger(string name) => Set(name, AnimatorControllerParameterType.Trigger, 0);

    public int GetLayerIndex(string layerName) => runtimeAnimatorController == null ? -1 : runtimeAnimatorController.layers.IndexOf(layerName);

    public void SetLayerWeight(int layerIndex, float weight) {
      if (layerIndex >= 0 && layerIndex < R.layers.Count) R.layers[layerIndex].weight = weight;
    }

    public float GetLayerWeight(int layerIndex) => layerIndex >= 0 && layerIndex < R.layers.Count ? R.layers[layerIndex].weight : 0;

    public void Rebind() { rt = null; }

    public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) {
      Play(StringToHash(stateName), layer, normalizedTime);
    }

    // normalizedTime jumps into the state without sending the events before it; the default starts
    // the state from its beginning unless it is already playing.
    public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity) {
      var r = R;
      for (int i = 0; r.controller != null && i < r.layers.Count; i++) {
        if (layer >= 0 && i != layer) continue;
        var s = r.controller.states.Find(x => x.layer == i &&
          (StringToHash(x.name) == stateNameHash || StringToHash(r.controller.layers[i] + "." + x.name) == stateNameHash));
        if (s == null) continue;
        var l = r.layers[i];
        if (float.IsNegativeInfinity(normalizedTime)) {
          if (l.cur != s) Enter(l, s, 0);
        } else {
          l.cur = s;
          l.time = normalizedTime * s.length;
          l.fresh = normalizedTime == 0;
        }
        l.next = null;
        return;
      }
      Debug.LogWarning("Animator.Play: state could not be found: " + stateNameHash);
    }

    public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) {
      var r = R;
      if (layerIndex < 0 || layerIndex >= r.layers.Count) return default;
      var l = r.layers[layerIndex];
      return new AnimatorStateInfo { state = l.cur, time = l.time, layerName = r.controller?.layers[layerIndex] };
    }

    public bool IsInTransition(int layerIndex) => layerIndex >= 0 && layerIndex < R.layers.Count && R.layers[layerIndex].next != null;

    static void Enter(Layer l, AnimatorStateContent s, float duration) {
      if (duration <= 0) {
        l.cur = s;
        l.time = 0;
        l.fresh = true;
        l.next = null;
      } else {
        l.next = s;
        l.nextTime = 0;
        l.nextFresh = true;
        l.transitionLeft = duration;
      }
    }

    void IEngineTicked.Enabled() { }
    void IEngineTicked.Disabled() { rt = null; }

    void IEngineTicked.Tick() {
      if (updateMode == AnimatorUpdateMode.Normal) Advance(Time.deltaTime);
      else if (updateMode == AnimatorUpdateMode.UnscaledTime) Advance(Time.unscaledDeltaTime);
    }

    internal void Advance(float dt) {
      var r = R;
      if (r.controller == null) return;
      for (int i = 0; i < r.layers.Count; i++) {
        var l = r.layers[i];
        if (l.next == null) TakeTransition(r, i, l);
        float step = dt * speed;
        l.time = Step(l.cur, l.fresh, l.time, step);
        l.fresh = false;
        if (l.next != null) {
          l.nextTime = Step(l.next, l.nextFresh, l.nextTime, step);
          l.nextFresh = false;
          l.transitionLeft -= step;
          if (l.transitionLeft <= 0) {
            l.cur = l.next;
            l.time = l.nextTime;
            l.next = null;
          }
        }
      }
    }

    void TakeTransition(Runtime r, int layer, Layer l) {
      foreach (var t in r.controller.transitions) {
        if (t.to.layer != layer || (t.from != null && (l.cur == null || t.from != l.cur.name))) continue;
        if (t.condition == null) {
          if (t.from == null || l.time < l.cur.length) continue;
        } else {
          bool want = t.condition[0] != '!';
          string p = want ? t.condition : t.condition.Substring(1);
          bool isTrigger = r.types.TryGetValue(p, out var type) && type == AnimatorControllerParameterType.Trigger;
          if ((Get(p) != 0) != want || (!isTrigger && t.to == l.cur)) continue;
          if (isTrigger) r.values[p] = 0;
        }
        Enter(l, t.to, t.duration);
        return;
      }
    }

    // Moves a state on by step (scaled by its speed) and sends the events it passes.
    float Step(AnimatorStateContent s, bool fresh, float time, float step) {
      if (s == null) return time;
      float mul = s.speed;
      if (s.speedParameter != null && R.types.ContainsKey(s.speedParameter)) mul *= GetFloat(s.speedParameter);
      float from = fresh ? -1 : time, to = time + step * mul;
      if (s.events != null && s.length > 0) {
        int last = s.loop ? (int)Mathf.Floor(to / s.length) : 0;
        for (int k = s.loop ? Mathf.Max(0, (int)Mathf.Floor(from / s.length)) : 0; k <= last; k++) {
          foreach (var e in s.events) {
            float at = k * s.length + e.time;
            if (from < at && at <= to) gameObject.SendMessage(e.function, SendMessageOptions.DontRequireReceiver);
          }
        }
      } else if (s.events != null && fresh) {
        foreach (var e in s.events) gameObject.SendMessage(e.function, SendMessageOptions.DontRequireReceiver);
      }
      return to;
    }
  }
}

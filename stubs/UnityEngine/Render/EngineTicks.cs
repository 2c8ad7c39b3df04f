// Stand-in for the part of Unity's engine loop (not available here) that advances the built-in
// animation, audio and particle components: each frame after Update it finds the active ones,
// tells those newly enabled or disabled since the last frame (as Unity's OnEnable/OnDisable would)
// and moves them on by the frame's time.
using System.Collections.Generic;

namespace UnityEngine {
  internal interface IEngineTicked {
    void Enabled();
    void Disabled();
    void Tick();
  }

  internal static class EngineTicks {
    static HashSet<Component> was = new HashSet<Component>(ReferenceEqualityComparer.Instance), now = new HashSet<Component>(ReferenceEqualityComparer.Instance);

    static EngineTicks() {
      PlayerLoop.updated += Updated;
      PlayerLoop.fixedStepped += FixedStepped;
      PlayerLoop.reset += () => { was.Clear(); now.Clear(); Shader.globals.Clear(); AudioListener.volume = 1; AudioListener.pause = false; };
    }

    // Called by the constructors of the ticked components, so the hooks exist before any of them.
    internal static void Ensure() { }

    static void Updated() {
      (was, now) = (now, was);
      now.Clear();
      Visit(Find<Animator>());
      Visit(Find<Animation>());
      Visit(Find<AudioSource>());
      Visit(Find<ParticleSystem>());
      foreach (var c in was) {
        if (!now.Contains(c) && c != null) ((IEngineTicked)c).Disabled();
      }
    }

    // Object.FindObjectsOfType<T>() for the ticked types, passing over the objects that never held one.
    static List<T> Find<T>() where T : Component, IEngineTicked {
      var found = new List<T>();
      foreach (var go in GameObject.sceneObjects) {
        if (Object.IsNull(go) || !go.hasTicked || !go.activeInHierarchy) continue;
        foreach (var c in go.components) if (c is T t && !Object.IsNull(t)) found.Add(t);
      }
      return found;
    }

    static void Visit<T>(List<T> all) where T : Component, IEngineTicked {
      foreach (var c in all) {
        if (c == null || (c is Behaviour b && !b.enabled)) continue;
        now.Add(c);
        if (!was.Contains(c)) c.Enabled();
        c.Tick();
      }
    }

    static void FixedStepped() {
      foreach (var a in Find<Animator>()) {
        if (a != null && a.enabled && a.updateMode == AnimatorUpdateMode.AnimatePhysics) a.Advance(Time.fixedDeltaTime);
      }
    }
  }
}

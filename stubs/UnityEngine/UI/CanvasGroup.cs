// Stand-in for UnityEngine.CanvasGroup (Unity engine, not available here): alpha, interactable and blocksRaycasts
// for the UI below it. An enabled group with interactable off makes the Selectables below it non-interactable;
// one with blocksRaycasts off keeps pointer clicks from the objects below it.
using System;

namespace UnityEngine {
  public sealed class CanvasGroup : Behaviour {
    [field: SerializeField] public float alpha { get; set; } = 1f;
    [field: SerializeField] public bool interactable { get; set; } = true;
    [field: SerializeField] public bool blocksRaycasts { get; set; } = true;

    // Whether every enabled group on t and above it passes the test.
    internal static bool Allows(Transform t, Func<CanvasGroup, bool> test) {
      for (; t != null; t = t.parent)
        foreach (CanvasGroup g in t.GetComponents<CanvasGroup>())
          if (g.enabled && !test(g)) return false;
      return true;
    }
  }
}

// The area's exit, a scene object that Unity's area scenes hold and wire: a trigger at the end of the path that, once
// every living user stands in it and the run is not over, runs what the scene wired to it (host/AreaScenes.cs):
// Level.OnCompletedLevel and the travel dialog, or in the last area Level.OnWonGame once the boss is dead. It fires as
// the last user steps in.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

public class AreaExit : MonoBehaviour {
  public UnityEvent onEntered = new UnityEvent();
  readonly HashSet<UserPlayer> inside = new HashSet<UserPlayer>();
  bool allInside;

  protected void FixedUpdate() {
    inside.RemoveWhere(user => !user.isActiveAndEnabled);
    bool all = inside.Count > 0 && inside.Count >= Level.current.users.Count(user => user != null && user.isActiveAndEnabled) && !PlaySession.current.IsGameOver();
    if (all && !allInside) onEntered.Invoke();
    allInside = all;
    inside.Clear();
  }

  protected void OnTriggerEnter(Collider other) => OnTriggerStay(other);

  protected void OnTriggerStay(Collider other) {
    UserPlayer user = other.attachedRigidbody == null ? null : other.attachedRigidbody.GetComponent<UserPlayer>();
    if (user != null) inside.Add(user);
  }
}

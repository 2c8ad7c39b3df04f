// The tutorial's arrival pod (TutorialQuarantine.pod), a scene object whose landing Unity's tutorial scene animates: once
// it has landed it opens, the users that the quarantine hid in it step out where they stand and the pod is gone.
using UnityEngine;

public class ArrivalPod : MonoBehaviour {
  public float landing = 1;

  protected void Update() {
    if ((landing -= Time.deltaTime) > 0) return;
    foreach (UserPlayer user in Level.current.users) user.SetActive(true);
    gameObject.SetActive(false);
  }
}

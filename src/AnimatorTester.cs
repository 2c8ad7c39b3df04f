/*
 * Sets or resets the Animator trigger named by triggerName whenever one of its public methods is
 * called.
 */
using UnityEngine;

public class AnimatorTester : MonoBehaviour {
    public string triggerName;
    public Animator animator;

    public void SetTrigger() {
        animator.SetTrigger(triggerName);
    }

    public void ResetTrigger() {
        animator.ResetTrigger(triggerName);
    }
}

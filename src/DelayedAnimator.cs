/*
 * Enables the target Animator once both the frame countdown and the time countdown have run out,
 * and then disables itself.
 */
using UnityEngine;

public class DelayedAnimator : MonoBehaviour {
    public int frameDelay;
    public float timeDelay;
    public Animator target;

	// Update is called once per frame
	protected void Update () {
	    frameDelay--;
	    timeDelay -= Time.deltaTime;
	    if (frameDelay > 0) {
	        return;
	    }
	    if (timeDelay > 0) {
	        return;
	    }
	    target.enabled = true;
	    this.enabled = false;
	}
}

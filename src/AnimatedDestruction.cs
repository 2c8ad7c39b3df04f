/*
 * Exposes a public method that destroys the GameObject this component is attached to.
 */
using UnityEngine;

public class AnimatedDestruction : MonoBehaviour {
    public void Destroy() {
        Destroy(gameObject);
    }
}

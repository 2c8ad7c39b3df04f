using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A pooled floating text of FloatingMessagesUI; its Animation carries it and it hides itself once
/// the animation has played out.
/// </summary>
public class AnimatedTextUI : MonoBehaviour {
    public Text text;

    private Animation textAnimation;

    protected void Awake() {
        textAnimation = GetComponent<Animation>();
    }

    protected void LateUpdate() {
        if (!textAnimation.isPlaying) {
            gameObject.SetActive(false);
        }
    }
}

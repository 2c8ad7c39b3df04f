/*
 * Deactivates its GameObject during Awake when the application is running as the web player.
 */
using UnityEngine;

public class DeactivateInWebBuild : MonoBehaviour {

	protected void Awake() {
		if (Application.isWebPlayer) {
			gameObject.SetActive(false);
		}
	}
}

/*
 * Counts down only while the level has an active user, flickers the pickup's renderers during the
 * last part of the countdown, then destroys the object. Start collects the renderers that are
 * enabled at startup under each search root. CancelCountdown disables the component and shows
 * those renderers again.
 */
using UnityEngine;
using System.Collections.Generic;

using Random = UnityEngine.Random;

public class TimedPickup : MonoBehaviour {

	[Tooltip("Delay before flickering.")]
	public float delayDuration = 1f;
	[Tooltip("Time with flickering.")]
	public float flickerDuration = 1f;
	[Tooltip("How many times it flickers on/off")]
	public int flickerCount = 10;

	public List<Renderer> renderers;
	public GameObject[] renderSearchRoots;

	private float countdown;

	public void Start() {
		countdown = flickerDuration + delayDuration;
		foreach (GameObject searchRoot in renderSearchRoots) {
			Renderer[] foundRenderers = searchRoot.GetComponentsInChildren<Renderer>();
			foreach (Renderer renderer in foundRenderers) {
				if (renderer.enabled) {
					renderers.Add(renderer);
				}
			}
		}
	}

	public void CancelCountdown() {
		enabled = false;
		UpdateOpacity(1f);
	}

	protected void Update() {
		if (!Level.current.HasActiveUser(null)) {
			return;
		}
		countdown -= Time.deltaTime;
		UpdateOpacity(ComputeOpacity());
		if (countdown <= 0f) {
			Destroy(gameObject);
		}
	}

	private void UpdateOpacity(float opacity) {
		bool isVisible = opacity > 0.5f;
		foreach (Renderer renderer in renderers) {
			renderer.enabled = isVisible;
		}
	}

	/// <summary>
	/// While countdown is at least flickerDuration the phase is 1, and an integer flickerCount
	/// gives cos 1, so the pickup is fully visible. The square root crowds the cycles toward zero,
	/// so the flicker speeds up near the end.
	/// </summary>
	private float ComputeOpacity() {
		float flickerPhase = Mathf.Clamp01(countdown / flickerDuration);
		float flickerT = Mathf.Pow(flickerPhase, 0.5f) * flickerCount;
		float cos = Mathf.Cos(flickerT * 2f * Mathf.PI);
		return Mathf.InverseLerp(-1f, 1f, cos);
	}
}

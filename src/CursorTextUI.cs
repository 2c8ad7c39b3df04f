/*
 * Each frame casts a ray from the main camera through the mouse cursor and picks the nearest
 * tagged hit whose parent Pickup has a non-empty popup name. It then moves this object to that
 * pickup and shows the name, or hides the text when nothing qualifies.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class CursorTextUI : MonoBehaviour {
	public LayerMask pickupLayers;
	public string pickupTag;

	public Text text;

	public float rayDistance = Single.PositiveInfinity;

	protected void Update() {
		Pickup closestPickup = null;
		// Starting at rayDistance lets any qualifying hit replace it, and later hits must be
		// nearer, since RaycastAll returns hits in no set order.
		float closestDistance = rayDistance;

		foreach (RaycastHit hit in RayCastPickups()) {
			if (hit.distance >= closestDistance) continue;
			if (!hit.collider.CompareTag(pickupTag)) continue;

			Pickup pickup = hit.collider.GetComponentInParent<Pickup>();
			if (pickup == null) {
				Debug.LogError("No pickup found.");
				continue;
			}

			if (pickup.popupName.Length == 0) continue;

			closestDistance = hit.distance;
			closestPickup = pickup;
		}

		if (closestPickup != null) {
			text.gameObject.SetActive(true);
			text.text = closestPickup.popupName;
			transform.position = closestPickup.transform.position;
		} else {
			text.gameObject.SetActive(false);
		}
	}

	private RaycastHit[] RayCastPickups() {
		Camera camera = Camera.main;
		Vector2 screenCoordinates = Input.mousePosition;
		Ray ray = camera.ScreenPointToRay((Vector3) screenCoordinates);
		return Physics.RaycastAll(ray, this.rayDistance, (int) this.pickupLayers);
	}
}

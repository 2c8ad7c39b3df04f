using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Fades wall renderers when a user or the view source stands inside the trigger box and the
/// camera's view of a reference is hidden by occluders.
/// </summary>
public class ObstacleFader : MonoBehaviour
{
	// Settings
	public Collider       triggerBox;
	public Collider[]    occluders;
	public LayerMask    viewMask;
	public Transform[] viewReferences;

	private static readonly float fadedOpacity		= 0.0f;
	private static readonly float defaultOpacity	= 1.0f;

	private static readonly float fadeSpeed			= 4.0f;

	private float fadeAlpha;

	[System.Serializable]
	private class FadedMaterial
	{
		private Material material;
		private string propertyName;

		public FadedMaterial(Material material, string propertyName)
		{
			this.material	= material;
			this.propertyName = propertyName;
		}

		public void SetOpacity(float opacity)
		{
			Color color = material.GetColor(propertyName);
			color.a		= opacity;
			material.SetColor(propertyName, color);
		}
	}

	// Renderers
	public bool findRenderers = false;

	public List<Renderer> fadingRenderers;
	public List<Renderer> opaqueRenderers;

	private List<FadedMaterial> fadingMaterials;

	public GameObject fadingRoot;
	public GameObject opaqueRoot;

	public GameObject[] fadingRoots;
	public GameObject[] opaqueRoots;

	// Decals
	private List<FadedMaterial> fadedDecalsMaterials = new List<FadedMaterial>();

	// Fading property names
	public string[] fadedPropertyNames = new string[]{"_Color", "_TintColor"};

	protected void Start()
	{
		if (findRenderers)
		{
			FindFadedRenderers();
			FindOpaqueRenderers();
		}

		FindFadedMaterials();

		// Apply initial fade (in case we spawn behind a corner)
		SetFadeout(fadeAlpha);

		// Register with decal manager
		Level.current.decalManager.AddFader(this);
	}

	public void AddFadedDecal(Decal decal)
	{
		Renderer renderer						= decal.GetComponent<Renderer>();
		// renderer.materials creates per-renderer instances, so fading a decal does not touch its
		// shared material.
		IEnumerable<FadedMaterial> materials	= IterateFadedMaterials(renderer.materials);

		// Add them to the list
		foreach (FadedMaterial fadedMaterial in materials)
		{
			fadedDecalsMaterials.Add(fadedMaterial);
		}
	}

	private void FindFadedRenderers()
	{
		if (fadingRoot != null)
		{
			AddChildRenderers(fadingRoot, fadingRenderers);
		}

		foreach (var go in fadingRoots)
		{
			AddChildRenderers(go, fadingRenderers);
		}
	}

	private void FindOpaqueRenderers()
	{
		if (opaqueRoot != null)
		{
			AddChildRenderers(opaqueRoot, opaqueRenderers);
		}

		foreach (var go in opaqueRoots)
		{
			AddChildRenderers(go, opaqueRenderers);
		}
	}

	private void AddChildRenderers(GameObject root, List<Renderer> list)
	{
		// Get child renderers, including inactive ones for Building OverhangTrigger
		Renderer[] childRenderers = root.GetComponentsInChildren<Renderer>(true);

		foreach (var renderer in childRenderers)
		{
			VerifyNotDecalAffected(renderer);

			if (!list.Contains(renderer))
			{
				list.Add(renderer);
			}
		}
	}

	private void VerifyNotDecalAffected(Renderer renderer)
	{
		LayerMask affectedLayers	= Level.current.decalManager.affectedLayers;
		int rendererLayer			= 1 << renderer.gameObject.layer;

		// We have a renderer which is affected by decals; print a warning
		if ((affectedLayers.value & rendererLayer) != 0)
		{
			Debug.LogWarning("ObstacleFader renderer is decal-affected: " + renderer, renderer);
		}
	}

	private void FindFadedMaterials()
	{
		fadingMaterials = new List<FadedMaterial>();

		foreach (var renderer in fadingRenderers)
		{
			// Using materials, not sharedMaterials, instantiates copies so only this fader's
			// renderers change opacity.
			IEnumerable<FadedMaterial> materials = IterateFadedMaterials(renderer.materials);

			// Add them to the list
			foreach (FadedMaterial fadedMaterial in materials)
			{
				fadingMaterials.Add(fadedMaterial);
			}
		}
	}

	private IEnumerable<FadedMaterial> IterateFadedMaterials(Material[] materials)
	{
		// Gather up all materials
		foreach (Material mat in materials)
		{
			// Find fading properties in the material
			foreach (string propertyName in fadedPropertyNames)
			{
				if (mat.HasProperty(propertyName))
				{
					// A material with both _Color and _TintColor yields two entries, one per
					// property.
					yield return new FadedMaterial(mat, propertyName);
				}
			}
		}
	}

	protected void Update()
	{
		// fadeAlpha moves toward 1 while fading is needed and toward 0 otherwise.
		float fadeDirection		= IsFadingNeeded() ? 1.0f : -1.0f;
		// At fadeSpeed 4 a full fade takes 0.25 seconds.
		float fadeStep			= fadeDirection * fadeSpeed * Time.deltaTime;
		float newAlpha			= Mathf.Clamp01(fadeAlpha + fadeStep);

		// Skips material writes once alpha has settled at 0 or 1.
		if (newAlpha != fadeAlpha)
		{
			SetFadeout(newAlpha);
		}
	}

	private void SetFadeout(float alpha)
	{
		fadeAlpha = alpha;

		UpdateRoots();
		FadeMaterials();
	}

	private void UpdateRoots()
	{
		// Toggle faded/opaque renderers on and off completely, this gives tiny performance
		// gains when a wall is faded all the time
		float opacity		= Mathf.Lerp(defaultOpacity, fadedOpacity, fadeAlpha);

		// Fading roots stay active for any opacity below 1; opaque roots are active only at full
		// opacity, so exactly one set is active.
		TrySetActive(fadingRoot, opacity < 1.0f);
		foreach (var go in fadingRoots)
		{
			// Unlike fadingRoot, entries in these arrays are not null-checked.
			go.SetActive(opacity < 1.0f);
		}

		TrySetActive(opaqueRoot, opacity >= 1.0f);
		foreach (var go in opaqueRoots)
		{
			go.SetActive(opacity >= 1.0f);
		}
	}

	private void TrySetActive(GameObject gameObject, bool active)
	{
		// Non-fatal
		if (gameObject == null)	return;

		gameObject.SetActive(active);
	}

	private void FadeMaterials()
	{
		float opacity		= Mathf.Lerp(defaultOpacity, fadedOpacity, fadeAlpha);

		// Update fading renderers
		foreach (FadedMaterial material in fadingMaterials)
		{
			material.SetOpacity(opacity);
		}

		// Update decals which might be on top of us
		foreach (FadedMaterial material in fadedDecalsMaterials)
		{
			material.SetOpacity(opacity);
		}
	}

	private bool IsFadingNeeded()
	{
		// Disabled by preference
		if (!Persistency.ObstacleFade.value)	return false;

		// We should start fading if we're standing in the a wall, occluding the target
		// reference and we cannot see the target through geometry anymore

		Transform viewSource = Level.current.GetViewSource();

		// Check occluders for the view source
		if (viewSource != null)
		{
			Vector3 viewOrigin = viewSource.position;
			if (PositionNeedsFading(viewOrigin))	return true;
		}

		// Check occluders for the body positions
		if (AnyUserNeedsFading())					return true;

		return false;
	}

	private bool AnyUserNeedsFading()
	{
		UserPlayer[] users = Level.current.users;

		foreach (var user in users)
		{
			// Sample the center of the chest
			Vector3 bodyOrigin = user.bodyAnchor.position;
			if (PositionNeedsFading(bodyOrigin))	return true;
		}

		return false;
	}

	private bool PositionNeedsFading(Vector3 origin)
	{
		// Verify we are inside the trigger box
		if (IsOutsideTriggerBox(origin))	return false;

        // Sample camera position
        Vector3 cameraPosition = Camera.main.transform.position;

		// We need to find at least one viewing reference, through which
		// the chest position is obstructed, but we can see the target through
		foreach (var viewReference in viewReferences)
		{
			Vector3 viewTarget = viewReference.position;

			// Check that the position is not occluded by the occluders
			bool bodyOccluded = OccluderBlocked(origin, viewTarget);
			// Skip references the body cannot see directly through the occluders.
			if (bodyOccluded)	continue;

			// Check that the player's view is occluded by the occluders
			bool viewOccluded = OccluderBlocked(cameraPosition, viewTarget);
			// Fade only when the camera's line to the reference passes through an occluder.
			if (!viewOccluded)	continue;

            // Check that the player can see through geometry
            bool geometryBlocked = GeometryBlocked(origin, viewTarget);
            // Static geometry between body and reference also rules this reference out.
            if (geometryBlocked)	continue;

			// This view reference is blocked from view
			// There is a continued chance that we can see the target
			// if we are in front of a corner, but check this another
			// time.
			return true;
		}

		// There is no view target left for which the chest was occluded
		// but the player can still see the target
		return false;
	}

	private bool IsOutsideTriggerBox(Vector3 origin)
	{
		// We can fade the player everywhere
		if (triggerBox == null)		return false;

		// Check the trigger box
		return !triggerBox.bounds.Contains(origin);
	}

	private bool GeometryBlocked(Vector3 from, Vector3 to)
	{
		// Compute direction parameters
		Vector3 displacement= to - from;
		Vector3 direction	= displacement.normalized;
		float distance		= displacement.magnitude;

		// Create the raycast ray
		Ray ray = new Ray(from, direction);

		// Check whether we can see the target through static geometry
		RaycastHit geometryHit;

		// Only colliders in viewMask count; distance stops the ray at the target.
		return Physics.Raycast(ray, out geometryHit, distance, viewMask);
	}

	private bool OccluderBlocked(Vector3 from, Vector3 to)
	{
		// Compute direction parameters
		Vector3 displacement= to - from;
		Vector3 direction	= displacement.normalized;
		float distance		= displacement.magnitude;

		// Create the raycast ray
		Ray ray = new Ray(from, direction);

		// Check occluders
		RaycastHit occlusionHit;
		foreach (var occluder in occluders)
		{
			// Collider.Raycast tests just this collider and ignores all other scene geometry.
			if (occluder.Raycast(ray, out occlusionHit, distance))
			{
				return true;
			}
		}

		return false;
	}
}

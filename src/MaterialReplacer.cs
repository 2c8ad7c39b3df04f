/*
 * At Awake, hands either this object's own renderer or every active renderer under it, its own
 * included, to the assigned MaterialSwapSetup, which replaces their materials.
 */
using UnityEngine;


public class MaterialReplacer : MonoBehaviour
{
	public MaterialSwapSetup swapSetup;
	public bool recursive = true;

	[System.Serializable]
	public struct MaterialSwap
	{
		public Material current;
		public Material replacement;
	}

	protected void Awake()
	{
		SwapMaterials();
	}

	public void SwapMaterials()
	{
		// Sanity check
		if (swapSetup == null)
		{
			Debug.LogError("Material swap setup undefined", this);
			return;
		}

		if (recursive) SwapRecursive();
		else SwapRenderer();
	}

	private void SwapRenderer()
	{
		swapSetup.SwapMaterials(GetComponent<Renderer>());
	}

	private void SwapRecursive()
	{
		// This overload skips renderers on inactive children.
		Renderer[] renderers = GetComponentsInChildren<Renderer>();

		foreach (var renderer in renderers)
		{
			swapSetup.SwapMaterials(renderer);
		}
	}
}

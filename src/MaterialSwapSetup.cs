using UnityEngine;
using System.Collections.Generic;

public class MaterialSwapSetup : MonoBehaviour
{
	[System.Serializable]
	public struct MaterialSwap
	{
		public Material current;
		public Material replacement;
	}

	public MaterialSwap[] swaps;
	public Dictionary<Material, Material> swapDictionary;

	private List<Material> undefinedSwaps = new List<Material>();

	[Tooltip("Warn if a material swap is undefined")]
	public bool exhaustive = true;

	public void SwapMaterials(Renderer renderer)
	{
		// Works on a copy of the array; nothing changes on the renderer until it is assigned back.
		Material[] materials = renderer.sharedMaterials;

		// Replace materials
		for (int i = 0; i < materials.Length; ++i)
		{
			materials[i] = GetReplacement(materials[i]);
		}

		// Apply to sharedMaterials, since we don't want material instances to come
		// into existence
		renderer.sharedMaterials = materials;
	}

	// Retrieves the replacement material for a given material
	private Material GetReplacement(Material material)
	{
		// Construct dictionary if necessary
		if (swapDictionary == null)
		{
			// Built lazily on first use, so changes to swaps after that are ignored. Duplicate
			// current materials throw on Add.
			swapDictionary = new Dictionary<Material, Material>();
			foreach (var swap in swaps)
			{
				swapDictionary.Add(swap.current, swap.replacement);
			}
		}

		// An empty slot has nothing to swap.
		if (material == null)
		{
			return null;
		}

		if (swapDictionary.ContainsKey(material))
		{
			return swapDictionary[material];
		}

		// Each unmatched material is warned about at most once per setup; it is left unchanged.
		if (exhaustive && !undefinedSwaps.Contains(material))
		{
			Debug.LogWarning("No swap defined for: " + material, this);
			undefinedSwaps.Add(material);
		}
		
		return material;
	}
}

/*
 * Pairs a prefab or a supplier with a weight so that weighted selection can pick among them in
 * proportion.
 */
using UnityEngine;
using Boomlagoon.JSON;

[System.Serializable]
public class TransformWeight : WeightedSelection.Weighted {
	public Transform prefab;
	public float weight = 1f;

	float WeightedSelection.Weighted.GetSelectionWeight() {
		return weight;
	}
}

[System.Serializable]
public class SupplierWeight : WeightedReference<SpawnerSupplier> {}

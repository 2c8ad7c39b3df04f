using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Supplies the prefabs a spawner places: drawn by weight from its own prefabs and from the
/// suppliers nested in it.
/// </summary>
public class SpawnerSupplier : MonoBehaviour {

    public List<TransformWeight> prefabs;
    public List<SupplierWeight> suppliers;

    /// <summary>
    /// Draws up to count prefabs. Spending takes a drawn prefab of this supplier out of the draw;
    /// a nested supplier is asked for one prefab each time it is drawn and is dropped once empty.
    /// </summary>
    public List<Transform> GetPrefabs(int count, bool spend) {
        var pool = new List<WeightedSelection.Weighted>();
        pool.AddRange(prefabs);
        pool.AddRange(suppliers);

        var result = new List<Transform>();
        while (result.Count < count) {
            int index = WeightedSelection.SelectIndex(pool);
            if (index < 0) {
                break;
            }

            var prefabWeight = pool[index] as TransformWeight;
            if (prefabWeight != null) {
                result.Add(prefabWeight.prefab);
                if (spend) {
                    pool.RemoveAt(index);
                }
                continue;
            }

            var supplied = ((SupplierWeight)pool[index]).reference.GetPrefabs(1, spend);
            if (supplied.Count == 0) {
                pool.RemoveAt(index);
            } else {
                result.Add(supplied[0]);
            }
        }
        return result;
    }
}

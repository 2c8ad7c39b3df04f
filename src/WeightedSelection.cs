using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Picks entries at random in proportion to the weight each entry gives itself.
/// </summary>
public static class WeightedSelection
{
    public interface Weighted
    {
        float GetSelectionWeight();
    }

    /// <summary>
    /// Returns the index of the picked entry, or -1 when no entry has a positive weight. Example:
    /// weights 1 and 3 pick the second entry three times in four.
    /// </summary>
    public static int SelectIndex<T>(IList<T> entries) where T : Weighted
    {
        float total = 0f;
        foreach (T entry in entries)
        {
            total += Mathf.Max(0f, entry.GetSelectionWeight());
        }
        if (total <= 0f)
        {
            return -1;
        }

        float roll = Random.Range(0f, total);
        int last = -1;
        for (int i = 0; i < entries.Count; i++)
        {
            float weight = entries[i].GetSelectionWeight();
            if (weight <= 0f)
            {
                continue;
            }
            last = i;
            roll -= weight;
            if (roll < 0f)
            {
                return i;
            }
        }
        // A roll of exactly the total falls to the last weighted entry.
        return last;
    }
}

using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Draws entries at random in proportion to their weights. Unless the bag puts drawn entries back,
/// each Extract takes its entry out of the bag.
/// </summary>
public class RandomizedBag<T>
{
	private readonly List<T> entries = new List<T>();
	private readonly List<float> weights = new List<float>();
	private readonly bool putBack;

	public RandomizedBag(Dictionary<T, float> weightedEntries, bool putBack)
	{
		foreach (KeyValuePair<T, float> pair in weightedEntries)
		{
			entries.Add(pair.Key);
			weights.Add(Mathf.Max(0f, pair.Value));
		}
		this.putBack = putBack;
	}

	/// <summary>
	/// When every weight left is zero the draw is uniform, so zero-weighted entries stay drawable.
	/// Example: weights 1 and 3 give the second entry three draws in four.
	/// </summary>
	public T Extract()
	{
		if (entries.Count == 0)
		{
			throw new UnityException("Extracting from an empty bag");
		}
		float total = 0f;
		foreach (float weight in weights)
		{
			total += weight;
		}
		int index = Random.Range(0, entries.Count);
		if (total > 0f)
		{
			float roll = Random.Range(0f, total);
			float cumulative = 0f;
			for (int i = 0; i < entries.Count; i++)
			{
				if (weights[i] <= 0f)
				{
					continue;
				}
				// The range is inclusive, so a roll of exactly total falls to the last weighted entry.
				index = i;
				cumulative += weights[i];
				if (roll < cumulative)
				{
					break;
				}
			}
		}
		T entry = entries[index];
		if (!putBack)
		{
			entries.RemoveAt(index);
			weights.RemoveAt(index);
		}
		return entry;
	}
}

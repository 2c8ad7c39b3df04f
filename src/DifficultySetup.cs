using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// What one difficulty step puts in an area: the mutants, the crates per resource, and the weights
/// by item level from which mutant gear and crate contents are drawn.
/// </summary>
public class DifficultySetup : MonoBehaviour
{
	[Header("Mutants")]
	public List<TransformWeight> mutantPrefabs;

	/// <summary>
	/// Weight of each item level, indexed by Item.level; levels past the end weigh nothing.
	/// </summary>
	public float[] smallMutantItemLevelWeights;
	public float[] mediumMutantItemLevelWeights;
	[Range(0, 1)]
	public float smallMutantShieldChance;
	public ArmorItem[] smallMutantArmors;
	public ArmorItem[] mediumMutantArmors;

	[Header("Crates")]
	public CratePickup crateGeneric;
	public CratePickup crateWeaponsBullet;
	public CratePickup crateWeaponsEnergy;
	public CratePickup crateWeaponsExplosive;
	public CratePickup crateWeaponsMelee;
	public CratePickup crateWeaponsShell;

	[Header("Pickups")]
	public float[] userItemLevelWeights;

	/// <summary>
	/// Draws count mutant prefabs by weight; a prefab can be drawn more than once.
	/// </summary>
	public List<Transform> GetMutantPrefabs(int count)
	{
		var prefabs = new List<Transform>();
		for (int i = 0; i < count; i++)
		{
			int index = WeightedSelection.SelectIndex(mutantPrefabs);
			if (index < 0)
				break;
			prefabs.Add(mutantPrefabs[index].prefab);
		}
		return prefabs;
	}

	/// <summary>
	/// The crate for a resource, as the current area picks it; Undefined gives the generic crate.
	/// </summary>
	public CratePickup GetResourceCrate(ResourceType resourceType)
	{
		if (resourceType == ResourceType.Undefined)
			return crateGeneric;
		PlaySession session = PlaySession.current;
		return session.GetAreaInfo(session.progression.currentAreaIndex).GetResourceCrate(this, resourceType);
	}

	/// <summary>
	/// Draws an item pickup of the resource by the user's or the medium mutants' level weights. Rusty items
	/// are left out. Null when no item of the resource has weight.
	/// </summary>
	public Pickup GetResourcePickupPrefab(ResourceType resourceType, bool user)
	{
		GameSettings settings = GameSession.current.settings;
		IEnumerable<Item> items = resourceType == ResourceType.Armors ? settings.armorItems : settings.heldItems;
		float[] levelWeights = user ? userItemLevelWeights : mediumMutantItemLevelWeights;

		var weights = new Dictionary<Pickup, float>();
		if (!TryAddNormalizedPickupsWeights(items, weights, pickup => QuantifyPickup(pickup, levelWeights, true, resourceType), 1f))
			return null;
		return new RandomizedBag<Pickup>(weights, false).Extract();
	}

	/// <summary>
	/// Adds the items' pickups to the weights, scaled so that together they add totalWeight. This
	/// way each call, say one per resource, is as likely as the others however many items it
	/// holds. False, and nothing added, when no pickup has weight.
	/// </summary>
	public static bool TryAddNormalizedPickupsWeights(IEnumerable<Item> items, Dictionary<Pickup, float> weights, Func<Pickup, float> quantify, float totalWeight)
	{
		var found = new Dictionary<Pickup, float>();
		float sum = 0f;
		foreach (Item item in items)
		{
			Pickup pickup = item.pickupPrefab;
			if (pickup == null || found.ContainsKey(pickup))
				continue;
			float weight = quantify(pickup);
			if (weight <= 0f)
				continue;
			found.Add(pickup, weight);
			sum += weight;
		}
		if (sum <= 0f)
			return false;

		foreach (var pair in found)
		{
			float previous;
			weights.TryGetValue(pair.Key, out previous);
			weights[pair.Key] = previous + totalWeight * pair.Value / sum;
		}
		return true;
	}

	/// <summary>
	/// The weight of an item pickup: the weight of its item's level when its resource is one of
	/// the given ones, else 0. Other pickups weigh nothing.
	/// </summary>
	public static float QuantifyPickup(Pickup pickup, float[] levelWeights, bool excludeRusty, params ResourceType[] resources)
	{
		ItemPickup itemPickup = pickup as ItemPickup;
		if (itemPickup == null || Array.IndexOf(resources, itemPickup.resourceType) < 0)
			return 0f;
		Item item = itemPickup.prefab;
		if (excludeRusty && item.rusty)
			return 0f;
		if (item.level < 0 || item.level >= levelWeights.Length)
			return 0f;
		return levelWeights[item.level];
	}
}

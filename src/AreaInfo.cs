/*
 * Holds a map's display text and scene name, and picks the crate from a DifficultySetup that
 * matches a weapon resource type.
 */
using UnityEngine;

public class AreaInfo : MonoBehaviour
{
	public string mapName;
	public string hint;
	public string sceneName;

	[Multiline]
	public string description;

	/// <summary>
	/// Each weapon resource type maps to one crate field on the given difficulty. Undefined and any
	/// value without a case throw a UnityException, so callers never get a null fallback.
	/// </summary>
	public CratePickup GetResourceCrate (DifficultySetup difficulty, ResourceType resource)
	{
		switch (resource) { 
			case ResourceType.WeaponsBullet:
				return difficulty.crateWeaponsBullet;
			case ResourceType.WeaponsEnergy:
				return difficulty.crateWeaponsEnergy;
			case ResourceType.WeaponsExplosive:
				return difficulty.crateWeaponsExplosive;
			case ResourceType.WeaponsMelee:
				return difficulty.crateWeaponsMelee;
			case ResourceType.WeaponsShell:
				return difficulty.crateWeaponsShell;
			case ResourceType.Undefined:
				throw new UnityException ("Undefined resource type");
			default:
				throw new UnityException ("Unknown resource type: " + resource);
		}
	}

	public string GetSceneName ()
	{
		return sceneName;
	}
}

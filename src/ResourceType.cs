/// <summary>
/// The resource an area, crate or item belongs to. Undefined (also read as Nothing) is the
/// generic case: an area with no resource of its own, or an item that fits none of the weapon
/// families, such as a shield.
/// </summary>
public enum ResourceType
{
	Undefined,
	WeaponsBullet,
	WeaponsEnergy,
	WeaponsExplosive,
	WeaponsMelee,
	WeaponsShell,
	Armors,
	Nothing = Undefined
}

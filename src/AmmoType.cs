/// <summary>
/// The kind of ammunition a weapon's AmmoContainer holds; None marks a container that needs no ammo.
/// </summary>
public enum AmmoType
{
	None,
	Bullet,
	Shell,
	Energy,
	Explosive
}

/// <summary>
/// Identifies a mutation; each MutationSetup in the game settings names one. NONE is what a
/// capability needing no mutation asks for.
/// </summary>
public enum MutationType
{
	NONE,
	Dodging,
	FastAttacks,
	KnockbackDamage,
	ArmorForcefield,
	KillHeal,
	MoreAmmo,
	SupplyHeal,
	Bouncing,
	Homing,
	Burning,
	Sticking,
	Penetrating,
	Deflecting,
	Charging,
	Spinup,
	SpecialAttack,
	Seeking,
	Marking
}

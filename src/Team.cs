/// <summary>
/// The side a destructible or player fights on. Damage between members of the same team is halved.
/// </summary>
public enum Team
{
	Undefined,
	User,
	Mutant
}

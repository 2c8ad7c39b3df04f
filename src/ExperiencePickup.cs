using UnityEngine;

/// <summary>
/// Experience for the user who touches it.
/// </summary>
public class ExperiencePickup : Pickup
{
	public int amount = 1;

	public override void Use(UserPlayer user)
	{
		user.pickups.AddExperience(amount, transform.position);
		Spend();
	}
}

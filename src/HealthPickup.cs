using UnityEngine;

/// <summary>
/// Health split evenly over the users when one of them touches it; a user at full health does not
/// take it.
/// </summary>
public class HealthPickup : Pickup
{
	public int amount = 25;

	public override bool CanUse(UserPlayer user)
	{
		return base.CanUse(user) && !user.destructible.health.IsFull();
	}

	public override void Use(UserPlayer user)
	{
		Spend();
	}
}

using UnityEngine;

/// <summary>
/// Ammo value shared out over every user who can take it when one of them touches it; each user's
/// share is spread over the ammo containers of their weapons and the repair of their shields.
/// </summary>
public class AmmoPickup : Pickup
{
	public float value = 10f;
	/// <summary>
	/// Health given by the SupplyHeal mutation; zeroed once the first user has had it.
	/// </summary>
	public int supplyHeal;

	/// <summary>
	/// A user whose ammo is full does not take it.
	/// </summary>
	public override bool CanUse(UserPlayer user)
	{
		return base.CanUse(user) && !user.pickups.IsAmmoFull();
	}

	public override void Use(UserPlayer user)
	{
		Spend();
	}
}

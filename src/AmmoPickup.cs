using UnityEngine;

/// <summary>
/// Ammo value shared out over every user who can take it when one of them touches it; each user's
/// share is spread over the ammo containers of their weapons and the repair of their shields. It
/// is taken even when the ammo is full, when SupplyHeal turns it into more health.
/// </summary>
public class AmmoPickup : Pickup
{
	public float value = 10f;
	/// <summary>
	/// Health given by the SupplyHeal mutation; zeroed once the first user has had it.
	/// </summary>
	public int supplyHeal;

	public override void Use(UserPlayer user)
	{
		Spend();
	}
}

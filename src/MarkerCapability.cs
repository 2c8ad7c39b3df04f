/*
 * Attaches a marker effect to a struck collider whose layer is in the mask for the owner's side,
 * and records it on the firing weapon's item. IsPlayerMarked then checks whether that marker sits
 * under a Player.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;

[Serializable]
public class MarkerCapability : MutationCapability
{
	[FormerlySerializedAs("effect")]
	public EffectPool effects;

	public LayerMask markLayersUser;

	public LayerMask markLayersAi;

	public void TryMark(Collider collider, bool userOwned, Player owner, Weapon weapon, Vector3 origin)
	{
		LayerMask layerMask = (userOwned ? markLayersUser : markLayersAi);
		int layer = collider.gameObject.layer;
		// Layer 8 tests bit 256 of the mask; TryUseCapability runs only when the layer matches.
		if (((int)layerMask & (1 << layer)) != 0 && TryUseCapability(owner))
		{
			WeaponItem weaponItem = weapon.GetWeaponItem();
			if (!(weaponItem == null))
			{
				Transform parent = collider.transform;
				Effect effect = effects.TryFireAndCleanup(parent, origin);
				weaponItem.SetMarker(effect);
			}
		}
	}

	public bool IsPlayerMarked(Weapon weapon)
	{
		WeaponItem weaponItem = weapon.GetWeaponItem();
		if (weaponItem == null)
		{
			return false;
		}
		Effect marker = weaponItem.GetMarker();
		if (marker == null)
		{
			return false;
		}
		Player markedPlayer = marker.GetComponentInParent<Player>();
		if (markedPlayer == null)
		{
			return false;
		}
		return true;
	}
}

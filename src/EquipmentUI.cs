/*
 * Shows the held-item panel for a setup's primary and secondary items or for a single picked-up
 * item. DisplayUI chooses an empty, a two-handed or a one-handed layout. The two-handed layout
 * uses one shared background and splits the weapon's two weapons across the hand panels. The
 * one-handed layout gives each hand its own background and panel. Two-handedness is ignored when
 * the user's equipment says so. Backgrounds and hand panels receive this component and call its
 * colour getters to tint ammo, reload, clip, durability and item states.
 */
using UnityEngine;
using UnityEngine.UI;

public class EquipmentUI : MonoBehaviour
{
	//==Settings==\\
	public static readonly bool OrientTwoHandedItems = true;
	public static readonly bool OrientOneHandedItems = true;
	//==============\\

	public ItemBackgroundUI backgroundLeft;
	public ItemBackgroundUI backgroundRight;
	public ItemBackgroundUI backgroundBoth;
	public HandUI itemUILeft;
	public HandUI itemUIRight;
	public Color noAmmoActive;
	public Color noAmmoInactive;
	public Color hasAmmoActive;
	public Color hasAmmoInactive;
	public Color backgroundActive;
	public Color backgroundInactive;
	public Color itemActive;
	public Color itemInactive;
	public Color itemEmptyActive;
	public Color itemEmptyInactive;
	public Gradient reloadGradient;
	public Gradient clipGradient;
	public Gradient durabilityGradient;

	public Color GetAmmoTint(bool hasAmmo, bool active)
	{
		return hasAmmo ? 
			(active ? hasAmmoActive : hasAmmoInactive) : 
			(active ? noAmmoActive : noAmmoInactive);
	}

	public Color GetReloadTint(float reloadRatio)
	{
		// The gradient is sampled reversed, so a reload ratio of 0.25 reads the gradient at 0.75.
		return reloadGradient.Evaluate(1f-reloadRatio);
	}

	public Color GetClipTint(float clipRatio)
	{
		return clipGradient.Evaluate(clipRatio);
	}

	public Color GetItemBackgroundColor(bool active)
	{
		return active ? backgroundActive : backgroundInactive;
	}

	public Color GetItemColor(bool active)
	{
		return active ? itemActive : itemInactive;
	}

	public Color GetDurabilityColor(float ratio)
	{
		return durabilityGradient.Evaluate(ratio);
	}

	public void SetTooltipAnchor(Transform anchor)
	{
		backgroundLeft.SetTooltipAnchor(anchor);
		backgroundBoth.SetTooltipAnchor(anchor);
		backgroundRight.SetTooltipAnchor(anchor);
	}

	public void DisplaySetupUI(UserPlayer user, ItemSetup setup, bool active)
	{
		gameObject.SetActive(true);

		var primary = setup.GetItem(primary: true);
		var secondary = setup.GetItem(primary: false);
		DisplayUI(primary, secondary, active, user.equipment.ignoreTwoHandedness);
	}

	public void DisplayPickupUI(UserPlayer user, HeldItem item)
	{
		gameObject.SetActive(true);
		// A pickup fills only the primary slot and is always drawn as active.
		DisplayUI(item, null, true, user.equipment.ignoreTwoHandedness);
	}

	private void DisplayUI(HeldItem primary, HeldItem secondary, bool active, bool ignoreTwoHandedness)
	{
		bool empty = primary == null && secondary == null;

		if(empty) 
		{
			DisplayUIEmpty(active);
		}
		else
		{
			// If either hand holds a two-handed item, the display switches to the shared layout.
			bool twoHandedItem = (primary != null && primary.twoHanded) ||
				(secondary != null && secondary.twoHanded);

			if(twoHandedItem && !ignoreTwoHandedness)
			{
				DisplayUITwoHanded(primary, secondary, active);
			}
			else
			{
				DisplayUIOneHanded(primary, secondary, active, ignoreTwoHandedness);
			}
		}
	}

	private void DisplayUIEmpty(bool active)
	{
		backgroundLeft.HideUI();
		backgroundRight.HideUI();
		backgroundBoth.DisplayEmptyUI(this, active);
		HideUI(itemUILeft);
		HideUI(itemUIRight);
	}

	private void DisplayUIOneHanded(HeldItem primary, HeldItem secondary, bool active, bool ignoreTwoHandedness)
	{
		backgroundLeft.DisplayOneHanded(this, primary, true, active);
		backgroundRight.DisplayOneHanded(this, secondary, false, active);
		backgroundBoth.HideUI();

		TryDisplayItemUI(primary, active, itemUILeft, ignoreTwoHandedness);
		TryDisplayItemUI(secondary, active, itemUIRight, ignoreTwoHandedness);
	}

	private void DisplayUITwoHanded(HeldItem primaryItem, HeldItem secondaryItem, bool active)
	{
		bool hasPrimary = primaryItem != null;
		// The primary item is used when present; otherwise the secondary hand's item fills the
		// shared slot.
		Item item = hasPrimary ? primaryItem : secondaryItem;
		backgroundLeft.HideUI();
		backgroundRight.HideUI();
		backgroundBoth.DisplayTwoHanded(this, item, hasPrimary, active);

		if(item is WeaponItem)
		{
			var weapon = (WeaponItem) item;
			
			// When the item is held only in the secondary hand and orientation is on, its
			// secondary weapon goes to the left panel and its primary to the right, mirroring the
			// hands.
			if(hasPrimary || !OrientTwoHandedItems)
			{
				TryDisplayWeaponUI(weapon, weapon.weaponPrimary, active, itemUILeft);
				TryDisplayWeaponUI(weapon, weapon.weaponSecondary, active, itemUIRight);
			}
			else
			{
				TryDisplayWeaponUI(weapon, weapon.weaponSecondary, active, itemUILeft);
				TryDisplayWeaponUI(weapon, weapon.weaponPrimary, active, itemUIRight);
			}
		}
		else if(item is EmptyItem)
		{
			HideUI(itemUILeft);
			HideUI(itemUIRight);
		}
		else
		{
			// Only weapons and empty items are handled here; any other two-handed item type
			// throws.
			throw new UnityException("Unsupported two-handed item: " + item);
		}
	}

	private void TryDisplayItemUI(Item item, bool active, HandUI ui, bool ignoreTwoHandedness)
	{
		if(item != null)
		{
			if(item is WeaponItem)
			{
				var weaponItem = (WeaponItem) item;

				// Normally the primary weapon is shown. When two-handedness is ignored and the
				// item has a secondary weapon, the weapon matching the hand the item is held in is
				// shown instead.
				if(!ignoreTwoHandedness || weaponItem.weaponSecondary == null)
				{
					var weapon = weaponItem.weaponPrimary;
					ui.DisplayWeaponUI(this, weaponItem, weapon, active);
				}
				else
				{
					var weapon = weaponItem.GetWeapon(weaponItem.IsHeldInPrimaryHand());
					ui.DisplayWeaponUI(this, weaponItem, weapon, active);
				}
			}
			else
			{
				ui.DisplayGenericItemUI(this, item, active);
			}
		}
		else
		{
			ClearItemUI(ui, active);
		}
	}

	private void TryDisplayWeaponUI(WeaponItem item, Weapon weapon, bool active, HandUI ui)
	{
		if(weapon != null)
		{
			ui.DisplayWeaponUI(this, item, weapon, active);
		}
		else
		{
			ClearItemUI(ui, active);
		}
	}

	/// <summary>
	/// Clearing goes through the panel's own HideUI, whereas HideUI(HandUI) below only deactivates
	/// the panel's GameObject.
	/// </summary>
	private void ClearItemUI(HandUI ui, bool active)
	{
		ui.HideUI();
	}

	private void HideUI(HandUI ui)
	{
		ui.gameObject.SetActive(false);
	}

	/// <summary>
	/// Hides this panel and all three backgrounds; the hand panels are not called directly.
	/// </summary>
	public void HideUI()
	{
		gameObject.SetActive(false);
		backgroundLeft.HideUI();
		backgroundRight.HideUI();
		backgroundBoth.HideUI();
	}
}

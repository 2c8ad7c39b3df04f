using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The state of what one hand holds: the weapon's name, its ammo, its clip or reload progress and
/// the item's durability, tinted by the EquipmentUI's colours.
/// </summary>
public class HandUI : MonoBehaviour
{
	public Text nameText;
	public AmmoUI ammoUI;
	public Image clipBar;
	public Image durabilityBar;

	public void DisplayWeaponUI(EquipmentUI ui, WeaponItem item, Weapon weapon, bool active)
	{
		gameObject.SetActive(true);
		SetName(ui, string.IsNullOrEmpty(weapon.displayName) ? item.shortName : weapon.displayName, active);

		if (weapon.UsesAmmo())
		{
			ammoUI.DisplayUI(weapon.ammoContainer.ammoType, weapon.GetAmmoLeft());
			ammoUI.backgroundImage.color = ui.GetAmmoTint(!weapon.IsOutOfAmmo(), active);
		}
		else
		{
			ammoUI.HideUI();
		}

		// While reloading the bar refills with the reload tint; otherwise it shows the clip.
		if (weapon.IsReloading())
		{
			float reloadRatio = weapon.GetReloadRatio();
			SetBar(clipBar, 1f - reloadRatio, ui.GetReloadTint(reloadRatio));
		}
		else if (weapon.UsesClip())
		{
			float clipRatio = weapon.GetClipRatio();
			SetBar(clipBar, clipRatio, ui.GetClipTint(clipRatio));
		}
		else
		{
			clipBar.gameObject.SetActive(false);
		}

		SetDurability(ui, item);
	}

	public void DisplayGenericItemUI(EquipmentUI ui, Item item, bool active)
	{
		gameObject.SetActive(true);
		SetName(ui, item.shortName, active);
		ammoUI.HideUI();
		clipBar.gameObject.SetActive(false);
		SetDurability(ui, item);
	}

	public void HideUI()
	{
		gameObject.SetActive(false);
	}

	private void SetName(EquipmentUI ui, string name, bool active)
	{
		nameText.text = name;
		nameText.color = ui.GetItemColor(active);
	}

	/// <summary>
	/// Items without durability give a NaN ratio and show no bar.
	/// </summary>
	private void SetDurability(EquipmentUI ui, Item item)
	{
		float ratio = item.GetDurabilityRatio();
		if (float.IsNaN(ratio))
		{
			durabilityBar.gameObject.SetActive(false);
		}
		else
		{
			SetBar(durabilityBar, ratio, ui.GetDurabilityColor(ratio));
		}
	}

	private void SetBar(Image bar, float ratio, Color color)
	{
		bar.gameObject.SetActive(true);
		bar.fillAmount = ratio;
		bar.color = color;
	}
}

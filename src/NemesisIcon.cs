using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Marks an area (or the user's map icon) with the nemesis that waits there: the icons of the
/// items it took.
/// </summary>
public class NemesisIcon : MonoBehaviour
{
	public Image heldItem1Icon;
	public Image heldItem2Icon;
	public Image armorItemIcon;

	public void ShowUI()
	{
		gameObject.SetActive(true);
	}

	public void HideUI()
	{
		gameObject.SetActive(false);
	}

	public void SetupIcons(EvolvedEvent evolvedEvent)
	{
		SetupIcon(heldItem1Icon, evolvedEvent.heldItem1);
		SetupIcon(heldItem2Icon, evolvedEvent.heldItem2);
		SetupIcon(armorItemIcon, evolvedEvent.armorItem);
	}

	private void SetupIcon(Image icon, Item item)
	{
		icon.gameObject.SetActive(item != null);
		if (item != null) icon.sprite = item.GetIcon();
	}
}

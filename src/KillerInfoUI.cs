/*
 * Fills three image slots with an EvolvedEvent's two held items and its armor item. Rusty items
 * get their own tint, and slots with no item or no icon are hidden.
 */
using UnityEngine;
using UnityEngine.UI;

public class KillerInfoUI : PlayerInfoUI {
	public Image[] itemImages;
	public Color itemTintRusty;
	public Color itemTintDefault;

	public void SetUpItemIcons(EvolvedEvent evolveEvent) {
		SetItemIcon(evolveEvent.heldItem1, itemImages[0]);
		SetItemIcon(evolveEvent.heldItem2, itemImages[1]);
		SetItemIcon(evolveEvent.armorItem, itemImages[2]);
	}

	private void SetItemIcon(Item item, Image icon) {
		if (item != null) {
			icon.sprite = item.GetIcon();
			if (icon.sprite != null) {
				icon.enabled = true;
				icon.gameObject.SetActive(true);
				icon.color = item.rusty ? itemTintRusty : itemTintDefault;

				var size = icon.sprite.rect;
				var ratio = size.width / size.height;
				var layoutElement = icon.GetComponent<LayoutElement>();
				// Keeps the slot's min height and widens it to match the sprite's aspect: ratio 2
				// with min height 30 gives a width of 60.
				layoutElement.minWidth = ratio * layoutElement.minHeight;
				layoutElement.preferredWidth = layoutElement.minWidth;
			} else {
				icon.gameObject.SetActive(false);
			}
		} else {
			icon.gameObject.SetActive(false);
		}
	}
}

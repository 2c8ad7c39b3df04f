/*
 * Shows one item's sprite in a UI Image, with a tooltip holding the item's description. Initialize
 * must run first: it records the tooltip's starting position and moves the tooltip under a shared
 * anchor while keeping its world position. It then hides the tooltip and adds pointer and
 * selection listeners. Hovering shows the tooltip at the mouse, and selecting with keys or a
 * controller shows it at the recorded position. FitItemIcons divides a total height by the number
 * of active icons to size them.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ItemIcon : MonoBehaviour {
	public Image icon;

	[Header("Tooltip")]
	public Text tooltipLabel;
	public TooltipUI tooltip;

	private Vector3 tooltipPosition;

	public void Initialize(Transform tooltipAnchor) {
		this.tooltipPosition = this.tooltip.transform.position;
		this.tooltip.transform.SetParent(tooltipAnchor, true);
		this.tooltip.Deactivate();
		this.RegisterUiEvents();
	}

	private void RegisterUiEvents() {
		// Reuses an EventTrigger already on the object rather than adding a second one.
		var trigger = this.GetComponent<EventTrigger>();

		if (trigger == null) {
			trigger = this.gameObject.AddComponent<EventTrigger>();
		}

		var entryHighlight = new EventTrigger.Entry();
		entryHighlight.eventID = EventTriggerType.PointerEnter;
		entryHighlight.callback.AddListener(this.OnPointerEnter);
		trigger.triggers.Add(entryHighlight);

		var entryUnhighlight = new EventTrigger.Entry();
		entryUnhighlight.eventID = EventTriggerType.PointerExit;
		entryUnhighlight.callback.AddListener(this.OnPointerExit);
		trigger.triggers.Add(entryUnhighlight);

		var entryDeselect = new EventTrigger.Entry();
		entryDeselect.eventID = EventTriggerType.Deselect;
		entryDeselect.callback.AddListener(this.OnDeselected);
		trigger.triggers.Add(entryDeselect);

		var entrySelect = new EventTrigger.Entry();
		entrySelect.eventID = EventTriggerType.Select;
		entrySelect.callback.AddListener(this.OnSelected);
		trigger.triggers.Add(entrySelect);
	}

	private void OnPointerEnter(BaseEventData eventData) {
		this.tooltip.ActivateAtMouse();
	}

	private void OnPointerExit(BaseEventData eventData) {
		this.tooltip.Deactivate();
	}

	private void OnSelected(BaseEventData eventData) {
		// Skipped while the tooltip is already active, so a tooltip opened by hovering is not
		// moved from the mouse to the stored position.
		if (this.tooltip.gameObject.activeSelf)
			return;

		this.tooltip.ActivateAtPosition(this.tooltipPosition);
	}

	private void OnDeselected(BaseEventData eventData) {
		this.tooltip.Deactivate();
	}

	public void SetItem(Item item) {
		if (item != null) {
			this.icon.gameObject.SetActive(true);
			this.icon.sprite = item.GetIcon();
			this.tooltipLabel.text = item.BuildItemTooltip();
		} else {
			this.icon.gameObject.SetActive(false);
			this.tooltipLabel.text = string.Empty;
		}
	}

	public void SetLockedItem(Item item, Sprite placeholder) {
		if (item != null) {
			this.icon.gameObject.SetActive(true);
			this.icon.sprite = placeholder;
			this.tooltipLabel.text = "Hidden";
		} else {
			this.icon.gameObject.SetActive(false);
			this.tooltipLabel.text = string.Empty;
		}
	}

	public void SetImageSize(float size) {
		float width = icon.sprite.rect.width;
		float height = icon.sprite.rect.height;
		// Width is pinned to size and height is derived from the sprite's aspect: a 64×32 sprite
		// (ratio 2) at size 40 gets 40 wide and 20 high.
		float ratio = width / height;

		var layoutElement = this.icon.GetComponent<LayoutElement>();
		layoutElement.preferredWidth = size;
		layoutElement.minWidth = size;
		layoutElement.preferredHeight = size / ratio;
		layoutElement.minHeight = size / ratio;
	}

	public static void FitItemIcons(System.Collections.Generic.ICollection<ItemIcon> icons, float totalHeight) {
		int numberActive = 0;

		foreach (ItemIcon icon in icons) {
			if (icon.gameObject.activeSelf) {
				numberActive++;
			}
		}

		// The size counts only active icons but is applied to every icon: 3 active out of 5 with
		// totalHeight 120 gives each icon size 40.
		var iconSize = totalHeight / numberActive;
		foreach (ItemIcon icon in icons) {
			icon.SetImageSize(iconSize);
		}

	}
}

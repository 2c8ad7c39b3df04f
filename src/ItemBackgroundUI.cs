using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// The panel behind an item in the HUD: its tint, the item's icon and a tooltip with the item's
/// description, shown on hover or selection.
/// </summary>
public class ItemBackgroundUI : MonoBehaviour
{
	public Image background;
	public Image icon;
	public Sprite emptySprite;

	[Header("Tooltip")]
	public Text tooltipLabel;
	public TooltipUI tooltip;

	private Vector3 tooltipPosition;

	/// <summary>
	/// The tooltip's authored position is kept for selection before it moves under the anchor, with
	/// its world position kept.
	/// </summary>
	public void SetTooltipAnchor(Transform anchor)
	{
		tooltipPosition = tooltip.transform.position;
		tooltip.transform.SetParent(anchor, true);
		tooltip.Deactivate();
		RegisterUiEvents();
	}

	private void RegisterUiEvents()
	{
		var trigger = GetComponent<EventTrigger>();
		if (trigger == null)
		{
			trigger = gameObject.AddComponent<EventTrigger>();
		}

		AddEntry(trigger, EventTriggerType.PointerEnter, OnPointerEnter);
		AddEntry(trigger, EventTriggerType.PointerExit, OnPointerExit);
		AddEntry(trigger, EventTriggerType.Select, OnSelected);
		AddEntry(trigger, EventTriggerType.Deselect, OnPointerExit);
	}

	private void AddEntry(EventTrigger trigger, EventTriggerType type, UnityEngine.Events.UnityAction<BaseEventData> callback)
	{
		var entry = new EventTrigger.Entry();
		entry.eventID = type;
		entry.callback.AddListener(callback);
		trigger.triggers.Add(entry);
	}

	private void OnPointerEnter(BaseEventData eventData)
	{
		tooltip.ActivateAtMouse();
	}

	private void OnPointerExit(BaseEventData eventData)
	{
		tooltip.Deactivate();
	}

	private void OnSelected(BaseEventData eventData)
	{
		if (tooltip.gameObject.activeSelf)
		{
			return;
		}
		tooltip.ActivateAtPosition(tooltipPosition);
	}

	/// <summary>
	/// Both hands empty: the empty sprite in the empty tint.
	/// </summary>
	public void DisplayEmptyUI(EquipmentUI ui, bool active)
	{
		gameObject.SetActive(true);
		background.color = ui.GetItemBackgroundColor(active);
		icon.sprite = emptySprite;
		icon.color = active ? ui.itemEmptyActive : ui.itemEmptyInactive;
		SetOrientation(false);
		tooltipLabel.text = string.Empty;
	}

	/// <summary>
	/// An empty hand shows as empty; the secondary hand's icon is mirrored when one-handed items are
	/// oriented.
	/// </summary>
	public void DisplayOneHanded(EquipmentUI ui, HeldItem item, bool primary, bool active)
	{
		if (item == null)
		{
			DisplayEmptyUI(ui, active);
		}
		else
		{
			DisplayItem(ui, item, active);
		}
		SetOrientation(EquipmentUI.OrientOneHandedItems && !primary);
	}

	/// <summary>
	/// A two-handed item held from the secondary slot is mirrored when two-handed items are
	/// oriented.
	/// </summary>
	public void DisplayTwoHanded(EquipmentUI ui, Item item, bool hasPrimary, bool active)
	{
		DisplayItem(ui, item, active);
		SetOrientation(EquipmentUI.OrientTwoHandedItems && !hasPrimary);
	}

	/// <summary>
	/// Armor brings its own icon (ArmorUI), so only the panel and its tooltip are set here.
	/// </summary>
	public void DisplayArmorItemUI(ArmorItem item)
	{
		gameObject.SetActive(true);
		tooltipLabel.text = item.BuildItemTooltip();
	}

	private void DisplayItem(EquipmentUI ui, Item item, bool active)
	{
		gameObject.SetActive(true);
		background.color = ui.GetItemBackgroundColor(active);
		icon.sprite = item.GetIcon();
		icon.color = ui.GetItemColor(active);
		tooltipLabel.text = item.BuildItemTooltip();
	}

	private void SetOrientation(bool mirrored)
	{
		icon.rectTransform.localScale = new Vector3(mirrored ? -1f : 1f, 1f, 1f);
	}

	/// <summary>
	/// The tooltip lives under the anchor, so it is closed here along with the panel.
	/// </summary>
	public void HideUI()
	{
		gameObject.SetActive(false);
		tooltip.Deactivate();
	}
}

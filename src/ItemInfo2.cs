/*
 * Shows one item slot. Initialize stores the item, UpdateUI shows its revealed or concealed icon
 * according to its unlock state, and selecting the slot tells the items panel which item was
 * chosen.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class ItemInfo2 : MonoBehaviour
{
	public Image border;
	public Image itemIcon;
	public ItemsPanel itemsPanel;
	public Selectable selectable;
	Item item;

	protected void Awake()
	{
		RegisterUiEvents ();
	}

	void RegisterUiEvents()
	{
		var eventTrigger = GetComponent<EventTrigger> ();
		if (eventTrigger == null) {
			eventTrigger = gameObject.AddComponent<EventTrigger> ();
		}

		var entryDeselect = new EventTrigger.Entry ();
		entryDeselect.eventID = EventTriggerType.Deselect;
		entryDeselect.callback.AddListener(OnDeselected);
		eventTrigger.triggers.Add (entryDeselect);

		var entrySelect = new EventTrigger.Entry ();
		entrySelect.eventID = EventTriggerType.Select;
		entrySelect.callback.AddListener(OnSelected);
		eventTrigger.triggers.Add (entrySelect);
	}

	void OnSelected(BaseEventData eventData)
	{
		// Empty slots do not notify the panel.
		if (item != null) {
			itemsPanel.Select (item);
		}
	}

	void OnDeselected(BaseEventData eventData)
	{
	}

	public void Initialize(Item item)
	{
		this.item = item;
	}

	public Item GetItem()
	{
		return item;
	}

	public void UpdateUI()
	{
		// A slot without an item hides its icon and cannot be selected.
		if (item == null) {
			itemIcon.enabled = false;
			selectable.interactable = false;
		} else {
			itemIcon.enabled = true;
			selectable.interactable = true;

			string unlockKey = item.unlockId;
			bool revealed = Persistency.IsItemUnlocked (unlockKey);

			// sprite
			itemIcon.sprite = revealed ? item.codexSpriteRevealed : item.codexSpriteConcealed;
		}
	}
}

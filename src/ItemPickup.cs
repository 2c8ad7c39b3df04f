using System;
using UnityEngine;

/// <summary>
/// An item lying in the level. The item itself rides along inside the pickup, hidden; a pickup
/// placed from a prefab has none yet and builds it from prefab when taken. Once taken, the pickup
/// hides under its item and comes back when the item is dropped.
/// </summary>
public class ItemPickup : Pickup
{
	public Item prefab;
	public Transform modelTransform;

	[Header("Drop")]
	public float throwSpeed = 5f;
	public float throwHeight = 2f;

	public event Action<ItemPickup> onEquipped;
	public event Action<ItemPickup> onDropped;

	private Item item;

	public override int GetLevel()
	{
		return prefab.level;
	}

	public override bool IsRusty()
	{
		return prefab.rusty;
	}

	public override Sprite GetIcon()
	{
		return prefab.GetIcon();
	}

	/// <summary>
	/// Takes the item into the user's primary hand.
	/// </summary>
	public override void Use(UserPlayer user)
	{
		user.pickups.PickupItem(this, true, true);
	}

	/// <summary>
	/// Hands the item over, shown again and no longer held here.
	/// </summary>
	public Item ExtractItem()
	{
		if (item == null)
		{
			item = Instantiate(prefab);
			item.name = prefab.name;
		}
		Item ret = item;
		item = null;
		ret.transform.parent = null;
		ret.gameObject.SetActive(true);
		return ret;
	}

	public void OfferItem(Item item)
	{
		this.item = item;
		item.AttachTo(transform);
		item.gameObject.SetActive(false);
	}

	public void AttachTo(Transform parent)
	{
		transform.parent = parent;
		transform.localPosition = Vector3.zero;
		transform.localRotation = Quaternion.identity;
	}

	/// <summary>
	/// The item was taken: the pickup hides under the item until the item is dropped again.
	/// </summary>
	public void Used()
	{
		gameObject.SetActive(false);
		if (onEquipped != null)
		{
			onEquipped(this);
		}
	}

	/// <summary>
	/// Back in the level, not to be taken again before the pickup delay has passed.
	/// </summary>
	public void Dropped()
	{
		gameObject.SetActive(true);
		StartPickupDelay();
		if (onDropped != null)
		{
			onDropped(this);
		}
	}

	/// <summary>
	/// Sets the pickup moving as the item leaves the character: forward from the dropper, in a random
	/// direction, with the velocity the item had in the hand, or not at all.
	/// </summary>
	public void DropItem(Transform dropper, Item item, Equipment.DropType dropType)
	{
		switch (dropType)
		{
			case Equipment.DropType.ThrowForward:
				Launch(dropper.forward * throwSpeed + Vector3.up * throwHeight);
				break;
			case Equipment.DropType.ThrowRandom:
				LaunchAtRandom();
				break;
			case Equipment.DropType.Release:
				Launch(item.GetSampledVelocity());
				break;
		}
	}
}

using UnityEngine;

/// <summary>
/// Lets a user loot the corpse of an earlier character: the held items it stashed (its corpse
/// event's) are thrown out as pickups. Looting removes the corpse's event, so the stash is not
/// there again in a later session; gibbing the corpse afterwards still drops its own items.
/// </summary>
public class CorpsePickup : Pickup
{
	public CorpseBody corpse;

	public override bool CanUse(UserPlayer user)
	{
		if (!base.CanUse(user))
		{
			return false;
		}
		CorpseEvent corpseEvent = corpse.corpseEvent;
		return corpseEvent.heldItem1 != null || corpseEvent.heldItem2 != null;
	}

	public override void Use(UserPlayer user)
	{
		spent = true;
		CorpseEvent corpseEvent = corpse.corpseEvent;
		TryDropStashed(corpseEvent.heldItem1);
		TryDropStashed(corpseEvent.heldItem2);

		// The event is removed here rather than on gibbing, so it is removed only once.
		corpse.gibManager.onGibbed -= corpse.OnGibbed;
		corpse.gibManager.onGibbed += corpse.DropItemsOnDeath;
		GameSession.current.persistency.RemoveEvent(corpseEvent.eventId);
	}

	private void TryDropStashed(HeldItem item)
	{
		if (item == null || item.pickupPrefab == null)
		{
			return;
		}
		ItemPickup pickup = Spawner.Spawn(item.pickupPrefab, transform.position, transform.rotation, corpse.transform.parent);
		pickup.LaunchAtRandom();
	}
}

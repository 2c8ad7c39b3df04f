using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The model of a mutant enemy, spawned by its AIPlayer: it carries the mutant's equipment, the
/// animator, view and voice anchors, emoticons, ragdoll and, for bosses, the overload forcefield. When a mutant kills the last user
/// it plans which of the user's items it takes, takes them when it steals or evolves, and grows
/// into a nemesis.
/// </summary>
public class MutantBody : PlayerBody
{
	/// <summary>
	/// A boss raises its forcefield each time the damage it has taken adds up to damageThreshold.
	/// </summary>
	[Serializable]
	public class Overload
	{
		public CharacterForcefield forcefield;
		public float damageThreshold = Single.PositiveInfinity;
		[NonSerialized]
		public float damageTaken;
	}

	[Header("Mutant Components")]
	public Animator animator;
	public Equipment equipment;
	public Transform infoTarget;
	public Transform voiceAnchor;
	public Transform characterView;
	public Emoticons emoticons;
	public Overload overload;

	private AIPlayer player;
	private Dictionary<ItemSocket, ItemSocket> itemsPickedupFromUser;
	private EvolvedEvent evolvedEvent;

	/// <summary>
	/// The body's equipment becomes the mutant's. The ragdoll stays off until Kill, and never
	/// collides with the living mutant's colliders.
	/// </summary>
	public void Initialize(AIPlayer player, Destructible destructible, List<Collider> aliveColliders, Transform anchor)
	{
		base.Initialize(anchor);
		this.player = player;
		player.equipment = equipment;
		foreach (Collider aliveCollider in aliveColliders)
		{
			foreach (Collider ragdollCollider in ragdoll.colliders)
			{
				Physics.IgnoreCollision(aliveCollider, ragdollCollider);
			}
		}
		if (overload.forcefield != null)
		{
			overload.forcefield.Initialize(equipment, destructible);
		}
	}

	public void SetCollisionDamageMultiplier(float multiplier)
	{
		ragdoll.SetCollisionDamageMultiplier(multiplier);
	}

	public void SetTotalMass(float mass)
	{
		ragdoll.SetTotalMass(mass);
	}

	public override void OnDamageTaken(Destructible victim, DamageInfo info, float absorbed)
	{
		base.OnDamageTaken(victim, info, absorbed);
		if (overload.forcefield == null)
		{
			return;
		}
		overload.damageTaken += absorbed;
		if (overload.damageTaken >= overload.damageThreshold)
		{
			overload.damageTaken = 0f;
			overload.forcefield.StartForcefield();
		}
	}

	public void OnStunBegun()
	{
		emoticons.EnableSingleEmoticons(emoticons.emoticonStunned);
	}

	public void OnStunEnded()
	{
		emoticons.DisableAllEmoticons();
	}

	/// <summary>
	/// The body leaves the dying mutant for parent and falls as a ragdoll carrying the mutant's last
	/// velocity.
	/// </summary>
	public void Kill(Transform parent, Vector3 velocity)
	{
		transform.parent = parent;
		foreach (GameObject go in destroyOnDeath)
		{
			Destroy(go);
		}
		emoticons.DisableAllEmoticons();
		StopElectrified();
		ragdoll.SetRagdollActive(true);
		ragdoll.InheritVelocity(velocity);
		foreach (DeathEffect deathEffect in GetComponentsInChildren<DeathEffect>())
			deathEffect.CreateEffect(velocity);
	}

	/// <summary>
	/// What a set of held items is worth to carry together: the one-handed ones add up, while a
	/// two-handed item fills both hands and counts alone. Null entries are worth nothing.
	/// Example: two one-handed items of level 1 give 400; with a two-handed level 2 item, 300.
	/// </summary>
	public static float ComputeItemsWorth(IEnumerable<HeldItem> items)
	{
		float oneHanded = 0f;
		float twoHanded = 0f;
		foreach (HeldItem item in items)
		{
			if (item == null || item.IsFallback())
			{
				continue;
			}
			if (item.twoHanded)
			{
				twoHanded = Mathf.Max(twoHanded, item.usefulness);
			}
			else
			{
				oneHanded += item.usefulness;
			}
		}
		return Mathf.Max(oneHanded, twoHanded);
	}

	/// <summary>
	/// Plans which of the fallen user's items go into which hand of the mutant's active setup: the
	/// pair worth the most, the mutant's own items kept on a tie. The plan maps the mutant's socket
	/// to the user's.
	/// </summary>
	public void PrepareToPickupUserItems(UserPlayer user)
	{
		ItemSocket ownPrimary = equipment.GetActiveItemSocket(true);
		ItemSocket ownSecondary = equipment.GetActiveItemSocket(false);

		List<ItemSocket> primaryOptions = new List<ItemSocket> { ownPrimary };
		List<ItemSocket> secondaryOptions = new List<ItemSocket> { ownSecondary };
		foreach (ItemSocket socket in user.equipment.GetItemSockets())
		{
			HeldItem item = socket.GetItem();
			if (item != null && !item.IsFallback())
			{
				primaryOptions.Add(socket);
				secondaryOptions.Add(socket);
			}
		}

		ItemSocket bestPrimary = ownPrimary;
		ItemSocket bestSecondary = ownSecondary;
		float bestWorth = ComputeItemsWorth(new HeldItem[] { ownPrimary.GetItem(), ownSecondary.GetItem() });
		foreach (ItemSocket primary in primaryOptions)
		{
			foreach (ItemSocket secondary in secondaryOptions)
			{
				if (primary == secondary)
				{
					continue;
				}
				float worth = ComputeItemsWorth(new HeldItem[] { primary.GetItem(), secondary.GetItem() });
				if (worth > bestWorth)
				{
					bestWorth = worth;
					bestPrimary = primary;
					bestSecondary = secondary;
				}
			}
		}

		itemsPickedupFromUser = new Dictionary<ItemSocket, ItemSocket>();
		TryPlanPickup(ownPrimary, bestPrimary);
		// A two-handed item taken into the primary hand leaves no room for a second one.
		if (!(bestPrimary != ownPrimary && equipment.TreatAsTwoHanded(bestPrimary.GetItem())))
		{
			TryPlanPickup(ownSecondary, bestSecondary);
		}
	}

	private void TryPlanPickup(ItemSocket own, ItemSocket chosen)
	{
		if (chosen != own)
		{
			itemsPickedupFromUser.Add(own, chosen);
		}
	}

	public Dictionary<ItemSocket, ItemSocket> GetItemsPickedupFromUser()
	{
		return itemsPickedupFromUser;
	}

	/// <summary>
	/// True when a user item is planned for this hand while it still holds an item of the mutant's
	/// own, which must be thrown away first.
	/// </summary>
	public bool NeedsRoomForItem(int setupIndex, bool primary)
	{
		foreach (ItemSocket socket in itemsPickedupFromUser.Keys)
		{
			if (socket.setupIndex == setupIndex && socket.primaryItem == primary)
			{
				HeldItem item = socket.GetItem();
				return item != null && !item.IsFallback();
			}
		}
		return false;
	}

	public void PrepareToEvolve(EvolvedEvent evolvedEvent)
	{
		this.evolvedEvent = evolvedEvent;
	}

	/// <summary>
	/// Takes the planned items: each of the mutant's own items in the way is thrown away, and the
	/// user's item moves into that hand. A mutant that is to evolve starts growing.
	/// </summary>
	public void OnPickupUserItems()
	{
		foreach (KeyValuePair<ItemSocket, ItemSocket> pair in itemsPickedupFromUser)
		{
			ItemPickup pickup = pair.Value.equipment.DropSetupItem(pair.Value, Equipment.DropType.Detach);
			if (pickup == null)
			{
				continue;
			}
			equipment.DropSetupItem(pair.Key, Equipment.DropType.ThrowForward);
			HeldItem item = (HeldItem)pickup.ExtractItem();
			equipment.PickupHeldItem(item, pair.Key);
			item.OfferPickup(pickup);
			pickup.Used();
			player.OnHeldItemUpdated(pair.Key.setupIndex, pair.Key.primaryItem);
		}
		itemsPickedupFromUser.Clear();
		if (evolvedEvent != null)
		{
			player.StartEvolveGrowth();
		}
	}

	/// <summary>
	/// Animation event of the steal animation (the animator is on the body): the moment the killer
	/// grabs the fallen user's items.
	/// </summary>
	public void OnStealItems()
	{
		OnPickupUserItems();
	}
}

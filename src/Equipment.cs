/*
 * Keeps a character's held items and armor in a ring of item setups, each with a primary and a
 * secondary slot plus a fallback item per slot. Items come in from starting gear, pickups, a saved
 * stream or an old body; EquipItem clears or backpacks the current occupants, and
 * InitializeHeldItem attaches the item to hand anchors and registers its weapons. Items leave by
 * dropping, expiring or death, and CleanupItem unregisters their weapons. Cursor data from
 * SetAimInformation drives TryUpdateAim, which turns the per-hand LookAt toward a point.
 * Initialize sets the owner, the weapon list, the active setup and the links between setups, and
 * SetSetupCount replaces the setup array, so calling it after Initialize leaves the active setup
 * and the links pointing at the old array.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

public class Equipment : MonoBehaviour
{
	public CharacterAnimation characterAnimation;
	/// <summary>
	/// Played when a dropped item spawns a pickup.
	/// </summary>
	public AudioEmitter droppedSound;
	/// <summary>
	/// Played after cycling sides, cycling setups and swapping hands.
	/// </summary>
	public AudioEmitter itemSwapSound;
	/// <summary>
	/// Optional; when present it is initialized and cleaned up together with this component.
	/// </summary>
	public UserForcefield forcefield;

	protected Player owner;
	protected Destructible destructible;
	protected Animator animator;
	/// <summary>
	/// Both cursor fields are set only by SetAimInformation; the velocity is used only for lead
	/// prediction.
	/// </summary>
	protected Vector3 cursorVelocity;
	protected Vector3 cursorPosition;
	/// <summary>
	/// Handed to every armor item's Initialize.
	/// </summary>
	private int appearanceIndex;

	/// <summary>
	/// Enables the joystick branch of AimTowardsPoint, which casts the owner to UserPlayer, and is
	/// the first condition for backpacking displaced items.
	/// </summary>
	public bool userOwned;
    /// <summary>
    /// When set, TreatAsTwoHanded returns false for every item, so the two-hand rules in equipping,
    /// backpacking, cycling and expiry are skipped.
    /// </summary>
    public bool ignoreTwoHandedness;
    /// <summary>
    /// Both base deviations are added in GetDeviation according to the weapon item's own twoHanded
    /// flag.
    /// </summary>
    public float baseOnehandedDeviation;
    public float baseTwohandedDeviation;

    [Header("Held Items")]
	public Layer itemLayer;
    public float meleeAttackRangeBonus;

	/// <summary>
	/// Each pair below is chosen by slot: the Left transform serves the primary slot and the Right
	/// transform serves the secondary slot.
	/// </summary>
	public Transform handAimedLeft;
	public Transform handAimedRight;
	public Transform handFixedLeft;
	public Transform handFixedRight;
	public Transform handBackLeft;
	public Transform handBackRight;
	public Transform backpackLeft;
	public Transform backpackRight;

	/// <summary>
	/// aimLeft turns the primary hand and aimRight turns the secondary hand. Both are disabled in
	/// Initialize.
	/// </summary>
	public LookAt aimLeft;
	public LookAt aimRight;

	/// <summary>
	/// Instanced once per socket by TryEquipFallbackHeldItems and kept as the item the setup
	/// returns to when a slot is emptied.
	/// </summary>
	public HeldItem fallbackHeldPrefab;
	public ArmorItem fallbackArmorPrefab;

	/// <summary>
	/// Passed through to ItemPickup.DropItem to choose how the pickup leaves the character.
	/// </summary>
	public enum DropType
	{
		Detach,
		ThrowForward,
		ThrowRandom,
		Release
	}

	/// <summary>
	/// After Initialize each setup links to the next one in a ring. Backpacking and side cycling
	/// work only with exactly two setups.
	/// </summary>
	public ItemSetup[] setups;
	int activeSetupIndex = 0;
	ItemSetup activeSetup;
	ArmorItem activeArmor;
	/// <summary>
	/// Each Weapon appears once. TryAddWeapon adds entries and CleanupItem removes them.
	/// </summary>
	List<Weapon> weapons;

	public Dressform dressform;

	/// <summary>
	/// For each socket in GetItemSockets order, writes a flag that is false for an empty or
	/// fallback slot; otherwise it writes true and the settings id, using an empty string when the
	/// lookup gives null. After the sockets come the armor flag with its id and state, and then the
	/// active setup index as an Int32.
	/// </summary>
	public void WriteEquipmentState(Stream stream)
	{
		var settings = GameSession.current.settings;
		var writer = new BinaryWriter(stream);

		foreach (var socket in GetItemSockets())
		{
			var heldItem = socket.GetItem();

			if (heldItem == null || heldItem.IsFallback())
			{
				writer.Write(false);
			}
			else
			{
				var id = settings.GetItemId(heldItem);
				writer.Write(true);
				writer.Write(id ?? string.Empty);
			}

			if (heldItem != null)
			{
				heldItem.WriteItemState(stream);
			}
		}

		// write armor id (or not)
		if (activeArmor == null)
		{
			writer.Write(false);
		}
		else
		{
			var id = settings.GetItemId(activeArmor);
			writer.Write(true);
			writer.Write(id ?? string.Empty);
			activeArmor.WriteItemState(stream);
		}

		// write setup index
		writer.Write(activeSetupIndex);
		// The writer is flushed but not disposed, so the caller's stream stays open.
		writer.Flush();
	}

	/// <summary>
	/// Reads in the same order as WriteEquipmentState. Each flagged socket gets a fresh instance of
	/// the prefab found by id; its state is read from the same stream and the item is equipped into
	/// that socket. Flagged armor replaces the current armor, which is thrown forward.
	/// </summary>
	public void ReadEquipmentState(Stream stream)
	{
		var settings = GameSession.current.settings;
		var reader = new BinaryReader(stream);

		foreach (var socket in GetItemSockets())
		{
			if (reader.ReadBoolean())
			{
				var heldItemId = reader.ReadString();

				var heldItemPrefab = settings.LookupHeldItem(heldItemId);
				var heldItem = Spawner.Spawn(heldItemPrefab);
				heldItem.name = heldItemPrefab.name;
				heldItem.ReadItemState(stream);
				PickupHeldItem(heldItem, socket);
			}
		}

		if (reader.ReadBoolean())
		{
			var armorItemId = reader.ReadString();

			var armorItemPrefab = settings.LookupArmorItem(armorItemId);
			var armorItem = Spawner.Spawn(armorItemPrefab);
			armorItem.name = armorItemPrefab.name;
			armorItem.ReadItemState(stream);
			PickupArmorItem(armorItem);
		}

		// ChangeSetup clamps the stored index, so index 5 with two setups selects setup 1.
		ChangeSetup(reader.ReadInt32());
	}

	public ItemSetup GetActiveSetup()
	{
		return activeSetup;
	}

	public ArmorItem GetActiveArmor()
	{
		return activeArmor;
	}

	/// <summary>
	/// Linear lead: with a cursor velocity of (2,0,0) and a time of 0.5, the result is the cursor
	/// position plus (1,0,0).
	/// </summary>
	public Vector3 PredictAimPosition(float time)
	{
		// linear prediction using cursor movement
		Vector3 dp = this.cursorVelocity * time;
		return GetAimPosition() + dp;
	}

	/// <summary>
	/// Expects at least one setup, because setups[0] becomes active. The weapon list is created
	/// here, and TryAddWeapon and CleanupItem depend on it.
	/// </summary>
	public void Initialize(Player owner, Destructible destructible, Animator animator, int appearanceIndex)
	{
		this.owner = owner;
		this.destructible = destructible;
		this.animator = animator;

		this.activeSetupIndex = 0;
		this.activeSetup = setups[activeSetupIndex];

		this.appearanceIndex = appearanceIndex;

		this.weapons = new List<Weapon>();

		if (this.forcefield != null)
		{
			this.forcefield.Initialize(this, destructible);
		}

		InitializeSetups();

		this.aimLeft.enabled = false;
		this.aimRight.enabled = false;

		this.activeSetup.Toggle(true);
	}

	public void Cleanup()
	{
		if (this.forcefield != null)
		{
			this.forcefield.Cleanup();
		}
	}

	/// <summary>
	/// Links each setup to the next, wrapping at the end. With two setups 0 points to 1 and 1
	/// points to 0; a single setup points to itself.
	/// </summary>
	void InitializeSetups()
	{
		for (int i = 0; i < setups.Length; i++)
		{
			int nexti = (i + 1) % setups.Length;
			var nextSetup = setups[nexti];
			setups[i].SetNextSetup(nextSetup);
		}
	}

	public void SetAimSource(bool primaryHand, Transform source)
	{
		// The primary hand maps to aimLeft, matching the anchor convention.
		LookAt aim = primaryHand ? aimLeft : aimRight;
		aim.source = source;
	}

	public void SetAimingLeft(float aiming)
	{
		TryUpdateAim(aimLeft, handFixedLeft.rotation, aiming, true);
	}

	public void SetAimingRight(float aiming)
	{
		TryUpdateAim(aimRight, handFixedRight.rotation, aiming, false);
	}

	/// <summary>
	/// Copies the fixed hand's local rotation onto the aimed anchor of the chosen hand.
	/// </summary>
	public void ResetAim(bool primaryItem)
	{
		if (primaryItem)
		{
			handAimedLeft.localRotation = handFixedLeft.localRotation;
		}
		else
		{
			handAimedRight.localRotation = handFixedRight.localRotation;
		}
	}

	public void SetAiming(float aimAlpha, bool primaryItem)
	{
		if (primaryItem)
		{
			SetAimingLeft(aimAlpha);
		}
		else
		{
			SetAimingRight(aimAlpha);
		}
	}

	public void SetAimInformation(Vector3 position, Vector3 velocity)
	{
		this.cursorPosition = position;
		this.cursorVelocity = velocity;
	}

	/// <summary>
	/// Skips frames with no elapsed time and frames during cutscenes. Weapons aim at the cursor
	/// predicted over the projectile's travel time, while shields and any other items aim at the
	/// current cursor.
	/// </summary>
	void TryUpdateAim(LookAt aim, Quaternion fallback, float aiming, bool primary)
	{
		if (Time.deltaTime <= 0f)
		{
			return;
		}

		if (Level.current.cameraControl.IsInCutscene())
		{
			return;
		}

		HeldItem item = activeSetup.GetItem(primary);
		WeaponItem weaponItem = item as WeaponItem;
		if (item is ShieldItem)
		{
			AimTowardsPoint(aim, fallback, GetAimPosition(), aiming);
		}
		else if (weaponItem != null)
		{
			// Travel time is taken at burst index 0.5 for the lead.
			float burstIndex = 0.5f;
			var aimTime = weaponItem.TravelDuration(true, burstIndex);
			var aimPosition = this.PredictAimPosition(aimTime);
			this.AimTowardsPoint(aim, fallback, aimPosition, aiming);
		}
		else
		{
			AimTowardsPoint(aim, fallback, GetAimPosition(), aiming);
		}
	}

	public AnimationCurve bodyAimByDistance;

	public bool debug;

	/// <summary>
	/// Runs UpdateItem on every item that IterateHeldItems yields, across all setups and not only
	/// the active one.
	/// </summary>
	public void UpdateEquipment()
	{
		foreach (var item in this.IterateHeldItems())
		{
			item.UpdateItem();
		}
	}

	public void SetupForCharacter(CharacterClassSetup character)
	{
		this.ignoreTwoHandedness = character.ignoreTwoHandedness;

		// Replaces the setup array with new empty setups that have no next links until
		// InitializeSetups runs.
		SetSetupCount(character.itemSetupCount);
		this.baseOnehandedDeviation = character.baseOnehandedDeviation;
		this.baseTwohandedDeviation = character.baseTwohandedDeviation;

		this.fallbackArmorPrefab = character.fallbackArmorItem;
		this.fallbackHeldPrefab = character.fallbackHeldItem;
	}

	/// <summary>
	/// Finds the direction from the aim source to the point. bodyAimByDistance maps the distance to
	/// a blend between that direction (0) and the body facing (1). For example, a curve value of
	/// 0.25 gives a rotation a quarter of the way from the target toward the body.
	/// </summary>
	void AimTowardsPoint(LookAt aim, Quaternion fallback, Vector3 aimPosition, float aiming)
	{
		Vector3 origin = aim.GetSource().position;
		Vector3 delta = aimPosition - origin;
		Vector3 forward = delta.normalized;
		Quaternion targetRotation = Quaternion.LookRotation(forward, Vector3.up);

		float distance = delta.magnitude;

		Quaternion bodyRotation = this.owner.bodyFacing.transform.rotation;
		if (userOwned)
		{
			var uplayer = (this.owner as UserPlayer);
			bool isInJoystickAimMode = uplayer.inputController.IsJoystickAiming();
			bool isUsingJoystickAimMode = uplayer.inputController.IsUsingJoystickAiming();
			// The player is in joystick aim mode but not currently aiming, so the hand follows the
			// body facing.
			if (isUsingJoystickAimMode && !isInJoystickAimMode)
			{
				aim.RotateTowardsRotation(fallback, bodyRotation, aiming);
			}
			else
			{
				float distanceAlpha = this.bodyAimByDistance.Evaluate(distance);
				Quaternion newRotation = Quaternion.Lerp(targetRotation, bodyRotation, distanceAlpha);
				aim.RotateTowardsRotation(fallback, newRotation, aiming);
			}
		}
		else
		{
			float distanceAlpha = this.bodyAimByDistance.Evaluate(distance);
			Quaternion newRotation = Quaternion.Lerp(targetRotation, bodyRotation, distanceAlpha);
			aim.RotateTowardsRotation(fallback, newRotation, aiming);
		}
	}

	public Vector3 GetAimPosition()
	{
		return cursorPosition;
	}

	public Vector3 GetCursorPosition()
	{
		return cursorPosition;
	}

	/// <summary>
	/// Reload is checked in every setup, including the inactive ones.
	/// </summary>
	public void CheckReload()
	{
		foreach (var setup in setups)
		{
			setup.CheckReload();
		}
	}

	public void SetSetupCount(int count)
	{
		this.setups = new ItemSetup[count];
		for (int i = 0; i < count; i++)
		{
			this.setups[i] = new ItemSetup();
		}
	}

	/// <summary>
	/// heldItem1 goes to the primary slot of setup 0 and heldItem2 to the secondary slot. Each is a
	/// copy, so the character-class prefabs are never equipped directly.
	/// </summary>
	public void EquipStartingItems(CharacterClassSetup character)
	{
		if (character.heldItem1 != null)
		{
			ItemSocket socket = GetItemSocket(0, true);
			this.EquipItem(TryCopyItem(character.heldItem1), socket);
		}

		if (character.heldItem2 != null)
		{
			ItemSocket socket = GetItemSocket(0, false);
			this.EquipItem(TryCopyItem(character.heldItem2), socket);
		}

		if (character.armorItem != null)
		{
			EquipArmorItem(this.TryCopyItem(character.armorItem));
		}
	}

	/* exchange equipment between user bodies */

	public void EquipItemsFromOldBody(UserBody oldBody)
	{
		var oldEquipment = oldBody.equipment;

		activeSetupIndex = oldEquipment.activeSetupIndex;
		activeSetup = setups[activeSetupIndex];

		TryEquipHeldItemsFromOldEquipment(oldEquipment);
		TryEquipArmorItemFromOldEquipment(oldEquipment);
	}

	void TryEquipHeldItemsFromOldEquipment(Equipment oldEquipment)
	{
		for (int i = 0; i < setups.Length; i++)
		{
			TryEquipHeldItemOldEquipment(oldEquipment, i, true);
			TryEquipHeldItemOldEquipment(oldEquipment, i, false);
		}
	}

	void TryEquipArmorItemFromOldEquipment(Equipment oldEquipment)
	{
		// The armor instance is reused. Unlike EquipArmorItem, this path does not notify the
		// owner.
		var oldArmor = oldEquipment.activeArmor;
		if (oldArmor != null)
		{
			InitializeArmorItem(oldArmor);
			activeArmor = oldArmor;
		}
	}

	void TryEquipHeldItemOldEquipment(Equipment oldEquipment, int setupIndex, bool primary)
	{
		// Only items in the setup that is active on this body are toggled visible.
		bool setupEquipped = setupIndex == activeSetupIndex;

		var oldSetup = oldEquipment.setups[setupIndex];
		var setup = this.setups[setupIndex];

		ItemSocket socket = new ItemSocket(setupIndex, primary, this);

		// held item
		var heldItem = oldSetup.GetItem(primary);
		if (heldItem != null)
		{
			InitializeHeldItem(heldItem, setupEquipped, socket);
			setup.SetItem(heldItem, primary, TreatAsTwoHanded(heldItem));
		}

		// fallback item
		var fallbackItem = oldSetup.GetFallback(primary);
		if (fallbackItem != null)
		{
			InitializeHeldItem(fallbackItem, setupEquipped, socket);
			setup.SetFallback(fallbackItem, primary);
		}
	}

	/// <summary>
	/// Returns null for a null prefab. Unity appends "(Clone)" to instantiated names, so the prefab
	/// name is restored.
	/// </summary>
	public T TryCopyItem<T>(T prefab) where T : Item
	{
		if (prefab == null)
		{
			return null;
		}

		T item = Instantiate(prefab);
		item.name = prefab.name;
		return item;
	}

	public void TryEquipFallbackItems()
	{
		TryEquipFallbackHeldItems();
		TryEquipFallbackArmorItem();
	}

	/// <summary>
	/// Each socket gets its own fallback instance, which is flagged as a fallback, stored as that
	/// slot's fallback and then equipped.
	/// </summary>
	void TryEquipFallbackHeldItems()
	{
		if (this.fallbackHeldPrefab != null)
		{
			foreach (var socket in GetItemSockets())
			{
				this.EquipFallbackHeldItem(socket);
			}
		}
	}

	void TryEquipFallbackArmorItem()
	{
		if (this.fallbackArmorPrefab != null)
		{
			this.EquipFallbackArmorItem();
		}
	}

	void EquipFallbackHeldItem(ItemSocket socket)
	{
		ItemSetup setup = socket.GetSetup();
		bool primary = socket.primaryItem;

		HeldItem fallback = Instantiate(this.fallbackHeldPrefab);
		fallback.name = fallbackHeldPrefab.name;

		fallback.SetFallback(true);

		setup.SetFallback(fallback, primary);

		this.EquipFallbackItem(socket);
	}

	void EquipFallbackArmorItem()
	{
		ArmorItem fallback = Instantiate(this.fallbackArmorPrefab);
		fallback.name = fallbackArmorPrefab.name;

		this.EquipArmorItem(fallback);
	}

	// intializes up a held item
	void InitializeHeldItem(HeldItem item, bool active, ItemSocket socket)
	{
		item.gameObject.SetActive(true);

		item.Initialize(owner, animator, socket);

		foreach (var collider in item.itemColliders)
		{
			collider.gameObject.layer = this.itemLayer.Index;
			collider.enabled = false;
		}

		// set up anchors
		bool primary = socket.primaryItem;

		Transform anchorAimedTransform = primary ? handAimedLeft : handAimedRight;
		Transform anchorFixedTransform = primary ? handFixedLeft : handFixedRight;
		Transform handBackTransform = primary ? handBackLeft : handBackRight;
		Transform backpackTransform = primary ? backpackLeft : backpackRight;

		item.SetAnchors(anchorAimedTransform, anchorFixedTransform, handBackTransform, backpackTransform);
		item.Toggle(active);
		// Weapons are registered once, however often an item is initialized (SwapHeldItems
		// re-initializes them). CleanupItem is what removes them.
		TryAddWeapon(item);
	}

	/// <summary>
	/// Targets the active setup.
	/// </summary>
	public void PickupHeldItem(HeldItem item, bool primary)
	{
		ItemSocket socket = new ItemSocket(activeSetupIndex, primary, this);
		EquipItem(item, socket);
	}

	public void PickupHeldItem(HeldItem item, ItemSocket socket)
	{
		EquipItem(item, socket);
	}

	public void PickupArmorItem(ArmorItem armor)
	{
		// TryDropItem ignores null, so equipping into an empty armor slot throws nothing.
		TryDropItem(activeArmor, DropType.ThrowForward);
		EquipArmorItem(armor);
	}

	void EquipArmorItem(ArmorItem armor)
	{
		InitializeArmorItem(armor);
		activeArmor = armor;

		owner.OnArmorItemUpdated();
	}

	void InitializeArmorItem(ArmorItem armor)
	{
		armor.gameObject.SetActive(true);

		armor.Initialize(this, appearanceIndex);
	}

	/// <summary>
	/// Does nothing if the slot has no fallback.
	/// </summary>
	public void EquipFallbackItem(ItemSocket socket)
	{
		ItemSetup setup = socket.GetSetup();
		bool primary = socket.primaryItem;

		HeldItem fallback = setup.GetFallback(primary);
		if (fallback != null)
		{
			EquipItem(fallback, socket);
		}
	}

	/// <summary>
	/// With more than one setup, if the target setup is already two-handed or the new item is, both
	/// slots are emptied: each occupant is backpacked into the next setup or thrown forward. If the
	/// new item is one-handed, the other hand then gets its fallback. Otherwise only the target
	/// slot is emptied. For example, picking up a two-handed bow while holding a sword and a shield
	/// moves both into the other setup, or throws them away if their slots there hold real items.
	/// </summary>
	public void EquipItem(HeldItem item, ItemSocket socket)
	{
		ItemSetup setup = socket.GetSetup();
		bool primary = socket.primaryItem;
		bool setupEquipped = setup == activeSetup;

		bool equipAsTwoHanded = setup.IsTwoHanded() || TreatAsTwoHanded(item);

		if (setups.Length > 1 && equipAsTwoHanded)
		{
			var firstItem = setup.GetItem(true);
			var secondItem = setup.GetItem(false);

			TryBackpackItem(setup, firstItem, true);
			TryBackpackItem(setup, secondItem, false);

			setup.SetItem(null, true, TreatAsTwoHanded(null));
			setup.SetItem(null, false, TreatAsTwoHanded(null));

			if (!TreatAsTwoHanded(item))
			{
				this.InitializeAndSetFallback(setupEquipped, socket.OtherHand());
			}
		}
		else
		{
			TryBackpackItem(setup, setup.GetItem(primary), primary);
			setup.SetItem(null, primary, TreatAsTwoHanded(null));
		}

		InitializeHeldItem(item, setupEquipped, socket);
		setup.SetItem(item, primary, TreatAsTwoHanded(item));
	}

	/// <summary>
	/// For example, a deviation of 2 with a base two-handed deviation of 1.5 gives 3.5. The weapon
	/// item's raw twoHanded flag is used, so ignoreTwoHandedness has no effect here.
	/// </summary>
	public float GetDeviation(Attack attack, float deviation, Weapon weapon)
	{
		if (weapon.GetWeaponItem().twoHanded)
		{
			return deviation + baseTwohandedDeviation;
		}
		else
		{
			return deviation + baseOnehandedDeviation;
		}
	}

	/// <summary>
	/// Empty slots and fallbacks are left alone. Items that cannot be stored are thrown forward.
	/// Stored items go into the same hand of the next setup and are shown only if that setup is
	/// active.
	/// </summary>
	void TryBackpackItem(ItemSetup setup, HeldItem item, bool primary)
	{
		if (item == null)
		{
			return;
		}

		if (item.IsFallback())
		{
			return;
		}

		if (!CanBackpackItem(setup, item, primary))
		{
			TryDropItem(item, DropType.ThrowForward);
			return;
		}

		var otherSetup = setup.GetNextSetup();
		// Placement is defined only for two setups; with any other count the item is dropped after
		// the error is logged.
		if (this.setups.Length != 2)
		{
			Debug.LogError("Undefined for number of setups: " + this.setups.Length, this);
			TryDropItem(item, DropType.ThrowForward);
			return;
		}

		otherSetup.SetItem(item, primary, TreatAsTwoHanded(item));
		item.Toggle(otherSetup == activeSetup);
	}

	/// <summary>
	/// Only user-owned equipment can backpack, so other characters always drop displaced items. It
	/// also needs a second setup, no two-handed item on either side, and an empty or fallback slot
	/// in the same hand of the next setup.
	/// </summary>
	bool CanBackpackItem(ItemSetup setup, HeldItem item, bool primary)
	{
		if (!userOwned)
		{
			return false;
		}

		// no other setup exists
		if (setups.Length <= 1)
		{
			return false;
		}

		// other setup cannot accomodate item
		var otherSetup = setup.GetNextSetup();
		if (TreatAsTwoHanded(item) || otherSetup.IsTwoHanded())
		{
			return false;
		}

		// other setup is occupied by non-fallback item
		var otherOccupant = otherSetup.GetItem(primary);
		if (otherOccupant != null && !otherOccupant.IsFallback())
		{
			return false;
		}

		return true;
	}

	/// <summary>
	/// Only WeaponItem instances contribute. Their primary and secondary weapons are each added at
	/// most once and then passed to AddWeapon.
	/// </summary>
	void TryAddWeapon(Item item)
	{
		if (item == null)
		{
			return;
		}

		if (item is WeaponItem)
		{
			WeaponItem weaponItem = (WeaponItem)item;

			//primary
			if (weaponItem.weaponPrimary != null && !weapons.Contains(weaponItem.weaponPrimary))
			{
				weapons.Add(weaponItem.weaponPrimary);
				AddWeapon(weaponItem.weaponPrimary);
			}

			//secondary
			if (weaponItem.weaponSecondary != null && !weapons.Contains(weaponItem.weaponSecondary))
			{
				weapons.Add(weaponItem.weaponSecondary);
				AddWeapon(weaponItem.weaponSecondary);
			}
		}
	}

	public void AddWeapon(Weapon weapon)
	{

	}

	public void RemoveWeapon(Weapon weapon)
	{
		weapon.Retire();
	}

	/// <summary>
	/// Only the active setup's items get corpse colliders; empty slots are skipped.
	/// </summary>
	public void SetupCorpseItemColliders()
	{
		foreach (var item in this.activeSetup.GetItems())
		{
			if (item == null)
			{
				continue;
			}

			item.SetupCorpseCollider(this);
		}
	}

	/// <summary>
	/// Expiry is checked first, so worn-out items expire instead of being dropped. Non-user
	/// characters drop the two items of their active setup. For user characters, every item in
	/// every setup is cleaned up, which unregisters its weapons, without being dropped. Armor
	/// expires in both cases.
	/// </summary>
	public void DropItemsOnDeath(bool user)
	{
		this.CheckItemExpire();

		if (!user)
		{
			var setup = GetActiveSetup();
			DropItemOnDeath(setup, true, user);
			DropItemOnDeath(setup, false, user);
		}
		else
		{
			foreach (var setup in setups)
			{
				foreach (var item in setup.GetItems())
				{
					CleanupItem(item);
				}
			}
		}

		Item armor = this.activeArmor;
		if (armor != null)
		{
			armor.Expire();
		}
	}

	void DropItemOnDeath(ItemSetup setup, bool primary, bool user)
	{
		var item = setup.GetItem(primary);
		// The slot is cleared before the null check, so it ends empty either way.
		setup.SetItem(null, primary, TreatAsTwoHanded(null));

		if (item == null)
		{
			return;
		}

		DropItemOnDeath(item, user);
	}

	void DropItemOnDeath(Item item, bool user)
	{
		if (user)
		{
			TryDropItem(item, DropType.ThrowRandom);
		}
		else
		{
			// Non-user items are unlocked in Persistency. Rusty items are destroyed; all others
			// are thrown in a random direction.
			Persistency.UnlockItem(item);
			if (item.rusty)
			{
				this.DestroyItem(item);
			}
			else
			{
				this.TryDropItem(item, DropType.ThrowRandom);
			}
		}
	}

	/* drop items */

	ItemPickup TryDropItem(Item item, DropType dropType)
	{
		if (item != null)
		{
			return DropItem(item, dropType);
		}

		return null;
	}

	/// <summary>
	/// Dropped runs first, then CleanupItem unregisters the weapons. Items with a pickup prefab are
	/// handed to a spawned pickup. Held items without one are destroyed unless they are fallbacks,
	/// which stay alive for reuse. Armor without a pickup prefab is left as it is.
	/// </summary>
	ItemPickup DropItem(Item item, DropType dropType)
	{
		item.Dropped();
		CleanupItem(item);

		if (item.pickupPrefab != null)
		{
			ItemPickup pickup = item.SpawnPickup();
			pickup.DropItem(transform, item, dropType);

			if (droppedSound != null)
			{
				droppedSound.Emit();
			}

			return pickup;
		}
		else if (item is HeldItem)
		{
			HeldItem heldItem = (HeldItem)item;
			if (!heldItem.IsFallback())
			{
				GameObject.Destroy(item.gameObject);
			}
			return null;
		}
		else
		{
			return null;
		}
	}

	/// <summary>
	/// Removing a weapon that is not in the list leaves the list unchanged, but the weapon is still
	/// retired.
	/// </summary>
	void CleanupItem(Item item)
	{
		item.Cleanup();

		if (item is WeaponItem)
		{
			WeaponItem weaponItem = (WeaponItem)item;

			//primary
			if (weaponItem.weaponPrimary != null)
			{
				weapons.Remove(weaponItem.weaponPrimary);
				RemoveWeapon(weaponItem.weaponPrimary);
			}

			//secondary
			if (weaponItem.weaponSecondary != null)
			{
				weapons.Remove(weaponItem.weaponSecondary);
				RemoveWeapon(weaponItem.weaponSecondary);
			}
		}
	}

	/* cycle items */

	public void CycleItems(bool primaryHand)
	{
		if (setups.Length <= 1)
		{
			return;
		}

		if (setups.Length > 2)
		{
			Debug.LogError("Undefined for number of setups: " + this.setups.Length, this);
			ThrowAwayActiveItem(primaryHand);
			return;
		}

		var otherSetup = activeSetup.GetNextSetup();
		if (this.activeSetup.IsTwoHanded() || otherSetup.IsTwoHanded())
		{
			this.CycleSetup(1);
		}
		else
		{
			this.CycleSide(primaryHand);
		}
	}

	/// <summary>
	/// Exchanges one hand's items between the two setups. Fallbacks stay with their setup, so a
	/// setup that receives an empty or fallback slot gets its own fallback instead.
	/// </summary>
	void CycleSide(bool primaryHand)
	{
		ItemSetup otherSetup = activeSetup.GetNextSetup();

		HeldItem thisItem = activeSetup.GetItem(primaryHand);
		HeldItem otherItem = otherSetup.GetItem(primaryHand);

		ReplaceWithItemOrFallback(activeSetup, otherItem, primaryHand);
		ReplaceWithItemOrFallback(otherSetup, thisItem, primaryHand);

		if (itemSwapSound != null)
		{
			itemSwapSound.Emit();
		}

		for (int i = 0; i < setups.Length; i++)
		{
			owner.OnHeldItemUpdated(i, primaryHand);
		}
	}

	/// <summary>
	/// When the incoming item is empty or a fallback, the setup is expected to hold a fallback in
	/// that hand.
	/// </summary>
	void ReplaceWithItemOrFallback(ItemSetup setup, HeldItem item, bool primary)
	{
		if (item != null && !item.IsFallback())
		{
			setup.SetItem(item, primary, TreatAsTwoHanded(item));
			item.Toggle(setup == activeSetup);
		}
		else
		{
			var fallback = setup.GetFallback(primary);
			setup.SetItem(fallback, primary, TreatAsTwoHanded(fallback));
			fallback.Toggle(setup == activeSetup);
		}
	}

	/* throw away items */

	public ItemPickup ThrowAwayActiveItem(bool primary)
	{
		ItemSocket socket = new ItemSocket(activeSetupIndex, primary, this);
		return this.DropSetupItem(socket, DropType.ThrowForward);
	}

	/// <summary>
	/// A two-handed setup drops its single item, clears both slots and restores the fallback in
	/// both hands. Any other setup replaces only the socket's own slot.
	/// </summary>
	public ItemPickup DropSetupItem(ItemSocket socket, DropType dropType)
	{
		ItemSetup setup = this.setups[socket.setupIndex];
		if (setup.IsTwoHanded())
		{
			var activeHeldItem = setup.GetTwoHandedItem();
			var pickup = this.TryDropItem(activeHeldItem, dropType);
			setup.SetItem(null, true, TreatAsTwoHanded(null));
			setup.SetItem(null, false, TreatAsTwoHanded(null));
			this.EquipFallbackItem(socket);
			this.EquipFallbackItem(socket.OtherHand());
			return pickup;
		}
		else
		{
			return this.ReplaceWithFallback(socket, dropType);
		}
	}

	/// <summary>
	/// Returns the spawned pickup, or null when nothing was held or no pickup prefab exists.
	/// </summary>
	ItemPickup ReplaceWithFallback(ItemSocket socket, DropType dropType)
	{
		ItemSetup setup = socket.GetSetup();
		bool primary = socket.primaryItem;

		HeldItem heldItem = socket.GetItem();
		ItemPickup pickup = this.TryDropItem(heldItem, dropType);
		setup.SetItem(null, primary, TreatAsTwoHanded(null));

		this.EquipFallbackItem(socket);
		return pickup;
	}

	/* select a different setup */

	public void CycleSetup(int offset)
	{
		int setupCount = setups.Length;
		int nextIndex = activeSetupIndex;

		nextIndex += offset + setupCount;
		nextIndex %= setupCount;
		ChangeSetup(nextIndex);

		if (itemSwapSound != null)
		{
			itemSwapSound.Emit();
		}

		// Every socket is reported to the owner, because the whole visible loadout changed.
		foreach (var socket in this.GetItemSockets())
		{
			this.owner.OnHeldItemUpdated(socket.setupIndex, socket.primaryItem);
		}
	}

	/// <summary>
	/// Clamps the index into the array, hides the old setup if there is one and shows the new one.
	/// The null check covers a first call that happens before any setup is active.
	/// </summary>
	void ChangeSetup(int index)
	{
		index = Mathf.Clamp(index, 0, setups.Length - 1);

		if (activeSetup != null)
		{
			activeSetup.Toggle(false);
		}

		activeSetupIndex = index;
		activeSetup = setups[index];
		activeSetup.Toggle(true);
	}

	public int GetActiveSetupIndex()
	{
		return activeSetupIndex;
	}

	/* item use and expiry */

	public void CheckActiveItemUses()
	{
		// Only the active setup's items are checked.
		activeSetup.CheckAllItemUses();
	}

	public void CheckItemExpire()
	{
		foreach (var socket in GetItemSockets())
		{
			this.CheckItemExpire(socket);
		}

		if (activeArmor != null)
		{
			this.CheckArmorExpire();
		}
	}

	void DestroyItem(Item item)
	{
		item.DestroyItem();
		CleanupItem(item);
	}

	/// <summary>
	/// Weapons are unregistered only when Expire reports that the item actually expired.
	/// </summary>
	bool ExpireItem(Item item)
	{
		var expired = item.Expire();
		if (expired)
		{
			CleanupItem(item);
		}
		return expired;
	}

	/// <summary>
	/// Expires armor whose durability ratio is zero or below and notifies the owner. The
	/// activeArmor reference is kept.
	/// </summary>
	void CheckArmorExpire()
	{
		var armor = this.activeArmor;
		if (armor.GetDurabilityRatio() <= 0f)
		{
			armor.Expire();
			this.owner.OnArmorItemUpdated();
		}
	}

	/// <summary>
	/// Expires a held item whose durability ratio is zero or below, then empties the slot. A
	/// two-handed item gets a fallback in both hands and both hands are reported; otherwise only
	/// the socket's hand is refilled and reported.
	/// </summary>
	void CheckItemExpire(ItemSocket socket)
	{
		ItemSetup setup = socket.GetSetup();
		bool primaryItem = socket.primaryItem;
		bool setupEquipped = (setup == activeSetup);

		HeldItem item = setup.GetItem(primaryItem);
		if (item == null)
		{
			return;
		}
		if (item.GetDurabilityRatio() <= 0f)
		{
			bool expired = this.ExpireItem(item);

			if (expired)
			{
				setup.SetItem(null, primaryItem, TreatAsTwoHanded(null));

				// fallback equip per hand for 2-hand item
				if (TreatAsTwoHanded(item))
				{
					InitializeAndSetFallback(setupEquipped, socket);
					InitializeAndSetFallback(setupEquipped, socket.OtherHand());
					this.owner.OnHeldItemUpdated(socket.setupIndex, primaryItem);
					this.owner.OnHeldItemUpdated(socket.setupIndex, !primaryItem);
				}
				else
				{
					InitializeAndSetFallback(setupEquipped, socket);
					this.owner.OnHeldItemUpdated(socket.setupIndex, primaryItem);
				}
			}
		}
	}

	/// <summary>
	/// Re-initializes the slot's fallback with the given visibility and puts it back into the slot.
	/// Does nothing if there is no fallback.
	/// </summary>
	void InitializeAndSetFallback(bool active, ItemSocket socket)
	{
		ItemSetup setup = socket.GetSetup();
		bool primary = socket.primaryItem;

		HeldItem fallback = setup.GetFallback(primary);
		if (fallback != null)
		{
			InitializeHeldItem(fallback, active, socket);
			setup.SetItem(fallback, primary, TreatAsTwoHanded(fallback));
		}
	}

	/* hot swapping held items */

	public void SwapHeldItems()
	{
		ItemSetup setup = this.GetActiveSetup();
		if (setup.IsTwoHanded())
		{
			var activeHeldItem = setup.GetTwoHandedItem();
			var activeHeldItemPrimary = activeHeldItem.IsHeldInPrimaryHand();
			InitializeHeldItem(activeHeldItem, true, this.GetActiveItemSocket(!activeHeldItemPrimary));

			setup.SetItem(null, activeHeldItemPrimary, TreatAsTwoHanded(null));
			setup.SetItem(activeHeldItem, !activeHeldItemPrimary, TreatAsTwoHanded(activeHeldItem));

			this.owner.OnHeldItemUpdated(this.activeSetupIndex, activeHeldItemPrimary);
			this.owner.OnHeldItemUpdated(this.activeSetupIndex, !activeHeldItemPrimary);
		}
		else
		{
			HeldItem firstItem = setup.GetItem(true);
			HeldItem secondItem = setup.GetItem(false);

			if (firstItem != null)
			{
				ItemSocket firstItemSocket = this.GetActiveItemSocket(false);
				InitializeHeldItem(firstItem, true, firstItemSocket);
				this.owner.OnHeldItemUpdated(this.activeSetupIndex, false);
			}

			if (secondItem != null)
			{
				ItemSocket secondItemSocket = this.GetActiveItemSocket(true);
				InitializeHeldItem(secondItem, true, secondItemSocket);
				this.owner.OnHeldItemUpdated(this.activeSetupIndex, true);
			}

			setup.SetItem(firstItem, false, TreatAsTwoHanded(firstItem));
			setup.SetItem(secondItem, true, TreatAsTwoHanded(secondItem));
			this.owner.OnHeldItemUpdated(this.activeSetupIndex, false);
			this.owner.OnHeldItemUpdated(this.activeSetupIndex, true);
		}

		if (itemSwapSound != null)
		{
			itemSwapSound.Emit();
		}
	}

	public Destructible GetDestructible()
	{
		return destructible;
	}

	public List<Weapon> GetWeapons()
	{
		return weapons;
	}

	/// <summary>
	/// Lists the primary and secondary item names of each setup, then the armor name or
	/// "NullArmor", joined by commas. With two setups the result has five entries.
	/// </summary>
	public string ItemTypeNames()
	{
		var names = new List<string>();
		foreach (var setup in this.setups)
		{
			names.Add(setup.GetItemName(true));
			names.Add(setup.GetItemName(false));
		}

		if (this.activeArmor != null)
		{
			names.Add(this.activeArmor.name);
		}
		else
		{
			names.Add("NullArmor");
		}

		return string.Join(",", names.ToArray());
	}

	/// <summary>
	/// Builds a new socket on every call; sockets are not cached.
	/// </summary>
	public ItemSocket GetItemSocket(int setupIndex, bool primary)
	{
		return new ItemSocket(setupIndex, primary, this);
	}

	public ItemSocket GetActiveItemSocket(bool primary)
	{
		return new ItemSocket(this.activeSetupIndex, primary, this);
	}

	/// <summary>
	/// The order is setup 0 primary, setup 0 secondary, setup 1 primary, and so on. Writing and
	/// reading equipment state depend on this order.
	/// </summary>
	public List<ItemSocket> GetItemSockets()
	{
		var sockets = new List<ItemSocket>();
		for (int i = 0; i < this.setups.Length; i++)
		{
			sockets.Add(this.GetItemSocket(i, true));
			sockets.Add(this.GetItemSocket(i, false));
		}
		return sockets;
	}

	public ItemSetup GetSetup(int setupIndex)
	{
		return setups[setupIndex];
	}

	public HeldItem GetItem(int setupIndex, bool primaryItem)
	{
		return setups[setupIndex].GetItem(primaryItem);
	}

	public Player GetOwner()
	{
		return owner;
	}

	/// <summary>
	/// Null always gives false, so every SetItem(null, ...) call here passes false as its
	/// two-handed argument.
	/// </summary>
	public bool TreatAsTwoHanded(HeldItem item)
	{
		if (this.ignoreTwoHandedness)
		{
			return false;
		}

		return item != null && item.twoHanded;
	}

	public IEnumerable<ItemSetup> IterateItemSetups()
	{
		foreach (var setup in setups)
		{
			yield return setup;
		}
	}

	/// <summary>
	/// Evaluated lazily. It yields whatever each setup's IterateItems yields, across all setups.
	/// </summary>
	public IEnumerable<HeldItem> IterateHeldItems()
	{
		foreach (var setup in setups)
		{
			foreach (var item in setup.IterateItems())
			{
				yield return item;
			}
		}
	}
}

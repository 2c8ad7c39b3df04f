/*
 * Applies what one player gains from touched pickups and lets the player take a chosen one.
 * Trigger callbacks pass Pickup-tagged colliders to the pickup components in their parents. Ammo
 * and health pickups are applied at once to every user that can use them, experience pickups are
 * used, and item, crate and corpse pickups compete to be selectedPickup, the nearest usable one.
 * Update takes that selection on equip input, while FixedUpdate reports selection changes and
 * clears it.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Random = UnityEngine.Random;

public class UserPickups : MonoBehaviour {
	
	public EffectPool gainExperienceEffects;
	public EffectPool gainHealthEffects;
	public EffectPool gainAmmoEffects;
	public AudioEmitter healthPickedUpSound;
	public AudioEmitter ammoPickedUpSound;
	public AudioEmitter experiencePickedUpSound;
	public AudioEmitter weaponPickedUpSound;
	public AudioEmitter armorPickedUpSound;

	public UserPlayer user;

	/// <summary>
	/// Nearest usable item, crate or corpse pickup touched since the last FixedUpdate;
	/// hadPickupSelected keeps the previous step's state.
	/// </summary>
	private Pickup selectedPickup;
	private bool hadPickupSelected;

	/// <summary>
	/// Selects any usable pickup when none is selected, and otherwise only a strictly closer one: 2
	/// units beats 3, and a tie keeps the current pickup.
	/// </summary>
	private bool ShouldSelectPickup(Pickup nearbyPickup) {
		if (!nearbyPickup.CanUse(user)) {
			return false;
		}
		if (selectedPickup == null) {
			return true;
		}
		Vector3 playerPosition = transform.position;
		float nearbyDistance = Vector3.Distance(nearbyPickup.transform.position, playerPosition);
		float selectedDistance = Vector3.Distance(selectedPickup.transform.position, playerPosition);
		return nearbyDistance < selectedDistance;
	}

	protected void Update() {
		if (!IngameUI.current.dialogs.controller.IsInDialog()) {
			CheckItemPickup();
		}
	}

	/// <summary>
	/// Trigger callbacks run after FixedUpdate in each physics step, so the selection they rebuild
	/// serves the following Update calls until the next FixedUpdate clears it.
	/// </summary>
	public void FixedUpdate() {
		bool hasPickupSelected = selectedPickup != null;
		if (hasPickupSelected != hadPickupSelected) {
			user.OnChangedPickupSelected(hasPickupSelected);
		}
		hadPickupSelected = hasPickupSelected;
		selectedPickup = null;
	}

	public void OnTriggerExit(Collider other) {
		Untouch(other.gameObject);
	}

	public void OnTriggerEnter(Collider other) {
		Touch(other.gameObject);
	}

	/// <summary>
	/// Touching on every stay rebuilds the cleared selection and retries ammo and health pickups
	/// for as long as CanUse allows.
	/// </summary>
	public void OnTriggerStay(Collider other) {
		Touch(other.gameObject);
	}

	public void Untouch(GameObject touched) {
		bool pickupTagged = touched.CompareTag("Pickup");
		if (!pickupTagged) {
			return;
		}
		TryUntouchPickup(touched);
	}

	public void Touch(GameObject touched) {
		bool pickupTagged = touched.CompareTag("Pickup");
		if (!pickupTagged) {
			return;
		}
		TryTouchPickup(touched);
	}

	/// <summary>
	/// Clears the selection only when the component found in the parents is the selected one.
	/// </summary>
	private void TryUntouchPickup(CorpsePickup pickup) {
		if (pickup == null) {
			return;
		}
		if (pickup == selectedPickup) {
			selectedPickup = null;
		}
	}

	private void TryUntouchPickup(CratePickup pickup) {
		if (pickup == null) {
			return;
		}
		if (pickup == selectedPickup) {
			selectedPickup = null;
		}
	}

	private void TryUntouchPickup(ItemPickup pickup) {
		if (pickup == null) {
			return;
		}
		if (pickup == selectedPickup) {
			selectedPickup = null;
		}
	}

	private void TryUntouchPickup(GameObject touched) {
		TryUntouchPickup(touched.GetComponentInParent<ItemPickup>());
		TryUntouchPickup(touched.GetComponentInParent<CratePickup>());
		TryUntouchPickup(touched.GetComponentInParent<CorpsePickup>());
	}

	/// <summary>
	/// One object may carry several pickup types; the first three apply immediately, while the last
	/// three only become selection candidates.
	/// </summary>
	private void TryTouchPickup(GameObject touched) {
		TryTouch(touched.GetComponentInParent<AmmoPickup>());
		TryTouch(touched.GetComponentInParent<HealthPickup>());
		TryTouch(touched.GetComponentInParent<ExperiencePickup>());
		TryTouch(touched.GetComponentInParent<ItemPickup>());
		TryTouch(touched.GetComponentInParent<CratePickup>());
		TryTouch(touched.GetComponentInParent<CorpsePickup>());
	}

	private void TryTouch(CorpsePickup pickup) {
		if (pickup == null) {
			return;
		}
		if (!pickup.CanUse(user)) {
			return;
		}
		TrySelectPickup(pickup);
	}

	private void TryTouch(CratePickup pickup) {
		if (pickup == null) {
			return;
		}
		if (!pickup.CanUse(user)) {
			return;
		}
		TrySelectPickup(pickup);
	}

	/// <summary>
	/// Each user that can use the pickup gets a share through their own UserPickups before Use is
	/// called for the touching user.
	/// </summary>
	private void TryTouch(AmmoPickup pickup) {
		if (pickup == null) {
			return;
		}
		if (!pickup.CanUse(user)) {
			return;
		}
		Vector3 origin = pickup.transform.position;
		foreach (UserPlayer other in Level.current.users) {
			if (pickup.CanUse(other)) {
				other.pickups.AddAmmoFromPickup(pickup, origin);
			}
		}
		pickup.Use(user);
	}

	private void TryTouch(HealthPickup pickup) {
		if (pickup == null) {
			return;
		}
		if (!pickup.CanUse(user)) {
			return;
		}
		Vector3 origin = pickup.transform.position;
		int otherCount = Level.current.users.Length;
		// Integer division by all users, including those who cannot use the pickup: amount 25 with
		// 2 users gives 12 each and drops the remainder.
		int amountPerPlayer = pickup.amount / otherCount;
		foreach (UserPlayer other in Level.current.users) {
			if (pickup.CanUse(other)) {
				other.pickups.AddHealth(amountPerPlayer, origin);
			}
		}
		pickup.Use(user);
	}

	private void TryTouch(ExperiencePickup pickup) {
		if (pickup == null) {
			return;
		}
		if (!pickup.CanUse(user)) {
			return;
		}
		pickup.Use(user);
	}

	private void TryTouch(ItemPickup pickup) {
		if (pickup == null) {
			return;
		}
		if (!pickup.CanUse(user)) {
			return;
		}
		TrySelectPickup(pickup);
	}

	private void TrySelectPickup(Pickup pickup) {
		if (ShouldSelectPickup(pickup)) {
			if (pickup != null) {
				selectedPickup = null;
			}
			selectedPickup = pickup;
		}
	}

	/// <summary>
	/// If both inputs are pressed together, the primary press takes the selection and the secondary
	/// one, finding none, cycles items.
	/// </summary>
	private void CheckItemPickup() {
		InputController input = user.inputController;
		if (input.GetInputPressed(InputType.EquipPrimary)) {
			CheckItemPickup(true);
		}
		if (input.GetInputPressed(InputType.EquipSecondary)) {
			CheckItemPickup(false);
		}
	}

	/// <summary>
	/// Clearing the selection first stops a second press in the same frame from taking it again.
	/// Crates must still pass CanUse, corpses are used without a check, and with nothing selected
	/// the press cycles items.
	/// </summary>
	private void CheckItemPickup(bool primary) {
		Pickup selected = selectedPickup;
		if (selected != null) {
			selectedPickup = null;
			ItemPickup itemPickup = selected as ItemPickup;
			if (itemPickup != null) {
				PickupItem(itemPickup, primary, true);
			}
			if ((selected is CratePickup) && selected.CanUse(user)) {
				selected.Use(user);
			}
			if (selected is CorpsePickup) {
				selected.Use(user);
			}
		} else {
			user.equipment.CycleItems(primary);
		}
	}

	/// <summary>
	/// An item that is neither held nor armor is only logged; in every case it is then offered the
	/// pickup and the pickup is marked used.
	/// </summary>
	public void PickupItem(ItemPickup pickup, bool primary, bool emitSound) {
		Item item = pickup.ExtractItem();
		if (item is HeldItem) {
			EquipHeldItem((HeldItem)item, primary, emitSound);
		} else if (item is ArmorItem) {
			EquipArmorItem((ArmorItem)item, emitSound);
		} else {
			Debug.LogWarning("Unable to pickup: " + item, gameObject);
		}
		item.OfferPickup(pickup);
		pickup.Used();
	}

	/// <summary>
	/// Heals shields in both slots of every setup and the active armor by amount each, and shows
	/// the summed result only when it is positive.
	/// </summary>
	protected void Repair(int amount, Vector3 origin) {
		float healedAmount = 0f;
		foreach (ItemSetup setup in equipment.setups) {
			healedAmount += TryRepairSetupItem(setup, amount, true);
			healedAmount += TryRepairSetupItem(setup, amount, false);
		}
		ArmorItem activeArmor = equipment.GetActiveArmor();
		if (activeArmor != null) {
			healedAmount += activeArmor.destructible.Heal(amount);
		}
		if (healedAmount > 0f) {
			string message = "+" + healedAmount + " repaired";
			user.DisplayFloatingText(message);
		}
	}

	protected float TryRepairSetupItem(ItemSetup setup, int amount, bool primary) {
		Item item = setup.GetItem(primary);
		if (item == null) {
			return 0f;
		}
		ShieldItem shieldItem = item as ShieldItem;
		if (shieldItem != null) {
			Destructible shield = shieldItem.damageTarget.destructible;
			return shield.Heal(amount);
		}
		return 0f;
	}

	/// <summary>
	/// The pickup value is divided by the number of users, then raised by a fifth when MoreAmmo
	/// fires, so 10 becomes 12.
	/// </summary>
	private void AddAmmoFromPickup(AmmoPickup pickup, Vector3 origin) {
		int otherCount = Level.current.users.Length;
		float amount = pickup.value / otherCount;
		if (user.mutations.TryUseMutation(MutationType.MoreAmmo)) {
			amount *= 1.2f;
		}
		AddAmmoAndRepair(amount, origin);
		bool isFull = IsAmmoFull();
		if (isFull) {
			string message = "Ammo full!";
			user.DisplayFloatingText(message);
		}
		// The mutation is tried only when heal remains. The heal doubles when ammo is full, and
		// zeroing supplyHeal leaves it to the first user in level order whose mutation fires.
		if (pickup.supplyHeal > 0 && user.mutations.TryUseMutation(MutationType.SupplyHeal)) {
			int supplyHeal = pickup.supplyHeal;
			if (isFull) {
				supplyHeal *= 2;
			}
			AddHealth(supplyHeal, origin);
			pickup.supplyHeal = 0;
		}
		// Ammo and shield health may have changed, so every held item and the armor are reported
		// to the user again.
		foreach (ItemSocket socket in equipment.GetItemSockets()) {
			user.OnHeldItemUpdated(socket.setupIndex, socket.primaryItem);
		}
		user.OnArmorItemUpdated();
	}

	/**
	 * Returns true if something had changed.
	 */
	public bool AddAmmoAndRepair(float value, Vector3 origin) {
		// The full value goes to ammo and to repair separately. A leftover unlike the input means
		// something was consumed; for example, 10 with 4 absorbed leaves 6. Texts use
		// user.textOrigin, while effects use origin.
		float ammoLeftover = DistributeAmmo(value, user.textOrigin);
		float repairLeftover = DistributeRepair(value, user.textOrigin);
		bool hasAddedAmmo = ammoLeftover != value;
		bool hasAddedRepair = repairLeftover != value;
		bool hasPickedUp = hasAddedAmmo || hasAddedRepair;
		if (hasPickedUp) {
			Transform root = Level.current.temporaryRoot;
			gainAmmoEffects.Fire(root, origin, false);
			TryEmit(ammoPickedUpSound);
			user.OnPickedUpAmmo();
		}
		return hasPickedUp;
	}

	/// <summary>
	/// Effects, sound and voice play even when nothing is healed; the text shows the multiplied
	/// heal rounded down.
	/// </summary>
	public void AddHealth(int amount, Vector3 origin) {
		CharacterClassSetup characterClass = user.characterClass;
		float multiplier = characterClass.healMultiplier;
		float healed = user.destructible.Heal(multiplier * amount);
		int healedInt = Mathf.FloorToInt(healed);
		Transform root = Level.current.temporaryRoot;
		gainHealthEffects.Fire(root, origin, false);
		TryEmit(healthPickedUpSound);
		user.voice.TryEmitHealed();
		if (healedInt > 0) {
			string message = "+" + healedInt + " health";
			user.DisplayFloatingText(message);
		}
		if (user.destructible.health.IsFull()) {
			string message = "Health full!";
			user.DisplayFloatingText(message);
		}
	}

	public void AddExperience(int amount, Vector3 origin) {
		PlaySession.current.IncreaseExperience(user, amount);
		TryEmit(experiencePickedUpSound);
		Transform root = Level.current.temporaryRoot;
		gainExperienceEffects.Fire(root, origin, false);
	}

	private float DistributeRepair(float valueToAdd, Vector3 origin) {
		List<Consumer> repairs = FindAllRepairConsumers();
		return DistributeValue(valueToAdd, origin, repairs);
	}

	private float DistributeAmmo(float valueToAdd, Vector3 origin) {
		List<Consumer> consumers = FindAllAmmoConsumers();
		return DistributeValue(valueToAdd, origin, consumers);
	}

	/// <summary>
	/// Each consumer then shows its own gain; the return value is what no consumer could take.
	/// </summary>
	private float DistributeValue(float valueToAdd, Vector3 origin, List<Consumer> consumers) {
		valueToAdd = DistributeEventlyAccordingToRate(consumers, valueToAdd);
		foreach (Consumer consumer in consumers) {
			consumer.DisplayConsumption(origin);
		}
		return valueToAdd;
	}

	/// <summary>
	/// Each pass offers every remaining consumer totalValue times its share of the remaining rate,
	/// fixed at the start of the pass. A consumer that takes nothing is removed with its rate, so
	/// later passes give the rest more. Iterating backward keeps RemoveAt from skipping entries.
	/// For example, rates 3 and 1 with value 10 are offered 7.5 and 2.5; if the second takes only
	/// 1, the next pass splits the 1.5 left.
	/// </summary>
	private float DistributeEventlyAccordingToRate(IList<Consumer> totalConsumers, float totalValue) {
		float totalRate = totalConsumers.Sum(consumer => consumer.ConsumptionRate());
		List<Consumer> consumers = new List<Consumer>(totalConsumers);
		while (totalValue > 0f && consumers.Count > 0) {
			float ratePerValue = totalValue / totalRate;
			for (int index = consumers.Count - 1; index >= 0; index--) {
				Consumer consumer = consumers[index];
				float consumptionRate = consumer.ConsumptionRate();
				float allocatedValue = ratePerValue * consumptionRate;
				float consumed = consumer.Consume(allocatedValue);
				if (consumed <= 0f) {
					consumers.RemoveAt(index);
					totalRate -= consumptionRate;
				} else {
					totalValue -= consumed;
				}
			}
		}
		return totalValue;
	}

	/// <summary>
	/// With no qualifying ammo containers the list is empty and the result is true.
	/// </summary>
	public bool IsAmmoFull() {
		List<Consumer> consumers = FindAllAmmoConsumers();
		foreach (Consumer consumer in consumers) {
			if (!consumer.IsFull()) {
				return false;
			}
		}
		return true;
	}

	private abstract class BaseConsumer : Consumer {
		private readonly float rate;
		public abstract float Consume(float value);
		public abstract void DisplayConsumption(Vector3 origin);
		public abstract bool IsFull();

		protected BaseConsumer(float rate) {
			this.rate = rate;
		}

		public float ConsumptionRate() {
			return rate;
		}
	}

	/// <summary>
	/// Heals value divided by worth and reports the health healed times worth as consumed: with
	/// worth 2, an offer of 10 heals up to 5, and if only 3 fits, 6 is consumed.
	/// </summary>
	private class ValueToHealth : BaseConsumer {
		private readonly Destructible destructible;
		private readonly float worth;
		private float addedTotal;
		
		public ValueToHealth(Destructible destructible, float worth, float rate) : base(rate) {
			this.destructible = destructible;
			this.worth = worth;
		}

		public override bool IsFull() {
			return destructible.GetHealthValue() >= destructible.GetHealthMax();
		}

		public override float Consume(float value) {
			float added = destructible.Heal(value / worth);
			addedTotal += added;
			return added * worth;
		}

		public override void DisplayConsumption(Vector3 origin) {
			int addedInt = Mathf.CeilToInt(addedTotal);
			if (addedInt > 0) {
				string message = string.Format("+{0} Shield Repair", addedInt);
				Level.current.DisplayFloatingText(message, origin);
			}
		}
	}
	
	/// <summary>
	/// The count taken at creation lets DisplayConsumption show only what this distribution added.
	/// </summary>
	private class ValueToAmmo : BaseConsumer {
		private readonly AmmoContainer container;
		private readonly int initialCount;

		public ValueToAmmo(AmmoContainer container) : base(container.rate) {
			this.container = container;
			this.initialCount = container.GetCount();
		}

		public override bool IsFull() {
			return container.IsFull();
		}
		
		public override float Consume(float value) {
			return container.TryAddValue(value);
		}

		public override void DisplayConsumption(Vector3 origin) {
			int count = container.GetCount();
			int diffrence = count - initialCount;
			if (diffrence > 0) {
				string name = diffrence > 1 ? container.namePlural : container.nameSingular;
				string message = string.Format("+{0} {1}", diffrence, name);
				Level.current.DisplayFloatingText(message, origin);
			}
		}
	}

	/// <summary>
	/// Consume returns the value actually used; 0 or less marks the consumer as unable to take
	/// more.
	/// </summary>
	private interface Consumer {
		float ConsumptionRate();
		float Consume(float value);
		bool IsFull();
		void DisplayConsumption(Vector3 origin);
	}

	/// <summary>
	/// Containers without positive worth and rate are skipped, which keeps them out of the rate
	/// total.
	/// </summary>
	private List<Consumer> FindAllAmmoConsumers() {
		List<Consumer> consumers = new List<Consumer>();
		foreach (ItemSetup setup in equipment.setups) {
			foreach (Item item in setup.GetItems()) {
				WeaponItem weaponItem = item as WeaponItem;
				if (weaponItem != null) {
					foreach (AmmoContainer container in weaponItem.ammoContainers) {
						if (container.worth > 0f && container.rate > 0f) {
							consumers.Add(new ValueToAmmo(container));
						}
					}
				}
			}
		}
		return consumers;
	}

	private List<Consumer> FindAllRepairConsumers() {
		List<Consumer> consumers = new List<Consumer>();
		foreach (ItemSetup setup in equipment.setups) {
			foreach (Item item in setup.GetItems()) {
				ShieldItem shieldItem = item as ShieldItem;
				if (shieldItem == null) {
					continue;
				}
				Destructible destructible = shieldItem.damageTarget.destructible;
				consumers.Add(new ValueToHealth(destructible, shieldItem.repairWorth, shieldItem.repairRate));
			}
		}
		return consumers;
	}

	/// <summary>
	/// Every socket's held item is reported to the user after the equipment takes the new one.
	/// </summary>
	public void EquipHeldItem(HeldItem item, bool primary, bool emitSound) {
		if (emitSound) {
			TryEmit(weaponPickedUpSound);
		}
		equipment.PickupHeldItem(item, primary);
		foreach (ItemSocket socket in equipment.GetItemSockets()) {
			user.OnHeldItemUpdated(socket.setupIndex, socket.primaryItem);
		}
	}

	public void EquipArmorItem(ArmorItem item, bool emitSound) {
		if (emitSound) {
			TryEmit(armorPickedUpSound);
		}
		user.equipment.PickupArmorItem(item);
		user.OnArmorItemUpdated();
	}

	/// <summary>
	/// In-place Fisher-Yates shuffle; the integer Random.Range excludes its upper bound, so j lies
	/// in 0..i.
	/// </summary>
	public void ShuffleList<T>(List<T> list) {
		for (int i = list.Count - 1; i > 0; i--) {
			int j = Random.Range(0, i + 1);
			T temp = list[i];
			list[i] = list[j];
			list[j] = temp;
		}
	}

	protected void TryEmit(AudioEmitter sound) {
		if (sound != null) {
			sound.Emit();
		}
	}

	public Equipment equipment {
		get {
			return user.equipment;
		}
	}

	/// <summary>
	/// Null after each FixedUpdate until a trigger touch selects again.
	/// </summary>
	public Pickup GetSelectedPickup() {
		return selectedPickup;
	}
}

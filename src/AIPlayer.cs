/*
 * Controls a computer-driven enemy: it builds its body, equips it, and runs its senses, movement
 * and death. Awake registers the enemy with the level, subscribes to noise and spawns the body.
 * Start needs that body, because it wires the views, movement and equipment to it and then equips
 * random or preset gear. Each frame the enemy simulates only while a user is within horizontal
 * range. While simulating, FixedUpdate drives behaviour, movement, growth and the one-time reveal.
 * Damage events feed stun, electrify and voice, and lead to Kill once health reaches zero.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class AIPlayer : Player
{
	/// <summary>
	/// Parent of the spawned body. SpawnMutantBody multiplies its scale by characterScale, and
	/// UpdateEvolveGrowth then overwrites it every simulated fixed step.
	/// </summary>
	[Header("Body")]
	public Transform bodyAnchor;

	public MutantBody bodyPrefab;

	/// <summary>
	/// World-space offset from this transform where the body is placed. The selection gizmo uses it
	/// too.
	/// </summary>
	public Vector3 bodyOffset = new Vector3(0f, 0f, 0f);

	public float aimDurationMultiplier = 1f;

	/// <summary>
	/// Multiplies the anchor and collider-root scales, the body mass and the melee range bonus. It
	/// is also the base scale that evolve growth adds to.
	/// </summary>
	public float characterScale = 1f;

	/// <summary>
	/// Reach distance used by the parameterless HasReachedTrackLocation.
	/// </summary>
	public float trackReachDistance = 0.1f;

	public float collisionDamageMultiplier = 1f;

	/// <summary>
	/// Negative infinity stays negative infinity when deltaTime is added, so growth clamps to zero
	/// until StartEvolveGrowth resets this to 0.
	/// </summary>
	private float evolveTimer = Single.NegativeInfinity;

	/// <summary>
	/// Null until SpawnMutantBody runs. Start and Kill use it without a null check.
	/// </summary>
	private MutantBody mutantBody;

	[Header("Components")]
	public AIBehaviour behaviour;

	public AITargetScanning scanning;

	public AIPathing pathing;

	public AIDrops drops;

	public MutantVoice voice;

	[Header("References")]
	public Text nameText;

	public Transform colliderRoot;

	[Header("Views")]
	public View visionAlert;

	public View visionCalm;

	public View hearing;

	[Header("Map Markers")]
	public GameObject mapMarkerRoot;

	public GameObject mapMarkerNemesis;

	public GameObject mapMarkerDefault;

	public bool alwaysShowMarker;

	[Header("Mutant Settings")]
	public bool scaleArmorByPlayers;

	public bool scaleHealthByPlayers;

	public MutantGearSetup gearSetup;

	public AIPlayer nemesisPrefab;

	/// <summary>
	/// Acquired lazily from the play session, or set directly by BecomeNemesis.
	/// </summary>
	private CharacterProfile mutantInfo;

	public string mutantType;

	/// <summary>
	/// 0 selects small-mutant gear and 1 selects medium. Any other value makes GetRandomGear throw.
	/// </summary>
	public int gearGroupIndex;

	public bool boss;

	private bool nemesis;

	/// <summary>
	/// Event id of the evolution that made this a nemesis. Kill removes that event from
	/// persistency.
	/// </summary>
	private int nemesisId;

	/// <summary>
	/// Set during gear selection. For small mutants it comes from the primary weapon's pickup, and
	/// for medium mutants from the area resource or a random weapon type.
	/// </summary>
	private ResourceType resourceType;

	public int appearanceIndex;

	public float evolveGrowthRate = 1f;

	[SerializeField]
	private float revealRange = Single.PositiveInfinity;

	[SerializeField]
	private bool canReveal = true;

	/// <summary>
	/// Compared as a squared horizontal distance in UpdateSimulationState, so 50 becomes 2500.
	/// </summary>
	private static readonly float SimulationRange = 50f;

	/// <summary>
	/// False until the first Update finds a user, so FixedUpdate does nothing before that.
	/// </summary>
	private bool simulate;

	/// <summary>
	/// Set in Kill so HandleOnDamaged cannot kill twice.
	/// </summary>
	private bool dead;

	public override Transform GetInfoTarget()
	{
		return mutantBody.infoTarget;
	}

	public override PlayerVoice GetVoice()
	{
		return voice;
	}

	public ResourceType GetResourceType()
	{
		return resourceType;
	}

	public View GetActiveVision()
	{
		return behaviour.IsAlert() ? visionAlert : visionCalm;
	}

	public void LookTowardsCamera()
	{
		bodyFacing.target = Camera.main.transform;
	}

	public void LookTowards(Transform target)
	{
		bodyFacing.target = target;
	}

	public void LookTowardsCursor()
	{
		bodyFacing.target = cursor;
	}

	/// <summary>
	/// Scales are multiplied, not assigned, so calling this a second time compounds the scale.
	/// </summary>
	public void SpawnMutantBody()
	{
		bodyAnchor.localScale *= characterScale;
		colliderRoot.localScale *= characterScale;
		mutantBody = UnityEngine.Object.Instantiate(bodyPrefab);
		mutantBody.transform.parent = bodyAnchor;
		// The world position is set after parenting. The local scale is set to one, so the body
		// takes its size from the anchor alone.
		mutantBody.transform.position = base.transform.position + bodyOffset;
		mutantBody.transform.localRotation = Quaternion.identity;
		mutantBody.transform.localScale = Vector3.one;
		mutantBody.SetCollisionDamageMultiplier(collisionDamageMultiplier);
		mutantBody.Initialize(this, destructible, aliveColliders, bodyAnchor);
		// For example, a body mass of 80 with scale 1.5 gives a total mass of 120.
		mutantBody.SetTotalMass(characterScale * body.mass);
		// Each spawn faces a random yaw between 0 and 360 degrees.
		float yaw = UnityEngine.Random.Range(0f, 360f);
		Quaternion rotation = Quaternion.Euler(0f, yaw, 0f);
		bodyFacing.transform.rotation = rotation;
		voice.Initialize(mutantBody.voiceAnchor);
		// Setting playerBody here lets Start skip spawning a second body.
		playerBody = mutantBody;
	}

	public void MoveCursorTo(Vector3 position)
	{
		cursor.position = position;
	}

	/// <summary>
	/// Registration and the noise subscription happen here and are undone in OnDestroy.
	/// </summary>
	protected void Awake()
	{
		Level level = Level.current;
		level.AddEnemy(this);
		level.noiseEmitted += NoiseEmitted;
		SpawnMutantBody();
	}

	protected void Start()
	{
		Level level = Level.current;
		if (playerBody == null)
		{
			SpawnMutantBody();
		}
		// All three views sense from the same point on the body.
		visionAlert.source = mutantBody.characterView;
		visionCalm.source = mutantBody.characterView;
		hearing.source = mutantBody.characterView;
		movement.Initialize(mutantBody.animator);
		// Moving the cursor under the level's temporary root stops it from following this
		// transform. OnDestroy destroys the cursor separately.
		cursor.parent = level.temporaryRoot;
		// Unity runs Awake inside Instantiate and Start later, so a BecomeNemesis call made right
		// after instantiation is already reflected here.
		nameText.enabled = nemesis || boss;
		nameText.canvas.gameObject.SetActive(nameText.enabled);
		destructible.onDamaged += HandleOnDamaged;
		destructible.onDamaged += playerBody.OnDamageTaken;
		destructible.bodies.Add(body);
		int localUserCount = PlaySession.current.LocalUserCount();
		// For example, max 100 with two local users becomes max 200 and value 200.
		if (scaleHealthByPlayers)
		{
			destructible.health.max *= localUserCount;
			destructible.health.value *= localUserCount;
		}
		stunManager.onBegun += behaviour.OnStunBegun;
		stunManager.onEnded += behaviour.OnStunEnded;
		stunManager.onBegun += mutantBody.OnStunBegun;
		stunManager.onEnded += mutantBody.OnStunEnded;
		electrifyManager.onBegun += behaviour.OnElectrifyBegun;
		electrifyManager.onEnded += behaviour.OnElectrifyEnded;
		electrifyManager.onBegun += voice.StartPainLoop;
		electrifyManager.onEnded += voice.StopPainLoop;
		scanning.Initialize();
		// The melee bonus is scaled before equipment.Initialize reads it.
		equipment.meleeAttackRangeBonus *= characterScale;
		equipment.Initialize(this, destructible, mutantBody.animator, appearanceIndex);
		equipment.SetAimingLeft(0f);
		equipment.SetAimingRight(0f);
		equipment.TryEquipFallbackItems();
		// BecomeNemesis assigns gearSetup, so a nemesis equips its evolved items instead of
		// rolling random gear.
		if (gearSetup == null)
		{
			MutantGear randomGear = GetRandomGear();
			// With no swap, the primary item goes to the primary slot and the secondary item to
			// the other slot.
			bool swapHeldItems = false;
			SetupPlayer(randomGear, swapHeldItems);
			behaviour.Initialize(randomGear, voice, swapHeldItems);
		}
		else
		{
			MutantGear gear = gearSetup.AsMutantGear();
			bool swapHeldItems = false;
			SetupPlayer(gear, swapHeldItems);
			behaviour.Initialize(gear, voice, swapHeldItems);
		}
		// The armor comes with the gear, so it is scaled once the gear is on.
		ArmorItem activeArmor = equipment.GetActiveArmor();
		if (scaleArmorByPlayers && activeArmor != null)
		{
			activeArmor.destructible.health.max *= localUserCount;
			activeArmor.destructible.health.value *= localUserCount;
		}
		// Every pair of the enemy's own colliders, including each collider with itself, is set to
		// ignore collisions.
		foreach (Collider aliveCollider in aliveColliders)
		{
			foreach (Collider otherCollider in aliveColliders)
			{
				Physics.IgnoreCollision(aliveCollider, otherCollider);
			}
		}
		if (nemesis || boss)
		{
			Level.current.AddSpecialEnemy(this);
		}
	}

	public MutantGear GetRandomGear()
	{
		if (gearGroupIndex == 0)
		{
			return GetRandomSmallMutantGear();
		}
		if (gearGroupIndex == 1)
		{
			return GetRandomMediumMutantGear();
		}
		throw new UnityException("Unsupported gear group index: " + gearGroupIndex);
	}

	/// <summary>
	/// Picks a weighted primary weapon from all five weapon resource types, plus an optional
	/// secondary, then armor matching the primary's resource.
	/// </summary>
	private MutantGear GetRandomSmallMutantGear()
	{
		PlaySession playSession = PlaySession.current;
		GameSession gameSession = GameSession.current;
		// gearGroupIndex is 0 on this path, so the difficulty index equals the number of areas
		// played. For example, 3 areas played selects setup 3.
		int index = gearGroupIndex + playSession.progression.areasPlayed;
		DifficultySetup difficultySetup = playSession.GetDifficultySetup(index);
		GameSettings settings = gameSession.settings;
		List<HeldItem> heldItems = settings.heldItems;
		Dictionary<Pickup, float> primaryWeights = new Dictionary<Pickup, float>();
		Dictionary<Pickup, float> secondaryWeights = new Dictionary<Pickup, float>();
		float[] levelFrequencies = difficultySetup.smallMutantItemLevelWeights;
		// All five weapon types add their weights into the same primary dictionary. The secondary
		// pool is built from ResourceType.Nothing.
		DifficultySetup.TryAddNormalizedPickupsWeights(heldItems, primaryWeights, (Pickup pickup) => QuantifyWeapon(pickup, levelFrequencies, ResourceType.WeaponsBullet), 1f);
		DifficultySetup.TryAddNormalizedPickupsWeights(heldItems, primaryWeights, (Pickup pickup) => QuantifyWeapon(pickup, levelFrequencies, ResourceType.WeaponsEnergy), 1f);
		DifficultySetup.TryAddNormalizedPickupsWeights(heldItems, primaryWeights, (Pickup pickup) => QuantifyWeapon(pickup, levelFrequencies, ResourceType.WeaponsExplosive), 1f);
		DifficultySetup.TryAddNormalizedPickupsWeights(heldItems, primaryWeights, (Pickup pickup) => QuantifyWeapon(pickup, levelFrequencies, ResourceType.WeaponsShell), 1f);
		DifficultySetup.TryAddNormalizedPickupsWeights(heldItems, primaryWeights, (Pickup pickup) => QuantifyWeapon(pickup, levelFrequencies, ResourceType.WeaponsMelee), 1f);
		DifficultySetup.TryAddNormalizedPickupsWeights(heldItems, secondaryWeights, (Pickup pickup) => QuantifyWeapon(pickup, levelFrequencies, ResourceType.Nothing), 1f);
		RandomizedBag<Pickup> primaryBag = new RandomizedBag<Pickup>(primaryWeights, false);
		RandomizedBag<Pickup> secondaryBag = new RandomizedBag<Pickup>(secondaryWeights, false);
		// The extracted pickup is cast to ItemPickup, and its prefab is cast to HeldItem.
		HeldItem primaryItem = (HeldItem)((ItemPickup)primaryBag.Extract()).prefab;
		HeldItem secondaryItem = (HeldItem)((ItemPickup)secondaryBag.Extract()).prefab;
		AIBehaviour.ItemAction initialItemAction = AIBehaviour.ItemAction.None;
		PlayerAttachment[] attachments = new PlayerAttachment[0];
		float shieldRoll = UnityEngine.Random.Range(0f, 1f);
		float smallMutantShieldChance = difficultySetup.smallMutantShieldChance;
		// The secondary item is kept only when the chance is positive and the roll does not exceed
		// it. With a chance of 0.3, a roll of 0.2 keeps it and a roll of 0.5 drops it.
		if (shieldRoll > smallMutantShieldChance || smallMutantShieldChance <= 0f)
		{
			secondaryItem = null;
		}
		resourceType = primaryItem.pickupPrefab.resourceType;
		ArmorItem armorForResource = GetArmorForResource(difficultySetup.smallMutantArmors, resourceType);
		return new MutantGear(primaryItem, secondaryItem, armorForResource, initialItemAction, attachments);
	}

	private float QuantifyWeapon(Pickup pickup, float[] levelFrequencies, params ResourceType[] resources)
	{
		return DifficultySetup.QuantifyPickup(pickup, levelFrequencies, true, resources);
	}

	/// <summary>
	/// The primary pool is limited to a single resource type: the current area's resource, or a
	/// uniformly random weapon type when the area has none.
	/// </summary>
	private MutantGear GetRandomMediumMutantGear()
	{
		PlaySession playSession = PlaySession.current;
		GameSession gameSession = GameSession.current;
		DifficultySetup difficultySetup = playSession.GetDifficultySetup();
		GameSettings settings = gameSession.settings;
		List<HeldItem> heldItems = settings.heldItems;
		resourceType = playSession.GetCurrentAreaResource();
		if (resourceType == ResourceType.Nothing)
		{
			ResourceType[] weaponTypes = new ResourceType[]
			{
				ResourceType.WeaponsBullet,
				ResourceType.WeaponsEnergy,
				ResourceType.WeaponsExplosive,
				ResourceType.WeaponsMelee,
				ResourceType.WeaponsShell
			};
			int weaponTypeIndex = UnityEngine.Random.Range(0, weaponTypes.Length);
			resourceType = weaponTypes[weaponTypeIndex];
		}
		Dictionary<Pickup, float> primaryWeights = new Dictionary<Pickup, float>();
		Dictionary<Pickup, float> secondaryWeights = new Dictionary<Pickup, float>();
		float[] levelFrequencies = difficultySetup.mediumMutantItemLevelWeights;
		DifficultySetup.TryAddNormalizedPickupsWeights(heldItems, primaryWeights, (Pickup pickup) => QuantifyWeapon(pickup, levelFrequencies, resourceType), 1f);
		DifficultySetup.TryAddNormalizedPickupsWeights(heldItems, secondaryWeights, (Pickup pickup) => QuantifyWeapon(pickup, levelFrequencies, ResourceType.Nothing), 1f);
		RandomizedBag<Pickup> primaryBag = new RandomizedBag<Pickup>(primaryWeights, false);
		RandomizedBag<Pickup> secondaryBag = new RandomizedBag<Pickup>(secondaryWeights, false);
		HeldItem primaryItem = (HeldItem)((ItemPickup)primaryBag.Extract()).prefab;
		HeldItem secondaryItem = (HeldItem)((ItemPickup)secondaryBag.Extract()).prefab;
		AIBehaviour.ItemAction initialItemAction = AIBehaviour.ItemAction.None;
		PlayerAttachment[] attachments = new PlayerAttachment[0];
		ArmorItem armorForResource = GetArmorForResource(difficultySetup.mediumMutantArmors, resourceType);
		return new MutantGear(primaryItem, secondaryItem, armorForResource, initialItemAction, attachments);
	}

	/// <summary>
	/// Returns the first non-null armor whose pickup has the given resource type. It returns null
	/// when none match, and TryEquipArmor then equips nothing.
	/// </summary>
	private static ArmorItem GetArmorForResource(ArmorItem[] armors, ResourceType resource)
	{
		foreach (ArmorItem armorItem in armors)
		{
			if (!(armorItem == null))
			{
				Pickup pickupPrefab = armorItem.pickupPrefab;
				if (resource == pickupPrefab.resourceType)
				{
					return armorItem;
				}
			}
		}
		return null;
	}

	public override CharacterProfile GetCharacterInfo()
	{
		if (mutantInfo == null)
		{
			mutantInfo = PlaySession.current.AcquireCharacterInfo();
		}
		return mutantInfo;
	}

	/// <summary>
	/// When swapHeldItems is true, the primary item takes the secondary slot and the secondary item
	/// takes the primary slot.
	/// </summary>
	private void SetupPlayer(MutantGear setup, bool swapHeldItems)
	{
		TryEquipHeld(setup.primaryItem, !swapHeldItems);
		TryEquipHeld(setup.secondaryItem, swapHeldItems);
		TryEquipArmor(setup.armorItem);
		TryEquipAllAttachments(setup.attachments);
	}

	/// <summary>
	/// The new instance copies this object's parent and local transform. It becomes a nemesis
	/// before its own Start runs. This object's colliders are disabled at once because Unity defers
	/// Destroy until the end of the frame.
	/// </summary>
	public AIPlayer ReplaceWithNemesis(EvolvedEvent evolved)
	{
		AIPlayer ai = UnityEngine.Object.Instantiate(nemesisPrefab);
		ai.transform.parent = base.transform.parent;
		ai.transform.localRotation = base.transform.localRotation;
		ai.transform.localPosition = base.transform.localPosition;
		ai.transform.localScale = base.transform.localScale;
		ai.name = base.name;
		ai.BecomeNemesis(evolved);
		foreach (Collider aliveCollider in aliveColliders)
		{
			aliveCollider.enabled = false;
		}
		UnityEngine.Object.Destroy(base.gameObject);
		return ai;
	}

	public bool IsNemesis()
	{
		return nemesis;
	}

	public int GetNemesisId()
	{
		return nemesisId;
	}

	/// <summary>
	/// The added MutantGearSetup carries the evolved items into Start. The name label is shown only
	/// when the profile has a non-empty full name.
	/// </summary>
	public void BecomeNemesis(EvolvedEvent evolved)
	{
		Debug.Log("Become nemesis using event: " + evolved, this);
		nemesis = true;
		nemesisId = evolved.eventId;
		mutantInfo = evolved.mutantInfo;
		mutantType = evolved.mutantType;
		nameText.text = mutantInfo.fullname;
		nameText.enabled = !string.IsNullOrEmpty(nameText.text);
		nameText.canvas.gameObject.SetActive(nameText.enabled);
		MutantGearSetup mutantGearSetup = (gearSetup = base.gameObject.AddComponent<MutantGearSetup>());
		mutantGearSetup.primaryItem = evolved.heldItem1;
		mutantGearSetup.secondaryItem = evolved.heldItem2;
		mutantGearSetup.armor = evolved.armorItem;
		mutantGearSetup.initialItemAction = AIBehaviour.ItemAction.None;
		mutantGearSetup.attachments = new PlayerAttachment[0];
	}

	/// <summary>
	/// A null prefab is skipped. The instance keeps the prefab's name.
	/// </summary>
	private void TryEquipHeld(HeldItem prefab, bool primary)
	{
		if (!(prefab == null))
		{
			HeldItem heldItem = UnityEngine.Object.Instantiate(prefab);
			heldItem.name = prefab.name;
			equipment.PickupHeldItem(heldItem, primary);
		}
	}

	private void TryEquipArmor(ArmorItem prefab)
	{
		if (!(prefab == null))
		{
			ArmorItem armorItem = UnityEngine.Object.Instantiate(prefab);
			armorItem.name = prefab.name;
			equipment.PickupArmorItem(armorItem);
		}
	}

	/// <summary>
	/// Picks one attachment uniformly. A null or empty array does nothing.
	/// </summary>
	private void TryEquipRandomAttachment(PlayerAttachment[] attachments)
	{
		if (attachments != null && attachments.Length != 0)
		{
			int attachmentIndex = UnityEngine.Random.Range(0, attachments.Length);
			TryEquipAttachment(attachments[attachmentIndex]);
		}
	}

	public void TryEquipAllAttachments(IEnumerable<PlayerAttachment> attachments)
	{
		if (attachments == null)
		{
			return;
		}
		foreach (PlayerAttachment attachment in attachments)
		{
			TryEquipAttachment(attachment);
		}
	}

	private void TryEquipAttachment(PlayerAttachment prefab)
	{
		if (!(prefab == null))
		{
			PlayerAttachment playerAttachment = UnityEngine.Object.Instantiate(prefab);
			playerAttachment.name = prefab.name;
			playerAttachment.AttachTo(destructible, base.transform, equipment.dressform);
		}
	}

	/// <summary>
	/// Undoes the Awake registration and the damage subscription. The cursor has a different
	/// parent, so it has to be destroyed here.
	/// </summary>
	protected void OnDestroy()
	{
		destructible.onDamaged -= HandleOnDamaged;
		Level level = Level.current;
		level.noiseEmitted -= NoiseEmitted;
		level.RemoveEnemy(this);
		if (cursor != null)
		{
			UnityEngine.Object.Destroy(cursor.gameObject);
		}
	}

	public bool IsDead()
	{
		return dead;
	}

	/// <summary>
	/// The body is removed from the destructible's list before MutantBody.Kill is handed the body's
	/// velocity. The dead flag is set before the deferred Destroy takes effect.
	/// </summary>
	private void Kill(Player attacker)
	{
		PlaySession playSession = PlaySession.current;
		playSession.RegisterEnemyKill(this, attacker);
		if (nemesis || boss)
		{
			Level.current.RemoveSpecialEnemy(this);
		}
		if (nemesis)
		{
			GameSession.current.persistency.RemoveEvent(nemesisId);
			nameText.enabled = false;
			nameText.canvas.gameObject.SetActive(nameText.enabled);
		}
		equipment.DropItemsOnDeath(false);
		equipment.Cleanup();
		voice.StopPainLoop();
		voice.TryEmitDeath();
		drops.SpawnDrops();
		bodyFacing.enabled = false;
		destructible.bodies.Remove(body);
		mutantBody.Kill(base.transform.parent, body.velocity);
		mutantBody.animator.enabled = false;
		dead = true;
		UnityEngine.Object.Destroy(base.gameObject);
	}

	/// <summary>
	/// Noise is ignored while this component is inactive or when the position falls outside the
	/// hearing view.
	/// </summary>
	private void NoiseEmitted(Vector3 position, float rangeModifier)
	{
		if (base.isActiveAndEnabled && hearing.InView(position, rangeModifier, 0f))
		{
			behaviour.TryInvestigate(position);
		}
	}

	/// <summary>
	/// After game over, damage is ignored entirely. Otherwise stun and electrify are applied on
	/// every hit, whoever the attacker is.
	/// </summary>
	private void HandleOnDamaged(Destructible victim, DamageInfo info, float absorbed)
	{
		if (PlaySession.current.IsGameOver())
		{
			return;
		}
		if (info.attacker is UserPlayer)
		{
			behaviour.OnDamagedByUser(info.attacker, info);
		}
		stunManager.Apply(info.stun);
		electrifyManager.Apply(info.electrify);
		// The damaged sound plays only when damage was absorbed and no electrify effect is active.
		// An active electrify effect runs the pain loop instead.
		if (absorbed > 0f && !electrifyManager.IsAffected())
		{
			voice.TryEmitDamaged();
		}
		float healthValue = destructible.GetHealthValue();
		if (healthValue <= 0f && !dead)
		{
			Kill(info.attacker);
		}
	}

	/// <summary>
	/// Uses horizontal distance only. A user 30 units away on x and 40 on z gives 900 + 1600 =
	/// 2500, which is still within range. With no user found, the state is left unchanged.
	/// </summary>
	private void UpdateSimulationState()
	{
		Vector3 position = base.transform.position;
		UserPlayer closestUser = Level.current.MapDistanceToClosestUser(position).Key;
		if (!(closestUser == null))
		{
			Vector3 userPosition = closestUser.transform.position;
			Vector3 offset = userPosition - position;
			Vector2 flatOffset = new Vector2(offset.x, offset.z);
			float sqrMagnitude = flatOffset.sqrMagnitude;
			SetSimulationState(sqrMagnitude <= SimulationRange * SimulationRange);
		}
	}

	/// <summary>
	/// Outside the range, the rigidbody turns kinematic and movement, tube sampling and feet stop
	/// updating.
	/// </summary>
	private void SetSimulationState(bool simulate)
	{
		this.simulate = simulate;
		body.isKinematic = !this.simulate;
		movement.enabled = this.simulate;
		tubeSampler.enabled = this.simulate;
		feet.enabled = this.simulate;
	}

	/// <summary>
	/// Item expiry is checked every frame, even while not simulating.
	/// </summary>
	protected void Update()
	{
		equipment.CheckItemExpire();
		UpdateSimulationState();
		if (simulate && !IsStunned() && !IsFrozen() && behaviour.AllowRotation())
		{
			bodyFacing.UpdateRotation();
		}
	}

	protected override void FixedUpdate()
	{
		base.FixedUpdate();
		// Movement input is reset on every step, even when the enemy is not simulating.
		movement.ResetMove();
		if (!simulate)
		{
			return;
		}
		if (!IsStunned() && !IsFrozen())
		{
			behaviour.UpdateBehaviour();
			movement.UpdateMovement(updateVelocity: true);
			movement.UpdateAnimation();
			equipment.UpdateEquipment();
		}
		else
		{
			movement.UpdateMovement(updateVelocity: false);
			movement.UpdateAnimation();
		}
		movement.UpdateFootsteps();
		// Growth and reveal advance only while the enemy is simulating.
		UpdateEvolveGrowth();
		TryReveal();
	}

	protected void LateUpdate()
	{
		UpdateMapMarker();
	}

	/// <summary>
	/// A marker is shown when alwaysShowMarker is set or the enemy is a nemesis. Bosses and nemeses
	/// use the nemesis icon. The root copies the map camera's rotation.
	/// </summary>
	private void UpdateMapMarker()
	{
		bool showMarker = alwaysShowMarker || nemesis;
		if (showMarker)
		{
			bool active = nemesis || boss;
			mapMarkerNemesis.SetActive(active);
			mapMarkerDefault.SetActive(!active);
			MapController mapController = Level.current.mapController;
			Quaternion rotation = mapController.mapCamera.transform.rotation;
			mapMarkerRoot.transform.rotation = rotation;
		}
		mapMarkerRoot.SetActive(showMarker);
	}

	public bool HasReachedTrackLocation(float reachDistance)
	{
		return pathing.HasReachedDestination(reachDistance);
	}

	public bool HasReachedTrackLocation()
	{
		return pathing.HasReachedDestination(trackReachDistance);
	}

	/// <summary>
	/// Only the first user found in range triggers a reveal. RevealToUser then clears canReveal, so
	/// each enemy reveals once.
	/// </summary>
	public void TryReveal()
	{
		if (!canReveal || Level.current.cameraControl.IsInCutscene())
		{
			return;
		}
		if (PlaySession.current.IsGameOver())
		{
			return;
		}
		IEnumerator<UserPlayer> enumerator = ((IEnumerable<UserPlayer>)Level.current.users).GetEnumerator();
		try
		{
			while (enumerator.MoveNext())
			{
				UserPlayer user = enumerator.Current;
				if (IsUserInRevealRange(user))
				{
					RevealToUser(user);
					return;
				}
			}
		}
		finally
		{
			enumerator.Dispose();
		}
	}

	private bool IsUserInRevealRange(UserPlayer user)
	{
		Vector3 position = user.transform.position;
		Vector3 ownPosition = base.transform.position;
		float distance = Vector3.Distance(ownPosition, position);
		return distance < revealRange;
	}

	/// <summary>
	/// A boss starts the boss intro aimed at the user. A nemesis starts the nemesis intro. Both are
	/// revealed in the nemeses UI, and every reveal alerts the behaviour and makes the user speak.
	/// </summary>
	private void RevealToUser(UserPlayer user)
	{
		canReveal = false;
		if (boss)
		{
			CameraController cameraControl = Level.current.cameraControl;
			cameraControl.bossIntro.StartIntroduction(this, user.damageTarget);
			IngameUI.current.nemesesUI.Reveal(this);
		}
		else if (nemesis)
		{
			IngameUI.current.nemesesUI.Reveal(this);
			Level.current.cameraControl.nemesisIntro.StartIntroduction(this);
		}
		behaviour.TryAlert(this, user.damageTarget, scare: false);
		user.voice.TryEmitSeeNemesis();
	}

	public void SetAimInformation(Vector3 position, Vector3 velocity)
	{
		equipment.SetAimInformation(position, velocity);
	}

	public Dressform dressform => equipment.dressform;

	public MutantBody GetCharacterBody()
	{
		return mutantBody;
	}

	/// <summary>
	/// Draws a green line to the cursor when it is in the active vision and a red one otherwise. It
	/// also draws a sphere for the simulation range and a preview of the body mesh at its scaled
	/// spawn pose.
	/// </summary>
	protected virtual void OnDrawGizmosSelected()
	{
		View activeVision = GetActiveVision();
		if (activeVision != null)
		{
			if (activeVision.InView(cursor.position, 1f, 0f))
			{
				Gizmos.color = new Color(0f, 1f, 0f, 0.25f);
				Gizmos.DrawLine(activeVision.GetSource().position, cursor.position);
			}
			else
			{
				Gizmos.color = new Color(1f, 0f, 0f, 0.25f);
				Gizmos.DrawLine(activeVision.GetSource().position, cursor.position);
			}
		}
		Gizmos.color = new Color(1f, 0f, 0f, 0.25f);
		Gizmos.DrawWireSphere(base.transform.position, SimulationRange);
		Gizmos.matrix = bodyAnchor.localToWorldMatrix;
		Vector3 position = bodyAnchor.InverseTransformPoint(base.transform.position + bodyOffset);
		Vector3 localScale = Vector3.one * characterScale;
		Gizmos.DrawWireMesh(bodyPrefab.defaultSkin.sharedMesh, position, Quaternion.identity, localScale);
	}

	public void StartEvolveGrowth()
	{
		Debug.Log("Start evolve growth!");
		evolveTimer = 0f;
	}

	/// <summary>
	/// Assigns an absolute uniform scale, replacing the multiplied scale from SpawnMutantBody. For
	/// example, scale 1.2, rate 0.5 and a timer of 2 give 1.2 + 1.0 = 2.2.
	/// </summary>
	protected void UpdateEvolveGrowth()
	{
		evolveTimer += Time.deltaTime;
		float growth = Mathf.Max(0f, evolveTimer);
		growth = evolveGrowthRate * growth;
		Vector3 scale = Vector3.one * (characterScale + growth);
		bodyAnchor.localScale = scale;
		colliderRoot.localScale = scale;
	}
}

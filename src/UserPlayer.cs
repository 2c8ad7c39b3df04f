using UnityEngine;

/// <summary>
/// The user's character: moved by its controller's move vector, facing and aiming at the terrain
/// cursor, using its equipment every physics step. Stuns and electric shocks stop it for their
/// length; its death is reported to the level. The HUD follows it through the events.
/// </summary>
public class UserPlayer : Player
{
	public delegate void HeldItemUpdated(int setupIndex, bool primary);
	public delegate void UserChanged();
	public delegate void PickupSelectionChanged(bool selected);
	public delegate void WeaponFired(Weapon weapon);

	public event HeldItemUpdated onHeldItemUpdated;
	public event UserChanged onArmorItemUpdated;
	public event UserChanged onPickedUpAmmo;
	public event PickupSelectionChanged onPickupSelectionChanged;
	public event WeaponFired onFiredWeapon;

	[Header("User Components")]
	public UserBody userBody;
	public Transform bodyAnchor;
	public InputController inputController;
	public UserPickups pickups;
	public MutationManager mutations;
	public TerrainCursor terrainAim;
	public GameObject crosshair;
	public UserVoice voice;
	public KeepInReachableArea placement;

	[Header("User Settings")]
	public Pickup liquorPrefab;
	public int appearanceIndex;

	/// <summary>
	/// How long after a jump projectiles miss the user.
	/// </summary>
	public float dodgeDuration = 0.5f;

	/// <summary>
	/// Floating texts appear this high above the user.
	/// </summary>
	public float textHeight = 2f;

	/// <summary>
	/// A user this far below the start position has fallen out of the world and is put back there.
	/// </summary>
	public float fallResetDepth = 20f;

	public bool canMove = true;

	public CharacterClassSetup characterClass;

	private int userIndex;
	private CharacterProfile profile;
	private float dodgeRemaining;
	private Vector3 startPosition;
	private Vector3 previousCursorPosition;
	private bool dead;

	public Animator animator
	{
		get { return userBody.animator; }
	}

	public Vector3 textOrigin
	{
		get { return transform.position + Vector3.up * textHeight; }
	}

	protected void Awake()
	{
		playerBody = userBody;
	}

	/// <summary>
	/// Runs from Level.Awake, before Start: the character chosen for this user in the menu sets up
	/// the equipment, and the play is counted so the name reads "title #N".
	/// </summary>
	public void InitializeNewUser(int index)
	{
		userIndex = index;
		int characterIndex = CharacterSelectionUI.GetSelectedCharacterIndex(index);
		characterClass = CharacterSelectionUI.GetCharacterClassByIndex(characterIndex);

		GameSession gameSession = GameSession.current;
		int playNumber = gameSession.persistency.IncrementCharacterPlays(characterClass);
		int seed = gameSession.characterSeeds[index];
		string fullname = characterClass.title + " #" + playNumber;
		CharacterPortrait portrait = characterClass.CreatePortrait(seed, index);
		profile = new CharacterProfile(fullname, characterClass.title, portrait);

		equipment.SetupForCharacter(characterClass);
		equipment.Initialize(this, destructible, userBody.animator, appearanceIndex);
		equipment.TryEquipFallbackItems();
		// A continued session equips the saved loadout instead (PlaySession.OnSceneLoaded).
		if (!PlaySession.current.continuedSession) equipment.EquipStartingItems(characterClass);
		mutations.Initialize();
	}

	/// <summary>
	/// A user kept from the last area takes the place of the scene's user, including where that
	/// user's cursor meets the floor.
	/// </summary>
	public void Restore(Transform sceneUser)
	{
		transform.parent = sceneUser.parent;
		transform.rotation = sceneUser.rotation;
		terrainAim.floorOrigin = sceneUser.GetComponent<UserPlayer>().terrainAim.floorOrigin;
		MoveTo(sceneUser.position);
		UpdateStartPosition();
		inputController.ResetInput();
	}

	public void SetActive(bool active)
	{
		gameObject.SetActive(active);
	}

	protected void Start()
	{
		destructible.onDamaged += HandleOnDamaged;
		destructible.onDamaged += playerBody.OnDamageTaken;
		destructible.bodies.Add(body);
		electrifyManager.onBegun += userBody.StartElectrified;
		electrifyManager.onEnded += userBody.StopElectrified;
		movement.Initialize(userBody.animator);
		bodyFacing.target = cursor;
		previousCursorPosition = cursor.position;
		SetCrosshairVisible(Persistency.CrosshairVisible.value);
		UpdateStartPosition();
	}

	protected void OnDestroy()
	{
		destructible.onDamaged -= HandleOnDamaged;
	}

	public int GetUserIndex()
	{
		return userIndex;
	}

	public override CharacterProfile GetCharacterInfo()
	{
		return profile;
	}

	public override PlayerVoice GetVoice()
	{
		return voice;
	}

	public override Transform GetInfoTarget()
	{
		return userBody.infoTarget;
	}

	public UserBody GetUserBody()
	{
		return userBody;
	}

	public Vector3 GetCameraFocusPoint()
	{
		return transform.position;
	}

	public void SetCrosshairVisible(bool visible)
	{
		crosshair.SetActive(visible);
	}

	public void MoveTo(Transform destination)
	{
		MoveTo(destination.position);
		bodyFacing.transform.rotation = destination.rotation;
	}

	private void MoveTo(Vector3 position)
	{
		body.position = position;
		body.velocity = Vector3.zero;
	}

	public void UpdateStartPosition()
	{
		startPosition = transform.position;
	}

	/// <summary>
	/// Every jump opens the dodge window, whether or not it becomes a dodge.
	/// </summary>
	public void ActivateDodging()
	{
		dodgeRemaining = dodgeDuration;
	}

	public bool IsDodging()
	{
		return dodgeRemaining > 0f;
	}

	public void DisplayFloatingText(string text)
	{
		Level.current.DisplayFloatingText(text, textOrigin);
	}

	public void OnChangedPickupSelected(bool selected)
	{
		if (onPickupSelectionChanged != null)
		{
			onPickupSelectionChanged(selected);
		}
	}

	public void OnPickedUpAmmo()
	{
		if (onPickedUpAmmo != null)
		{
			onPickedUpAmmo();
		}
	}

	public override void OnHeldItemUpdated(int setupIndex, bool primary)
	{
		if (onHeldItemUpdated != null)
		{
			onHeldItemUpdated(setupIndex, primary);
		}
	}

	public override void OnArmorItemUpdated()
	{
		if (onArmorItemUpdated != null)
		{
			onArmorItemUpdated();
		}
	}

	public override void OnFiredWeapon(Weapon weapon)
	{
		if (onFiredWeapon != null)
		{
			onFiredWeapon(weapon);
		}
	}

	/// <summary>
	/// Stunned, electrified or held still (a cutscene), the user neither turns, steers nor uses
	/// items.
	/// </summary>
	private bool CanAct()
	{
		return canMove && !IsStunned() && !IsFrozen();
	}

	protected void Update()
	{
		dodgeRemaining -= Time.deltaTime;
		destructible.evading = IsDodging();
		equipment.CheckItemExpire();
		bool canAct = CanAct();
		bodyFacing.enabled = canAct;
		UpdateAiming(canAct);
	}

	/// <summary>
	/// The cursor's velocity lets weapons lead their shots to where the cursor is heading.
	/// </summary>
	private void UpdateAiming(bool canAct)
	{
		Vector3 cursorPosition = cursor.position;
		Vector3 cursorVelocity = Vector3.zero;
		if (Time.deltaTime > 0f)
		{
			cursorVelocity = (cursorPosition - previousCursorPosition) / Time.deltaTime;
		}
		previousCursorPosition = cursorPosition;
		equipment.SetAimInformation(cursorPosition, cursorVelocity);
		UpdateHandAiming(true, canAct);
		UpdateHandAiming(false, canAct);
	}

	/// <summary>
	/// A hand holding a weapon or shield is raised at the cursor; an empty hand or other item walks.
	/// </summary>
	private void UpdateHandAiming(bool primary, bool canAct)
	{
		HeldItem item = equipment.GetActiveSetup().GetItem(primary);
		bool aiming = canAct && (item is WeaponItem || item is ShieldItem);
		CharacterAnimation characterAnimation = equipment.characterAnimation;
		characterAnimation.SetAimType(primary, aiming ? item.GetAimType() : HeldItem.AimType.Walk);
		characterAnimation.UpdateAimingSmoothlySingle(aiming, primary);
		if (aiming)
		{
			equipment.SetAiming(1f, primary);
		}
		else
		{
			equipment.ResetAim(primary);
		}
	}

	protected override void FixedUpdate()
	{
		base.FixedUpdate();
		if (transform.position.y < startPosition.y - fallResetDepth)
		{
			MoveTo(startPosition);
		}
		if (!canMove)
		{
			movement.ResetMove();
		}
		// Stunned or electrified, the body keeps the velocity it has and animates on.
		movement.UpdateMovement(!IsStunned() && !IsFrozen());
		movement.UpdateAnimation();
		movement.UpdateFootsteps();
		if (CanAct())
		{
			equipment.UpdateEquipment();
			equipment.CheckActiveItemUses();
		}
	}

	private void HandleOnDamaged(Destructible victim, DamageInfo info, float absorbed)
	{
		if (dead || PlaySession.current.IsGameOver())
		{
			return;
		}
		stunManager.Apply(info.stun);
		electrifyManager.Apply(info.electrify);
		if (absorbed > 0f)
		{
			voice.TryEmitDamaged();
			equipment.characterAnimation.TryTriggerDamageAnimation(info, absorbed);
		}
		if (destructible.GetHealthValue() <= 0f)
		{
			Kill(info.attacker);
		}
	}

	/// <summary>
	/// The items stay with the body for the corpse; the user stops, so it no longer counts as
	/// active, and the level decides whether the game is over.
	/// </summary>
	private void Kill(Player killer)
	{
		dead = true;
		voice.TryEmitDeath();
		equipment.DropItemsOnDeath(true);
		equipment.Cleanup();
		destructible.bodies.Remove(body);
		userBody.Kill(body.velocity);
		movement.ResetMove();
		bodyFacing.enabled = false;
		inputController.ResetInput();
		inputController.enabled = false;
		enabled = false;
		Level.current.OnUserDied(this, killer);
	}
}

/*
 * Drives one AI enemy as a frame-by-frame state machine. UpdateBehaviour advances the timers, runs
 * the current state's Behave method (scanning, aiming, weapon charging, firing and pathing), then
 * runs its CheckExit method, which may call a Start method that switches state through Become.
 * Become resets the shared state timer and by default re-checks exits at once, so several
 * transitions can chain within one frame. A single currentAction picks which held item (primary or
 * secondary) and which use of it drives attacks, and it is re-chosen at random among usable
 * actions at set points. Alerts spread to other enemies by distance. After the game over the AI
 * treats the user's ragdoll as its target: the killer awaits, then inspects, and then steals or
 * evolves.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Expects Initialize to run before UpdateBehaviour, since voice is only assigned there and several
/// Start methods use it.
/// </summary>
public class AIBehaviour : MonoBehaviour {
	/// <summary>
	/// Evolving and Awaiting have no exit check, so they persist until a Start method or an
	/// interrupt is called from outside the exit checks.
	/// </summary>
	public enum State {
		Idling,
		Evolving,
		Forgetting,
		Exploring,
		Recognizing,
		Chasing,
		Tracking,
		Aiming,
		Attacking,
		Suppressing,
		Calming,
		Withdrawing,
		Defending,
		Awaiting,
		Inspecting,
		Fleeing,
	}

	/// <summary>
	/// Pairs an item slot (primary or secondary held item) with a use of that item (primary or
	/// secondary). Several helpers throw or return null for None.
	/// </summary>
	public enum ItemAction {
		None,
		PrimaryItemPrimaryUse,
		PrimaryItemSecondaryUse,
		SecondaryItemPrimaryUse,
		SecondaryItemSecondaryUse,
	}

	public AIPlayer player;
	private MutantVoice voice;
	public LayerMask coverOcclusionLayers;

	/// <summary>
	/// When false, TryInterrupt does nothing at all, neither the state switch nor the animation
	/// reset.
	/// </summary>
	public bool interruptable = true;

	/// <summary>
	/// Speed multiplier passed to pathing only while Exploring; the other moving states use 1.
	/// </summary>
	public float exploreSpeed = 0.5f;

	[Header("State Durations")]
	public float forgetDuration = 1.5f;
	public float exploreDuration = 2.5f;
	public float idleDurationMin = 2.5f;
	public float idleDurationMax = 5.0f;
	public float trackDurationMin = 2.5f;
	public float trackDurationMax = 5.0f;
	[MinMaxSlider(0f, 10f)]
	public Vector2 chaseDurationRange = new Vector2(0.5f, 3.5f);
	public float attackDuration = 1f;
	public float withdrawDuration = 0.5f;
	public float defendDurationMin = 2.5f;
	public float defendDurationMax = 5.0f;
	public float fleeDuration = 5.0f;
	/// <summary>
	/// Arrival distance used by CheckExitFlee when fleeing to a transform; the next field is used
	/// when there is no transform.
	/// </summary>
	public float fleeReachedDistanceTarget;
	public float fleeReachedDistanceDestination;
	/// <summary>
	/// With the default of zero, Recognizing still lasts one update, because Become's immediate
	/// exit check sees a timer of exactly 0, and 0 &gt; 0 is false.
	/// </summary>
	public float recognizeDuration;
	/// <summary>
	/// Distance kept from the corpse while Inspecting, applied through PerimeterPosition.
	/// </summary>
	private static readonly float CorpseTrackDistance = 1f;
	public bool debugStates;
	public bool debugAudio;
	/// <summary>
	/// Set only in OnGameOver. Every gameOver branch reads it, so those paths rely on OnGameOver
	/// having run first.
	/// </summary>
	private CharacterRagdoll userRagdoll;

	[Header("Animator Setup")]
	public bool exploreAfterIdleAnimation = true;
	public string movingStateName = "Moving";
	public string idleRandomSeedName = "Idle Random Seed";
	public string attackRandomSeedName = "Attack Random Seed";
	
	[Header("Trigger Names")]
	public string forgetTriggerName = "Forget";
	public string evolveTriggerName = "Evolve";
	public string stealTriggerName = "Steal";
	public string leftThrowTriggerName = "ThrowLeft";
	public string rightThrowTriggerName = "ThrowRight";
	public string poseTriggerName = "Posing";
	public string recognizeTriggerName = "Recognize";
	public string walkTriggerName = "Walk";
	public string stunTriggerName = "Stun";
	/// <summary>
	/// Must hold at least one name, since StartIdling indexes it with idleIndex.
	/// </summary>
	public string[] idleTriggerNames = new[] { "Idle" };
	/// <summary>
	/// Every name here is fired as a trigger by TryInterruptAnimation.
	/// </summary>
	public string[] interruptTriggerNames;

	[Header("Alerting")]
	public float alertDelay = 1.0f;
	/// <summary>
	/// Set to alertDelay whenever this AI alerts others and reduced by frame time in
	/// UpdateBehaviour, possibly below zero. OnDamagedByUser only re-alerts once it is zero or
	/// less.
	/// </summary>
	private float alertCooldown;
	/// <summary>
	/// Radius within which AlertNearbyAI reaches other enemies; it is also drawn as a gizmo.
	/// </summary>
	public float alertDistance;
	public LayerMask alertMask;
	[Range(0f, 1f)]
	public float scareChance = 0.5f;
	[Range(0f, 1f)]
	public float breakOffChance = 0.9f;
	/// <summary>
	/// Once set by OnGameOver it is not cleared in this class. It blocks alerts and redirects
	/// target checks to the user's ragdoll.
	/// </summary>
	private bool gameOver;

	/// <summary>
	/// In FindRegroupTarget, any other non-boss enemy closer than this means the AI is not alone
	/// and will not regroup.
	/// </summary>
	public float aloneDistance = 10.0f;
	public float maxCoverDistance = 10.0f;
	public float regroupDistanceMax = 25.0f;
	private Transform fleeTarget;
	private Vector3 fleeDestination;
	/// <summary>
	/// Records whether fleeing started with a transform, so CheckExitFlee can tell a destroyed
	/// target (now null) from a flee that never had one.
	/// </summary>
	private bool fleeingToTarget;

	/// <summary>
	/// Transition log, appended only when running in the editor.
	/// </summary>
	private List<string> history = new List<string>();
	/// <summary>
	/// Initialize keeps an instance that is already Awaiting and otherwise forces Exploring.
	/// </summary>
	private State currentState = State.Exploring;
	/// <summary>
	/// Seconds since the last Become; every duration check compares against it.
	/// </summary>
	private float stateTimer;
	private float idleDuration;
	private float trackDuration;
	private float chaseDuration;
	private float defendDuration;
	public int idleLayerIndex = 0;
	/// <summary>
	/// Index into idleTriggerNames, rolled once in Initialize and reused for every idle.
	/// </summary>
	private int idleIndex;
	private ItemAction currentAction;

	/// <summary>
	/// In CheckExitAim, losing the target only aborts aiming for a chase while more than this many
	/// seconds of aiming remain. Nearer the end, the AI attacks anyway.
	/// </summary>
	public float maxNoAimTargetDuration = 1f;
	/// <summary>
	/// When true, animation aiming weights are driven through UpdateBodyAiming and reset instantly
	/// on interrupt.
	/// </summary>
	public bool useAimingWeight;
	/// <summary>
	/// Maps a weapon's cooldown alpha to how far the action item aims, for weapons that do not aim
	/// on cooldown.
	/// </summary>
	public AnimationCurve aimDuringCooldown;
	
	[Header("Action Selection")]
	[Tooltip("How much the range of the action versus the distance to the target should penalize the action")]
	private float actionProximityPenaltyFactor = 1f;

	/// <summary>
	/// These properties reach through player on every access, so they follow whatever player
	/// currently holds.
	/// </summary>
	private AITargetScanning scanning { get { return player.scanning; } }
	public CharacterAnimation characterAnimation { get { return equipment.characterAnimation; } }
	public MutantBody characterBody { get { return player.GetCharacterBody(); } }
	public Equipment equipment { get { return player.equipment; } }
	public AIPathing pathing { get { return player.pathing; } }
	public Animator animator { get { return characterAnimation.animator; } }

	/// <summary>
	/// Rolls the idle variant and stores the voice. Unless already Awaiting, it starts Exploring
	/// and then overwrites the timer with a random value in [0, exploreDuration], so the first
	/// switch to Idling comes anywhere from at once to exploreDuration later. The starting action
	/// comes from the gear setup, mirrored to the other hand when swapHands is set, and is chosen
	/// at random when it is None. Aim types are then set to the non-aiming state.
	/// </summary>
	public void Initialize (MutantGear setup, MutantVoice voice, bool swapHands) {
		int numIdles = idleTriggerNames.Length;
		idleIndex = Random.Range(0, numIdles);
		this.voice = voice;

		if (currentState != State.Awaiting) {
			pathing.WanderToNewDestination(true);
			Become(State.Exploring);
			stateTimer = Random.Range(0f, exploreDuration);
		}

		// SwapActionHands maps None to SecondaryItemPrimaryUse, so with swapHands set the random
		// selection below is never reached.
		currentAction = swapHands ? SwapActionHands(setup.initialItemAction) : setup.initialItemAction;
		if (currentAction == ItemAction.None) {
			SelectItemAction();
		}
		UpdateAimType();
	}

	/// <summary>
	/// Mirrors the item slot and keeps the use; for example, PrimaryItemSecondaryUse becomes
	/// SecondaryItemSecondaryUse. None is treated like PrimaryItemPrimaryUse.
	/// </summary>
	private ItemAction SwapActionHands(ItemAction action) {
		switch(action) {
		case ItemAction.None:
		case ItemAction.PrimaryItemPrimaryUse:
			return ItemAction.SecondaryItemPrimaryUse;
		case ItemAction.SecondaryItemPrimaryUse:
			return ItemAction.PrimaryItemPrimaryUse;
		case ItemAction.PrimaryItemSecondaryUse:
			return ItemAction.SecondaryItemSecondaryUse;
		case ItemAction.SecondaryItemSecondaryUse:
			return ItemAction.PrimaryItemSecondaryUse;
		default:
			throw new UnityException("Unknown action: " + action);
		}
	}

	/// <summary>
	/// Stores a fresh random attack seed in the animator and collects every usable action with its
	/// priority. It then switches to one action drawn by a RandomizedBag built from them, or to
	/// None when no action qualifies.
	/// </summary>
	private void SelectItemAction() {
		float randomValue = Random.Range(0f, 100f);
		animator.SetFloat(attackRandomSeedName, randomValue);

		var prioritizedActions = new Dictionary<ItemAction, float>();
		// TryAddItemAction calls IsPrimaryUse, which throws on None, so only the four concrete
		// actions may be passed here.
		TryAddItemAction(ItemAction.PrimaryItemPrimaryUse, prioritizedActions);
		TryAddItemAction(ItemAction.PrimaryItemSecondaryUse, prioritizedActions);
		TryAddItemAction(ItemAction.SecondaryItemPrimaryUse, prioritizedActions);
		TryAddItemAction(ItemAction.SecondaryItemSecondaryUse, prioritizedActions);

		if (prioritizedActions.Count > 0) {
			ChangeToRandomAction(prioritizedActions);
		}else{
			ChangeToAction(ItemAction.None);
		}
	}

	private void ChangeToRandomAction(Dictionary<ItemAction, float> prioritizedActions) {
		var bag = new RandomizedBag<ItemAction>(prioritizedActions, false);
		var action = bag.Extract();
		ChangeToAction(action);
	}

	/// <summary>
	/// Switching is not blocked when the slot is empty; it only logs a warning, and later item
	/// lookups then return null.
	/// </summary>
	private void ChangeToAction(ItemAction action) {
		currentAction = action;
		if (action != ItemAction.None) {
			var item = GetActionItem(action);
			if (item == null) {
				Debug.LogWarning("Using nothing: " + action, this);
			}
		}
	}

	/// <summary>
	/// True when the action uses the requested use slot; None matches neither.
	/// </summary>
	private bool IsActionUse(ItemAction action, bool primaryUse) {
		switch(action) {
		case ItemAction.None:
			return false;
		case ItemAction.PrimaryItemPrimaryUse:
			return primaryUse;
		case ItemAction.SecondaryItemPrimaryUse:
			return primaryUse;
		case ItemAction.PrimaryItemSecondaryUse:
			return !primaryUse;
		case ItemAction.SecondaryItemSecondaryUse:
			return !primaryUse;
		default:
			throw new UnityException("Undefined action: " + action);
		}
	}

	/// <summary>
	/// True when the action uses the requested item slot; None matches neither.
	/// </summary>
	private bool IsActionItem(ItemAction action, bool primaryItem) {
		switch(action) {
		case ItemAction.None:
			return false;
		case ItemAction.PrimaryItemPrimaryUse:
			return primaryItem;
		case ItemAction.PrimaryItemSecondaryUse:
			return primaryItem;
		case ItemAction.SecondaryItemPrimaryUse:
			return !primaryItem;
		case ItemAction.SecondaryItemSecondaryUse:
			return !primaryItem;
		default:
			throw new UnityException("Undefined action: " + action);
		}
	}

	/// <summary>
	/// Same mapping as IsActionItem(action, true), except that it returns false instead of throwing
	/// on unknown values.
	/// </summary>
	private bool IsPrimaryItem(ItemAction action) {
		if (action == ItemAction.None) { return false; }
		if (action == ItemAction.PrimaryItemPrimaryUse) { return true; }
		if (action == ItemAction.PrimaryItemSecondaryUse) { return true; }
		return false;
	}

	private bool IsSecondaryItem(ItemAction action) {
		if (action == ItemAction.None) { return false; }
		if (action == ItemAction.SecondaryItemPrimaryUse) { return true; }
		if (action == ItemAction.SecondaryItemSecondaryUse) { return true; }
		return false;
	}

	/// <summary>
	/// Unlike the helpers above, this throws on None, so callers must rule out None first.
	/// </summary>
	private bool IsPrimaryUse(ItemAction action) {
		if (action == ItemAction.None) { throw new UnityException("Not specified"); }
		if (action == ItemAction.PrimaryItemPrimaryUse) { return true; }
		if (action == ItemAction.SecondaryItemPrimaryUse) { return true; }
		return false;
	}

	/// <summary>
	/// Adds the action only when its slot holds an item that CanUse that use. The base priority is
	/// the item's usefulness, and for weapons it is multiplied by the weapon's AI priority. When
	/// there is a current target, a weapon action is dropped entirely if the target lies outside
	/// aiRangeAllowed, and its priority is divided down when the target is farther than the
	/// weapon's average range.
	/// </summary>
	private void TryAddItemAction(ItemAction action, Dictionary<ItemAction, float> priorities) {
		bool primaryUse = IsPrimaryUse(action);
		var item = GetActionItem(action);
		if (item == null) { return; }
		if (!item.CanUse(primaryUse)) { return; }
		float priority = item.usefulness;

		var weaponItem = item as WeaponItem;
		if (weaponItem != null) {
			var weapon = weaponItem.GetWeapon(primaryUse);
			// An infinite average range skips the distance penalty below.
			float weaponRange = weapon.AverageWeaponRange(true);
			priority *= weapon.AiPriority();

			/* penalize actions outside the proper range */
			if (HasTarget()) {
				float distanceToTarget = DistanceToAttackTarget();
				if (distanceToTarget < weapon.aiRangeAllowed.x) {
					return;
				}
				if (distanceToTarget > weapon.aiRangeAllowed.y) {
					return;
				}
				if (!float.IsPositiveInfinity(weaponRange)) {
					// Worked example: a range of 5 and a target at 10 give a factor of (10-5)/5 =
					// 1, so with the default penalty factor the priority is halved. A target at 4
					// gives -0.2, clamped to 0, so there is no penalty.
					float rangePenaltyFactor = Mathf.Max(0f, (distanceToTarget - weaponRange) / weaponRange);
					priority /= (1f + (rangePenaltyFactor * actionProximityPenaltyFactor));
				}
			}
		}

		string mode = primaryUse ? "Primary Use" : "Secondary Use";
		// Zero priorities are still added; only negative ones are rejected with a warning.
		if (priority >= 0) {
			priorities.Add(action, priority);
		}else{
			Debug.LogWarning(mode + " of " + item + " had non-positive priority: " + priority, this);
		}
	}

	/// <summary>
	/// Broadcasts this AI's target to every other enemy within alertDistance, passing scare
	/// through. It does nothing during spectator cheating, after the game over, or for a null or
	/// inactive target. Otherwise it restarts alertCooldown, voices the alert and fires the
	/// alarming emoticon before the loop.
	/// </summary>
	public void AlertNearbyAI(bool scare, Target target) {
		if (PlaySession.current.cheating.spectatorCheating) { return; }
		var level = Level.current;
		if (gameOver || target == null) { return; }
		if (!target.gameObject.activeInHierarchy) { return; }
		alertCooldown = alertDelay;
		voice.TryEmitAlert();

		var temporaryRoot = level.temporaryRoot;
		var body = player.GetCharacterBody();
		body.emoticons.emoticonAlarming.FireAndCleanup(temporaryRoot);

		Vector3 myPosition = player.transform.position;
		List<AIPlayer> enemies = level.GetEnemies();
		foreach (var enemy in enemies) {
			// Null entries in the enemy list are logged and skipped instead of stopping the
			// broadcast.
			if (enemy == null) {
				Debug.LogError("Missing enemy: " + enemy, this);
				continue;
			}
			// Skips itself, so the sender is not alerted by its own broadcast.
			if (enemy == player) { continue; }
			Vector3 enemyPosition = enemy.transform.position;
			float distance = Vector3.Distance(myPosition, enemyPosition);
			if (distance < alertDistance) {
				enemy.behaviour.TryAlert(player, target, scare);
			}
		}
	}

	/// <summary>
	/// Ignored after the game over, when inactive, or with a null target. A scare alert first rolls
	/// scareChance to try fleeing to cover, and on success keeps the target assigned while fleeing.
	/// Otherwise, or when no cover is found, the AI only reacts if CanBeAlerted allows its current
	/// state: it takes the target, paths to the target's position and starts Recognizing.
	/// </summary>
	public void TryAlert(AIPlayer source, Target target, bool scare) {
		if (gameOver) { return; }
		if (!gameObject.activeInHierarchy) { return; }
		if (target == null) { return; }
		if (scare) {
			float random = Random.Range(0f, 1f);
			// Random.Range with floats can return its maximum of 1, so the explicit check makes a
			// scareChance of 1 or more always pass.
			if (random < scareChance || scareChance >= 1) {
				if (TryFleeToCover()) {
					voice.TryEmitAlerted();
					scanning.AssignTarget(target);
					return;
				}
			}
		}
		if (CanBeAlerted()) {
			scanning.AssignTarget(target);
			pathing.SeekTo(target.transform.position, true, true);
			StartRecognizing();
		}
	}

	/// <summary>
	/// Flees toward the ally chosen by FindRegroupTarget. When there is none it returns false and
	/// changes nothing.
	/// </summary>
	private bool TryFleeToFriend () {
		var regroupTarget = FindRegroupTarget();
		if (regroupTarget != null) {
			StartFleeingToTarget(regroupTarget.transform);
			return true;
		}
		return false;
	}

	/// <summary>
	/// Asks the level for cover within maxCoverDistance, searching from one unit above the AI's
	/// position with coverOcclusionLayers, and flees to the cover if one is found.
	/// </summary>
	private bool TryFleeToCover () {
		var level = Level.current;
		Vector3 offset = Vector3.up;
		Vector3 start = transform.position + offset;
		var layerMask = coverOcclusionLayers;
		float distance = maxCoverDistance;
		var target = level.GetCover(start, distance, layerMask);
		if (target != null) {
			StartFleeingToTarget(target.transform);
			return true;
		}
		Debug.LogWarning("No cover to flee to...", this);
		return false;
	}

	/// <summary>
	/// Returns the nearest other non-boss enemy between aloneDistance and regroupDistanceMax away,
	/// but returns null as soon as any such enemy is closer than aloneDistance. With the defaults
	/// of 10 and 25: allies at 12 and 20 give the one at 12, allies at 8 and 20 give null, and a
	/// single ally at 30 gives null.
	/// </summary>
	protected AIPlayer FindRegroupTarget() {
		var level = Level.current;
		var myPosition = player.transform.position;
		var enemies = level.GetEnemies();
		AIPlayer neighbor = null;
		float closest = float.PositiveInfinity;
		foreach (var e in enemies) {
			if (e == player) {
				continue;
			}
			if (e.boss) {
				continue;
			}
			var enemyPosition = e.transform.position;
			var distanceToEnemy = (myPosition - enemyPosition);
			var enemyDistance = distanceToEnemy.magnitude;
			if (enemyDistance < aloneDistance) {
				return null;
			} else if (enemyDistance > regroupDistanceMax) {
				continue;
			} else if (enemyDistance > closest) {
				continue;
			}
			neighbor = e;
			closest = enemyDistance;
		}
		return neighbor;
	}

	/// <summary>
	/// Only the three path-following states react, by giving up and withdrawing; the message text
	/// is not read.
	/// </summary>
	public void OnPathingFailed (string errorMessage) {
		if (currentState == State.Chasing || currentState == State.Fleeing || currentState == State.Tracking) {
			StartWithdrawing();
		}
	}

	/// <summary>
	/// In effect only Exploring or Idling can investigate, since CanInvestigate requires
	/// CanBeAlerted and not IsAlert. Investigation is also refused while a calm event is pending.
	/// </summary>
	public void TryInvestigate (Vector3 position) {
		if (CanInvestigate()) {
			scanning.AssignDestination(position);
			pathing.SeekTo(position, true, true);
			StartRecognizing();
		}
	}

	private void TryInterrupt () {
		if (interruptable) {
			TryInterruptState();
			TryInterruptAnimation();
		}
	}

	/// <summary>
	/// Cancels pending melee impacts for both hands and clears the calm-event wait, so
	/// CheckExitCalm and CanBeAlerted no longer see one pending.
	/// </summary>
	private void TryInterruptAnimation () {
		if (useAimingWeight) {
			characterAnimation.ResetAimingInstantly();
		}
		foreach (var triggerName in interruptTriggerNames) {
			animator.SetTrigger(triggerName);
		}
		characterAnimation.ClearScheduledMeleeImpacts(true);
		characterAnimation.ClearScheduledMeleeImpacts(false);
		characterAnimation.SetWaitingForCalmEvent(false);
	}

	/// <summary>
	/// Fleeing is never interrupted. Otherwise the AI goes to Chasing, or to Forgetting after the
	/// game over, with checkExits false so the new state is first evaluated on the next update. The
	/// old chaseDuration is kept because StartChasing is bypassed.
	/// </summary>
	private void TryInterruptState () {
		if (currentState == State.Fleeing) { return; }
		if (!gameOver) {
			Become(State.Chasing, false);
		}else{
			Become(State.Forgetting, false);
		}
	}

	/// <summary>
	/// Per-frame entry point. Both timers advance first, so the Behave and CheckExit calls that
	/// follow see this frame's elapsed time.
	/// </summary>
	public void UpdateBehaviour () {
		alertCooldown -= Time.deltaTime;
		stateTimer += Time.deltaTime;
		UpdateState();
		CheckExitState();
	}

	/// <summary>
	/// Every enum value is handled, so the default throw only fires for a value outside the enum.
	/// </summary>
	private void UpdateState () {
		switch (currentState) {
		case State.Exploring:
			BehaveExplore();
			break;
		case State.Forgetting:
			BehaveForget();
			break;
		case State.Evolving:
			BehaveEvolve();
			break;
		case State.Idling:
			BehaveIdle();
			break;
		case State.Recognizing:
			BehaveRecognize();
			break;
		case State.Chasing:
			BehaveChase();
			break;
		case State.Tracking:
			BehaveTrack();
			break;
		case State.Aiming:
			BehaveAim();
			break;
		case State.Attacking:
			BehaveAttack();
			break;
		case State.Suppressing:
			BehaveSuppress();
			break;
		case State.Calming:
			BehaveCalm();
			break;
		case State.Withdrawing:
			BehaveWithdraw();
			break;
		case State.Defending:
			BehaveDefend();
			break;
		case State.Awaiting:
			BehaveAwait();
			break;
		case State.Inspecting:
			BehaveInspect();
			break;
		case State.Fleeing:
			BehaveFlee();
			break;
		default:
			throw new UnityException("Unknown behaviour for " + currentState);
		}
	}

	private void CheckExitState () {
		switch (currentState) {
		case State.Exploring:
			CheckExitExplore();
			break;
		case State.Forgetting:
			CheckExitForget();
			break;
		case State.Evolving:
			break;
		case State.Idling:
			CheckExitIdle();
			break;
		case State.Recognizing:
			CheckExitRecognize();
			break;
		case State.Chasing:
			CheckExitChase();
			break;
		case State.Tracking:
			CheckExitTrack();
			break;
		case State.Aiming:
			CheckExitAim();
			break;
		case State.Attacking:
			CheckExitAttack();
			break;
		case State.Suppressing:
			CheckExitSuppress();
			break;
		case State.Calming:
			CheckExitCalm();
			break;
		case State.Withdrawing:
			CheckExitWithdraw();
			break;
		case State.Defending:
			CheckExitDefend();
			break;
		case State.Awaiting:
			break;
		case State.Inspecting:
			CheckExitInspect();
			break;
		case State.Fleeing:
			CheckExitFlee();
			break;
		default:
			throw new UnityException("Unknown behaviour for " + currentState);
		}
	}

	/// <summary>
	/// Every state change goes through here. It logs the transition in the editor, resets
	/// stateTimer, shows the state's emoticon and, unless checkExits is false, immediately runs the
	/// new state's exit check. That check may call another Start method, which re-enters Become, so
	/// transitions can chain within one frame; for example, Chasing entered with the target already
	/// in attack range moves straight on to Aiming.
	/// </summary>
	private void Become (State state, bool checkExits = true) {
		if (Application.isEditor) {
			history.Add(currentState + "->" + state + "(" + stateTimer + ")");
		}
		if (currentState == State.Awaiting) {
			Debug.Log("Awaiting became " + state , this);
		}
		// Reset before currentState changes, so the exit check below sees a timer of 0.
		stateTimer = 0f;
		currentState = state;
		player.GetCharacterBody().emoticons.EnableSingleEmoticons(GetStateEmoticon());
		if (debugStates) {
			Debug.Log(Time.time + " Became: " + state , this);
		}
		if (checkExits) {
			CheckExitState();
		}
	}

	/// <summary>
	/// Tries to alert this AI to the attacker, then alerts neighbours when the cooldown has run out
	/// or health is zero or below. In the second case the broadcast is a scare, so neighbours may
	/// flee to cover.
	/// </summary>
	public void OnDamagedByUser (Player attacker, DamageInfo damageInfo) {
		TryAlert(player, attacker.damageTarget, false);
		float healthPercent = player.destructible.GetHealthValue();
		bool conscious = healthPercent > 0;
		if (alertCooldown <= 0 || !conscious) {
			AlertNearbyAI(!conscious, attacker.damageTarget);
		}
	}

	/// <summary>
	/// These four hooks only recompute whether weapon charging effects are paused, from the
	/// player's current stun and frozen flags.
	/// </summary>
	public void OnElectrifyBegun () {
		UpdateWeaponChargingPaused();
	}

	public void OnElectrifyEnded () {
		UpdateWeaponChargingPaused();
	}

	public void OnStunBegun () {
		UpdateWeaponChargingPaused();
	}

	public void OnStunEnded () {
		UpdateWeaponChargingPaused();
	}

	/// <summary>
	/// Every AI switches to game-over mode and drops its target. Only the killer turns toward the
	/// user's spine, prepares to take the user's items and starts Awaiting; other AIs stay in their
	/// current state.
	/// </summary>
	public void OnGameOver (UserPlayer user, Player killer) {
		gameOver = true;
		userRagdoll = user.GetUserBody().ragdoll;
		player.scanning.LoseTarget();
		if (killer == player) {
			player.bodyFacing.target = userRagdoll.spine;
			characterBody.PrepareToPickupUserItems(user);
			StartAwaiting();
		}
	}

	public void OnChangedToNemesis () {
		StartAwaiting();
		animator.SetTrigger(poseTriggerName);
	}

	/// <summary>
	/// States not listed here show no emoticon, and null is passed on to EnableSingleEmoticons.
	/// </summary>
	private GameObject GetStateEmoticon () {
		var body = player.GetCharacterBody();
		switch (currentState) {
		case State.Recognizing:
			return body.emoticons.emoticonConfused;
		case State.Chasing:
			return body.emoticons.emoticonAttention;
		case State.Aiming:
			return body.emoticons.emoticonAiming;
		case State.Attacking:
			return body.emoticons.emoticonAiming;
		case State.Suppressing:
			return body.emoticons.emoticonThinking;
		case State.Tracking:
			return body.emoticons.emoticonThinking;
		}
		return null;
	}

	/// <summary>
	/// Keeps scanning and cursor tracking but lowers aim and stops charging and firing, while
	/// CheckExitCalm waits for the animation's calm event.
	/// </summary>
	private void BehaveCalm () {
		scanning.UpdateScanning(true);
		TryMoveCursorToTarget();
		UpdateAiming(false);
		UpdateWeaponCharging(0f);
		UpdateWeaponFiring(false);
	}

	/// <summary>
	/// Suppressing and Attacking behave identically each frame, with full charge, firing on the
	/// action weapon and UseAction; only their exit checks differ.
	/// </summary>
	private void BehaveSuppress () {
		scanning.UpdateScanning(true);
		TryMoveCursorToTarget();
		UpdateAiming(true);
		UpdateWeaponCharging(1f);
		UpdateWeaponFiring(true);
		UseAction();
	}

	private void BehaveAttack () {
		scanning.UpdateScanning(true);
		TryMoveCursorToTarget();
		UpdateAiming(true);
		UpdateWeaponCharging(1f);
		UpdateWeaponFiring(true);
		UseAction();
	}

	/// <summary>
	/// The charging ratio grows with time in state: with a 2 s aim duration, after 0.5 s the ratio
	/// is 0.25, and it reaches 1 at the end. The remaining time goes to the anticipation check on
	/// every weapon of both held items.
	/// </summary>
	private void BehaveAim () {
		float aimDuration = GetAimDuration();
		float timeRemaining = aimDuration - stateTimer;
		float ratio = stateTimer / aimDuration;
		scanning.UpdateScanning(true);
		TryMoveCursorToTarget();
		UpdateAiming(true);
		UpdateWeaponCharging(ratio);
		UpdateWeaponFiring(false);
		CheckWeaponAnticipation(timeRemaining);
	}

	/// <summary>
	/// Tracking and Chasing share this body: they path toward player.cursor's position, read after
	/// the cursor-move call above, at full speed.
	/// </summary>
	private void BehaveTrack () {
		scanning.UpdateScanning(false);
		TryMoveCursorToTarget();
		UpdateAiming(false);
		UpdateWeaponCharging(0f);
		UpdateWeaponFiring(false);
		UpdateAttackPath();
		UpdatePathing();
	}

	/// <summary>
	/// The only Behave method that does not move the cursor. It paths toward the flee target's
	/// latest position or toward the fixed destination.
	/// </summary>
	private void BehaveFlee () {
		scanning.UpdateScanning(false);
		UpdateAiming(false);
		UpdateWeaponCharging(0f);
		UpdateWeaponFiring(false);
		UpdateFleePath();
		UpdatePathing();
	}

	private void BehaveChase () {
		scanning.UpdateScanning(false);
		TryMoveCursorToTarget();
		UpdateAiming(false);
		UpdateWeaponCharging(0f);
		UpdateWeaponFiring(false);
		UpdateAttackPath();
		UpdatePathing();
	}

	private void BehaveRecognize () {
		scanning.UpdateScanning(false);
		TryMoveCursorToTarget();
		UpdateAiming(false);
		UpdateWeaponCharging(0f);
		UpdateWeaponFiring(false);
	}

	/// <summary>
	/// Moves at exploreSpeed along the wander path chosen by StartExploring.
	/// </summary>
	private void BehaveExplore () {
		scanning.UpdateScanning(false);
		TryMoveCursorToTarget();
		UpdateAiming(false);
		UpdateWeaponCharging(0f);
		UpdateWeaponFiring(false);
		UpdatePathing(exploreSpeed);
	}

	/// <summary>
	/// Unlike the other states, it resets equipment aim and smooths animation aiming off for both
	/// hands directly instead of going through UpdateAiming.
	/// </summary>
	private void BehaveEvolve () {
		scanning.UpdateScanning(false);
		TryMoveCursorToTarget();
		equipment.ResetAim(true);
		equipment.ResetAim(false);
		bool isAiming = false;
		characterAnimation.UpdateAimingSmoothlySingle(isAiming, true);
		characterAnimation.UpdateAimingSmoothlySingle(isAiming, false);
		UpdateWeaponCharging(0f);
		UpdateWeaponFiring(false);
	}

	private void BehaveForget() {
		scanning.UpdateScanning(false);
		TryMoveCursorToTarget();
		UpdateAiming(false);
		UpdateWeaponCharging(0f);
		UpdateWeaponFiring(false);
	}

	private void BehaveIdle() {
		scanning.UpdateScanning(false);
		TryMoveCursorToTarget();
		UpdateAiming(false);
		UpdateWeaponCharging(0f);
		UpdateWeaponFiring(false);
	}

	/// <summary>
	/// Withdrawing and Defending keep aiming raised without charging or firing.
	/// </summary>
	private void BehaveWithdraw () {
		scanning.UpdateScanning(false);
		TryMoveCursorToTarget();
		UpdateAiming(true);
		UpdateWeaponCharging(0f);
		UpdateWeaponFiring(false);
		UpdatePathing();
	}

	private void BehaveDefend () {
		scanning.UpdateScanning(false);
		TryMoveCursorToTarget();
		UpdateAiming(true);
		UpdateWeaponCharging(0f);
		UpdateWeaponFiring(false);
	}

	private void BehaveAwait () {
		scanning.UpdateScanning(false);
		TryMoveCursorToTarget();
		UpdateAiming(false);
		UpdateWeaponCharging(0f);
		UpdateWeaponFiring(false);
	}

	/// <summary>
	/// Paths to a point just short of the corpse and keeps the cursor on the corpse.
	/// </summary>
	private void BehaveInspect () {
		scanning.UpdateScanning(false);
		TryMoveCursorToTarget();
		UpdateAiming(false);
		UpdateWeaponCharging(0f);
		UpdateWeaponFiring(false);
		UpdateVictimPath();
		UpdatePathing();
	}

	/// <summary>
	/// Waits while the animation still reports a pending calm event, then re-picks the action. An
	/// aggressive action item leads to Tracking; otherwise the AI regroups with an ally or
	/// withdraws.
	/// </summary>
	private void CheckExitCalm () {
		if (!characterAnimation.IsWaitingForCalmEvent()) {
			SelectItemAction();
			if (IsAggressive()) {
				StartTracking();
			}else if (!TryFleeToFriend()) {
				StartWithdrawing();
			}
		}
	}

	/// <summary>
	/// The suppress duration comes from the action weapon. With no action or no weapon it is NaN,
	/// and since any comparison with NaN is false, the timer never ends Suppressing and only the
	/// boss range check can.
	/// </summary>
	private void CheckExitSuppress () {
		float suppressDuration = GetSuppressDuration();
		if (OutsideBossWeaponRange()) {
			StartCalming();
		}else if (stateTimer > suppressDuration) {
			StartCalming();
		}
	}

	/// <summary>
	/// All four conditions end the attack the same way, so Attacking always passes through
	/// Suppressing before Calming.
	/// </summary>
	private void CheckExitAttack () {
		if (HasLostTarget()) {
			StartSuppressing();
		}else if (ShouldStopAttacking()) {
			StartSuppressing();
		}else if (OutsideBossWeaponRange()) {
			StartSuppressing();
		}else if (stateTimer > attackDuration) {
			StartSuppressing();
		}
	}

	/// <summary>
	/// A boss out of weapon range attacks at once. Example with a 2 s aim and
	/// maxNoAimTargetDuration of 1: losing the target at 0.5 s (1.5 s left) re-picks the action and
	/// chases, while losing it at 1.5 s (0.5 s left) keeps aiming and attacks when the 2 s are up.
	/// A NaN aim duration makes both timing comparisons false.
	/// </summary>
	private void CheckExitAim () {
		var timeRemaining = GetAimDuration() - stateTimer;
		bool targetWillLeaveRange = timeRemaining > this.maxNoAimTargetDuration;
		
		if (OutsideBossWeaponRange()) {
			StartAttacking();
		}else if (HasLostTarget() && targetWillLeaveRange) {
			SelectItemAction();
			StartChasing();
		}else if (stateTimer > GetAimDuration()) {
			StartAttacking();
		}
	}

	/// <summary>
	/// Regaining the target alerts neighbours and resumes the chase. Otherwise, reaching the track
	/// location or running out of trackDuration leads to withdrawing.
	/// </summary>
	private void CheckExitTrack() {
		if (HasTarget()) {
			AlertNearbyAI(false, scanning.GetTarget());
			StartChasing();
		}else if (player.HasReachedTrackLocation()) {
			StartWithdrawing();
		}else if (stateTimer > trackDuration) {
			StartWithdrawing();
		}
	}

	/// <summary>
	/// The arrival distance depends on whether a target transform currently exists.
	/// </summary>
	private void CheckExitFlee() {
		float reachedDistance = (fleeTarget != null)
			? fleeReachedDistanceTarget
			: fleeReachedDistanceDestination;
		// A destroyed Unity object compares equal to null, so a flee that began with a target and
		// lost it tries another ally or withdraws.
		if (fleeingToTarget && fleeTarget == null) {
			if (!TryFleeToFriend()) {
				StartWithdrawing();
			}
		}else if (player.HasReachedTrackLocation(reachedDistance)) {
			scanning.ReassignDestination();
			StartDefending();
		}else if (stateTimer > fleeDuration) {
			scanning.ReassignDestination();
			StartDefending();
		}
	}

	/// <summary>
	/// Steals only when the AI is at the corpse, the ragdoll is sleeping and the camera controller
	/// allows stealing. Failing any of those, it evolves if allowed, first picking up the user's
	/// items. If neither applies, it stays Inspecting and checks again on the next update.
	/// </summary>
	private void CheckExitInspect () {
		var cameraController = Level.current.cameraControl;
		bool atCorpse = player.HasReachedTrackLocation();
		bool userOutCold = userRagdoll.IsSleeping();
		bool allowsStealing = cameraController.DoesAllowStealing();
		bool allowsEvolving = cameraController.DoesAllowEvolving();

		if (atCorpse && userOutCold && allowsStealing) {
			userRagdoll.FreezeMovement();
			cameraController.OnKillerStealing();
			StartStealing();
		}else if (allowsEvolving) {
			characterBody.OnPickupUserItems();
			StartEvolving();
		}
	}

	/// <summary>
	/// When chaseDuration runs out, the action is re-picked and neighbours are alerted. Bosses
	/// always chase again; others break off to cover with breakOffChance, and chase again if the
	/// roll fails or no cover is found. Before the timeout, losing the target leads to tracking if
	/// the action is aggressive and to withdrawing if not, and coming within the half-alpha attack
	/// range moves to Aiming.
	/// </summary>
	private void CheckExitChase() {
		if (stateTimer > chaseDuration) {
			SelectItemAction();
			AlertNearbyAI(false, scanning.GetTarget());
			if (player.boss) {
				StartChasing();
				return;
			}
			// Random.Range can return exactly 1, so the <= comparison makes a breakOffChance of 1
			// certain.
			float random = Random.Range(0f, 1f);
			if (random <= breakOffChance) {
				if (!TryFleeToCover()) {
					StartChasing();
				}
			}else{
				StartChasing();
			}
		}else if (HasLostTarget()) {
			if (IsAggressive()) {
				StartTracking();
			}else{
				StartWithdrawing();
			}
		}else if (ShouldStartAttacking()) {
			TryMoveCursorToTarget();
			StartAiming();
		}
	}

	/// <summary>
	/// Recognizing is purely timed; it always ends in a chase and an alert to neighbours.
	/// </summary>
	private void CheckExitRecognize() {
		if (stateTimer > recognizeDuration) {
			AlertNearbyAI(false, scanning.GetTarget());
			StartChasing();
		}
	}

	/// <summary>
	/// Either arrival or withdrawDuration ends withdrawing in Defending.
	/// </summary>
	private void CheckExitWithdraw () {
		if (player.HasReachedTrackLocation()) {
			StartDefending();
			return;
		}
		if (stateTimer > withdrawDuration) {
			StartDefending();
		}
	}

	/// <summary>
	/// A target resumes the chase at once. Otherwise, after defendDuration the AI tries to regroup
	/// and else withdraws again, so withdrawing and defending can alternate.
	/// </summary>
	private void CheckExitDefend() {
		if (HasTarget()) {
			AlertNearbyAI(false, scanning.GetTarget());
			StartChasing();
		}else if (stateTimer > defendDuration) {
			if (!TryFleeToFriend()) {
				StartWithdrawing();
			}
		}
	}

	/// <summary>
	/// A reappearing target sends Forgetting back to Recognizing.
	/// </summary>
	private void CheckExitForget () {
		if (HasTarget()) {
			StartRecognizing();
		}else if (stateTimer > forgetDuration) {
			StartExploring();
		}
	}

	/// <summary>
	/// A target always wins. Any idle parameter still set blocks the early exit. Once none is set
	/// and the idle layer sits in movingStateName outside a transition, the AI explores early;
	/// otherwise idleDuration decides.
	/// </summary>
	private void CheckExitIdle() {
		if (HasTarget()) {
			StartRecognizing();
			return;
		}
		bool anyIdlesPlaying = false;
		foreach (var idleTriggerName in idleTriggerNames) {
			if (animator.GetBool(idleTriggerName)) {
				anyIdlesPlaying = true;
			}
		}
		if (exploreAfterIdleAnimation && !anyIdlesPlaying) {
			var nextState = animator.GetCurrentAnimatorStateInfo(idleLayerIndex);
			bool inTransition = animator.IsInTransition(idleLayerIndex);
			bool isMoving = nextState.IsName(movingStateName) && !inTransition;
			if (isMoving) {
				StartExploring();
				return;
			}
		}
		if (stateTimer > idleDuration) {
			StartExploring();
			return;
		}
	}

	/// <summary>
	/// Exploring and Idling alternate until a target shows up.
	/// </summary>
	private void CheckExitExplore() {
		if (HasTarget()) {
			StartRecognizing();
		}else if (stateTimer > exploreDuration) {
			StartIdling();
		}
	}

	/// <summary>
	/// Drops the target first, so the states after Calming start without one.
	/// </summary>
	private void StartCalming () {
		scanning.LoseTarget();
		Become(State.Calming);
	}

	private void StartSuppressing () {
		Become(State.Suppressing);
	}

	private void StartAttacking () {
		voice.TryEmitAttack();
		Become(State.Attacking);
	}

	/// <summary>
	/// Rolls a new chaseDuration on every entry, including the re-chases from CheckExitChase.
	/// </summary>
	private void StartChasing() {
		chaseDuration = Random.Range(chaseDurationRange.x, chaseDurationRange.y);
		Become(State.Chasing);
	}

	private void StartRecognizing() {
		animator.SetTrigger(recognizeTriggerName);
		voice.TryEmitRecognize();
		Become(State.Recognizing);
	}

	private void StartAiming() {
		voice.TryEmitAim();
		Become(State.Aiming);
	}
	
	private void StartTracking() {
		animator.SetTrigger(walkTriggerName);
		trackDuration = Random.Range(trackDurationMin, trackDurationMax);
		Become(State.Tracking);
	}
	
	public void StartAwaiting() {
		Become(State.Awaiting);
	}

	/// <summary>
	/// Fires a throw trigger for each hand that needs room for an item, then walks toward the
	/// corpse.
	/// </summary>
	public void StartInspecting () {
		animator.SetTrigger(walkTriggerName);
		if (characterBody.NeedsRoomForItem(0, true)) {
			animator.SetTrigger(leftThrowTriggerName);
		}
		if (characterBody.NeedsRoomForItem(0, false)) {
			animator.SetTrigger(rightThrowTriggerName);
		}
		Become(State.Inspecting);
	}

	/// <summary>
	/// Stealing has no state of its own; it reuses Evolving with a different trigger.
	/// </summary>
	private void StartStealing () {
		animator.SetTrigger(stealTriggerName);
		Become(State.Evolving);
	}

	private void StartEvolving () {
		animator.SetTrigger(evolveTriggerName);
		Become(State.Evolving);
	}

	private void StartForgetting () {
		animator.SetTrigger(forgetTriggerName);
		Become(State.Forgetting);
	}

	/// <summary>
	/// Stores a fresh random seed in [0, 100] for the animator, plays this instance's fixed idle
	/// trigger and rolls idleDuration.
	/// </summary>
	public void StartIdling() {
		float borderRandom = Random.Range(0f, 100f);
		animator.SetFloat(idleRandomSeedName, borderRandom);
		var idleTriggerName = idleTriggerNames[idleIndex];
		animator.SetTrigger(idleTriggerName);
		idleDuration = Random.Range(idleDurationMin, idleDurationMax);
		voice.TryEmitIdle();
		Become(State.Idling);
	}

	public void StartExploring() {
		pathing.WanderToNewDestination(true);
		animator.SetTrigger(walkTriggerName);
		voice.TryEmitExplore();
		Become(State.Exploring);
	}

	/// <summary>
	/// Passes false to WanderToNewDestination, where StartExploring and Initialize pass true.
	/// </summary>
	private void StartWithdrawing () {
		animator.SetTrigger(walkTriggerName);
		pathing.WanderToNewDestination(false);
		Become(State.Withdrawing);
	}

	private void StartFleeingToDestination (Vector3 destination) {
		StartFleeing(destination, null);
	}

	private void StartFleeingToTarget (Transform target) {
		StartFleeing(target.position, target);
	}

	/// <summary>
	/// Shared by both flee starts. The destination is pathed to once here, and BehaveFlee keeps
	/// following the target's position while the target exists.
	/// </summary>
	private void StartFleeing (Vector3 destination, Transform target) {
		animator.SetTrigger(walkTriggerName);
		pathing.SeekTo(destination, true, true);
		fleeTarget = target;
		fleeDestination = destination;
		fleeingToTarget = fleeTarget != null;
		Become(State.Fleeing);
	}

	private void StartDefending() {
		defendDuration = Random.Range(defendDurationMin, defendDurationMax);
		Become(State.Defending);
	}

	/// <summary>
	/// Uses the action weapon's range at alpha 0.5 with the AI range. With no weapon action the
	/// range is NaN, the comparison is false and the AI never starts aiming.
	/// </summary>
	private bool ShouldStartAttacking() {
		float attackRatio = 0.5f;
		float shootingRange = GetAttackRange(attackRatio, true);
		float distanceToTarget = DistanceToAttackTarget();
		return distanceToTarget <= shootingRange;
	}

	/// <summary>
	/// Stops when there is no action or weapon, when the target is outside aiRangeAllowed, or when
	/// it is beyond the half-alpha range computed without the AI range flag, which can differ from
	/// the range used to start.
	/// </summary>
	public bool ShouldStopAttacking() {
		float attackRatio = 0.5f;
		float shootingRange = GetAttackRange(attackRatio, false);
		float distanceToTarget = DistanceToAttackTarget();
		if (currentAction == ItemAction.None) {
			return true;
		}
		var weapon = GetActionWeapon();
		if (weapon == null) {
			return true;
		}
		if (distanceToTarget < weapon.aiRangeAllowed.x) {
			return true;
		}
		if (distanceToTarget > weapon.aiRangeAllowed.y) {
			return true;
		}

		return distanceToTarget > shootingRange;
	}

	/// <summary>
	/// After the game over, the distance is measured to the user's ragdoll spine instead of the
	/// scanned target.
	/// </summary>
	private float DistanceToAttackTarget () {
		if (gameOver) {
			Vector3 targetPosition = userRagdoll.spine.position;
			return scanning.DistanceToDestination(targetPosition);
		}else{
			return scanning.DistanceToTarget();
		}
	}

	private float GetSuppressDuration () {
		if (currentAction == ItemAction.None) {
			return float.NaN;
		}
		var weapon = GetActionWeapon();
		if (weapon != null) {
			return weapon.aiSuppressDuration;
		}
		return float.NaN;
	}

	private float GetAimDuration () {
		if (currentAction == ItemAction.None) {
			return float.NaN;
		}
		var weapon = GetActionWeapon();
		if (weapon != null) {
			return weapon.aiAimDuration;
		}
		return float.NaN;
	}

	/// <summary>
	/// alpha and useAiRange are forwarded to WeaponItem.WeaponRange; non-weapon items and None give
	/// NaN.
	/// </summary>
	private float GetAttackRange (float alpha, bool useAiRange) {
		if (currentAction == ItemAction.None) {
			return float.NaN;
		}
		var item = GetActionItem();
		if (item is WeaponItem) {
			var weaponItem = (WeaponItem)item;
			bool primaryUse = IsPrimaryUse(currentAction);
			return weaponItem.WeaponRange(primaryUse, alpha, useAiRange);
		}
		return float.NaN;
	}

	/// <summary>
	/// Without an action item the AI is never aggressive, so a lost target leads to withdrawing
	/// instead of tracking.
	/// </summary>
	public bool IsAggressive () {
		var item = GetActionItem();
		if (item == null) { return false; }
		return item.IsAggressive();
	}

	/// <summary>
	/// A pending calm event blocks every alert; otherwise only the six states listed here accept
	/// one.
	/// </summary>
	public bool CanBeAlerted () {
		if (characterAnimation.IsWaitingForCalmEvent()) { return false; }
		if (currentState == State.Exploring) { return true; }
		if (currentState == State.Idling) { return true; }
		if (currentState == State.Tracking) { return true; }
		if (currentState == State.Calming) { return true; }
		if (currentState == State.Defending) { return true; }
		if (currentState == State.Forgetting) { return true; }
		return false;
	}

	public bool CanInvestigate () {
		return CanBeAlerted() && !IsAlert();
	}

	/// <summary>
	/// Every state except Exploring and Idling counts as alert, including Awaiting and the
	/// game-over states.
	/// </summary>
	public bool IsAlert () {
		if (currentState == State.Exploring) { return false; }
		if (currentState == State.Idling) { return false; }
		return true;
	}

	/// <summary>
	/// Returns the point distance units from position toward this AI. Example: position at the
	/// origin, the AI at (4, 0, 0) and a distance of 1 give (1, 0, 0). If the AI stands exactly on
	/// position, normalized gives a zero vector and position itself is returned.
	/// </summary>
	public Vector3 PerimeterPosition(Vector3 position, float distance) {
		var targetPosition = player.transform.position;
		var offset = targetPosition - position;
		var direction = offset.normalized;
		var distancedOffset = direction * distance;
		return position + distancedOffset;
	}

	public Vector3 UserCorpsePosition() {
		return userRagdoll.spine.position;
	}

	/// <summary>
	/// Paths to wherever the cursor currently is; this passes false where fleeing passes true.
	/// </summary>
	private void UpdateAttackPath() {
		var attackPosition = player.cursor.position;
		pathing.UpdatePath(attackPosition, false);
	}

	/// <summary>
	/// Copies a moving flee target's position into fleeDestination each frame, so the last known
	/// position is kept if the target disappears.
	/// </summary>
	private void UpdateFleePath() {
		if (fleeTarget != null) {
			fleeDestination = fleeTarget.position;
		}
		pathing.UpdatePath(fleeDestination, true);
	}

	private void UpdateVictimPath() {
		float distance = CorpseTrackDistance;
		var position = UserCorpsePosition();
		var destination = PerimeterPosition(position, distance);
		pathing.UpdatePath(destination, false);
		pathing.SetCursor(position);
	}

	private void UpdatePathing (float multiplier) {
		pathing.UpdatePathing(multiplier);
	}

	private void UpdatePathing () {
		pathing.UpdatePathing(1f);
	}

	/// <summary>
	/// Reads from the equipment's currently active setup, so results change when the setup
	/// switches.
	/// </summary>
	private HeldItem GetActiveHeldItem (bool primary) {
		return equipment.GetActiveSetup().GetItem(primary);
	}

	private HeldItem GetActionItem () {
		return GetActionItem(currentAction);
	}

	/// <summary>
	/// Both uses of a slot map to the same item; None yields null.
	/// </summary>
	private HeldItem GetActionItem (ItemAction action) {
		switch (action) {
		case ItemAction.PrimaryItemPrimaryUse:
			return GetActiveHeldItem(true);
		case ItemAction.PrimaryItemSecondaryUse:
			return GetActiveHeldItem(true);
		case ItemAction.SecondaryItemPrimaryUse:
			return GetActiveHeldItem(false);
		case ItemAction.SecondaryItemSecondaryUse:
			return GetActiveHeldItem(false);
		case ItemAction.None:
			return null;
		default:
			throw new UnityException("Undefined action item: " + action);
		}
	}

	/// <summary>
	/// Uses the current action's item. For a weapon whose use succeeded, it applies the weapon's
	/// after-use reaction, which may start a flee or a withdrawal. A reloading item then triggers a
	/// new action pick.
	/// </summary>
	private void UseAction() {
		var item = GetActionItem();
		if (item == null) { return; }
		bool primaryUse = IsPrimaryUse(currentAction);

		bool itemUsed = item.TryUseItem(primaryUse);
		// Stops if the player is dead after the use, before any follow-up state change or action
		// re-pick.
		if (player.IsDead()) {
			return;
		}
		var weaponItem = item as WeaponItem;
		if (weaponItem != null) {
			if (itemUsed) {
				var weapon = GetActionWeapon();
				if (weapon != null) {
					var afterUseAction = weapon.aiActionAfterUse;
					if (afterUseAction == Weapon.AiAction.FleeToCover) {
						TryFleeToCover();
					}
					if (afterUseAction == Weapon.AiAction.Withdraw) {
						StartWithdrawing();
					}
					if (afterUseAction == Weapon.AiAction.FleeToFriend) {
						TryFleeToFriend();
					}
				}else{
					Debug.LogError("No weapon for action: " + currentAction, this);
				}
			}
		}
		// A reloading action is replaced by a fresh random pick, which may choose another item or
		// the same one.
		if (item.IsReloading(primaryUse)) {
			SelectItemAction();
		}
	}

	private void CheckWeaponAnticipation (float timeRemaining) {
		/* Don't compare primary/secondary here; could be secondary but primary ir right */
		CheckWeaponAnticipation(timeRemaining, true);
		CheckWeaponAnticipation(timeRemaining, false);
	}

	/// <summary>
	/// Every weapon of the item, for both uses, receives the anticipation check, whether or not it
	/// belongs to the current action.
	/// </summary>
	private void CheckWeaponAnticipation (float timeRemaining, bool primaryItem) {
		var item = GetActiveHeldItem(primaryItem);
		if (item == null) { return; }
		var weaponItem = item as WeaponItem;
		if (weaponItem == null) { return; }
		bool actionItem = IsActionItem(currentAction, primaryItem);
		CheckWeaponAnticipation(actionItem, timeRemaining, weaponItem, true);
		CheckWeaponAnticipation(actionItem, timeRemaining, weaponItem, false);
	}

	private void CheckWeaponAnticipation (bool actionItem, float timeRemaining, WeaponItem weaponItem, bool primaryUse) {
		var weapon = weaponItem.GetWeapon(primaryUse);
		if (weapon == null) { return; }
		weapon.CheckWeaponAnticipation(timeRemaining);
	}

	/// <summary>
	/// Fans out to all four item and use combinations. Only the one matching currentAction can
	/// receive true, and the rest are set to false every frame. Example: with
	/// SecondaryItemPrimaryUse and firing true, only the secondary item's primary-use weapon fires.
	/// </summary>
	private void UpdateWeaponFiring (bool firing) {
		UpdateWeaponFiring(firing, true);
		UpdateWeaponFiring(firing, false);
	}
	
	private void UpdateWeaponFiring (bool firing, bool primaryItem) {
		var item = GetActiveHeldItem(primaryItem);
		if (item == null) { return; }
		var weaponItem = item as WeaponItem;
		if (weaponItem == null) { return; }
		bool actionItem = IsActionItem(currentAction, primaryItem);
		UpdateWeaponFiring(actionItem && firing, weaponItem, true);
		UpdateWeaponFiring(actionItem && firing, weaponItem, false);
	}

	private void UpdateWeaponFiring (bool firing, WeaponItem weaponItem, bool primaryUse) {
		var weapon = weaponItem.GetWeapon(primaryUse);
		if (weapon == null) { return; }
		bool actionUse = IsActionUse(currentAction, primaryUse);
		weapon.SetFiring(actionUse && firing);
	}

	/// <summary>
	/// Every weapon gets the ratio, but only the current action's weapon turns its charging effect
	/// on, and only when the ratio is above zero.
	/// </summary>
	private void UpdateWeaponCharging (float ratio) {
		UpdateWeaponCharging(ratio, true);
		UpdateWeaponCharging(ratio, false);
	}
	
	private void UpdateWeaponCharging (float ratio, bool primaryItem) {
		var item = GetActiveHeldItem(primaryItem);
		if (item == null) { return; }
		var weaponItem = item as WeaponItem;
		if (weaponItem == null) { return; }
		bool actionItem = IsActionItem(currentAction, primaryItem);
		UpdateWeaponCharging(actionItem, ratio, weaponItem, true);
		UpdateWeaponCharging(actionItem, ratio, weaponItem, false);
	}

	private void UpdateWeaponCharging (bool actionItem, float ratio, WeaponItem weaponItem, bool primaryUse) {
		var weapon = weaponItem.GetWeapon(primaryUse);
		if (weapon == null) { return; }
		bool actionUse = IsActionUse(currentAction, primaryUse);
		bool shouldCharge = actionUse && actionItem && ratio > 0f;
		weapon.SetChargingEffectState(shouldCharge);
		weapon.SetChargingEffectRatio(ratio);
	}

	/// <summary>
	/// Being stunned or frozen pauses the charging effect on every weapon of both held items;
	/// otherwise it is unpaused.
	/// </summary>
	private void UpdateWeaponChargingPaused () {
		bool stunned = player.IsStunned();
		bool electrified = player.IsFrozen();
		bool shouldPause = stunned || electrified;
		SetWeaponChargingPaused(shouldPause, true);
		SetWeaponChargingPaused(shouldPause, false);
	}

	private void SetWeaponChargingPaused (bool paused, bool primaryItem) {
		var item = GetActiveHeldItem(primaryItem);
		if (item == null) { return; }
		var weaponItem = item as WeaponItem;
		if (weaponItem == null) { return; }
		SetWeaponChargingPaused(paused, weaponItem, true);
		SetWeaponChargingPaused(paused, weaponItem, false);
	}

	private void SetWeaponChargingPaused (bool paused, WeaponItem weaponItem, bool primaryUse) {
		var weapon = weaponItem.GetWeapon(primaryUse);
		if (weapon == null) { return; }
		weapon.SetChargingEffectPaused(paused);
	}

	public void UpdateAimType() {
		UpdateAimType(false);
	}
	
	/// <summary>
	/// Shields always keep their own aim type. A weapon shows its aim type only while aiming and
	/// while it is the action item; everything else, including empty slots, uses Walk.
	/// </summary>
	public void UpdateAimType(bool aiming) {
		UpdateAimType(aiming, true);
		UpdateAimType(aiming, false);
	}

	private void UpdateAimType (bool aiming, bool primaryItem) {
		var setup = equipment.GetActiveSetup();
		var item = setup.GetItem(primaryItem);
		bool actionItem = IsActionItem(currentAction, primaryItem);
		if (item != null && item.GetAimType() == HeldItem.AimType.Shield) {
			characterAnimation.SetAimType(primaryItem, item.GetAimType());
		}else if (item is WeaponItem && aiming && actionItem) {
			characterAnimation.SetAimType(primaryItem, item.GetAimType());
		}else{
			characterAnimation.SetAimType(primaryItem, HeldItem.AimType.Walk);
		}
	}

	/// <summary>
	/// After the game over, the cursor heads for the user's ragdoll spine instead of the scanned
	/// target.
	/// </summary>
	private void TryMoveCursorToTarget () {
		if (gameOver) {
			Vector3 targetPosition = userRagdoll.spine.position;
			scanning.MoveCursorTowards(targetPosition);
		}else{
			scanning.TryMoveCursorTowardsTarget();
		}
	}

	private void UpdateBodyAiming (bool aiming) {
		UpdateBodyAiming(aiming, true);
		UpdateBodyAiming(aiming, false);
	}

	/// <summary>
	/// Shields always blend to aiming; a weapon blends to aiming only when aiming is requested and
	/// it is the action item.
	/// </summary>
	private void UpdateBodyAiming (bool aiming, bool primaryItem) {
		var setup = equipment.GetActiveSetup();
		var item = setup.GetItem(primaryItem);
		bool actionItem = IsActionItem(currentAction, primaryItem);
		if (item is ShieldItem) {
			characterAnimation.UpdateAimingSmoothlySingle(true, primaryItem);
		}else if (item is WeaponItem && aiming) {
			characterAnimation.UpdateAimingSmoothlySingle(actionItem, primaryItem);
		}else{
			characterAnimation.UpdateAimingSmoothlySingle(false, primaryItem);
		}
	}

	/// <summary>
	/// Rotation is only disallowed in Calming, Suppressing and Attacking, when the action weapon
	/// forbids rotating while aiming. Equipment aim is then reset, while aim type and body aiming
	/// still follow the aiming flag.
	/// </summary>
	private void UpdateAiming (bool aiming) {
		if (useAimingWeight) {
			UpdateBodyAiming(aiming);
		}
		UpdateAimType(aiming);
		bool allowRotation = AllowRotation();
		UpdateEquipmentAiming(aiming && allowRotation);
	}

	private void UpdateEquipmentAiming (bool aiming) {
		UpdateEquipmentAiming(aiming, true);
		UpdateEquipmentAiming(aiming, false);
	}

	/// <summary>
	/// Shields are always fully aimed. The action weapon aims fully when aimOnCooldown is set, and
	/// otherwise by aimDuringCooldown evaluated at its cooldown alpha. Other weapons, and all
	/// weapons on non-aiming frames, have their aim reset.
	/// </summary>
	private void UpdateEquipmentAiming (bool aiming, bool primaryItem) {
		var setup = equipment.GetActiveSetup();
		bool actionItem = IsActionItem(currentAction, primaryItem);
		var item = setup.GetItem(primaryItem);
		var weaponItem = item as WeaponItem;
		if (item is ShieldItem) {
			equipment.SetAiming(1f, primaryItem);
			return;
		}
		if (weaponItem != null && aiming) {
			if (actionItem) {
				if (weaponItem.aimOnCooldown) {
					equipment.SetAiming(1f, primaryItem);
				}else{
					bool primaryUse = IsPrimaryUse(currentAction);
					var weapon = weaponItem.GetWeapon(primaryUse);
					var alpha = weapon.GetCooldownAlpha();
					float aimAlpha = aimDuringCooldown.Evaluate(alpha);
					equipment.SetAiming(aimAlpha, primaryItem);
				}
			}else{
				equipment.ResetAim(primaryItem);
			}
		}else{
			equipment.ResetAim(primaryItem);
		}
	}

	/// <summary>
	/// Shows the alert radius in the scene view.
	/// </summary>
	protected void OnDrawGizmos () {
		Gizmos.color = new Color(1, 1, 0, 0.25f);
		Gizmos.DrawWireSphere(transform.position, alertDistance);
	}

	public bool IsFleeing () {
		return currentState == State.Fleeing;
	}

	private bool ActionAllowsRotation () {
		if (currentAction == ItemAction.None) {
			return true;
		}
		var actionItem = GetActionItem();
		var weaponItem = actionItem as WeaponItem;
		bool primaryUse = IsPrimaryUse(currentAction);
		if (WeaponItemPreventsRotation(weaponItem, primaryUse)) {
			return false;
		}
		return true;
	}

	/// <summary>
	/// A null weapon item never prevents rotation; a weapon item prevents it when its weapon for
	/// that use has aiRotateWhileAiming off.
	/// </summary>
	private bool WeaponItemPreventsRotation (WeaponItem weaponItem, bool primaryUse) {
		if (weaponItem == null) { return false; }
		var weapon = weaponItem.GetWeapon(primaryUse);
		return !weapon.aiRotateWhileAiming;
	}

	/// <summary>
	/// Only the three firing-phase states consult the action weapon; every other state allows
	/// rotation.
	/// </summary>
	public bool AllowRotation () {
		switch (currentState) {
		case State.Calming:
		case State.Suppressing:
		case State.Attacking:
			return ActionAllowsRotation();
		case State.Idling:
		case State.Evolving:
		case State.Forgetting:
		case State.Exploring:
		case State.Recognizing:
		case State.Chasing:
		case State.Tracking:
		case State.Aiming:
		case State.Withdrawing:
		case State.Defending:
		case State.Awaiting:
		case State.Inspecting:
		case State.Fleeing:
			return true;
		}
		Debug.LogError("Undefined for state: " + currentState);
		return true;
	}

	/// <summary>
	/// Uses the cursor position; with no action weapon, the target counts as inside.
	/// </summary>
	public bool IsTargetWithinAreaOfEffect () {
		var targetPosition = player.cursor.position;
		var weapon = GetActionWeapon();
		return !IsTargetOutsideAreaOfEffect(weapon, targetPosition);
	}

	public Weapon GetActionWeapon () {
		return GetActionWeapon(currentAction);
	}

	/// <summary>
	/// Returns null when currentAction is None or when the action's slot is empty or holds a
	/// non-weapon item; otherwise it returns the weapon for the action's use.
	/// </summary>
	public Weapon GetActionWeapon (ItemAction action) {
		if (currentAction == ItemAction.None) { return null; }
		var item = GetActionItem(action);
		if (item == null) { return null; }
		var weaponItem = item as WeaponItem;
		if (weaponItem == null) { return null; }
		bool primaryUse = IsPrimaryUse(action);
		return weaponItem.GetWeapon(primaryUse);
	}

	private bool IsTargetOutsideAreaOfEffect (Weapon weapon, Vector3 position) {
		if (weapon == null) { return false; }
		return weapon.IsOutsideAreaOfEffect(position);
	}

	public bool HasLostTarget () {
		return !HasTarget();
	}

	/// <summary>
	/// Always true after the game over, so target-based exits behave as if the user's ragdoll were
	/// still a target.
	/// </summary>
	public bool HasTarget() {
		if (gameOver) { return true; }
		return scanning.HasTarget();
	}

	/// <summary>
	/// Non-bosses never count as out of range; bosses use the same rules as ShouldStopAttacking.
	/// </summary>
	public bool OutsideBossWeaponRange () {
		if (!player.boss) { return false; }
		return ShouldStopAttacking();
	}
}

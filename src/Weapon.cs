using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

/// <summary>
/// Weapon used by both the user and AI owners. Branches that need input, warning UI or mutations
/// run only when IsUserEquipped(), because those paths cast the owner to UserPlayer.
/// </summary>
public class Weapon : MonoBehaviour
{
    #region Nested Types

    [Serializable]
    public class ChargeCapability : MutationCapability
    {
        [SerializeField]
        public bool resetsWhenFired;

        [SerializeField]
        public bool ignoreCooldown;

        [SerializeField]
        public Attack[] attacks;

        /// <summary>
        /// Divides chargeTimer to give the charge ratio, so 1 second of held trigger at normal
        /// attack speed gives full charge.
        /// </summary>
        [SerializeField]
        public float duration = 1;

        /// <summary>
        /// Charge time after which the weapon fires while the trigger is still held. The infinite
        /// default is never reached, so such a weapon fires only on release.
        /// </summary>
        [SerializeField]
        public float triggerDelay = float.PositiveInfinity;
    }

    [Serializable]
    public class SpinupCapability : MutationCapability
    {
        /// <summary>
        /// Each shot adds cooldownTime / spinUpTime to spinAlpha. A 1 second cooldown with
        /// spinUpTime 3 reaches full spin after three shots.
        /// </summary>
        [SerializeField]
        public float spinUpTime = 3f;

        /// <summary>
        /// Once the hold from the last shot runs out, spinAlpha drops by deltaTime / spinDownTime.
        /// With 1, full spin decays to zero in one second.
        /// </summary>
        [SerializeField]
        public float spinDownTime = 1f;
    }

    [Serializable]
    public class SpecialAttackCapability : MutationCapability
    {
        // Attack fired while this capability is active
        [SerializeField]
        public Attack attack;
    }

    public enum AiAction
    {
        Nothing,
        FleeToCover,
        FleeToFriend,
        Withdraw,
    }

    #endregion

    #region References

    [Header("References")]

    // Ammo required to fire the weapon
    public AmmoContainer ammoContainer;

    // Animator optionally owned by the weapon
    public Animator animator;

    // The name of the trigger parameter in the animator
    public string useTriggerName;

    protected bool primaryHand;
    protected bool primaryUse;
    protected Equipment equipment;
    protected WeaponItem weaponItem;
    protected bool userOwned;

    // Attack performed by the weapon
    public Attack attack;

    // Child game objects that should be active while the weapon can fire
    public GameObject[] activeWhenReady;

    [Header("Sounds")]

    // Sounds emitted when reload starts
    public AudioEmitter startReloadSound;

    // Sounds emitted when reload finishes
    public AudioEmitter finishReloadSound;

    // Sound played when a clip is empty but it's still shooting
    public AudioEmitter outOfAmmoSound;

    // Sound played on starting to fire
    public AudioEmitter firingStartedSound;

    // Sound played on stopping firing
    public AudioEmitter firingStoppedSound;

    // Sound played while the weapon is firing
    public AudioLoop firingLoopSound;

    // Whether the weapon is being animated as firing
    private bool firing;

    // Sound played when a weapon is about to recover
    public AudioEmitter anticipationSound;

    // Duration in advance of recovery that the anticipation sound is played
    public float anticipationDuration;

    // Time remaining until the weapon can fire again
    public WeaponCooldown cooldown;

    // Action the AI takes after using the weapon
    public AiAction aiActionAfterUse;

    #endregion
    #region Capabilities

    [Header("Capabilities")]

    // Visual effect indicating that the weapon is charged
    public ChargeEffect chargeEffectPrefab;

    /// <summary>
    /// Every use is null-checked, so the weapon also works without a charge effect.
    /// </summary>
    private ChargeEffect chargeEffect;

    // Time the weapon trigger has been held
    private float chargeTimer;

    // Capability for holding down the trigger
    [Capability]
    public ChargeCapability charge;

    // Amount of remaining time the weapon will remain spun up
    private float spinLeft;

    // 0 means not spun up, 1 means completely spun up
    private float spinAlpha;

    // Capability for spinning up the weapon before firing
    [Capability]
    public SpinupCapability spin;

    // Capability for performing a different attack when active
    [Capability]
    public SpecialAttackCapability specialAttack;

    #endregion

    #region Behavior

    // Number of times the weapon has been fired -- useful for custom attack
    // patterns
    private int timesFired;

    #endregion

    #region Weapon Settings

    public string displayName;

    [Header("Weapon Settings")]

    // Whether the ammo expires or not, hence the weapon is not carried through
    // to the next run
    public bool expires = true;

    public int ammoPerShot = 1;

    // Warns AI and the user for low-ammo
    public int lowAmmoCount = 3;

    // Seconds between shots
    public float cooldownTime = 1f;

    // Shots per clip (1 for lazers, 5 for sword, 8 for a gun, etc)
    public int clipSize = 1;

    // Shots left in the clip
    private int clipLeft = -1;

    #endregion

    public bool describeCooldown = true;

    #region AI Settings

    [Header("AI Settings")]

    // Seconds the AI will focus its aim prior to firing
    public float aiAimDuration = 0.5f;

    // Seconds the AI will stop shooting so the player has time to escape
    public float aiSuppressDuration = 0.25f;

    // Whether the AI should attempt to rotate while in the direction they want
    // to shoot, resulting in always looking towards the direction they shoot in
    public bool aiRotateWhileAiming = true;

    // Range the weapon will fire within, the AI will try to attack within this
    // range
    [MinMaxSlider(0, 100)]
    public Vector2 aiRangeAllowed = new Vector2(0, 100);

    #endregion

    // Spinup speed up as a fraction of the base cooldown duration
    private float spinMultiplier = 1.5f;

    #region Initialization

    protected void Awake()
    {
        // Fill the ammo container
        if (ammoContainer != null)
        {
            ammoContainer.FillAmmo();
        }

        chargeEffect = Spawner.TrySpawn(chargeEffectPrefab, transform);

        // IsOnCooldown, FireWeapon and UpdateWeapon dereference the cooldown, so one is added when
        // none is assigned.
        if (this.cooldown == null)
        {
            this.cooldown = this.gameObject.AddComponent<WeaponCooldown>();
        }
    }

    // Initializes the weapon.
    public void Initialize(
        Player owner, Equipment equipment, WeaponItem weaponItem, Animator animator, bool primaryHand, bool primaryUse)
    {
        this.weaponItem = weaponItem;
        this.equipment = equipment;

        this.userOwned = equipment.userOwned;
        this.primaryHand = primaryHand;
        this.primaryUse = primaryUse;

        if (this.attack != null)
        {
            this.attack.Initialize(owner, equipment, this, primaryHand);
        }
        else
        {
            Debug.LogError("No attack defined for " + weaponItem + "->" + this, this);
        }

        if (this.specialAttack.attack != null)
        {
            this.specialAttack.attack.Initialize(owner, equipment, this, primaryHand);
        }

        foreach (Attack attack in this.charge.attacks)
        {
            attack.Initialize(owner, equipment, this, primaryHand);
        }

        // Fills the clip only on first use.
        if (this.clipLeft == -1)
        {
            this.clipLeft = this.clipSize;
        }

        this.SetChargingEffectState(false);
        this.SetChargingEffectPaused(false);
    }

    // Gets the weapon ready to be placed on the ground as loot when dropped
    public virtual void Cleanup()
    {
        StopAllCoroutines();
        CancelInvoke();
        ResetCharge();
        SetFiring(false);
    }

    // Whether the weapon is owned by the user
    public bool IsUserEquipped()
    {
        return userOwned;
    }

    // Detaches the weapon from its owner and cleans up its attacks
    public void Retire()
    {
        // After this, TriggerUse logs a warning and fires nothing, and UsesAmmo falls through to
        // the container checks.
        equipment = null;

        if (this.attack != null)
        {
            this.attack.Cleanup();
        }

        if (this.specialAttack.attack != null)
        {
            this.specialAttack.attack.Cleanup();
        }

        foreach (Attack attack in this.charge.attacks)
        {
            attack.Cleanup();
        }
    }

    #endregion
    #region Ai

    // Estimates how long it will take for the weapon to reach the cursor
    public float TimeToReachCursor(float alpha)
    {
        // Prefers the special attack when its capability is ready, matching the attack TriggerUse
        // fires first.
        if (this.specialAttack.IsCapabilityReady(equipment.GetOwner()))
        {
            return this.specialAttack.attack.TravelTime(alpha);
        }

        return this.attack.TravelTime(alpha);
    }

    // Estimates the range of the weapon as a distance from the owner
    public float WeaponRange(float alpha, bool useAiRange)
    {
        if (this.specialAttack.IsCapabilityReady(equipment.GetOwner()))
        {
            return this.specialAttack.attack.AttackRange(alpha, useAiRange);
        }

        return this.attack.AttackRange(alpha, useAiRange);
    }

    public bool IsOutsideAreaOfEffect(Vector3 position)
    {
        if (this.specialAttack.IsCapabilityReady(equipment.GetOwner()))
        {
            return this.specialAttack.attack.IsOutsideAreaOfEffect(position);
        }

        return this.attack.IsOutsideAreaOfEffect(position);
    }

    // Estimates the range of the weapon as a distance from the owner
    public float AverageWeaponRange(bool useAiRange)
    {
        // Uses the midpoint of the range curve.
        return WeaponRange(0.5f, useAiRange);
    }

    public float AiPriority()
    {
        return this.attack.AiPriority();
    }

    public bool TryReload()
    {
        if (CanReload())
        {
            // An empty clip with reload possible makes IsReloading true, so StepReloading starts
            // counting down from reloadTime.
            clipLeft = 0;
            reloadLeft = reloadTime;

            if (IsUserEquipped())
            {
                ShowReloadWarningRemaining();
            }

            return true;
        }

        return false;
    }

    #endregion

    #region Firing

    /// <summary>
    /// AI weapons never wait. A charging user weapon waits while held until triggerDelay is
    /// reached, then fires while still held. Released with no charge, it waits. Released with some
    /// charge, it fires.
    /// </summary>
    private bool IsWaitingForInput(bool canCharge, bool charging, float chargeAlpha)
    {
        // This only matters for the player right now
        if (!IsUserEquipped())
        {
            return false;
        }

        if (canCharge)
        {
            bool charged = this.chargeTimer >= charge.triggerDelay;

            if (charging && charged)
            {
                return false;
            }
            else if (charging || chargeAlpha <= 0f)
            {
                return true;
            }
        }
        else if (!GetInputStatus())
        {
            return true;
        }

        return false;
    }

    private void ShowReloadWarningRemaining()
    {
        this.warningUI.ShowReloading(reloadLeft);
    }

    private void ShowReloadWarningInstant()
    {
        this.warningUI.ShowReloading(0);
    }

    /// <summary>
    /// The cast only holds for user owners, so callers reach this only when IsUserEquipped.
    /// </summary>
    private WarningUI warningUI
    {
        get
        {
            Player owner = this.equipment.GetOwner();
            UserPlayer user = (UserPlayer)owner;
            return IngameUI.current.GetWarningUI(user);
        }
    }

    private void ShowReloadWarning()
    {
        ShowReloadWarningInstant();
    }

    private void ShowExpiredWarning()
    {
        this.warningUI.ShowExpired(0.5f);

        if (outOfAmmoSound != null)
        {
            outOfAmmoSound.Emit();
        }
    }

    private void ShowOutOfAmmoWarning()
    {
        this.warningUI.ShowOutOfAmmo(0.5f);

        if (outOfAmmoSound != null)
        {
            outOfAmmoSound.Emit();
        }
    }

    private void ShowLowAmmoWarning()
    {
        this.warningUI.ShowLowAmmo(0.5f);
    }

    public virtual void Toggle(bool on)
    {
        // Turning the weapon on needs no work; turning it off drops pending invokes, charge and
        // firing sounds.
        if (!on)
        {
            CancelInvoke();
            ResetCharge();
            SetFiring(false);
        }
    }

    // Whether the weapon is in a state where it can even attempt to be fired
    protected bool CheckCanFire(bool warn, bool ignoreCooldown = false)
    {
        // Cooldown is checked first and never warns. Reloading is checked before ammo, so a reload
        // shows the reload warning rather than out-of-ammo.
        if (IsOnCooldown() && !ignoreCooldown)
        {
            return false;
        }

        if (CheckReloading(warn))
        {
            return false;
        }

        if (CheckOutOfAmmo(warn))
        {
            return false;
        }

        if (CheckExpired(warn))
        {
            return false;
        }

        return true;
    }

    protected bool IsOnCooldown()
    {
        return ! this.cooldown.IsEmpty();
    }

    public void SetFiring(bool firing)
    {
        // The loop sound is synced on every call. Start and stop sounds play only when the state
        // changes.
        SetFireringLoopPlaying(firing);

        if (this.firing == firing)
        {
            return;
        }

        var emitter = firing ? this.firingStartedSound : this.firingStoppedSound;

        if (emitter != null)
        {
            emitter.Emit();
        }

        this.firing = firing;
    }

    private void SetFireringLoopPlaying(bool playing)
    {
        if (firingLoopSound == null)
        {
            return;
        }

        if (firingLoopSound.AudioSource().isPlaying == playing)
        {
            return;
        }

        if (playing)
        {
            firingLoopSound.AudioSource().Play();
        }
        else
        {
            firingLoopSound.AudioSource().Stop();
        }
    }

    // Tries to have the weapon continue to fire
    public bool CheckFiring(bool canCharge, bool charging, float chargeAlpha)
    {
        if (this.IsWaitingForInput(canCharge, charging, chargeAlpha))
        {
            return false;
        }

        if (! attack.CanAttack())
        {
            return false;
        }

        if (! CheckCanFire(IsUserEquipped()))
        {
            return false;
        }

        return true;
    }

    // Tries to have the weapon start firing
    public bool CheckWeaponFire()
    {
        // Both values are read before FireWeapon spins up, so this shot's cooldown uses the spin
        // level from before it.
        var attackSpeed = AttackSpeedMultiplier();
        var cooldownDuration = this.AdjustedCooldownDuration();

        bool canCharge = charge.HasCapability(equipment.GetOwner());
        bool charging = canCharge ? IsCharging() : false;

        // Charge keeps being charged while the button is held down, regardless
        // of being on cooldown
        if (canCharge && charging)
        {
            IncreaseCharge(attackSpeed);
        }

        // Charge alpha is computed whether the weapon can fire or not
        float chargeAlpha = ComputeChargeAlpha();

        // chargeAlpha was computed above, so the shot fired on release still uses the charge held
        // before this reset.
        if (canCharge && ! charging)
        {
            ResetCharge();
        }

        // Cannot try to fire while on cooldown
        if (IsOnCooldown())
        {
            return false;
        }

        bool fire = CheckFiring(canCharge, charging, chargeAlpha);

        // Not reached while on cooldown, so the firing state and loop sound keep their last value
        // during cooldown.
        SetFiring(fire);

        if (fire)
        {
            FireWeapon(cooldownDuration, canCharge, chargeAlpha);
        }

        return fire;
    }

    protected void FireWeapon(float duration, bool canCharge, float chargeAlpha)
    {
        this.timesFired += 1;

        if (this.animator != null && !string.IsNullOrEmpty(useTriggerName))
        {
            this.animator.SetTrigger(useTriggerName);
        }

        TrySpinUp();

        TriggerUse(duration, chargeAlpha);

        if (canCharge && charge.resetsWhenFired)
        {
            ResetCharge();
        }

        if (UsesAmmo())
        {
            SpendAmmo();
        }

        if (UsesClip())
        {
            SpendClip();
        }

        // Every shot restarts the reload timer, so a reload triggered by this shot runs the full
        // reloadTime.
        this.reloadLeft = this.reloadTime;

        // Adds to whatever is left, which can be slightly negative for one frame, as in
        // WeaponCooldown.
        cooldown.AddTime(duration);
        // Spin holds at its level for two cooldowns after the last shot before it starts decaying.
        this.spinLeft = 2 * duration;

        if (IsReloading())
        {
            TryEmit(startReloadSound);
        }

        // Low ammo is checked only when not out of ammo, so at most one warning shows per shot.
        if (!CheckOutOfAmmo(IsUserEquipped()))
        {
            CheckLowAmmo();
        }

        if (equipment != null && equipment.GetOwner() != null)
        {
            equipment.GetOwner().OnFiredWeapon(this);
        }
    }

    public void CheckWeaponAnticipation(float timeRemaining)
    {
        if (anticipationSound == null)
        {
            return;
        }

        // Approximates last frame's remaining time. With anticipationDuration 0.3, remaining 0.29
        // and deltaTime 0.016, previous is 0.306 and the sound plays. On the next frame previous
        // is about 0.29, so it does not play again.
        float previous = timeRemaining + Time.deltaTime;
        bool passedDuration = previous > anticipationDuration;
        bool shouldEmitSound = timeRemaining < anticipationDuration;

        if (passedDuration && shouldEmitSound)
        {
            anticipationSound.Emit();
        }
    }

    #endregion

    #region Charging

    public void ResetCharge()
    {
        this.SetChargingEffectState(false);
        this.SetChargingEffectPaused(false);

        SetChargingEffectRatio(0);

        this.chargeTimer = 0;
    }

    public void SetChargingEffectRatio(float ratio)
    {
        if (this.chargeEffect != null)
        {
            this.chargeEffect.SetChargeRatio(ratio);
        }
    }

    public void SetChargingEffectState(bool charging)
    {
        if (this.chargeEffect != null)
        {
            this.chargeEffect.SetState(charging);
        }
    }

    public void SetChargingEffectPaused(bool paused)
    {
        if (this.chargeEffect != null)
        {
            this.chargeEffect.SetPaused(paused);
        }
    }

    private bool IsCharging()
    {
        // Don't use the trigger for AI owned weapons, wait for them to attack
        if (!userOwned)
        {
            return false;
        }

        bool currentlyDown = GetInputStatus();
        // ignoreCooldown lets the charge build during cooldown. No warnings are shown while only
        // charging.
        bool canFire = this.CheckCanFire(false, charge.ignoreCooldown);

        return canFire && currentlyDown;
    }

    public bool GetInputStatus()
    {
        var weaponItem = this.GetWeaponItem();

        bool hasPrimary = weaponItem.weaponPrimary != null;
        bool hasSecondary = weaponItem.weaponSecondary != null;
        bool oneHand = !hasPrimary || !hasSecondary;
        bool fallback = weaponItem.fallbackWeapon == this;

        var owner = this.equipment.GetOwner();
        var user = (UserPlayer)owner;
        var inputController = user.inputController;

        // A two-handed weapon in a single or fallback slot accepts either attack button.
        if (fallback || oneHand)
        {
            if (weaponItem.twoHanded)
            {
                return inputController.GetInputHeld(InputType.AttackPrimary)
                    || inputController.GetInputHeld(InputType.AttackSecondary);
            }
        }

        var inputType = primaryUse ? InputType.AttackPrimary : InputType.AttackSecondary;
        return inputController.GetInputHeld(inputType);
    }

    private void IncreaseCharge(float attackSpeed)
    {
        this.SetChargingEffectState(true);
        this.SetChargingEffectPaused(false);

        // Attack speed scales charge rate. With FastAttacks alone (1.25x), a 1 second duration
        // fills in 0.8 seconds.
        this.chargeTimer += Time.deltaTime * attackSpeed;

        // Not clamped, so the effect receives ratios above 1 when held past duration.
        float chargeRatio = this.chargeTimer / charge.duration;
        SetChargingEffectRatio(chargeRatio);
    }

    private float ComputeChargeAlpha()
    {
        if (!charge.supported)
        {
            // NaN marks "no charge". TriggerUse reads chargeAlpha only when charge.supported.
            return float.NaN;
        }

        float fraction = this.chargeTimer / charge.duration;
        float clamped = Mathf.Clamp01(fraction);
        return clamped;
    }

    #endregion
    #region Spinup

    private void TrySpinUp()
    {
        if (!spin.TryUseCapability(equipment.GetOwner()))
        {
            return;
        }

        // Uses the base cooldownTime, not the spin-adjusted one, so the number of shots to full
        // spin stays fixed.
        this.spinAlpha += this.cooldownTime / this.spin.spinUpTime;
        this.spinAlpha = Mathf.Clamp01(this.spinAlpha);
    }

    #endregion

    #region Warnings

    // Checks for low ammo conditions
    protected bool CheckLowAmmo()
    {
        // Warn ?
        if (this.GetShotsLeft() < lowAmmoCount)
        {
            if (this.IsUserEquipped())
            {
                ShowLowAmmoWarning();
            }

            return true;
        }

        // Don't warn
        return false;
    }

    // Checks for expired weapon conditions
    protected bool CheckExpired(bool warn)
    {
        var weaponItem = GetWeaponItem();

        // Without a weapon item the weapon never counts as expired.
        if (weaponItem ==  null)
        {
            return false;
        }

        // With expires false, an expired item still fires.
        if (weaponItem.IsExpired() && expires)
        {
            if (warn && this.IsUserEquipped())
            {
                ShowExpiredWarning();
            }

            return true;
        }

        return false;
    }

    // Checks for empty ammo conditions
    protected bool CheckOutOfAmmo(bool warn)
    {
        if (this.UsesAmmo() && this.GetShotsLeft() <= 0)
        {
            if (warn)
            {
                ShowOutOfAmmoWarning();
            }

            return true;
        }

        return false;
    }

    public bool IsOutOfAmmo()
    {
        return this.CheckOutOfAmmo(false);
    }

    // Checks for reloading condition
    protected bool CheckReloading(bool warn)
    {
        if (IsReloading())
        {
            if (warn)
            {
                ShowReloadWarning();
            }

            return true;
        }

        return false;
    }

    protected void TryEmit(AudioEmitter emitter)
    {
        if (emitter != null)
        {
            emitter.Emit();
        }
    }

    #endregion

    #region Attack

    private void SpendClip()
    {
        this.clipLeft -= 1;
    }

    private void SpendAmmo()
    {
        // While cheating, no ammo is consumed.
        if (PlaySession.current.cheating.ammoCheating)
        {
            return;
        }

        this.ammoContainer.Use(ammoPerShot);
    }

    public void TriggerUse(float duration, float chargeAlpha)
    {
        if (this.equipment == null)
        {
            Debug.LogWarning("Owner not existing", this);
            return;
        }

        PlaySession.current.OnUsedWeapon(this);

        var attackSpeed = this.AttackSpeedMultiplier();

        // The special attack takes precedence over any charge stage.
        if (specialAttack.TryUseCapability(equipment.GetOwner()))
        {
            this.specialAttack.attack.FireAttack(duration, attackSpeed);
        }
        else if (charge.supported)
        {
            // Include one more stage for the default attack, e.g. no effects
            // from holding the trigger
            int totalStages = this.charge.attacks.Length + 1;

            // Convert the alpha (ratio) to which stage should be fired
            int maxStageIndex = totalStages - 1;
            // Example with two charge attacks: alpha 0.2 gives stage 0 (base), 0.5 gives 1, 0.8
            // gives 2. RoundToInt rounds halves to even, so alpha 0.25 (0.5) gives 0. Because
            // alpha is clamped to 0..1, index stays within charge.attacks.
            int stage = Mathf.RoundToInt(chargeAlpha * maxStageIndex);

            // Attack 0 is the base attack
            if (stage <= 0)
            {
                this.attack.FireAttack(duration, attackSpeed);
            }
            // Attack 1+ are the charging attacks
            else
            {
                // Offset by one for the base attack
                int index = stage - 1;
                Attack currentAttack = charge.attacks[index];

                currentAttack.FireAttack(duration, attackSpeed);
            }
        }
        else
        {
            this.attack.FireAttack(duration, attackSpeed);
        }
    }

    public void UpdateWeapon()
    {
        // Reloading is stepped before the readiness check below, so activeWhenReady reflects a
        // reload that finished this frame.
        StepSpin();
        StepReloading();
        this.UpdateAttacks();

        if (IsUserEquipped())
        {
            var remaining = cooldown.GetTimeRemaining();
            CheckWeaponAnticipation(remaining);
        }

        bool ready = CheckCanFire(false);

        foreach (var viewObject in this.activeWhenReady)
        {
            viewObject.gameObject.SetActive(ready);
        }
    }

    // Update all attacks owned by the weapon
    protected void UpdateAttacks()
    {
        if (this.attack != null)
        {
            this.attack.UpdateAttack();
        }

        if (this.specialAttack.attack != null)
        {
            this.specialAttack.attack.UpdateAttack();
        }

        foreach (Attack attack in this.charge.attacks)
        {
            attack.UpdateAttack();
        }
    }

    #endregion

    #region Cooldowns

    private float AttackSpeedMultiplier()
    {
        // Full spin with FastAttacks gives 1.5 * 1.25 = 1.875x, turning a 1 second cooldown into
        // about 0.53 seconds.
        float multiplier = Mathf.Lerp(1f, this.spinMultiplier, this.spinAlpha);

        // Account for player-only modifiers
        if (userOwned)
        {
            var owner = equipment.GetOwner();
            var player = owner as UserPlayer;
            var mutations = player.mutations;

            if (mutations.HasMutation(MutationType.FastAttacks))
            {
                multiplier *= 1.25f;
            }
        }

        return multiplier;
    }

    public float GetCooldownRemaining()
    {
        return this.cooldown.GetTimeRemaining();
    }

    public float AdjustedCooldownDuration()
    {
        var multiplier = this.AttackSpeedMultiplier();
        return this.cooldownTime / multiplier;
    }

    public float GetCooldownAlpha()
    {
        float left = this.GetCooldownRemaining();
        float duration = this.AdjustedCooldownDuration();

        // Equals 1 right after firing and 0 when ready. The clamp covers a multiplier that changed
        // since the cooldown was added.
        float alpha = left / duration;
        return Mathf.Clamp01(alpha);
    }

    #endregion

    #region Ammo

    // Amount of time left on the reload
    private float reloadLeft;

    // Seconds to reload the weapon
    public float reloadTime;

    // Ratio of reloading completed
    public float GetReloadRatio()
    {
        // Equals 1 at the start of a reload and 0 when reloadLeft reaches zero. It is clamped, and
        // equals 0 when reloadTime is 0.
        return Mathf.InverseLerp(0, this.reloadTime, this.reloadLeft);
    }

    public float GetClipRatio()
    {
        if (!UsesClip())
        {
            return 0;
        }

        return Mathf.InverseLerp(0, this.clipSize, this.GetClipLeft());
    }

    public bool UsesClip()
    {
        return false;
    }

    private void StepSpin()
    {
        // Spin decays only after spinLeft runs out; until then the current level is held.
        if (this.spinLeft <= 0f)
        {
            if (this.spinAlpha > 0f)
            {
                this.spinAlpha -= Time.deltaTime / this.spin.spinDownTime;
                this.spinAlpha = Mathf.Clamp01(this.spinAlpha);
            }
        }
        else
        {
            this.spinLeft -= Time.deltaTime;
        }
    }

    // Updates the state of reloading
    private void StepReloading()
    {
        if (!IsReloading())
        {
            return;
        }

        var attackSpeed = this.AttackSpeedMultiplier();
        float deltaReload = Time.deltaTime * attackSpeed;

        this.reloadLeft -= deltaReload;

        if (this.reloadLeft <= 0f)
        {
            // Unlimited clip with ammo (e.g. no cap on clip)
            if (this.UsesAmmo())
            {
                int shotsLeft = GetShotsLeft();
                // The refilled clip never holds more shots than the ammo allows.
                this.clipLeft = Mathf.Min(this.clipSize, shotsLeft);
            }
            // Unlimited clip and ammo (e.g. normal reload)
            else
            {
                this.clipLeft = this.clipSize;
            }
        }

        // Reached only when a reload was running at the start of this step, so the sound plays
        // once, on the frame the clip refills.
        if (!this.IsReloading())
        {
            TryEmit(this.finishReloadSound);
        }
    }

    // Whether the weapon is currently reloading
    public bool IsReloading()
    {
        if (!UsesClip())
        {
            return false;
        }

        bool clipEmpty = this.clipLeft == 0;
        // An empty clip with no ammo to reload is not reloading; out-of-ammo handles that case.
        return clipEmpty && CanReload();
    }

    // Shots left in the clip
    public int GetClipLeft()
    {
        if (!UsesAmmo())
        {
            return this.clipLeft;
        }

        // Can never exceed ammo count
        int shotsLeft = this.GetShotsLeft();
        return Mathf.Min(this.clipLeft, shotsLeft);
    }

    // Gets the number of shots left with the given ammo count
    public int GetShotsLeft()
    {
        if (!UsesAmmo())
        {
            // MaxValue means unlimited, so low-ammo and out-of-ammo checks never trigger.
            return int.MaxValue;
        }

        int ammoLeft = this.GetAmmoLeft();
        // Integer division: 7 ammo at 2 per shot gives 3 shots. ammoPerShot must be positive.
        return ammoLeft / ammoPerShot;
    }

    private bool CanReload()
    {
        if (!UsesClip())
        {
            return false;
        }

        if (this.clipLeft == clipSize)
        {
            return false;
        }

        if (!UsesAmmo())
        {
            return true;
        }

        return GetShotsLeft() > 0;
    }

    // Gets the amount of ammo left for the weapon
    public int GetAmmoLeft()
    {
        if (PlaySession.current.cheating.ammoCheating)
        {
            // A fixed count while cheating, so the weapon never runs out.
            return 1337;
        }

        return this.ammoContainer.GetCount();
    }

    #endregion

    #region Save State

    /// <summary>
    /// Only ammo is persisted. Clip, cooldown, charge and spin start fresh after a load.
    /// </summary>
    public void WriteWeaponState(Stream stream)
    {
        if (this.ammoContainer != null)
        {
            this.ammoContainer.WriteAmmoState(stream);
        }
    }

    public void ReadWeaponState(Stream stream)
    {
        if (this.ammoContainer != null)
        {
            this.ammoContainer.ReadAmmoState(stream);
        }
    }

    #endregion

    #region Description

    public void BuildWeaponDescription(List<System.Object> description)
    {
        if (this.describeCooldown)
        {
            var cooldownProperty = new ItemDescriptionProperty("Cooldown", this.cooldownTime + "s");
            description.Add(cooldownProperty);
        }

        this.attack.BuildAttackDescription(description, this);
    }

    public bool UsesAmmo()
    {
        // Weapons held by non-user owners never use ammo. A weapon without equipment is judged by
        // its container alone.
        if (equipment != null)
        {
            if (!IsUserEquipped())
            {
                return false;
            }
        }

        if (this.ammoContainer == null)
        {
            return false;
        }

        if (this.ammoContainer.ammoType == AmmoType.None)
        {
            return false;
        }

        return true;
    }

    public Equipment GetEquipment()
    {
        return this.equipment;
    }

    public WeaponItem GetWeaponItem()
    {
        return this.weaponItem;
    }

    #endregion
}

/// <summary>
/// Counts down by deltaTime each update and snaps to 0 only on the update after it goes
/// non-positive. Remaining 0.01 with deltaTime 0.016 leaves -0.006 for one frame; IsEmpty is
/// already true then.
/// </summary>
public class WeaponCooldown : MonoBehaviour
{
    private float timeRemaining = 0;

    public void AddTime(float time)
    {
        this.timeRemaining += time;
    }

    public bool IsEmpty()
    {
        return this.timeRemaining <= 0;
    }

    public void UpdateCooldown()
    {
        if (this.timeRemaining <= 0)
        {
            this.timeRemaining = 0;
        }
        else
        {
            this.timeRemaining -= Time.deltaTime;
        }
    }

    public float GetTimeRemaining()
    {
        return this.timeRemaining;
    }
}

[Serializable]
public class WeightedReference<T> : WeightedSelection.Weighted where T : MonoBehaviour
{
    public T reference;
    /// <summary>
    /// Relative chance of being picked. 1 weights every entry equally by default.
    /// </summary>
    public float weight = 1;

    float WeightedSelection.Weighted.GetSelectionWeight()
    {
        return this.weight;
    }
}

/*
 * Drives the character's Animator for two arms. Awake resolves the arm layer indices and builds
 * lookup tables that turn aim and attack types into Animator parameter names, each a prefix plus a
 * left or right suffix. The public calls then write those parameters. SetAimType writes a one-hot
 * set of aim bools, TriggerAttack fires a trigger and scales the attack and reload speed floats to
 * fit a requested duration, and the UpdateAiming calls blend the arm layer weights over time.
 * Everywhere, "primary" selects the Left names and layer and "secondary" the Right ones. Melee
 * impact callbacks are queued per arm and run once when the matching OnMeleeImpact method is
 * called.
 */
using UnityEngine;

using System.Collections.Generic;

using UnityEngine.Events;

public class CharacterAnimation : MonoBehaviour {

    /// <summary>
    /// When false, the "Arm Both" layer is never looked up, its index stays -1, and
    /// UpdateAimingSmoothlyBoth logs an error and returns.
    /// </summary>
    public bool armLayerBothSupported;
    /// <summary>
    /// Current weight of each arm layer, between 0 and 1. The UpdateAiming methods advance it with
    /// MoveTowards, and ResetAimingInstantly sets it back to 0.
    /// </summary>
    private float aimingAlphaPrimary;
    private float aimingAlphaSecondary;
    private float aimingAlphaBoth;

    public Aim[] aims;
    /// <summary>
    /// aimMap holds every configured aim, including unsupported ones, so that fallbacks can be
    /// found. The two name tables hold only supported aims.
    /// </summary>
    private Dictionary<HeldItem.AimType, Aim> aimMap;
    private Dictionary<HeldItem.AimType, string> aimTypeNamesPrimary;
    private Dictionary<HeldItem.AimType, string> aimTypeNamesSecondary;

    public string triggerNameSuffixLeft = "Left";
    public string triggerNameSuffixRight = "Right";

    public string armLayerNameLeft = "Arm Left";
    public string armLayerNameRight = "Arm Right";
    public string armLayerNameBoth = "Arm Both";
    /// <summary>
    /// These stay -1 until Awake resolves them. GetLayerIndex also returns -1 for an unknown layer
    /// name.
    /// </summary>
    private int armLayerIndexLeft = -1;
    private int armLayerIndexRight = -1;
    private int armLayerIndexBoth = -1;

    /// <summary>
    /// Seconds for a full 0-to-1 layer blend. Each frame the weight moves by deltaTime /
    /// aimDuration, so at 60 fps with 0.3 s that is about 0.056 per frame, or 18 frames in all.
    /// </summary>
    public float aimDuration = 0.3f;

    public string attackSpeedLeft = "Attack Speed Left";
    public string attackSpeedRight = "Attack Speed Right";

    public string reloadSpeedLeft = "Reload Speed Left";
    public string reloadSpeedRight = "Reload Speed Right";

    /// <summary>
    /// Appended to an aim prefix to form the Animator bool name. A prefix "Pistol" gives
    /// "PistolLeft" for the primary arm and "PistolRight" for the secondary arm.
    /// </summary>
    public string aimTypeSuffixPrimary = "Left";
    public string aimTypeSuffixSecondary = "Right";

    private List<string> supportedAimNames = new List<string>();

    private Dictionary<AttackAnimationType, AttackAnimation> supportedAttacksLeft;
    private Dictionary<AttackAnimationType, AttackAnimation> supportedAttacksRight;

    public delegate void AnimationAction();
    /// <summary>
    /// Actions waiting for the next impact on each arm. Each action runs once and is then dropped.
    /// </summary>
    public List<AnimationAction> onMeleeImpactPrimary = new List<AnimationAction>();
    public List<AnimationAction> onMeleeImpactSecondary = new List<AnimationAction>();

    public Animator animator;
    public Equipment equipment;

    private HeldItem.AimType aimTypePrimary = HeldItem.AimType.Walk;
    private HeldItem.AimType aimTypeSecondary = HeldItem.AimType.Walk;

    /// <summary>
    /// Minimum number of seconds between two damage reaction triggers.
    /// </summary>
    public float triggerDamageDelay = 0.1f;

    public AttackAnimation[] attackAnimations;
    /// <summary>
    /// Keyed by attack type and built from every entry, supported or not, so that TriggerAttack can
    /// resolve a fallback.
    /// </summary>
    private Dictionary<AttackAnimationType, AttackAnimation> attackMap;

    private bool waitingForCalmEvent;

    /// <summary>
    /// Update counts this down every frame and it can go below zero. A damage trigger is allowed
    /// only once it is at or below zero.
    /// </summary>
    private float triggerDamageCooldown;

    public void SetWaitingForCalmEvent(bool waiting)
    {
        waitingForCalmEvent = waiting;
    }
    public void OnCalmedDown() {
        waitingForCalmEvent = false;
    }
    public bool IsWaitingForCalmEvent() {
        return waitingForCalmEvent;
    }

    /// <summary>
    /// Queues the action for the next impact on that arm. Adding the same action twice makes it run
    /// twice.
    /// </summary>
    public void ScheduleMeleeImpact(AnimationAction action, bool primary) {
        if (primary) {
            onMeleeImpactPrimary.Add(action);
        } else {
            onMeleeImpactSecondary.Add(action);
        }
    }

    /// <summary>
    /// Drops the pending actions without running them.
    /// </summary>
    public void ClearScheduledMeleeImpacts(bool primary) {
        if (primary) {

            onMeleeImpactPrimary.Clear();
        } else {
            onMeleeImpactSecondary.Clear();
        }
    }

    public void OnMeleeImpactPrimary() {
        // The list is swapped out before it is run, so actions scheduled while the loop runs land
        // in the new list and wait for the next impact. Changing the list being enumerated would
        // throw instead.
        List<AnimationAction> actions = onMeleeImpactPrimary;
        onMeleeImpactPrimary = new List<AnimationAction>();
        foreach (AnimationAction action in actions) {
            action();
        }
    }

    public void OnMeleeImpactSecondary() {
        List<AnimationAction> actions = onMeleeImpactSecondary;
        onMeleeImpactSecondary = new List<AnimationAction>();
        foreach (AnimationAction action in actions) {
            action();
        }
    }

    public string GetAttackNameLeft(AttackAnimation animation) {
        // Trigger names are built by concatenation, for example "Swing" + "Left" gives
        // "SwingLeft". UpdateAttackAnimationSupport checks these names against the Animator, and
        // TriggerAttack fires them.
        return animation.triggerNamePrefix + triggerNameSuffixLeft;
    }

    public string GetAttackNameRight(AttackAnimation animation) {
        return animation.triggerNamePrefix + triggerNameSuffixRight;
    }

    /// <summary>
    /// The order matters here: layer indices first, then both lookup tables, then the aim bools,
    /// because SetAimType reads aimMap and the name tables.
    /// </summary>
    protected void Awake () {


        armLayerIndexLeft = animator.GetLayerIndex(armLayerNameLeft);
        // A missing layer is only logged. The index stays -1 and is still passed to SetLayerWeight
        // later.
        if (armLayerIndexLeft <= -1) {
            Debug.LogError("Unknown layer: " + armLayerNameLeft, animator);
        }
        armLayerIndexRight = animator.GetLayerIndex(armLayerNameRight);
        if (armLayerIndexRight <= -1) {
            Debug.LogError("Unknown layer: " + armLayerNameRight, animator);
        }
        if (armLayerBothSupported) {
            armLayerIndexBoth = animator.GetLayerIndex(armLayerNameBoth);
            if (armLayerIndexBoth <= -1) {
                Debug.LogError("Unknown layer: " + armLayerNameBoth, animator);
            }
        }

        UpdateAimAnimationSupport();
        UpdateAttackAnimationSupport();

        // force makes the bools get written even though the stored aim type already equals the
        // value passed in.
        SetAimType(true, aimTypePrimary, true);
        SetAimType(false, aimTypePrimary, true);
    }

    private void UpdateAimAnimationSupport() {

        aimMap = new Dictionary<HeldItem.AimType, Aim>();

        foreach (Aim aim in aims) {
            // Dictionary.Add throws on a second aim with the same aimType, which stops the rest of
            // Awake.
            aimMap.Add(aim.aimType, aim);
        }

        aimTypeNamesPrimary = new Dictionary<HeldItem.AimType, string>();
        aimTypeNamesSecondary = new Dictionary<HeldItem.AimType, string>();

        // Only supported aims get bool names, so the private SetAimType touches only their
        // parameters.
        foreach (Aim aim in aims) {
            if (!aim.supported) {
                continue;
            }
            aimTypeNamesPrimary.Add(aim.aimType, aim.prefix + aimTypeSuffixPrimary);
            aimTypeNamesSecondary.Add(aim.aimType, aim.prefix + aimTypeSuffixSecondary);

            supportedAimNames.Add(aim.prefix + aimTypeSuffixPrimary);
            supportedAimNames.Add(aim.prefix + aimTypeSuffixSecondary);
        }
    }

    protected void Update() {
        triggerDamageCooldown -= Time.deltaTime;
    }

    public void TryTriggerDamageAnimation(DamageInfo info, float absorbed)
    {
        // Negative absorbed amounts are ignored. Zero still triggers a reaction.
        if (absorbed < 0) {
            return;
        }

        if (triggerDamageCooldown > 0) {
            return;
        }
        // With the default 0.1 s delay, at most one damage trigger fires per 0.1 s.
        triggerDamageCooldown = triggerDamageDelay;

        // The hit point is moved into the character's local space, and its x sign picks the side,
        // with a dead zone of ±0.2. For example x = 0.5 fires "Damaged Right" and x = 0.1 fires
        // "Damaged Middle".
        Vector3 localPoint = transform.InverseTransformPoint(info.point);

        if (localPoint.x > 0.2f) {
            animator.SetTrigger("Damaged Right");
        } else if (localPoint.x < -0.2f) {
            animator.SetTrigger("Damaged Left");
        } else {
            animator.SetTrigger("Damaged Middle");
        }
    }

    /// <summary>
    /// Rebuilds attackMap, then checks that every supported attack has both a left and a right
    /// trigger parameter on the Animator. A missing one is only logged: attackMap is not filtered,
    /// so TriggerAttack will still set that trigger.
    /// </summary>
    public void UpdateAttackAnimationSupport() {

        if (animator == null) {
            Debug.LogError("No animator assigned");
            return;
        }

        attackMap = new Dictionary<AttackAnimationType, AttackAnimation>();

        foreach (AttackAnimation attackAnimation in attackAnimations) {
            // Add throws on a duplicate attack type.
            attackMap.Add(attackAnimation.type, attackAnimation);
        }

        Dictionary<AttackAnimationType, AttackAnimation> remainingAttacksLeft = new Dictionary<AttackAnimationType, AttackAnimation>();
        Dictionary<AttackAnimationType, AttackAnimation> remainingAttacksRight = new Dictionary<AttackAnimationType, AttackAnimation>();

        // Compares every Trigger parameter with every supported attack. The two local tables serve
        // only the warnings below.
        foreach (AnimatorControllerParameter param in animator.parameters) {
            if (param.type != AnimatorControllerParameterType.Trigger) {
                continue;

            }
            foreach (AttackAnimation attackAnimation in attackAnimations) {
                if (!attackAnimation.supported) {
                    continue;
                }
                if (param.name == GetAttackNameLeft(attackAnimation)) {
                    remainingAttacksLeft[attackAnimation.type] = attackAnimation;
                }
                if (param.name == GetAttackNameRight(attackAnimation)) {
                    remainingAttacksRight[attackAnimation.type] = attackAnimation;
                }
            }
        }
        foreach (AttackAnimation attackAnimation in attackAnimations) {
            if (!attackAnimation.supported) {
                continue;
            }
            if (!remainingAttacksLeft.ContainsKey(attackAnimation.type)) {
                Debug.LogWarning("Trigger not supported: " + GetAttackNameLeft(attackAnimation), this);
            }
            if (!remainingAttacksRight.ContainsKey(attackAnimation.type)) {
                Debug.LogWarning("Trigger not supported: " + GetAttackNameRight(attackAnimation), this);
            }
        }
    }

    /// <summary>
    /// Unity serializes enums by their integer value, so changing these numbers changes which type
    /// data already set in the inspector refers to.
    /// </summary>
    public enum AttackAnimationType
    {
        None = 0,
        Shoot = 1,
        Swing = 2,
        SwingHip = 3,
        Shoot2Handed = 4,
        Shoot2HandedLocked = 5,
        Shoot2HandedShake = 6,
        ShieldBash = 7,
        SwingStreetlamp = 8,
        DamageOverload = 9,
        Chop = 10,
		Swing2Handed = 11,
        FallbackSwing = 12,
        FallbackSwing2Handed = 13
    }

    [System.Serializable]
    public class Aim {
        public HeldItem.AimType aimType;
        public string prefix;
        public bool twohanded;
        public bool supported = true;
        public HeldItem.AimType fallback = HeldItem.AimType.Walk;
    }

    [System.Serializable]
    public class AttackAnimation {
        public AttackAnimationType type;
        public string triggerNamePrefix;
        public float AttackAnimationLength;
        public float reloadAnimationLength;
        public float reloadExtension;
        public bool twohanded;
        public AttackAnimationType fallback;
        public bool supported = true;
        [Range(0f, 1f)]
        public float attackWeight = 1;
    }

    /// <summary>
    /// Resolves a fallback at most once, fires the arm's trigger, then sets the speed floats. A
    /// negative duration plays at the natural speed of 1.
    /// </summary>
    public void TriggerAttack(AttackAnimationType animType, float duration, bool primaryArm) {

        if (animType == AttackAnimationType.None) {
            return;
        }

        AttackAnimation animation;
        if (!attackMap.TryGetValue(animType, out animation)) {
            Debug.LogWarning("Unsupported attack type: " + animType, this);
            return;
        }

        // The fallback entry's own supported and two-handed flags are not checked again. The
        // warning names the originally requested type.
        bool useFallback = !animation.supported;
        bool useTwohandedFallback = equipment.ignoreTwoHandedness && animation.twohanded;
        if (useTwohandedFallback || useFallback) {
            if (!attackMap.TryGetValue(animation.fallback, out animation)) {
                Debug.LogWarning("Unsupported attack type: " + animType, this);
                return;
            }
        }

        // The primary arm uses the Left parameters.
        string attackSpeed = primaryArm ? attackSpeedLeft : attackSpeedRight;
        string reloadSpeed = primaryArm ? reloadSpeedLeft : reloadSpeedRight;

        string triggerName = primaryArm ? GetAttackNameLeft(animation) : GetAttackNameRight(animation);

        animator.SetTrigger(triggerName);

        if (duration < 0) {
            animator.SetFloat(attackSpeed, 1);
            animator.SetFloat(reloadSpeed, 1);
        } else {
            ScaleAttack(duration, attackSpeed, reloadSpeed, animation);
        }
    }

    /// <summary>
    /// Example: attackWeight 0.5, attack length 0.4, reload length 1.0, extension 0 and duration
    /// 1.0. The attack target is min(0.5, 0.4) = 0.4, leaving 0.6 for reload, so attack speed =
    /// 0.4/0.4 = 1 and reload speed = 1.0/0.6 ≈ 1.67.
    /// </summary>
    private void ScaleAttack(float duration, string attackSpeed, string reloadSpeed, AttackAnimation animation) {

        float attackShare = animation.attackWeight;
        float rawAttackDuration = animation.AttackAnimationLength;
        float rawReloadDuration = animation.reloadAnimationLength;
        float extension = animation.reloadExtension;

        // Without a reload clip the whole duration goes to the attack.
        if (rawReloadDuration <= 0) {
            attackShare = 1;
        }

        // Scale based on fixed duration
        float targetAttackDuration = Mathf.Min(duration * attackShare, rawAttackDuration);
        // The Min caps the attack at its natural length, so it never plays slower than speed 1.
        // Any leftover time goes to the reload.
        float remainingDuration = duration - targetAttackDuration;
        // A positive extension makes the reload target longer than the time left, so the reload
        // plays slower and the total exceeds duration. Remaining 0.6 with extension 0.5 gives 0.9.
        float targetReloadDuration = remainingDuration * (1 + extension);

        // A zero duration makes the target 0, so the scale is Infinity, or NaN when the length is
        // also 0. That case is logged and the Animator float keeps its previous value.
        float attackScale = rawAttackDuration / targetAttackDuration;
        if (float.IsInfinity(attackScale) || float.IsNaN(attackScale)) {
            Debug.LogError("Invalid attack scale: " + attackScale, this);
        } else {
            animator.SetFloat(attackSpeed, attackScale);
        }
        // The reload speed is written only when there is reload time to fill. Otherwise the
        // previous value stays.
        if (rawReloadDuration > 0 && targetReloadDuration > 0) {
            float reloadScale = rawReloadDuration / targetReloadDuration;
            if (float.IsInfinity(reloadScale) || float.IsNaN(reloadScale)) {
                Debug.LogError("Invalid reload scale: " + reloadScale, this);
            } else {
                animator.SetFloat(reloadSpeed, reloadScale);
            }
        }
    }

    public void ResetAimingInstantly() {
        // Zeroes the layer weights and the stored alphas together, so the next smooth update
        // starts from 0.
        float aimWeight = 0;
        animator.SetLayerWeight(armLayerIndexLeft, aimWeight);
        animator.SetLayerWeight(armLayerIndexRight, aimWeight);
        if (armLayerBothSupported) {
            animator.SetLayerWeight(armLayerIndexBoth, aimWeight);
        }
        aimingAlphaPrimary = 0;
        aimingAlphaSecondary = 0;
        aimingAlphaBoth = 0;
    }

    /// <summary>
    /// Meant to be called repeatedly. MoveTowards steps by at most changeAmount each call and never
    /// overshoots 0 or 1.
    /// </summary>
    public void UpdateAimingSmoothlySingle(bool state, bool primaryArm) {
        float targetWeight = state ? 1 : 0;
        float changeAmount = Time.deltaTime / aimDuration;

        if (primaryArm) {
            float currentWeight = aimingAlphaPrimary;
            aimingAlphaPrimary = Mathf.MoveTowards(currentWeight, targetWeight, changeAmount);
            animator.SetLayerWeight(armLayerIndexLeft, aimingAlphaPrimary);
        } else {
            float currentWeight = aimingAlphaSecondary;
            aimingAlphaSecondary = Mathf.MoveTowards(currentWeight, targetWeight, changeAmount);
            animator.SetLayerWeight(armLayerIndexRight, aimingAlphaSecondary);
        }
    }

    public void UpdateAimingSmoothlyBoth(bool state) {
        if (!armLayerBothSupported) {
            Debug.LogError("Aiming Both not supported", this);
            return;
        }
        float targetWeight = state ? 1 : 0;
        float changeAmount = Time.deltaTime / aimDuration;
        
        float currentWeight = aimingAlphaBoth;
        aimingAlphaBoth = Mathf.MoveTowards(currentWeight, targetWeight, changeAmount);
        animator.SetLayerWeight(armLayerIndexBoth, aimingAlphaBoth);
    }

    /// <summary>
    /// The requested type is stored before the lookup, even when it is unsupported or replaced by
    /// its fallback. The next call is therefore compared with what was requested, not with what was
    /// applied.
    /// </summary>
    public void SetAimType(bool primaryArm, HeldItem.AimType aimType, bool force = false) {
        if (primaryArm) {
            if (!force && aimTypePrimary == aimType) {
                return;
            }
            aimTypePrimary = aimType;
        } else {
            if (!force && aimTypeSecondary == aimType) {
                return;
            }
            aimTypeSecondary = aimType;
        }

        Aim aim;
        if (!aimMap.TryGetValue(aimType, out aim)) {
            Debug.LogWarning("Unsupported aim type: " + aimType, this);
            return;
        }

        bool useFallback = !aim.supported;
        bool useTwohandedFallback = equipment.ignoreTwoHandedness && aim.twohanded;
        // The fallback is one step and defaults to Walk.
        if (useTwohandedFallback || useFallback) {
            if (!aimMap.TryGetValue(aim.fallback, out aim)) {
                Debug.LogWarning("Unsupported aim type: " + aimType, this);
                return;
            }
        }

        // If the resolved aim is unsupported, its type is no key in the name table, so every bool
        // for that arm is set false.
        Dictionary<HeldItem.AimType, string> aimNames = primaryArm ? aimTypeNamesPrimary : aimTypeNamesSecondary;
        SetAimType(aimNames, aim.aimType);
    }

    /// <summary>
    /// Writes every supported aim bool for one arm, true only for the matching type, so at most one
    /// is on.
    /// </summary>
    private void SetAimType(Dictionary<HeldItem.AimType, string> aimTypeBoolNames, HeldItem.AimType aimType) {
        foreach (KeyValuePair<HeldItem.AimType, string> pair in aimTypeBoolNames) {
            string currentName = pair.Value;
            HeldItem.AimType currentType = pair.Key;

            animator.SetBool(currentName, currentType == aimType);
        }
    }
}

/*
 * Resolves an instant attack over the space described by a View, whose source Initialize sets to
 * the owner's melee attack source. Firing plays the muzzle flash and noise, and may start a
 * coroutine that redirects projectiles for a window scaled by attack speed. Completion plays its
 * effects, adjusts damage for knockback and burn, and gathers colliders in a sphere. It keeps
 * those whose contact point is in view and sorts them into destructibles, projectiles and
 * rigidbodies. It then damages the nearest destructibles or, when there are none, the rigidbodies,
 * unless every group is set to be hit.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;

public class ViewAttack : AttackAdapter {

    public enum ItemDescriptionType {
        Default,
        Area
    }

    public enum MuzzleFlashType {
        Default,
        ShieldBash,
        Melee
    }

    public ItemDescriptionType descriptionType = ItemDescriptionType.Default;
    /// <summary>
    /// Caps how many destructibles take damage per attack; zero or less hits nothing. The
    /// description lists this value only when it is below 1337.
    /// </summary>
    public int maxHits = 1337;
    /// <summary>
    /// When false, the push direction is zero, so each target is pushed along its own line from the
    /// origin rather than along the source's forward.
    /// </summary>
    public bool impactForward = true;

    [Header("Fire Effects")]
    public MuzzleFlashType muzzleFlashType = MuzzleFlashType.Default;
    [FormerlySerializedAs("muzzleFlashes")]
    public EffectPool muzzleFlashesPrimary;
    [FormerlySerializedAs("muzzleFlashes")]
    public EffectPool muzzleFlashesSecondary;
    [CapabilityAttribute]
    public CompletionCapability completion;

    [Header("Hit Effects")]
    public EffectPool hitExplosions;
    public AudioEmitter hardHitSound;
    public AudioEmitter softHitSound;
    /// <summary>
    /// Noise levels emitted at each destructible or rigidbody impact point.
    /// </summary>
    [Range(0, 1)]
    public float destructableImpactNoise;
    [Range(0, 1)]
    public float rigidbodyImpactNoise;
    public float hitShakeStrength;
    public float hitShakeDuration;

    /// <summary>
    /// explodeAtOrigin makes completion also fire hitExplosions and apply area damage at the
    /// origin, using the same adjusted damage.
    /// </summary>
    [Header("View Attack Settings")]
    [SerializeField]
    bool explodeAtOrigin;
    public LayerMask aiHitLayers;
    public LayerMask userHitLayers;
    public View range;
    /// <summary>
    /// Normally destructibles take precedence over rigidbodies, and secondary-priority
    /// destructibles over primary ones; setting this damages every group.
    /// </summary>
    public bool hitAllPriorities;
    [FormerlySerializedAs("meleeAttack")]
    public bool addMeleeRangeBonus;
    public bool animationControlledCalming;
    [CapabilityAttribute]
    public DeflectCapability deflect;
    [CapabilityAttribute]
    public BurnCapability burn;

    /// <summary>
    /// Effects played on completion. A decal prototype requires decalReference, whose position
    /// places the decal, while the source's rotation turns it.
    /// </summary>
    [System.Serializable]
    public class CompletionCapability : Capability {
        [FormerlySerializedAs("completionEffects")]
        public EffectPool effect;
        [FormerlySerializedAs("completionSound")]
        public AudioEmitter sound;
        [FormerlySerializedAs("completionShakeStrength")]
        public float shakeStrength;
        [FormerlySerializedAs("completionShakeDuration")]
        public float shakeDuration;
        [FormerlySerializedAs("completionDecal")]
        public Decal decalPrototype;
        [FormerlySerializedAs("completionDecalReference")]
        public Transform decalReference;

        public void CreateCompletionEffects(Transform source) {
            // The effect is spawned and cleaned up under its own pool root.
            if (effect.prototype != null) {
                Transform cleanupRoot = effect.root;
                Transform spawnRoot = effect.root;
                effect.Fire(cleanupRoot, spawnRoot, true);
            }
            if (sound != null) {
                sound.EmitAtPoint(source.position);
            }
            if (shakeStrength > 0) {
                CameraController cameraControl = Level.current.cameraControl;
                MultiShake multiShake = cameraControl.multiShake;
                multiShake.ApplyShake(shakeStrength, shakeDuration);
            }
            if (decalPrototype != null) {
                Quaternion decalRotation = source.rotation * decalPrototype.transform.rotation;
                Vector3 decalPosition = decalReference.position;
                DecalManager.SpawnDecalOnGround(decalPrototype, decalPosition, decalRotation);
            }
        }
    }

    /// <summary>
    /// delay and duration are seconds at attack speed 1 and are divided by the attack speed. The
    /// layer masks choose which colliders a deflect sweep considers for user and AI wielders.
    /// </summary>
    [System.Serializable]
    public class DeflectCapability : MutationCapability {
        [SerializeField]
        public AudioEmitter sound;
        [SerializeField]
        public LayerMask layersUser;
        [SerializeField]
        public LayerMask layersAi;
        [SerializeField]
        public float delay;
        [SerializeField]
        public bool towardsCursor = true;
        [SerializeField]
        public float duration = 0.1f;
        [SerializeField]
        public bool changesOwner = true;
    }

    /// <summary>
    /// Burn leaves a DamageZone halfway along the attack range and multiplies area and impact force
    /// by forceMultiplier, so the default 0.5 halves the push.
    /// </summary>
    [System.Serializable]
    public class BurnCapability : MutationCapability {
        [SerializeField]
        public DamageZone prefab;
        [SerializeField]
        public Decal decal;
        [SerializeField]
        public EffectPool effects;
        [SerializeField]
        public float forceMultiplier = 0.5f;
    }

    /// <summary>
    /// The Area layout relabels impact damage and view distance as area damage and area size. An
    /// unknown type throws.
    /// </summary>
    public override void BuildAttackDescription(List<object> description, Weapon owner) {
        switch (descriptionType) {
            case ItemDescriptionType.Default:
                description.Add(new ItemDescriptionProperty("Damage", damageProperties.impactDamage));
                description.Add(new ItemDescriptionProperty("Range", range.maxViewDistance));
                if (maxHits < 1337) {
                    description.Add(new ItemDescriptionProperty("Max Hits", maxHits));
                }
                break;
            case ItemDescriptionType.Area:
                description.Add(new ItemDescriptionProperty("Area Damage", damageProperties.impactDamage));
                description.Add(new ItemDescriptionProperty("Area Size", range.maxViewDistance));
                if (burn.supported) {
                    description.Add(new ItemDescriptionProperty("* Burn Damage Per Second", burn.prefab.damageRate));
                    description.Add(new ItemDescriptionProperty("* Burn Duration", burn.prefab.duration + "s"));
                }
                break;
            default:
                throw new UnityException("Undefined description type: " + descriptionType);
        }
    }

    protected override void FireMuzzleFlash() {
        if (primaryHand) {
            FireMuzzleFlash(muzzleFlashesPrimary);
        } else {
            FireMuzzleFlash(muzzleFlashesSecondary);
        }

        // Noise is emitted at the melee source unless OnlyUserEmitsNoise is set and this attack
        // isn't user equipped.
        if (OnlyUserEmitsNoise == false || IsUserEquipped()) {
            Vector3 position = owner.meleeAttackSource.position;
            Level.current.NoiseEmitted(position, noise);
        }
    }

    /// <summary>
    /// An empty pool does nothing. ShieldBash keeps the pool's position but takes the view source's
    /// rotation; Melee spawns at the source only for user-owned attacks; any other type uses the
    /// pool root's own placement.
    /// </summary>
    void FireMuzzleFlash(EffectPool pool) {
        if (pool.prototype != null) {
            if (muzzleFlashType == MuzzleFlashType.ShieldBash) {
                Transform source = range.GetSource();
                Vector3 position = pool.root.position;
                Quaternion rotation = source.rotation;
                pool.Fire(source, position, rotation, true);
            }
            else if (muzzleFlashType == MuzzleFlashType.Melee) {
                if (userOwned) {
                    Transform source = range.GetSource();
                    Vector3 position = source.position;
                    Quaternion rotation = source.rotation;
                    pool.Fire(source, position, rotation, true);
                }
            } else {
                pool.Fire(pool.root, pool.root.position, pool.root.rotation, true);
            }
        }
    }

    /// <summary>
    /// Zero without equipment or when the flag is off. Otherwise it is the equipment's melee range
    /// bonus, which is added both to the sphere radius and to each view test.
    /// </summary>
    protected float RangeBonus() {
        if (equipment == null) {
            return 0;
        }
        return addMeleeRangeBonus ? equipment.meleeAttackRangeBonus : 0;
    }

    protected float ViewRangeWithBonus() {
        return range.maxViewDistance + RangeBonus();
    }

    public override bool CanAttack() {
        return true;
    }

    /// <summary>
    /// The range is constant over the attack, so alpha is ignored.
    /// </summary>
    protected override float AttackRange(float alpha) {
        return ViewRangeWithBonus();
    }

    /// <summary>
    /// Uses the same view test as hit detection, so area checks agree with what the attack can hit.
    /// </summary>
    public override bool IsOutsideAreaOfEffect(Vector3 position) {
        return !range.InView(position, 1, RangeBonus());
    }

    /// <summary>
    /// Hits resolve at once within range, so no travel time is reported.
    /// </summary>
    public override float TravelSpeed(float alpha) {
        return float.PositiveInfinity;
    }

    public override Vector3 GetOrigin() {
        return range.GetSource().position;
    }

    /// <summary>
    /// Sweeps and effects read their source through range, so this must run before the attack is
    /// used.
    /// </summary>
    public override void Initialize(Player owner, Equipment equipment, Weapon weapon, bool primaryHand) {
        base.Initialize(owner, equipment, weapon, primaryHand);
        range.source = owner.meleeAttackSource;
    }

    public override void FireAttack(float duration, float attackSpeed) {

        // Start any particle effects or audio we need for this attack
        PlayEffects(duration, attackSpeed);
        if (animationControlledCalming) {
            equipment.characterAnimation.SetWaitingForCalmEvent(true);
        }

        base.FireAttack(duration, attackSpeed);
        // Readiness is only checked here. The capability is consumed later, by a sweep that finds
        // projectiles.
        if (deflect.IsCapabilityReady(owner)) {
            StartDeflectingProjectiles(attackSpeed);
        }
    }

    void StartDeflectingProjectiles(float attackSpeed) {
        StartCoroutine(DeflectProjectilesContinuously(attackSpeed));
    }

    /// <summary>
    /// Example: delay 0.2, duration 0.1 and attack speed 2 wait 0.1 s, then sweep every frame for
    /// 0.05 s. The extra sweep after the loop guarantees at least one sweep, even with zero
    /// duration.
    /// </summary>
    public IEnumerator DeflectProjectilesContinuously(float attackSpeed) {
        float delay = deflect.delay / attackSpeed;
        float duration = deflect.duration / attackSpeed;
        float start = Time.time + delay;
        float end = start + duration;
        while (Time.time < start) {
            yield return null;
        }
        while (Time.time < end) {
            DeflectProjectiles();
            yield return null;
        }
        DeflectProjectiles();
    }

    /// <summary>
    /// Unlike DetectImpacts, this sweep doesn't filter out the owner's own colliders. The
    /// capability is used once per sweep that finds any projectile; if that fails, nothing is
    /// deflected.
    /// </summary>
    void DeflectProjectiles() {
        Transform source = range.GetSource();
        Vector3 origin = source.position;
        var projectileHits = new Dictionary<Projectile, DamageUtil.Hit>();
        float viewRangeBonus = ViewRangeWithBonus();
        LayerMask layers = IsUserEquipped() ? deflect.layersUser : deflect.layersAi;
        Collider[] colliders = Physics.OverlapSphere(origin, viewRangeBonus, layers);
        foreach (Collider collider in colliders) {
            if (!collider.enabled) {
                continue;
            }
            Vector3 contact = DamageUtil.ColliderContact(origin, collider);
            if (!range.InView(contact, 1, RangeBonus())) {
                continue;
            }
            DamageUtil.CollectHitProjectile(projectileHits, contact, collider, origin);
        }

        if (projectileHits.Count > 0) {
            if (!deflect.TryUseCapability(owner)) {
                return;
            }
            DeflectProjectiles(projectileHits);
        }
    }

    /// <summary>
    /// Damage is adjusted for knockback and burn before impacts and the optional origin explosion,
    /// so both use the same values.
    /// </summary>
    protected override void CompleteAttack() {
        // Grab origin information
        Transform source = range.GetSource();
        Vector3 origin = source.position;

        // Spawn any effects
        if (completion.supported) {
            completion.CreateCompletionEffects(source);
        }

        // Solve for damage
        DamageProperties damage = MutateDamage(damageProperties);
        if (TryUseBurn()) {
            SpawnBurn(source);
            // Burn scales only the forces and leaves the damage amounts as they are.
            damage.areaForce *= burn.forceMultiplier;
            damage.impactForce *= burn.forceMultiplier;
        }

        // Detect impacts damage
        DetectImpacts(source, origin, damage);

        // Emit explosion, if we were just an exotic melee attack
        if (explodeAtOrigin) {
            Transform cleanupRoot = Level.current.temporaryRoot;
            hitExplosions.TryFireAndCleanup(cleanupRoot, origin);
            DamageUtil.DetectAreaDamageImpacts(damage, origin, owner, weapon);
        }
    }

    /// <summary>
    /// The sphere is a broad pass; the precise test is whether the collider's contact point lies in
    /// view. Disabled colliders and colliders the owner owns are skipped.
    /// </summary>
    void DetectImpacts(Transform source, Vector3 origin, DamageProperties damage) {
        // Bail if this attack can't hit anything
        if (maxHits <= 0) {
            return;
        }
        if (range == null) {
            return;
        }

        // Find the closest hit for each destructible
        var destructibleHits = new Dictionary<Destructible, DamageUtil.Hit>();
        var projectileHits = new Dictionary<Projectile, DamageUtil.Hit>();
        var bodyHits = new Dictionary<Rigidbody, DamageUtil.Hit>();
        float viewRangeBonus = ViewRangeWithBonus();
        LayerMask layers = IsUserEquipped() ? userHitLayers : aiHitLayers;
        Collider[] colliders = Physics.OverlapSphere(origin, viewRangeBonus, layers);
        foreach (Collider collider in colliders) {
            if (!collider.enabled) {
                continue;
            }
            if (owner != null && owner.OwnsCollider(collider)) {
                continue;
            }
            Vector3 contact = DamageUtil.ColliderContact(origin, collider);
            if (!range.InView(contact, 1, RangeBonus())) {
                continue;
            }
            // Each collider is claimed by the first collector that accepts it, so a collider taken
            // as a projectile stays out of the rigidbody set.
            if (DamageUtil.CollectHitDestructible(destructibleHits, contact, collider, origin)) {
                continue;
            }
            if (DamageUtil.CollectHitProjectile(projectileHits, contact, collider, origin)) {
                continue;
            }
            if (DamageUtil.CollectHitRigidbody(bodyHits, contact, collider, origin)) {
                continue;
            }
        }

        // Determine impact direction
        Vector3 impactDirection = impactForward ? source.forward : Vector3.zero;
        // Keeps the push near horizontal without renormalizing: forward (0, 0.5, 0.87) becomes (0,
        // 0.1, 0.87). A zero direction stays zero.
        impactDirection.y = Mathf.Clamp(impactDirection.y, -0.1f, 0.1f);

        // Attack destructibles, or rigidbodies when no destructible was hit
        if (destructibleHits.Count > 0 || hitAllPriorities) {
            ImpactDestructibles(destructibleHits, origin, impactDirection, damage);
        }
        if (destructibleHits.Count <= 0 || hitAllPriorities) {
            ImpactRigidbodies(bodyHits, origin, impactDirection, damage);
        }
    }

    /// <summary>
    /// Succeeds only when the burn capability can be used, and consumes it.
    /// </summary>
    bool TryUseBurn() {
        return burn.TryUseCapability(owner);
    }

    void SpawnBurn(Transform source) {
        // Example: view distance 4 with bonus 1 places the burn 2.5 units ahead of the source.
        float burnForwardHalfDistance = ViewRangeWithBonus() / 2;
        Vector3 forwardBurnHalfVector = source.forward * burnForwardHalfDistance;
        Vector3 burnPosition = source.position + forwardBurnHalfVector;
        Level level = Level.current;
        Transform cleanupRoot = level.temporaryRoot;
        burn.effects.TryFireAndCleanup(cleanupRoot, burnPosition, source.rotation);
        Quaternion decalRotation = source.rotation * burn.decal.transform.rotation;
        DecalManager.SpawnDecalOnGround(burn.decal, burnPosition, decalRotation);

        // The zone is given the owner and weapon for its damage and sits under the level's
        // temporary root.
        DamageZone spawn = Object.Instantiate(burn.prefab);
        spawn.owner = owner;
        spawn.weapon = weapon;
        Transform spawnTransform = spawn.transform;
        spawnTransform.position = burnPosition;
        spawnTransform.rotation = source.rotation;
        spawnTransform.parent = Level.current.temporaryRoot;
    }

    /// <summary>
    /// Only a user player can double the forces, and only when the knockback mutation is
    /// successfully used. A user-equipped owner must be a UserPlayer for this cast.
    /// </summary>
    DamageProperties MutateDamage(DamageProperties damage) {
        if (IsUserEquipped()) {
            UserPlayer player = owner as UserPlayer;
            MutationManager mutations = player.mutations;
            if (mutations.TryUseMutation(MutationType.KnockbackDamage)) {
                damage.areaForce *= 2;
                damage.impactForce *= 2;
            }
        }
        return damage;
    }

    /// <summary>
    /// Blocking follows the transform hierarchy, not line of sight; FindUnblocked decides which
    /// destructibles remain.
    /// </summary>
    void ImpactDestructibles(Dictionary<Destructible, DamageUtil.Hit> destructibleHits, Vector3 origin, Vector3 direction, DamageProperties damage) {
        // Drop destructibles that are blocked by any other destructible
        var unblockedDestructibles = FindUnblocked(destructibleHits.Keys, origin);

        // Categorize destructibles that we have left over
        List<Destructible> primaryPriority = new List<Destructible>();
        List<Destructible> secondariesPriority = new List<Destructible>();
        Destructible.AssignPriority(unblockedDestructibles, primaryPriority, secondariesPriority);

        // Pick which priority categories get hit
        List<Destructible> nearestDestructibles = new List<Destructible>();
        // Secondary-priority targets are preferred. Primaries are hit only when no secondary is
        // present, unless hitAllPriorities adds both groups.
        if (secondariesPriority.Count > 0 || hitAllPriorities) {
            nearestDestructibles.AddRange(secondariesPriority);
        }
        if (secondariesPriority.Count <= 0 || hitAllPriorities) {
            nearestDestructibles.AddRange(primaryPriority);
        }

        // Sort so that the first N are the ones that will actually receive damage.
        nearestDestructibles.Sort((Destructible a, Destructible b) => ClosestDestructible(destructibleHits, origin, a, b));
        // Example: maxHits 2 with hits at 1, 3 and 2 units keeps the 1-unit and 2-unit hits.
        // Evading destructibles still take up a slot.
        List<Destructible> victims = nearestDestructibles.GetRange(0, Mathf.Min(maxHits, nearestDestructibles.Count));

        // First pass: Generate impact effects at each point of contact
        foreach (Destructible destructible in victims) {
            Vector3 point = destructibleHits[destructible].point;
            // Evading victims show text instead of effects and are skipped in the damage pass.
            if (destructible.evading) {
                // Display evade text
                Level.current.DisplayEvadedText(point);
            } else {
                // Skip effect generation for those that don't want this feature
                if (destructible.spawnHitEffects) {
                    CreateImpactDestructibleEffects(point);
                }

                // Apply hit screenshake
                if (hitShakeStrength > 0) {
                    CameraController cameraControl = Level.current.cameraControl;
                    MultiShake multiShake = cameraControl.multiShake;
                    multiShake.ApplyShake(hitShakeStrength, hitShakeDuration);
                }
            }
        }

        // Second pass: Process damage, skipping evading destructibles
        foreach (Destructible destructible in victims) {
            if (destructible.evading) {
                // Ignore
            } else {
                DamageUtil.Hit hit = destructibleHits[destructible];
                ImpactDestructible(destructible, hit, origin, direction, damage);
            }
        }
    }

    /// <summary>
    /// Squared distances give the same order as real distances without square roots.
    /// </summary>
    int ClosestDestructible(Dictionary<Destructible, DamageUtil.Hit> hits, Vector3 origin, Destructible destructible1, Destructible destructible2) {
        Vector3 hit1 = hits[destructible1].point;
        Vector3 hit2 = hits[destructible2].point;
        float sqrMag1 = (hit1 - origin).sqrMagnitude;
        float sqrMag2 = (hit2 - origin).sqrMagnitude;
        return sqrMag1.CompareTo(sqrMag2);
    }

    /// <summary>
    /// Called for each effect, so effect rotations point away from the view source.
    /// </summary>
    Vector3 DirectionToPoint(Vector3 point) {
        Transform source = range.GetSource();
        Vector3 origin = source.position;
        return (point - origin).normalized;
    }

    void CreateImpactDestructibleEffects(Vector3 point) {
        Level.current.NoiseEmitted(point, destructableImpactNoise);
        CreateHitEffectAtPoint(point);
    }

    void CreateHitRigidbodyEffects(Vector3 point) {
        Level.current.NoiseEmitted(point, rigidbodyImpactNoise);
        CreateHitEffectAtPoint(point);
    }

    /// <summary>
    /// A zero direction, which comes from impactForward being off, is replaced with the direction
    /// from the origin to the hit point. Always returns true.
    /// </summary>
    bool ImpactDestructible(Destructible target, DamageUtil.Hit hit, Vector3 origin, Vector3 direction, DamageProperties damage) {
        if (direction == Vector3.zero) {
            direction = (hit.point - origin).normalized;
        }
        if (DamageUtil.IsSoftHit(hit.collider)) {
            TryEmit(softHitSound);
        } else {
            TryEmit(hardHitSound);
        }
        ImpactDestructible(target, hit.point, direction, damage, owner, weapon);
        return true;
    }

    void CreateHitEffectAtPoint(Vector3 point) {
        Transform cleanupRoot = Level.current.temporaryRoot;
        Vector3 direction = DirectionToPoint(point);
        Quaternion rotation = Quaternion.LookRotation(direction);
        hitExplosions.TryFireAndCleanup(cleanupRoot, point, rotation);
    }

    /// <summary>
    /// Cursor-aimed projectiles all share one rotation, from the attack origin to the cursor;
    /// otherwise each is sent away from the origin through its own position. changesOwner passes
    /// this attack's owner to the projectile.
    /// </summary>
    void DeflectProjectiles(Dictionary<Projectile, DamageUtil.Hit> projectileHits) {
        Vector3 cursorPosition = CursorPosition();
        foreach (var pair in projectileHits) {
            Projectile projectile = pair.Key;
            if (projectile.canBeDeflected == false) {
                continue;
            }

            Vector3 contact = pair.Value.point;
            if (deflect.towardsCursor) {
                Vector3 origin = GetOrigin();
                Vector3 direction = cursorPosition - origin;
                Quaternion rotation = Quaternion.LookRotation(direction);
                if (deflect.changesOwner) {
                    projectile.Deflect(rotation, owner);
                } else {
                    projectile.Deflect(rotation);
                }
            } else {
                Vector3 origin = GetOrigin();
                Vector3 position = projectile.transform.position;
                Vector3 direction = position - origin;
                Quaternion rotation = Quaternion.LookRotation(direction);
                if (deflect.changesOwner) {
                    projectile.Deflect(rotation, owner);
                } else {
                    projectile.Deflect(rotation);
                }
            }
            TryEmit(deflect.sound);
            CreateHitEffectAtPoint(contact);
        }
    }

    /// <summary>
    /// Rigidbodies aren't limited by maxHits or by priority; every collected body is hit.
    /// </summary>
    void ImpactRigidbodies(Dictionary<Rigidbody, DamageUtil.Hit> bodyHits, Vector3 origin, Vector3 direction, DamageProperties damage) {
        // First pass: Emit any hit effects, otherwise sequential attacks that destroy either front or back would cascade
        foreach (var pair in bodyHits) {
            Vector3 point = pair.Value.point;
            CreateHitRigidbodyEffects(point);
        }

        // Second pass: Real damage
        foreach (var pair in bodyHits) {
            Rigidbody target = pair.Key;
            Vector3 point = pair.Value.point;

            // Determine impact direction
            Vector3 impactDirection = direction;
            // Same fallback as for destructibles when the direction is zero.
            if (impactDirection == Vector3.zero) {
                impactDirection = (point - origin).normalized;
            }

            // Damage rigidbodies as well
            if (DamageUtil.IsSoftHit(pair.Value.collider)) {
                TryEmit(softHitSound);
            } else {
                TryEmit(hardHitSound);
            }
            ImpactRigidbody(target, point, impactDirection, damage);
        }

    }

    /// <summary>
    /// For each pair where one destructible is an ancestor of the other, the farther of the two,
    /// measured by transform position, is removed. Example: a parent 2 units away shields its child
    /// at 3 units. Removing an entry that is already gone does nothing.
    /// </summary>
    List<Destructible> FindUnblocked(IEnumerable<Destructible> destructibles, Vector3 origin) {
        List<Destructible> unblocked = new List<Destructible>(destructibles);
        foreach (Destructible target in destructibles) {
            foreach (Destructible other in destructibles) {
                if (!IsAncestor(target.transform, other.transform)) {
                    continue;
                }
                bool targetCloser = IsCloser(target.transform, origin, other.transform);
                if (targetCloser) {
                    unblocked.Remove(other);
                } else {
                    unblocked.Remove(target);
                }
            }
        }
        return unblocked;
    }

    /// <summary>
    /// Ties count as not closer, so at equal distances FindUnblocked removes the ancestor.
    /// </summary>
    bool IsCloser(Transform target, Vector3 origin, Transform other) {
        Vector3 targetPosition = target.position;
        Vector3 otherPosition = other.position;
        float targetDistance = Vector3.Distance(origin, targetPosition);
        float otherDistance = Vector3.Distance(origin, otherPosition);
        return targetDistance < otherDistance;
    }

    /// <summary>
    /// The walk starts at the parent, so a transform is never its own ancestor and FindUnblocked
    /// skips self-pairs.
    /// </summary>
    bool IsAncestor(Transform ancestor, Transform descendant) {
        Transform parent = descendant.parent;
        while (parent != null) {
            if (parent == ancestor) {
                return true;
            }
            parent = parent.parent;
        }

        return false;
    }

}

/*
 * Launches a rigidbody projectile, counts down its lifetime, reacts to what it touches, and
 * explodes or removes itself. Awake caches the rigidbody and colliders. A caller then runs
 * Initialize to set damage, lifetime, owner layers and capability state, and afterwards one of the
 * Fire methods to set parent, pose and velocity. Update steers toward a seeker target, keeps a
 * stuck projectile attached, steps the lifetime and drives the scale grow and shrink, and all
 * expiry goes through Expire. Physics callbacks run a fixed chain of forcefield reflection,
 * marking, triggering, sticking and bouncing, and then an impact filtered by layer and by the list
 * of rigidbodies already hit.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

public class Projectile : MonoBehaviour {
	private DamageProperties damage;
	private Rigidbody body;
    private float lifeInitial;
    /// <summary>
    /// Counts down in StepLife and may go below zero; Initialize, Deflect and replenishing bounces
    /// reset it to a new or the initial value.
    /// </summary>
    private float lifeRemaining;
    /// <summary>
    /// Derived from the current owner in SetCurrentOwner, so it changes on deflection and
    /// forcefield reflection while originalOwner stays the same.
    /// </summary>
    private bool userOwned;
    /// <summary>
    /// Set only in Initialize; capability checks, damage attribution, burn zones and marking all
    /// use this owner even after ownership changes.
    /// </summary>
    private Player originalOwner;
    private Weapon weapon;
    
    [Header("Sounds")]
    public AudioEmitter explosionSound;
    public AudioEmitter hardHitSound;
    public AudioEmitter softHitSound;
    
    /// <summary>
    /// When onExpire or onDestroy is assigned, it replaces the default Destroy or
    /// Destroy(gameObject) call, so the handler becomes responsible for the object.
    /// </summary>
    public ImpactCollisionHandler onImpactCollision;
    public ImpactColliderHandler onImpactCollider;
    public ExpireHandler onExpire;
    public TriggerHandler onTrigger;
    public DeflectHandler onDeflect;
    public InitializeHandler onInitialize;
    public DestructionHandler onDestroy;

    [Header("Layers")]
    public Layer userOwnedLayer;
    public Layer aiOwnedLayer;
    public LayerMask impactLayers;
	public LayerMask triggerLayers;

    [Header("Properties")]
    public float minSpeed;
    public float maxSpeed;
    public float minLife;
    public float maxLife;
    public bool explodeOnExpire = true;
    public bool explodeOnImpact = true;
    public bool destroyOnImpact = true;
    public bool disableCollidersOnImpact;
    public bool stopOnImpact;
    public float explosionShake = 0.5f;

    [FormerlySerializedAs("deflectChangeOwner")]
    public bool canBeDeflected = true;

    [Header("References")]
    public GameObject[] userActivated;
    public GameObject[] aiActivated;
    public Transform damageSource;
    public Attack[] explosionAttacks;

    /// <summary>
    /// Includes inactive children; Destroy and OnImpacted disable them, and Initialize re-enables
    /// them all.
    /// </summary>
    private Collider[] colliders;

    [Header("Effects")]
    public EffectPool explosions;
    [Range(0.0f, 1.0f)]
    public float explosionNoise;

    [Header("Capabilities")] 
    [Capability]
    public AnimatorCapability animation;
    [Capability]
    public ScaleCapability scale;
    [Capability]
    public BurnCapability burn;
    [Capability]
    public StickCapability stick;
    [Capability]
    public BounceCapability bounce;
    /// <summary>
    /// Reset in Initialize only, so bounces counted before a deflection still limit life
    /// replenishment afterwards.
    /// </summary>
    private int bounces;
    [Capability]
    [FormerlySerializedAs("homing")]
    public SeekerCapability seeker;
    private Transform seekerTarget;
    [Capability]
    public MarkerCapability marker;
    [Capability]
    public PenetrationCapability penetration;

    /// <summary>
    /// Holds each rigidbody already impacted so that ShouldImpact rejects a second hit on it;
    /// cleared in Initialize.
    /// </summary>
    private readonly List<Rigidbody> impacted = new List<Rigidbody>();

    /// <summary>
    /// Is 1 right after Initialize or Deflect and falls toward 0, e.g. a 2 second life with 0.5 s
    /// elapsed gives 1.5 / 2 = 0.75, and it goes negative once StepLife takes life below zero.
    /// </summary>
    public float GetLifeRatio() {
		return lifeRemaining / lifeInitial;
	}

    /// <summary>
    /// The world rotation is only the random yaw, so the source's facing is ignored, and the shot
    /// is lifted half a unit along world up from the source's origin.
    /// </summary>
    public void FireWorldElevated(Transform source, float maxDeviation) {
        transform.parent = source;
        transform.localPosition = Vector3.zero;
        transform.localScale = Vector3.one;
        transform.rotation = RandomDeviation(maxDeviation);
        transform.position += Vector3.up / 2f;
        
        float speed = Random.Range(minSpeed, maxSpeed);
		Vector3 direction = transform.forward;
		Vector3 velocity = direction * speed;
        body.velocity = velocity;
    }

    public void FireForward(Transform source, float maxDeviation) {
        transform.parent = source;
        transform.localPosition = Vector3.zero;
        // Setting the local rotation keeps the source's facing and adds the random yaw on top.
        transform.localRotation = RandomDeviation(maxDeviation);
        transform.localScale = Vector3.one;
        
		float speed = Random.Range(minSpeed, maxSpeed);
		Vector3 direction = transform.forward;
		Vector3 velocity = direction * speed;
		body.velocity = velocity;
	}

	public void FireAt(Transform source, Vector3 destination, float maxDeviation) {
		Vector3 origin = source.position;
		Vector3 relative = destination - origin;
		Vector3 direction = relative.normalized;
		// The deviation is multiplied on the right, so it turns about the up axis of the aimed
		// frame instead of world up.
		Quaternion rotation = Quaternion.LookRotation(direction) * RandomDeviation(maxDeviation);
		// Position and rotation are set in world space after parenting, so the source's own pose
		// does not offset the aim.
		transform.parent = source;
		transform.position = origin;
		transform.rotation = rotation;
		transform.localScale = Vector3.one;

        float speed = Random.Range(minSpeed, maxSpeed);
        Vector3 velocity = transform.forward * speed;
        body.velocity = velocity;
    }

    public float InterpolateSpeed(float alpha) {
        return Mathf.Lerp(minSpeed, maxSpeed, alpha);
    }

    public float InterpolateLife(float alpha) {
        // Equal bounds return directly and skip the interpolation.
        if (minLife == maxLife) {
            return minLife;
        }
        return Mathf.Lerp(minLife, maxLife, alpha);
    }

    /// <summary>
    /// The success flag of CalculateTrajectory is discarded, so an unreachable target still fires
    /// along the 45 degree fallback. The same world-space yaw turns both the facing and the
    /// velocity, so the projectile keeps pointing along its flight path.
    /// </summary>
    public void FireTrajectory(Transform source, Vector3 destination, float maxDeviation, bool useHighArc) {
        Vector3 velocity;
        CalculateTrajectory(source, destination, useHighArc, out velocity, out _);

        Quaternion directionControl = Quaternion.LookRotation(velocity);
        Quaternion deviationControl = RandomDeviation(maxDeviation);
        transform.parent = source;
        transform.localPosition = Vector3.zero;
        transform.localScale = Vector3.one;
        transform.rotation = deviationControl * directionControl;
        body.velocity = deviationControl * velocity;
    }

    /// <summary>
    /// Uses the world position of the source and the scene gravity, and draws a new random speed on
    /// each call.
    /// </summary>
    private bool CalculateTrajectory(Transform source, Vector3 destination, bool useHighArc, out Vector3 velocity, out float angle) {
        Vector3 origin = source.position;
        float gravity = Physics.gravity.y;
        float speed = Random.Range(minSpeed, maxSpeed);
        return CalculateTrajectory(origin, destination, speed, gravity, useHighArc, out velocity, out angle);
    }

    /// <summary>
    /// Solves the ballistic launch angle tan(a) = (v² ± sqrt(v⁴ − g(g·x² − 2·y·v²))) / (g·x), where
    /// x is the horizontal distance, y the height difference and g the negative vertical gravity.
    /// Returns false when the target cannot be reached at this speed or has no horizontal distance,
    /// and in that case gives a 45 degree launch.
    /// </summary>
    private bool CalculateTrajectory(Vector3 origin, Vector3 destination, float speed, float gravity, bool useHighestArc, out Vector3 velocity, out float angle) {
        Vector3 target = destination - origin;
        Vector3 flattened = new Vector3(target.x, 0.0f, target.z);

        // Scaling every term by 0.01 leaves the angle unchanged, because the numerator and
        // denominator of the fraction both shrink by the same factor of 10⁻⁴.
        float projectedX = 0.01f * flattened.magnitude;
        float projectedY = 0.01f * target.y;

        float scaledSpeed = 0.01f * speed;
        float scaledGravity = 0.01f * gravity;

        // Example: speed 10, gravity −10, target 10 units away on level ground scales to v 0.1, g
        // −0.1, x 0.1, giving a radical of 0.0001 − 0.0001 = 0 and an angle of atan(0.01 / −0.01)
        // = −45 degrees, the maximum range shot.
        float gravityTerm = scaledGravity * Mathf.Pow(projectedX, 2);
        float heightTerm = -2f * projectedY * Mathf.Pow(scaledSpeed, 2);
        float radical = Mathf.Pow(scaledSpeed, 4) - scaledGravity * (gravityTerm + heightTerm);
		if (radical >= 0f) {
            float root = Mathf.Sqrt(radical);
            // The high arc takes the positive root and the low arc the negative one; with a zero
            // radical both give the same angle.
            if (!useHighestArc) {
                root = -root;
            }
            float denominator = scaledGravity * projectedX;
            // Is zero when the target is straight above or below, or when gravity is zero, and
            // then the fallback below is used.
            if (denominator != 0.0) {
                angle = Mathf.Atan((Mathf.Pow(scaledSpeed, 2) + root) / denominator);
                float degrees = Mathf.Rad2Deg * angle;
                // Tilts the horizontal direction about the horizontal axis perpendicular to it;
                // the angle is negative because g·x is negative, so −degrees tilts by its
                // magnitude.
                Vector3 axis = Vector3.Cross(flattened, Vector3.up);
                Quaternion rotation = Quaternion.AngleAxis(-degrees, axis);
                Vector3 updated = rotation * flattened.normalized;
                velocity = updated * speed;
                return true;
            }
        }
        // With no horizontal distance the flattened vector normalizes to zero, so the fallback
        // velocity is zero as well.
        float failureDegrees = -45f;
        angle = Mathf.Deg2Rad * failureDegrees;
        Vector3 failAxis = Vector3.Cross(flattened, Vector3.up);
        Quaternion failQuaternion = Quaternion.AngleAxis(-failureDegrees, failAxis);
        Vector3 failVector = failQuaternion * flattened.normalized;
        velocity = failVector * speed;
        return false;
    }

    /// <summary>
    /// Must run before Initialize or any Fire call, as both use the cached body, and Initialize,
    /// Destroy and OnImpacted use the collider array.
    /// </summary>
    protected void Awake() {
		body = GetComponent<Rigidbody>();
		colliders = GetComponentsInChildren<Collider>(true);
	}

    /// <summary>
    /// Prepares a fresh or reused projectile. SetCurrentOwner has to run before
    /// TryUpdateHomingTarget because the target search is given userOwned. Clearing impacted and
    /// re-enabling colliders undoes what Destroy and OnImpacted did on an earlier use.
    /// </summary>
    public void Initialize(Player owner, Equipment equipment, Weapon weapon, bool primaryHand, DamageProperties damage) {
        this.damage = damage;
        this.weapon = weapon;
        lifeRemaining = Random.Range(minLife, maxLife);
        lifeInitial = lifeRemaining;
        originalOwner = owner;
        bounces = 0;
        
        body.isKinematic = false;
        // Each explosion attack is bound to the same owner, equipment and weapon so that
        // ApplyExplosionDamage can fire them later.
        foreach (Attack attack in explosionAttacks) {
            attack.Initialize(owner, equipment, weapon, primaryHand);
        }
        SetCurrentOwner(owner);
        // Returns the stick state to unattached, which also makes the body non-kinematic again.
        stick.Initialize(this);
        penetration.Initialize();
        TryUpdateHomingTarget();
        if (onInitialize != null) {
            onInitialize(this);
        }
        if (animation.supported && animation.resetTrigger.Length > 0) {
            foreach (Animator refAnimator in animation.animators) {
                refAnimator.SetTrigger(animation.resetTrigger);
            }
        }
        if (scale.supported) {
            scale.Reset(this);
            scale.Grow();
        }
        impacted.Clear();
        foreach (Collider collider in colliders) {
            collider.enabled = true;
        }
    }

    /// <summary>
    /// When the capability is not used, seekerTarget keeps whatever value it already had.
    /// </summary>
    private void TryUpdateHomingTarget() {
        if (!seeker.TryUseCapability(originalOwner)) {
            return;
        }
        Vector3 origin = transform.position;
        Vector3 facing = transform.forward;
        seekerTarget = seeker.FindTarget(originalOwner, weapon, userOwned, origin, facing);
    }

    /// <summary>
    /// Uses the runtime type of the owner, not its team, to choose the layer and the user or AI
    /// object set. Exactly one of the two GameObject sets ends up active.
    /// </summary>
    private void SetCurrentOwner(Player owner) {
        userOwned = owner is UserPlayer;
        Layer layer = userOwned ? userOwnedLayer : aiOwnedLayer;
        foreach (Transform t in gameObject.GetComponentsInChildren<Transform>(true)) {
            t.gameObject.layer = layer.Index;
        }
        foreach (GameObject obj in userActivated) {
            obj.SetActive(userOwned);
        }
        foreach (GameObject obj in aiActivated) {
            obj.SetActive(!userOwned);
        }
    }

    /// <summary>
    /// Yaw only, uniform in [−maxDeviation, maxDeviation] degrees; e.g. 10 gives a turn between −10
    /// and 10 degrees about the up axis.
    /// </summary>
    private static Quaternion RandomDeviation(float maxDeviation) {
        float x = 0f;
        float y = Random.Range(-1f, 1f) * maxDeviation;
        float z = 0f;
        return Quaternion.Euler(x, y, z);
    }

    /// <summary>
    /// Order per frame is homing, stick following, lifetime, then scale.
    /// </summary>
    protected void Update() {
        if (seeker.updateTargetContinuously) {
            TryUpdateHomingTarget();
        }
        if (seeker.supported && seekerTarget != null) {
            UpdateHoming();
        }
        if (stick.HasCapability(originalOwner)) {
            stick.Update(this);
        }
        StepLife();
        if (scale.supported) {
            scale.Update();
            // With scale support StepLife never expires the projectile. Once life is below zero, a
            // growing projectile is halted and starts to shrink; IsGrowing turns false after that,
            // so this happens once. Expire runs when the shrink reaches zero.
            bool activeExpiring = lifeRemaining < 0f;
            if (activeExpiring && scale.IsGrowing()) {
                body.velocity = Vector3.zero;
                scale.Shrink();
            }
            if (scale.HasExpired()) {
                Expire();
            }
        }
    }

    private void UpdateHoming() {
        Vector3 destination = seekerTarget.position;
        UpdateHoming(destination);
    }

    /// <summary>
    /// Homing strength comes from the curve evaluated at 1 − life ratio, running from 0 at launch
    /// to 1 at the end of life. Example: rotationSpeed 180 and a curve value of 0.5 allow 90
    /// degrees per second, scaled by the frame time. The speed is kept and only the direction of
    /// the velocity is replaced.
    /// </summary>
    private void UpdateHoming(Vector3 destination) {
        float completion = GetLifeRatio();
        float strengthRatio = seeker.strengthAcrossTime.Evaluate(1.0f - completion);
        float homingSpeed = seeker.rotationSpeed * strengthRatio;
        float step = Time.deltaTime * homingSpeed;
        Vector3 position = transform.position;
        Vector3 relative = destination - position;
        Vector3 direction = relative.normalized;
        Quaternion target = Quaternion.LookRotation(direction);
        Quaternion turned = Quaternion.RotateTowards(body.rotation, target, step);
        body.MoveRotation(turned);
        float currentSpeed = body.velocity.magnitude;
        Vector3 updatedDirection = turned * Vector3.forward;
        Vector3 updated = updatedDirection * currentSpeed;
        body.velocity = updated;
    }

    /// <summary>
    /// The negative check stops the countdown once it is past zero, so with a positive life the
    /// expiry normally happens on a single frame.
    /// </summary>
    private void StepLife() {
        if (lifeRemaining < 0f) {
            return;
        }
        lifeRemaining -= Time.deltaTime;
        if (lifeRemaining > 0f) {
            return;
        }
        if (scale.supported) {
            return;
        }
        Expire();
    }

    /// <summary>
    /// Explodes at the current position when allowed, then passes the projectile either to onExpire
    /// or to Destroy.
    /// </summary>
    private void Expire() {
        if (explodeOnExpire) {
            Explode();
        }
        if (onExpire != null) {
            onExpire(this);
        } else {
            Destroy();
        }
    }
    
    /// <summary>
    /// The effects, decal and damage zone are placed at the origin under the level's temporary
    /// root, and the zone receives the original owner and weapon for attribution.
    /// </summary>
    private void SpawnBurn(Vector3 origin) {
        Level level = Level.current;
        Transform root = level.temporaryRoot;
        burn.effects.TryFireAndCleanup(root, origin, Quaternion.identity);
        if (burn.decal != null) {
            DecalManager.SpawnDecalOnGround(burn.decal, origin);
        }
        DamageZone zone = Instantiate(burn.prefab);
        zone.owner = originalOwner;
        zone.weapon = weapon;
        Transform zoneTransform = zone.transform;
        zoneTransform.position = origin;
        zoneTransform.rotation = Quaternion.identity;
        zoneTransform.parent = Level.current.temporaryRoot;
    }

    /// <summary>
    /// With no collider and a zero normal only area damage is applied; damageSource, when set,
    /// moves the damage point but not the visual effects.
    /// </summary>
    public void Explode() {
        Vector3 origin = transform.position;
        Quaternion rotation = transform.rotation;
        if (damageSource != null) {
            origin = damageSource.position;
        }
        ApplyExplosionDamage(null, origin, Vector3.zero);
        CreateExplosionEffects(origin, rotation);
    }

    /// <summary>
    /// The projectile's forward direction serves as the impact normal for the hit target.
    /// </summary>
    public void Explode(Collider collider) {
        Vector3 origin = transform.position;
        Vector3 forward = transform.forward;
        Quaternion rotation = transform.rotation;
        ApplyExplosionDamage(collider, origin, forward);
        CreateExplosionEffects(origin, rotation);
    }

    public void Explode(Collision collision) {
        Vector3 origin = transform.position;
        Quaternion rotation = transform.rotation;
        Vector3 forward = transform.forward;
        Collider collider = collision.collider;
        ApplyExplosionDamage(collider, origin, forward);
        CreateExplosionEffects(origin, rotation);
    }

    /// <summary>
    /// Burn, when used, spawns its zone and scales both forces, e.g. an areaForce of 10 with the
    /// default multiplier 0.5 becomes 5. A collider with a parent Target gets impact force and
    /// impact damage before area damage, with its destructible passed along; every other case
    /// applies area damage only.
    /// </summary>
    public void ApplyExplosionDamage(Collider collider, Vector3 origin, Vector3 normal) {
        DamageProperties adjustedDamage = damage;
        if (burn.TryUseCapability(originalOwner)) {
            SpawnBurn(origin);
            adjustedDamage.areaForce *= burn.forceMultiplier;
            adjustedDamage.impactForce *= burn.forceMultiplier;
        }
        if (collider != null) {
            Target target = collider.GetComponentInParent<Target>();
            if (target != null) {
                Destructible destructible = target.destructible;
                destructible.ApplyImpactForce(origin, normal, adjustedDamage);
                destructible.DealImpactDamage(origin, normal, adjustedDamage, originalOwner, weapon);
                DamageUtil.DetectAreaDamageImpacts(adjustedDamage, origin, originalOwner, weapon, destructible);
            }
            else {
                DamageUtil.DetectAreaDamageImpacts(adjustedDamage, origin, originalOwner, weapon, null);
            }
        }
        else {
            DamageUtil.DetectAreaDamageImpacts(adjustedDamage, origin, originalOwner, weapon, null);
        }

        // Every explosion attack fires with the weapon's adjusted cooldown on each explosion.
        foreach (Attack attack in explosionAttacks) {
            attack.FireAttack(weapon.AdjustedCooldownDuration(), 1f);
        }
    }

    /// <summary>
    /// The explosion effect is fetched from the pool only when the pool has a prototype; sound,
    /// level noise and camera shake happen regardless.
    /// </summary>
    private void CreateExplosionEffects(Vector3 origin, Quaternion rotation) {
        TryEmit(explosionSound);
        if (explosions.prototype != null) {
            FireExplosion(origin, rotation);
        }
        Level.current.NoiseEmitted(origin, explosionNoise);
        Level.current.cameraControl.decayShake.ApplyShake(explosionShake);
    }

    /// <summary>
    /// Colliders are disabled first so no more contacts arrive while the handler or Unity tears the
    /// object down.
    /// </summary>
    public void Destroy() {
        foreach (Collider col in colliders) {
            col.enabled = false;
        }
        if (onDestroy != null) {
            onDestroy(this);
        } else {
            Destroy(gameObject);
        }
    }

    protected void TryEmit(AudioEmitter emitter) {
        if (emitter != null) {
            emitter.Emit();
        }
    }

    /// <summary>
    /// Only the layers and the active sets change here; originalOwner still receives credit for the
    /// damage.
    /// </summary>
    public void Deflect(Quaternion rotation, Player owner) {
        SetCurrentOwner(owner);
        Deflect(rotation);
    }

    /// <summary>
    /// The deflected shot gets a new random speed and a full new lifetime along the given rotation.
    /// </summary>
    public void Deflect(Quaternion rotation) {
        transform.rotation = rotation;
        float speed = Random.Range(minSpeed, maxSpeed);
        body.velocity = rotation * Vector3.forward * speed;
        lifeRemaining = Random.Range(minLife, maxLife);
        lifeInitial = lifeRemaining;
    }

    /// <summary>
    /// A hit on an evading destructible shows the evaded text and returns true, which ends
    /// OnTriggerEnter before any other handling.
    /// </summary>
    private bool TryMissDodgingDestructible(Collider collider) {
        Target target = collider.GetComponentInParent<Target>();
        if (target == null) {
            return false;
        }
        if (target.destructible.evading) {
            Vector3 position = collider.transform.position;
            Level.current.DisplayEvadedText(position);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Works like the destructible check but for a dodging UserPlayer; these two checks run only
    /// for trigger contacts, not for collisions.
    /// </summary>
    private bool TryMissDodgingUser(Collider collider) {
        UserPlayer player = collider.GetComponentInParent<UserPlayer>();
        if (player == null) {
            return false;
        }
        if (player.IsDodging()) {
            Vector3 position = collider.transform.position;
            Level.current.DisplayEvadedText(position);
            return true;
        }
        return false;
    }
    
    /// <summary>
    /// The normal runs from the hit collider's origin to the projectile, not from a surface point.
    /// The reflection is flattened to the horizontal plane with the speed kept, e.g. velocity
    /// (10,0,0) against normal (−1,0,0) becomes (−10,0,0). Ownership passes to the field's owner.
    /// </summary>
    private bool TryReflectOnCharacterForcefield(Collider collider) {
        CharacterForcefield field = collider.GetComponentInParent<CharacterForcefield>();
        if (field == null) {
            return false;
        }
        if (!field.CanDeflect()) {
            return false;
        }
        Vector3 hitPosition = collider.transform.position;
        Vector3 position = transform.position;
        Vector3 relative = position - hitPosition;
        Vector3 normal = relative.normalized; 
        field.HitForcefield(normal);
        Vector3 velocity = body.velocity;
        float originalMagnitude = velocity.magnitude;
        Vector3 reflection = Vector3.Reflect(velocity, normal);
        reflection.y = 0.0f;
        body.velocity = reflection.normalized * originalMagnitude;
        body.rotation = Quaternion.LookRotation(reflection);
        SetCurrentOwner(field.GetOwner());
        return true;
    }

    /// <summary>
    /// Uses the velocity the rigidbody has at callback time, drops its vertical part and keeps the
    /// speed. Only the first replenishingBounces bounces restore the full lifetime; with the
    /// default 1 only the first does.
    /// </summary>
    private bool TryBounce(Collision collision) {
        if (!bounce.TryUseCapability(collision.collider, originalOwner)) {
            return false;
        }
        Vector3 velocity = body.velocity;
        float originalMagnitude = velocity.magnitude;
        Vector3 flattened = new Vector3(velocity.x, 0.0f, velocity.z);
        body.velocity = flattened.normalized * originalMagnitude;
        body.rotation = Quaternion.LookRotation(flattened);
        if (bounces < bounce.replenishingBounces) {
            lifeRemaining = lifeInitial;
        }
        bounces++;
        if (bounce.sound != null) {
            bounce.sound.Emit();
        }
        return true;
    }
    
    /// <summary>
    /// Trigger contacts carry no normal, so the surface is found with a sweep. Returns true
    /// whenever the capability applies, even if the sweep finds nothing, so OnTriggerEnter stops
    /// here in both cases.
    /// </summary>
    private bool TryBounce(Collider collider) {
        if (!bounce.TryUseCapability(collider, originalOwner)) {
            return false;
        }
        if (TryReflectOnCollisionHit(collider, true)) {
            if (bounces < bounce.replenishingBounces) {
                lifeRemaining = lifeInitial;
            }
            bounces++;
            if (bounce.sound != null) {
                bounce.sound.Emit();
            }
        }
        return true;
    }

    /// <summary>
    /// Steps back two fixed physics steps along the velocity and sweeps forward to find the
    /// surface. Example: velocity (20,0,0) with a fixed step of 0.02 backs up 0.8 units and sweeps
    /// 0.8. The position is restored on both paths.
    /// </summary>
    private bool TryReflectOnCollisionHit(Collider collider, bool flatten) {
        Vector3 velocity = body.velocity;
        Vector3 direction = velocity.normalized;
        float speed = velocity.magnitude;
        Vector3 step = 2.0f * velocity * Time.fixedDeltaTime;
        float length = step.magnitude;
        transform.position -= step;
        RaycastHit hit;
        if (body.SweepTest(direction, out hit, length)) {
            Vector3 normal = hit.normal;
            Vector3 reflection = Vector3.Reflect(velocity, normal);
            if (flatten) {
                reflection.y = 0.0f;
            }
            body.velocity = reflection.normalized * speed;
            body.rotation = Quaternion.LookRotation(reflection);
            transform.position += step;
            return true;
        }
        transform.position += step;
        return false;
    }

    private static Vector3 ReflectOnCollider(Collider target, Vector3 origin, Vector3 velocity) {
        Vector3 direction = velocity.normalized;
        Ray ray = new Ray(origin, direction);
        RaycastHit hit;
        if (target.Raycast(ray, out hit, Mathf.Infinity)) {
            return Vector3.Reflect(velocity, hit.normal);
        }
        Debug.LogWarning("ReflectOnCollider failed", target);
        return velocity;
    }

    /// <summary>
    /// Runs the chain for solid collisions: forcefield reflection, marking, triggering, sticking,
    /// bouncing, then impact; each successful earlier step ends the handling.
    /// </summary>
    private void OnCollisionEnter(Collision collision) {
        Collider other = collision.collider;
        if (!gameObject.activeInHierarchy) {
            return;
        }
        if (TryReflectOnCharacterForcefield(other)) {
            return;
        }
        TryMark(collision.collider);
        TryTrigger(collision.collider);
        if (stick.TryStick(collision.collider, this)) {
            return;
        }
        if (TryBounce(collision)) {
            return;
        }
        if (ShouldImpact(other, collision.rigidbody)) {
            Impact(collision);
        }
    }

    /// <summary>
    /// Same chain as for collisions, preceded by the two dodge checks and using the collider
    /// overload of bounce and impact.
    /// </summary>
    private void OnTriggerEnter(Collider colliderHit) {
        if (!gameObject.activeInHierarchy) {
            return;
        }
        if (TryMissDodgingDestructible(colliderHit) || TryMissDodgingUser(colliderHit)) {
            return;
        }
        if (TryReflectOnCharacterForcefield(colliderHit)) {
            return;
        }
        TryMark(colliderHit);
        TryTrigger(colliderHit);
        if (stick.TryStick(colliderHit, this)) {
            return;
        }
        if (TryBounce(colliderHit)) {
            return;
        }
        if (ShouldImpact(colliderHit, colliderHit.attachedRigidbody)) {
            Impact(colliderHit);
        }
    }

    /// <summary>
    /// Calls the trigger hook on every physics step while an allowed collider overlaps, not just on
    /// entry.
    /// </summary>
    private void OnTriggerStay(Collider other) {
        if (!gameObject.activeInHierarchy) {
            return;
        }
        TryTrigger(other);
    }
    
    private void TryTrigger(Collider other) {
        if (!ShouldTrigger(other)) {
            return;
        }
        if (onTrigger != null) {
            onTrigger(this, other);
        }
    }

    private void TryMark(Collider collider) {
        marker.TryMark(collider, IsUserOwned(), originalOwner, weapon, transform.position);
    }
    
    /// <summary>
    /// The duplicate check applies only to colliders with a rigidbody. Example: a collider on layer
    /// 8 gives the mask 1 &lt;&lt; 8 = 256, which must be set in impactLayers.
    /// </summary>
    private bool ShouldImpact(Collider collider, Rigidbody rigidbody) {
        if (rigidbody != null && impacted.Contains(rigidbody)) {
            Debug.LogWarning($"({Time.frameCount}) {this} already collided with: {rigidbody}", rigidbody);
            return false;
        }
        int layer = collider.gameObject.layer;
        int mask = 1 << layer;
        if ((impactLayers & mask) == 0) {
            return false;
        }
        return true;
    }
    
    private bool ShouldTrigger(Collider collider) {
        int layer = collider.gameObject.layer;
        int mask = 1 << layer;
        if ((triggerLayers & mask) == 0) {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Collision impacts never penetrate, and destroyOnImpact removes the projectile here even when
    /// scale support is on.
    /// </summary>
    private void Impact(Collision collision) {
        if (explodeOnImpact) {
            Explode(collision);
        }
        if (onImpactCollision != null) {
            onImpactCollision(this, collision);
        }
        OnImpacted(collision.collider, false);
        if (destroyOnImpact) {
            Destroy();
        }
    }
    
    /// <summary>
    /// Penetration is checked first, and a successful check counts one use. A penetrating hit or
    /// scale support keeps the projectile alive; with scale support OnImpacted starts the shrink,
    /// which later leads to Expire.
    /// </summary>
    public void Impact(Collider collider) {
        bool penetrates = penetration.TryUseCapability(collider, originalOwner);
        if (explodeOnImpact) {
            Explode(collider);
        }
        if (onImpactCollider != null) {
            onImpactCollider(this, collider);
        }
        OnImpacted(collider, penetrates);
        bool destroy = destroyOnImpact && !penetrates && !scale.supported;
        if (destroy) {
            Destroy();
        }
    }
    
    /// <summary>
    /// Records the rigidbody so it is not hit again. Collider disabling, stopping and shrinking are
    /// skipped for penetrating hits, and a soft or hard sound is chosen from the collider.
    /// </summary>
    private void OnImpacted(Collider hitCollider, bool penetrates) {
        if (hitCollider.attachedRigidbody != null) {
            impacted.Add(hitCollider.attachedRigidbody);
        }
        if (disableCollidersOnImpact && !penetrates) {
            foreach (Collider col in colliders) {
                col.enabled = false;
            }
        }
        if (stopOnImpact && !penetrates) {
            body.velocity = Vector3.zero;
            body.angularVelocity = Vector3.zero;
        }
        if (DamageUtil.IsSoftHit(hitCollider)) {
            TryEmit(softHitSound);
        } else {
            TryEmit(hardHitSound);
        }
        if (animation.supported && animation.impactTrigger.Length > 0) {
            foreach (Animator refAnimator in animation.animators) {
                refAnimator.SetTrigger(animation.impactTrigger);
            }
        }
        if (!penetrates && scale.supported) {
            scale.Shrink();
        }
    }

    /// <summary>
    /// Returns a finished explosion to the pool, and destroys it when the pool does not accept it.
    /// </summary>
    private void DeactivateExplosion(Effect explosion) {
        if (!explosions.OfferObject(explosion)) {
            Destroy(explosion.gameObject);
        }
    }

    private void FireExplosion(Vector3 origin, Quaternion rotation) {
        Effect explosion = explosions.GetObject();
        explosion.expireHandler = DeactivateExplosion;
        explosion.Fire(origin, rotation);
        // Parenting to the projectile's parent lets the explosion outlive the projectile when it
        // is destroyed.
        explosion.transform.parent = transform.parent;
    }

    public bool IsUserOwned() {
        return this.userOwned;
    }
    
    [System.Serializable]
    public class AnimatorCapability : Capability {
        public Animator[] animators;
        public string resetTrigger = "Reset";
        public string impactTrigger = "Impact";
    }
        
    /// <summary>
    /// alpha moves between 0 (minScale) and 1 (maxScale) at ±1 / duration per second, e.g. a
    /// duration of 0.5 changes it by 2 per second and grows fully in half a second.
    /// </summary>
    [System.Serializable]
    public class ScaleCapability : Capability {
        public Transform target;
        public Vector3 minScale;
        public Vector3 maxScale;
        public float duration;
        public Behaviour[] shrinkDisabled;
        private float alpha;
        private float velocity;

        /// <summary>
        /// A missing target switches scale support off for the projectile, and the Update methods
        /// of both the projectile and the capability then skip it.
        /// </summary>
        public void Reset(Projectile source) {
            alpha = 0f;
            velocity = 0f;
            if (target == null) {
                Debug.LogWarning("Scale target was null. Disabling scale support", source);
                supported = false;
            } else {
                target.localScale = minScale;
            }
            foreach (Behaviour behaviour in shrinkDisabled) {
                behaviour.enabled = true;
            }
        }

        public void Grow() {
            velocity = 1f / duration;
            foreach (Behaviour behaviour in shrinkDisabled) {
                behaviour.enabled = true;
            }
        }

        /// <summary>
        /// Disables the listed behaviours while shrinking; Grow and Reset enable them again.
        /// </summary>
        public void Shrink() {
            velocity = -1f / duration;
            foreach (Behaviour behaviour in shrinkDisabled) {
                behaviour.enabled = false;
            }
        }

        public void Update() {
            if (!supported) {
                return;
            }
            alpha += Time.deltaTime * velocity;
            alpha = Mathf.Clamp01(alpha);
            UpdateScale();
        }

        private void UpdateScale() {
            target.localScale = Vector3.Lerp(minScale, maxScale, alpha);
        }

        public bool IsGrowing() {
            return velocity > 0f;
        }

        public bool IsShrinking() {
            return velocity < 0f;
        }

        /// <summary>
        /// True only after a shrink has brought alpha down to zero, never at the start when alpha
        /// is zero but growing.
        /// </summary>
        public bool HasExpired() {
            if (IsShrinking() && alpha <= 0f) {
                return true;
            }
            return false;
        }
    }
    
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
    
    [System.Serializable]
    public class StickCapability : MutationCapability {

        [SerializeField]
        public LayerMask layersUserOwned;
        [SerializeField]
        public LayerMask layersAiOwned;
        [SerializeField]
        public AudioEmitter sound;
        [SerializeField]
        public Decal decal;
        [SerializeField]
        public EffectPool effects;
        [SerializeField]
        public GameObject[] deactivated;
        private Vector3 offset;
        private Quaternion deviation;
        private Transform target;
        private bool active;

        public void Initialize(Projectile projectile) {
            SetActivated(false, projectile);
        }
        
        private void SetActivated(bool active, Projectile projectile) {
            this.active = active;
            projectile.body.isKinematic = active;
            foreach (GameObject obj in deactivated) {
                obj.SetActive(!active);
            }
        }
        
        /// <summary>
        /// Refuses while already stuck, so a projectile sticks to at most one thing until it is
        /// released or initialized again.
        /// </summary>
        public bool TryStick(Collider collider, Projectile projectile) {
            if (active) {
                return false;
            }
            Player player = projectile.originalOwner;
            if (!TryUseCapability(collider, player)) {
                return false;
            }
            Vector3 position = projectile.transform.position; 
            Quaternion rotation = projectile.transform.rotation;
            SpawnEffects(position);
            projectile.body.velocity = Vector3.zero;
            target = collider.transform;
            // Offset and relative rotation are stored in the target's space so that Update can
            // follow the target when it moves or turns.
            offset = target.InverseTransformPoint(position);
            deviation = Quaternion.Inverse(target.rotation) * rotation;
            SetActivated(true, projectile);
            return true;
        }

        public void Update(Projectile projectile) {
            if (!active) {
                return;
            }
            // A destroyed target releases the projectile, making its body dynamic again.
            if (target != null) {
                projectile.transform.position = target.TransformPoint(offset);
                projectile.transform.rotation = target.rotation * deviation;
            }
            else {
                SetActivated(false, projectile); 
            }
        }

        /// <summary>
        /// Chooses the layer mask by the owner's team, unlike SetCurrentOwner, which tests the
        /// player type.
        /// </summary>
        public bool TryUseCapability(Collider collider, Player owner) {
            bool isUser = owner.team == Team.User;
            LayerMask layers = isUser ? layersUserOwned : layersAiOwned;
            if (!MatchesLayer(collider.gameObject, layers)) {
                return false;
            }
            return TryUseCapability(owner);
        }

        private void SpawnEffects(Vector3 origin) {
            Level level = Level.current;
            Transform root = level.temporaryRoot;
            Quaternion zeroRotation = Quaternion.identity;
            effects.TryFireAndCleanup(root, origin, zeroRotation);
            DecalManager.SpawnDecalOnGround(decal, origin);
            if (sound != null) {
                sound.Emit();
            }
        }
    }
    
    [System.Serializable]
    public class BounceCapability : MutationCapability {
        
        [SerializeField]
        public LayerMask layers;
        [SerializeField]
        public AudioEmitter sound;
        [SerializeField]
        public int replenishingBounces = 1;

        public bool TryUseCapability(Collider collider, Player owner) {
            if (!MatchesLayer(collider.gameObject, layers)) {
                return false;
            }
            return TryUseCapability(owner);
        }
    }
    
    /// <summary>
    /// Lets a projectile pass through up to maxPenetrations matching colliders. The count is
    /// checked before the layer and is increased only when all checks pass, e.g. with 1 the first
    /// qualifying hit penetrates and every later one returns false.
    /// </summary>
    [System.Serializable]
    public class PenetrationCapability : MutationCapability {
        
        [SerializeField]
        public LayerMask layers;
        [SerializeField]
        public int maxPenetrations = 1;
        private int timesPenetrated;
        
        public void Initialize() {
            timesPenetrated = 0;
        }
        
        public bool TryUseCapability(Collider collider, Player owner) {
            if (timesPenetrated >= maxPenetrations) {
                return false;
            }
            if (!MatchesLayer(collider.gameObject, layers)) {
                return false;
            }
            if (!TryUseCapability(owner)) {
                return false;
            }
            timesPenetrated += 1;
            return true;
        }
    }

    /// <summary>
    /// Hook signatures; each receives the projectile so that one handler can serve many instances.
    /// </summary>
    public delegate void DeflectHandler(Projectile source);

    public delegate void DestructionHandler(Projectile source);

    public delegate void ExpireHandler(Projectile source);

    public delegate void ImpactColliderHandler(Projectile source, Collider collider);

    public delegate void ImpactCollisionHandler(Projectile source, Collision collision);

    public delegate void InitializeHandler(Projectile source);

    public delegate void TriggerHandler(Projectile source, Collider other);
}

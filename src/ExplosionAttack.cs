/*
 * Applies an instantaneous spherical attack centred on this object's transform. Firing plays
 * effects and hands off to the base attack. If the deflect capability is ready, it also starts a
 * short coroutine that turns nearby projectiles around. On completion it may use the burn
 * capability to leave a damage zone, effects and a decal, and scale knockback down. It then fires
 * hit explosions and applies area damage. The deflect radius, the range and the area test all use
 * damageProperties.areaOfEffect.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DrasaTro.Util;

public class ExplosionAttack : AttackAdapter {

    [System.Serializable]
    public class DeflectCapability : MutationCapability {
        [SerializeField]
        public AudioEmitter sound;
        [SerializeField]
        public LayerMask layersUser;
        [SerializeField]
        public LayerMask layersAi;
        [SerializeField]
        public bool towardsCursor = true;
        [SerializeField]
        public float duration = 0.1f;
        [SerializeField]
        public bool changesOwner = true;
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

    [Header("Hit Effects")]

    public EffectPool hitExplosions;

    [Capability]
    [Header("Capabilities")]

    public DeflectCapability deflect;

    [Capability]
    public BurnCapability burn;

	public override void BuildAttackDescription (List<object> description, Weapon owner)
	{
        // Adds no entries and throws, so no description can be built for this attack.
        throw new UnityException("No description build for Explosion Attack");
	}

    protected override void FireMuzzleFlash() {
        if (!OnlyUserEmitsNoise || IsUserEquipped()) {
            Vector3 position = owner.meleeAttackSource.position;
            Level.current.NoiseEmitted(position, noise);
        }
    }

    public override bool CanAttack() {
        return true;
    }
		
	public override float TravelSpeed(float alpha) {
		// The hit test is momentarily.
		return Mathf.Infinity;
    }

    public override Vector3 GetOrigin() {
        return transform.position;
    }

    public override bool IsOutsideAreaOfEffect(Vector3 position) {
        Vector3 origin = GetOrigin();
        float distance = Vector3.Distance(position, origin);
        // The comparison is strictly greater, so a point on the boundary is inside: with
        // areaOfEffect 5, distance 5 is inside and 5.01 is outside.
        return distance > damageProperties.areaOfEffect;
    }

    protected override float AttackRange(float alpha) {
        return damageProperties.areaOfEffect;
    }

    public override void FireAttack(float duration, float attackSpeed) {

        PlayEffects(duration, attackSpeed);

        base.FireAttack(duration, attackSpeed);

        if (deflect.IsCapabilityReady(owner)) {
            StartCoroutine(DeflectProjectilesContinuously());
        }
    }

    /// <summary>
    /// Deflects once at once, then once per frame until deflect.duration seconds pass; with a
    /// duration of 0 only the first scan happens.
    /// </summary>
    public IEnumerator DeflectProjectilesContinuously() {
        DeflectProjectiles();
        float duration = deflect.duration;
        float end = Time.time + duration;
        while (Time.time < end) {
            yield return null;
            DeflectProjectiles();
        }
    }

    void DeflectProjectiles() {
        Transform source = transform;
        Vector3 position = source.position;

        Dictionary<Projectile, DamageUtil.Hit> projectileHits = 
            new Dictionary<Projectile, DamageUtil.Hit>();

        float radius = damageProperties.areaOfEffect;
        LayerMask layers = IsUserEquipped() ? deflect.layersUser : deflect.layersAi;
        Collider[] colliders = Physics.OverlapSphere(position, radius, layers);
        foreach(Collider collider in colliders) {
            if (!collider.enabled) {
                continue;
            }
            // Each collider's contact point is tested against the radius again, and colliders
            // whose contact lies beyond areaOfEffect are dropped.
            Vector3 contact = DamageUtil.ColliderContact(position, collider);
            if (IsOutsideAreaOfEffect(contact)) {
                continue;
            }
            DamageUtil.CollectHitProjectile(projectileHits, contact, collider, position);
        }

        if (projectileHits.Count <= 0) {
            return;
        }

        // The capability is used only when at least one projectile was found, and once per scan
        // however many are deflected.
        if (!deflect.TryUseCapability(owner)) {
            return;
        }

        DeflectProjectiles(projectileHits);
    }

    protected override void CompleteAttack() {

        Transform source = transform;
        Vector3 position = source.position;

        DamageProperties modified = damageProperties;

        // The forces are scaled on modified, which is what the area damage below receives.
        if (TryUseBurn()) {
            SpawnBurn(source);
            modified.areaForce *= burn.forceMultiplier;
            modified.impactForce *= burn.forceMultiplier;
        }

        Transform root = Level.current.temporaryRoot;
        hitExplosions.TryFireAndCleanup(root, position);

        DamageUtil.DetectAreaDamageImpacts(modified, position, owner, weapon);
    }

    bool TryUseBurn() {
        return burn.TryUseCapability(owner);
    }

    void SpawnBurn(Transform source) {
        float forwardOffset = 0f;
        Vector3 offset = source.forward * forwardOffset;
        Vector3 spawnPosition = source.position + offset;
        
        Level level = Level.current;
        Transform root = level.temporaryRoot;
        burn.effects.TryFireAndCleanup(root, spawnPosition, source.rotation);

        if (burn.decal != null) {
            // The decal's prefab rotation is applied after the source rotation, so it keeps its
            // authored tilt relative to the blast.
            Quaternion decalRotation = source.rotation * burn.decal.transform.rotation;
            DecalManager.SpawnDecalOnGround(burn.decal, spawnPosition, decalRotation);
        }

        // The zone takes this attack's owner and weapon and sits under the temporary root at the
        // blast's position and rotation.
        DamageZone zone = Object.Instantiate<DamageZone>(burn.prefab);
        zone.owner = owner;
        zone.weapon = weapon;
        Transform zoneTransform = zone.transform;
        zoneTransform.position = spawnPosition;
        zoneTransform.rotation = source.rotation;
        zoneTransform.parent = Level.current.temporaryRoot;
    }

    void DeflectProjectiles(
        Dictionary<Projectile, DamageUtil.Hit> projectileHits
    ) {
        Vector3 worldTargeted = CursorPosition();

        foreach(var hit in projectileHits) {
            Projectile projectile = hit.Key;
            if (!projectile.canBeDeflected) {
                continue;
            }
            Vector3 contact = hit.Value.point;
            // towardsCursor sends every projectile along the line from the origin to the cursor;
            // otherwise each one is pushed away from the origin through its own position.
            // changesOwner decides whether the projectile passes to this owner.
            if (deflect.towardsCursor) {
                Vector3 origin = GetOrigin();
                Vector3 forward = worldTargeted - origin;
                Quaternion forwardRotation = Quaternion.LookRotation(forward);
                if (deflect.changesOwner) {
                    projectile.Deflect(forwardRotation, owner);
                } else {
                    projectile.Deflect(forwardRotation);
                }
            } else {
                Vector3 origin = GetOrigin();
                Vector3 target = projectile.transform.position;
                Vector3 forward = target - origin;
                Quaternion forwardRotation = Quaternion.LookRotation(forward);
                if (deflect.changesOwner) {
                    projectile.Deflect(forwardRotation, owner);
                } else {
                    projectile.Deflect(forwardRotation);
                }
            }
            // Sound and hit explosion play once for each deflected projectile, at its contact
            // point.
            TryEmit(deflect.sound);
            Transform root = Level.current.temporaryRoot;
            hitExplosions.TryFireAndCleanup(root, contact);
        }
    }

}

/*
 * Fires an instant electric arc that strikes the targets nearest the cursor within a thick sphere
 * sweep ahead of the weapon, optionally bouncing to further targets. CompleteAttack sweeps a
 * nearly level forward direction and gathers destructible and rigidbody hits that are in range and
 * not blocked. It hands the preferred kind to ImpactClosestDestructible or ImpactClosestRigidbody,
 * which pick targets with FindClosest, light one entry of beams per strike, and apply damage or
 * force. FindClosest is public and static and also serves BeamAttack's homing.
 */
using System;
using System.Collections.Generic;
using DrasaTro.Util;
using UnityEngine;
using UnityEngine.Serialization;

public class ElectricAttack : AttackAdapter {
    public EffectPool muzzleFlashes;
    public EffectPool hitExplosions;

    public LayerMask aiHitLayers;
    public LayerMask userHitLayers;

    /// <summary>
    /// Both masks carry the same former name, so data saved under it fills both, giving AI and user
    /// the same blocking layers until one is changed.
    /// </summary>
    [FormerlySerializedAs("blockingLayers")]
    public LayerMask aiBlockingLayers;

    [FormerlySerializedAs("blockingLayers")]
    public LayerMask userBlockingLayers;

    /// <summary>
    /// Indexed by strike: entries 0 to maxHits − 1 serve first hits and entries maxHits to
    /// 2·maxHits − 1 serve bounces. With maxHits 1, at least two beams are needed once bounce is
    /// on.
    /// </summary>
    public ElectricalBeam[] beams;

    [Header("Bounce")]
    public bool bounceSupported;
    public MutationType bounceRequirement;

    public float maxDistance = 16;
    /// <summary>
    /// Radius of the forward sweep; maxHits caps the targets struck per first strike and per
    /// bounce.
    /// </summary>
    public float maxRadius = 2;
    public int maxHits = 1;

    public override void BuildAttackDescription(List<object> description, Weapon owner) {
        // With impactDamage 10 and a cooldown of 0.5 seconds, the description shows 20 per second.
        float damagePerSecond = damageProperties.impactDamage / owner.cooldownTime;
        description.Add(new ItemDescriptionProperty("Damage per second", damagePerSecond));
        description.Add(new ItemDescriptionProperty("Range", maxDistance + "m"));
    }

    protected override void FireMuzzleFlash() {
        FireMuzzleFlash(muzzleFlashes);
    }

    private void FireMuzzleFlash(EffectPool pool) {
        var source = pool.root;
        pool.FireAndCleanup(source);

        if (!OnlyUserEmitsNoise || IsUserEquipped()) {
            Level.current.NoiseEmitted(source.position, noise);
        }
    }

    public override bool CanAttack() {
        return true;
    }

    protected override float AttackRange(float alpha) {
        return maxDistance;
    }

    public override bool IsOutsideAreaOfEffect(Vector3 position) {
        return false;
    }

    public override float TravelSpeed(float alpha) {
        return Mathf.Infinity;
    }

    public override Vector3 GetOrigin() {
        return transform.position;
    }

    public Vector3 GetDirection() {
        return transform.forward;
    }

    public Vector3 GetDestination() {
        return CursorPosition();
    }

    public override void FireAttack(float duration, float attackSpeed) {
        PlayEffects(duration, attackSpeed);
        base.FireAttack(duration, attackSpeed);
    }

    /// <summary>
    /// The comparison is strict, so a contact exactly at maxDistance is out of range.
    /// </summary>
    public static bool WithinRange(Vector3 origin, Vector3 contact, float maxDistance) {
        var distance = Vector3.Distance(origin, contact);
        return distance < maxDistance;
    }

    /// <summary>
    /// The sweep starts one radius ahead of origin, while range and blocking are measured from the
    /// true origin to each collider's contact point. A hit is kept only if it is closer than
    /// distance and no blocking layer lies between.
    /// </summary>
    private void SphereCastDetectHits(
        Dictionary<Destructible, DamageUtil.Hit> destructibleHits, 
        Dictionary<Rigidbody, DamageUtil.Hit> rigidbodyHits, 
        Vector3 origin,
        Vector3 direction, 
        LayerMask mask,
        float radius, 
        float distance) {

        Vector3 offsetDirection = direction;
        Vector3 offsetOrigin = origin + offsetDirection * radius;
        Ray ray = new Ray(offsetOrigin, offsetDirection);

        var blockingLayers = IsUserEquipped() ? userBlockingLayers : aiBlockingLayers;

        var castHits = Physics.SphereCastAll(ray, radius, distance, mask);

        foreach (var hit in castHits) {
            var collider = hit.collider;
            if (!collider.enabled) {
                continue;
            }
            var hitPoint = DamageUtil.ColliderContact(origin, collider);
            if (!WithinRange(origin, hitPoint, distance)) {
                continue;
            }
            if (DamageUtil.IsRayBlocked(origin, hitPoint, blockingLayers, collider)) {
                continue;
            }
            if (DamageUtil.CollectHitDestructible(destructibleHits, hitPoint, collider, origin)) {
                continue;
            }
            if (DamageUtil.CollectHitRigidbody(rigidbodyHits, hitPoint, collider, origin)) {
                continue;
            }
        }
    }

    protected override void CompleteAttack() {
        var origin = GetOrigin();
        var direction = GetDirection();
        var muzzle = muzzleFlashes.root;

        // It's not enough to be pointed on the path (or close to), it must be on it.
        direction.y = Mathf.Clamp(direction.y, -0.1f, 0.1f);

        var destructibleHits = new Dictionary<Destructible, DamageUtil.Hit>();
        var rigidbodyHits = new Dictionary<Rigidbody, DamageUtil.Hit>();
        var viableTargetLayers = IsUserEquipped() ? userHitLayers : aiHitLayers;
        SphereCastDetectHits(destructibleHits, rigidbodyHits, origin, direction, viableTargetLayers, maxRadius, maxDistance);
        var damage = damageProperties;
        // Rigidbodies are struck only when no destructible was found, and priority destructibles
        // are chosen over normal ones.
        if (destructibleHits.Count >= 1) {
            var hits = destructibleHits;
            var normal = new List<Destructible>();
            var priority = new List<Destructible>();
            Destructible.AssignPriority(hits.Keys, normal, priority);
            var closestTargets = priority.Count > 0 ? priority : normal;
            ImpactClosestDestructible(closestTargets, origin, muzzle, hits, direction, damage, true);
        } else if (rigidbodyHits.Count >= 1) {
            var hits = rigidbodyHits;
            var closestTargets = hits.Keys;
            ImpactClosestRigidbody(closestTargets, origin, muzzle, hits, direction, damage, true);
        }
    }

    /// <summary>
    /// Unlike BeamAttack's version, this also refuses when there is no equipment. It is asked again
    /// after every first-hit strike.
    /// </summary>
    private bool TryUseBounce() {
        if (!bounceSupported) {
            return false;
        }
        if (bounceRequirement != MutationType.NONE) {
            if (equipment == null) {
                return false;
            }
            if (!IsUserEquipped()) {
                return false;
            }
            var user = owner as UserPlayer;
            var mutations = user.mutations;
            if (!mutations.TryUseMutation(bounceRequirement)) {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Strikes up to maxHits targets, each time the one whose hit point is nearest the cursor, and
    /// removes it from hits so that neither a later pass nor a bounce picks it again. A bounce
    /// calls back with firstHit false, which uses the second half of beams and cannot bounce
    /// further.
    /// </summary>
    private void ImpactClosestDestructible(
        IEnumerable<Destructible> targets, 
        Vector3 origin, 
        Transform source,
        Dictionary<Destructible, DamageUtil.Hit> hits, 
        Vector3 direction, 
        DamageProperties damage, 
        bool firstHit) {

        var remaining = maxHits;
        var dest = GetDestination();
        for (int i = 0; i < remaining; i++) {
            var destructible = FindClosest(dest, targets, hits);
            // Once no candidate is left, hits no longer changes, so the remaining passes find
            // nothing either.
            if (destructible == null) {
                continue;
            }
            var hit = hits[destructible];
            var destTransform = hit.collider.transform;
            var beamIndex = i + (firstHit ? 0 : maxHits);
            var beam = beams[beamIndex];

            var softHit = DamageUtil.IsSoftHit(hit.collider);
            beam.ActivateBeam(origin, source, destTransform, hit.point, softHit);
            ImpactDestructible(destructible, hit.point, direction, damage, owner, weapon);

            hits.Remove(destructible);
            if (firstHit && TryUseBounce()) {
                var hitPoint = destTransform.position;
                ImpactClosestDestructible(targets, hitPoint, destTransform, hits, direction, damage, false);
            }
        }
    }

    /// <summary>
    /// Same selection as ImpactClosestDestructible, except that force is applied before the beam is
    /// shown and the bounce starts from the rigidbody's position.
    /// </summary>
    private void ImpactClosestRigidbody(IEnumerable<Rigidbody> targets, Vector3 origin, Transform source, Dictionary<Rigidbody, DamageUtil.Hit> hits, Vector3 direction, DamageProperties damage, bool firstHit) {
        var remaining = maxHits;
        var dest = GetDestination();
        for (int i = 0; i < remaining; i++) {
            var victim = FindClosest(dest, targets, hits);
            if (victim == null) {
                continue;
            }
            var hit = hits[victim];
            var destTransform = hit.collider.transform;
            var beamIndex = i + (firstHit ? 0 : maxHits);
            var beam = beams[beamIndex];

            bool softHit = DamageUtil.IsSoftHit(hit.collider);
            ImpactRigidbody(victim, hit.point, direction, damage);
            beam.ActivateBeam(origin, source, destTransform, hit.point, softHit);

            hits.Remove(victim);
            if (firstHit && TryUseBounce()) {
                var hitPoint = victim.transform.position;
                ImpactClosestRigidbody(targets, hitPoint, destTransform, hits, direction, damage, false);
            }
        }
        
    }

    /// <summary>
    /// closestDistance starts as NaN, and any comparison with NaN is false, so the first target
    /// with a hit is accepted. A later target replaces it when no farther, so on a tie the later
    /// one wins. Targets missing from hits are skipped, and if none is present the default is
    /// returned.
    /// </summary>
    public static T FindClosest<T>(Vector3 origin, IEnumerable<T> targets, Dictionary<T, DamageUtil.Hit> hits) {
        float closestDistance = Single.NaN;
        T closestTarget = default(T);
        foreach (var target in targets) {
            DamageUtil.Hit hit;
            if (!hits.TryGetValue(target, out hit)) {
                continue;
            }
            float distance = Vector3.Distance(origin, hit.point);
            if (distance > closestDistance) {
                continue;
            }
            closestDistance = distance;
            closestTarget = target;
        }
        if (Single.IsNaN(closestDistance)) {
            return default(T);
        }
        return closestTarget;
    }

    /// <summary>
    /// With maxDistance 16 and maxRadius 2, wire spheres centred 2 and 14 along forward span from
    /// the origin to 16.
    /// </summary>
    protected override void OnDrawGizmosSelected() {
        base.OnDrawGizmosSelected();

        var origin = GetOrigin();
        var direction = GetDirection();
        var radius = maxRadius;
        Vector3 offsetDirection = direction;
        Vector3 offsetOrigin = origin + offsetDirection * radius;
        float offsetDistance = maxDistance - 2 * radius;
        Vector3 target = offsetOrigin + direction * offsetDistance;

        Gizmos.color = new Color(1f, 1f, 0f, 0.5f);
        Gizmos.DrawWireSphere(offsetOrigin, radius);
        Gizmos.DrawWireSphere(target, radius);
        Gizmos.DrawLine(offsetOrigin, target);
    }
}

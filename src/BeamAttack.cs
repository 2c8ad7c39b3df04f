/*
 * Fires an instant beam from the muzzle and damages whatever its path crosses. The path is either
 * a straight line along the randomly deviated aim or, when homing finds a target near the cursor,
 * a circular arc bending toward that target. CompleteAttack drives every shot. It first checks
 * that the muzzle is not inside an obstacle. It then builds a Curve by sphere-casting segment by
 * segment until an obstacle or maxDistance stops it, shows a pooled Beam along the curve's points,
 * and impacts the blocking obstacle and any victims swept along the same segments. Homing and
 * bounce are gated by capability flags and, when a mutation type is set, by the user's mutations,
 * so AI owners get them only when no mutation is set.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using DrasaTro.Util;

public class BeamAttack : AttackAdapter {
    /// <summary>
    /// Pools beams through the scene's ObjectPoolController when one exists, sharing instances per
    /// prototype across weapons. Without a controller it falls back to the base pool and root.
    /// </summary>
    [Serializable]
    public class BeamPool : ObjectPool<Beam> {
        public override Queue<Beam> GetPool() {
            var controller = ObjectPoolController.current;
            if (controller == null) {
                return base.GetPool();
            }
            return controller.beamPools.GetPool(prototype);
        }

        public override Transform GetRoot() {
            var controller = ObjectPoolController.current;
            if (controller == null) {
                return base.GetRoot();
            }
            return controller.transform;
        }
    }

    /// <summary>
    /// Has no fields of its own: the inherited supported and mutation fields are all that
    /// TryUseBounce reads.
    /// </summary>
    [Serializable]
    public class BounceCapability : MutationCapability {

    }

    /// <summary>
    /// The two target masks are picked by IsUserEquipped in GetAutoAimTarget.
    /// </summary>
    [Serializable]
    public class HomingCapability : MutationCapability {
        [SerializeField]
        public LayerMask targetLayersUser;

        [SerializeField]
        public LayerMask targetLayersAi;

        /// <summary>
        /// The distance homing will target enemies.
        /// </summary>
        [SerializeField]
        public float distance = 1f;

        /// <summary>
        /// Lower bound on the arc radius. With the default 10, a target whose exact arc would have
        /// radius 5 gets a wider curve that passes beside it rather than through it.
        /// </summary>
        [SerializeField]
        public float minRadius = 10f;
    }

    /// <summary>
    /// Result of a path computation: points runs from the muzzle to where the path ended, distance
    /// is the length travelled along it, and direction is the initial aim used for pushes. Only the
    /// constructor taking a RaycastHit sets blocked, so hitInfo means something only when blocked
    /// is true.
    /// </summary>
    private class Curve {
        public readonly List<Vector3> points;
        public readonly bool blocked;
        public readonly RaycastHit hitInfo;
        public readonly float distance;
        public readonly Vector3 direction;

        public Curve(List<Vector3> points, Vector3 direction, float distance, RaycastHit hitInfo) {
            this.points = points;
            this.hitInfo = hitInfo;
            this.direction = direction;
            this.distance = distance;
            blocked = true;
        }

        public Curve(List<Vector3> points, Vector3 direction, float distance) {
            this.points = points;
            hitInfo = new RaycastHit();
            this.direction = direction;
            this.distance = distance;
            blocked = false;
        }
    }

    public EffectPool muzzleFlashes;
    public BeamPool beams;
    public Transform beamAnchor;
    public EffectPool explosions;

    [Header("Obstacle Hit")]
    public LayerMask obstacleLayersUser;
    public LayerMask obstacleLayersAi;

    /// <summary>
    /// Radius of the overlap check at the muzzle; if any obstacle is inside it, the shot detonates
    /// at the muzzle and no path or beam is made.
    /// </summary>
    public float obstacleOcclusionRadius = 0.1f;
    /// <summary>
    /// Thickness of the sphere casts that look for obstacles along each path segment.
    /// </summary>
    public float obstacleRayRadius;
    public AudioEmitter obstacleHitSound;
    [Range(0, 1)]
    public float obstacleHitNoise;

    [Header("Victim Hit")]
    public LayerMask victimLayersUser;
    public LayerMask victimLayersAi;

    /// <summary>
    /// Thickness of the victim casts, set apart from the obstacle casts so victims can be caught
    /// wider or narrower than walls.
    /// </summary>
    public float victimRayRadius = 0.1f;
    public AudioEmitter victimHitSound;
    [Range(0, 1)]
    public float victimHitNoise;

    /// <summary>
    /// When false, the victim search stops at the first segment that hits anything and keeps one
    /// hit from it; when true, every segment is swept and all hits are kept.
    /// </summary>
    public bool hitsMultiple;
    /// <summary>
    /// This will reuse existing beams instead of spawning new ones.
    /// </summary>
    public bool reuseBeam;
    /// <summary>
    /// Last beam fired; with reuseBeam it is fired again while still active, otherwise each shot
    /// takes a fresh one from the pool.
    /// </summary>
    private Beam latestBeam;

    /// <summary>
    /// Maximum random angle in degrees per Euler axis. It is used as is without equipment and is
    /// otherwise passed to equipment.GetDeviation.
    /// </summary>
    public float maxDeviation;
    public float maxDistance;

    /// <summary>
    /// Step length for path building: maxDistance 10 with segmentLength 3 takes ceil(10/3) = 4
    /// steps of 3, 3, 3 and 1. Smaller values give smoother arcs but cost more casts.
    /// </summary>
    [Header("Other Settings")]
    public float segmentLength = 1f;

    [Capability]
    public BounceCapability bounce;

    [Capability]
    public HomingCapability homing;

    [Capability]
    public MarkerCapability marker;

    public override void BuildAttackDescription(List<object> description, Weapon owner) {
        description.Add(new ItemDescriptionProperty("Damage", damageProperties.impactDamage));
        description.Add(new ItemDescriptionProperty("Range", maxDistance + "m"));
    }

    /// <summary>
    /// Noise is raised at the muzzle unless OnlyUserEmitsNoise is set and an AI holds the weapon.
    /// </summary>
    protected override void FireMuzzleFlash() {
        var source = muzzleFlashes.root;
        muzzleFlashes.FireAndCleanup(source);

        if (!OnlyUserEmitsNoise || IsUserEquipped()) {
            Level.current.NoiseEmitted(source.position, noise);
        }
    }

    public override bool CanAttack() {
        return true;
    }

    public override void FireAttack(float duration, float attackSpeed) {
        PlayEffects(duration, attackSpeed);
        base.FireAttack(duration, attackSpeed);
    }

    protected override float AttackRange(float alpha) {
        return maxDistance;
    }

    public override bool IsOutsideAreaOfEffect(Vector3 position) {
        return false;
    }

    public override Vector3 GetOrigin() {
        return beams.root.position;
    }

    /// <summary>
    /// The beam has no travel time; its hits are all resolved at once in CompleteAttack.
    /// </summary>
    public override float TravelSpeed(float alpha) {
        return Mathf.Infinity;
    }

    /// <summary>
    /// Expire handler set on every fired beam: cleans it up and returns it to the pool, destroying
    /// it when the pool refuses it.
    /// </summary>
    private void DeactivateBeam(Beam beam) {
        beam.Cleanup();
        if (!beams.OfferObject(beam)) {
            Destroy(beam.gameObject);
        }
    }

    /// <summary>
    /// Returns false when the capability is off. With no mutation type set, the bounce is free for
    /// any owner; otherwise only a user-equipped weapon qualifies, and the user's mutations must
    /// accept the use.
    /// </summary>
    private bool TryUseBounce() {
        if (!bounce.supported) {
            return false;
        }
        if (bounce.mutation != MutationType.NONE) {
            if (!IsUserEquipped()) {
                return false;
            }
            var user = owner as UserPlayer;
            var mutations = user.mutations;
            if (!mutations.TryUseMutation(bounce.mutation)) {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Same gate as TryUseBounce, for homing; it is only asked once GetAutoAimTarget has found a
    /// candidate.
    /// </summary>
    private bool TryUseAutoAim() {
        if (!homing.supported) {
            return false;
        }
        if (homing.mutation != MutationType.NONE) {
            if (!IsUserEquipped()) {
                return false;
            }
            var user = owner as UserPlayer;
            var mutations = user.mutations;
            if (!mutations.TryUseMutation(homing.mutation)) {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// The path starts along the weapon's deviated forward, not toward the cursor. The cursor point
    /// matters only when homing replaces it with a target's hit point.
    /// </summary>
    protected override void CompleteAttack() {
        Vector3 origin = beams.root.position;
        Vector3 destination = CursorPosition();

        bool gotAutoTarget = GetAutoAimTarget(ref destination);

        Quaternion deviation = RandomDeviation(GetDeviation());
        Vector3 direction = deviation * transform.forward;
        LayerMask obstacleMask = IsUserEquipped() ? obstacleLayersUser : obstacleLayersAi;

        // A cast starting inside a collider would not report it, so a muzzle already overlapping
        // an obstacle detonates in place with area damage and builds no path.
        if (Physics.CheckSphere(origin, obstacleOcclusionRadius, obstacleMask)) {
            CreateObstacleHitEffects(origin, direction);

            DamageUtil.DetectAreaDamageImpacts(damageProperties, origin, owner, weapon, null);

            Debug.Log("Inside collider already", this);
            return;
        }

        var bounces = TryUseBounce();
        Curve curve = gotAutoTarget ? 
            ComputeAutoAimCurve(origin, destination, direction, maxDistance, obstacleMask, bounces) :
            ComputeStraightCurve(origin, destination, direction, maxDistance, obstacleMask, bounces);

        // The marker is only offered a collider when the path ended on an obstacle.
        if (curve.blocked) {
            marker.TryMark(curve.hitInfo.collider, IsUserEquipped(), owner, weapon, curve.hitInfo.point);
        }

        // The beam is shown before damage is applied, and the obstacle is impacted before the
        // victims along the same path.
        SpawnBeam(curve, origin);

        ImpactObstacles(curve, direction);
        ImpactVictimsAlongCurve(curve, origin, direction);
    }
    
    /// <summary>
    /// Gets a beam from the pool and bends it along the curve.
    /// </summary>
    private void SpawnBeam(Curve curve, Vector3 origin) {
        // A path whose last point is the muzzle, as when a cast hits at distance 0, has no length
        // to draw, so no beam is shown; CompleteAttack still applies damage afterwards.
        var destination = curve.points[curve.points.Count - 1];
        if (destination == origin) {
            Debug.LogError("Invalid destination: " + destination, this);
            return;
        }

        // Points are expressed relative to the line from origin to destination so the beam can
        // bend between its two endpoints.
        var localPoints = new Vector3[curve.points.Count];
        for (int i = 0; i < localPoints.Length; i++) {
            var p = curve.points[i];
            localPoints[i] = AdvancedLine.ToLineSpace(origin, destination, p);
        }

        // A new beam is taken when reuse is off, when no beam was fired yet, or when the last one
        // has been disabled.
        if (!reuseBeam || latestBeam == null || !latestBeam.isActiveAndEnabled) {
            latestBeam = beams.GetObject();
        }
        Transform parent = beamAnchor != null ? beamAnchor : Level.current.temporaryRoot;
        // The handler is set on every fire so that a reused or pooled beam also returns through
        // DeactivateBeam.
        latestBeam.expireHandler = DeactivateBeam;
        latestBeam.Initialize(IsUserEquipped());
        latestBeam.Fire(parent, origin, destination, localPoints);
    }

    /// <summary>
    /// Sweeps the path segment by segment from the muzzle outwards. For points A, B, C with a
    /// victim only between B and C, the A–B cast finds nothing, and the B–C cast ends the search
    /// when hitsMultiple is off.
    /// </summary>
    private List<RaycastHit> FindCurveVictimIntersections(Curve curve) {
        var victimHits = new List<RaycastHit>();
        for (int i = 1; i < curve.points.Count; i++) {
            var from = curve.points[i - 1];
            var to = curve.points[i];
            var stop = CollectVictimHits(from, to, victimHits);
            if (stop && !hitsMultiple) {
                break;
            }
        }
        return victimHits;
    }

    /// <summary>
    /// Only a blocked path has an obstacle. It is struck or pushed along the initial aim, gets
    /// explosion, sound and noise, and area damage is detected around the hit point.
    /// </summary>
    private void ImpactObstacles(Curve curve, Vector3 direction) {
        if (!curve.blocked) {
            return;
        }
        var info = curve.hitInfo;
        Impact(info.collider, info.point, curve.direction);
        CreateObstacleHitEffects(info.point, direction);

        DamageUtil.DetectAreaDamageImpacts(damageProperties, info.point, owner, weapon, null);
    }

    /// <summary>
    /// Searches a sphere of homing.distance around the given point, which CompleteAttack passes as
    /// the cursor position, and on success overwrites it with the chosen target's contact point.
    /// Destructibles outrank rigidbodies, priority destructibles outrank normal ones, and the
    /// target closest to the point wins. A refused auto-aim leaves the point unchanged.
    /// </summary>
    private bool GetAutoAimTarget(ref Vector3 origin) {
        var destructibleVictims = new Dictionary<Destructible, DamageUtil.Hit>();
        var rigidbodyVictims = new Dictionary<Rigidbody, DamageUtil.Hit>();

        var distance = homing.distance;
        var targetMask = IsUserEquipped() ? homing.targetLayersUser : homing.targetLayersAi;
        var colliders = Physics.OverlapSphere(origin, distance, targetMask);
        foreach (var collider in colliders) {
            if (!collider.enabled) {
                continue;
            }
            var hitPoint = DamageUtil.ColliderContact(origin, collider);
            // A collider is only tried as a rigidbody when it was not collected as a destructible.
            if (DamageUtil.CollectHitDestructible(destructibleVictims, hitPoint, collider, origin)) {
                continue;
            }
            if (DamageUtil.CollectHitRigidbody(rigidbodyVictims, hitPoint, collider, origin)) {
                continue;
            }
        }

        if (destructibleVictims.Count >= 1) {
            if (TryUseAutoAim()) {
                var normal = new List<Destructible>();
                var priority = new List<Destructible>();
                Destructible.AssignPriority(destructibleVictims.Keys, normal, priority);
                var hits = destructibleVictims;
                var closestTargets = priority.Count > 0 ? priority : normal;
                var closest = ElectricAttack.FindClosest(origin, closestTargets, hits);
                origin = hits[closest].point;
                return true;
            }
            return false;
        }

        if (rigidbodyVictims.Count >= 1) {
            if (TryUseAutoAim()) {
                var victims = rigidbodyVictims;
                var closestTargets = victims.Keys;
                var closest = ElectricAttack.FindClosest(origin, closestTargets, victims);
                origin = victims[closest].point;
                return true;
            }
            return false;
        }

        return false;
    }

    /// <summary>
    /// Builds an arc of the circle that leaves the muzzle along direction and bends toward
    /// destination. It walks the arc in steps of segmentLength, sphere-casting each chord for
    /// obstacles. The arc does not stop at the target but continues until an obstacle or
    /// maxDistance ends it.
    /// </summary>
    private Curve ComputeAutoAimCurve(Vector3 origin, Vector3 destination, Vector3 direction, float maxDistance, LayerMask obstacleMask, bool bounces) {
        if (bounces) {
            Debug.LogError("Bounces not implemented!");
        }

        var points = new List<Vector3>();
        points.Add(origin);
        
        // Splits the offset to the target into a forward part along the aim and a lateral part h
        // across it.
        var toDestination = destination - origin;
        var forwardOnToDestination = Vector3.Project(toDestination, direction);
        var orthogonalHeight = toDestination - forwardOnToDestination;
        // A target on the aim line (h 0) is taken as a hair off it, so the arc runs straight.
        var orthogonalDistance = Mathf.Max(orthogonalHeight.magnitude, 0.0001f);
        var distance = forwardOnToDestination.magnitude;
        // Radius of the circle tangent to direction at origin that passes through destination: (h
        // + d²/h)/2. With lateral offset h = 2 and forward distance d = 4 the radius is (2 + 8)/2
        // = 5.
        var radius = (orthogonalDistance + distance * distance / orthogonalDistance) / 2;
        if (radius < homing.minRadius) {
            radius = homing.minRadius;
        }

        // angularLength reduces to segmentLength / radius, so with radius 5 and segmentLength 1
        // each step turns 0.2 radians.
        var steps = (int) Mathf.Ceil(maxDistance / segmentLength);
        var perimeter = 2 * Mathf.PI * radius;
        var angularLength = 2 * Mathf.PI * segmentLength / perimeter;

        Vector3 previousPoint = origin;
        float dist = 0f;
        for (int i = 0; i < steps; i++) {
            // This calculate direction of the curve.
            float angle = (i + 1) * angularLength;
            float cos = Mathf.Cos(angle);
            float sin = Mathf.Sin(angle);
            // Circle point at angle θ: x = (cos θ − 1)·r is never positive, so −x moves toward the
            // target's side, while y = sin θ·r moves forward. At r = 5 and θ = 0.2 this gives
            // about 0.1 sideways and 0.99 forward.
            float x = (1 * cos - 1) * radius;
            float y = (1 * sin) * radius;
            // If the target lies behind the muzzle, the forward projection points backward and so
            // does the arc.
            var point = -orthogonalHeight.normalized * x + forwardOnToDestination.normalized * y + origin;

            // Now we know where the curve is going to end, cut it off if it hits something.
            Vector3 segment = point - previousPoint;
            Vector3 segmentDirection = segment.normalized;
            var ray = new Ray(previousPoint, segmentDirection);
            float sphereRadius = obstacleRayRadius;
            // Each cast is capped at segmentLength, and the last one at what remains of
            // maxDistance. dist grows by that cap, while the chord cast along is slightly shorter
            // than the arc step.
            var remainingDistance = maxDistance - dist;
            var segmentDistance = remainingDistance;
            if (segmentDistance > segmentLength) {
                segmentDistance = segmentLength;
            }
            RaycastHit hitInfo;
            var hit = Physics.SphereCast(ray, sphereRadius, out hitInfo, segmentDistance, obstacleMask);
            // On a hit the path ends at the cast's contact distance and the Curve is recorded as
            // blocked.
            if (hit) {
                dist += hitInfo.distance;
                previousPoint = ray.GetPoint(hitInfo.distance);
                points.Add(previousPoint);
                return new Curve(points, direction, dist, hitInfo);
            }
            dist += segmentDistance;
            previousPoint = point;
            points.Add(point);
            
            if (segmentDistance >= remainingDistance) {
                // We've been traversing the max distance and didn't hit anything.
                break;
            }

            // Reached only when the last step did not use up maxDistance, for example through
            // float rounding in the step count.
            if (i == steps - 1) {
                Debug.LogError("Curve computation ran out", this);
            }
        }

        return new Curve(points, direction, dist);
    }

    /// <summary>
    /// Walks a straight line from the muzzle along direction, starting each cast where the previous
    /// one ended; destination is not used. With maxDistance 10 and segmentLength 4, clear casts of
    /// 4, 4 and 2 give points at 0, 4, 8 and 10 along the line.
    /// </summary>
    private Curve ComputeStraightCurve(Vector3 origin, Vector3 destination, Vector3 direction, float maxDistance, LayerMask obstacleMask, bool bounces) {
        if (bounces) {
            Debug.LogError("Bounces not implemented!");
        }

        var points = new List<Vector3>();
        points.Add(origin);

        float distance = 0f;

        var steps = (int) Mathf.Ceil(maxDistance / segmentLength);
        for (int i = 0; i < steps; i++) {
            var ray = new Ray(origin, direction);
            var remainingDistance = maxDistance - distance;
            var segmentDistance = remainingDistance;
            float radius = obstacleRayRadius;
            if (segmentDistance > segmentLength) {
                segmentDistance = segmentLength;
            }
            RaycastHit hitInfo;
            var hit = Physics.SphereCast(ray, radius, out hitInfo, segmentDistance, obstacleMask);
            if (hit) {
                distance += hitInfo.distance;
                origin = ray.GetPoint(hitInfo.distance);
                points.Add(origin);
                return new Curve(points, direction, distance, hitInfo);
            }
            distance += segmentDistance;
            origin = ray.GetPoint(segmentDistance);
            points.Add(origin);

            if (segmentDistance >= remainingDistance) {
                // We've been traversing the max distance and didn't hit anything.
                break;
            }

            if (i == steps - 1) {
                Debug.LogError("Curve computation ran out", this);
            }
        }

        return new Curve(points, direction, distance);
    }

    /// <summary>
    /// Gathers victim hits along the path, with the dictionaries keeping one entry per Destructible
    /// and per Rigidbody. It then damages destructibles and pushes rigidbodies, each with its own
    /// hit effects.
    /// </summary>
    private void ImpactVictimsAlongCurve(Curve curve, Vector3 origin, Vector3 direction) {
        var victimHits = FindCurveVictimIntersections(curve);
        var destrucibleVictims = new Dictionary<Destructible, DamageUtil.Hit>();
        var rigidbodyVictims = new Dictionary<Rigidbody, DamageUtil.Hit>();
        
        foreach (var hit in victimHits) {
            // A hit is dropped when its straight-line distance from the muzzle exceeds the length
            // travelled along the path; on a straight path of length 6, a contact at 6.2 is
            // ignored.
            var distance = Vector3.Distance(origin, hit.point);
            if (distance > curve.distance) {
                continue;
            }

            if (DamageUtil.CollectHitDestructible(destrucibleVictims, hit.point, hit.collider, origin)) {
                continue;
            }

            if (DamageUtil.CollectHitRigidbody(rigidbodyVictims, hit.point, hit.collider, origin)) {
                continue;
            }
        }

        foreach (var victim in destrucibleVictims) {
            var destructible = victim.Key;
            var hitPoint = victim.Value.point;
            
            // Evading destructibles only show evade text and get neither damage nor hit effects.
            if (destructible.evading) {
                Level.current.DisplayEvadedText(hitPoint);
                continue;
            }

            ImpactDestructible(destructible, hitPoint, direction, damageProperties, owner, weapon);
            CreateVictimHitEffects(hitPoint, direction);
        }

        foreach (var victim in rigidbodyVictims) {
            var rigidbody = victim.Key;
            var hitPoint = victim.Value.point;
            
            ImpactRigidbody(rigidbody, hitPoint, direction, damageProperties);
            CreateVictimHitEffects(hitPoint, direction);
        }
    }

    /// <summary>
    /// Casts one segment on the owner's victim layers and appends what it finds to hits. The return
    /// value tells whether this segment hit anything, which lets FindCurveVictimIntersections stop
    /// early.
    /// </summary>
    private bool CollectVictimHits(Vector3 from, Vector3 to, List<RaycastHit> hits) {
        var aimFromTo = to - from;
        var aimDirection = aimFromTo.normalized;
        var aimDistance = aimFromTo.magnitude;
        var ray = new Ray(from, aimDirection);
        var aimRadius = victimRayRadius;
        var ourVictimLayers = IsUserEquipped() ? victimLayersUser : victimLayersAi;
        if (hitsMultiple) {
            var castHits = Physics.SphereCastAll(ray, aimRadius, aimDistance, ourVictimLayers);
            hits.AddRange(castHits);
            return castHits.Length != 0;
        }
        RaycastHit hitInfo;
        if (Physics.SphereCast(ray, aimRadius, out hitInfo, aimDistance, ourVictimLayers)) {
            hits.Add(hitInfo);
            return true;
        }
        return false;
    }

    private void CreateObstacleHitEffects(Vector3 position, Vector3 direction) {
        var parent = Level.current.temporaryRoot;
        explosions.TryFireAndCleanup(parent, position, direction);

        TryEmit(obstacleHitSound, position);
        Level.current.NoiseEmitted(position, obstacleHitNoise);
    }

    /// <summary>
    /// Shares the explosion pool with obstacle hits but uses its own sound and noise level.
    /// </summary>
    private void CreateVictimHitEffects(Vector3 position, Vector3 direction) {
        TryEmit(victimHitSound, position);
        Level.current.NoiseEmitted(position, victimHitNoise);

        var parent = Level.current.temporaryRoot;
        explosions.TryFireAndCleanup(parent, position, direction);
    }

    private float GetDeviation() {
        if (equipment == null) {
            return maxDeviation;
        }
        return equipment.GetDeviation(this, maxDeviation, weapon);
    }

    /// <summary>
    /// Draws the obstacle cast radius in yellow and the victim cast radius in green at the weapon,
    /// so the two thicknesses can be compared.
    /// </summary>
    protected override void OnDrawGizmosSelected() {
        base.OnDrawGizmosSelected();

        Gizmos.color = new Color(1f, 1f, 0f, 0.25f);
        Gizmos.DrawSphere(transform.position, this.obstacleRayRadius);

        Gizmos.color = new Color(0f, 1f, 0f, 0.25f);
        Gizmos.DrawSphere(transform.position, this.victimRayRadius);
    }

    /// <summary>
    /// A Target on the collider or its parents takes damage through its destructible. Otherwise a
    /// non-kinematic attached rigidbody is pushed with impactForce, a kinematic one only logs a
    /// warning, and a collider with neither is left alone.
    /// </summary>
    protected void Impact(Collider collider, Vector3 hitPoint, Vector3 direction) {
        var target = collider.GetComponentInParent<Target>();
        if (target != null) {
            ImpactDestructible(target.destructible, hitPoint, direction, damageProperties, owner, weapon);
            return;
        }

        var rigidbody = collider.attachedRigidbody;
        if (rigidbody != null) {
            if (!rigidbody.isKinematic) {
                ApplyForce(rigidbody, direction, damageProperties.impactForce);
                return;
            }
            Debug.LogWarning("Could not push: " + rigidbody.name, collider);
        }
    }

    /// <summary>
    /// Each Euler angle is drawn uniformly from −maxDeviation to maxDeviation degrees, so 2 can
    /// turn the aim by up to 2° about each axis and 0 gives no deviation.
    /// </summary>
    private static Quaternion RandomDeviation(float maxDeviation) {
        float deviationX = UnityEngine.Random.Range(-1f, 1f) * maxDeviation;
        float deviationY = UnityEngine.Random.Range(-1f, 1f) * maxDeviation;
        float deviationZ = UnityEngine.Random.Range(-1f, 1f) * maxDeviation;
        return Quaternion.Euler(deviationX, deviationY, deviationZ);
    }
}

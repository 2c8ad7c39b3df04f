using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Hit gathering shared by the attacks: contact points on colliders, the nearest hit per victim,
/// blocked lines, and the area damage and push around an explosion.
/// </summary>
public static class DamageUtil {
    /// <summary>
    /// Where a victim was struck and by which of its colliders.
    /// </summary>
    public struct Hit {
        public Vector3 point;
        public Collider collider;

        public Hit(Vector3 point, Collider collider) {
            this.point = point;
            this.collider = collider;
        }
    }

    /// <summary>
    /// The point on the collider nearest the origin; the origin itself when it lies inside.
    /// </summary>
    public static Vector3 ColliderContact(Vector3 origin, Collider collider) {
        return collider.ClosestPoint(origin);
    }

    public static Vector3 ClosestPointOnLineSegment(Vector3 start, Vector3 end, Vector3 point) {
        Vector3 segment = end - start;
        float lengthSquared = segment.sqrMagnitude;
        // A segment of zero length is a point.
        if (lengthSquared == 0f) {
            return start;
        }
        float t = Mathf.Clamp01(Vector3.Dot(point - start, segment) / lengthSquared);
        return start + segment * t;
    }

    /// <summary>
    /// True when something on the mask other than the target's own collider lies between origin and
    /// destination.
    /// </summary>
    public static bool IsRayBlocked(Vector3 origin, Vector3 destination, LayerMask mask, Collider target) {
        Vector3 difference = destination - origin;
        float distance = difference.magnitude;
        if (distance <= 0f) {
            return false;
        }
        RaycastHit[] hits = Physics.RaycastAll(new Ray(origin, difference / distance), distance, mask);
        foreach (RaycastHit hit in hits) {
            if (hit.collider != target) {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// A soft hit strikes flesh (anything that can be targeted), a hard hit strikes walls and props.
    /// </summary>
    public static bool IsSoftHit(Collider collider) {
        return collider.GetComponentInParent<Target>() != null;
    }

    public static bool CollectHitDestructible(Dictionary<Destructible, Hit> hits, Vector3 point, Collider collider, Vector3 origin) {
        Target target = collider.GetComponentInParent<Target>();
        if (target == null || target.destructible == null) {
            return false;
        }
        CollectHit(hits, target.destructible, point, collider, origin);
        return true;
    }

    public static bool CollectHitTarget(Dictionary<Target, Hit> hits, Vector3 point, Collider collider, Vector3 origin) {
        Target target = collider.GetComponentInParent<Target>();
        if (target == null) {
            return false;
        }
        CollectHit(hits, target, point, collider, origin);
        return true;
    }

    public static bool CollectHitProjectile(Dictionary<Projectile, Hit> hits, Vector3 point, Collider collider, Vector3 origin) {
        Projectile projectile = collider.GetComponentInParent<Projectile>();
        if (projectile == null) {
            return false;
        }
        CollectHit(hits, projectile, point, collider, origin);
        return true;
    }

    public static bool CollectHitRigidbody(Dictionary<Rigidbody, Hit> hits, Vector3 point, Collider collider, Vector3 origin) {
        Rigidbody body = collider.attachedRigidbody;
        if (body == null) {
            return false;
        }
        CollectHit(hits, body, point, collider, origin);
        return true;
    }

    /// <summary>
    /// Keeps one hit per victim: the one nearest the origin.
    /// </summary>
    static void CollectHit<T>(Dictionary<T, Hit> hits, T victim, Vector3 point, Collider collider, Vector3 origin) {
        Hit existing;
        if (hits.TryGetValue(victim, out existing)) {
            float known = (existing.point - origin).sqrMagnitude;
            if (known <= (point - origin).sqrMagnitude) {
                return;
            }
        }
        hits[victim] = new Hit(point, collider);
    }

    /// <summary>
    /// Pushes the body away from the origin, strongest at the origin and nothing at the range.
    /// </summary>
    public static void ApplyAreaForce(Rigidbody body, Vector3 origin, float magnitude, float range) {
        body.AddExplosionForce(magnitude, origin, range, 0f, ForceMode.Impulse);
    }

    /// <summary>
    /// Deals the area damage and push of an explosion at origin to every destructible within
    /// areaOfEffect, scaled by its culling factor, and pushes the loose rigidbodies there. The
    /// ignored destructible (one already struck directly) is left out. Nothing happens without an
    /// area.
    /// </summary>
    public static void DetectAreaDamageImpacts(DamageProperties damage, Vector3 origin, Player attacker, Weapon weapon, Destructible ignored = null) {
        float radius = damage.areaOfEffect;
        if (radius <= 0f) {
            return;
        }
        var destructibleHits = new Dictionary<Destructible, Hit>();
        var bodyHits = new Dictionary<Rigidbody, Hit>();
        foreach (Collider collider in Physics.OverlapSphere(origin, radius)) {
            if (!collider.enabled) {
                continue;
            }
            Vector3 contact = ColliderContact(origin, collider);
            if (CollectHitDestructible(destructibleHits, contact, collider, origin)) {
                continue;
            }
            CollectHitRigidbody(bodyHits, contact, collider, origin);
        }
        foreach (Destructible destructible in destructibleHits.Keys) {
            // Bodies of a destructible are pushed through it, not again as loose bodies.
            foreach (Rigidbody body in destructible.bodies) {
                bodyHits.Remove(body);
            }
            if (destructible == ignored) {
                continue;
            }
            float multiplier = destructible.ComputeCullingFactor(origin);
            destructible.DealAreaDamage(origin, damage, multiplier, attacker, weapon);
            destructible.ApplyAreaForce(origin, damage.areaForce * multiplier, radius);
        }
        foreach (Rigidbody body in bodyHits.Keys) {
            if (!body.isKinematic) {
                ApplyAreaForce(body, origin, damage.areaForce, radius);
            }
        }
    }
}

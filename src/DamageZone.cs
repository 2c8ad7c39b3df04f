using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A burning area left by an attack: every physics step it damages the destructibles within radius
/// at damageRate per second, credited to the owner and weapon that spawned it, and it removes
/// itself once duration has passed.
/// </summary>
public class DamageZone : MonoBehaviour {
    public Player owner;
    public Weapon weapon;

    /// <summary>
    /// Damage per second to each destructible inside.
    /// </summary>
    public float damageRate = 10f;
    /// <summary>
    /// Seconds the zone lasts.
    /// </summary>
    public float duration = 3f;
    public float radius = 1f;
    public LayerMask layers = ~0;

    private float age;

    protected void FixedUpdate() {
        age += Time.deltaTime;
        if (age > duration) {
            Destroy(gameObject);
            return;
        }
        Vector3 origin = transform.position;
        var hits = new Dictionary<Destructible, DamageUtil.Hit>();
        foreach (Collider collider in Physics.OverlapSphere(origin, radius, layers)) {
            if (!collider.enabled) {
                continue;
            }
            Vector3 contact = DamageUtil.ColliderContact(origin, collider);
            DamageUtil.CollectHitDestructible(hits, contact, collider, origin);
        }
        float amount = damageRate * Time.deltaTime;
        foreach (var hit in hits) {
            Vector3 direction = (hit.Value.point - origin).normalized;
            hit.Key.DealDamage(new DamageInfo(amount, 0f, 0f, hit.Value.point, direction, owner, weapon));
        }
    }

}

/*
 * Controls a character's ragdoll bodies, colliders and joints. It turns physics on or off, sets
 * velocities, spreads mass and tests for rest. MakeDestructible adds health, Destructible and
 * Target components to a root and routes collisions of every body to OnBodyCollision. destructible
 * and target are assigned only there, so IsAlive and OnBodyCollision need it to have run first.
 */
using UnityEngine;

using System.Collections.Generic;

public class CharacterRagdoll : MonoBehaviour {

    public List<Rigidbody> bodies;

    public Collider[] colliders;
    public Joint[] joints;

    public Transform spine;

    protected Target target;
    protected Destructible destructible;
    public static readonly float sleepDelay = 1f;
    /// <summary>
    /// A total speed budget shared by all bodies, used by IsSleeping.
    /// </summary>
    public static readonly float sleepSpeed = 1f;

    /// <summary>
    /// This starts at 0, so collisions deal no damage until SetCollisionDamageMultiplier is called.
    /// </summary>
    protected float collisionDamageMultiplier;

    /// <summary>
    /// Removes the colliders, the joints and this component. The rigidbodies stay. Unity carries
    /// out Destroy at the end of the frame.
    /// </summary>
    public void DestroyRagdoll() {
        foreach (Collider collider in colliders) {
            UnityEngine.Object.Destroy(collider);
        }
        foreach (Joint joint in joints) {
            UnityEngine.Object.Destroy(joint);
        }
        UnityEngine.Object.Destroy(this);
    }

    public void InheritVelocity(Vector3 velocity) {
        foreach (Rigidbody body in bodies) {
            body.velocity = velocity;
        }
    }

    /// <summary>
    /// When inactive, the bodies are kinematic and have no gravity, and the colliders are off.
    /// </summary>
    public void SetRagdollActive(bool active) {
        foreach (Rigidbody body in bodies) {
            body.isKinematic = !active;
            body.useGravity = active;    
        }
        foreach (Collider collider in colliders) {
            collider.enabled = active;
        }
    }

    /// <summary>
    /// Only sets the bodies kinematic. Gravity and colliders are left as they were.
    /// </summary>
    public void FreezeMovement() {
        foreach (Rigidbody body in bodies) {
            body.isKinematic = true;
        }
    }

    /// <summary>
    /// Sums the body speeds against sleepSpeed. With a budget of 1, speeds of 0.3, 0.4 and 0.2
    /// leave 0.1, so the result is true. One more body at 0.2 makes it false. An empty list counts
    /// as sleeping.
    /// </summary>
    public bool IsSleeping() {
        float movement = sleepSpeed;
        foreach (Rigidbody body in bodies) {
            movement -= body.velocity.magnitude;

            if (movement <= 0) {
                return false;
            }
        }
        return true;
    }

    public Vector3 AverageBodyVelocity() {
        Vector3 sum = Vector3.zero;
        foreach (Rigidbody body in bodies) {
            sum += body.velocity;
        }
        return sum / bodies.Count;
    }

    public void SetCollisionDamageMultiplier(float multiplier) {
        collisionDamageMultiplier = multiplier;
    }

    public Destructible MakeDestructible(GameObject root, float health, Team team) {
        HealthContainer healthContainer = root.AddComponent<HealthContainer>();
        healthContainer.value = health;
        healthContainer.max = health;

        destructible = root.AddComponent<Destructible>();
        destructible.highPriority = false;
        destructible.health = healthContainer;
        destructible.team = team;

        target = root.AddComponent<Target>();
        target.destructible = destructible;

        // Every body is registered with the destructible and gets its own CollisionDamage.
        foreach (Rigidbody body in bodies) {
            destructible.bodies.Add(body);
            GameObject bodyObject = body.gameObject;

            CollisionDamage collisionDamage = bodyObject.AddComponent<CollisionDamage>();
            collisionDamage.Initialize(OnBodyCollision);
        }

        return destructible;
    }

    public bool IsAlive() {
        return destructible.GetHealthValue() > 0;
    }

    public void OnBodyCollision(GameObject source, Collision collision) {
        Vector3 relativeVelocity = collision.relativeVelocity;
        float speed = relativeVelocity.magnitude;

        float stun = 0;
        float electrify = 0;
        float damageAmount = CollisionDamage.ComputeDamage(speed);
        if (damageAmount > 0) {
            // Collisions between the ragdoll's own bodies are ignored.
            bool hurtSelf = bodies.Contains(collision.rigidbody);
            if (!hurtSelf) {
                Vector3 direction = relativeVelocity.normalized;
                int contactCount = collision.contacts.Length;
                float averageDamage = damageAmount / contactCount;
                // Example: 6 damage over 2 contacts with a multiplier of 0.5 deals 1.5 at each
                // contact.
                float ragdollDamage = averageDamage * collisionDamageMultiplier;
                foreach (ContactPoint contact in collision.contacts) {
                    DamageInfo damage = new DamageInfo(ragdollDamage, stun, electrify, contact.point, direction, null, null);
                    destructible.DealDamage(damage);
                }
            }
        }
    }

    public void SetTotalMass(float mass) {
        float originalMass = 0;
        foreach (Rigidbody body in bodies) {
            originalMass += body.mass;
        }
        foreach (Rigidbody body in bodies) {
            // Keeps each body's share of the total. Masses of 2 and 6 scaled to a total of 4
            // become 1 and 3.
            float share = body.mass / originalMass;
            body.mass = share * mass;
        }
    }
}

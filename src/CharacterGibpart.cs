/*
 * Turns a body piece into a loose physics object that reacts to damage. Initialize takes over the
 * velocity of the nearest parent Rigidbody, reparents the piece, hooks HandleDamage to the
 * destructible, and adds a CollisionDamage that reports collisions to OnBodyCollision. Collisions
 * become damage split across the contact points. Absorbed damage builds up toward a threshold that
 * spawns splats, a decal and a sound, and when health reaches zero, death effects play and the
 * target's GameObject is destroyed.
 */
using UnityEngine;

public class CharacterGibpart : MonoBehaviour {

    public Destructible destructible;
    public Target target;
    public Rigidbody body;

    public bool aiOwned = true;

    public EffectPool gibDamagedSplats;
    public Decal gibDamagedDecal;

    public EffectPool gibDeathSplats;
    public Decal gibDeathDecal;

    public AudioEmitter damagedSound;
    public AudioEmitter deathSound;

    /// <summary>
    /// Absorbed damage not yet spent on effects. It carries over between hits.
    /// </summary>
    private float damageEffectCapacity;
    public float gibDamagedSpeed = 3;
    public float damageEffectThreshold = 10;
    public LayerMask knockbackDamageLayers;

    public AudioEmitter collisionSoundPrefab;
    private float collisionDamageMultiplier = 1;

    public void SetCollisionDamageMultiplier(float multiplier) {
        collisionDamageMultiplier = multiplier;
    }

    public void Initialize(Transform parent) {
        // The velocity is read before reparenting, while the lookup still walks the old hierarchy.
        body.velocity = GetComponentInParent<Rigidbody>().velocity;
        transform.parent = parent;
        destructible.onDamaged += HandleDamage;
        CollisionDamage collisionDamage = gameObject.AddComponent<CollisionDamage>();
        if (collisionSoundPrefab != null) {
            Vector3 position = transform.position;
            Quaternion rotation = transform.rotation;
            // Each piece gets its own sound instance, parented to it so the sound follows the
            // piece.
            collisionDamage.collisionSound = Object.Instantiate(collisionSoundPrefab, position, rotation);
            collisionDamage.collisionSound.transform.parent = transform;
        }
        collisionDamage.Initialize(OnBodyCollision);
    }

    public void OnBodyCollision(GameObject source, Collision collision) {
        Vector3 relativeVelocity = collision.relativeVelocity;
        float speed = relativeVelocity.magnitude;

        float stun = 0;
        float electrify = 0;
        // Example: 12 damage over 3 contacts deals 4 × collisionDamageMultiplier at each contact.
        // With no contacts the loop does not run and nothing is dealt.
        float damageAmount = CollisionDamage.ComputeDamage(speed);
        if (damageAmount > 0) {
            Vector3 direction = relativeVelocity.normalized;
            int contactCount = collision.contacts.Length;
            float averageDamage = damageAmount / contactCount;
            foreach (ContactPoint contact in collision.contacts) {
                float contactDamage = averageDamage * collisionDamageMultiplier;
                destructible.DealDamage(new DamageInfo(contactDamage, stun, electrify, contact.point, direction, null, null));
            }
        }
    }

    /// <summary>
    /// Damage is passed on only when the hit target also has a UserPlayer component. Other targets
    /// just log a warning.
    /// </summary>
    protected void DamageImpact(DamageInfo damage, Collider hit) {
        Target collisionTarget = hit.GetComponentInParent<Target>();
        if (collisionTarget != null) {
            if (collisionTarget.GetComponent<UserPlayer>() != null) {
                Destructible destructible = collisionTarget.destructible;
                destructible.DealDamage(damage);
            } else {
                Debug.LogWarning("No damage to user");
            }
        }
    }

    public void Awake() {
        // Replaces any destructible assigned in the inspector with the one on this GameObject.
        destructible = GetComponent<Destructible>();
    }

    protected void CheckHealth() {
        if (destructible.GetHealthValue() <= 0) {
            Vector3 position = transform.position;
            if (gibDeathDecal != null) {
                DecalManager.SpawnDecalOnGround(gibDeathDecal, position);
            }
            Transform temporaryRoot = Level.current.temporaryRoot;
            gibDeathSplats.TryFireAndCleanup(temporaryRoot, position);
            if (deathSound != null) {
                deathSound.Emit();
            }
            // Destroys the target's GameObject, not necessarily this one.
            Destroy(target.gameObject);
        }
    }

    private void HandleDamage(Destructible victim, DamageInfo info, float absorbed) {
        if (info.amount > 0) {
            // Example: threshold 10, stored 3, absorbed 25. The total of 28 spawns two effects and
            // keeps 8 for later.
            damageEffectCapacity += absorbed;
            while (damageEffectCapacity >= damageEffectThreshold) {
                CreateDamageEffect(info, absorbed);
                damageEffectCapacity -= damageEffectThreshold;
            }
        }
        // Health is checked only when damage was actually absorbed.
        if (absorbed > 0) {
            CheckHealth();
        }
    }

    private void CreateDamageEffect(DamageInfo info, float absorbed) {
        if (gibDamagedDecal != null) {
            // The decal is sprayed along the hit direction and skipped when there is none. The
            // splats fire the opposite way, back toward where the hit came from.
            if (info.direction != Vector3.zero) {
                Level.current.decalManager.SprayDecalInDirection(transform, gibDamagedDecal, info.point, info.direction, gibDamagedSpeed);
            } else {
                Debug.LogWarning("Direction was zero", this);
            }
        }

        Transform temporaryRoot = Level.current.temporaryRoot;
        Vector3 splatPosition = info.point;
        Vector3 splatDirection = -info.direction;
        gibDamagedSplats.TryFireAndCleanup(temporaryRoot, splatPosition, splatDirection);

        if (damagedSound != null) {
            damagedSound.Emit();
        }
    }
}

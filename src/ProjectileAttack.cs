/*
 * Fires one or more pooled projectiles per attack, and launchMode chooses how each is launched.
 * CompleteAttack fires count projectiles. Each is taken from the pool and given a destroy callback
 * that returns it there. It is then launched from the projectile root, initialized with owner,
 * weapon and damage, and anchored to the building control. Last, it is checked for obstacles
 * between the owner's melee source and the spawn point. The same occlusion test can refuse attacks
 * in CanAttack. Range, travel speed and description text all come from the pool's prototype
 * projectile.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Serialization;
using DrasaTro.Util;

public class ProjectileAttack : AttackAdapter {

    [System.Serializable]
    public class OcclusionTest : Capability {
		[FormerlySerializedAs("occludeAttack")]
		public bool blocksAttack = false;
		[FormerlySerializedAs("occlusionRadius")]
		public float radius;
        [FormerlySerializedAs("occlusionLayers")]
        public LayerMask layers = 
            (1 << 29 |
             1 << 25 |
             1 << 22 |
             1 << 18 |
             1 << 16 |
             1 << 11 |
             1 << 0);

        public bool IsAttackBlocked(Vector3 origin, Vector3 position) {
            if (!supported) {
                return false;
            }
            if (!blocksAttack) {
                return false;
            }
            // Any collider on layers inside the capsule from origin to position, of this radius,
            // blocks the attack.
            return Physics.CheckCapsule(origin, position, radius, layers); 
        }

        public void DetectOcclusionHit(Vector3 origin, Projectile projectile) {
            if (!supported) {
                return;
            }
            float size = radius;
            Vector3 position = origin;
            Vector3 target = projectile.transform.position;
            // Sphere-casts from origin to the projectile's current position and makes the
            // projectile impact the first collider hit, so a shot spawned behind an obstacle
            // strikes it at once.
            Ray ray = new Ray(position, target - position);
            float distance = Vector3.Distance(position, target);
            RaycastHit hit;
            if (Physics.SphereCast(ray, size, out hit, distance, layers)) {
                projectile.Impact(hit.collider);
            }
        }
    }

    [System.Serializable]
    public class ProjectilePool : ObjectPool<Projectile> {

        public override Queue<Projectile> GetPool() {
			ObjectPoolController controller = ObjectPoolController.current;
			if (controller == null) {
				return base.GetPool();
			}
            return controller.projectilePools.GetPool(prototype);
        }

        public override Transform GetRoot() {
			ObjectPoolController controller = ObjectPoolController.current;
			if (controller == null) {
				return base.GetRoot();
			}
			return controller.transform;
        }
    }

    public enum ItemDescriptionType {
        Default,
        Scatter,
        Fragment,
        Explosive,
        Vortex
    }

    public enum LaunchMode {
        Forward,
        HighTrajectory,
        LowTrajectory,
        SmartTrajectory,
        TowardsCrosshair,
        WorldElevated,
        AsMeleeAttack
    }

    [Capability]
    public OcclusionTest occlusion;

	public ItemDescriptionType descriptionType;

    public EffectPool muzzleFlashes;

    [FormerlySerializedAs("userProjectiles")]
	public ProjectilePool projectiles;

    public float count = 1f;

    public float deviation = 0f;

    public LaunchMode launchMode = LaunchMode.Forward;

	[FormerlySerializedAs("targetingMask")]
	public LayerMask trajectoryOcclusionMask;

	public override void BuildAttackDescription (List<object> description, Weapon owner)
    {
		switch(descriptionType)
        {
		case ItemDescriptionType.Default:
			description.Add(new ItemDescriptionProperty("Projectile Damage", 
				damageProperties.impactDamage));
			description.Add(new ItemDescriptionProperty("Projectile Spread", 
				deviation));
                description.Add(GetSpeedDescription());
                break;

            case ItemDescriptionType.Scatter:
                description.Add(new ItemDescriptionProperty("Projectile Damage",
                                                            damageProperties.impactDamage));
                description.Add(new ItemDescriptionProperty("Projectile Spread",
                    deviation));
                description.Add(GetSpeedDescription());
                description.Add(new ItemDescriptionProperty("Projectile Count",
                    count));
                    break;

            case ItemDescriptionType.Explosive:
                // Area lines appear only when both the radius and the area damage are positive.
                if (damageProperties.areaOfEffect > 0f && damageProperties.areaDamage > 0) {
                    description.Add(new ItemDescriptionProperty("Area Damage",
                        damageProperties.areaDamage));
                    description.Add(new ItemDescriptionProperty("Area Size",
                        damageProperties.areaOfEffect + "m"));
                }
                Projectile prototype = projectiles.prototype;
                Projectile.BurnCapability burn = prototype.burn;
                // Burn lines describe the prototype's burn zone prefab and are added only when
                // burn is supported.
                if (burn.supported) {
                    description.Add(new ItemDescriptionProperty("* Burn Damage Per Second",
                        burn.prefab.damageRate));
                    description.Add(new ItemDescriptionProperty("* Burn Duration",
                        burn.prefab.duration + "s"));
                }
                break;

            case ItemDescriptionType.Vortex:
                Projectile vortexProjectile = projectiles.prototype;
                Projectile.BurnCapability vortexBurn = vortexProjectile.burn;
                if (vortexBurn.supported) {
                    description.Add(new ItemDescriptionProperty("Vortex Damage Per Second",
                        vortexBurn.prefab.damageRate));
                    description.Add(new ItemDescriptionProperty("Vortex Duration",
                        vortexBurn.prefab.duration + "s"));
                }
                break;

            case ItemDescriptionType.Fragment:
				description.Add(new ItemDescriptionProperty("Projectile Damage", 
					damageProperties.impactDamage));
				description.Add(GetSpeedDescription());
				// Requires the prototype's first explosion attack to be a ProjectileAttack; any
				// other type makes the cast throw.
				ProjectileAttack fragmentAttack = 
					(ProjectileAttack)projectiles.prototype.explosionAttacks[0];
				description.Add(new ItemDescriptionProperty("Fragment Damage",
					fragmentAttack.damageProperties.impactDamage));
				description.Add(new ItemDescriptionProperty("Fragment Count",
					fragmentAttack.count));
                    break;

            default:
                throw new UnityException("Undefined description type: " + descriptionType);
        }
    }

    ItemDescriptionProperty GetSpeedDescription()
    {
        float min = projectiles.prototype.minSpeed;
        float max = projectiles.prototype.maxSpeed;
        // Equal bounds show one value such as "20m/s"; otherwise a range such as "15-25m/s".
        if (min == max) {
            return new ItemDescriptionProperty("Projectile Speed", 
                min + "m/s");
        } else {
            return new ItemDescriptionProperty("Projectile Speed", 
                min + "-" + max + "m/s");
        }
    }

    protected override void FireMuzzleFlash() {
        if (muzzleFlashes.prototype != null) {
            Transform root = muzzleFlashes.root;
            muzzleFlashes.FireAndCleanup(root);
        }
        // Noise is emitted at the muzzle root even when there is no muzzle flash prototype.
        if (!OnlyUserEmitsNoise || IsUserEquipped()) {
            Transform root = muzzleFlashes.root;
            Level.current.NoiseEmitted(root.position, noise);
        }
    }

    protected override float AttackRange(float alpha) {
        float projectileSpeed = ProjectileSpeed(alpha);
        float lifetime = ProjectileLifespan(alpha);
        // Straight-line modes use speed times lifetime: 30 m/s for 2 s gives 60. Arcing modes use
        // v²/g, the flat-ground maximum of a ballistic launch: 20 m/s under gravity 9.81 gives
        // about 40.8, whatever the lifetime.
        if (launchMode == LaunchMode.Forward || launchMode == LaunchMode.TowardsCrosshair || launchMode == LaunchMode.AsMeleeAttack) {
            return projectileSpeed * lifetime;
        } else {
            float gravity = Mathf.Abs(Physics.gravity.y);
            return projectileSpeed * projectileSpeed / gravity;
        }
    }

    public override float AiPriority() {
        // A usable seeker that finds a target doubles the base priority. A usable marker halves it
        // when IsPlayerMarked is true and doubles it otherwise, so both together can make it four
        // times the base.
        float priority = base.AiPriority();
        Projectile prototype = projectiles.prototype;
        SeekerCapability seeker = prototype.seeker;
        if (seeker.TryUseCapability(owner)) {
            Vector3 origin = GetOrigin();
            Vector3 forward = transform.forward;
            Transform seekTarget = seeker.FindTarget(owner, weapon, userOwned, origin, forward);
            if (seekTarget != null) {
                priority *= 2;
            }
        }
        MarkerCapability marker = prototype.marker;
        if (marker.TryUseCapability(owner)) {
            bool playerControlled = marker.IsPlayerMarked(weapon);
            if (playerControlled) {
                priority /= 2;
            } else {
                priority *= 2;
            }
        }
        return priority;
    }

    public override bool IsOutsideAreaOfEffect(Vector3 position) {
        // Always false, so this attack's area check excludes no position.
        return false;
    }

    protected float ProjectileLifespan(float alpha) {
        return projectiles.prototype.InterpolateLife(alpha);
    }

    protected float ProjectileSpeed(float alpha) {
        return projectiles.prototype.InterpolateSpeed(alpha);
    }

    public override float TravelSpeed(float alpha) {
        return ProjectileSpeed(alpha);
    }

    public override Vector3 GetOrigin() {
        Transform root = projectiles.root;
		return root.position;
    }

	/// <summary>
	/// A ray from this transform toward the cursor that hits trajectoryOcclusionMask gives false.
	/// The ray ends at the cursor distance, so obstacles behind the cursor are ignored.
	/// </summary>
	bool CanSeeTarget() 
	{
		Vector3 gunPosition = transform.position;
		Vector3 targetPosition = equipment.GetCursorPosition();
		Vector3 direction = targetPosition - gunPosition;
		Vector3 forward = direction.normalized;
		float distance = direction.magnitude;
		Ray ray = new Ray(gunPosition, forward);
		if (Physics.Raycast(ray, distance, trajectoryOcclusionMask)) {
			return false;
		}
		return true;

	}

    public override void FireAttack(float duration, float attackSpeed) {
        
        // The character animation is triggered before the effects and the base attack.
        equipment.characterAnimation.TriggerAttack(animationType, duration, primaryHand);

        PlayEffects(duration, attackSpeed);

        base.FireAttack(duration, attackSpeed);
    }

    protected override void CompleteAttack() {
        // count is a float, so the loop fires its ceiling for positive values: 1 fires one, 2.5
        // fires three, 0 fires none.
        for (int i = 0; i < count; i++) {
            FireProjectile();
        }
    }
        
    void DeactivateProjectile(Projectile projectile) {
        // A projectile the pool declines is destroyed instead of being kept.
        bool refused = !projectiles.OfferObject(projectile);
        if (refused) {
			Destroy(projectile.gameObject);
        }
    }

    void FireProjectile() {
		Projectile projectile = projectiles.GetObject();
        // Destruction goes back through DestroyProjectile, so the projectile returns to the pool.
        projectile.onDestroy = DestroyProjectile;
		LaunchProjectile(projectile);
		projectile.Initialize(owner, equipment, weapon, primaryHand, damageProperties);
		Level.current.buildingControl.Anchor(projectile.transform);
		// The occlusion check reads the projectile's position, so it runs after launching. Without
		// an owner there is no melee source to test from, so it is skipped with a warning.
		if (owner != null) {
            Vector3 position = owner.meleeAttackSource.position;
			occlusion.DetectOcclusionHit(position, projectile);
		} else {
			Debug.LogWarning("Occlusion Hit Detection needs owner", this);
		}
    }

    public override bool CanAttack() {
        // The same path from owner to root used for occlusion hits decides whether the attack may
        // start.
        Vector3 origin = owner.meleeAttackSource.position;
        Transform projectileRoot = projectiles.root;
        Vector3 position = projectileRoot.position;
        bool blocked = occlusion.IsAttackBlocked(origin, position);
        return !blocked;
    }

    void LaunchProjectile(Projectile projectile) {
        if (launchMode == LaunchMode.Forward) {
            FireForward(projectile);
        } else if (launchMode == LaunchMode.WorldElevated) {
            FireWorldElevated(projectile);
        } else if (launchMode == LaunchMode.AsMeleeAttack) {
            FireAsMelee(projectile);
        } else if (launchMode == LaunchMode.TowardsCrosshair) {
            FireTowardsCrosshair(projectile);
        } else if (launchMode == LaunchMode.LowTrajectory) {
            FireTrajectory(projectile, false);
        } else if (launchMode == LaunchMode.HighTrajectory) {
            FireTrajectory(projectile, true);
        } else if (launchMode == LaunchMode.SmartTrajectory) {
            // High arc only when the cursor is out of sight and no building is occupied. A clear
            // view, or an occupied building, gives the low arc.
            bool occupied = Level.current.buildingControl.IsOccupyingBuilding();
            bool useHighArc = !CanSeeTarget() && !occupied;
            FireTrajectory(projectile, useHighArc);
        } else {
            throw new UnityException("Unsupported launch mode: " + launchMode);
        }
    }

    void FireAsMelee(Projectile projectile)
    {
        // Launches from the owner's melee source rather than from the projectile root.
        Transform root = owner.meleeAttackSource;
        Vector3 target = equipment.GetCursorPosition();
        projectile.FireAt(root, target, GetDeviation());
    }

    void FireTowardsCrosshair(Projectile projectile)
    {
        Transform root = projectiles.root;
        Vector3 target = equipment.GetCursorPosition();
        projectile.FireAt(root, target, GetDeviation());
    }

    void FireForward(Projectile projectile) {
        projectile.FireForward(projectiles.root, GetDeviation());
    }

    void FireWorldElevated(Projectile projectile) {
        projectile.FireWorldElevated(projectiles.root, GetDeviation());
    }

    void FireTrajectory(Projectile projectile, bool useHighArc) {
        Vector3 worldTargeted = CursorPosition();
        // Passes the raw deviation field, not the value adjusted by equipment that the other modes
        // use.
        projectile.FireTrajectory(projectiles.root, worldTargeted, deviation, useHighArc);
    }

    void DestroyProjectile(Projectile source) {
        DeactivateProjectile(source);
    }

    float GetDeviation() {
		// Without equipment the configured deviation is used unchanged.
		if (equipment == null) {
			return deviation;
		}
        return equipment.GetDeviation(this, deviation, weapon);
    }
}

/*
 * A held item with up to two weapons plus an optional fallback weapon. Each UpdateItem ticks the
 * distinct cooldowns, updates every weapon and then re-evaluates the fallback. The resulting
 * fallbackActive flag switches the aim type, anchoring, aim alpha and which weapon the user fires.
 * Durability can include the ammo in its containers. The item also builds descriptions and icons
 * and tracks a marker effect.
 */
using UnityEngine;
using System.IO;
using System.Collections;
using System.Collections.Generic;

public class WeaponItem : HeldItem 
{
    [Header("Weapon Item")]
    public List<AmmoContainer> ammoContainers;
    protected Transform cursor;
    public Weapon weaponPrimary;
    public Weapon weaponSecondary;
    List<Weapon> weapons;
    public Sprite iconPrimary;
    public Sprite iconSecondary;
    public bool aimOnCooldown;
    public bool durabilityUsingAmmo;
    [TextArea]
    public string descriptionSpecial;

    [Header("Fallback")]
    [SerializeField] protected AimType fallbackAimType = AimType.Walk;
    [SerializeField] protected Anchor fallbackAnchor = Anchor.HandFixed;
    [SerializeField] protected LayerMask fallbackRayMask = 570425344;
    [SerializeField] protected float fallbackRayLength = 1.5f;
    [SerializeField] public Weapon fallbackWeapon;
    /// <summary>
    /// Set only by the two fallback checks and read through UseFallback. When the guards in
    /// CheckFallbackActivation return early, it keeps its last value.
    /// </summary>
    bool fallbackActive = false;

    /// <summary>
    /// Collected into a set, so a cooldown listed by several weapons is ticked once per update.
    /// </summary>
    HashSet<WeaponCooldown> cooldowns;

    Effect marker;

    /// <summary>
    /// Uses a fixed order of primary, secondary and fallback, skipping missing weapons. The reader
    /// must have the same weapon setup, and ShieldItem appends its data after this.
    /// </summary>
    public override void WriteItemState(Stream stream)
    {
        if (weaponPrimary != null) weaponPrimary.WriteWeaponState(stream);
        if (weaponSecondary != null) weaponSecondary.WriteWeaponState(stream);
        if (fallbackWeapon != null) fallbackWeapon.WriteWeaponState(stream);
    }

    public override void ReadItemState(Stream stream)
    {
        if (weaponPrimary != null) weaponPrimary.ReadWeaponState(stream);
        if (weaponSecondary != null) weaponSecondary.ReadWeaponState(stream);
        if (fallbackWeapon != null) fallbackWeapon.ReadWeaponState(stream);
    }

    /// <summary>
    /// In fallback mode, uses the fallback's cooldown curve value, or the curve at 0 when there is
    /// no fallback. Otherwise it takes the largest curve value over the main weapons, floored at 0:
    /// alphas 0.2 and 0.8 on an identity curve give 0.8.
    /// </summary>
    public float ComputeAimAlpha(AnimationCurve cooldownToAimCurve)
    {
        if (UseFallback())
        {
            if (fallbackWeapon != null)
            {
                float alpha = fallbackWeapon.GetCooldownAlpha();
                return cooldownToAimCurve.Evaluate(alpha);
            }
            else
            {
                return cooldownToAimCurve.Evaluate(0);
            }
        }
        else
        {
            float maxAimAlpha = 0;
            foreach(Weapon weapon in IterateWeapons(false))
            {
                float weaponAlpha = weapon.GetCooldownAlpha();
                float aimAlpha = cooldownToAimCurve.Evaluate(weaponAlpha);
                maxAimAlpha = Mathf.Max(maxAimAlpha, aimAlpha);
            }
            return maxAimAlpha;
        }
    }

    public override AimType GetAimType()
    {
        if (UseFallback())
        {
            return fallbackAimType;
        }
        else
        {
            return aimType;
        }
    }
        
    public override bool UseFallback()
    {
        return fallbackActive;
    }

    /// <summary>
    /// Only a user-equipped item with a fallback whose cooldown has finished re-evaluates. The
    /// raycast check runs first, and a hit that activates the fallback skips the weapon check.
    /// </summary>
    public void CheckFallbackActivation()
    {
        if (equipment == null)
        {
            return;
        }
        if (!IsUserEquipped())
        {
            return;
        }
        if (fallbackWeapon == null)
        {
            return;
        }
        if (fallbackWeapon.GetCooldownRemaining() > 0)
        {
            return;
        }

        if (CheckFallbackBasedOnRaycast())
        {
            return;
        }
        if (CheckFallbackBasedOnWeapons())
        {
            return;
        }
    }

    /// <summary>
    /// Casts from the owner's melee source up to fallbackRayLength. It activates only when the hit
    /// collider's parent Target has a destructible flagged activatesFallbackWeapon. Every false
    /// return leaves the flag untouched.
    /// </summary>
    bool CheckFallbackBasedOnRaycast()
    {
        Transform meleeAttackSource = owner.meleeAttackSource;
        Vector3 ray_start = meleeAttackSource.position;
        Vector3 ray_direction = meleeAttackSource.forward;
        LayerMask mask = fallbackRayMask;
        float maxDistance = fallbackRayLength;

        RaycastHit hit;
        if (Physics.Raycast(ray_start, ray_direction, out hit, maxDistance, mask))
        {
            Target target = hit.collider.GetComponentInParent<Target>();
            if (target == null)
            {
                return false;
            }
            Destructible destructible = target.destructible;
            if (destructible == null)
            {
                return false;
            }
            if (!destructible.activatesFallbackWeapon)
            {
                return false;
            }

            fallbackActive = true;
            return true;
        }
        return false;
    }

    bool CheckFallbackBasedOnWeapons()
    {
        // The loop stops at the first main weapon that keeps the main mode. If no weapon does,
        // including when there are no main weapons, the fallback becomes active.
        foreach (Weapon weapon in IterateWeapons(false))
        {
            if (!fallbackActive && weapon.GetInputStatus())
            {
                fallbackActive = false;
                return true;
            }

            bool hasAmmo = !weapon.IsOutOfAmmo();
            float fallbackCooldown = fallbackWeapon.AdjustedCooldownDuration();
            // A main weapon wins if it has ammo and will be ready before a full fallback cooldown.
            // For example, 0.3 s remaining against a 0.5 s fallback cooldown keeps the main
            // weapon.
            bool readyBeforeFallback = weapon.GetCooldownRemaining() < fallbackCooldown;
            if (hasAmmo && readyBeforeFallback)
            {
                fallbackActive = false;
                return true;
            }
        }
        fallbackActive = true;
        return false;
    }

    public override string GetClassification()
    {
        return twoHanded ? "Two-Handed Weapon" : "One-Handed Weapon";
    }

    public override void BuildItemDescription(List<object> description)
    {
        TryAddWeaponDescription(description, weaponPrimary, "Primary");
        TryAddWeaponDescription(description, weaponSecondary, "Secondary");

        TryAddDescriptionSpecial(description, descriptionSpecial);
    }

    protected bool TryAddWeaponDescription(List<object> description, Weapon weapon, string prefix)
    {
        if (weapon == null)
        {
            return false;
        }

        description.Add(null);

        // Builds "Primary (name):" or just "Primary:" as a coloured header. It is a property with
        // no value, so it renders without ": value".
        string fireModeTitle = string.IsNullOrEmpty(weapon.displayName) ? ":" : " (" + weapon.displayName + "):";
        description.Add(new ItemDescriptionProperty("<color=#FFC28C>" + prefix + fireModeTitle + "</color>"));

        weapon.BuildWeaponDescription(description);
        return true;
    }

    public override float GetDurabilityMax()
    {
        float weaponMax = base.GetDurabilityMax();
        // Adds ammo to the base durability. Containers with max 30 and 10 that hold 12 and 10 add
        // 22 to the value and 40 to the max.
        if (durabilityUsingAmmo)
        {
            int ammoMax = 0;
            foreach (AmmoContainer container in ammoContainers)
            {
                ammoMax += container.ammoMax;
            }
            return ammoMax + weaponMax;
        }
        else
        {
            return weaponMax;
        }
    }

    public override float GetDurabilityValue()
    {
        float weaponValue = base.GetDurabilityValue();
        if (durabilityUsingAmmo)
        {
            int ammoValue = 0;
            foreach (AmmoContainer container in ammoContainers)
            {
                ammoValue += container.GetCount();
            }
            return ammoValue + weaponValue;
        }
        else
        {
            return weaponValue;
        }
    }

    public override Sprite GetIcon()
    {
        // Before a socket is assigned, the primary icon is used.
        if (socket == null)
        {
            return iconPrimary;
        }
        else if (socket.primaryItem)
        {
            return iconPrimary;
        }
        else
        {
            return iconSecondary;
        }
    }

    public float WeaponRange(bool primary, float alpha, bool useAiRange)
    {
        return GetWeapon(primary).WeaponRange(alpha, useAiRange);
    }

    public Weapon GetWeapon(bool primaryUse)
    {
        return primaryUse ? weaponPrimary : weaponSecondary;
    }

    protected override void Start()
    {
        base.Start();

        // Includes the fallback's cooldown, so UpdateItem ticks it too.
        cooldowns = new HashSet<WeaponCooldown>();
        foreach(Weapon weapon in IterateWeapons(true))
        {
            cooldowns.Add(weapon.cooldown);
        }
    }

    public override void Initialize(Player owner, Animator animator, ItemSocket socket)
    {
        base.Initialize(owner, animator, socket);

        weapons = new List<Weapon>();
        if (weaponPrimary != null)
        {
            weapons.Add(weaponPrimary);
        }
        if (weaponSecondary != null)
        {
            weapons.Add(weaponSecondary);
        }

        bool primaryItem = socket.primaryItem;
        // The fallback's use flag matches the hand it is held in.
        TryInitializeWeapon(owner, fallbackWeapon, equipment, animator, primaryItem, primaryItem);

        // When two-handed, the primary weapon takes the hand flag as its use and the secondary
        // takes the opposite. TryInitializeWeapon skips nulls, so a missing secondary is ignored
        // on every path.
        if (twoHanded)
        {
            if (equipment.ignoreTwoHandedness)
            {
                if (weaponSecondary == null)
                {
                    TryInitializeWeapon(owner, weaponPrimary, equipment, animator, primaryItem, primaryItem);
                }
                else
                {
                    TryInitializeWeapon(owner, weaponPrimary, equipment, animator, primaryItem, primaryItem);
                    TryInitializeWeapon(owner, weaponSecondary, equipment, animator, primaryItem, !primaryItem);
                }
            }
            else
            {
                TryInitializeWeapon(owner, weaponPrimary, equipment, animator, primaryItem, primaryItem);
                TryInitializeWeapon(owner, weaponSecondary, equipment, animator, primaryItem, !primaryItem);
            }
        }
        else
        {
            // When one-handed, both weapons share the hand's use flag.
            TryInitializeWeapon(owner, weaponPrimary, equipment, animator, primaryItem, primaryItem);
            TryInitializeWeapon(owner, weaponSecondary, equipment, animator, primaryItem, primaryItem);
        }
    }

    public override void Toggle(bool on)
    {
        base.Toggle(on);
        
        foreach(Weapon weapon in IterateWeapons(true))
        {
            weapon.Toggle(on);
        }
    }

    public override void UpdateAnchoring()
    {
        // While the fallback is active, its anchor replaces the toggle-based one.
        if (UseFallback())
        {
            AttachTo(fallbackAnchor);
        }
        else
        {
            AttachTo(toggledOn ? attachedToToggledOn : attachedToToggledOff);
        }
    }

    public override void Cleanup()
    {
        base.Cleanup();

        foreach (Weapon weapon in IterateWeapons(true))
        {
            weapon.Cleanup();
        }
    }

    private void TryInitializeWeapon(Player owner, Weapon weapon, Equipment equipment, Animator animator, bool primaryHand, bool primaryUse)
    {
        if (weapon == null) return;
        weapon.Initialize(owner, equipment, this, animator, primaryHand, primaryUse);
    }

    public float TravelDuration(bool primary, float alpha)
    {
        Weapon weapon = GetWeapon(primary);
        return weapon.TimeToReachCursor(alpha);
    }

    /// <summary>
    /// A lazy iterator in the fixed order primary, secondary, fallback, skipping nulls.
    /// </summary>
    public IEnumerable<Weapon> IterateWeapons(bool includeFallback)
    {
        if (weaponPrimary != null) yield return weaponPrimary;
        if (weaponSecondary != null) yield return weaponSecondary;
        if (includeFallback && fallbackWeapon != null) yield return fallbackWeapon;
    }

    public override bool TryReload()
    {
        bool reloadStarted = false;
        foreach(Weapon weapon in IterateWeapons(true))
        {
            // |= does not short-circuit, so every weapon attempts to reload even after one has
            // started.
            reloadStarted |= weapon.TryReload();
        }
        return reloadStarted;
    }

    /// <summary>
    /// The AI path. A two-handed item fires the weapon that matches primaryUse. A one-handed item
    /// always fires the primary, whatever primaryUse is, so weaponPrimary must be set.
    /// </summary>
    public override bool TryUseItem(bool primaryUse)
    {
        if (IsUserEquipped())
        {
            Debug.LogWarning("Should only be called by non-user", this);
        }

        if (twoHanded)
        {
            if (weaponPrimary != null && primaryUse)
            {
                return weaponPrimary.CheckWeaponFire();
            }
            else if (weaponSecondary != null && !primaryUse)
            {
                return weaponSecondary.CheckWeaponFire();
            }
            else
            {
                return false;
            }
        }
        else
        {
            return weaponPrimary.CheckWeaponFire();
        }
    }

    public override void UpdateItem()
    {
        base.UpdateItem();

        // Cooldowns are ticked before the weapons update. The fallback is re-evaluated last, so
        // the next CheckItemUse sees the current mode.
        foreach (WeaponCooldown cooldown in cooldowns)
        {
            cooldown.UpdateCooldown();
        }

        foreach (Weapon weapon in IterateWeapons(true))
        {
            weapon.UpdateWeapon();
        }

        CheckFallbackActivation();
    }

    /// <summary>
    /// The user path. An active fallback fires instead of the main weapons. If two-handedness is
    /// ignored and a secondary exists, only the weapon matching the socket's hand fires; otherwise
    /// a two-handed item checks both weapons.
    /// </summary>
    public override void CheckItemUse()
    {
        if (!IsUserEquipped())
        {
            Debug.LogWarning("Should only be called by user", this);
        }

        if (UseFallback() && fallbackWeapon != null)
        {
            fallbackWeapon.CheckWeaponFire();
        }
        else if (twoHanded)
        {
            if (equipment.ignoreTwoHandedness)
            {
                if (weaponSecondary == null)
                {
                    weaponPrimary.CheckWeaponFire();
                }
                else
                {
                    if (socket.primaryItem && weaponPrimary != null)
                    {
                        weaponPrimary.CheckWeaponFire();
                    }
                    if (!socket.primaryItem && weaponSecondary != null)
                    {
                        weaponSecondary.CheckWeaponFire();
                    }
                }
            }
            else
            {
                if (weaponPrimary != null)
                {
                    weaponPrimary.CheckWeaponFire();
                }
                if (weaponSecondary != null)
                {
                    weaponSecondary.CheckWeaponFire();
                }
            }
        }
        else
        {
            weaponPrimary.CheckWeaponFire();
        }
    }

    public virtual bool IsExpired()
    {
        return false;
    }

    /// <summary>
    /// The fallback weapon's reloading is not counted here.
    /// </summary>
    public override bool IsReloading()
    {
        bool reloading = false;
        if (weaponPrimary != null)
        {
            reloading |= weaponPrimary.IsReloading();
        }
        if (weaponSecondary != null)
        {
            reloading |= weaponSecondary.IsReloading();
        }
        return reloading;
    }

    public override bool CanUse(bool primary)
    {
        Weapon weapon = GetWeapon(primary);
        if (weapon == null)
        {
            return false;
        }
        // A weapon is usable only while it has more than zero shots left.
        return weapon.GetShotsLeft() > 0;
    }

    public override bool IsReloading(bool primary)
    {
        Weapon weapon = GetWeapon(primary);
        if (weapon == null)
        {
            return false;
        }
        return GetWeapon(primary).IsReloading();
    }

    public override bool HasUse(bool primary)
    {
        Weapon weapon = GetWeapon(primary);
        if (weapon == null)
        {
            return false;
        }
        return GetWeapon(primary) != null;
    }

    /// <summary>
    /// Replacing the marker stops the old one's emission. Setting the same marker again changes
    /// nothing, and passing null stops and drops the current one.
    /// </summary>
    public void SetMarker(Effect marker)
    {
        bool replaced = this.marker != marker;
        if (replaced && this.marker != null)
        {
            this.marker.StopEmission();
        }
        this.marker = marker;
    }

    public Effect GetMarker()
    {
        // Unity's overloaded == also treats a destroyed Effect as null. An inactive or disabled
        // marker is reported as null too.
        if (marker == null)
        {
            return null;
        }
        if (!marker.isActiveAndEnabled)
        {
            return null;
        }

        return marker;
    }
}

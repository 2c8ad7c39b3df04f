/*
 * A weapon item that also blocks damage through the Destructible on damageTarget. Its durability
 * is the weapon durability plus the shield's health, and that ratio picks the icon and the damaged
 * model. Damage the shield takes is partly echoed to the owner, and the shield makes noise when
 * hit. Expiry only disables the blocker collider, and any heal revives the shield. Saved state
 * appends the shield health after the base weapon state.
 */
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Scripting;
using UnityEngine.Serialization;

public class ShieldItem : WeaponItem
{
    [FormerlySerializedAs("ammoWorth")] public float repairWorth = 5f;
    public float repairRate = 1f;
    [Header("Shield Item")]
    public AudioEmitter expireSound;
    public AudioEmitter damagedSound;
    [Range(0, 1)] public float takeDamageNoise = 0.25f;

    public Transform modelRoot;
    public Collider blocker;
    public Target damageTarget;
    public Layer aiBlockerLayer;
    public Layer userBlockerLayer;
    public DestructibleModel model;
    public EffectPool expireEffect;
    public Sprite[] icons;

    public Transform transformActive;
    public Transform transformInactive;

    /// <summary>
    /// Kept in step with blocker.enabled through SetExpired.
    /// </summary>
    bool expired = false;

    /// <summary>
    /// Writes the weapon state first, then health value and max as two floats. ReadItemState must
    /// read them in the same order.
    /// </summary>
    public override void WriteItemState(Stream stream)
    {
        base.WriteItemState(stream);
        BinaryWriter writer = new BinaryWriter(stream);
        writer.Write(destructible.health.value);
        writer.Write(destructible.health.max);
        // The writer is flushed but not disposed, because disposing a BinaryWriter would close the
        // shared stream.
        writer.Flush();
    }

    public override void ReadItemState(Stream stream)
    {
        base.ReadItemState(stream);
        BinaryReader reader = new BinaryReader(stream);
        destructible.health.value = reader.ReadSingle();
        destructible.health.max = reader.ReadSingle();
    }

    public override string GetClassification()
    {
        return twoHanded ? "Two-Handed Shield" : "One-Handed Shield";
    }

    public override void BuildItemDescription(List<object> description)
    {
        // Shows only the shield's health, rounded, so 37.6 displays as 38. This is not the
        // combined durability.
        float durabilityValue = destructible.health.GetValue();
        int durabilityDisplay = Mathf.RoundToInt(durabilityValue);
        description.Add(null);
        description.Add(new ItemDescriptionProperty("Durability", durabilityDisplay));

        TryAddWeaponDescription(description, weaponPrimary, "Primary");
        TryAddWeaponDescription(description, weaponSecondary, "Secondary");

        TryAddDescriptionSpecial(description, descriptionSpecial);
    }

    public override Sprite GetIcon()
    {
        if (icons == null || icons.Length == 0) return null;
        // Lower durability picks later icons. With 5 icons and a ratio of 0.3, the alpha is 0.7
        // and 0.7*4 = 2.8 rounds to index 3. A full ratio gives index 0.
        float iconAlpha = 1 - GetDurabilityRatio();
        int maxIconIndex = icons.Length - 1;
        int iconIndex = Mathf.RoundToInt(iconAlpha * maxIconIndex);
        return icons[iconIndex];
    }

    Destructible destructible
    {
        get { return damageTarget.destructible; }
    }

    protected override void Start()
    {
        base.Start();

        damageTarget.destructible.onDamaged += HandleDamage;
        damageTarget.destructible.onHealed += HandleHeal;
    }

    public override void Initialize(Equipment equipment)
    {
        base.Initialize(equipment);

        // Must follow the base Initialize, because IsUserEquipped and owner need equipment to be
        // set.
        Layer blockerLayer = IsUserEquipped() ? userBlockerLayer : aiBlockerLayer;
        blocker.gameObject.layer = blockerLayer.Index;
        // The owner's body is added to the shield destructible's body list, and Cleanup removes it
        // again.
        destructible.bodies.Add(owner.body);
        // A shield that is equipped with zero durability starts out expired, with its blocker off.
        SetExpired(GetDurabilityRatio() <= 0);
        UpdateDurability();
    }

    public override void Cleanup()
    {
        // Each failure case only warns. The body removal has to run before base.Cleanup clears
        // equipment, because owner depends on it.
        if (equipment == null)
        {
            Debug.LogWarning("Not attached to equipment", this);
        }
        else if (owner == null)
        {
            Debug.LogWarning("Not attached to player", this);
        }
        else if (!destructible.bodies.Remove(owner.body))
        {
            Debug.LogWarning("Could not remove player body", this);
        }

        base.Cleanup();
    }

    public override float GetDurabilityMax()
    {
        float weaponMax = base.GetDurabilityMax();
        float shieldMax = destructible.GetHealthMax();
        return weaponMax + shieldMax;
    }

    public override float GetDurabilityValue()
    {
        float weaponValue = base.GetDurabilityValue();
        float shieldValue = destructible.GetHealthValue();
        return weaponValue + shieldValue;
    }

    public override void Toggle(bool active)
    {
        base.Toggle(active);
        // Moves the model under the active or the inactive mount and resets its local pose.
        Transform t = active ? transformActive : transformInactive;
        modelRoot.parent = t;
        modelRoot.localPosition = Vector3.zero;
        modelRoot.localRotation = Quaternion.identity;
    }

    public override bool TryUseItem(bool primaryUse)
    {
        return base.TryUseItem(primaryUse);
    }

    public override void CheckItemUse()
    {
        base.CheckItemUse();
    }

    public override bool IsExpired()
    {
        return expired;
    }

    /// <summary>
    /// Returns false on both paths, so, unlike the base Item, the shield is never destroyed. A
    /// repeat call while expired does nothing.
    /// </summary>
    public override bool Expire()
    {
        if (expired)
        {
            return false;
        }

        SetExpired(true);

        TryEmit(expireSound);
        expireEffect.FireAndCleanup(Level.current.temporaryRoot);
        return false;
    }

    /// <summary>
    /// Changes the given DamageInfo in place. Its amount becomes whatever the shield health's
    /// DealDamage returns.
    /// </summary>
    public void ModifyDamage(DamageInfo damage)
    {
        Destructible shield = damageTarget.destructible;
        float remaining = shield.health.DealDamage(damage.amount);
        damage.amount = remaining;
    }

    void HandleDamage(Destructible victim, DamageInfo damage, float absorbed)
    {
        TryEmit(damagedSound);

        if (equipment != null)
        {
            // The echo copy loses the absorbed part, has its electrify set to negative infinity,
            // and has its stun halved. For example, 30 damage with 20 absorbed reaches the owner
            // as 10.
            DamageInfo echoDamage = new DamageInfo(damage);
            echoDamage.amount -= absorbed;
            echoDamage.electrify = float.NegativeInfinity;
            echoDamage.stun /= 2;

            owner.destructible.DealDamage(echoDamage);
        }

        Level.current.NoiseEmitted(damage.point, takeDamageNoise);

        UpdateDurability();
    }

    void HandleHeal(Destructible destructible, float amount)
    {
        // Any heal, however small, clears the expired state and re-enables the blocker.
        SetExpired(false);
        UpdateDurability();
    }

    void UpdateDurability()
    {
        if (model != null)
        {
            float durabilityRatio = GetDurabilityRatio();
            model.TryUpdateModel(durabilityRatio);
        }

        if (owner != null)
        {
            // Notifies the owner with the socket's setup index and hand, so views of the held item
            // can refresh.
            owner.OnHeldItemUpdated(socket.setupIndex, socket.primaryItem);
        }
    }

    void SetExpired(bool expired)
    {
        this.expired = expired;
        blocker.enabled = !this.expired;
    }
}

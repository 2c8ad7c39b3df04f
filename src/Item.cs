/*
 * Abstract base for equippable items. It holds display data and a link to the owning Equipment:
 * Initialize sets that link and Cleanup clears it. It also keeps a paired pickup object that
 * stands for the item when it is dropped, and that pickup is created lazily or offered from
 * outside. Subclasses fill a description list, which the tooltip code turns into rich text. Awake
 * adds a PositionSampler, which GetSampledVelocity reads.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.Serialization;

public abstract class Item : MonoBehaviour
{
    public string shortName;
    public string unlockId;
    public int level;
    public bool rusty;
    [Multiline]
    public string flavor;
    public Sprite codexSpriteRevealed;
    public Sprite codexSpriteConcealed;
    public Sprite codexBackground;
    [FormerlySerializedAs("pickup")] public ItemPickup pickupPrefab;

    /// <summary>
    /// Null while the item is not equipped. The owner property and IsUserEquipped both read it.
    /// </summary>
    protected Equipment equipment;
    /// <summary>
    /// The pickup paired with this item. ExtractPickup clears it, which hands ownership of that
    /// pickup to the caller.
    /// </summary>
    private ItemPickup pickup;

    public Transform modelTransform;
    protected PositionSampler positionSampler;

    /// <summary>
    /// Entries are added in display order: null gives a blank line, an ItemDescriptionProperty
    /// gives "name: value", and any other object is shown with ToString.
    /// </summary>
    public abstract void BuildItemDescription(List<object> description);

    public abstract Sprite GetIcon();

    /// <summary>
    /// Adds a blank separator and then the text. Null or empty text adds nothing and returns false.
    /// </summary>
    protected bool TryAddDescriptionSpecial(List<object> description, string descriptionSpecial)
    {
        if (!string.IsNullOrEmpty(descriptionSpecial))
        {
            description.Add(null);
            description.Add(descriptionSpecial);
            return true;
        }
        return false;
    }

    public virtual string GetClassification()
    {
        // A negative level hides the tier. Level 2 gives " Item Tier 2", while level -1 gives just
        // " Item", with its leading space.
        string tierString = level >= 0 ? (" Tier " + level) : string.Empty;
        string typeString = " Item";

        return typeString + tierString;
    }

    protected virtual void Awake()
    {
        positionSampler = gameObject.AddComponent<PositionSampler>();
    }

    

    public virtual void Initialize(Equipment equipment)
    {
        this.equipment = equipment;
        Animator animator = equipment.characterAnimation.animator;
        // Only a warning is logged; initialization carries on whatever the animator's update mode
        // is.
        if (animator.updateMode != AnimatorUpdateMode.AnimatePhysics)
        {
            Debug.LogWarning("Character Animator's Update Mode does not match Position Sampler's", this);
        }

        // Parents the item to the equipment with zero local offset and rotation.
        AttachTo(equipment.transform);
    }

    public void Dropped()
    {
    }

    public void DestroyItem()
    {
        Destroy(gameObject);
    }

    public virtual void Cleanup()
    {
        equipment = null;
    }

    public bool IsUserEquipped()
    {
        // Requires Initialize to have run, because equipment is dereferenced without a check.
        return equipment.userOwned;
    }

    /// <summary>
    /// Unlike IsUserEquipped, this yields null instead of throwing when the item is unequipped.
    /// </summary>
    protected Player owner
    {
        get
        {
            if (equipment == null) return null;
            return equipment.GetOwner();
        }
    }

    public Equipment GetEquipment()
    {
        return equipment;
    }

    /// <summary>
    /// Subclasses override the max and value, often by summing parts, and this divides one by the
    /// other.
    /// </summary>
    public virtual float GetDurabilityRatio()
    {
        return GetDurabilityValue() / GetDurabilityMax();
    }

    public virtual float GetDurabilityMax()
    {
        return 0;
    }

    public virtual float GetDurabilityValue()
    {
        return 0;
    }

    // Pickup handling

    public void OfferPickup(ItemPickup pickup)
    {
        // Adopts an existing pickup and parents it here, so GetPickup will not instantiate another
        // one.
        this.pickup = pickup;
        pickup.AttachTo(transform);
    }

    public ItemPickup GetPickup()
    {
        if (pickup == null)
        {
            pickup = InstantiatePickup();
        }
        return pickup;
    }

    /// <summary>
    /// Creates the pickup if needed, then forgets it. The next GetPickup builds a fresh one unless
    /// another pickup is offered.
    /// </summary>
    public ItemPickup ExtractPickup()
    {
        ItemPickup extracted = GetPickup();
        pickup = null;
        return extracted;
    }

    private ItemPickup InstantiatePickup()
    {
        ItemPickup pickupComponent = Instantiate(pickupPrefab);
        // Copies the prefab name so the instance does not carry Unity's "(Clone)" suffix. The
        // pickup then stays inactive under the item until it is spawned.
        pickupComponent.name = pickupPrefab.name;
        pickupComponent.AttachTo(transform);
        pickupComponent.gameObject.SetActive(false);
        return pickupComponent;
    }

    public void AttachTo(Transform parent)
    {
        transform.parent = parent;
        transform.localPosition = Vector3.zero;
        transform.localRotation = Quaternion.identity;
    }

    /// <summary>
    /// The base expiry destroys the item and reports true; ShieldItem overrides this to keep the
    /// object.
    /// </summary>
    public virtual bool Expire()
    {
        DestroyItem();
        return true;
    }

    protected void TryEmit(AudioEmitter sound)
    {
        if (sound != null) sound.Emit();
    }

    public Vector3 GetSampledVelocity()
    {
        return positionSampler.GetVelocity();
    }

    /// <summary>
    /// Detaches the pickup and places it at the item's pose, including the model pose when both
    /// have a model. It then anchors the pickup to the level's building control and hands this item
    /// to it.
    /// </summary>
    public ItemPickup SpawnPickup()
    {
        ItemPickup pickup = ExtractPickup();

        pickup.transform.position = transform.position;
        pickup.transform.rotation = transform.rotation;

        if (pickup.modelTransform != null && modelTransform != null)
        {
            pickup.modelTransform.position = modelTransform.position;
            pickup.modelTransform.rotation = modelTransform.rotation;
        }

        Level.current.buildingControl.Anchor(pickup.transform);

        pickup.OfferItem(this);
        pickup.Dropped();

        return pickup;
    }

    public string BuildItemTooltip()
    {
        string tooltip = "<b>" + shortName + "</b>\n";

        // flavor is read without a null check, so it must at least be an empty string.
        if (flavor.Length > 0)
        {
            tooltip += "\n<i>" + flavor + "</i>";
        }

        string descriptionString = BuildItemDescriptionString();
        if (descriptionString.Length > 0)
        {
            tooltip += descriptionString;
        }

        return tooltip;
    }

    public string BuildItemDescriptionString()
    {
        List<object> description = new List<object>();
        BuildItemDescription(description);
        StringBuilder stringBuilder = new StringBuilder(description.Count);
        foreach (object line in description)
        {
            // A null entry adds only a newline. Every other entry is also preceded by a newline,
            // so [null, Property("Durability","40")] renders as "\n\nDurability: 40".
            if (line == null)
            {
                stringBuilder.Append("\n");
                continue;
            }
            stringBuilder.Append("\n");

            ItemDescriptionProperty property = line as ItemDescriptionProperty;
            if (property != null)
            {
                // A property with no value renders its name alone, which is how section headers
                // such as "Primary:" appear.
                if (string.IsNullOrEmpty(property.value))
                {
                    stringBuilder.Append(property.name);
                }
                else
                {
                    stringBuilder.Append(property.name + ": " + property.value);
                }
                continue;
            }

            stringBuilder.Append(line.ToString());
        }
        return stringBuilder.ToString();
    }
}

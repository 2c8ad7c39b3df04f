/*
 * Shows a codex of items in tabs, one tab per resource type, and stores the chosen tab
 * persistently. UpdateUI first clears every tier slot. It then walks pickups grouped by level and
 * puts each item pickup of the current type into the next free slot of the tier for that level.
 * Finally it refreshes the slots and the detail pane. Select and the tab buttons decide which item
 * the detail pane shows, and switching tabs clears the selection. The pane shows an item's real
 * name, art and background only once that item is unlocked.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Tabs of items for viewing progress.
/// </summary>
public class ItemsPanel : MonoBehaviour
{
    /// <summary>
    /// Saved under a key so the chosen tab survives between sessions. The same index reads
    /// resourceTypes and the parallel sprite, name and color arrays, so each of those needs at
    /// least as many entries as resourceTypes.
    /// </summary>
    public static readonly Persistency.PersistentInt resourceTypeIndex = new Persistency.PersistentInt("StatsResourceTypeIndex", 0);

    public ResourceType[] resourceTypes = new ResourceType[] {
        ResourceType.Undefined,
        ResourceType.WeaponsBullet,
        ResourceType.WeaponsEnergy,
        ResourceType.WeaponsExplosive,
        ResourceType.WeaponsMelee,
        ResourceType.WeaponsShell,
    };

    public Color[] resourceTypeColors;
    public Sprite[] resourceTypeSprites = new Sprite[6];
    public string[] resourceTypeNames = new string[] {
        "Generic Items",
        "Bullet Weapons",
        "Energy Weapons",
        "Explosive Weapons",
        "Melee Weapons",
        "Shell Weapons",
    };
    public Text resourceTypeNameLabel;
    public Image resourceTypeIconImage;
    public Button nextResourceTypeButton;
    public Button previousResourceTypeButton;


    private Item selectedItem;

    public Text itemTitle;
    public Text itemClassification;
    public Text itemFlavor;

    public Transform itemDescriptionRowAnchor;
    /// <summary>
    /// Collected on the first detail-pane refresh rather than in Awake.
    /// </summary>
    private DescriptionRow[] itemDescriptionRows;


    public Image itemImage;
    public Image itemBackground;

    public Sprite itemSpriteFallback;
    public Sprite itemBackgroundFallback;
    public string itemTitleFallback;
    public string itemTitleLocked;

    public GameObject lockedRoot;
    public GameObject unlockedRoot;

    public DialogUI dialog;

    public List<ItemTier> itemTiers;


    public void OnClickedNextResourceType()
    {
        dialog.PlayClickSound();
        CycleResourceTypeIndex(1);
        UpdateUI();
    }

    public void OnClickedPreviousResourceType()
    {
        dialog.PlayClickSound();
        CycleResourceTypeIndex(-1);
        UpdateUI();
    }

    /// <summary>
    /// Adding count before the offset keeps the sum non-negative, so stepping back wraps too: with
    /// 6 types, index 0 and offset -1 give (0+6-1)%6 = 5. The selection is cleared so the detail
    /// pane does not keep an item from the previous tab.
    /// </summary>
    private void CycleResourceTypeIndex(int offset)
    {
        int count = resourceTypes.Length;
        resourceTypeIndex.value = (resourceTypeIndex.value + count + offset) % count;
        Select(null);
    }

    public void Select(Item item)
    {
        this.selectedItem = item;
        UpdateSelectedItemUI();
    }

    public void UpdateUI()
    {
        int resourceTypeIndex = ItemsPanel.resourceTypeIndex.value;
        resourceTypeIconImage.sprite = resourceTypeSprites[resourceTypeIndex];
        resourceTypeNameLabel.text = resourceTypeNames[resourceTypeIndex];
        resourceTypeNameLabel.color = resourceTypeColors[resourceTypeIndex];
        // The icon and label are hidden when the current tab has no sprite or no name, rather than
        // drawn blank.
        resourceTypeIconImage.enabled = (resourceTypeIconImage.sprite != null);
        resourceTypeNameLabel.enabled = !string.IsNullOrEmpty(resourceTypeNameLabel.text);

        var pickupsByLevel = CheatDialogUI.FindPickupsByLevel(false);

        ResourceType resourceType = resourceTypes[resourceTypeIndex];

        // Counts the slots already filled in each tier during this pass; the next pickup for a
        // tier goes to that slot index.
        int[] filledSlots = new int[itemTiers.Count];

        // Every slot is reset first, so slots left unfilled below show empty instead of keeping
        // the previous tab's item.
        foreach (var tier in itemTiers)
        {
            foreach (var itemInfo in tier.itemInfos)
            {
                itemInfo.Initialize(null);
            }
        }


        foreach (KeyValuePair<int, List<Pickup>> pair in pickupsByLevel)
        {
            int level = pair.Key;
            List<Pickup> pickups = pair.Value;

            // Levels below 1 fall into tier 0, and any other level n goes to tier n, so itemTiers
            // needs an entry for the highest level present.
            int tierIndex = level < 1 ? 0 : level;

            foreach (Pickup pickup in pickups)
            {
                if (pickup.resourceType != resourceType)
                    continue;

                ItemPickup itemPickup = pickup as ItemPickup;
                if (itemPickup == null)
                    continue;

                ItemTier tier = itemTiers[tierIndex];

                int slotIndex = filledSlots[tierIndex];

                // Pickups beyond a tier's slot count are left out with a warning; they are not
                // moved to another tier.
                if (slotIndex < tier.itemInfos.Length)
                {
                    ItemInfo2 itemInfo = tier.itemInfos[slotIndex];

                    itemInfo.Initialize(itemPickup.prefab);
                    filledSlots[tierIndex] += 1;
                }
                else
                {
                    Debug.LogWarning("Tier full: " + tierIndex);
                }
            }
        }


        foreach (ItemTier tier in itemTiers)
        {
            foreach (ItemInfo2 itemInfo in tier.itemInfos)
            {
                itemInfo.UpdateUI();
            }
        }

        // Also refreshes the detail pane, since a tab change may have cleared the selection.
        UpdateSelectedItemUI();
    }

    private void UpdateSelectedItemUI()
    {
        if (itemDescriptionRows == null)
        {
            itemDescriptionRows = itemDescriptionRowAnchor.GetComponentsInChildren<DescriptionRow>(true);
        }

        if (this.selectedItem != null)
        {
            // Unlock state is read from persistent storage on every refresh, so a newly unlocked
            // item shows on the next update.
            string unlockId = this.selectedItem.unlockId;
            bool unlocked = Persistency.IsItemUnlocked(unlockId);

            unlockedRoot.SetActive(unlocked);
            lockedRoot.SetActive(!unlocked);

            // A locked item shows a placeholder title, its concealed sprite and no background, but
            // its classification, flavor and description are shown either way.
            itemTitle.text = unlocked ? this.selectedItem.shortName : itemTitleLocked;
            itemClassification.text = this.selectedItem.GetClassification();
            itemImage.sprite = unlocked ? this.selectedItem.codexSpriteRevealed : this.selectedItem.codexSpriteConcealed;
            itemBackground.sprite = unlocked ? selectedItem.codexBackground : null;
            itemFlavor.text = this.selectedItem.flavor;
            UpdateItemDescription();
        }
        else
        {
            // With no selection both roots are hidden, and only the title, image and background
            // are reset to fallbacks. Other fields keep their last values.
            unlockedRoot.SetActive(false);
            lockedRoot.SetActive(false);

            itemTitle.text = itemTitleFallback;
            itemImage.sprite = itemSpriteFallback;
            itemBackground.sprite = itemBackgroundFallback;
        }

        // Images without a sprite and empty flavor text are disabled rather than drawn blank.
        itemImage.enabled = (itemImage.sprite != null);
        itemBackground.enabled = (itemBackground.sprite != null);
        itemFlavor.enabled = !string.IsNullOrEmpty(itemFlavor.text);
    }

    private void UpdateItemDescription()
    {
        List<object> descriptions = new List<object>();
        selectedItem.BuildItemDescription(descriptions);

        // Rows are filled in order from the item's description entries. Rows past the entry count
        // are cleared, and entries past the row count are not shown.
        for (int i = 0; i < itemDescriptionRows.Length; i++)
        {
            DescriptionRow row = itemDescriptionRows[i];
            if (i >= descriptions.Count)
            {
                row.Clear();
                continue;
            }

            row.Initialize(descriptions[i]);
        }
    }
}

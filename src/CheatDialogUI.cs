/*
 * Cheat dialog for browsing every configured pickup grouped by level, spawning the chosen one and
 * switching session cheat flags. ShowUI builds the level dictionary from GameSettings, picks the
 * list for the stored level, then draws the UI. The chosen level and item are kept as indexes in
 * Persistency, so every navigation step must keep them in range before UpdateUI indexes the lists.
 * The rusty toggle rebuilds the whole grouping, because only pickups whose rustiness matches it
 * are kept.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;
using UnityEngine;
using UnityEngine.UI;

public class CheatDialogUI : DialogUI
{
    /// <summary>
    /// Sorted distinct level keys; the persisted CheatItemLevel is an index into this list, not a
    /// level number.
    /// </summary>
    private List<int> pickupLevels;
    private Dictionary<int, List<Pickup>> pickupsByLevel;
    /// <summary>
    /// Pickups of the current level in display order; CheatItemId indexes into it.
    /// </summary>
    private List<Pickup> pickupPrefabs;

    public Image itemIcon;
    public Text itemIdName;
    public Text itemLevelName;
    public Button nextItemLevelButton;
    public Button previousItemLevelButton;
    public Button nextItemButton;
    public Button previousItemButton;
    public Toggle ammoToggle;
    public Toggle mutationToggle;
    public Toggle spectatorToggle;
    public Toggle rustyToggle;

    public override void ShowUI()
    {
        base.ShowUI();

        UpdateCategories();
        UpdatePickups();
        UpdateUI();
    }

    /// <summary>
    /// Resets both indexes to zero when the stored level index falls outside the new level list,
    /// for example index 4 after a rusty switch leaves only three levels.
    /// </summary>
    private void UpdateCategories()
    {
        bool rusty = Persistency.CheatItemRusty.value;
        pickupsByLevel = FindPickupsByLevel(rusty);
        pickupLevels = new List<int>(pickupsByLevel.Keys);
        pickupLevels.Sort();

        int levelIndex = Persistency.CheatItemLevel.value;
        if (levelIndex >= pickupLevels.Count || levelIndex < 0)
        {
            Persistency.CheatItemLevel.value = 0;
            Persistency.CheatItemId.value = 0;
        }
    }

    /// <summary>
    /// Each level list holds armor, then held items, then health, then ammo pickups, each group in
    /// its own sorted order; items without a pickup prefab are left out.
    /// </summary>
    public static Dictionary<int, List<Pickup>> FindPickupsByLevel(bool rusty)
    {
        Dictionary<int, List<Pickup>> pickupsByLevel = new Dictionary<int, List<Pickup>>();

        GameSettings settings = GameSession.current.settings;
        HeldItem[] heldItems = settings.heldItems.ToArray();
        ArmorItem[] armorItems = settings.armorItems.ToArray();
        HealthPickup[] healtPickups = settings.healthPickups.ToArray();
        AmmoPickup[] ammoPickups = settings.ammoPickups.ToArray();

        // Sorting works on the copies made by ToArray, so the settings lists keep their order.
        StableSort(heldItems, CompareItems);
        StableSort(armorItems, CompareItems);
        StableSort(healtPickups, ComparePickups);
        StableSort(ammoPickups, ComparePickups);

        foreach (var armorItem in armorItems)
        {
            if (armorItem.pickupPrefab != null)
            {
                AddPickupByLevel(pickupsByLevel, armorItem.pickupPrefab, rusty);
            }
        }

        foreach (var heldItem in heldItems)
        {
            if (heldItem.pickupPrefab != null)
            {
                AddPickupByLevel(pickupsByLevel, heldItem.pickupPrefab, rusty);
            }
        }

        foreach (var healthPickup in healtPickups)
        {
            AddPickupByLevel(pickupsByLevel, healthPickup, rusty);
        }

        foreach (var ammoPickup in ammoPickups)
        {
            AddPickupByLevel(pickupsByLevel, ammoPickup, rusty);
        }

        return pickupsByLevel;
    }

    private static int ComparePickups(Pickup pickup1, Pickup pickup2)
    {
        return pickup1.name.CompareTo(pickup2.name);
    }

    /// <summary>
    /// Orders items by resource type only, treating a missing pickup prefab as Undefined; items of
    /// equal type keep their settings order through StableSort.
    /// </summary>
    private static int CompareItems(Item item1, Item item2)
    {
        // Order by resource type.
        ResourceType resourceType1 = ResourceType.Undefined;
        ResourceType resourceType2 = ResourceType.Undefined;
        if (item1.pickupPrefab != null)
        {
            resourceType1 = item1.pickupPrefab.resourceType;
        }
        if (item2.pickupPrefab != null)
        {
            resourceType2 = item2.pickupPrefab.resourceType;
        }
        int result = resourceType1.CompareTo(resourceType2);
        return result;
    }

    /// <summary>
    /// Array.Sort is not stable, so each value is paired with its original position. The keys array
    /// is sorted and values is reordered alongside it, and ties fall back to the position, which
    /// keeps equal items in input order.
    /// </summary>
    public static void StableSort<T>(T[] values, Comparison<T> comparison)
    {
        var index = new KeyValuePair<int, T>[values.Length];
        for (int i = 0; i < values.Length; i++)
        {
            index[i] = new KeyValuePair<int, T>(i, values[i]);
        }
        Array.Sort(index, values, new StabilizingComparer<T>(comparison));
    }

    private sealed class StabilizingComparer<T> : IComparer<KeyValuePair<int, T>>
    {
        private readonly Comparison<T> comparison;

        public StabilizingComparer(Comparison<T> comparison)
        {
            this.comparison = comparison;
        }

        public int Compare(KeyValuePair<int, T> x, KeyValuePair<int, T> y)
        {
            int result = comparison(x.Value, y.Value);
            // For example, two items of the same resource type at positions 2 and 5 compare as 2
            // before 5.
            return result != 0 ? result : x.Key.CompareTo(y.Key);
        }
    }

    /// <summary>
    /// Every level list holds at least one pickup, since lists are created only when one is added,
    /// so the clamp keeps the item index inside it; id 7 with five pickups becomes 4.
    /// </summary>
    private void UpdatePickups()
    {
        int levelIndex = Persistency.CheatItemLevel.value;
        int actualLevel = pickupLevels[levelIndex];
        pickupPrefabs = new List<Pickup>();
        foreach (var pickup in pickupsByLevel[actualLevel])
        {
            pickupPrefabs.Add(pickup);
        }

        Persistency.CheatItemId.value = Mathf.Clamp(Persistency.CheatItemId.value, 0, pickupPrefabs.Count - 1);
    }

    /// <summary>
    /// Pickups whose rustiness differs from the requested mode are dropped, and a level's list is
    /// created the first time that level is seen.
    /// </summary>
    public static void AddPickupByLevel(Dictionary<int, List<Pickup>> pickupsByLevel, Pickup pickup, bool rusty)
    {
        if (pickup.IsRusty() != rusty)
        {
            return;
        }

        int level = pickup.GetLevel();
        List<Pickup> pickups;
        if (!pickupsByLevel.TryGetValue(level, out pickups))
        {
            pickups = new List<Pickup>();
            pickupsByLevel.Add(level, pickups);
        }

        pickups.Add(pickup);
    }

    /// <summary>
    /// The level index changes before UpdatePickups so the list matches the new level; the item
    /// index then restarts at the first pickup.
    /// </summary>
    public void NextItemLevel()
    {
        Persistency.CheatItemLevel.value += 1;
        UpdatePickups();
        Persistency.CheatItemId.value = 0;
        UpdateUI();

        if (dialogController.clickSound != null)
        {
            dialogController.clickSound.Emit();
        }
    }

    public void PreviousItemLevel()
    {
        Persistency.CheatItemLevel.value -= 1;
        UpdatePickups();    
        Persistency.CheatItemId.value = 0;
        UpdateUI();

        PlayClickSound();
    }

    public void NextItem()
    {
        Persistency.CheatItemId.value += 1;
        UpdateUI();

        PlayClickSound();
    }

    public void PreviousItem()
    {
        Persistency.CheatItemId.value -= 1;
        UpdateUI();

        PlayClickSound();
    }

    public void ToggleRusty(Toggle toggle)
    {
        Persistency.CheatItemRusty.value = toggle.isOn;

        UpdateCategories();
        UpdatePickups();
        UpdateUI();

        PlayClickSound();
    }

    public void ToggleAmmo(Toggle toggle)
    {
        PlaySession.current.cheating.ammoCheating = toggle.isOn;
        // Turning a cheat on marks the session as cheated; turning it off leaves that mark set.
        if (PlaySession.current.cheating.ammoCheating)
        {
            PlaySession.current.cheating.cheated = true;
        }
        UpdateUI();

        PlayToggleSound(toggle);
    }

    public void ToggleMutations(Toggle toggle)
    {
        PlaySession.current.cheating.mutationCheating = toggle.isOn;
        if (PlaySession.current.cheating.mutationCheating)
        {
            PlaySession.current.cheating.cheated = true;
        }
        UpdateUI();

        PlayToggleSound(toggle);
    }

    public void ToggleSpectator(Toggle toggle)
    {
        PlaySession.current.cheating.spectatorCheating = toggle.isOn;
        if (PlaySession.current.cheating.spectatorCheating)
        {
            PlaySession.current.cheating.cheated = true;
        }
        UpdateUI();

        PlayToggleSound(toggle);
    }

    /// <summary>
    /// Spawns the selected pickup at the first user's position and rotation under the level's
    /// outside root, anchors it, hands it to the user's pickups and clears its pickup delay. It
    /// then unlocks the item if it is an item pickup and closes the dialog.
    /// </summary>
    public void SpawnItem()
    {
        PlaySession.current.cheating.cheated = true;

        var pickupPrefab = pickupPrefabs[Persistency.CheatItemId.value];
        UserPlayer user = Level.current.users[0];
        Vector3 position = user.transform.position;
        Quaternion rotation = user.transform.rotation;
        Transform parent = Level.current.outsideRoot;
        Pickup pickup = Spawner.Spawn(pickupPrefab, position, rotation, parent);
        Level.current.buildingControl.Anchor(pickup.transform);
        user.pickups.Touch(pickup.gameObject);
        pickup.RemovePickupDelay();
        ItemPickup itemPickup = pickup as ItemPickup;
        if (itemPickup != null)
        {
            Persistency.UnlockItem(itemPickup.prefab);
        }

        Return();
    }

    public void IncreaseLevel()
    {
        PlaySession.current.cheating.cheated = true;

        PlaySession.current.IncreaseLevel();
    }

    /// <summary>
    /// Needs UpdatePickups to have run for the current level index. The counter is one-based, so id
    /// 2 of 10 reads "( 3 / 10 )".
    /// </summary>
    public void UpdateUI()
    {
        int levelIndex = Persistency.CheatItemLevel.value;
        int actualLevel = pickupLevels[levelIndex];

        int itemId = Persistency.CheatItemId.value;
        Pickup pickup = pickupPrefabs[itemId];

        int actualIndex = itemId + 1;
        int numTotal = pickupPrefabs.Count;
        string suffix = "( " + actualIndex + " / " + numTotal + " )";

        string pickupName = pickup.popupName;
        if (pickup.IsRusty())
        {
            pickupName += " (Rusty)";
        }
        itemIdName.text = pickupName + " " + suffix;
        itemLevelName.text = "Level " + actualLevel;
        itemIcon.sprite = pickup.GetIcon();
        itemIcon.enabled = itemIcon.sprite != null;

        // Buttons are disabled at the list ends, which is what keeps the persisted indexes in
        // range.
        nextItemButton.interactable = itemId < pickupPrefabs.Count - 1;
        previousItemButton.interactable = itemId > 0;
        nextItemLevelButton.interactable = levelIndex < pickupLevels.Count - 1;
        previousItemLevelButton.interactable = levelIndex > 0;

        // The toggles are re-synced from session state on every refresh.
        ammoToggle.isOn = PlaySession.current.cheating.ammoCheating;
        mutationToggle.isOn = PlaySession.current.cheating.mutationCheating;
        spectatorToggle.isOn = PlaySession.current.cheating.spectatorCheating;
        rustyToggle.isOn = Persistency.CheatItemRusty.value;
    }
}

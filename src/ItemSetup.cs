/*
 * One loadout: an item for each hand, a fallback item per hand, and a link to a following setup so
 * setups can form a chain. The batch methods pass toggle, reload and use checks to whichever hands
 * are filled, primary first. A single twoHanded flag describes the setup and is overwritten by
 * each SetItem.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class ItemSetup {

  private HeldItem fallbackPrimary = null;
  private HeldItem fallbackSecondary = null;

  private HeldItem primaryItem = null;
  private HeldItem secondaryItem = null;
  private ItemSetup nextSetup = null;
  private bool twoHanded = false;

  public void SetNextSetup(ItemSetup nextSetup) {
    this.nextSetup = nextSetup;
  }

  public ItemSetup GetNextSetup() {
    return nextSetup;
  }

  public void SetFallback(HeldItem item, bool primary) {
    if(primary) {
      fallbackPrimary = item;
    }
    else {
      fallbackSecondary = item;
    }
  }

  public HeldItem GetFallback(bool primary) {
    if(primary) {
      return fallbackPrimary;
    }
    else {
      return fallbackSecondary;
    }
  }

  public void Toggle(bool active) {
    if(primaryItem != null) {
      primaryItem.Toggle(active);
    }
    if(secondaryItem != null) {
      secondaryItem.Toggle(active);
    }
  }

  public void CheckReload() {
    if(primaryItem != null) {
      primaryItem.TryReload();
    }
    if(secondaryItem != null) {
      secondaryItem.TryReload();
    }
  }

  public void CheckAllItemUses() {
    if(primaryItem != null) {
      primaryItem.CheckItemUse();
    }
    if(secondaryItem != null) {
      secondaryItem.CheckItemUse();
    }
  }

  public bool IsEmpty() {
    return primaryItem == null && secondaryItem == null;
  }

  public bool IsTwoHanded() {
    return twoHanded;
  }

  /// <summary>
  /// Prefers the primary hand and returns null when both hands are empty.
  /// </summary>
  public HeldItem GetTwoHandedItem() {
    if(primaryItem != null) {
      return primaryItem;
    }
    if(secondaryItem != null) {
      return secondaryItem;
    }
    return null;
  }

  public HeldItem GetItem(bool primary) {
    return primary ? primaryItem : secondaryItem;
  }

  public string GetItemName(bool primary) {
    HeldItem item = GetItem(primary);
    if(item == null) {
      return "NullHeldItem";
    }
    return item.name;
  }

  /// <summary>
  /// Passing null clears that hand. The twoHanded flag takes the value of the latest call,
  /// whichever hand it set.
  /// </summary>
  public void SetItem(HeldItem item, bool primary, bool twoHanded) {
    this.twoHanded = twoHanded;
    if(primary) {
      primaryItem = item;
    }
    else {
      secondaryItem = item;
    }
  }

  /// <summary>
  /// GetItems builds a new list on each call.
  /// </summary>
  public List<HeldItem> GetItems() {
    var items = new List<HeldItem>();
    if(primaryItem != null) {
      items.Add(primaryItem);
    }
    if(secondaryItem != null) {
      items.Add(secondaryItem);
    }
    return items;
  }

  /// <summary>
  /// IterateItems yields lazily, so it reads the fields as the loop advances.
  /// </summary>
  public IEnumerable<HeldItem> IterateItems() {
    if(primaryItem != null) {
      yield return primaryItem;
    }
    if(secondaryItem != null) {
      yield return secondaryItem;
    }
  }

}

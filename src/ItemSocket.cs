/*
 * Fixed address of a hand slot: a setup index and a hand within an Equipment. GetItem looks the
 * item up through the setup on each call, so it reflects later SetItem changes. OtherHand returns
 * a new socket for the opposite hand.
 */
using UnityEngine;

public class ItemSocket {

  public readonly int setupIndex;
  public readonly bool primaryItem;
  public readonly Equipment equipment;

  public ItemSocket(int setupIndex, bool primaryItem, Equipment equipment) {
    this.setupIndex = setupIndex;
    this.primaryItem = primaryItem;
    this.equipment = equipment;
  }

  public ItemSetup GetSetup() {
    return equipment.GetSetup(setupIndex);
  }

  public HeldItem GetItem() {
    return GetSetup().GetItem(primaryItem);
  }

  public ItemSocket OtherHand() {
    return new ItemSocket(setupIndex, !primaryItem, equipment);
  }

  public override string ToString() {
    return "ItemSocket[ SetupIndex: " + setupIndex + " PrimaryItem: " + primaryItem + " Equipment: " + equipment.name + " ]";
  }

}

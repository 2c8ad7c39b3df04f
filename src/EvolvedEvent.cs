/*
 * Records that an AI mutant evolved, with its area, session index, profile, type and equipment, as
 * an event log entry. Of the three constructors, one reads JSON written by ToString, one takes
 * every field explicitly, and one captures a live mutant. The live constructor prefers weapons the
 * mutant's body took from the user and falls back to its active setup. It then swaps held items
 * and armor for their pickup prefabs before storing them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using MiniJSON;

[Serializable]
public class EvolvedEvent : EventLog.LogObject {

  public int areaId;

  public int sessionIndex;

  public HeldItem heldItem1;

  public HeldItem heldItem2;

  public ArmorItem armorItem;

  public CharacterProfile mutantInfo;

  public string mutantType;

  public bool generated;

  /// <summary>
  /// The mutant profile is resolved by name through FindCharacterInfo, and items are resolved by id
  /// through the session. Integers arrive as long from MiniJSON.
  /// </summary>
  public EvolvedEvent(Dictionary<string, object> json) {
    var session = PlaySession.current;
    eventId = (int)(long)json["EventId"];
    areaId = (int)(long)json["AreaId"];
    sessionIndex = (int)(long)json["SessionIndex"];
    var mutantName = (string)json["MutantName"];
    mutantInfo = PlaySession.current.FindCharacterInfo(mutantName);
    mutantType = (string)json["MutantType"];

    heldItem1 = session.LookupHeldItem((string)json["HeldItemId1"]);
    heldItem2 = session.LookupHeldItem((string)json["HeldItemId2"]);
    armorItem = session.LookupArmorItem((string)json["ArmorItemId"]);

    // Entries without a Generated key load as false.
    if (json.ContainsKey("Generated")) {
      generated = (bool)json["Generated"];
    } else {
      generated = false;
    }
  }

  /// <summary>
  /// Stores the arguments as given, with no prefab conversion, unlike the live-mutant constructor.
  /// </summary>
  public EvolvedEvent(
      int eventId, int areaId, int sessionIndex, HeldItem heldItem1,
      HeldItem heldItem2, ArmorItem armorItem, CharacterProfile mutantInfo,
      string mutantType, bool generated) {
    this.eventId = eventId;
    this.areaId = areaId;
    this.sessionIndex = sessionIndex;
    this.heldItem1 = heldItem1;
    this.heldItem2 = heldItem2;
    this.armorItem = armorItem;
    this.mutantInfo = mutantInfo;
    this.mutantType = mutantType;
    this.generated = generated;
  }

  /// <summary>
  /// Area and session index come from the current play session at the moment of the call.
  /// </summary>
  public EvolvedEvent(int eventId, AIPlayer mutant) {
    var session = PlaySession.current;
    this.eventId = eventId;
    areaId = session.progression.currentAreaIndex;
    sessionIndex = session.GetSessionIndex();

    mutantInfo = mutant.GetCharacterInfo();
    mutantType = mutant.mutantType;
    armorItem = mutant.equipment.GetActiveArmor();

    // NOTE: weapons have to be grabbed from the mutant body, as the weapon may
    // evolve, making a reference to the weapon used when evolving useless
    MutantBody body = mutant.GetCharacterBody();
    // Each pair maps one of the mutant's own sockets to the user socket it took an item from; the
    // item is read from the user's side.
    Dictionary<ItemSocket, ItemSocket> itemsPickedupFromUser =
        body.GetItemsPickedupFromUser();
    if (itemsPickedupFromUser == null) {
      Debug.LogError("No replacements defined", mutant);
    } else {
      foreach (KeyValuePair<ItemSocket, ItemSocket> pair in
          itemsPickedupFromUser) {
        ItemSocket ownSocket = pair.Key;
        ItemSocket userSocket = pair.Value;

        // Only sockets in setup 0 are recorded; a pair in any other setup is logged as an error
        // and skipped.
        if (ownSocket.setupIndex == 0) {
          HeldItem item = userSocket.GetItem();
          // primaryItem picks slot 1 or slot 2. If two pairs target the same slot, the one
          // enumerated last wins.
          if (ownSocket.primaryItem) {
            heldItem1 = item;
          } else {
            heldItem2 = item;
          }
        } else {
          Debug.LogError("Can only store first setup for evolving mutant");
        }
      }
    }

    ItemSetup nextSetup = mutant.equipment.GetActiveSetup();
    // Slots still empty after the picked-up items are filled from the mutant's active setup. The
    // `??` keeps picked-up items over setup items.
    heldItem1 = heldItem1 ?? nextSetup.GetItem(true);
    heldItem2 = heldItem2 ?? nextSetup.GetItem(false);

    // Obtain the prefab rather than the actual item. We don't want the original
    // item to be picked up.
    heldItem1 = (heldItem1 == null) ?
        null : (HeldItem)heldItem1.pickupPrefab.prefab;
    heldItem2 = (heldItem2 == null) ?
        null : (HeldItem)heldItem2.pickupPrefab.prefab;
    // Armor, taken from the active armor above, is swapped for its prefab in the same way.
    armorItem = (armorItem == null) ?
        null : (ArmorItem)armorItem.pickupPrefab.prefab;

    Debug.Log("Created evolved event with items: " + heldItem1 + ", " +
        heldItem2 + " and " + armorItem);
    // Events built from a live mutant are never marked generated; only the other two constructors
    // can set it to true.
    generated = false;
  }

  /// <summary>
  /// Keys match the JSON constructor. MutantName reads mutantInfo.fullname, so mutantInfo must not
  /// be null here.
  /// </summary>
  public override string ToString() {
    var session = PlaySession.current;
    var typeName = GetType().ToString();
    var json = new Dictionary<string, object>() {
      { "TypeId", typeName },
      { "EventId", eventId },
      { "AreaId", areaId },
      { "SessionIndex", sessionIndex },
      { "MutantName", mutantInfo.fullname },
      { "MutantType", mutantType },
      { "HeldItemId1", session.GetItemId(heldItem1) },
      { "HeldItemId2", session.GetItemId(heldItem2) },
      { "ArmorItemId", session.GetItemId(armorItem) },
      { "Generated", generated },
    };
    return Json.Serialize(json);
  }
}

/*
 * Records where a user player fell and what they carried, as an event log entry that round-trips
 * through JSON. The live constructor turns the user's position into a fraction along the current
 * level's path and keeps the items of the setup after the active one. ToString writes the same
 * keys that the JSON constructor reads back. ComputePosition later turns the stored fraction into
 * a world position on whichever level it is given.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using MiniJSON;

public class CorpseEvent : EventLog.LogObject {

  public int areaId;

  /// <summary>
  /// Fraction from 0 to 1 along the level path, where 0 is the first path node and 1 the last.
  /// </summary>
  public float pathRatio;

  public HeldItem heldItem1;

  public HeldItem heldItem2;

  public ArmorItem armorItem;

  public string characterName;

  public int sessionIndex;

  /// <summary>
  /// Integers come back from MiniJSON as long, hence the double cast, and PathRatio as a double,
  /// hence Convert.ToSingle. Item ids are resolved through the current play session.
  /// </summary>
  public CorpseEvent(Dictionary<string, object> json) {
    var session = PlaySession.current;
    eventId = (int)(long)json["EventId"];
    areaId = (int)(long)json["AreaId"];
    pathRatio = Convert.ToSingle(json["PathRatio"]);
    heldItem1 = session.LookupHeldItem((string)json["HeldItemId1"]);
    heldItem2 = session.LookupHeldItem((string)json["HeldItemId2"]);
    sessionIndex = (int)(long)json["SessionIndex"];
    characterName = (string)json["CharacterName"];
  }

  public CorpseEvent(int eventId, UserPlayer user) {
    var session = PlaySession.current;
    this.eventId = eventId;
    areaId = session.progression.currentAreaIndex;
    sessionIndex = session.GetSessionIndex();

    // Needs Level.current to be loaded, because the ratio is measured against its path.
    pathRatio = ComputePathRatio(user);

    Equipment equipment = user.equipment;
    var setupCount = equipment.setups.Length;
    var activeSetupIndex = equipment.GetActiveSetupIndex();
    // The recorded setup is the one after the active one, wrapping around. For example, with 2
    // setups and active index 1, (1 + 1) % 2 gives 0. At least one setup is needed, or the modulo
    // divides by zero.
    var nextSetupIndex = (activeSetupIndex + 1) % setupCount;
    ItemSetup nextSetup = equipment.setups[nextSetupIndex];

    heldItem1 = nextSetup.GetItem(true);
    heldItem2 = nextSetup.GetItem(false);

    characterName = user.GetCharacterInfo().fullname;

    // Items equal to the setup's fallback are cleared, so they serialize as a null id and are not
    // recorded.
    if (heldItem1 == nextSetup.GetFallback(true)) {
      heldItem1 = null;
    }

    if (heldItem2 == nextSetup.GetFallback(false)) {
      heldItem2 = null;
    }

    // The prefabs, as the evolved event keeps them: the items themselves go with the user.
    heldItem1 = (heldItem1 == null) ? null : (HeldItem)heldItem1.pickupPrefab.prefab;
    heldItem2 = (heldItem2 == null) ? null : (HeldItem)heldItem2.pickupPrefab.prefab;
  }

  /// <summary>
  /// Produces one JSON object whose keys match the JSON constructor; TypeId holds the runtime type
  /// name.
  /// </summary>
  public override string ToString() {
    var session = PlaySession.current;
    var json = new Dictionary<string, object>() {
      { "TypeId", GetType().ToString() },
      { "EventId", eventId },
      { "AreaId", areaId },
      { "PathRatio", pathRatio },
      { "HeldItemId1", session.GetItemId(heldItem1) },
      { "HeldItemId2", session.GetItemId(heldItem2) },
      { "SessionIndex", sessionIndex },
      { "CharacterName", characterName },
    };
    return Json.Serialize(json);
  }

  /// <summary>
  /// The position is the grid position of the path node picked by FindClosestNode, so it always
  /// lies on a node and not between nodes.
  /// </summary>
  public Vector3 ComputePosition(Level level) {
    AreaGenerator areaGenerator = level.areaGenerator;
    AreaNode closestNode = FindClosestNode(level);
    return areaGenerator.grid.GetNodePosition(closestNode.index);
  }

  private AreaNode FindClosestNode(Level level) {
    AreaGenerator areaGenerator = level.areaGenerator;

    List<AreaNode> path = areaGenerator.pathConnector.path;
    var topIndex = 0;
    var bottomIndex = path.Count - 1;
    // Lerp clamps the ratio to [0, 1], so the index stays within the path. For example, with 11
    // nodes and a ratio of 0.42, Lerp(0, 10, 0.42) gives 4.2, which rounds to index 4. An empty
    // path gives a bottomIndex of -1, and the lookup throws.
    int index = Mathf.RoundToInt(Mathf.Lerp(topIndex, bottomIndex, pathRatio));
    return path[index];
  }

  /// <summary>
  /// Finds the path node nearest the user by horizontal x/z distance, ignoring height, and returns
  /// its index as a fraction of the path.
  /// </summary>
  private float ComputePathRatio(UserPlayer user) {
    Level level = Level.current;
    AreaGenerator areaGenerator = level.areaGenerator;

    Vector3 userPosition = user.transform.position;

    var bestIndex = 0;
    var bestDistance = float.PositiveInfinity;
    List<AreaNode> path = areaGenerator.pathConnector.path;
    for (var i = 0; i < path.Count; ++i) {
      AreaNode pathNode = path[i];
      Vector3 nodePosition = areaGenerator.grid.GetNodePosition(pathNode.index);
      Vector3 delta = (nodePosition - userPosition);
      float distance = new Vector2(delta.x, delta.z).magnitude;

      // The strict comparison means ties keep the earliest node.
      if (distance >= bestDistance) {
        continue;
      }

      bestDistance = distance;
      bestIndex = i;
    }
    // For example, with 11 nodes and a best index of 4, InverseLerp(0, 10, 4) gives 0.4. A
    // single-node or empty path yields 0.
    return Mathf.InverseLerp(0, path.Count - 1, bestIndex);
  }
}

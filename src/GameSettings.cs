using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using Object = UnityEngine.Object;

/// <summary>
/// Game-wide settings for items, resources, characters, hints, levelling and difficulty.
/// </summary>
public class GameSettings : MonoBehaviour {

  /// Lets characters, deathmatch things such as teleporters and hazards know
  /// they are of the desired type, so they can reset when touched by a user.
  public List<string> softColliderTags = new List<string>{ "Soft" };

  public List<PlaySession.GenericType> areaGenericTypes;

  public List<ResourceType> areaResourceTypes;

  public bool useVirtualCrosshair;

  /// List of all weapons . This may be obsolete, as health/ammo pickups are
  /// also stored elsewhere.
  public List<HeldItem> heldItems;

  /// List of all types of armor
  public List<ArmorItem> armorItems;

  /// List of all health pickups.
  public List<HealthPickup> healthPickups;

  /// List of all ammo pickups
  public List<AmmoPickup> ammoPickups;

  /// List of all cream samples
  public List<CreamSample> samples;

  /// Prefix to create rusty development names
  public string rustyPrefix = "Rusty ";

  /// Color definition of rusty
  public Color rustyColor;

  [Serializable]
  public class ResourceTypeInfo {

    public ResourceType resourceType;

    public Color color;

    public Sprite iconDefault;

    public Sprite iconDisabled;

    public string areaHint;
  }

  /// The information pertaining to all of the resources
  [FormerlySerializedAs("resourceInfos")]
  public ResourceTypeInfo[] resourceTypeInfos;

  [Serializable]
  public class GenericTypeInfo {

    public PlaySession.GenericType genericType;

    public Color color;

    public Sprite iconDefault;

    public Sprite iconDisabled;

    public string areaHint;
  }

  public GenericTypeInfo[] genericTypeInfos;

  public MutationSetup[] mutationSetups;
  public CharacterClassSetup[] playableCharacters;

  public int mutationsInSelection = 4;

  // Time it takes to travel from one level to the next.
  public float travelDuration = 25;

  /// Name of the scene that is loaded when pressing the main menu button
  public string menuSceneName;

  /// The area rarities during the first wave
  public AreaInfo tutorialInfo;

  /// Hints that are randomly prompted at the start of the game
  public string[] hints;

  /// Characters available throughout the different modes of the game
  public CharacterProfileSetup[] characterSetups;

  /// Randomized character generator
  public ProfileGenerator[] characterGenerators;

  public static readonly string UserTag = "User";

  public static readonly string TubeTag = "Tubes";


  #region  AUTOGAME_LEVELING
  // This is the least confusing attempt I can make to how leveling is computed
  [Serializable]
  public struct AreaSetup {

    public AreaInfo area;

    public string referenceName;

    public int depth;

    public bool resource;

    public int genericCrates;
  }

  public AreaSetup[] areaSetups;

  [Tooltip("Xp to first level. ")]
  public int xpRequirementFactor = 30;
  public int xpRequirementPower = 2;
  #endregion


  #region  DIFFICULTY
  // NOTE: this is set at game start
  public DifficultySetup[] difficulties;
  #endregion


  public bool alwaysAllowCheating;

  public bool alwaysAllowDebugging;

  /// Find resource type info by type
  public ResourceTypeInfo FindResourceTypeInfo(
      ResourceType resourceType) {
    foreach(ResourceTypeInfo info in resourceTypeInfos) {
      if (info.resourceType == resourceType) {
        return info;
      }
    }
    Debug.LogError("No settings for resoure type: " + resourceType, this);
    return null;
  }

  /// Find generic type info by type
  public GenericTypeInfo FindGenericTypeInfo(PlaySession.GenericType genericType)
  {
    foreach(GenericTypeInfo info in genericTypeInfos) {
      if (info.genericType == genericType) {
        return info;
      }
    }
    Debug.LogError("No settings for generic type: " + genericType, this);
    return null;
  }

  /// <summary>
  /// Matches on the asset name; null gives null without a warning, and an unknown name warns and
  /// gives null.
  /// </summary>
  public ArmorItem LookupArmorItem(string id) {
    if (id == null) {
      return null;
    }
    foreach (var item in armorItems) {
      if (item.name == id) {
        return item;
      }
    }
    Debug.LogWarning("Unknown armor item: " + id);
    return null;
  }

  public HeldItem LookupHeldItem(string id) {
    if (id == null) {
      return null;
    }
    foreach (var item in heldItems) {
      if (item.name == id) {
        return item;
      }
    }
    Debug.LogWarning("Unknown held item: " + id);
    return null;
  }

  /// <summary>
  /// The lookup only warns when the item is not in the list; the name is returned either way.
  /// </summary>
  public string GetItemId(ArmorItem item) {
    if (item == null) {
      return null;
    }
    var id = item.name;
    LookupArmorItem(id);
    return id;
  }

  /// <summary>
  /// Same as the armor version: null maps to null, and an unlisted item still yields its name after
  /// a warning.
  /// </summary>
  public string GetItemId(HeldItem item) {
    if (item == null) {
      return null;
    }
    var id = item.name;
    LookupHeldItem(id);
    return id;
  }
}

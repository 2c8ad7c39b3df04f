// Content of [session]: the PlaySession prefab with its easy and normal difficulties, the areas of the route (their
// scenes are built by AreaScenes), and the session's part of the game settings (SessionSettings): the route's area
// setups, the generic crate types and their pickups, the resources, the loading hints and the levelling.
using System.Linq;
using UnityEngine;

public static partial class Content {
  public static PlaySession PlaySessionPrefab => Once("PlaySession", () => Assets.Prefab<PlaySession>("PlaySession", p => {
    p.easyDifficulties = Enumerable.Range(0, 3).Select(d => Difficulty("Easy", d, 0.1f * d)).ToArray();
    p.normalDifficulties = Enumerable.Range(0, 3).Select(d => Difficulty("Normal", d, 0.2f + 0.2f * d)).ToArray();
  }));

  /// <summary>The route: one area at depth 0, two at depth 1 (resource areas), the deepest last; area i's scene is
  /// "Area" + i.</summary>
  public static readonly (string name, int depth, bool resource, int genericCrates)[] Route = {
    ("Outpost", 0, false, 1), ("Quarry", 1, true, 2), ("Refinery", 1, true, 2), ("Bunker", 2, false, 1),
  };

  public static AreaInfo[] Areas => Once("Areas", () => Route.Select((r, i) => Assets.Prefab<AreaInfo>(r.name, a => {
    a.mapName = r.name;
    a.sceneName = "Area" + i;
    a.hint = "Follow the road to the " + r.name.ToLower() + "'s gate.";
    a.description = "A mutant outpost.";
  })).ToArray());

  /// <summary>The session's part of the game settings, which [boot]'s GameSession holds.</summary>
  public static void SessionSettings(GameSettings s) {
    s.areaSetups = Route.Select((r, i) => new GameSettings.AreaSetup {
      area = Areas[i], referenceName = r.name, depth = r.depth, resource = r.resource, genericCrates = r.genericCrates,
    }).ToArray();
    s.tutorialInfo = TutorialArea;
    s.areaGenericTypes = new[] { PlaySession.GenericType.Health, PlaySession.GenericType.Ammo, PlaySession.GenericType.Armor }.ToList();
    s.genericTypeInfos = s.areaGenericTypes.Select(t => new GameSettings.GenericTypeInfo {
      genericType = t, color = Color.white, iconDefault = BlankSprite(t + " icon"), iconDisabled = BlankSprite(t + " icon off"), areaHint = t + " crate",
    }).ToArray();
    s.areaResourceTypes = new[] { ResourceType.WeaponsBullet, ResourceType.WeaponsShell, ResourceType.WeaponsEnergy }.ToList();
    s.resourceTypeInfos = System.Enum.GetValues(typeof(ResourceType)).Cast<ResourceType>().Select(t => new GameSettings.ResourceTypeInfo {
      resourceType = t, color = Color.white, iconDefault = BlankSprite(t + " icon"), iconDisabled = BlankSprite(t + " icon off"), areaHint = t == ResourceType.Undefined ? "" : t + " cache",
    }).ToArray();
    s.healthPickups = HealthPickups.ToList();
    s.ammoPickups = AmmoPickups.ToList();
    s.difficulties = PlaySessionPrefab.normalDifficulties;
    s.hints = new[] { "Crates of an area's resource hold its weapons.", "A mutant that kills you remembers it." };
    s.xpRequirementFactor = 30;
    s.xpRequirementPower = 2;
  }

  /// <summary>A difficulty step: every mutant alike, item levels weighted toward the depth's own, a crate per
  /// resource.</summary>
  static DifficultySetup Difficulty(string level, int depth, float shield) => Assets.Prefab<DifficultySetup>(level + " difficulty " + depth, d => {
    d.mutantPrefabs = Mutants.Select(m => new TransformWeight { prefab = m.transform, weight = 1 }).ToList();
    d.smallMutantItemLevelWeights = d.mediumMutantItemLevelWeights = d.userItemLevelWeights =
      Enumerable.Range(0, 4).Select(l => l == depth ? 3f : 1f).ToArray();
    d.smallMutantShieldChance = shield;
    d.smallMutantArmors = d.mediumMutantArmors = Armors;
    d.crateGeneric = Crate(ResourceType.Undefined);
    d.crateWeaponsBullet = Crate(ResourceType.WeaponsBullet);
    d.crateWeaponsEnergy = Crate(ResourceType.WeaponsEnergy);
    d.crateWeaponsExplosive = Crate(ResourceType.WeaponsExplosive);
    d.crateWeaponsMelee = Crate(ResourceType.WeaponsMelee);
    d.crateWeaponsShell = Crate(ResourceType.WeaponsShell);
  });

  // The pieces of the area scenes (AreaScenes).
  /// <summary>Two crate spots: one or two resource crates (of the area's resource), or one generic crate.</summary>
  public static Transform CrateSpots(bool resource) => Once(resource ? "Resource cache" : "Crate yard", () => Assets.Prefab(resource ? "Resource cache" : "Crate yard", go => {
    var spawner = go.AddComponent<PickupSpawner>();
    spawner.resource = resource;
    spawner.spawnsMin = 1;
    spawner.spawnsMax = resource ? 2 : 1;
    spawner.distributors = new[] { -2, 2 }.Select(x => (SpawnerDistributor)Child<AdvancedDistributor>(go, "Crate spot", new Vector3(x, 0, 0))).ToList();
  }).transform);

  /// <summary>A heap of one to three rocks out of a supplier of two kinds.</summary>
  public static Transform RockPile => Once("Rock pile", () => Assets.Prefab("Rock pile", go => {
    var spawner = go.AddComponent<AdvancedSpawner>();
    spawner.spawnsMax = 3;
    spawner.spendPrefabs = false;
    spawner.supplier = go.AddComponent<SpawnerSupplier>();
    spawner.supplier.prefabs = new[] { "Rock", "Boulder" }.Select(n => new TransformWeight { prefab = AreaPiece(n, Vector3.one * 2) }).ToList();
    spawner.distributors = Enumerable.Range(0, 3).Select(i => (SpawnerDistributor)Child<AdvancedDistributor>(go, "Rock spot", new Vector3(i - 1, 0, i % 2))).ToList();
  }).transform);

  public static Transform LandingPad => Once("Landing pad", () => Assets.Prefab("Landing pad", go => {
    go.AddComponent<ElevatedArea>().innerRadius = 4;
    go.AddComponent<BoxCollider>().size = new Vector3(4, 0.2f, 4);
  }).transform);

  /// <summary>Tall grass that hides whoever stands in it.</summary>
  public static Transform TallGrass => Once("Tall grass", () => Assets.Prefab("Tall grass", go => {
    var volume = go.AddComponent<BoxVolume>();
    volume.size = new Vector3(AreaScenes.Cell, 2, AreaScenes.Cell);
    go.AddComponent<ObscuredArea>().volume = volume;
  }).transform);

  /// <summary>A blank box with a collider standing on the ground.</summary>
  public static Transform AreaPiece(string name, Vector3 size) => Once("Piece " + name, () => Assets.Prefab(name, go => {
    var box = go.AddComponent<BoxCollider>();
    box.size = size;
    box.center = Vector3.up * size.y / 2;
    go.AddComponent<MeshFilter>();
    go.AddComponent<MeshRenderer>().sharedMaterial = BlankMaterial(name);
  }).transform);
}

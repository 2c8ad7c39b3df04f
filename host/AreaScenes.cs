// The area scenes ([session]): "Area0".."Area3", one for each area of the route (Content.Route), with the plainest
// content that lets a level run: the Level and its roots; the generator (a 7 by 7 grid of 10-unit cells: a path from
// the bottom middle to the top middle, a side path from the left, fixed cells, path tiles by connection mask, blocks
// with crates, rocks and tall grass, resource caches, walls on the corners, a gate, and the mutant spawner on the
// distributors of the path and the open cells); the start and end pieces with the props spawners; the world, the
// terrains, the ground with its reachable volume, the pathing grid, the camera rig, the map camera, the audio loops,
// the prefabs of past runs' pods and corpses, the users' slots and the exit (host/AreaExit.cs).
// Placeholders are blank boxes with colliders on the Default layer, as walls are; the pathing grid avoids those
// that stand above the ground.
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using static Content;

public static class AreaScenes {
  public const float Cell = 10;
  public const int Size = 7;
  /// <summary>Unset, each run generates its own layouts from the engine's random numbers, which the stand-in starts from
  /// the same seed each start (so a start's runs repeat those of the last start); the tests set it so that runs repeat.</summary>
  public static int? Seed;

  public static void Register() {
    for (int i = 0; i < Route.Length; i++) {
      int area = i;
      SceneManager.RegisterScene(Areas[area].sceneName, () => Build(area));
    }
    RegisterWorldScenes(Build);
  }

  static void Build(int area) {
    var root = new GameObject("Level");
    var level = root.AddComponent<Level>();
    level.tension = root.AddComponent<TensionMeter>();
    level.maxOpenEntrances = 2;
    level.temporaryRoot = Child(root, "Temporary").transform;
    level.outsideRoot = Child(root, "Outside").transform;
    level.playerRoot = Child(root, "Users").transform;
    level.start = Child(root, "Start", Node(3, 0)).transform;
    level.corpseDistributor = Child<AdvancedDistributor>(root, "Corpses");
    level.itemDistributor = Child<AdvancedDistributor>(root, "Items");
    level.decalManager = AreaEffects(root);
    level.buildingControl = Child<BuildingController>(root, "Buildings");
    level.buildingControl.level = level;
    level.podPrefabs = new[] { CrashedPod, OldPod };
    level.respawnPods = area == 0;
    level.corpsePrefabs = new[] { Corpse };
    level.floatingText = IngameUIScene.FloatingText(root);

    level.areaGenerator = Generator(area);
    level.city = City();
    level.world = Child<World>(root, "World");
    level.world.insideObjects.Add(Child(level.world.gameObject, "Interior light"));
    // The sun: its light's day animation is held at the time of day (World.TimeCycle).
    var sun = Child<Light>(level.world.gameObject, "Sun").gameObject.AddComponent<Animation>();
    sun.clip = new AnimationClip { name = "Day", length = 1 };
    level.world.outsideObjects.Add(sun.gameObject);
    level.AddLightAnimation(sun);
    level.exteriorTerrain = Terrain(root, "Exterior terrain", Vector3.zero);
    level.interiorTerrain = Terrain(root, "Interior terrain", level.buildingControl.InteriorOffset);
    var ground = Child<BoxCollider>(root, "Ground", Vector3.down * 0.5f);
    ground.size = new Vector3(Size * Cell, 1, Size * Cell);
    Object.Instantiate(SandPatch, level.start.position, Quaternion.identity, root.transform); // [players]: the start lies in sand
    var reach = Child<BoxVolume>(root, "Reachable");
    reach.size = new Vector3(Size * Cell, 20, Size * Cell);
    reach.gameObject.AddComponent<ReachableVolume>().volume = reach;
    // The edges close the reachable volume, as the scene's bounds would: walls on the Default layer just outside it.
    foreach (var side in new[] { Vector3.forward, Vector3.back, Vector3.left, Vector3.right }) {
      var edge = Child<BoxCollider>(root, "Edge", side * (Size * Cell / 2 + 1));
      edge.size = new Vector3(side.x == 0 ? Size * Cell + 4 : 2, 20, side.z == 0 ? Size * Cell + 4 : 2);
    }

    level.pathing = Child<AstarPath>(root, "Pathing");
    level.pathing.width = level.pathing.depth = (int)(Size * Cell / 5);
    level.pathing.nodeSize = 5;
    level.pathing.center = Vector3.up;
    level.pathing.collisionDiameter = 0.3f;
    level.pathing.obstacleMask = 1;

    level.cameraControl = CameraRig(root);
    level.mapController = Child<MapController>(root, "Map");
    level.mapController.cameraRotation = Child(level.mapController.gameObject, "Map rotation").transform;
    level.mapController.mapCamera = Child<Camera>(level.mapController.cameraRotation.gameObject, "Map camera", Vector3.up * 100);
    level.mapController.mapCamera.transform.localRotation = Quaternion.Euler(90, 0, 0);
    level.mapController.mapCamera.orthographic = true;
    level.mapController.mapCamera.orthographicSize = Size * Cell / 2;

    level.audioLoops = Child<IngameAudioLoops>(root, "Audio loops");
    var loops = new[] { "Day", "Night", "Tension", "Interior" }.Select(n => {
      var source = Child<AudioSource>(level.audioLoops.gameObject, n + " loop");
      source.clip = Clip(n + " loop", 30);
      return source.gameObject.AddComponent<AudioLoop>();
    }).ToArray();
    (level.audioLoops.dayLoop, level.audioLoops.nightLoop, level.audioLoops.tensionLoop, level.audioLoops.interiorLoop) = (loops[0], loops[1], loops[2], loops[3]);

    // Slot 0 for a single user; slots 1 and 2 for local coop. They wait inactive until the level takes them.
    level.users = UserPrefab == null ? new UserPlayer[0] : Enumerable.Range(0, 3).Select(i => {
      var user = Object.Instantiate(UserPrefab, level.start.position + Vector3.right * 2 * i, Quaternion.identity, level.playerRoot);
      user.gameObject.SetActive(false);
      return user;
    }).ToArray();
    // The exit beyond the gate: the travel dialog opens once the area is completed; the last area is won there.
    var exit = Child<AreaExit>(root, "Exit", Node(3, Size - 1) + Vector3.forward * 3);
    var zone = exit.gameObject.AddComponent<BoxCollider>();
    (zone.isTrigger, zone.size) = (true, new Vector3(Cell, 4, 3));
    if (area == Route.Length - 1) exit.onEntered.AddListener(() => { if (!level.GetEnemies().Exists(e => e.boss)) level.OnWonGame(); });
    else exit.onEntered.AddListener(() => { level.OnCompletedLevel(); IngameUI.current.dialogs.travelDialog.OpenDialog(); });
    Furnish(level, area);
  }

  /// <summary>The world position of a grid cell (the grid is centred on the origin).</summary>
  public static Vector3 Node(int x, int y) => new Vector3(x - (Size - 1) / 2f, 0, y - (Size - 1) / 2f) * Cell;

  static AreaGenerator Generator(int area) {
    var go = new GameObject("Generator");
    var generator = go.AddComponent<AreaGenerator>();
    if (Seed != null) { generator.seeded = true; generator.seed = Seed.Value + area; }
    generator.grid = Child<AreaGrid>(go, "Grid");
    generator.grid.width = generator.grid.depth = Size;
    generator.grid.transform.localScale = Vector3.one * Cell;
    T Part<T>(string name) where T : Component {
      var part = Child<T>(go, name);
      typeof(T).GetField("generator").SetValue(part, generator);
      return part;
    }

    var connector = generator.pathConnector = Part<AreaPathConnector>("Path");
    connector.pathStart = new AreaNode.Coordinate(3, 0);
    connector.pathEnd = new AreaNode.Coordinate(3, Size - 1);
    connector.minimumLength = Size;
    connector.maximumLength = 15;
    connector.padding = new AreaGrid.Padding { left = 1, right = 1, top = 1, bottom = 1 };
    var joiner = Part<AreaPathJoiner>("Side path");
    joiner.initialNodeY = 3;
    joiner.fromLeft = area % 2 == 0;
    var fixedCells = Part<AreaGridSetup>("Fixed cells");
    fixedCells.modifications = new[] { (0, 0), (Size - 1, 0) }.Select(c => new AreaNode.Modification {
      offset = new AreaNode.Coordinate(c.Item1, c.Item2), type = AreaNode.NodeType.Blocked, height = 1 }).ToArray();
    generator.gridGenerators = new AreaGridGenerator[] { joiner, fixedCells };

    var tiles = Part<AreaPathPopulator>("Path tiles");
    tiles.nodePrefabs = Enumerable.Range(0, 16).Select(mask => mask == 0 ? null : AreaPiece("Path tile " + mask, new Vector3(Cell, 0.1f, Cell))).ToArray();
    var blocks = Part<AreaBlockPopulator>("Blocks");
    blocks.maxSpawns = 4;
    blocks.blocks = new[] { Block(go, "Rock pile", RockPile), Block(go, "Tall grass", TallGrass) };
    // As many generic crates as the area's setup deals it pickups (AreaSetup.genericCrates), a yard of one each.
    var yards = Part<AreaBlockPopulator>("Crate yards");
    yards.maxSpawns = Route[area].genericCrates;
    yards.blocks = new[] { Block(go, "Crate yard", CrateSpots(false)) };
    var caches = Part<ResourcePopulator>("Resource caches");
    caches.resourceTypes = System.Enum.GetValues(typeof(ResourceType)).Cast<ResourceType>().Where(t => t != ResourceType.Undefined).ToList();
    caches.blocks = new[] { Block(go, "Resource cache", CrateSpots(true)) };
    var walls = Part<AreaCornerPopulator>("Walls");
    walls.edgeOffset = 0;
    walls.rotation = Vector3.zero;
    walls.occupiedTypes = new[] { AreaNode.NodeType.Blocked, AreaNode.NodeType.Unused }.ToList();
    walls.prefabs = Enumerable.Range(0, 16).Select(t => t == 0 || t == 15 ? null : FadingWall("Wall " + t)).ToArray();
    var gate = Part<AreaNodePopulator>("Gate");
    gate.coordinate = connector.pathEnd;
    gate.rotation = Vector3.zero;
    gate.prefab = AreaPiece("Gate", new Vector3(4, 4, 1));
    generator.populators = new AreaPopulator[] { tiles, yards, blocks, caches, walls, gate };

    var mutants = Child<MutantSpawner>(go, "Mutants");
    mutants.gameObject.tag = "Props";
    mutants.generator = generator;
    mutants.spawnsMin = 2;
    mutants.spawnsMax = 8;
    var distributor = Assets.Prefab<AdvancedDistributor>("Mutant spot", d => d.offsetCartesianMax = new Vector3(3, 0, 3));
    distributor.offsetMode = AdvancedDistributor.OffsetMode.Cartesian;
    var onPath = Part<PathDistributorSetup>("Path spots");
    onPath.pathConnector = connector;
    onPath.minPathIndex = 2;
    var onOpen = Part<AreaDistributorSetup>("Open spots");
    onOpen.edgeOffset = 2;
    onOpen.requirement = new AreaNode.Requirement { allowUnused = true, maxHeight = 0 };
    generator.distributors = new DistributorSetup[] { onPath, onOpen };
    foreach (var setup in generator.distributors) {
      setup.spawner = mutants;
      setup.distributorPrefab = distributor;
    }
    return generator;
  }

  /// <summary>A block placed on an unused cell beside the path, which it blocks.</summary>
  static AreaBlock Block(GameObject parent, string name, Transform prefab) {
    var block = Child<AreaBlock>(parent, name);
    block.prefab = prefab;
    block.requirements = new[] {
      new AreaNode.Requirement { offset = new AreaNode.Coordinate(0, 0), allowUnused = true, maxHeight = 0, requireValid = true },
      new AreaNode.Requirement { offset = new AreaNode.Coordinate(1, 0), allowPath = true, maxHeight = -1, requireValid = true },
    };
    block.modifications = new[] { new AreaNode.Modification { offset = new AreaNode.Coordinate(0, 0), type = AreaNode.NodeType.Blocked, height = 1 } };
    return block;
  }

  static Area City() {
    var city = new GameObject("City").AddComponent<Area>();
    city.propsRoot = Child(city.gameObject, "Props").transform;
    city.startPieceAnchor = Child(city.gameObject, "Start piece", Node(3, 0)).transform;
    city.endPieceAnchor = Child(city.gameObject, "End piece", Node(3, Size - 1)).transform;
    var exit = AreaPiece("Exit beacon", new Vector3(1, 3, 1));
    // One piece for each area played so far: the route is at most as long as the areas.
    city.startPiecePrefabs = Route.Select((r, i) => i == 0 ? CrashSite : LandingPad).ToArray();
    city.endPiecePrefabs = Route.Select(r => exit).ToArray();

    var scrap = Child<LegacySpawner>(city.propsRoot.gameObject, "Scrap");
    scrap.anchors = new[] { Node(1, 1), Node(5, 1), Node(1, 5), Node(5, 5) }.Select(p => Child(scrap.gameObject, "Scrap spot", p).transform).ToArray();
    scrap.prefabs = new[] { AreaPiece("Barrel", Vector3.one), AreaPiece("Tyre", Vector3.one) };
    scrap.spawnsMin = 1;
    scrap.spawnsMax = 2;
    return city;
  }

  static TerrainGenerator Terrain(GameObject parent, string name, Vector3 offset) {
    var terrain = Child<TerrainGenerator>(parent, name, offset - new Vector3(1, 0, 1) * Size * Cell / 2);
    terrain.size = 35;
    terrain.scale = 2;
    terrain.amplitude = 0.25f;
    return terrain;
  }

  /// <summary>The camera rig: the level turns Rotation to the world rotation; the camera looks down at 50 degrees
  /// from the zoom distance, through the shakes. The focus follows the users.</summary>
  static CameraController CameraRig(GameObject parent) {
    var rig = Child<CameraController>(parent, "Camera rig");
    (rig.inspectDelay, rig.stealingWindow, rig.killCamDuration) = (1, 1.5f, 4);
    rig.focus = Child<CameraFocus>(parent, "Camera focus");
    rig.focus.zoomOutBySeperation = AnimationCurve.Linear(0, 0, 20, 10);
    rig.rotationTransform = Child(rig.gameObject, "Rotation").transform;
    var pitch = Child(rig.rotationTransform.gameObject, "Pitch");
    pitch.transform.localRotation = Quaternion.Euler(50, 0, 0);
    rig.zoomTransform = Child(pitch, "Zoom").transform;
    rig.multiShake = Child<MultiShake>(rig.zoomTransform.gameObject, "Shake");
    rig.decayShake = Child<DecayShake>(rig.multiShake.gameObject, "Decay shake");
    var camera = Child<Camera>(rig.decayShake.gameObject, "Main Camera");
    camera.tag = "MainCamera";
    camera.gameObject.AddComponent<MainCamera>();
    rig.bossIntro = rig.gameObject.AddComponent<BossIntroduction>();
    rig.bossIntro.cutsceneAnimator = rig.gameObject.AddComponent<Animator>();
    return rig;
  }
}

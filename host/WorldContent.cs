// Content of [world]: what the area scenes (AreaScenes) get beyond the level itself. Every area: three one-door
// buildings on corner cells (the level opens the first entrances, the rest are jammed) and a pond whose bank blocks
// where the ground stands above the water; the terrains blend and answer the users' aim. The last area of the route:
// the boss arena (BossArea with its power pillars, balls and waves). The "Tutorial" scene: area 0 with the tutorial
// grounds at the start (the quarantine building, the yard, the plant, the forcefields) and its movie dialog. The camera rig's cutscenes
// (boss and nemesis introductions) send their animation events. The launcher's grenade (TimedActivator).
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;

public static partial class Content {
  /// <summary>BuildingController's default interior offset: interiors lie this far below their buildings.</summary>
  static readonly Vector3 Interior = Vector3.down * 100;
  static readonly (int x, int y)[] BuildingCells = { (0, 0), (6, 0), (0, 6) };
  static bool tutorialScene;

  /// <summary>Registers the "Tutorial" scene: area 0's scene with the tutorial grounds at its start.</summary>
  public static void RegisterWorldScenes(Action<int> buildArea) => SceneManager.RegisterScene("Tutorial", () => {
    tutorialScene = true;
    try { buildArea(0); } finally { tutorialScene = false; }
  });

  /// <summary>The first area while the tutorial is not done (GameSettings.tutorialInfo): its scene is "Tutorial".</summary>
  static AreaInfo TutorialArea => Once("TutorialArea", () => Assets.Prefab<AreaInfo>("Tutorial", a => {
    (a.mapName, a.sceneName, a.hint, a.description) = (Areas[0].mapName, "Tutorial", "Clear the quarantine yard.", Areas[0].description);
  }));

  /// <summary>Furnishes an area scene's level (called by AreaScenes at the end of its build).</summary>
  public static void Furnish(Level level, int area) {
    var generator = level.areaGenerator;
    var extra = BuildingCells.Select(c => (cell: c, prefab: BuildingPrefab)).ToList();
    extra.Add(((6, 6), Pond));
    generator.populators = generator.populators.Concat(extra.Select(e => {
      var populator = Child<AreaNodePopulator>(generator.gameObject, e.prefab.name);
      // Doors face the middle of the area.
      (populator.generator, populator.prefab, populator.rotation) = (generator, e.prefab, Vector3.up * (e.cell.Item2 > 3 ? 180 : 0));
      populator.coordinate = new AreaNode.Coordinate(e.cell.Item1, e.cell.Item2);
      return populator;
    })).ToArray();

    var raycast = level.exteriorTerrain.gameObject.AddComponent<TerrainRaycast>();
    (raycast.terrain, raycast.iterations, raycast.useAllIterations) = (level.exteriorTerrain, 16, true);
    foreach (var terrain in new[] { level.exteriorTerrain, level.interiorTerrain }) {
      terrain.blender = terrain.gameObject.AddComponent<TerrainBlender>();
      (terrain.blender.terrain, terrain.blender.displacementMap) = (terrain, Texture2D.whiteTexture);
    }
    foreach (var user in level.users) user.terrainAim.aim = raycast;

    var rig = level.cameraControl;
    rig.bossIntro.cutsceneAnimator.runtimeAnimatorController = CutsceneAnimator;
    rig.nemesisIntro = rig.gameObject.AddComponent<NemesisIntroduction>();
    rig.nemesisIntro.cutsceneAnimator = rig.bossIntro.cutsceneAnimator;
    if (tutorialScene) {
      // The tutorial's mutants are its own: none spread over the area.
      (level.tutorial, generator.distributors) = (true, new DistributorSetup[0]);
      // The grounds are the scene's own objects, not a populator's piece: a populator runs the spawners in what it
      // places, and so would drop the mutants' death drops at their feet.
      UnityEngine.Object.Instantiate(TutorialGrounds, level.start.position, Quaternion.identity, level.transform);
    }
    // The arrival sends the level its objectives (the tutorial's movie in the tutorial) once the users are down.
    var arrival = level.gameObject.AddComponent<Animator>();
    arrival.runtimeAnimatorController = Once("Arrival", () => {
      var c = new RuntimeAnimatorController();
      c.AddState("Arrival", 1, (1f, "ShowObjectivesAfterDelay"));
      c.AddState("Arrived", 1).loop = true;
      c.AddTransition("Arrival", null, "Arrived");
      return c;
    });
    if (area == Route.Length - 1) BossArena(level);
  }

  /// <summary>The camera rig's cutscenes: each trigger plays its state, whose events drive the introduction.</summary>
  static RuntimeAnimatorController CutsceneAnimator => Once("Cutscenes", () => {
    var c = new RuntimeAnimatorController();
    c.AddState("Idle", 1).loop = true;
    foreach (var (trigger, state, length, events) in new[] {
        ("IntroduceBoss", "Boss intro", 4f, new[] { (0.5f, "OnIdentifyBoss"), (1f, "OnBossRoar"), (3f, "OnBossRoared"), (3.5f, "OnBossIntroduced") }),
        ("IntroduceNemesis", "Nemesis intro", 2f, new[] { (1.5f, "OnNemesisIntroduced") }) }) {
      c.AddParameter(trigger, AnimatorControllerParameterType.Trigger);
      c.AddState(state, length, events);
      c.AddTransition(null, trigger, state);
      c.AddTransition(state, null, "Idle");
    }
    return c;
  });

  static void SetPrivate(object target, string field, object value) =>
    target.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(target, value);

  static GameObject Box(GameObject parent, string name, Vector3 position, Vector3 size, bool trigger = false) {
    var box = Child<BoxCollider>(parent, name, position);
    (box.size, box.center, box.isTrigger) = (size, Vector3.up * size.y / 2, trigger);
    if (!trigger) {
      box.gameObject.AddComponent<MeshFilter>();
      box.gameObject.AddComponent<MeshRenderer>().sharedMaterial = BlankMaterial(name);
    }
    return box.gameObject;
  }

  static Transform[] Spots(GameObject parent, string name, params Vector3[] positions) =>
    positions.Select((p, i) => Child(parent, name + " " + i, p).transform).ToArray();

  // ---- buildings ----

  /// <summary>A building with one door on its +z side: the walls and roof outside; the room 100 units below (its floor,
  /// light, exit trigger and arrival spots) shown only while occupied; the door trigger outside, active while the
  /// building is accessible. A door trigger takes the users to the other side's spots.</summary>
  public static Transform BuildingPrefab => Once("Building", () => Assets.Prefab("Building", go => BuildBuilding(go)).transform);

  static Building BuildBuilding(GameObject go) {
    var building = go.AddComponent<Building>();
    building.userLayer = 1 << UserLayer;
    building.room = Child<Room>(go, "Room");
    var inside = Child(building.room.gameObject, "Interior", Interior);
    building.room.interiorRoot = inside.transform;
    building.room.exteriorObjects = new[] { Box(building.room.gameObject, "Walls", Vector3.zero, new Vector3(8, 4, 7)) };
    Box(inside, "Floor", Vector3.down, new Vector3(8, 1, 8));
    var light = Child<Light>(inside, "Lamp", Vector3.up * 3);
    light.gameObject.AddComponent<BakedLight>();
    var copy = go.AddComponent<LightmapCopy>();
    copy.interiorRoot = inside.transform;
    copy.settings.Add(new LightmapCopy.LightmapSetting(inside.GetComponentInChildren<MeshRenderer>(true)) { lightmapIndex = 1, lightmapScaleOffset = new Vector4(1, 1, 0, 0) });
    var reach = Child<BoxVolume>(go, "Reachable interior", Interior + Vector3.up * 2);
    reach.size = new Vector3(8, 6, 8);
    var reachable = reach.gameObject.AddComponent<ReachableVolume>();
    (reachable.volume, reachable.inside) = (reach, true);

    building.entranceAnchors = new[] { Child(go, "Entrance anchor", Vector3.forward * 4).transform };
    building.entrancePrefab = EntrancePrefab;
    var enter = Door(go, "Door trigger", new Vector3(0, 0, 4.5f), Vector3.forward, false, building, Spots(inside, "Arrival", Vector3.zero, new Vector3(-1, 0, 0), new Vector3(1, 0, 0)));
    var exit = Door(inside, "Exit trigger", new Vector3(0, 0, 3), Vector3.back, true, building, Spots(go, "Departure", new Vector3(0, 0, 7), new Vector3(-1, 0, 7), new Vector3(1, 0, 7)));
    building.doorTriggers = new[] { enter, exit };
    building.activeWhileAccessible = new[] { enter.gameObject };

    // Over the door a lamp lights the ground in front of it, or whatever stands in between.
    var lamp = Child<LineIntersection>(go, "Door lamp", new Vector3(0, 4, 4));
    (lamp.source, lamp.target, lamp.viewMask) = (lamp.transform, Child(go, "Door lamp aim", new Vector3(0, 0, 8)).transform, 1 | 1 << UserLayer);
    lamp.reference = Child(go, "Door light").transform;
    return building;
  }

  /// <summary>A door trigger facing `facing`, with the spots it takes one user (the first) or each of two users to.</summary>
  static DoorTrigger Door(GameObject parent, string name, Vector3 position, Vector3 facing, bool interior, Building building, Transform[] spots) {
    var door = Box(parent, name, position - facing * 0.5f, new Vector3(2, 2, 1), true).AddComponent<DoorTrigger>();
    door.transform.rotation = Quaternion.LookRotation(facing);
    (door.building, door.interior) = (building, interior);
    SetPrivate(door, "teleportReferenceSingleUser", spots[0]);
    SetPrivate(door, "teleportReferencesMultiUser", spots.Skip(1).ToArray());
    return door;
  }

  /// <summary>An entrance: the open door or the rubble outside (Doorway), the number sign lit while open, and in the room
  /// the passage or the caved-in end, behind a cover that falls once the building is visited.</summary>
  static Entrance EntrancePrefab => Once("Entrance", () => Assets.Prefab<Entrance>("Entrance", e => {
    var go = e.gameObject;
    e.doorway = go.AddComponent<Doorway>();
    e.doorway.enabled = false;
    e.erosionReference = Child(go, "Erosion reference").transform;
    e.doorway.activeWhileOpen = new[] { Child(go, "Open door") };
    e.doorway.activeWhileJammed = new[] { Box(go, "Rubble", Vector3.zero, new Vector3(3, 2, 2)) };
    e.signAnchor = Child(go, "Sign", Vector3.up * 3).transform;
    e.signToggleOn = Child(e.signAnchor.gameObject, "Sign lit");
    e.signToggleOff = Child(e.signAnchor.gameObject, "Sign dark");
    e.room = Child<Room>(go, "Entrance room");
    e.room.interiorRoot = Child(e.room.gameObject, "Entrance interior", Interior).transform;
    e.room.exteriorObjects = new GameObject[0];
    e.interiorDefault = Child(e.room.interiorRoot.gameObject, "Passage").transform;
    e.interiorJammed = Child(e.room.interiorRoot.gameObject, "Caved in", Vector3.forward).transform;
    e.doorway.hiddenOnceVisited = new[] { Child(e.room.interiorRoot.gameObject, "Boarded door") };
  }));

  /// <summary>A pond whose water stands a little below the ground: the bank is raised where the ground is higher. A
  /// crumbling rock beside it shakes and wears down while users stand within 4 m (20 damage a second within 1 m) and
  /// falls apart when its 30 health is gone.</summary>
  static Transform Pond => Once("Pond", () => Assets.Prefab("Pond", go => {
    var blocker = go.AddComponent<TerrainBlocker>();
    blocker.sampler = Child<UnityHelpers.TerrainSampler>(go, "Water level", Vector3.down * 0.2f);
    (blocker.sampler.Radius, blocker.sampler.Layers) = (3, 1);
    blocker.blockers = new[] { Box(go, "Bank", Vector3.zero, new Vector3(8, 1, 8)) };
    var rock = Prop(go, "Crumbling rock", new Vector3(4.5f, 0, 4.5f), 30, "Rock Dust");
    rock.dyingSound = MenuScene.Emitter(rock.gameObject, "Rock crumbles", 1);
    var wear = rock.gameObject.AddComponent<ProximityDamaged>();
    (wear.damagedDestructible, wear.shake, wear.innerRadius, wear.outerRadius) = (rock.destructible, rock.gameObject.AddComponent<ControlledShake>(), 1, 4);
    (wear.relativeDamageRate, wear.relativeShakeStrength) = (AnimationCurve.Linear(0, 0, 1, 20), AnimationCurve.Linear(0, 0, 1, 0.1f));
  }).transform);

  /// <summary>A box that shots wear down and break apart once its health is gone (DestructibleProp).</summary>
  static DestructibleProp Prop(GameObject parent, string name, Vector3 position, float health, string dust) {
    var prop = Box(parent, name, position, Vector3.one).AddComponent<DestructibleProp>();
    prop.gameObject.layer = PropLayer;
    Covers(prop.GetComponent<BoxCollider>());
    prop.destructible = Durable(prop.gameObject, health);
    prop.gameObject.AddComponent<Target>().destructible = prop.destructible;
    prop.dyingEffects = Splats(prop.gameObject, dust);
    return prop;
  }

  // ---- the grenade ----

  /// <summary>The launcher's secondary use: a lobbed grenade that TimedActivator holds where it lands, counts down,
  /// flashes and bursts (one that lands on nothing bursts at the end of its flight).</summary>
  public static Weapon GrenadeLob(WeaponItem launcher) => Weapon(launcher.gameObject, "Grenade", 1.5f, launcher.ammoContainers[0], muzzle => {
    var lob = Shooter(muzzle, Once("Grenade", () => Bullet("Grenade", 10f, 1.5f, p => {
      (p.explodeOnImpact, p.destroyOnImpact, p.stopOnImpact, p.explosions) = (false, false, true, Flashes(p.gameObject));
      var timer = p.gameObject.AddComponent<TimedActivator>();
      SetPrivate(timer, "projectile", p);
      SetPrivate(timer, "countdownDelay", 1f);
      SetPrivate(timer, "triggerLocalEffect", Flashes(p.gameObject));
    })), 0f);
    lob.damageProperties = new DamageProperties { areaDamage = 40f, areaForce = 10f, areaOfEffect = 4f };
    return lob;
  });

  // ---- the boss arena ----

  static Effect Spark => Once("Spark", () => Assets.Prefab<Effect>("Spark", e => e.minDuration = 0.5f));

  static AdvancedLine Beam(GameObject parent) {
    var line = Child<AdvancedLine>(parent, "Beam");
    line.lineRenderer = line.gameObject.AddComponent<LineRenderer>();
    line.source = line.target = line.transform;
    return line;
  }

  /// <summary>A ball of power: its beam zaps the nearest node's target in range, hurting users and mutants across it.</summary>
  static PowerBall Ball(GameObject go) {
    var ball = go.AddComponent<PowerBall>();
    ball.beams = new[] { Beam(go) };
    ball.node = Child<PowerNode>(go, "Node");
    ball.node.targets = new[] { go.transform };
    ball.slackPerDistance = AnimationCurve.Linear(0, 0, 10, 1);
    ball.zapHitLayers = 1 << UserLayer | 1 << MutantLayer;
    ball.zapHitDamage = new DamageProperties { impactDamage = 5, electrifyPower = 0.5f };
    ball.zapHitEffects = new EffectPool { prototype = Spark };
    ball.zapHitSound = MenuScene.Emitter(go, "Zap", 1);
    ball.zapRange = 12;
    return ball;
  }

  static PowerBall BallPrefab => Once("PowerBall", () => Assets.Prefab<Transform>("Power ball", t => Ball(t.gameObject)).GetComponent<PowerBall>());

  /// <summary>The boss arena around the middle of the last area: the boss at its anchor, two power pillars whose balls
  /// zap across the arena, ball spots that light when the boss raises its forcefield, and waves of mutants and ammo.</summary>
  static void BossArena(Level level) {
    var arena = Child(level.gameObject, "Boss arena", AreaScenes.Node(3, 4));
    var boss = arena.AddComponent<BossArea>();
    boss.bossAnchor = Child(arena, "Boss anchor").transform;
    boss.bossPrefab = Boss;
    (boss.spawnActivationDelay, boss.aiEnableDelay) = (0.5f, 0.5f);
    (boss.mutantSpawnDelay, boss.mutantSpawnInterval, boss.ammoSpawnDelay, boss.ammoSpawnInterval) = (5, 20, 3, 15);
    // Balls must not stand at equal distances from their nearest nodes (BossArea sorts the links by distance): each
    // wave lands within a unit of its spot, so the balls of a later forcefield do not fall on the earlier ones.
    AdvancedSpawner Wave(string name, Component[] prefabs, int count, float height = 0) {
      var spawner = Child<AdvancedSpawner>(arena, name);
      (spawner.spawnsMin, spawner.spawnsMax) = (count, count);
      spawner.supplier = spawner.gameObject.AddComponent<SpawnerSupplier>();
      spawner.supplier.prefabs = prefabs.Select(p => new TransformWeight { prefab = p.transform, weight = 1 }).ToList();
      spawner.spendPrefabs = false;
      spawner.distributors = Spots(spawner.gameObject, name + " spot", new Vector3(-8, height, 0), new Vector3(7, height * 1.5f, 1), new Vector3(1, height * 2, 8))
        .Select(t => { var d = t.gameObject.AddComponent<AdvancedDistributor>(); d.offsetDistanceRange = new Vector2(0, 1); return (SpawnerDistributor)d; }).ToList();
      return spawner;
    }
    boss.mutantSpawner = Wave("Mutant wave", Mutants, 2);
    boss.ammoSpawner = Wave("Ammo drop", AmmoPickups, 1);
    boss.mutantSpawnEffect = new EffectPool { prototype = Spark };
    boss.ammoSpawnEffect = new EffectPool { prototype = Spark };
    boss.mutantSpawnSound = MenuScene.Emitter(arena, "Mutant arrives", 1);
    boss.ammoSpawnSound = MenuScene.Emitter(arena, "Ammo arrives", 1);
    boss.completionAnimation = arena.AddComponent<Animation>();
    boss.completionAnimation.playAutomatically = false;
    boss.completionAnimation.clip = new AnimationClip { name = "Arena opens", length = 2 };
    boss.completionSound = MenuScene.Emitter(arena, "Arena opens", 1);

    boss.pillarNodes = new[] { -6f, 6f }.Select(x => {
      var pillar = Box(arena, x < 0 ? "West pillar" : "East pillar", new Vector3(x, 0, -4), new Vector3(1, 7, 1)).AddComponent<PowerPillar>();
      pillar.colliders = pillar.GetComponents<Collider>().ToList();
      pillar.targets = new[] { Child(pillar.gameObject, "Pillar top", Vector3.up * 7).transform };
      // Its ball floats about as high as the pillar tops, and the wave's balls no lower: a beam sags at most a unit below
      // its ends, so every beam runs above the boss's head (4 units up) wherever the boss walks.
      pillar.powerBall = Ball(Child(pillar.gameObject, "Pillar ball", new Vector3(-x / 1.5f + x / 12, 7 + x / 12, -4)));
      return (PowerNode)pillar;
    }).ToList();
    foreach (PowerPillar pillar in boss.pillarNodes) pillar.powerBall.zapNodes = boss.pillarNodes.Where(p => p != pillar).ToList();
    boss.ballSpawners = new Spawner[] { Wave("Power balls", new Component[] { BallPrefab }, 2, 7) };
  }

  // ---- the tutorial ----

  /// <summary>The tutorial grounds at the start: the building the users wake up in once the first tutorial is done (or
  /// the pod they arrive in before) with its two weapons; the quarantine yard to the north-west with two mutants, an
  /// infested crate to shoot apart and the gate that opens when the yard is clear; the plant to shoot to the east; the
  /// forcefields to the north-east with the power source, its two sockets and two mutants behind them. Each part lights
  /// its signs when done.</summary>
  static Transform TutorialGrounds => Once("TutorialGrounds", () => Assets.Prefab("Tutorial grounds", go => {
    Animator Sign(GameObject parent, string name) => Child<Animator>(parent, name, Vector3.up * 3);
    AIPlayer[] Mutants(GameObject parent, params Vector3[] spots) => spots.Select((p, i) => {
      var mutant = UnityEngine.Object.Instantiate(Content.Mutants[0], parent.transform);
      (mutant.name, mutant.transform.localPosition) = (parent.name + " mutant " + i, p);
      return mutant;
    }).ToArray();

    var tutorial = go.AddComponent<TutorialQuarantine>();
    tutorial.spawnBuilding = BuildBuilding(Child(go, "Tutorial building"));
    tutorial.pod = Box(go, "Arrival pod", new Vector3(3, 0, 0), new Vector3(2, 2, 3));
    tutorial.pod.AddComponent<ArrivalPod>();
    tutorial.spawnPoint = Child(go, "Wake-up spot").transform;
    tutorial.startAnchor = Child(go, "Tutorial start").transform;
    (tutorial.primaryItem, tutorial.secondaryItem) = (Rack(go, "Pistol", -2), Rack(go, "Machete", -3.5f));
    tutorial.animatorsTurnedOn = new[] { Sign(go, "Tutorial sign") };
    tutorial.completionSound = MenuScene.Emitter(go, "Tutorial done", 1);

    var yard = Child(go, "Quarantine yard", new Vector3(-10, 0, 20));
    var zone = yard.AddComponent<QuarantineZone>();
    var volume = Child<BoxVolume>(yard, "Yard volume", Vector3.up * 2);
    volume.size = new Vector3(10, 6, 10);
    zone.quarentinedVolumes = new Volume[] { volume };
    zone.quarentinedObjects = new[] { Prop(yard, "Infested crate", new Vector3(3, 0, 3), 30, "Crate Splinters").gameObject };
    tutorial.enemies = Mutants(yard, new Vector3(-2, 0, 0), new Vector3(2, 0, 0));
    zone.animatorsTurnedOn = new[] { Sign(yard, "Gate open") };
    zone.animatorsTurnedOff = new[] { Sign(yard, "Gate closed") };
    zone.completionAnimation = yard.AddComponent<Animation>();
    zone.completionAnimation.playAutomatically = false;
    zone.completionAnimation.clip = new AnimationClip { name = "Gate opens", length = 1 };

    var garden = Child(go, "Garden", new Vector3(12, 0, 5));
    var plant = garden.AddComponent<TutorialPlantDestruction>();
    plant.plant = Box(garden, "Plant", Vector3.zero, new Vector3(1, 2, 1)).AddComponent<Destructible>();
    plant.plant.health = plant.plant.gameObject.AddComponent<HealthContainer>();
    plant.plant.health.value = plant.plant.health.max = 30;
    plant.plant.gameObject.layer = PropLayer;
    plant.target = plant.plant.gameObject.AddComponent<Target>();
    plant.target.destructible = plant.plant;
    plant.plantAnimation = plant.plant.gameObject.AddComponent<Animation>();
    plant.plantAnimation.clip = new AnimationClip { name = "Sway", length = 1, wrapMode = WrapMode.Loop };
    plant.damageReactionSpeed = AnimationCurve.Linear(0, 4, 1, 1);
    plant.animatorsTurnedOn = new[] { Sign(garden, "Plant sign") };

    var lab = Child(go, "Forcefield lab", new Vector3(10, 0, 20));
    var fields = lab.AddComponent<TutorialForcefields>();
    fields.forcefields = new[] { -3f, 3f }.Select(x => {
      var forcefield = Box(lab, "Forcefield " + (x < 0 ? "west" : "east"), new Vector3(x, 0, 0), new Vector3(6, 3, 0.5f)).AddComponent<Animator>();
      forcefield.runtimeAnimatorController = Forcefield;
      KeepOff(forcefield.gameObject, new Vector3(6, 3, 2.5f));
      forcefield.gameObject.AddComponent<ForcefieldPose>().fields = forcefield.GetComponents<Collider>();
      return forcefield;
    }).ToArray();
    // The cells behind the fields: walled at their sides and back, so that a mutant leaves only through a field that is off.
    foreach (float x in new[] { -6f, 0f, 6f }) KeepOff(Box(lab, "Cell wall", new Vector3(x, 0, 4), new Vector3(0.5f, 3, 8)), new Vector3(2.5f, 3, 8));
    KeepOff(Box(lab, "Cell back", new Vector3(0, 0, 8), new Vector3(12.5f, 3, 0.5f)), new Vector3(12.5f, 3, 2.5f));
    fields.sockets = Spots(lab, "Socket", new Vector3(0, 0, -4), new Vector3(4, 0, -4));
    fields.socketRange = 1.5f;
    fields.powerSourcePrefab = Weapon("Machete").pickupPrefab as ItemPickup;
    fields.enemyAnchor = Child(lab, "Behind the fields", Vector3.forward * 4).transform;
    fields.enemies = Mutants(lab, new Vector3(-3, 0, 4), new Vector3(3, 0, 4));
    fields.equipTurnedOn = new[] { Sign(lab, "Source taken") };
    fields.powerdownTurnedOff = new[] { Sign(lab, "Power on") };
  }).transform);

  /// <summary>The tutorial dialog (IngameDialogs.tutorialDialog): a movie of the controls with its sound; its return
  /// opens the objectives.</summary>
  public static DialogUI TutorialMovie(GameObject parent, DialogController controller) {
    var dialog = Ui.Node<MovieDialogUI>(parent, "Tutorial");
    dialog.dialogController = controller;
    Ui.Text(dialog.gameObject, "TutorialHeader", "Move, aim and shoot.");
    dialog.defaultButton = Ui.Button(dialog.gameObject, "TutorialReturn", dialog.Return);
    dialog.image = Ui.Node<UnityEngine.UI.RawImage>(dialog.gameObject, "TutorialMovie");
    dialog.gameObject.AddComponent<AudioSource>();
    dialog.movie = new MovieTexture { name = "Controls", duration = 20, audioClip = Clip("Controls", 20) };
    return dialog;
  }

  /// <summary>A weapon lying on its rack, as a pickup of the item.</summary>
  static ItemPickup Rack(GameObject parent, string weapon, float x) {
    var pickup = Child<ItemPickup>(parent, weapon + " rack", new Vector3(x, 0, 1));
    PickupTrigger(pickup);
    (pickup.prefab, pickup.popupName) = (Weapon(weapon), weapon);
    pickup.throwSpeed = pickup.throwHeight = 0f; // dropped later, it falls where it leaves the hand, as any item's pickup
    pickup.modelTransform = Child(pickup.gameObject, "Model").transform;
    SignWhenTaken(pickup, Child<Animator>(parent, weapon + " rack sign", new Vector3(x, 3, 1)));
    return pickup;
  }

  /// <summary>A deeper box around a wall or a field that keeps bodies a step off it, so that no muzzle reaches into it:
  /// a shot from there would start inside the wall, where nothing stops it.</summary>
  static void KeepOff(GameObject wall, Vector3 size) {
    var keepOff = wall.AddComponent<BoxCollider>();
    (keepOff.size, keepOff.center) = (size, Vector3.up * size.y / 2);
  }

  /// <summary>A forcefield: on or off as its Active flag says, its colliders with it (ForcefieldPose).</summary>
  static RuntimeAnimatorController Forcefield => Once("Forcefield", () => {
    var c = new RuntimeAnimatorController();
    c.AddParameter("Active", AnimatorControllerParameterType.Bool, 1);
    c.AddState("On", 0.5f, (0, "FieldOn")).loop = true;
    c.AddState("Off", 0.5f, (0, "FieldOff")).loop = true;
    c.AddTransition("On", "!Active", "Off");
    c.AddTransition("Off", "Active", "On");
    return c;
  });
}

/// <summary>
/// Stands in for the forcefield animation's curves (the Animator stand-in only keeps state): the On and Off states send
/// FieldOn and FieldOff as they start and loop, which switch the field's colliders, so that it blocks while Active is on.
/// </summary>
public class ForcefieldPose : MonoBehaviour {
  public Collider[] fields;
  void FieldOn() { foreach (Collider field in fields) field.enabled = true; }
  void FieldOff() { foreach (Collider field in fields) field.enabled = false; }
}

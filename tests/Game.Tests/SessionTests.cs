using System;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>[session]: the run from a new game to the route's end, the level start, the area generation, the spawning
/// and the world services, through the menu scene and the area scenes that host/ builds.</summary>
public class SessionTests : EngineTest {
  /// <summary>The menu's GameSession, then a new game as the main menu starts one: the PlaySession prefab spawned and,
  /// once it has started, the first area loaded (or another travelled to).</summary>
  static PlaySession Play(int area = 0, Action beforeLoad = null) {
    Scenes.Register();
    SceneManager.LoadScene("Menu");
    PlayerLoop.RunFrame();
    var session = Spawner.Spawn(Content.PlaySessionPrefab);
    PlayerLoop.RunFrame();
    beforeLoad?.Invoke();
    if (area == 0) session.LoadCurrentArea();
    else session.TravelToArea(area);
    PlayerLoop.RunFrames(3);
    return session;
  }

  static Persistency Persistency => GameSession.current.persistency;

  [Fact]
  public void ANewGameDrawsTheRunAndLoadsItsAreas() {
    var session = Play();
    Assert.Equal(new[] { 0 }, session.GetAreaRoute());
    Assert.Equal(0, session.GetSessionIndex());
    Assert.Equal(ResourceType.Undefined, session.GetAreaResource(0));
    Assert.NotEqual(session.GetAreaResource(1), session.GetAreaResource(2));
    Assert.Contains(session.GetAreaResource(2), GameSession.current.settings.areaResourceTypes);
    Assert.Equal(2, session.GetAreaGenericTypes(2).Length);
    Assert.Equal(3, Persistency.IterateEvents<EvolvedEvent>().Count());
    Assert.Equal("Area0", SceneManager.GetActiveScene().name);

    // The area completed, the user travels on: the next area loads through the in-game UI and takes the user along.
    var user = Level.current.users.Single();
    Level.current.OnCompletedLevel();
    session.TravelToArea(2);
    PlayerLoop.RunFrames(3);
    Assert.Equal("Area2", SceneManager.GetActiveScene().name);
    Assert.Equal(new[] { 0, 2 }, session.GetAreaRoute());
    Assert.Same(user, Level.current.users.Single());
    Assert.True(user.isActiveAndEnabled);
  }

  [Fact]
  public void TheLevelStartsWithItsUsersUiTerrainAndThePastRuns() {
    var pod = new GameObject("Pod").AddComponent<CrashPod>();
    pod.transform.position = new Vector3(5, 0, 7);
    Play(beforeLoad: () => {
      Persistency.PersistentPods.value = true;
      Persistency.OnPodCrashed(pod);
    });
    var level = Level.current;
    Assert.NotNull(IngameUI.current);
    Assert.Equal(0, level.users.Single().GetUserIndex());
    Assert.True(level.users[0].isActiveAndEnabled);
    Assert.Equal(new Vector3(5, 0, 7), Object.FindObjectOfType<DestructiblePod>().transform.position);
    Assert.NotNull(level.exteriorTerrain.GetHeightTexture());
    Assert.Single(level.exteriorTerrain.controllers, c => c.origin.x == AreaScenes.Node(3, 0).x); // the others: the buildings' entrances
    Assert.Contains(level.ExtractGenericPickup(), GameSession.current.settings.ammoPickups.Cast<Pickup>()
      .Concat(GameSession.current.settings.healthPickups).Concat(Content.Weapons.Concat<Item>(Content.Armors).Select(i => i.pickupPrefab)));
    Assert.All(level.GetEnemies(), e => Assert.True(e.drops.ammoDropChance == 0 || e.drops.ammoDropChance == 1));
  }

  [Fact]
  public void MutantsSharingADropChanceDropTheirShareOfIt() {
    AreaScenes.Seed = 19; // a first area of six mutants, each at the mutants' 0.5: three of them drop ammo, no more
    Play();
    Assert.Equal(6, Level.current.GetEnemies().Count);
    Assert.Equal(3, Level.current.GetEnemies().Count(e => e.drops.ammoDropChance == 1));
  }

  [Fact]
  public void AUserWhoFellInAnAreaLiesThereInTheNextRun() {
    var session = Play(1);
    string name = Persistency.LogUserDeath(Level.current.users[0]).characterName;
    session.RestartGame();
    PlayerLoop.RunFrames(3);
    Level.current.OnCompletedLevel();
    session.TravelToArea(1);
    PlayerLoop.RunFrames(3);
    Assert.Equal(name, Object.FindObjectOfType<CorpseBody>().nameText.text);
  }

  [Fact]
  public void ASeededGeneratorGivesTheSameLayoutTwice() {
    Play();
    var generator = Level.current.areaGenerator;
    generator.seeded = true;
    string Layout(int seed) {
      generator.seed = seed;
      generator.Generate();
      return string.Concat(generator.grid.nodes.Select(n => n.type.ToString()[0])) + generator.GetComponentsInChildren<Transform>().Length;
    }
    string first = Layout(7);
    Assert.Equal(first, Layout(7));
    Assert.NotEqual(first, Layout(8));
    Assert.Equal(AreaNode.NodeType.Blocked, generator.grid.GetNode(0, 0).type);

    // The path runs from the bottom middle to the top middle, each of its inner cells tiled by its connections.
    var path = generator.pathConnector.path;
    Assert.Equal(new[] { 3, 3 + (AreaScenes.Size - 1) * AreaScenes.Size }, new[] { path[0].index, path.Last().index });
    var tile = generator.populators.OfType<AreaPathPopulator>().Single().spawned.Single(t => t.position == generator.grid.GetNodePosition(path[1].index));
    Assert.StartsWith("Path tile " + generator.grid.GetConnectionType(path[1]), tile.name);
  }

  [Fact]
  public void APathThatCannotBeCarvedThrows() {
    Play();
    var generator = Level.current.areaGenerator;
    generator.pathConnector.maximumLength = AreaScenes.Size - 1;
    Assert.Throws<UnityException>(() => generator.Generate());
  }

  [Fact]
  public void SpawnersPlaceMutantsAndCratesOnTheirSpots() {
    var session = Play(1);
    var spawner = Level.current.areaGenerator.GetComponentInChildren<MutantSpawner>();
    Assert.Equal(spawner.GetSpawned().Count, Level.current.GetEnemies().Count);
    Assert.All(Level.current.GetEnemies(), m => Assert.Contains(m.transform.parent.GetComponent<SpawnerDistributor>(), spawner.distributors));
    // The resource cache's crates hold the area's resource; the crate yard's are generic.
    var crates = Object.FindObjectsOfType<CratePickup>();
    Assert.All(crates, c => Assert.Equal(c.resource ? session.GetAreaResource(1) : ResourceType.Undefined, c.resourceType));
    // Opened, a resource crate gives an item of the resource, drawn by the difficulty's level weights.
    var crate = crates.First(c => c.resource);
    crate.Use(Level.current.users[0]);
    Assert.Equal(session.GetAreaResource(1), crate.transform.parent.GetComponentInChildren<ItemPickup>().resourceType);
    // The props spawner put one or two pieces of scrap on its spots.
    Assert.InRange(Object.FindObjectsOfType<Transform>().Count(t => t.name is "Barrel" or "Tyre"), 1, 2);
  }

  [Fact]
  public void TheMutantCountFollowsThePathLength() {
    Play();
    var connector = Level.current.areaGenerator.pathConnector;
    var spawner = Level.current.areaGenerator.GetComponentInChildren<MutantSpawner>();
    int count = connector.path.Count;
    Assert.Equal(Mathf.RoundToInt(Mathf.Lerp(2, 8, (count - 7) / 8f)), spawner.GetSpawned().Count);
    // As long as the longest path allowed: the most mutants; as short as the shortest: the fewest.
    connector.maximumLength = count;
    spawner.UnspawnAll();
    Assert.Equal(8, spawner.SpawnAll().Count);
    connector.minimumLength = count;
    spawner.UnspawnAll();
    Assert.Equal(2, spawner.SpawnAll().Count);
  }

  [Fact]
  public void TheAreasNemesisTakesOverASpawnedMutant() {
    Play(1);
    var nemesis = Persistency.IterateEvents<EvolvedEvent>().Single(e => e.areaId == 1);
    var mutant = Level.current.GetEnemies().Single(e => e.IsNemesis());
    Assert.Equal(nemesis.mutantInfo.fullname, mutant.GetCharacterInfo().fullname);
  }

  [Fact]
  public void ASavedRunContinuesWhereItWasLeft() {
    var session = Play(2);
    session.IncreaseExperience(Level.current.users[0], 40);
    Level.current.users[0].destructible.health.value = 42;
    session.SaveSession();
    session.EndGame();
    PlayerLoop.RunFrames(3);
    Assert.Equal("Menu", SceneManager.GetActiveScene().name);

    // Continue: the main menu spawns a new session that loads the save, then its area.
    var resumed = Spawner.Spawn(Content.PlaySessionPrefab);
    resumed.LoadSession();
    PlayerLoop.RunFrame();
    resumed.LoadCurrentArea();
    PlayerLoop.RunFrames(3);
    Assert.Equal("Area2", SceneManager.GetActiveScene().name);
    Assert.Equal(new[] { 0, 2 }, resumed.GetAreaRoute());
    Assert.Equal((1, 40, 0), (resumed.progression.level, resumed.progression.experience, resumed.GetSessionIndex()));
    Assert.Equal(42, Level.current.users[0].destructible.health.value);
  }

  [Fact]
  public void TheExitCompletesTheAreaAndOpensTheMap() {
    Play();
    var user = Level.current.users[0];
    user.transform.position = Object.FindObjectOfType<AreaExit>().transform.position;
    PlayerLoop.RunFrames(5);
    Assert.True(IngameUI.current.dialogs.travelDialog.IsShowing());
    Assert.False(user.gameObject.activeSelf);
  }

  /// <summary>Only living users count at the exit: a user who died there opens no travel, the run being over.</summary>
  [Fact]
  public void ADeadUserInTheExitOpensNoTravel() {
    var session = Play();
    var user = Level.current.users[0];
    user.destructible.DealDamage(new DamageInfo(1000, 0, 0, user.transform.position, Vector3.forward, null, null));
    user.transform.position = Object.FindObjectOfType<AreaExit>().transform.position;
    PlayerLoop.RunFrames(5);
    Assert.True(session.IsGameOver());
    Assert.False(IngameUI.current.dialogs.travelDialog.IsShowing());
  }

  /// <summary>In the last area the exit wins the run, but only once the boss is dead; the win and the scores are kept.</summary>
  [Fact]
  public void TheLastAreasExitWinsOnceTheBossIsDead() {
    var session = Play(3);
    var user = Level.current.users[0];
    Vector3 exit = Object.FindObjectOfType<AreaExit>().transform.position;
    user.transform.position = exit;
    PlayerLoop.RunFrames(5);
    Assert.False(session.IsGameOver());
    var boss = Level.current.GetEnemies().Single(e => e.boss);
    boss.destructible.DealDamage(new DamageInfo(100000, 0, 0, boss.transform.position, Vector3.forward, user, null));
    user.transform.position = Vector3.zero;
    PlayerLoop.RunFrames(5);
    session.IncreaseExperience(user, 10);
    user.transform.position = exit;
    PlayerLoop.RunFrames(5);
    Assert.True(session.IsGameOver());
    Assert.True(IngameUI.current.dialogs.summaryDialog.IsShowing());
    Assert.Empty(session.users);
    Assert.Equal(1, Persistency.GetCharacterWins(user.characterClass));
    Assert.Equal((10, 10, 2), (Persistency.TotalPoints.value, Persistency.BestExperience.value, Persistency.BestAreasVisited.value));
  }

  [Fact]
  public void TheWorldServicesRunWithTheLevel() {
    Play();
    var level = Level.current;
    float time = level.world.timeCycle.time;
    PlayerLoop.RunFrames(30);
    Assert.Equal(time + 0.5f, level.world.timeCycle.time, 3);
    Assert.True(level.audioLoops.dayLoop.AudioSource().volume > 0.9f && level.audioLoops.nightLoop.AudioSource().volume < 0.1f);
    Assert.True(level.exteriorTerrain.IsAboveTerrain(Vector3.up) && !level.exteriorTerrain.IsAboveTerrain(Vector3.down));
    // The camera has caught up with the users' focus; a shake moves it off its rest.
    var camera = level.cameraControl;
    Assert.True(Vector3.Distance(camera.transform.position, camera.focus.transform.position) < 1);
    camera.multiShake.ApplyShake(1, 0.5f);
    PlayerLoop.RunFrame();
    Assert.NotEqual(Vector3.zero, camera.multiShake.transform.localPosition);
    // The pathing grid leads from the start to the gate.
    Pathfinding.Path found = null;
    new GameObject("Seeker").AddComponent<Pathfinding.Seeker>().StartPath(AreaScenes.Node(3, 0), AreaScenes.Node(3, 6), p => found = p);
    PlayerLoop.RunFrames(2);
    Assert.False(found.error);
  }

  [Fact]
  public void TheLastUsersDeathEndsTheRunThroughTheKillCam() {
    var session = Play();
    var camera = Level.current.cameraControl;
    Arrive();
    Level.current.OnUserDied(Level.current.users[0], Level.current.GetEnemies()[0]);
    Assert.True(session.IsGameOver() && camera.IsInCutscene());
    InputState.SetKey(KeyCode.Escape, true); // no pause in the kill cam, which would stop it for good
    PlayerLoop.RunFrame();
    InputState.SetKey(KeyCode.Escape, false);
    Assert.False(IngameUI.current.dialogs.controller.IsInDialog());
    PlayerLoop.RunFrames((int)((camera.inspectDelay + camera.stealingWindow) * 60) + 1);
    Assert.True(camera.DoesAllowEvolving());
    PlayerLoop.RunFrames((int)((camera.killCamDuration - camera.inspectDelay - camera.stealingWindow) * 60));
    Assert.True(IngameUI.current.dialogs.summaryDialog.IsShowing());
  }
}

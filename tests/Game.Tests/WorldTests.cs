/*
 * Drives the game as integration tests: Play taps the menu with simulated key, joystick and click
 * input, then runs frames until a level exists. Each fact moves bodies, kills targets or clicks
 * dialogs, runs a fixed number of frames, and checks the scene. The helpers keep no state of their
 * own. They act on Level.current and on the static InputState and Persistency values, so Play must
 * run before any of them. The frame counts are the timing each assertion relies on.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>
/// The world: buildings and their doors, the world map's travel, the boss arena, the tutorial and its quarantine, the
/// terrain and the reachable area, through the area scenes host/ builds, reached as a user does: the menu's Start
/// (with a joystick for a second user), then the level the session loads.
/// </summary>
public class WorldTests : EngineTest {
  /// <summary>
  /// Waits up to 600 frames for Level.current to appear after Start, then runs 10 more frames so
  /// the first checks see a settled level.
  /// </summary>
  static Level Play(int users = 1) {
    Scenes.Register();
    Persistency.LocalUserCount.value = users;
    // A joystick is set only for two or more users, so the second user has a device while the
    // first keeps keyboard and mouse.
    if (users > 1) InputState.SetJoysticks(new[] { "Xbox 360 Controller" });
    SceneManager.LoadScene("Menu");
    PlayerLoop.RunFrames(5);
    // Escape is held for exactly one frame and then released, so it registers as a single press.
    InputState.SetKey(KeyCode.Escape, true);
    PlayerLoop.RunFrame();
    InputState.SetKey(KeyCode.Escape, false);
    // A false result from Click fails here, before any frames are spent waiting for a level.
    Assert.True(UIInteraction.Click(GameObject.Find("Start")));
    for (int i = 0; i < 600 && Level.current == null; i++) PlayerLoop.RunFrame();
    PlayerLoop.RunFrames(10);
    return Level.current;
  }

  /// <summary>Puts the user just outside (or inside) the trigger, on its forward side.</summary>
  static void Stand(UserPlayer user, DoorTrigger door, float ahead = 0.3f) {
    // The user is placed ahead along the door's forward axis and shifted sideways by user index.
    // Index 0 gets x offset -0.25 and index 1 gets +0.25, so two users stand 0.5 m apart. Zeroing
    // velocity keeps earlier motion from carrying the body past the trigger.
    user.body.position = door.transform.position + door.transform.forward * ahead + Vector3.right * (user.GetUserIndex() - 0.5f) * 0.5f;
    user.body.velocity = Vector3.zero;
  }

  /// <summary>
  /// Selects a building whose entrance jam state differs from open. With true it finds an unjammed
  /// building, with false a jammed one. First throws if none matches.
  /// </summary>
  static Building OpenBuilding(Level level, bool open = true) => Object.FindObjectsOfType<Building>()
    .First(b => b.GetComponentInChildren<Entrance>().doorway.IsJammed() != open);

  /// <summary>
  /// With interior false this returns the trigger outside the door, with true the exit inside.
  /// First throws if the building has neither.
  /// </summary>
  static DoorTrigger Door(Building building, bool interior) => building.doorTriggers.First(d => d.interior == interior);

  [Fact]
  public void AUserEntersABuildingThroughItsDoorAndLeavesThroughTheExit() {
    Level level = Play();
    UserPlayer user = level.users[0];
    Building building = OpenBuilding(level);
    Stand(user, Door(building, false));
    // Forty frames are given for the trigger to fire and the interior to load around the user.
    PlayerLoop.RunFrames(40);

    Assert.Same(building, level.buildingControl.GetOccupiedBuilding());
    Assert.True(building.room.interiorRoot.gameObject.activeInHierarchy);
    Assert.Equal(3, building.room.interiorRoot.GetComponentInChildren<Light>().intensity); // baked, tripled
    // Interiors sit at y = -100. Precision 1 compares to one decimal place.
    Assert.Equal(-100, user.transform.position.y, 1);
    Assert.True(level.world.insideObjects[0].activeSelf);
    // The first hiddenOnceVisited object is expected to be off once the building has been entered.
    Assert.False(building.GetComponentInChildren<Entrance>().doorway.hiddenOnceVisited[0].activeSelf); // visited
    Assert.False(level.world.outsideObjects[0].activeSelf);
    var decal = new GameObject("Decal").transform;
    // Anchor must reparent a fresh transform under the occupied building's interior root.
    level.buildingControl.Anchor(decal);
    Assert.Same(building.room.interiorRoot, decal.parent);

    // Standing on the interior trigger leaves the building: y returns to 0 and the interior root
    // goes inactive.
    Stand(user, Door(building, true));
    PlayerLoop.RunFrames(40);
    Assert.False(level.buildingControl.IsOccupyingBuilding());
    Assert.Equal(0, user.transform.position.y, 1);
    Assert.False(building.room.interiorRoot.gameObject.activeInHierarchy);
  }

  [Fact]
  public void AUserWalkingIntoABuildingStopsAtItsWall() {
    Level level = Play();
    UserPlayer user = level.users[0];
    // Single throws unless exactly one building lies east of x = 20 and south of z = -20.
    Building building = Object.FindObjectsOfType<Building>().Single(b => b.transform.position.x > 20 && b.transform.position.z < -20);
    InputState.SetKey(KeyCode.D, true); // with W: east, along the start's row to the building on the corner cell
    InputState.SetKey(KeyCode.W, true);
    PlayerLoop.RunFrames(600);
    // Expected stop is the building's x minus 4 for the wall face, minus 0.4 for the radius. A
    // building at x = 30 gives 25.6. 600 frames of walking must be enough to reach it.
    Assert.Equal(building.transform.position.x - 4 - 0.4f, user.transform.position.x, 2); // its walls' west face, less the user's radius
    // The user's z must stay at the start's z, so the walk goes straight east without sliding
    // along the wall.
    Assert.Equal(level.start.position.z, user.transform.position.z, 1);
  }

  [Fact]
  public void ADoorWaitsForEveryUserAndAJammedEntranceKeepsItsBuildingShut() {
    Level level = Play(2);
    UserPlayer first = level.users[0], second = level.users[1];
    Building building = OpenBuilding(level);
    DoorTrigger door = Door(building, false);
    Stand(first, door);
    // With only the first user inside the trigger, 20 frames pass without entry. The co-op waiting
    // warning shows only for the user at the door.
    PlayerLoop.RunFrames(20);
    Assert.False(level.buildingControl.IsOccupyingBuilding());
    Assert.True(IngameUI.current.GetWarningUI(first).coopWaitingUI.gameObject.activeSelf);
    Assert.False(IngameUI.current.GetWarningUI(second).coopWaitingUI.gameObject.activeSelf);

    Stand(second, door);
    // Once both users stand in the trigger, the building is entered within 40 frames and the
    // warning clears.
    PlayerLoop.RunFrames(40);
    Assert.Same(building, level.buildingControl.GetOccupiedBuilding());
    Assert.False(IngameUI.current.GetWarningUI(first).coopWaitingUI.gameObject.activeSelf);
    // Inside, the two users are expected to be 2 m apart, compared to one decimal.
    Assert.Equal(2, Vector3.Distance(first.transform.position, second.transform.position), 1);

    // Two doors open (the level's maxOpenEntrances), the third building's is jammed: rubble, a dark sign, the caved-in
    // end inside, and no door trigger.
    Building shut = OpenBuilding(level, false);
    // Passing true includes inactive children, since parts of a jammed entrance are switched off.
    Entrance entrance = shut.GetComponentInChildren<Entrance>(true);
    Assert.Equal(2, level.maxOpenEntrances);
    Assert.True(entrance.doorway.activeWhileJammed[0].activeSelf && entrance.signToggleOff.activeSelf);
    Assert.False(entrance.doorway.activeWhileOpen[0].activeSelf || entrance.signToggleOn.activeSelf);
    Assert.True(entrance.interiorJammed.gameObject.activeSelf && !entrance.interiorDefault.gameObject.activeSelf);
    // The jammed building's outside trigger is inactive, so no user can enter it.
    Assert.False(Door(shut, false).gameObject.activeSelf);
  }

  /// <summary>Leaves the level for an area as its exit and the travel dialog do, and returns from the loading dialog.</summary>
  static Level Travel(int area) {
    // The level is marked completed before the trip, as the area's exit does. The return button is
    // clicked after at most 30 frames, whether or not the dialog reports ready.
    Level.current.OnCompletedLevel();
    PlaySession.current.TravelToArea(area);
    for (int i = 0; i < 30 && !IngameUI.current.dialogs.loadingDialog.ready; i++) PlayerLoop.RunFrame();
    Assert.True(UIInteraction.Click(IngameUI.current.dialogs.loadingDialog.returnButton.gameObject));
    return Level.current;
  }

  [Fact]
  public void TheBossIntroducesItselfSendsWavesAndItsDeathOpensTheArena() {
    Play();
    // Area 3 holds the BossArea; the boss is the AIPlayer under its bossAnchor.
    Level level = Travel(3);
    BossArea arena = Object.FindObjectOfType<BossArea>();
    AIPlayer boss = arena.bossAnchor.GetComponentInChildren<AIPlayer>();
    UserPlayer user = level.users[0];
    // Enemies are counted before the fight so the wave check can measure the +2 against this
    // baseline.
    int enemies = level.GetEnemies().Count;
    user.body.position = boss.transform.position + Vector3.forward * 10; // away from the area's nemesis
    PlayerLoop.RunFrames(30);
    // Thirty frames after approaching, the intro cutscene holds the user still.
    Assert.False(user.canMove);
    Assert.True(level.cameraControl.IsInCutscene());
    // Within 200 more frames the boss has roared, control returns and the cutscene ends.
    PlayerLoop.RunFrames(200);
    Assert.True(user.canMove && level.cameraControl.bossIntro.HasBossRoared());
    Assert.False(level.cameraControl.IsInCutscene());

    PlayerLoop.RunFrames(120);
    // Within the next 120 frames the first wave has added exactly two enemies, ammo has spawned
    // and at least one pillar beam is active.
    Assert.Equal(enemies + 2, level.GetEnemies().Count);
    Assert.NotEmpty(arena.ammoSpawner.GetSpawned());
    Assert.Contains(arena.pillarNodes.Cast<PowerPillar>(), p => p.powerBall.beams[0].gameObject.activeSelf);

    // A single impact of 1e6 damage is expected to destroy the boss; five frames later the arena's
    // completion animation must be playing.
    boss.destructible.DealImpactDamage(boss.transform.position, Vector3.forward, new DamageProperties { impactDamage = 1e6f }, user, null);
    PlayerLoop.RunFrames(5);
    Assert.True(arena.completionAnimation.isPlaying);
  }

  [Fact]
  public void ANemesisRevealedNearbyIsIntroducedByTheCamera() {
    Play();
    Level level = Travel(1);
    // Single requires area 1 to hold exactly one nemesis among its enemies.
    AIPlayer nemesis = level.GetEnemies().Single(e => e.IsNemesis());
    nemesis.body.position = level.users[0].transform.position + Vector3.left * 3; // near the user at the start, not by the exit
    PlayerLoop.RunFrames(5);
    // Unlike the boss intro, this cutscene leaves the user free to move, and it ends within 120
    // frames.
    Assert.True(level.cameraControl.IsInCutscene() && level.users[0].canMove);
    PlayerLoop.RunFrames(120);
    Assert.False(level.cameraControl.IsInCutscene());
  }

  [Fact]
  public void TheLaunchersGrenadeHoldsWhereItLandsCountsDownAndBursts() {
    Level level = Play();
    UserPlayer user = level.users[0];
    // A copy of the Launcher content item is placed in the user's hands.
    user.equipment.PickupHeldItem(user.equipment.TryCopyItem(Content.Weapon("Launcher")), true);
    AIPlayer mutant = level.GetEnemies()[0];
    // The mutant is put 4 m along x and 3 m along z from the user, so the aim point is off-centre.
    mutant.body.position = user.transform.position + new Vector3(4, 0, 3);
    PlayerLoop.RunFrames(60); // the camera settles
    // The cursor is moved to the mutant's screen point once the camera has settled, so the shot
    // lands at it.
    InputState.MoveMouse(Camera.main.WorldToScreenPoint(mutant.body.position));
    PlayerLoop.RunFrames(20);
    // Mouse button 1 is held for two frames and released to throw. The grenade is looked up right
    // after, while it exists.
    InputState.SetMouseButton(1, true);
    PlayerLoop.RunFrames(2);
    InputState.SetMouseButton(1, false);
    TimedActivator grenade = Object.FindObjectOfType<TimedActivator>();
    PlayerLoop.RunFrames(40);
    // Forty frames later the grenade rests with zero velocity and the mutant is still at full
    // health. Eighty frames on, the burst has hurt it and the grenade is inactive.
    Assert.Equal(Vector3.zero, grenade.GetComponent<Rigidbody>().velocity);
    Assert.Equal(1, mutant.destructible.GetHealthRatio());
    PlayerLoop.RunFrames(80);
    Assert.True(mutant.destructible.GetHealthRatio() < 1);
    Assert.False(grenade.gameObject.activeInHierarchy);
  }

  /// <summary>
  /// Kills through the target's own Destructible with 1e6 impact damage credited to by. Unity's
  /// GetComponent returns null when the object has none, which throws here.
  /// </summary>
  static void Kill(Component target, UserPlayer by) => target.GetComponent<Destructible>().DealImpactDamage(target.transform.position,
    Vector3.forward, new DamageProperties { impactDamage = 1e6f }, by, null);

  /// <summary>
  /// A sign counts as on when its animator's State bool is true.
  /// </summary>
  static bool On(Animator sign) => sign.GetBool("State");

  [Fact]
  public void TheTutorialWakesTheUserInItsBuildingArmedAndEachPartCompletesWhenDone() {
    (Persistency.CompletedTutorial1.value, Persistency.CompletedTutorial2.value) = (true, false);
    // The error count is sampled before loading, so the check below proves the tutorial logged no
    // errors.
    int errors = Debug.errorCount;
    Level level = Play(); // a first game whose tutorial is half done: its first area is the tutorial's
    Assert.Equal(errors, Debug.errorCount); // the racks' weapons, taken in the quarantine's Start, start before they update
    UserPlayer user = level.users[0];
    var tutorial = Object.FindObjectOfType<TutorialQuarantine>();
    Assert.Same(tutorial.spawnBuilding, level.buildingControl.GetOccupiedBuilding());
    // Waking inside the spawn building puts the user at the interior height, compared to whole
    // units.
    Assert.Equal(-100, user.transform.position.y, 0);
    Assert.False(tutorial.primaryItem.gameObject.activeSelf || tutorial.secondaryItem.gameObject.activeSelf);
    Assert.Contains(user.equipment.IterateHeldItems(), i => i != null && i.name == "Machete");
    Assert.False(tutorial.pod.activeSelf);
    // The tutorial movie is expected to be showing with sound after 180 frames.
    PlayerLoop.RunFrames(180);
    var movie = (MovieDialogUI)IngameUI.current.dialogs.tutorialDialog;
    Assert.True(movie.IsShowing() && movie.movie.isPlaying && movie.GetComponent<AudioSource>().isPlaying);
    Assert.Same(movie.movie, movie.image.texture);
    Assert.True(UIInteraction.Click(GameObject.Find("TutorialReturn")));
    Assert.True(UIInteraction.Click(GameObject.Find("ObjectivesReturn"))); // the movie's return opened the objectives

    var plant = Object.FindObjectOfType<TutorialPlantDestruction>();
    // A bullet of the user's pistol, shot at the plant from 3 m.
    var shot = Object.Instantiate(((ProjectileAttack)((WeaponItem)Content.Weapon("Pistol")).weaponPrimary.attack).projectiles.prototype);
    // The bullet is credited to the user with 30 impact damage.
    shot.Initialize(user, user.equipment, null, true, new DamageProperties { impactDamage = 30 });
    var muzzle = new GameObject("Muzzle").transform;
    // The muzzle sits 3 m west of the plant and 1 m up. It fires at the plant's position plus 1 m
    // up, so the path runs level.
    muzzle.position = plant.plant.transform.position + new Vector3(-3, 1, 0);
    shot.FireAt(muzzle, plant.plant.transform.position + Vector3.up, 0);
    PlayerLoop.RunFrames(10);
    // Ten frames later the plant part is done and its first sign is on.
    Assert.True(On(plant.animatorsTurnedOn[0]));

    var fields = Object.FindObjectOfType<TutorialForcefields>();
    Assert.True(fields.forcefields.All(f => f.GetBool("Active")));
    // Single finds the one pickup within 0.1 m of the first socket. It must be kinematic and
    // parented to that socket.
    var source = Object.FindObjectsOfType<ItemPickup>().Single(p => Vector3.Distance(p.transform.position, fields.sockets[0].position) < 0.1f);
    Assert.True(source.body.isKinematic && source.transform.parent == fields.sockets[0]);
    // Killing every enemy of the forcefields completes the second tutorial part within two frames
    // and disables the component.
    foreach (var enemy in fields.enemies) Kill(enemy, user);
    PlayerLoop.RunFrames(2);
    Assert.True(Persistency.CompletedTutorial2.value);
    Assert.False(fields.enabled);
  }

  [Fact]
  public void AFirstGameStartsInTheTutorialsPodAndItsQuarantineHoldsWhileOneEnemyIsLeft() {
    // Only the second flag is cleared; the first keeps whatever value the persistency already
    // held.
    Persistency.CompletedTutorial2.value = false; // the first game: its first area is the tutorial's
    Level level = Play();
    Assert.Equal("Tutorial", SceneManager.GetActiveScene().name);
    var tutorial = Object.FindObjectOfType<TutorialQuarantine>();
    var zone = Object.FindObjectOfType<QuarantineZone>();
    Assert.True(tutorial.pod.activeSelf);
    // While the pod is active the user is inactive. Sixty frames later the pod is gone and the
    // user is active.
    Assert.False(level.users[0].gameObject.activeSelf);
    PlayerLoop.RunFrames(60); // the pod lands and opens
    Assert.False(tutorial.pod.activeSelf);
    Assert.True(level.users[0].gameObject.activeSelf);

    Kill(tutorial.enemies[0], level.users[0]);
    // The first enemy and the infested crate are killed, leaving one enemy.
    Kill(zone.quarentinedObjects[0].transform, level.users[0]); // the infested crate
    PlayerLoop.RunFrames(2);
    // With one enemy left, the zone and the tutorial both stay enabled and the zone's sign stays
    // off.
    Assert.True(zone.enabled && tutorial.enabled);
    Assert.False(On(zone.animatorsTurnedOn[0]));
    // Killing the last enemy ends the quarantine within two frames: both components disable, the
    // signs flip, the completion animation plays and the first tutorial is saved as completed.
    Kill(tutorial.enemies[1], level.users[0]);
    PlayerLoop.RunFrames(2);
    Assert.False(zone.enabled || tutorial.enabled);
    Assert.True(On(zone.animatorsTurnedOn[0]) && !On(zone.animatorsTurnedOff[0]) && On(tutorial.animatorsTurnedOn[0]));
    Assert.True(zone.completionAnimation.isPlaying);
    Assert.True(Persistency.CompletedTutorial1.value);
  }

  [Fact]
  public void TheMapsUserIconTravelsToAReachableAreaWhichLoadsWithTheUser() {
    Level level = Play();
    UserPlayer user = level.users[0];
    TravelDialogUI travel = IngameUI.current.dialogs.travelDialog;
    level.OnCompletedLevel(); // as the area's exit does
    travel.OpenDialog();
    PlayerLoop.RunFrame();
    AreaButton next = travel.map.buttons[1];
    Assert.True(next.reachableRoot.activeSelf);
    Assert.StartsWith("<i>Click to travel.</i>", next.tooltipText.text);
    Vector3 icon = travel.map.userIcon.transform.position;
    // Before the trip the user icon sits on button 0, the current area.
    Assert.Equal(travel.map.buttons[0].transform.position, icon);

    Assert.True(UIInteraction.Click(next.gameObject));
    PlayerLoop.RunFrame();
    Assert.Null(EventSystem.current); // no other area is clicked mid-trip
    // One frame after the click the icon has left its starting place.
    Assert.NotEqual(icon, travel.map.userIcon.transform.position);
    // The level loads within 300 frames. The route then records area 0 then area 1, the same user
    // object carries over, and time runs at normal speed.
    for (int i = 0; i < 300 && !IngameUI.current.dialogs.loadingDialog.ready; i++) PlayerLoop.RunFrame();
    Assert.True(UIInteraction.Click(IngameUI.current.dialogs.loadingDialog.returnButton.gameObject));
    Assert.Equal("Area1", SceneManager.GetActiveScene().name);
    Assert.Equal(new[] { 0, 1 }, PlaySession.current.progression.route);
    Assert.Same(user, Level.current.users[0]);
    Assert.Equal(1, Time.timeScale);
  }

  [Fact]
  public void AnAreaOutOfReachOnTheMapSaysSoAndTakesNoOne() {
    Play();
    TravelDialogUI travel = IngameUI.current.dialogs.travelDialog;
    travel.OpenDialog();
    AreaButton last = travel.map.buttons[3];
    // From the first area, only buttons 1 and 2 are reachable.
    Assert.Equal(new[] { false, true, true, false }, travel.map.buttons.Select(b => b.reachableRoot.activeSelf));
    Assert.StartsWith("<i>Unreachable.</i>", last.tooltipText.text);
    // No map path joins button 0 to button 3, so the click below starts no trip.
    Assert.False(travel.map.HasPath(travel.map.buttons[0], last));
    Assert.True(UIInteraction.Click(last.gameObject));
    PlayerLoop.RunFrames(60);
    // Sixty frames after the click, the dialog is still open, input is still enabled and the route
    // is unchanged.
    Assert.True(travel.IsShowing() && EventSystem.current.enabled);
    Assert.Equal(new[] { 0 }, PlaySession.current.progression.route);
  }

  [Fact]
  public void TheAimFindsTheGroundAndAUserOffTheAreaIsBroughtBackToTheOther() {
    Level level = Play(2);
    UserPlayer first = level.users[0], second = level.users[1];
    Camera camera = Camera.main;
    InputState.MoveMouse(new Vector2(700, 300));
    PlayerLoop.RunFrames(120); // the camera settles over the users
    Vector3 aim = first.terrainAim.target.position;
    // The aim target lies on the ground at y = 0. It projects back to the cursor within rounding
    // to whole pixels.
    Assert.Equal(0, aim.y, 3);
    Assert.Equal(0, Vector2.Distance(new Vector2(700, 300), camera.WorldToScreenPoint(aim)), 0);
    // A vertical segment from y = 5 to y = -5 at (3, 3) is checked for a hit at or under the
    // terrain curve, by at most 0.2.
    Vector3 hit = first.terrainAim.aim.EstimateTerrainIntersection(new Vector3(3, 5, 3), new Vector3(3, -5, 3));
    Assert.InRange(level.exteriorTerrain.CurveHeight(3, 3) - hit.y, 0, 0.2f);
    // The global shader floor is the terrain's y minus 0.5.
    Assert.Equal(level.exteriorTerrain.transform.position.y - 0.5f, Shader.GetGlobalFloat("_TerrainHeightMin"), 3);

    Building building = OpenBuilding(level);
    // Passing true includes the interior's inactive renderers; the first must use lightmap 1.
    Assert.Equal(1, building.room.interiorRoot.GetComponentInChildren<MeshRenderer>(true).lightmapIndex);
    Assert.True(Object.FindObjectOfType<TerrainBlocker>().blockers[0].activeSelf);
    var lamp = building.GetComponentInChildren<LineIntersection>();
    // The lamp's target starts on its reference point, within two decimals.
    Assert.Equal(0, Vector3.Distance(lamp.target.position, lamp.reference.position), 2);
    // Two frames after the first user moves 6.5 m along the building's local z, the lamp reports
    // an intersection.
    first.body.position = building.transform.TransformPoint(0, 0, 6.5f);
    PlayerLoop.RunFrames(2);
    Assert.True(lamp.IsIntersected());

    // x = 60 puts the second user outside the reachable volume.
    second.body.position = new Vector3(60, 0, 0);
    // Each reset takes the body to an active user drawn at random, which may be itself.
    for (int i = 0; i < 900 && !level.IsInReachableVolume(second.transform.position); i++) PlayerLoop.RunFrame();
    Assert.True(level.IsInReachableVolume(second.transform.position));
    // Once back in reach, the second user stands on the first user's x and z, compared in whole
    // units.
    Assert.Equal(0, Vector2.Distance(new Vector2(first.transform.position.x, first.transform.position.z), new Vector2(second.transform.position.x, second.transform.position.z)), 0);
  }
}

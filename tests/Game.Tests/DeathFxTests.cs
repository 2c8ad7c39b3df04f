/*
 * Drives corpses, gibs, decals, crashed pods, pooled effects, wall fading, the laser sight and the
 * damage overlay frame by frame through PlayerLoop. Nearly every test starts with Play, so calling
 * Play twice in one test stands for two runs in a row, and the second run reads back what
 * Persistency logged during the first. Tap, Shoot, Live and Played are the test's tools. Tap
 * presses a key, and Shoot acts like a projectile hitting a target. Live finds spawned copies by
 * prefab name, and Played checks which sounds are playing. Level, User and Persistency are looked
 * up again on each access, because every run replaces the Level.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>[death-fx]: corpses, gibs, decals, pods and the visual effects, in the area scenes host/ builds, reached
/// as the main menu reaches them: the menu's GameSession, then for each run a new PlaySession and an area.</summary>
public class DeathFxTests : EngineTest {
  /// <summary>A new run from the menu (the first time, the menu scene loads first; later, the run before ends back
  /// in the menu), in the given area.</summary>
  static PlaySession Play(int area = 0) {
    // Before the first run, the scenes must be registered and the menu loaded. After that, ending
    // the current run sends the game back to the menu.
    if (PlaySession.current == null) {
      Scenes.Register();
      SceneManager.LoadScene("Menu");
    } else PlaySession.current.EndGame();
    // These frames let the scene change take effect before a new PlaySession is spawned into it.
    PlayerLoop.RunFrames(3);
    var session = Spawner.Spawn(Content.PlaySessionPrefab);
    // One frame lets the new session start up before it is asked to load an area.
    PlayerLoop.RunFrame();
    // Area 0 means whatever area the progression currently points at. Any other index is travelled
    // to directly.
    if (area == 0) session.LoadCurrentArea();
    else session.TravelToArea(area);
    PlayerLoop.RunFrames(3);
    // GameObject.Find sees only active objects, so the loading screen's return control must be
    // showing by now. Clicking it lets the run begin.
    UIInteraction.Click(GameObject.Find("LoadingReturn"));
    return session;
  }

  /// <summary>
  /// Taken from the current GameSession on every access, so it always refers to the session live at
  /// that moment.
  /// </summary>
  static Persistency Persistency => GameSession.current.persistency;
  /// <summary>
  /// Looked up again each time because every Play builds a new Level with new users.
  /// </summary>
  static UserPlayer User => Level.current.users[0];

  /// <summary>
  /// The key is held for exactly one frame and released for one, so the game sees a single press
  /// and a single release.
  /// </summary>
  static void Tap(KeyCode key) {
    InputState.SetKey(key, true);
    PlayerLoop.RunFrame();
    InputState.SetKey(key, false);
    PlayerLoop.RunFrame();
  }

  /// <summary>What a projectile does to the target it strikes: pushes its bodies, then deals the damage.</summary>
  static void Shoot(Component struck, Vector3 direction, float damage, float force = 0) {
    // Force defaults to 0, in which case the push step moves nothing and only the damage counts.
    var damageProperties = new DamageProperties { impactDamage = damage, impactForce = force };
    // The Target can sit on an ancestor of the struck part, for example above a ragdoll's spine
    // bone.
    var destructible = struck.GetComponentInParent<Target>().destructible;
    destructible.ApplyImpactForce(struck.transform.position, direction, damageProperties);
    destructible.DealImpactDamage(struck.transform.position, direction, damageProperties, null, null);
  }

  /// <summary>
  /// Instantiate adds "(Clone)" to names, so this matches only spawned copies. FindObjectsOfType
  /// also skips inactive objects, such as pooled ones.
  /// </summary>
  static T[] Live<T>(string name) where T : Component => Object.FindObjectsOfType<T>().Where(c => c.name == name + "(Clone)").ToArray();

  static bool Played(string clip) => Object.FindObjectsOfType<AudioSource>().Any(s => s.isPlaying && s.clip.name.StartsWith(clip));

  [Fact]
  public void AFallenUsersBodyLiesWhereItFellInALaterRunAndIsSearchedForItsStashedItems() {
    Play(1);
    Tap(KeyCode.Tab); // the pistol and machete go to the back: the set the corpse keeps
    // One frame lets the new position register before the user is killed there with far more
    // damage than it has health.
    User.transform.position = new Vector3(2, 0, -8);
    PlayerLoop.RunFrame();
    User.destructible.DealDamage(new DamageInfo(1000, 0, 0, User.transform.position, Vector3.forward, null, null));
    // Single fails unless exactly one corpse was logged for this death.
    var fallen = Persistency.IterateEvents<CorpseEvent>().Single();

    Play(1);
    var corpse = Object.FindObjectOfType<CorpseBody>();
    Assert.Equal(fallen.characterName, corpse.nameText.text);
    // The corpse is placed from the event's position, recomputed against the new Level.
    Assert.Equal(fallen.ComputePosition(Level.current), corpse.transform.position);
    Assert.Same(Level.current.outsideRoot, corpse.transform.parent);
    // The user stands one metre from the corpse and waits two frames so the corpse is in reach
    // before Q searches it.
    User.transform.position = corpse.transform.position + Vector3.right;
    PlayerLoop.RunFrames(2);
    Tap(KeyCode.Q);

    // Only pickups within one metre of the corpse count. Their names are sorted so the spawn order
    // does not matter.
    Assert.Equal(new[] { "Machete Pickup", "Pistol Pickup" }, Object.FindObjectsOfType<ItemPickup>()
      .Where(p => Vector3.Distance(p.transform.position, corpse.transform.position) < 1).Select(p => p.name.Replace("(Clone)", "")).OrderBy(n => n));
    // Searching the corpse uses up its event, so it will not appear in later runs.
    Assert.Empty(Persistency.IterateEvents<CorpseEvent>());
  }

  [Fact]
  public void ACorpseShotIntoGibsHasItsEventRemoved() {
    Play(1);
    // A corpse is logged directly, without killing the user.
    Persistency.LogUserDeath(User);
    Play(1);
    var corpse = Object.FindObjectOfType<CorpseBody>();
    // The first 30-point hit leaves the corpse standing with its Target. The second one bursts it.
    Shoot(corpse.ragdoll.spine, Vector3.forward, 30);
    Assert.NotNull(corpse.GetComponent<Target>());
    Shoot(corpse.ragdoll.spine, Vector3.forward, 30);
    // Unity destroys objects at the end of a frame, so one frame must pass before checking.
    PlayerLoop.RunFrame();

    // Unity's == reports a destroyed object as null, yet the C# reference still works, so its gib
    // manager can still be read on the next line.
    Assert.True(corpse == null);
    // Destroying a parent destroys its children, so gibs that are still active in the hierarchy
    // must have been set free from the corpse.
    Assert.All(corpse.gibManager.gibParts, gib => Assert.True(gib.gameObject.activeInHierarchy));
    Assert.Empty(Persistency.IterateEvents<CorpseEvent>());
  }

  [Fact]
  public void GibPartsFlyTakeCollisionDamageAndBleedAndADeadMutantLeavesBlood() {
    Play(1);
    Persistency.LogUserDeath(User);
    Play(1);
    var corpse = Object.FindObjectOfType<CorpseBody>();
    var gibs = corpse.gibManager.gibParts;
    // The user stands two metres ahead along the shot, in the flying parts' path.
    User.transform.position = corpse.transform.position + Vector3.forward * 2;
    Shoot(corpse.ragdoll.spine, Vector3.forward, 60, 375); // 25 m/s for each of the three bodies of mass 5
    // The burst effect appears in the same step as the shot, with no frame run in between.
    Assert.Single(Live<Effect>("Gore Burst"));
    Assert.All(gibs, gib => Assert.Equal(25, gib.body.velocity.z, 3));

    // Each part strikes the user at 25 m/s: (25 - 5) * 2 damage, halved on a corpse, takes its 20 health.
    PlayerLoop.RunFrames(20);
    // Every part has used up its health on the user and been destroyed.
    Assert.All(gibs, gib => Assert.True(gib == null));
    // At least four bursts are expected: the first one plus one for each of the three parts.
    Assert.True(Live<Effect>("Gore Burst").Length >= 4);
    Assert.True(Played("Gib Hit") && Played("Gib Burst"));
    // Each blood decal is identified by its pitch, rounded to whole degrees.
    var blood = Live<Decal>("Blood Decal").Select(d => Mathf.Round(d.transform.eulerAngles.x)).ToArray();
    Assert.True(blood.Count(x => x == 30) >= 3 && blood.Count(x => x == 50) == 3); // sprayed along the hits; under each part

    // The mutants the area generated are still present, because Play does not remove them.
    var mutant = Level.current.GetEnemies().First();
    var death = mutant.GetCharacterBody().GetComponentInChildren<DeathEffect>().transform;
    mutant.destructible.DealDamage(new DamageInfo(1000, 0, 0, mutant.transform.position, Vector3.forward, null, null));
    // The splat must be active and placed exactly at the body's DeathEffect.
    Assert.Contains(Live<Effect>("Blood Splat"), e => e.gameObject.activeSelf && e.transform.position == death.position);
    Assert.True(Played("Body Fall"));
  }

  [Fact]
  public void DecalsLandOnTheGroundOrAreSprayedAlongAHit() {
    Play();
    var manager = Level.current.decalManager;
    // Ground decals are spawned through a static method, while sprays go through the Level's
    // manager.
    DecalManager.SpawnDecalOnGround(Content.Blood, new Vector3(5, 0, 5));
    // The final assertion expects this spray at x 3 and z 0, at the user's height rather than the
    // 1 given in the origin or the direction.
    manager.SprayDecalInDirection(User.transform, Content.Blood, new Vector3(0, 1, 0), new Vector3(1, 1, 0), 3);
    // Five frames allow time for both decals to be rendered.
    PlayerLoop.RunFrames(5);

    var decals = Live<Decal>("Blood Decal");
    Assert.All(decals, d => Assert.True(d.enabled));
    Assert.All(decals, d => Assert.Same(Level.current.outsideRoot, d.transform.parent));
    var ground = decals.Single(d => d.transform.position == new Vector3(5, 0, 5));
    // Mesh vertices are turned into world points to check where the decal actually lies.
    var covered = ground.GetComponent<MeshFilter>().sharedMesh.vertices.Select(ground.transform.TransformPoint).ToArray();
    Assert.NotEmpty(covered);
    Assert.All(covered, v => Assert.InRange(v.y, 0, 0.02f)); // lifted off the ground a little
    // The decal covers no point more than three metres from its centre.
    Assert.All(covered, v => Assert.InRange(Vector3.Distance(v, ground.transform.position), 0, 3));
    var sprayed = decals.Single(d => d != ground);
    Assert.Equal(new Vector3(3, User.transform.position.y, 0), sprayed.transform.position);
  }

  [Fact]
  public void OneDecalIsRenderedEachIntervalAndTheRestWait() {
    Play();
    // All three are queued in the same frame, so they must take turns to render.
    for (int i = 0; i < 3; i++) DecalManager.SpawnDecalOnGround(Content.Blood, new Vector3(i, 0, 0));
    var decals = Live<Decal>("Blood Decal");
    // Enabled means rendered.
    int Rendered() => decals.Count(d => d.enabled);
    PlayerLoop.RunFrame();
    Assert.Equal(1, Rendered());
    PlayerLoop.RunFrames(2); // 0.05 s between renders; a frame is 1/60 s
    Assert.Equal(1, Rendered());
    // After 4 frames, 4/60 ≈ 0.067 s has passed, beyond 0.05 s, so the second decal is rendered.
    PlayerLoop.RunFrames(2);
    Assert.Equal(2, Rendered());
    // After 8 frames, 0.133 s has passed, beyond 0.1 s, so the third decal is rendered too.
    PlayerLoop.RunFrames(4);
    Assert.Equal(3, Rendered());

    // A burst waits no longer than the schedule allows; the decals past it are dropped and destroyed.
    PlayerLoop.RunFrames(60);
    // Ten decals arrive in one frame. Six of them stay, joining the three from earlier, and the
    // other four are gone within that frame.
    for (int i = 0; i < 10; i++) DecalManager.SpawnDecalOnGround(Content.Blood, new Vector3(i, 0, 2));
    PlayerLoop.RunFrame();
    Assert.Equal(3 + 6, Live<Decal>("Blood Decal").Length);
  }

  [Fact]
  public void ACrashedPodComesBackInLaterRunsRustingWithAgeUntilItIsShotApart() {
    Play();
    // Each run's crash landing is logged as a PodEvent at the pod's position.
    var crash = Object.FindObjectOfType<CrashPod>().transform.position;
    Assert.Equal(crash, Persistency.IterateEvents<PodEvent>().Single().position);
    Play();
    Play(); // the first pod is two runs old, the second one run
    // There is one destructible pod for each logged event, and each stands where its pod crashed.
    var pods = Object.FindObjectsOfType<DestructiblePod>();
    Assert.Equal(2, pods.Length);
    Assert.All(pods, pod => Assert.Equal(crash, pod.transform.position));
    // The older pod is built from the Old Pod prefab.
    var old = pods.Single(pod => pod.name == "Old Pod(Clone)");
    Assert.Equal("Rust", old.model.models[0].GetComponent<MeshRenderer>().sharedMaterial.name);
    var paint = pods.Single(pod => pod != old).model.models[0].GetComponent<MeshRenderer>().sharedMaterial;
    Assert.Equal("Pod Paint", paint.name);
    var slots = new GameObject("Two slots").AddComponent<MeshRenderer>(); // its second slot empty
    slots.sharedMaterials = new[] { paint, null };
    // The swap replaces Pod Paint with Rust in the first slot and passes over the null second
    // slot.
    old.GetComponent<MaterialReplacer>().swapSetup.SwapMaterials(slots);
    Assert.Equal("Rust", slots.sharedMaterials[0].name);

    // The first hit shows the middle one of the three models.
    Shoot(old, Vector3.forward, 30);
    Assert.Equal(new[] { false, true, false }, old.model.models.Select(m => m.activeSelf));
    Shoot(old, Vector3.forward, 30);
    PlayerLoop.RunFrame();
    Assert.True(old == null);
    // Destroying the oldest pod removes its event, leaving two.
    Assert.Equal(2, Persistency.IterateEvents<PodEvent>().Count()); // the second run's and this run's
    Assert.Single(Live<Effect>("Pod Explosion"));
    Assert.Single(Live<Decal>("Scorch Decal"));
    Assert.True(Played("Pod Burst"));
  }

  [Fact]
  public void APodLogAtItsCapTakesNoMoreCrashesAndOneAboveIsTrimmedToTheOldest() {
    Play();
    var pod = Object.FindObjectOfType<CrashPod>();
    // This run's crash is already logged, so one more crash brings the log to its cap of 2.
    Persistency.maxPods = 2;
    Persistency.OnPodCrashed(pod);
    var kept = Persistency.IterateEvents<PodEvent>().Select(e => e.eventId).ToArray();
    // A crash at the cap changes nothing.
    Persistency.OnPodCrashed(pod);
    Assert.Equal(kept, Persistency.IterateEvents<PodEvent>().Select(e => e.eventId));
    Persistency.maxPods = 1;
    // With the cap lowered to 1, the next crash trims the log down to the oldest event only.
    Persistency.OnPodCrashed(pod);
    Assert.Equal(kept.Take(1), Persistency.IterateEvents<PodEvent>().Select(e => e.eventId));
  }

  [Fact]
  public void EffectsGoBackToTheAreasPoolWhenSpentAndAreFiredAgain() {
    Play();
    // A pool created here, outside the area, with the splat prefab as the thing it copies.
    var pool = new EffectPool { prototype = Content.Splat("Blood Splat") };
    var splat = pool.TryFireAndCleanup(Level.current.temporaryRoot, Vector3.one);
    Assert.Same(Level.current.temporaryRoot, splat.transform.parent);
    PlayerLoop.RunFrames(60); // particles of half a second after a fifth of a second of emission
    Assert.False(splat.gameObject.activeSelf);
    // Once spent, the effect is deactivated and moved under the pool controller.
    Assert.Same(ObjectPoolController.current.transform, splat.transform.parent);
    // Firing again hands back the same instance instead of creating a new one.
    Assert.Same(splat, pool.TryFireAndCleanup(Level.current.temporaryRoot, Vector3.one));
  }

  [Fact]
  public void GibsRotAwayAndDecalsFadeInTime() {
    // Only the scene registry is set up, and the objects are created directly with no run or
    // Level.
    Scenes.Register();
    var gib = Object.Instantiate(Content.Corpse).gibManager.gibParts[0];
    var decal = Object.Instantiate(Content.Blood);
    // 20 s at 60 frames per second, plus two frames of margin. The gib has rotted away by then,
    // but the decal lasts longer.
    PlayerLoop.RunFrames(20 * 60 + 2);
    Assert.True(gib == null);
    Assert.False(decal == null);
    // Forty seconds later, the decal has faded and been destroyed.
    PlayerLoop.RunFrames(40 * 60);
    Assert.True(decal == null);
  }

  [Fact]
  public void AWallFadesWhileAUserStandsBehindItUnlessTheSettingIsOff() {
    Play();
    var wall = Object.FindObjectsOfType<ObstacleFader>().First();
    // The camera-to-wall vector, flattened, puts the user 1.8 m behind the wall as seen from the
    // camera.
    var away = wall.transform.position - Camera.main.transform.position;
    User.transform.position = wall.transform.position + new Vector3(away.x, 0, away.z).normalized * 1.8f;
    PlayerLoop.RunFrames(20);
    Assert.True(wall.fadingRoot.activeSelf);
    Assert.False(wall.opaqueRoot.activeSelf);
    // An alpha of 0 means the fading copy is fully see-through.
    Assert.Equal(0, wall.fadingRenderers[0].material.color.a);

    // Turning the setting off brings the opaque wall back even with the user still behind it.
    Persistency.ObstacleFade.value = false;
    PlayerLoop.RunFrames(20);
    Assert.True(wall.opaqueRoot.activeSelf);
  }

  [Fact]
  public void TheLasersSightDrawsALineToTheWallItPointsAtAndADotOnIt() {
    Play();
    var wall = Object.FindObjectsOfType<ObstacleFader>().First().transform.position;
    // The laser is placed 6 m along +x from the wall and 1 m up, pointing back at the wall.
    var laser = Spawner.Spawn(Content.Weapon("Laser"), wall + new Vector3(6, 1, 0), Quaternion.LookRotation(Vector3.left), null);
    PlayerLoop.RunFrame();
    var sight = laser.GetComponentInChildren<LineOfSight>();
    Assert.True(sight.dot.gameObject.activeSelf);
    // The hit point is checked to one decimal place, one unit on the laser's side of the wall's
    // centre.
    Assert.Equal(wall.x + 1, sight.dot.position.x, 1);
    // The line's far point, taken into world space, ends where the dot is.
    Assert.Equal(sight.dot.position.x, sight.line.transform.TransformPoint(sight.line.GetPosition(1)).x, 1);
    sight.maxDotDistance = 3; // the wall lies beyond the dot's reach but within the line's: the line still stops at it
    PlayerLoop.RunFrame();
    Assert.False(sight.dot.gameObject.activeSelf);
    Assert.Equal(wall.x + 1, sight.line.transform.TransformPoint(sight.line.GetPosition(1)).x, 1);
  }

  [Fact]
  public void AHitTintsTheScreenRedAndTheTintFades() {
    Play();
    var overlay = IngameUI.current.damageOverlay;
    User.destructible.DealDamage(new DamageInfo(40, 0, 0, User.transform.position, Vector3.forward, null, null));
    // Two frames let the overlay react to the hit.
    PlayerLoop.RunFrames(2);
    float tint = overlay.image.color.a;
    Assert.True(tint > 0.1f);
    // The tint is full red, and its alpha carries the strength.
    Assert.Equal(1, overlay.image.color.r);
    PlayerLoop.RunFrames(30);
    // Thirty frames later, the alpha has dropped below its first value.
    Assert.True(overlay.image.color.a < tint);
  }
}

/*
 * Tests the mutants' bodies, gear, senses, choices, voices and their evolution into nemeses, each
 * by loading an area and stepping PlayerLoop. LoadArea rebuilds the whole chain of objects a run
 * needs and stores the new level and first user. It then optionally clears the generated mutants
 * and seeds Random so rolls repeat. Mutant places test mutants relative to that user, optionally
 * armed through an added MutantGearSetup. Private AIBehaviour state and actions are read or
 * invoked through reflection, so renaming those fields breaks the tests. Rerun saves PlayerPrefs
 * and resets the loop to stand for a later run reading back the saved events.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>
/// The mutants (Content.Mutants) in an area loaded as the game loads it: the menu scene's GameSession, a PlaySession,
/// then the area's scene, whose Level generates the area, scans the pathing and has its MutantSpawner spawn mutants.
/// The tests take those away (unless they need them) and place their own mutants near the user in the start cell,
/// which the generator keeps clear.
/// </summary>
public class EnemiesTests : EngineTest {
  /// <summary>
  /// Replaced by every LoadArea or Rerun, so references taken before a rerun point into the old
  /// area.
  /// </summary>
  Level level;
  UserPlayer user;

  void LoadArea(int area, int users = 1, bool keepMutants = false) {
    Scenes.Register();
    SceneManager.LoadScene("Menu");
    PlayerLoop.RunFrame();
    // Set before the PlaySession and the area are created, so the run starts with that many local
    // users.
    Persistency.LocalUserCount.value = users;
    Spawner.Spawn(Content.PlaySessionPrefab);
    PlayerLoop.RunFrame();
    // The area index is set before the scene loads, so the Level generates that area.
    PlaySession.current.progression.currentAreaIndex = area;
    SceneManager.LoadScene(Content.Areas[area].sceneName);
    // After this frame, Level.current and its users exist.
    PlayerLoop.RunFrame();
    level = Level.current;
    user = level.users[0];
    // Until [session]'s area scene gives its Level the floating text of [hud] (IngameUIScene.FloatingText), whose
    // cursor text Level.OnUserDied hides.
    if (level.floatingText.cursorText == null) level.floatingText = IngameUIScene.FloatingText(level.gameObject);
    // ToArray copies the list first so destroying mutants does not change what is being looped
    // over. DestroyImmediate removes them before the test goes on.
    if (!keepMutants) foreach (AIPlayer ai in level.GetEnemies().ToArray()) Object.DestroyImmediate(ai.gameObject);
    Random.InitState(7); // the mutants' rolls repeat from here, whatever the generated area
  }

  /// <summary>A later run of the game, which reads back what this one saved, in the same area.</summary>
  void Rerun(int area) {
    // Flushing PlayerPrefs before the reset keeps the saved events for the next run.
    PlayerPrefs.Save();
    PlayerLoop.Reset();
    // The generated mutants are kept, because that is where a nemesis reappears.
    LoadArea(area, keepMutants: true);
  }

  /// <summary>A mutant of the size (0 small, 1 medium) at x, z from the user, holding the named weapon if a name is given
  /// (nothing for a name that no weapon has).</summary>
  AIPlayer Mutant(int size, float x, float z, string weapon = null) {
    // Placed at the user's height, offset only sideways by x and z.
    AIPlayer ai = Object.Instantiate(Content.Mutants[size], user.transform.position + new Vector3(x, 0, z), Quaternion.identity);
    if (weapon != null) {
      // The gear setup is added only when a weapon is named. An unknown name leaves primaryItem
      // null.
      ai.gearSetup = ai.gameObject.AddComponent<MutantGearSetup>();
      ai.gearSetup.primaryItem = Content.Weapons.FirstOrDefault(item => item.name == weapon);
    }
    return ai;
  }

  /// <summary>
  /// Returns the private state's enum name, such as "Attacking".
  /// </summary>
  static string State(AIPlayer ai) => typeof(AIBehaviour).GetField("currentState", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(ai.behaviour).ToString();

  /// <summary>
  /// The first emoticon showing, or null when none is.
  /// </summary>
  static GameObject Emoticon(AIPlayer ai) => ai.GetCharacterBody().emoticons.GetAllEmoticons().FirstOrDefault(e => e.activeSelf);

  /// <summary>
  /// Names of the clips playing right now, skipping sources that have no clip.
  /// </summary>
  static List<string> Heard() => Object.FindObjectsOfType<AudioSource>().Where(s => s.isPlaying && s.clip != null).Select(s => s.clip.name).ToList();

  /// <summary>
  /// Naming the user as attacker ties the hit to the user.
  /// </summary>
  DamageInfo Hit(float amount, float stun = 0, float electrify = 0) => new DamageInfo(amount, stun, electrify, Vector3.zero, Vector3.forward, user, null);

  [Fact]
  public void AMutantIsRegisteredSpawnsItsBodyIsHurtAndDiesLeavingDropsAndACorpse() {
    LoadArea(1, users: 2);
    // The mutant 55 units away has its body left kinematic, while the one 6 units away is
    // simulated.
    AIPlayer ai = Mutant(0, 0, 6), distant = Mutant(0, 0, 55);
    PlayerLoop.RunFrame();
    Assert.True(distant.body.isKinematic);
    Assert.False(ai.body.isKinematic);
    MutantBody body = ai.GetCharacterBody();
    Assert.Contains(ai, level.GetEnemies());
    // The body hangs under the mutant's bodyAnchor and shares its equipment.
    Assert.Same(ai.bodyAnchor, body.transform.parent);
    Assert.Same(body.equipment, ai.equipment);
    Assert.NotNull(ai.equipment.GetActiveSetup().GetItem(true));
    Assert.Equal(120, ai.destructible.GetHealthMax());

    ai.destructible.DealDamage(Hit(10, stun: 1));
    PlayerLoop.RunFrame();
    Assert.True(ai.IsStunned());
    Assert.Same(body.emoticons.emoticonStunned, Emoticon(ai));
    Assert.Contains("Mutant Damaged", Heard());

    // Chances of 1 make both drops certain.
    ai.drops.ammoDropChance = ai.drops.healthDropChance = 1;
    ((LegacySpawner)ai.drops.healthSpawner).occlusionCullLayers = 1; // a health drop over the Default layer is culled
    // Counted before the kill so the culled health drop shows up as no change.
    int healthPickups = Object.FindObjectsOfType<HealthPickup>().Length;
    HeldItem held = ai.equipment.GetActiveSetup().GetItem(true);
    // 500 points is well above the 120 health, so the mutant dies.
    ai.destructible.DealDamage(Hit(500));
    PlayerLoop.RunFrame();
    Assert.True(ai == null);
    Assert.DoesNotContain(ai, level.GetEnemies());
    Assert.Equal(1, PlaySession.current.statistics.enemyKills);
    // The ragdoll is freed to fall.
    Assert.False(body.ragdoll.bodies[0].isKinematic);
    Assert.Contains("Mutant Death", Heard());
    Assert.Single(Object.FindObjectsOfType<AmmoPickup>());
    Assert.Single(Object.FindObjectsOfType<ExperiencePickup>());
    Assert.Equal(healthPickups, Object.FindObjectsOfType<HealthPickup>().Length);
    Assert.True(held.transform.parent.GetComponent<ItemPickup>().isActiveAndEnabled); // its weapon lies in its pickup
  }

  [Fact]
  public void AMutantsGearFitsItsResourceAndItsArmorIsScaledByTheUsers() {
    LoadArea(2, users: 2);
    // Twelve mutants alternate between size 0 and 1, at x from −18 to 15 in steps of 3, each 40
    // units ahead.
    var mutants = Enumerable.Range(0, 12).Select(i => Mutant(i % 2, i * 3 - 18, 40)).ToList();
    PlayerLoop.RunFrame();
    ResourceType area = PlaySession.current.GetCurrentAreaResource();
    foreach (AIPlayer ai in mutants) {
      ArmorItem armor = ai.equipment.GetActiveArmor();
      // Gear group 1 takes the area's resource. The others take the resource of their weapon's
      // pickup.
      Assert.Equal(ai.gearGroupIndex == 1 ? area : ((ItemPickup)ai.equipment.GetActiveSetup().GetItem(true).pickupPrefab).resourceType, ai.GetResourceType());
      // Only bullet, shell and melee mutants wear armor, and it matches their resource. All others
      // wear none.
      Assert.Equal(armor?.pickupPrefab.resourceType, new[] { ResourceType.WeaponsBullet, ResourceType.WeaponsShell, ResourceType.WeaponsMelee }.Contains(ai.GetResourceType()) ? (ResourceType?)ai.GetResourceType() : null);
      // With two users, armor has 60 health.
      if (armor != null) Assert.Equal(60, armor.destructible.GetHealthMax());
    }
    Assert.Contains(mutants, ai => ai.equipment.GetActiveArmor() != null);
  }

  [Fact]
  public void AStunnedMutantKnockedAwaySlowsByItsDrag() {
    LoadArea(1);
    AIPlayer ai = Mutant(0, 0, 30);
    PlayerLoop.RunFrame();
    // Stunned for 5 s, so the mutant's own movement does not fight the push.
    ai.destructible.DealDamage(Hit(1, stun: 5));
    ai.body.velocity = new Vector3(5, 7, 0); // up and away: in the air 1.4 s, out of the ground's friction
    PlayerLoop.RunFrames(60);
    Assert.InRange(ai.body.velocity.x, 1.5f, 2.2f); // 5/e after a second
  }

  [Fact]
  public void ABossIntroducesItselfToTheUserAndRaisesItsForcefieldWhenHurtEnough() {
    LoadArea(3);
    // At 30 units, the boss is too far away for its introduction.
    AIPlayer boss = Object.Instantiate(Content.Boss, user.transform.position + new Vector3(0, 0, 30), Quaternion.identity);
    PlayerLoop.RunFrame();
    Assert.False(level.cameraControl.IsInCutscene());
    // At 10 units, the introduction starts a cutscene and the boss waits.
    boss.transform.position = user.transform.position + new Vector3(0, 0, 10);
    PlayerLoop.RunFrame();
    Assert.True(level.cameraControl.IsInCutscene());
    Assert.Equal("Awaiting", State(boss));
    Assert.Contains(IngameUI.current.nemesesUI.infoUis, info => info.GetNemesis() == boss);
    boss.destructible.DealDamage(Hit(boss.destructible.GetHealthMax() / 3)); // a fifth past what its armor takes
    Assert.True(boss.GetCharacterBody().overload.forcefield.forcefieldLoop.activeSelf);
  }

  [Fact]
  public void AMutantThatSeesTheUserRecognizesItAimsAndFires() {
    LoadArea(1);
    AIPlayer ai = Mutant(0, 0, 8, "Pistol");
    Emoticons emoticons = ai.GetCharacterBody().emoticons;
    var shown = new List<GameObject>();
    // Runs up to 240 frames, stopping at the first active projectile, and records each new
    // emoticon in the order it appears.
    for (int i = 0; i < 240 && !Object.FindObjectsOfType<Projectile>().Any(p => p.isActiveAndEnabled); i++) {
      PlayerLoop.RunFrame();
      if (Emoticon(ai) != null && !shown.Contains(Emoticon(ai))) shown.Add(Emoticon(ai));
    }
    // Exactly confused and then aiming, with nothing else in between.
    Assert.Equal(new[] { emoticons.emoticonConfused, emoticons.emoticonAiming }, shown);
    Assert.Equal("Attacking", State(ai));
  }

  [Fact]
  public void AMutantRethinksItsWeaponLeavingOutTheOneWhoseRangeMissesTheUser() {
    LoadArea(1);
    AIPlayer ai = Mutant(0, 0, 8, "Pistol");
    ai.gearSetup.secondaryItem = Content.Weapon("Machete");
    // The mutant starts with the pistol's primary use.
    ai.gearSetup.initialItemAction = AIBehaviour.ItemAction.PrimaryItemPrimaryUse;
    PlayerLoop.RunFrame();
    ((WeaponItem)ai.equipment.GetItem(0, true)).weaponPrimary.aiRangeAllowed = new Vector2(0, 2);
    string Action() => typeof(AIBehaviour).GetField("currentAction", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(ai.behaviour).ToString();
    var chosen = new List<string>(); // the actions in turn while the user is out of the pistol's range, till it comes near
    // The loop steps a frame on each pass and ends once the mutant is within 2 units or 900 frames
    // have passed.
    for (int i = 0; i < 900 && Vector3.Distance(ai.transform.position, user.transform.position) > 2; i++, PlayerLoop.RunFrame())
      if (chosen.LastOrDefault() != Action()) chosen.Add(Action());
    // The mutant switches from the pistol to the machete once and never switches back.
    Assert.Equal(new[] { "PrimaryItemPrimaryUse", "SecondaryItemPrimaryUse" }, chosen);
  }

  [Fact]
  public void AMutantChoosesItsWeaponByUsefulnessAndPriority() {
    LoadArea(1);
    AIPlayer ai = Mutant(0, 0, 50, "Zapper"); // out of sight: no range to weigh
    ai.gearSetup.secondaryItem = Content.Weapon("Rusty Pistol");
    PlayerLoop.RunFrame();
    var flags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
    int zapper = 0;
    for (int i = 0; i < 200; i++) {
      // The selection is invoked directly 200 times, with no frames in between.
      typeof(AIBehaviour).GetMethod("SelectItemAction", flags).Invoke(ai.behaviour, null);
      string action = typeof(AIBehaviour).GetField("currentAction", flags).GetValue(ai.behaviour).ToString();
      // An action starting with "Primary" uses the primary item, so GetItem receives true.
      if (ai.equipment.GetItem(0, action.StartsWith("Primary")).name == "Zapper") zapper++;
    }
    // Weights of 200 against 50 give 200/250 = 0.8, and 0.8 × 200 = 160 expected picks of the
    // Zapper.
    Assert.InRange(zapper, 145, 175); // 200 (level 1) against 50 (level 0, rusty), each at priority 1
  }

  [Fact]
  public void FaceToFaceTheUsersPistolWhipsAMutant() {
    LoadArea(1);
    // A point one unit ahead of the user's melee source, taken relative to the user.
    Vector3 front = user.meleeAttackSource.position + user.meleeAttackSource.forward - user.transform.position;
    Mutant(0, front.x, front.z);
    PlayerLoop.RunFrames(2);
    // UseFallback returning true means the pistol struck in melee.
    Assert.True(((WeaponItem)user.equipment.GetItem(0, true)).UseFallback());
  }

  [Fact]
  public void AMutantScaredByAFallenNeighbourRunsToCoverHiddenFromTheUser() {
    LoadArea(1);
    foreach (AICover near in Object.FindObjectsOfType<AICover>()) near.enabled = false; // the area's walls' own, nearer
    AICover cover = Object.Instantiate(Content.CoverSpot, user.transform.position + new Vector3(0, 0, 12), Quaternion.Euler(0, 180, 0));
    AIPlayer victim = Mutant(0, -2, 7), scared = Mutant(0, 3, 11); // past the cover's wall, which stops a run through it
    // A scare chance of 1 makes the fear certain.
    scared.behaviour.scareChance = 1;
    PlayerLoop.RunFrame();
    // The scared mutant starts fleeing at once, with no frame in between.
    victim.destructible.DealDamage(Hit(500));
    Assert.True(scared.behaviour.IsFleeing());
    // Runs for up to 600 frames, or until the mutant stops fleeing.
    for (int i = 0; i < 600 && scared.behaviour.IsFleeing(); i++) PlayerLoop.RunFrame();
    Assert.Equal("Defending", State(scared));
    Assert.True(Vector3.Distance(scared.transform.position, cover.transform.position) < 1);
  }

  [Fact]
  public void AMutantTargetsTheNearestUserItCanSee() {
    LoadArea(1, users: 2);
    UserPlayer hidden = level.users[0], seen = level.users[1];
    // The two users stand 4 units apart on either side of the start.
    hidden.transform.position = level.start.position + new Vector3(-2, 0, 0);
    seen.transform.position = level.start.position + new Vector3(2, 0, 0);
    // Mutant offsets from users[0], so the hidden user is 5 away and the seen one √(4² + 5²) ≈
    // 6.4.
    AIPlayer ai = Mutant(0, 0, 5);
    var wall = new GameObject("Wall", typeof(BoxCollider)) { layer = 8 };
    // A box four units tall, halfway between the hidden user and the mutant.
    wall.transform.position = hidden.transform.position + new Vector3(0, 1, 2.5f);
    wall.transform.localScale = new Vector3(1, 4, 1);
    // Waits up to 30 frames for the mutant to pick a target.
    for (int i = 0; i < 30 && ai.scanning.GetTarget() == null; i++) PlayerLoop.RunFrame();
    Assert.Same(seen.damageTarget, ai.scanning.GetTarget());
  }

  [Fact]
  public void AMutantLeadsItsAimAtAMovingUser() {
    LoadArea(1);
    AIPlayer ai = Mutant(0, 0, 8, "Pistol");
    for (int i = 0; i < 60 && ai.scanning.GetTarget() == null; i++) PlayerLoop.RunFrame();
    for (int i = 0; i < 10; i++) {
      // The user moves 1 unit right over 10 frames, which is 6 units per second.
      user.transform.position += Vector3.right * 0.1f;
      PlayerLoop.RunFrame();
    }
    // The aim predicted one second ahead lies more than a unit right of the aim now.
    Assert.True((ai.equipment.PredictAimPosition(1) - ai.equipment.PredictAimPosition(0)).x > 1);
  }

  [Fact]
  public void AMutantCriesWhenSilentIsCutOffByPainAndMoansWhileElectrified() {
    LoadArea(1);
    AIPlayer ai = Mutant(0, 0, 30);
    PlayerLoop.RunFrame();
    ai.voice.TryEmitIdle();
    // The explore line is not heard while the idle line plays.
    ai.voice.TryEmitExplore();
    Assert.Contains("Mutant Idle", Heard());
    Assert.DoesNotContain("Mutant Explore", Heard());
    // A hit's pain sound cuts off the idle line.
    ai.destructible.DealDamage(Hit(1));
    Assert.Contains("Mutant Damaged", Heard());
    Assert.DoesNotContain("Mutant Idle", Heard());
    ai.destructible.DealDamage(Hit(1, electrify: 1));
    PlayerLoop.RunFrame();
    Assert.Contains(Heard(), clip => clip.StartsWith("Pain Loop"));
    // After 90 frames, or 1.5 s, the moaning has stopped.
    PlayerLoop.RunFrames(90);
    Assert.DoesNotContain(Heard(), clip => clip.StartsWith("Pain Loop"));
  }

  [Fact]
  public void AMutantThatKillsTheUserEvolvesAndComesBackAsANemesis() {
    LoadArea(1);
    Arrive();
    AIPlayer killer = Mutant(0, 0, 2, "Bare hands");
    PlayerLoop.RunFrame();
    string name = killer.GetCharacterInfo().fullname;
    // The prefabs of everything the user holds, recorded before death.
    var userItems = user.equipment.GetItemSockets().Select(socket => socket.GetItem()).Where(item => item != null).Select(item => item.pickupPrefab.prefab).ToList();
    user.destructible.DealDamage(new DamageInfo(10000, 0, 0, user.transform.position, Vector3.forward, killer, null));
    // 900 frames, or 15 s, for the killer to start evolving.
    PlayerLoop.RunFrames(900);
    Assert.Equal("Evolving", State(killer));
    Assert.True(killer.bodyAnchor.localScale.x > 1.1f); // it grows
    EvolvedEvent evolved = GameSession.current.persistency.GetNemesis(1);
    Assert.Equal(name, evolved.mutantInfo.fullname);
    // The evolved mutant carries one of the user's items.
    Assert.Contains(evolved.heldItem1, userItems);

    Rerun(1);
    // Exactly one nemesis, bearing the killer's name, appears in the new run.
    AIPlayer nemesis = Assert.Single(level.GetEnemies(), ai => ai.IsNemesis());
    Assert.Equal(name, nemesis.nameText.text);
    Assert.True(nemesis.mapMarkerNemesis.activeInHierarchy);
    Assert.Equal(evolved.heldItem1.name, nemesis.equipment.GetActiveSetup().GetItem(true).name);
    // Unspawning removes the nemesis together with every other mutant.
    Object.FindObjectOfType<MutantSpawner>().UnspawnAll(); // as a new generation of the area
    Assert.Empty(level.GetEnemies());
  }

  [Fact]
  public void AnAlertReachesOnlyTheMutantsInRangeAndANoiseIsInvestigated() {
    LoadArea(1);
    // The near mutant is 6 units to one side of the alarmed one, and the far mutant 14 units to
    // the other side.
    AIPlayer alarmed = Mutant(0, 0, 25), near = Mutant(0, 6, 25), far = Mutant(0, -14, 25);
    PlayerLoop.RunFrame();
    // Being hit alerts only the neighbours in range.
    alarmed.destructible.DealDamage(Hit(1));
    Assert.Equal("Recognizing", State(near));
    Assert.False(far.behaviour.IsAlert());

    Vector3 noise = far.transform.position + new Vector3(0, 0, 10);
    // The noise is 10 units beyond the far mutant and makes it investigate there.
    level.NoiseEmitted(noise, 1);
    Assert.Equal("Recognizing", State(far));
    Assert.Equal(noise, far.cursor.position);
  }

  [Fact]
  public void AChasingMutantThatFindsNoPathWithdraws() {
    LoadArea(1);
    // The pathing is rescanned around the world origin before the chase begins.
    level.pathing.center = Vector3.zero;
    level.pathing.Scan();
    AIPlayer ai = Mutant(0, 0, 8, "Machete");
    for (int i = 0; i < 120 && State(ai) != "Chasing"; i++) PlayerLoop.RunFrame();
    // Twenty more frames pass after the chase starts.
    PlayerLoop.RunFrames(20);
    Assert.Equal("Withdrawing", State(ai));
  }

  [Fact]
  public void ANemesisTakesOneMutantAndOnceKilledDoesNotComeBack() {
    LoadArea(1);
    AIPlayer killer = Mutant(0, 0, 20);
    PlayerLoop.RunFrame();
    killer.GetCharacterBody().PrepareToPickupUserItems(user);
    // The evolution is logged directly, without killing the user.
    GameSession.current.persistency.LogMutantEvolving(killer);
    string name = killer.GetCharacterInfo().fullname;
    Rerun(1);
    AIPlayer nemesis = Assert.Single(level.GetEnemies(), ai => ai.IsNemesis());
    Assert.Equal(name, nemesis.nameText.text);
    // The nemesis stands among ordinary mutants, not alone.
    Assert.True(level.GetEnemies().Count > 1);
    // Once killed, the nemesis is not brought back in the next run.
    nemesis.destructible.DealDamage(Hit(10000));
    Rerun(1);
    Assert.DoesNotContain(level.GetEnemies(), ai => ai.IsNemesis() && ai.nameText.text == name);
  }
}

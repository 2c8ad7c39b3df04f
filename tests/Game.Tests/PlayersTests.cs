/*
 * Tests the user character in two ways: started through the real menu into an area, or placed in a
 * stage built in code. Stage(int) loads Menu for one frame so the game session exists, sets
 * LocalUserCount, then loads "Players Stage". That scene's loader builds the session, UI, level,
 * camera, ground and reachable volume, adding the level and UI pieces to inactive objects. Each
 * user is then initialized with its index and its armor expired, so hits reach health unreduced.
 * Hit builds a DamageInfo from a source of a given team, created inactive. Played checks whether
 * any AudioSource holds a sound's first clip, and InState checks an animator layer's current
 * state.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>
/// The user's character from the host's prefab (Content.UserPrefab): started from the menu into the host's area, and,
/// for the rules, in a plain stage after the menu, set up as Level sets up its users.
/// </summary>
public class PlayersTests : EngineTest {
  /// <summary>
  /// Set by Stage to the first user, or read from the level in the menu test.
  /// </summary>
  UserPlayer user;

  /// <summary>
  /// The key is released without running another frame, so the frames the caller runs next see it
  /// up, unlike MenusTests.Tap.
  /// </summary>
  void Press(KeyCode key) {
    InputState.SetKey(key, true);
    PlayerLoop.RunFrame();
    InputState.SetKey(key, false);
  }

  [Fact]
  public void TheMenusStartGivesTheLevelTheChosenCharacterWhoWalksFacesTheCursorFiresAndDies() {
    Scenes.Register();
    SceneManager.LoadScene("Menu");
    // The menu gets 30 frames, Return skips the intro, and 5 frames later Start is clicked; 70
    // frames carry the game into the area.
    PlayerLoop.RunFrames(30);
    Press(KeyCode.Return);
    PlayerLoop.RunFrames(5);
    Assert.True(UIInteraction.Click(GameObject.Find("Start")));
    PlayerLoop.RunFrames(70);
    user = Level.current.users.Single();
    Assert.True(user.isActiveAndEnabled);
    Assert.Equal("Scavenger #1", user.GetCharacterInfo().fullname);
    Assert.Equal("Pistol", user.equipment.GetItem(0, true).name);
    Assert.True(user.feet.IsOnSand(), "the start lies in sand");

    Vector3 start = user.transform.position;
    // With the mouse at the right edge, W is held for 30 frames. The user must cover more than 1.5
    // units at a Speed of 1, and face the cursor within 1 degree on the flat plane, since y is
    // dropped from the direction.
    InputState.MoveMouse(new Vector2(Screen.width, Screen.height / 2f));
    InputState.SetKey(KeyCode.W, true);
    PlayerLoop.RunFrames(30);
    Assert.True(Vector3.Distance(start, user.transform.position) > 1.5f, "walked from " + start + " to " + user.transform.position);
    Assert.Equal(1, user.animator.GetFloat("Speed"), 2);
    var toCursor = user.cursor.position - user.transform.position;
    Assert.True(Vector3.Angle(user.bodyFacing.transform.forward, new Vector3(toCursor.x, 0, toCursor.z)) < 1); // the turn keeps its pace to the end

    // Holding the left button for 10 frames must draw the pistol's first ammo container below its
    // maximum.
    var ammo = ((WeaponItem)user.equipment.GetItem(0, true)).ammoContainers[0];
    InputState.SetMouseButton(0, true);
    PlayerLoop.RunFrames(10);
    Assert.True(ammo.GetCount() < ammo.ammoMax, "fired the pistol");

    // The last user's death ends the game: the level turns the killer's kill cam on the body.
    user.DisplayFloatingText("Ouch");
    // The 1000 damage comes from the level's first enemy. Since this is the only user, the game
    // ends at once and the camera enters its cutscene.
    user.destructible.DealDamage(new DamageInfo(1000, 0, 0, user.transform.position, Vector3.left, Level.current.GetEnemies()[0], null));
    Assert.True(PlaySession.current.IsGameOver() && !user.enabled);
    Assert.False(user.terrainAim.gameObject.activeSelf);
    Assert.True(Level.current.cameraControl.IsInCutscene());
    // A part of its own (a ragdoll bone with its own kinematic Rigidbody) lies just above its feet: it stands on none.
    var bone = new GameObject("Spine", typeof(SphereCollider), typeof(Rigidbody));
    bone.GetComponent<Rigidbody>().isKinematic = true;
    bone.GetComponent<SphereCollider>().radius = 0.1f;
    bone.transform.SetParent(user.transform, false);
    bone.transform.localPosition = Vector3.up * 0.2f;
    float ground = user.transform.position.y;
    PlayerLoop.RunFrames(60); // nothing steers the body any more: it slides to rest on the ground
    // Horizontal velocity must settle to zero within 3 decimals, and the body must not end above
    // its starting height even with its own collider under it.
    Assert.Equal(0, new Vector2(user.body.velocity.x, user.body.velocity.z).magnitude, 3);
    Assert.True(user.transform.position.y <= ground, "rose from " + ground + " to " + user.transform.position.y);
  }

  /// <summary>After the menu (GameSession), a plain stage with the users from the host's prefab, set up as Level sets
  /// them up (the armor, whose share of a hit is [items]' rule, taken off).</summary>
  void Stage(int users = 1) {
    Scenes.Register();
    // Gravity is set explicitly because the stage's physics depends on it.
    Physics.gravity = new Vector3(0, -9.81f, 0);
    // The loader captures the users count, so each call builds that many prefab instances when the
    // scene loads.
    SceneManager.RegisterScene("Players Stage", () => Stage(Enumerable.Range(0, users).Select(i => Object.Instantiate(Content.UserPrefab)).ToArray()));
    SceneManager.LoadScene("Menu");
    PlayerLoop.RunFrame();
    Persistency.LocalUserCount.value = users;
    SceneManager.LoadScene("Players Stage");
    PlayerLoop.RunFrame();
    for (int i = 0; i < users; i++) {
      // Users are initialized only after the stage frame has run, with their index.
      Level.current.users[i].InitializeNewUser(i);
      Level.current.users[i].equipment.GetActiveArmor().Expire();
    }
    user = Level.current.users[0];
    // Two frames let the initialized users settle before a test acts.
    PlayerLoop.RunFrames(2);
  }

  /// <summary>Ground, camera, what the users ask of the level (held back from its own Awake), the play session.</summary>
  static void Stage(UserPlayer[] users) {
    // PlaySession is added to an active object, so unlike the Held pieces below its own Awake
    // runs.
    new GameObject("PlaySession").AddComponent<PlaySession>();
    IngameUI.current = Held<IngameUI>("IngameUI");
    IngameUI.current.dialogs = IngameUI.current.gameObject.AddComponent<IngameDialogs>();
    IngameUI.current.dialogs.controller = IngameUI.current.gameObject.AddComponent<DialogController>();
    var level = Level.current = Held<Level>("Level");
    level.temporaryRoot = new GameObject("Temporary").transform;
    level.playerRoot = new GameObject("Players").transform;
    // The rig rotates itself because no separate rotation child is built.
    level.cameraControl = Held<CameraController>("Camera Rig");
    level.cameraControl.rotationTransform = level.cameraControl.transform;
    var camera = new GameObject("Main Camera", typeof(Camera)) { tag = "MainCamera" };
    // A camera above and behind the origin, looking at it, gives screen positions a place on the
    // ground for the cursor.
    camera.transform.position = new Vector3(0, 20, -20);
    camera.transform.LookAt(Vector3.zero);
    // The box is 1 high and centred at -0.5, so its top is at y = 0, where the jump tests expect
    // the user to stand.
    var ground = new GameObject("Ground").AddComponent<BoxCollider>();
    ground.size = new Vector3(100, 1, 100);
    ground.transform.position = Vector3.down * 0.5f;
    var reachable = new GameObject("Reachable").AddComponent<ReachableVolume>();
    reachable.volume = reachable.gameObject.AddComponent<BoxVolume>();
    ((BoxVolume)reachable.volume).size = new Vector3(100, 10, 100);
    // Users are parented under playerRoot after the level is given them.
    level.users = users;
    foreach (var user in users) user.transform.SetParent(level.playerRoot);
  }

  /// <summary>
  /// The object is made inactive before AddComponent, so the component's Awake and OnEnable do not
  /// run, and it stays inactive.
  /// </summary>
  static T Held<T>(string name) where T : Component {
    var go = new GameObject(name);
    go.SetActive(false);
    return go.AddComponent<T>();
  }

  /// <summary>An attacker of the given team, held back from running.</summary>
  static UserPlayer Attacker(Team team) {
    var holder = new GameObject("Holder");
    holder.SetActive(false);
    var attacker = Object.Instantiate(Content.UserPrefab, holder.transform);
    attacker.destructible.team = team;
    return attacker;
  }

  /// <summary>
  /// The hit comes from a point 1 unit along x and 1 up from the user, travelling left.
  /// </summary>
  DamageInfo Hit(float amount, Team team, float stun = 0, float electrify = 0) =>
    new DamageInfo(amount, stun, electrify, user.transform.position + new Vector3(1, 1, 0), Vector3.left, Attacker(team), null);

  /// <summary>
  /// This tells only that some source holds the clip, not that it is still playing.
  /// </summary>
  static bool Played(AudioEmitter sound) => Object.FindObjectsOfType<AudioSource>().Any(source => source.clip == sound.clips[0]);

  static bool InState(Animator animator, int layer, string state) => animator.GetCurrentAnimatorStateInfo(layer).IsName(state);

  [Fact]
  public void AnEnemysHitTakesHealthStunsAndElectrifiesUntilTheyEnd() {
    Stage();
    float healed = -1;
    user.destructible.onHealed += (victim, amount) => healed = amount;
    // A 30 hit on 100 health leaves a ratio of 0.7. The 0.5 stun wears off within about 33 frames,
    // and the freeze, which lasts while the 1 electrify runs, within about 63 frames.
    Assert.Equal(30, user.destructible.DealDamage(Hit(30, Team.Mutant, stun: 0.5f, electrify: 1)));
    Assert.Equal(0.7f, user.destructible.GetHealthRatio(), 3);
    Assert.True(user.IsStunned() && user.IsFrozen() && user.userBody.electricSkin.enabled);
    Assert.True(Played(user.voice.damagedSound));
    PlayerLoop.RunFrames(3);
    Assert.True(InState(user.animator, 1, "Damaged Right"));
    PlayerLoop.RunFrames(30);
    Assert.False(user.IsStunned());
    Assert.True(user.IsFrozen());
    PlayerLoop.RunFrames(30);
    Assert.False(user.IsFrozen() || user.userBody.electricSkin.enabled);
    // Healing 50 from 70 restores only 30 to reach the maximum, and onHealed receives that 30.
    Assert.Equal(30, user.destructible.Heal(50));
    Assert.Equal(30, healed);
  }

  [Fact]
  public void DamageRules() {
    Stage();
    // A modifier that absorbs all leaves health and voice alone; the same team's hits are halved.
    Destructible.DamageModifier absorbAll = damage => damage.amount = 0;
    user.destructible.AddDamageModifier(absorbAll);
    Assert.Equal(0, user.destructible.DealDamage(Hit(50, Team.Mutant)));
    Assert.False(Played(user.voice.damagedSound));
    user.destructible.RemoveDamageModifier(absorbAll);
    // A User-team hit of 20 is halved to 10, leaving 90.
    Assert.Equal(10, user.destructible.DealDamage(Hit(20, Team.User)));
    Assert.Equal(90, user.destructible.GetHealthValue());
  }

  /// <summary>
  /// One mutation is granted first so that selecting the mutation is allowed.
  /// </summary>
  void Mutate(MutationType type) {
    user.mutations.IncreaseMutationsRemaining();
    user.mutations.SelectMutation(type);
  }

  [Fact]
  public void TheBodyAimsPlaysAttacksWithTheirImpactAndWearsAttachments() {
    Stage();
    var animation = user.equipment.characterAnimation;
    // The animator flag is named by the held item's aim type with "Left" appended.
    Assert.True(user.animator.GetBool(user.equipment.GetActiveSetup().GetItem(true).GetAimType() + "Left"), "aims the held item");
    bool impact = false;
    animation.ScheduleMeleeImpact(() => impact = true, true);
    // A 0.25 swing sets Attack Speed Left to 2. The state shows by frame 2, the scheduled impact
    // fires by frame 10, and the layer is idle again by frame 20.
    animation.TriggerAttack(CharacterAnimation.AttackAnimationType.Swing, 0.25f, true);
    Assert.Equal(2, user.animator.GetFloat("Attack Speed Left"));
    PlayerLoop.RunFrames(2);
    Assert.True(InState(user.animator, 2, "SwingLeft") && !impact);
    PlayerLoop.RunFrames(8);
    Assert.True(impact);
    PlayerLoop.RunFrames(10);
    Assert.True(InState(user.animator, 2, "Idle Left"));

    var owner = new GameObject("Armor");
    var attachment = new GameObject("Helmet").AddComponent<PlayerAttachment>();
    attachment.anchor = PlayerAttachment.Anchor.Helm;
    // The attachment is placed under the dressform's helm anchor. Destroying the owner removes it
    // and empties the attachment list within two frames.
    attachment.AttachTo(user.destructible, owner.transform, user.equipment.dressform);
    Assert.Same(user.equipment.dressform.anchorHelm, attachment.transform.parent);
    Object.Destroy(owner);
    PlayerLoop.RunFrames(2);
    Assert.True(attachment == null && user.equipment.dressform.GetAttachments().Count == 0);
  }

  [Fact]
  public void TheForcefieldBlocksHitsForItsDuration() {
    Stage();
    var field = user.equipment.forcefield;
    field.StartForcefield();
    Assert.True(field.forcefieldCollider.enabled && field.forcefieldLoop.activeSelf && Played(field.startSound));
    // While the field is up, a 40 hit with stun is fully absorbed, causes no stun and plays the
    // field's hit sound.
    Assert.Equal(0, user.destructible.DealDamage(Hit(40, Team.Mutant, stun: 1)));
    Assert.False(user.IsStunned());
    Assert.True(Played(field.hitSound));
    // A mutant's bullet (an owner other than a user) bounces off, and is the user's from then on.
    var bullet = Object.Instantiate(((ProjectileAttack)((WeaponItem)Content.Weapon("Pistol")).weaponPrimary.attack).projectiles.prototype);
    // Initialized with no owner, the bullet is fired from 6 units ahead of the user at chest
    // height.
    bullet.Initialize(null, null, null, true, new DamageProperties { impactDamage = 10 });
    var muzzle = new GameObject("Muzzle").transform;
    muzzle.position = user.transform.position + new Vector3(0, 1, 6);
    bullet.FireAt(muzzle, user.transform.position + Vector3.up, 0);
    PlayerLoop.RunFrames(12);
    // After 12 frames it must be heading away in +z on the user shot layer, and health must still
    // be 100.
    Assert.True(bullet.GetComponent<Rigidbody>().velocity.z > 0 && bullet.gameObject.layer == Content.UserShotLayer, "deflected");
    Assert.Equal(100, user.destructible.GetHealthValue());
    // After 180 more frames the field is off and a 40 hit lands in full.
    PlayerLoop.RunFrames(180);
    Assert.False(field.forcefieldCollider.enabled || field.forcefieldLoop.activeSelf);
    Assert.Equal(40, user.destructible.DealDamage(Hit(40, Team.Mutant)));
  }

  [Fact]
  public void TheForcefieldStartsItselfByTheHitsShareOfHealthWhenItsMutationIsReady() {
    Stage();
    var field = user.equipment.forcefield;
    // A probability of 1 makes the start certain once the hit's share of health counts as high
    // danger.
    field.probabilityDangerHigh = 1;
    Assert.Equal(50, user.destructible.DealDamage(Hit(50, Team.Mutant)));
    Mutate(MutationType.ArmorForcefield);
    // After the first 50 hit, health is 50. A 0.01 hit is a tiny share and starts nothing, while
    // the next 50 hit is all remaining health, so it starts the field and is absorbed.
    Assert.Equal(0.01f, user.destructible.DealDamage(Hit(0.01f, Team.Mutant)));
    Assert.False(field.forcefieldCollider.enabled);
    Assert.Equal(0, user.destructible.DealDamage(Hit(50, Team.Mutant)));
    Assert.True(field.forcefieldCollider.enabled);
    PlayerLoop.RunFrames(200);
    // The mutation cools down for 5 s.
    Assert.Equal(20, user.destructible.DealDamage(Hit(20, Team.Mutant)));
  }

  [Fact]
  public void SpaceJumpsAfterTheAnticipationLandsWithTheGroundsOrTheSandsSoundAndDodgesWithTheMutation() {
    Stage();
    // The frame after the press the user is already dodging and evading. Two frames later it is
    // still on the ground during the anticipation, by about 17 frames it is above 0.5, and after
    // 60 more it has landed.
    Press(KeyCode.Space);
    PlayerLoop.RunFrame();
    Assert.True(user.IsDodging() && user.destructible.evading);
    Assert.True(Played(user.voice.jumpSound));
    PlayerLoop.RunFrames(2);
    Assert.Equal(0, user.transform.position.y, 2);
    PlayerLoop.RunFrames(15);
    Assert.True(user.transform.position.y > 0.5f, "in the air: " + user.transform.position);
    PlayerLoop.RunFrames(60);
    Assert.Equal(0, user.transform.position.y, 2);
    Assert.False(user.destructible.evading);
    var jumping = user.GetComponent<UserJumping>();
    Assert.True(Played(jumping.landSoundGround) && !Played(jumping.landSoundSand));
    // The sand patch under the user switches the jump and landing to the sand sounds.
    Object.Instantiate(Content.SandPatch, user.transform.position, Quaternion.identity);
    PlayerLoop.RunFrames(30);
    Press(KeyCode.Space);
    PlayerLoop.RunFrames(10);
    Assert.True(Played(jumping.jumpSoundSand));
    PlayerLoop.RunFrames(70);
    Assert.True(Played(jumping.landSoundSand));

    Mutate(MutationType.Dodging);
    // After the Dodging mutation and 30 frames of holding D, the jump becomes a dodge moving
    // faster than 10 along x and rising faster than 2.
    InputState.SetKey(KeyCode.D, true);
    PlayerLoop.RunFrames(30);
    Press(KeyCode.Space);
    Assert.True(user.body.velocity.x > 10 && user.body.velocity.y > 2, "dodged: " + user.body.velocity);
  }

  [Fact]
  public void AUserInTheAirCannotJump() {
    Stage();
    // The body is placed 3 units up, and the check runs right after the single pressed frame.
    user.body.position = Vector3.up * 3;
    Press(KeyCode.Space);
    Assert.False(user.IsDodging() || Played(user.voice.jumpSound));
  }

  [Fact]
  public void TheCameraFocusFollowsTheUserAndLooksAheadAtTheCursor() {
    Stage();
    var focus = new GameObject("Focus").AddComponent<CameraFocus>();
    // With the user at (4, 0, 2) and the mouse at the right edge, three frames put the focus on
    // the user's focus point, looking ahead (1, 0) with no zoom out.
    InputState.MoveMouse(new Vector2(Screen.width, Screen.height / 2f));
    user.body.position = new Vector3(4, 0, 2);
    PlayerLoop.RunFrames(3);
    Assert.Equal(user.GetCameraFocusPoint(), focus.transform.position);
    Assert.Equal(new Vector2(1, 0), focus.GetLookAheadOffset());
    Assert.Equal(0, focus.GetZoomOutDistance());
  }

  [Fact]
  public void InCoopTheCameraFocusZoomsOutByTheUsersSeparationAndDoesNotLookAhead() {
    Stage(2);
    var focus = new GameObject("Focus").AddComponent<CameraFocus>();
    // The users are 6 apart around x = 0. The asserted 1.5 zoom out is the curve's value at 3, and
    // two users give no look-ahead.
    focus.zoomOutBySeperation = AnimationCurve.Linear(0, 0, 10, 5);
    InputState.MoveMouse(new Vector2(Screen.width, Screen.height / 2f));
    Level.current.users[0].body.position = new Vector3(-3, 0, 0);
    Level.current.users[1].body.position = new Vector3(3, 0, 0);
    PlayerLoop.RunFrames(3);
    Assert.Equal(0, focus.transform.position.x, 3);
    Assert.Equal(1.5f, focus.GetZoomOutDistance(), 2);
    Assert.Equal(Vector2.zero, focus.GetLookAheadOffset());
  }

  [Fact]
  public void AUserKilledWhileAnotherPlaysOnFallsAndStopsWithoutEndingTheGame() {
    Stage(2);
    // 150 exceeds the user's 100 health. The user stops and ragdolls, but the other user keeps the
    // level active, so the game is not over.
    user.destructible.DealDamage(Hit(150, Team.Mutant));
    Assert.False(user.enabled || user.inputController.enabled);
    Assert.False(user.userBody.ragdoll.bodies[0].isKinematic);
    Assert.True(Played(user.voice.deathSound));
    Assert.False(PlaySession.current.IsGameOver());
    Assert.True(Level.current.HasActiveUser());
  }
}

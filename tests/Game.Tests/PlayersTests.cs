using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>The user's character from the host's prefab (Content.UserPrefab), set up as Level sets up its users.</summary>
public class PlayersTests : EngineTest {
  readonly UserPlayer user;
  readonly Level level;

  public PlayersTests() {
    Scenes.Register();
    Physics.gravity = new Vector3(0, -9.81f, 0);
    SceneManager.RegisterScene("Players Stage", Stage);
    SceneManager.LoadScene("Menu");
    PlayerLoop.RunFrame();
    GameSession.current.settings.mutationSetups = new[] { Mutation(MutationType.Dodging), Mutation(MutationType.ArmorForcefield) };
    SceneManager.LoadScene("Players Stage");
    PlayerLoop.RunFrame();
    level = Level.current;
    user = level.users[0];
    user.InitializeNewUser(0);
    PlayerLoop.RunFrames(2);
  }

  /// <summary>After the menu (GameSession), the plainest area the user needs: ground, camera, what it asks of the level,
  /// held back from its own Awake, the play session, and the user from the host's prefab.</summary>
  static void Stage() {
    new GameObject("PlaySession").AddComponent<PlaySession>();
    IngameUI.current = Held<IngameUI>("IngameUI");
    IngameUI.current.dialogs = IngameUI.current.gameObject.AddComponent<IngameDialogs>();
    IngameUI.current.dialogs.controller = IngameUI.current.gameObject.AddComponent<DialogController>();
    var level = Level.current = Held<Level>("Level");
    level.temporaryRoot = new GameObject("Temporary").transform;
    level.playerRoot = new GameObject("Players").transform;
    level.cameraControl = Held<CameraController>("Camera Rig");
    level.cameraControl.rotationTransform = level.cameraControl.transform;
    var camera = new GameObject("Main Camera", typeof(Camera)) { tag = "MainCamera" };
    camera.transform.position = new Vector3(0, 20, -20);
    camera.transform.LookAt(Vector3.zero);
    var ground = new GameObject("Ground").AddComponent<BoxCollider>();
    ground.size = new Vector3(100, 1, 100);
    ground.transform.position = Vector3.down * 0.5f;
    var reachable = new GameObject("Reachable").AddComponent<ReachableVolume>();
    reachable.volume = reachable.gameObject.AddComponent<BoxVolume>();
    ((BoxVolume)reachable.volume).size = new Vector3(100, 10, 100);
    level.users = new[] { Object.Instantiate(Content.UserPrefab, level.playerRoot) };
  }

  static T Held<T>(string name) where T : Component {
    var go = new GameObject(name);
    go.SetActive(false);
    return go.AddComponent<T>();
  }

  static MutationSetup Mutation(MutationType type) => Assets.Prefab<MutationSetup>(type.ToString(), m => {
    m.type = type;
    m.delay = 5;
  });

  /// <summary>An attacker of the given team, held back from running.</summary>
  static UserPlayer Attacker(Team team) {
    var holder = new GameObject("Holder");
    holder.SetActive(false);
    var attacker = Object.Instantiate(Content.UserPrefab, holder.transform);
    attacker.destructible.team = team;
    return attacker;
  }

  DamageInfo Hit(float amount, Team team, float stun = 0, float electrify = 0) =>
    new DamageInfo(amount, stun, electrify, user.transform.position + new Vector3(1, 1, 0), Vector3.left, Attacker(team), null);

  static bool Played(AudioEmitter sound) => Object.FindObjectsOfType<AudioSource>().Any(source => source.clip == sound.clips[0]);

  static bool InState(Animator animator, int layer, string state) => animator.GetCurrentAnimatorStateInfo(layer).IsName(state);

  [Fact]
  public void TheControllersMoveVectorWalksTheUserAndTheBodyFacesTheCursor() {
    InputState.MoveMouse(new Vector2(Screen.width, Screen.height / 2f));
    InputState.SetKey(KeyCode.D, true);
    PlayerLoop.RunFrames(60);
    Assert.True(user.transform.position.x > 2, "walked right: " + user.transform.position);
    Assert.Equal(0, user.transform.position.y, 2);
    Assert.Equal(1, user.animator.GetFloat("Speed"), 2);
    Assert.True(user.cursor.position.x > user.transform.position.x + 5, "cursor on the floor at the right: " + user.cursor.position);
    var toCursor = user.cursor.position - user.transform.position;
    Assert.True(Vector3.Angle(user.bodyFacing.transform.forward, new Vector3(toCursor.x, 0, toCursor.z)) < 2);
  }

  [Fact]
  public void AnEnemysHitTakesHealthStunsAndElectrifiesUntilTheyEnd() {
    float healed = -1;
    user.destructible.onHealed += (victim, amount) => healed = amount;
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
    Assert.Equal(30, user.destructible.Heal(50));
    Assert.Equal(30, healed);
  }

  [Fact]
  public void DamageRules() {
    // A modifier that absorbs all leaves health and voice alone; the same team's hits are halved.
    Destructible.DamageModifier absorbAll = damage => damage.amount = 0;
    user.destructible.AddDamageModifier(absorbAll);
    Assert.Equal(0, user.destructible.DealDamage(Hit(50, Team.Mutant)));
    Assert.False(Played(user.voice.damagedSound));
    user.destructible.RemoveDamageModifier(absorbAll);
    Assert.Equal(10, user.destructible.DealDamage(Hit(20, Team.User)));
    Assert.Equal(90, user.destructible.GetHealthValue());
  }

  void Mutate(MutationType type) {
    user.mutations.IncreaseMutationsRemaining();
    user.mutations.SelectMutation(type);
  }

  void Press(KeyCode key) {
    InputState.SetKey(key, true);
    PlayerLoop.RunFrame();
    InputState.SetKey(key, false);
  }

  [Fact]
  public void TheBodyAimsPlaysAttacksWithTheirImpactAndWearsAttachments() {
    var animation = user.equipment.characterAnimation;
    Assert.True(user.animator.GetBool("WalkLeft"), "empty hands walk");
    bool impact = false;
    animation.ScheduleMeleeImpact(() => impact = true, true);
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
    attachment.AttachTo(user.destructible, owner.transform, user.equipment.dressform);
    Assert.Same(user.equipment.dressform.anchorHelm, attachment.transform.parent);
    Object.Destroy(owner);
    PlayerLoop.RunFrames(2);
    Assert.True(attachment == null && user.equipment.dressform.GetAttachments().Count == 0);
  }

  [Fact]
  public void TheForcefieldBlocksHitsForItsDuration() {
    var field = user.equipment.forcefield;
    field.StartForcefield();
    Assert.True(field.forcefieldCollider.enabled && field.forcefieldLoop.activeSelf && Played(field.startSound));
    Assert.Equal(0, user.destructible.DealDamage(Hit(40, Team.Mutant, stun: 1)));
    Assert.False(user.IsStunned());
    Assert.True(Played(field.hitSound));
    PlayerLoop.RunFrames(200);
    Assert.False(field.forcefieldCollider.enabled || field.forcefieldLoop.activeSelf);
    Assert.Equal(40, user.destructible.DealDamage(Hit(40, Team.Mutant)));
  }

  [Fact]
  public void TheForcefieldStartsItselfByTheHitsShareOfHealthWhenItsMutationIsReady() {
    var field = user.equipment.forcefield;
    field.probabilityDangerHigh = 1;
    Assert.Equal(50, user.destructible.DealDamage(Hit(50, Team.Mutant)));
    Mutate(MutationType.ArmorForcefield);
    Assert.Equal(0.01f, user.destructible.DealDamage(Hit(0.01f, Team.Mutant)));
    Assert.False(field.forcefieldCollider.enabled);
    Assert.Equal(0, user.destructible.DealDamage(Hit(50, Team.Mutant)));
    Assert.True(field.forcefieldCollider.enabled);
    PlayerLoop.RunFrames(200);
    // The mutation cools down for 5 s.
    Assert.Equal(20, user.destructible.DealDamage(Hit(20, Team.Mutant)));
  }

  [Fact]
  public void SpaceJumpsAfterTheAnticipationLandsWithTheGroundsSoundAndDodgesWithTheMutation() {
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
    Assert.True(Played(user.GetComponent<UserJumping>().landSoundGround));

    Mutate(MutationType.Dodging);
    InputState.SetKey(KeyCode.D, true);
    PlayerLoop.RunFrames(30);
    Press(KeyCode.Space);
    Assert.True(user.body.velocity.x > 10 && user.body.velocity.y > 2, "dodged: " + user.body.velocity);
  }

  [Fact]
  public void AUserInTheAirCannotJump() {
    user.body.position = Vector3.up * 3;
    Press(KeyCode.Space);
    Assert.False(user.IsDodging() || Played(user.voice.jumpSound));
  }

  [Fact]
  public void TheCameraFocusFollowsTheUserAndLooksAheadAtTheCursor() {
    var focus = new GameObject("Focus").AddComponent<CameraFocus>();
    InputState.MoveMouse(new Vector2(Screen.width, Screen.height / 2f));
    user.body.position = new Vector3(4, 0, 2);
    PlayerLoop.RunFrames(3);
    Assert.Equal(user.GetCameraFocusPoint(), focus.transform.position);
    Assert.Equal(new Vector2(1, 0), focus.GetLookAheadOffset());
    Assert.Equal(0, focus.GetZoomOutDistance());
  }
}

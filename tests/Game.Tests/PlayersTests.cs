using UnityEngine;
using Xunit;

/// <summary>The user's character from the host's prefab (Content.UserPrefab), set up as Level sets up its users.</summary>
public class PlayersTests : EngineTest {
  readonly UserPlayer user;
  readonly Level level;

  public PlayersTests() {
    Scenes.Register();
    // What the menu scene keeps (GameSession) and the area scene holds (Level, held back from its Awake), as plain as
    // the user needs them.
    var session = Held<GameSession>("GameSession");
    GameSession.current = session;
    session.settings = session.gameObject.AddComponent<GameSettings>();
    session.persistency = session.gameObject.AddComponent<Persistency>();
    session.persistency.eventLog = session.gameObject.AddComponent<EventLog>();
    session.inputSetup = session.gameObject.AddComponent<InputSetup>();
    session.characterSeeds = new[] { 7 };
    session.settings.playableCharacters = new[] { Character() };
    session.settings.mutationSetups = new[] { Mutation(MutationType.Dodging), Mutation(MutationType.ArmorForcefield) };
    session.persistency.Initialize();
    session.inputSetup.Initialize();
    new GameObject("PlaySession").AddComponent<PlaySession>();
    IngameUI.current = Held<IngameUI>("IngameUI");
    IngameUI.current.dialogs = IngameUI.current.gameObject.AddComponent<IngameDialogs>();
    IngameUI.current.dialogs.controller = IngameUI.current.gameObject.AddComponent<DialogController>();

    level = Level.current = Held<Level>("Level");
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
    var reachable = Held<ReachableVolume>("Reachable");
    reachable.volume = reachable.gameObject.AddComponent<BoxVolume>();
    reachable.volume.GetComponent<BoxVolume>().size = new Vector3(100, 10, 100);
    reachable.gameObject.SetActive(true);

    user = Object.Instantiate(Content.UserPrefab, level.playerRoot);
    level.users = new[] { user };
    user.InitializeNewUser(0);
    PlayerLoop.RunFrames(2);
  }

  static T Held<T>(string name) where T : Component {
    var go = new GameObject(name);
    go.SetActive(false);
    return go.AddComponent<T>();
  }

  static CharacterClassSetup Character() {
    var face = new[] { new PortraitSprite() };
    return Assets.Prefab<CharacterClassSetup>("Scout", c => {
      c.characterId = "scout";
      c.title = "Scout";
      c.faceSprites = c.eyesSprites = c.mouthSprites = face;
    });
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

  static bool Played(AudioEmitter sound) => sound.GetComponentInChildren<AudioSource>(true) != null;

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
}

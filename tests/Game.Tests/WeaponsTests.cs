/*
 * Tests weapons, damage and effects in two ways. The first group builds levels, victims, owners
 * and attacks from bare game objects, then calls the damage code or steps frames directly. The
 * second group starts at Play, which loads the menu scene, clicks Start and drives the real user
 * with simulated mouse and key input. Victim is the shared building block for both: a Destructible
 * with a HealthContainer, Target, Rigidbody and sphere collider, whose health each test reads
 * back. Aim and Mutate need the user that Play returns.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>Damage, pooling and death effects, on objects built here rather than from the host's prefabs.</summary>
public class WeaponsTests : EngineTest {
  /// <summary>
  /// Gives Player the overrides it requires with the least behaviour: the info target is its own
  /// transform, and there is no voice and no character profile.
  /// </summary>
  class TestPlayer : Player {
    public override Transform GetInfoTarget() => transform;
    public override PlayerVoice GetVoice() => null;
    public override CharacterProfile GetCharacterInfo() => null;
  }

  /// <summary>
  /// Shared with User, which adds a DecayShake to its camera controller. Tests also read spawned
  /// effects and beams back from its temporaryRoot.
  /// </summary>
  readonly Level level;

  /// <summary>
  /// Runs before each test. Zero gravity keeps victims and projectiles where they are placed, and
  /// Play sets it back for the scene tests. The level object stays inactive, so its components
  /// don't start while roots, camera and building controller are wired in. Level.current is pointed
  /// at it, and spawned objects are later found under its temporaryRoot.
  /// </summary>
  public WeaponsTests() {
    Physics.gravity = Vector3.zero;
    var go = new GameObject("level");
    go.SetActive(false);
    level = go.AddComponent<Level>();
    Level.current = level;
    level.temporaryRoot = new GameObject("temporary").transform;
    level.outsideRoot = new GameObject("outside").transform;
    var camera = new GameObject("camera");
    camera.SetActive(false);
    level.cameraControl = camera.AddComponent<CameraController>();
    level.buildingControl = go.AddComponent<BuildingController>();
    level.buildingControl.level = level;
  }

  /// <summary>
  /// Value and max are both set to health, so every victim starts full. The body goes into
  /// destructible.bodies, where the area test reads the knock-back velocity. The team is Mutant
  /// unless a caller asks for User.
  /// </summary>
  static Destructible Victim(Vector3 position, float health, Team team = Team.Mutant) {
    var go = new GameObject("victim");
    go.transform.position = position;
    var container = go.AddComponent<HealthContainer>();
    container.value = container.max = health;
    var destructible = go.AddComponent<Destructible>();
    destructible.health = container;
    destructible.team = team;
    go.AddComponent<Target>().destructible = destructible;
    var body = go.AddComponent<Rigidbody>();
    body.useGravity = false;
    go.AddComponent<SphereCollider>().radius = 0.5f;
    destructible.bodies.Add(body);
    return destructible;
  }

  /// <summary>
  /// The owner is inactive, so its player components never start. It stands 20 m behind the origin,
  /// away from the victims the tests place near it, and has its own User-team destructible. Callers
  /// use the equipment only as the attack's equipment argument.
  /// </summary>
  static TestPlayer Owner(out Equipment equipment) {
    var go = new GameObject("owner");
    go.SetActive(false);
    go.transform.position = new Vector3(0, 0, -20);
    var owner = go.AddComponent<TestPlayer>();
    owner.meleeAttackSource = go.transform;
    owner.destructible = Victim(go.transform.position, 100, Team.User);
    equipment = go.AddComponent<Equipment>();
    return owner;
  }

  /// <summary>A mutant's stand-in brain: each physics step it updates its equipment and, while firing, uses its
  /// primary item, as AIPlayer and AIBehaviour do.</summary>
  class Gunner : TestPlayer {
    public bool firing;
    /// <summary>
    /// The equipment is updated every physics step whether firing or not, so it keeps being updated
    /// after a test sets firing back to false.
    /// </summary>
    protected override void FixedUpdate() {
      base.FixedUpdate();
      equipment.UpdateEquipment();
      // TryUseItem is asked on every step while firing, so the weapon's own cooldown decides how
      // often a shot goes off.
      if (firing) equipment.GetItem(0, true).TryUseItem(true);
    }
  }

  /// <summary>A mutant at the origin facing +z, aiming at aim, holding a copy of the host's weapon.</summary>
  static Gunner Armed(string weapon, Vector3 aim) {
    // Each call replaces PlaySession.current with a fresh, inactive session.
    var session = new GameObject("session");
    session.SetActive(false);
    PlaySession.current = session.AddComponent<PlaySession>();
    var go = new GameObject("gunner");
    // The gunner stays inactive while its body, colliders, animation and equipment are added. It
    // is only activated once all of them are wired.
    go.SetActive(false);
    go.layer = Content.MutantLayer;
    var gunner = go.AddComponent<Gunner>();
    gunner.body = go.AddComponent<Rigidbody>();
    gunner.body.isKinematic = true;
    gunner.aliveColliders.Add(go.AddComponent<SphereCollider>());
    gunner.meleeAttackSource = gunner.cursor = go.transform;
    gunner.destructible = go.AddComponent<Destructible>();
    gunner.destructible.health = go.AddComponent<HealthContainer>();
    gunner.destructible.team = Team.Mutant;
    var model = Content.Child(go, "model");
    var animation = model.AddComponent<CharacterAnimation>();
    animation.animator = model.AddComponent<Animator>();
    // AnimatePhysics steps the animator with the physics steps that drive Gunner's FixedUpdate.
    animation.animator.updateMode = AnimatorUpdateMode.AnimatePhysics;
    animation.animator.runtimeAnimatorController = new RuntimeAnimatorController();
    animation.animator.runtimeAnimatorController.AddLayer("Arm Left");
    animation.animator.runtimeAnimatorController.AddLayer("Arm Right");
    var equipment = gunner.equipment = animation.equipment = go.AddComponent<Equipment>();
    equipment.characterAnimation = animation;
    equipment.setups = new[] { new ItemSetup() };
    // One transform one metre up serves as the aimed hand, the fixed hand and the backpack on the
    // left, so the weapon ends up there whichever slot takes it.
    equipment.handAimedLeft = equipment.handFixedLeft = equipment.backpackLeft = Content.Child(go, "hand", Vector3.up).transform;
    equipment.aimLeft = model.AddComponent<LookAt>();
    equipment.aimRight = model.AddComponent<LookAt>();
    go.SetActive(true);
    // Equipment is initialized only after the object is active and before any item is picked up.
    // The aim point callers pass is their target's position, so shots head straight at it.
    equipment.Initialize(gunner, gunner.destructible, animation.animator, 0);
    equipment.PickupHeldItem(equipment.TryCopyItem(Content.Weapon(weapon)), true);
    equipment.SetAimInformation(aim, Vector3.zero);
    return gunner;
  }

  [Fact]
  public void AreaDamageIsFullWithinHalfTheRadiusThenFallsOff() {
    var near = Victim(new Vector3(1, 0, 0), 100);
    var middle = Victim(new Vector3(7.5f, 0, 0), 100);
    var outside = Victim(new Vector3(12, 0, 0), 100);
    // A radius of 10 puts the edge of full damage at 5 m. Near, at 1 m, is inside it and loses all
    // 40. Middle, at 7.5 m, is halfway through the falloff. Outside, at 12 m, is past the radius.
    var damage = new DamageProperties { areaDamage = 40, areaOfEffect = 10, areaForce = 10 };

    DamageUtil.DetectAreaDamageImpacts(damage, Vector3.zero, null, null);

    Assert.Equal(60, near.GetHealthValue(), 3);
    Assert.Equal(70, middle.GetHealthValue(), 3); // t = 0.5: 1 - 0.25 of 40
    Assert.Equal(100, outside.GetHealthValue(), 3);
    // The positive x velocity shows the area force pushes the near victim away from the centre.
    Assert.True(near.bodies[0].velocity.x > 0);
  }

  [Fact]
  public void ExplosionDamagesWhatIsInsideItsArea() {
    var owner = Owner(out var equipment);
    var inside = Victim(new Vector3(2, 0, 0), 30);
    var beyond = Victim(new Vector3(6, 0, 0), 30);
    var explosion = new GameObject("explosion").AddComponent<ExplosionAttack>();
    // With burn and deflect turned off, only the explosion's damage runs.
    explosion.burn.supported = explosion.deflect.supported = false;
    explosion.damageProperties = new DamageProperties { areaDamage = 50, areaOfEffect = 5 };
    explosion.Initialize(owner, equipment, null, true);

    Assert.False(explosion.IsOutsideAreaOfEffect(inside.transform.position));
    Assert.True(explosion.IsOutsideAreaOfEffect(beyond.transform.position));
    // Range 3.75 is three quarters of the 5 m area. Inside, 2 m away, takes 50 against its 30
    // health and stops at zero. Beyond, 6 m away, is untouched.
    Assert.Equal(3.75f, explosion.AttackRange(1f, true), 3);
    explosion.FireAttack(1f, 1f);

    Assert.Equal(0, inside.GetHealthValue(), 3);
    Assert.Equal(30, beyond.GetHealthValue(), 3);
  }

  [Fact]
  public void PooledProjectileHitsItsTargetAndIsReused() {
    var owner = Owner(out var equipment);
    level.cameraControl.decayShake = level.cameraControl.gameObject.AddComponent<DecayShake>();
    var prototypeObject = new GameObject("bullet");
    prototypeObject.SetActive(false);
    prototypeObject.AddComponent<Rigidbody>().useGravity = false;
    var collider = prototypeObject.AddComponent<SphereCollider>();
    collider.radius = 0.1f;
    collider.isTrigger = true;
    var prototype = prototypeObject.AddComponent<Projectile>();
    prototype.minSpeed = prototype.maxSpeed = 20;
    prototype.minLife = prototype.maxLife = 2;
    // The projectile can hit every layer.
    prototype.impactLayers = ~0;
    // Every optional feature is off, so a hit only deals impact damage and ends the projectile.
    prototype.animation.supported = prototype.scale.supported = prototype.burn.supported = prototype.stick.supported = false;
    prototype.bounce.supported = prototype.seeker.supported = prototype.marker.supported = prototype.penetration.supported = false;
    var pool = new ProjectileAttack.ProjectilePool { prototype = prototype, root = new GameObject("pool").transform };
    var target = Victim(new Vector3(0, 0, 5), 25);
    var muzzle = new GameObject("muzzle").transform;

    Projectile first = null;
    // Two rounds of 10 damage take the target from 25 to 15 and then to 5. The second GetObject
    // must hand back the same projectile the first round returned.
    foreach (float health in new[] { 15f, 5f }) {
      var projectile = pool.GetObject();
      first = first ?? projectile;
      Assert.Same(first, projectile);
      // When the projectile ends it goes back into the pool through this handler instead of being
      // lost, which is what lets the second round reuse it.
      projectile.onDestroy = p => pool.OfferObject(p);
      projectile.FireForward(muzzle, 0f);
      projectile.Initialize(owner, equipment, null, true, new DamageProperties { impactDamage = 10 });
      // Thirty frames is half a second. At 20 m/s that covers the 5 m to the target well within
      // the 2 s life.
      for (int i = 0; i < 30; i++) PlayerLoop.RunFrame();

      Assert.Equal(health, target.GetHealthValue(), 3);
      Assert.False(projectile.gameObject.activeSelf);
      // The pool holds exactly the one projectile again after each round.
      Assert.Single(pool.GetPool());
    }
  }

  [Fact]
  public void PodEventReadsBackWhatItWrote() {
    var podObject = new GameObject("pod");
    podObject.SetActive(false);
    var pod = podObject.AddComponent<CrashPod>();
    pod.transform.position = new Vector3(1.5f, 2, 3);
    pod.transform.rotation = Quaternion.Euler(0, 90, 0);
    var session = new GameObject("session");
    session.SetActive(false);
    PlaySession.current = session.AddComponent<PlaySession>();

    // The event is written to a string, parsed back with MiniJSON, and rebuilt from the resulting
    // dictionary.
    var written = new PodEvent(5, pod);
    var read = new PodEvent((Dictionary<string, object>)MiniJSON.Json.Deserialize(written.ToString()));

    Assert.Equal(5, read.eventId);
    Assert.Equal(written.sessionIndex, read.sessionIndex);
    Assert.Equal(pod.transform.position, read.position);
    // The rotation is compared by its yaw rather than as a quaternion.
    Assert.Equal(90f, read.rotation.eulerAngles.y, 2);
  }

  [Fact]
  public void PropShowsItsDamageAndIsRemovedWhenDestroyed() {
    var holder = new GameObject("holder");
    // The holder starts inactive, so prop and model are wired before their components start. The
    // frame after activation lets them start.
    holder.SetActive(false);
    var destructible = Victim(Vector3.zero, 10);
    destructible.transform.SetParent(holder.transform, true);
    var model = destructible.gameObject.AddComponent<DestructibleModel>();
    model.models = new[] { new GameObject("intact"), new GameObject("damaged"), new GameObject("wrecked") };
    var prop = destructible.gameObject.AddComponent<DestructibleProp>();
    prop.destructible = destructible;
    prop.model = model;
    holder.SetActive(true);
    PlayerLoop.RunFrame();

    // 6 damage takes the health from 10 to 4, which shows the middle model.
    destructible.DealDamage(new DamageInfo(6, 0, 0, Vector3.zero, Vector3.forward, null, null));
    Assert.True(model.models[1].activeSelf);
    destructible.DealDamage(new DamageInfo(6, 0, 0, Vector3.zero, Vector3.forward, null, null));
    // The second 6 destroys it. The frame lets the prop's removal take effect before it is
    // checked.
    PlayerLoop.RunFrame();

    Assert.True(model.models[2].activeSelf);
    Assert.True(prop == null);
  }

  [Fact]
  public void DecalCoversOnlyTheFacingSurfaceInsideItsBox() {
    var ground = new GameObject("ground");
    var mesh = new Mesh();
    // A flat 4 by 4 quad at height zero, running from -2 to 2 on x and z.
    mesh.vertices = new[] { new Vector3(-2, 0, -2), new Vector3(-2, 0, 2), new Vector3(2, 0, 2), new Vector3(2, 0, -2) };
    mesh.triangles = new[] { 0, 1, 2, 0, 2, 3 };
    ground.AddComponent<MeshFilter>().sharedMesh = mesh;
    var renderer = ground.AddComponent<MeshRenderer>();
    var decalObject = new GameObject("decal");
    decalObject.AddComponent<MeshFilter>();
    decalObject.AddComponent<MeshRenderer>();
    var decal = decalObject.AddComponent<Decal>();
    decalObject.transform.position = new Vector3(1.8f, 0, 0);
    // The decal faces straight down onto the quad, with its up along +z, and is centred 0.2 m
    // inside the quad's edge.
    decalObject.transform.rotation = Quaternion.LookRotation(Vector3.down, Vector3.forward);

    decal.SetAffectedObjectsFiltered(new List<Renderer> { renderer }, true);
    decal.Render();

    var covered = decalObject.GetComponent<MeshFilter>().sharedMesh.vertices;
    Assert.NotEmpty(covered);
    // The box reaches x 2.3 but the ground ends at 2.
    Assert.All(covered, v => Assert.InRange(decalObject.transform.TransformPoint(v).x, 1.3f - 1e-4f, 2f + 1e-4f));
    // Both of the quad's triangles reach into the box, so both are counted.
    Assert.Equal(2, decal.affectedMeshInfo[0].triangles);
  }

  [Fact]
  public void MeleeViewHitsOnlyTheNearestTargetInView() {
    var owner = Owner(out var equipment);
    // The owner sits at z -20, so its melee source is moved to the origin, where it faces the
    // victims on the +z axis.
    owner.meleeAttackSource.position = Vector3.zero;
    var nearer = Victim(new Vector3(0, 0, 1.5f), 20);
    var farther = Victim(new Vector3(0, 0, 2.5f), 20);
    var outOfReach = Victim(new Vector3(0, 0, 8), 20);
    var melee = new GameObject("melee").AddComponent<ViewAttack>();
    melee.completion.supported = melee.deflect.supported = melee.burn.supported = false;
    melee.range = melee.gameObject.AddComponent<View>();
    melee.range.maxViewDistance = 3;
    melee.aiHitLayers = ~0;
    // Nearer, at 1.5 m, and farther, at 2.5 m, are both inside the 3 m view. One hit allowed means
    // only the nearer loses its 5.
    melee.maxHits = 1;
    melee.damageProperties = new DamageProperties { impactDamage = 5 };
    melee.Initialize(owner, equipment, null, true);

    melee.FireAttack(1f, 1f);

    Assert.Equal(15, nearer.GetHealthValue(), 3);
    Assert.Equal(20, farther.GetHealthValue(), 3);
    Assert.Equal(20, outOfReach.GetHealthValue(), 3);
  }

  [Fact]
  public void BeamDamagesTheVictimOnItsLineAndReturnsToThePool() {
    var owner = Owner(out var equipment);
    var session = new GameObject("session");
    session.SetActive(false);
    PlaySession.current = session.AddComponent<PlaySession>();
    var flashObject = new GameObject("flash");
    flashObject.SetActive(false);
    var beamObject = new GameObject("beam");
    beamObject.SetActive(false);
    var beamPrototype = beamObject.AddComponent<Beam>();
    beamPrototype.lifespan = 0.2f;
    var line = new GameObject("line").AddComponent<AdvancedLine>();
    line.transform.SetParent(beamObject.transform, false);
    line.lineRenderer = line.gameObject.AddComponent<LineRenderer>();
    line.target = new GameObject("end").transform;
    line.target.SetParent(line.transform, false);
    beamPrototype.lines = new[] { line };
    // Constant curves of 1 across the beam's length and life.
    beamPrototype.slackOverDistance = beamPrototype.slackOverLifeAlpha = beamPrototype.twistOverLength = AnimationCurve.Linear(0, 1, 1, 1);

    var gun = new GameObject("gun");
    gun.SetActive(false);
    gun.transform.position = new Vector3(0, 0, -3);
    var weapon = gun.AddComponent<Weapon>();
    var beam = gun.AddComponent<BeamAttack>();
    weapon.attack = beam;
    beam.bounce.supported = beam.homing.supported = beam.marker.supported = false;
    // Both pools are rooted at the gun, but the fired beam is later found under the level's
    // temporaryRoot.
    beam.muzzleFlashes = new EffectPool { prototype = flashObject.AddComponent<Effect>(), root = gun.transform };
    beam.beams = new BeamAttack.BeamPool { prototype = beamPrototype, root = gun.transform };
    beam.victimLayersAi = ~0;
    beam.victimRayRadius = 0.2f;
    // The gun at z -3 with 10 m of reach puts the beam's end at z 7, past the victim at z 3.
    beam.maxDistance = 10;
    beam.damageProperties = new DamageProperties { impactDamage = 7 };
    var item = new GameObject("item");
    item.SetActive(false);
    weapon.Initialize(owner, equipment, item.AddComponent<WeaponItem>(), null, true, true);
    gun.SetActive(true);
    var victim = Victim(new Vector3(0, 0, 3), 20);

    beam.FireAttack(1f, 1f);
    PlayerLoop.RunFrame();

    // One hit of 7 takes the victim from 20 to 13. The beam runs on to its full length instead of
    // stopping at the victim.
    Assert.Equal(13, victim.GetHealthValue(), 3);
    var fired = level.temporaryRoot.GetComponentInChildren<Beam>();
    Assert.Equal(new Vector3(0, 0, 7), fired.lines[0].GetEndPosition());
    Assert.Equal(11, fired.lines[0].lineRenderer.positionCount);
    // Thirty frames is half a second, well past the 0.2 s lifespan, after which the beam is back
    // as the pool's only entry.
    for (int i = 0; i < 30; i++) PlayerLoop.RunFrame();
    Assert.False(fired.gameObject.activeSelf);
    Assert.Single(beam.beams.GetPool());
  }

  /// <summary>
  /// Users stand 1 m up, on the user layer. Every call adds a new DecayShake to the level's camera
  /// controller and sets it as decayShake.
  /// </summary>
  Destructible User(float x, float z, float health) {
    level.cameraControl.decayShake = level.cameraControl.gameObject.AddComponent<DecayShake>();
    var user = Victim(new Vector3(x, 1, z), health, Team.User);
    user.gameObject.layer = Content.UserLayer;
    return user;
  }

  [Fact]
  public void HeldPistolFiresOnItsCooldownAndItsBulletsKillTheUser() {
    var user = User(0, 6, 35);
    var gunner = Armed("Pistol", user.transform.position);

    gunner.firing = true;
    PlayerLoop.RunFrames(30); // half a second: shots at 0, 0.3

    Assert.Equal(15, user.GetHealthValue(), 3);
    // Seventy frames in all also cover the shots at 0.6 and 0.9 s. Four hits of 10 exceed the 35
    // health, which stops at zero.
    PlayerLoop.RunFrames(40);
    Assert.Equal(0, user.GetHealthValue(), 3);
  }

  [Fact]
  public void ZapperArcsToTheUserNearestTheCursor() {
    var aimed = User(1, 5, 20);
    var other = User(-1, 5, 20);
    var gunner = Armed("Zapper", aimed.transform.position);

    gunner.firing = true;
    PlayerLoop.RunFrames(3); // within one cooldown: a single use

    // One arc of 5 reaches only the user at the aim point, not the one 2 m to its left.
    Assert.Equal(15, aimed.GetHealthValue(), 3);
    Assert.Equal(20, other.GetHealthValue(), 3);
    var arc = gunner.GetComponentInChildren<ElectricalBeam>();
    Assert.Same(aimed.transform, arc.line.target);
    gunner.firing = false;
    PlayerLoop.RunFrames(30);
    // Half a second after firing stops, the arc is switched off.
    Assert.False(arc.gameObject.activeSelf);
  }

  [Fact]
  public void RocketHitsAndItsChainedBlastReachesTheNeighbours() {
    var hit = User(0, 6, 100);
    var near = User(1, 6, 100);
    var far = User(0, 12, 100);
    var gunner = Armed("Launcher", hit.transform.position);

    gunner.firing = true;
    PlayerLoop.RunFrames(3); // within one cooldown: a single use
    gunner.firing = false;
    PlayerLoop.RunFrames(40);

    Assert.Equal(50, hit.GetHealthValue(), 3); // 20 on impact, 30 from the blast
    // Near stands 1 m from the rocket's target and loses only the blast's 30. Far is 6 m away and
    // out of reach.
    Assert.Equal(70, near.GetHealthValue(), 3);
    Assert.Equal(100, far.GetHealthValue(), 3);
  }

  [Fact]
  public void BurstRifleFiresThreeShotsAPartFromOneUse() {
    var user = User(0, 5, 100);
    var gunner = Armed("Burst Rifle", user.transform.position);

    gunner.firing = true;
    PlayerLoop.RunFrames(3); // within one cooldown: a single use
    gunner.firing = false;
    PlayerLoop.RunFrames(7); // the first bullet has come the 5 m, the second left at 0.1 s
    Assert.Equal(91, user.GetHealthValue(), 3);
    PlayerLoop.RunFrames(30);
    // Three bullets of 9 come from the one use: 100 - 27 = 73.
    Assert.Equal(73, user.GetHealthValue(), 3);
  }

  // ---- the user's weapons, in the host's game: from the menu into the first area ----

  internal static UserPlayer Play() {
    // Gravity is set back to normal after the constructor zeroed it.
    Physics.gravity = new Vector3(0, -9.81f, 0);
    Scenes.Register();
    SceneManager.LoadScene("Menu");
    PlayerLoop.RunFrames(10);
    InputState.SetKey(KeyCode.Escape, true); // skips the intro
    PlayerLoop.RunFrame();
    InputState.SetKey(KeyCode.Escape, false);
    PlayerLoop.RunFrame();
    UIInteraction.Click(GameObject.Find("Start"));
    PlayerLoop.RunFrames(70);
    // The first user is read only after 70 frames have run past the click on Start.
    return Level.current.users[0];
  }

  /// <summary>Puts the cursor on the floor at the given point ahead of the user and lets the hands turn to it.</summary>
  internal static Vector3 Aim(UserPlayer user, float forward, float right = 0) {
    Vector3 point = user.transform.position + new Vector3(right, 0, forward);
    for (int i = 0; i < 5; i++) { // the camera leans towards the cursor: the mouse follows until they settle
      InputState.MoveMouse(Camera.main.WorldToScreenPoint(point));
      PlayerLoop.RunFrames(8);
    }
    // Returns where the cursor settled rather than the point asked for, and callers place mutants
    // from that.
    return user.cursor.position;
  }

  /// <summary>
  /// Presses the left button for the given frames, then releases and runs 3 more so anything fired
  /// on release is processed. Hold(0) only releases a button a test has already pressed.
  /// </summary>
  static void Hold(int frames) {
    InputState.SetMouseButton(0, true);
    PlayerLoop.RunFrames(frames);
    InputState.SetMouseButton(0, false);
    PlayerLoop.RunFrames(3);
  }

  internal static string Shown(string name) {
    var found = GameObject.Find(name);
    // Returns null when no active object has the name, since GameObject.Find only finds active
    // objects.
    return found == null ? null : found.GetComponent<Text>().text;
  }

  [Fact]
  public void TheUsersPistolFiresOnItsCooldownUntilItsAmmoRunsOutThenTheFistsTakeOver() {
    UserPlayer user = Play();
    var pistol = (WeaponItem)user.equipment.GetItem(0, true);
    // A full magazine holds 60, as the pistol-whip test reads, so using 58 leaves two shots.
    pistol.ammoContainers[0].Use(58);
    Aim(user, 8);

    Hold(10); // a sixth of a second: one shot
    Assert.Equal(1, pistol.ammoContainers[0].GetCount());
    Hold(20);

    Assert.Equal("Out of Ammo!", Shown("Hud0OutOfAmmo"));
    // Once the last shot is gone the pistol is destroyed and the fists take the hand.
    Assert.True(pistol == null);
    Assert.Equal("Fists", user.equipment.GetItem(0, true).name);
    Assert.Equal("Fists", Shown("Hud0Setup0HandLeftName"));
  }

  static Destructible Mutant(Vector3 position) {
    var mutant = Victim(position, 100);
    mutant.gameObject.layer = Content.MutantLayer;
    return mutant;
  }

  /// <summary>
  /// Equips a copy of the named weapon through the user's pickups.
  /// </summary>
  static void Take(UserPlayer user, string weapon) =>
    user.pickups.EquipHeldItem(user.equipment.TryCopyItem(Content.Weapon(weapon)), true, false);

  [Fact]
  public void TheLaserFiresOnReleaseAndHeldPastHalfACharge() {
    UserPlayer user = Play();
    Take(user, "Laser");
    // On the beam's way down from the hand to the cursor on the floor.
    var mutant = Mutant(Vector3.Lerp(user.transform.position, Aim(user, 6), 0.6f) + Vector3.up * 0.5f);

    Hold(3);
    // A quick release fires at once for 12.
    Assert.Equal(88, mutant.GetHealthValue(), 3);
    InputState.SetMouseButton(0, true);
    // A second of holding lifts the Charge parameter of the glow's animator past 0.5.
    PlayerLoop.RunFrames(60);
    var glow = ((WeaponItem)user.equipment.GetItem(0, true)).weaponPrimary.GetComponentInChildren<ChargeEffect>();
    Assert.True(glow.animators[0].GetFloat("Charge") > 0.5f);
    Hold(0);
    // The charged release costs 40 more, and the glow is switched off.
    Assert.Equal(48, mutant.GetHealthValue(), 3);
    Assert.False(glow.gameObject.activeSelf);
  }

  [Fact]
  public void WithBouncingTheZappersArcJumpsOnToTheNextMutant() {
    UserPlayer user = Play();
    Take(user, "Zapper");
    Vector3 point = Aim(user, 6);
    var first = Mutant(point + Vector3.up);
    // The second mutant stands 1.5 m to the side of the first.
    var second = Mutant(point + new Vector3(1.5f, 1, 0));

    Hold(2);
    Assert.Equal(95, first.GetHealthValue(), 3);
    Assert.Equal(100, second.GetHealthValue(), 3);
    Mutate(user, MutationType.Bouncing);
    // The 20 frames let the cooldown pass before the next use.
    PlayerLoop.RunFrames(20);
    Hold(2);
    Assert.Equal(90, first.GetHealthValue(), 3);
    // With Bouncing the arc deals 5 to the first mutant and jumps on to deal 5 to the second.
    Assert.Equal(95, second.GetHealthValue(), 3);
  }

  /// <summary>
  /// Each call grants one more mutation to spend and spends it on the given type.
  /// </summary>
  static void Mutate(UserPlayer user, MutationType type) {
    user.mutations.IncreaseMutationsRemaining();
    user.mutations.SelectMutation(type);
  }

  [Fact]
  public void WithBouncingTheUsersBulletBouncesOffAWallBackOnToAMutantBehindTheUser() {
    UserPlayer user = Play();
    Vector3 at = user.transform.position;
    var wall = new GameObject("Wall").AddComponent<BoxCollider>();
    wall.size = new Vector3(6, 3, 0.5f);
    // The wall's near face is 2 m ahead, short of the 4 m aim point. The mutant stands 3 m behind
    // the user, where only a rebounding bullet can go.
    wall.transform.position = at + new Vector3(0, 1.5f, 2.25f);
    var mutant = Mutant(at + new Vector3(0, 0.6f, -3));
    Aim(user, 4);
    Random.InitState(3); // the bullets' spread
    AssertOnlyTheMutatedShotHits(user, mutant, MutationType.Bouncing);
  }

  [Fact]
  public void WithHomingTheUsersBulletTurnsOntoAMutantBesideItsAim() {
    UserPlayer user = Play();
    Vector3 point = Aim(user, 6);
    // The mutant is 2 m right of the aim point and 1 m nearer the user, so a straight burst passes
    // it by.
    var mutant = Mutant(point + new Vector3(2, 1, -1));
    Random.InitState(3);
    AssertOnlyTheMutatedShotHits(user, mutant, MutationType.Homing);
  }

  /// <summary>A two-frame burst misses the mutant; after the mutation the same burst hits it once.</summary>
  static void AssertOnlyTheMutatedShotHits(UserPlayer user, Destructible mutant, MutationType type) {
    // Callers seed Random first, so both bursts spread the same way. Thirty frames after each hold
    // let the bullets land, and the 10 lost after the mutation is one bullet.
    Hold(2);
    PlayerLoop.RunFrames(30);
    Assert.Equal(100, mutant.GetHealthValue(), 3);
    Mutate(user, type);
    Hold(2);
    PlayerLoop.RunFrames(30);
    Assert.Equal(90, mutant.GetHealthValue(), 3);
  }

  [Fact]
  public void TheLaunchersRocketBurnsMarksAndDeflectsAndItsSeekingRocketFindsTheMarkedMutant() {
    UserPlayer user = Play();
    Take(user, "Launcher");
    var mutant = Mutant(Vector3.Lerp(user.transform.position, Aim(user, 6), 0.6f) + Vector3.up * 0.5f);
    mutant.bodies[0].isKinematic = true; // not blown out of the fire
    Projectile bullet = MutantsBullet(mutant.transform.position + Vector3.up * 2); // a mutant's shot in the blast
    Mutate(user, MutationType.Burning);
    Mutate(user, MutationType.Marking);
    Mutate(user, MutationType.Deflecting);

    Hold(2);
    PlayerLoop.RunFrames(30);
    var fire = Level.current.temporaryRoot.GetComponentInChildren<DamageZone>();
    Assert.InRange(mutant.GetHealthValue(), 40, 50); // 20 on impact, 30 from the blast, then the fire
    // With Marking, the weapon's marker is parented to the mutant it hit.
    Assert.Same(mutant.transform, ((WeaponItem)user.equipment.GetItem(0, true)).GetMarker().transform.parent);
    // The mutant's bullet was in the blast and is now on the user's shot layer, so it has been
    // deflected.
    Assert.Equal(Content.UserShotLayer, bullet.gameObject.layer);
    PlayerLoop.RunFrames(60);
    Assert.InRange(mutant.GetHealthValue(), 30, 40);
    PlayerLoop.RunFrames(120);
    // The fire zone is gone 3.5 s after the shot.
    Assert.True(fire == null);

    Assert.Equal(20, mutant.GetHealthValue(), 3); // three seconds of fire
    Mutate(user, MutationType.Seeking);
    Aim(user, 6, -4); // the blast would not reach it from there
    Hold(2);
    PlayerLoop.RunFrames(60);
    // The seeking rocket turns onto the marked mutant, and its 20 on impact take the last 20.
    Assert.Equal(0, mutant.GetHealthValue(), 3);
  }

  [Fact]
  public void ThePowerBallsInTheBossArenaZapWhatStandsOnTheirBeams() {
    Play();
    Level.current.OnCompletedLevel();
    PlaySession.current.TravelToArea(3);
    // Waits at most 30 frames for the loading dialog to be ready before clicking return.
    for (int i = 0; i < 30 && !IngameUI.current.dialogs.loadingDialog.ready; i++) PlayerLoop.RunFrame();
    UIInteraction.Click(IngameUI.current.dialogs.loadingDialog.returnButton.gameObject);
    AdvancedLine beam = ((PowerPillar)Object.FindObjectOfType<BossArea>().pillarNodes[0]).powerBall.beams[0];
    PlayerLoop.RunFrames(30);
    var mutant = Mutant(beam.nodes[beam.nodes.Length / 2].position);
    // Mutant stands on the middle node of the first pillar's power-ball beam, and aside stands 2 m
    // below it.
    var aside = Mutant(beam.nodes[beam.nodes.Length / 2].position + Vector3.down * 2);

    PlayerLoop.RunFrames(30);
    Assert.InRange(mutant.GetHealthValue(), 50, 95);
    Assert.Equal(100, aside.GetHealthValue(), 3);
  }

  [Fact]
  public void WithFastAttacksAndSpinupThePistolsCooldownShortensWhileItFiresAndRecoversAfter() {
    UserPlayer user = Play();
    Weapon pistol = ((WeaponItem)user.equipment.GetItem(0, true)).weaponPrimary;
    Aim(user, 8);
    Mutate(user, MutationType.FastAttacks);
    Mutate(user, MutationType.Spinup);
    // FastAttacks and Spinup together give 0.24 before any shot.
    Assert.Equal(0.24f, pistol.AdjustedCooldownDuration(), 3);

    Hold(60); // each spun-up shot is a tenth of the way to full spin (1.5 times as fast)
    Assert.InRange(pistol.AdjustedCooldownDuration(), 0.15f, 0.235f);
    PlayerLoop.RunFrames(120);
    // Two seconds without firing bring the cooldown back to 0.24.
    Assert.Equal(0.24f, pistol.AdjustedCooldownDuration(), 3);
  }

  [Fact]
  public void FaceToFaceWithAMutantThePistolWhipsItInsteadOfShooting() {
    UserPlayer user = Play();
    var pistol = (WeaponItem)user.equipment.GetItem(0, true);
    Aim(user, 8);
    // One metre in front of the melee source.
    var mutant = Mutant(user.meleeAttackSource.position + user.meleeAttackSource.forward);
    mutant.activatesFallbackWeapon = true; // as the mutants' own setting would have it
    PlayerLoop.RunFrames(2);

    Hold(10);
    Assert.Equal(92, mutant.GetHealthValue(), 3);
    // The 8 came from a swing, and the magazine is still at its full 60.
    Assert.Equal(60, pistol.ammoContainers[0].GetCount());
  }

  [Fact]
  public void TheMacheteCutsTheNearestMutantAndWithSpecialAttackSweepsThreeAtOnce() {
    UserPlayer user = Play();
    Take(user, "Machete");
    Transform source = user.meleeAttackSource;
    // Three mutants 1.5 m ahead, one to the left, one in the centre and one to the right, each a
    // metre apart.
    var mutants = new[] { -1f, 0, 1 }.Select(x => Mutant(source.position + source.forward * 1.5f + source.right * x)).ToArray();
    PlayerLoop.RunFrames(2);

    Hold(10);
    Assert.Equal(new[] { 100f, 75, 100 }, mutants.Select(m => m.GetHealthValue()));
    Mutate(user, MutationType.SpecialAttack);
    PlayerLoop.RunFrames(30);
    Hold(10);
    // The special attack's sweep takes 25 from each of the three.
    Assert.Equal(new[] { 75f, 50, 75 }, mutants.Select(m => m.GetHealthValue()));
  }

  [Fact]
  public void WithStickingARocketRidesTheMutantItHitAndBurstsWhenItExpires() {
    UserPlayer user = Play();
    Take(user, "Launcher");
    var mutant = Mutant(Vector3.Lerp(user.transform.position, Aim(user, 6), 0.6f) + Vector3.up * 0.5f);
    Mutate(user, MutationType.Sticking);

    Hold(2);
    PlayerLoop.RunFrames(20);
    // Stuck on the mutant, the rocket has dealt nothing yet.
    Assert.Equal(100, mutant.GetHealthValue(), 3);
    mutant.bodies[0].velocity = Vector3.right * 3; // out of the blast's reach from where it was hit
    PlayerLoop.RunFrames(90); // the rocket's life is a second and a half
    // At 3 m/s for a second and a half the mutant has moved 4.5 m, and it still takes the 30 burst
    // from the rocket riding it.
    Assert.Equal(70, mutant.GetHealthValue(), 3);
  }

  [Fact]
  public void WithPenetratingTheUsersBulletGoesThroughTheFirstMutantIntoTheNext() {
    UserPlayer user = Play();
    Vector3 at = user.transform.position, point = Aim(user, 6);
    var first = Mutant(Vector3.Lerp(at, point, 0.4f) + Vector3.up * 0.6f);
    var second = Mutant(Vector3.Lerp(at, point, 0.7f) + Vector3.up * 0.3f);
    var head = first.gameObject.AddComponent<SphereCollider>(); // a second collider of the first's body: hit once all the same
    (head.center, head.radius) = (new Vector3(0, 0, 0.8f), 0.3f);
    Random.InitState(3);
    Mutate(user, MutationType.Penetrating);

    Hold(2);
    PlayerLoop.RunFrames(20);
    Assert.Equal(90, first.GetHealthValue(), 3);
    // A single bullet deals 10 to each mutant, and the extra collider does not make the first lose
    // 20.
    Assert.Equal(90, second.GetHealthValue(), 3);
  }

  [Fact]
  public void AMutantsBulletMissesAUserWhoHasJustJumped() {
    UserPlayer user = Play();
    InputState.SetKey(KeyCode.Space, true); // the jump opens the dodge window
    PlayerLoop.RunFrame();
    InputState.SetKey(KeyCode.Space, false);
    MutantsBullet(user.transform.position + Vector3.up);
    PlayerLoop.RunFrame();
    // A frame after the still bullet appears at the user, health is still at its maximum.
    Assert.Equal(user.destructible.GetHealthMax(), user.destructible.GetHealthValue());
  }

  /// <summary>A bullet of a mutant's pistol, held still at the given point.</summary>
  static Projectile MutantsBullet(Vector3 at) {
    // The copy is made from the pistol's projectile prototype and belongs to the level's first
    // enemy, so a loaded level with enemies is needed.
    Projectile bullet = Object.Instantiate(((ProjectileAttack)((WeaponItem)Content.Weapon("Pistol")).weaponPrimary.attack).projectiles.prototype);
    bullet.transform.position = at;
    AIPlayer shooter = Level.current.GetEnemies()[0];
    bullet.Initialize(shooter, shooter.equipment, null, true, new DamageProperties { impactDamage = 10 });
    // Velocity is cleared after Initialize, so the bullet stays where it was placed.
    bullet.GetComponent<Rigidbody>().velocity = Vector3.zero;
    return bullet;
  }

  [Fact]
  public void WithDeflectingTheMachetesSwingTurnsAMutantsBulletOntoTheMutantAtTheCursor() {
    UserPlayer user = Play();
    Take(user, "Machete");
    Mutate(user, MutationType.Deflecting);
    Vector3 from = user.meleeAttackSource.position, point = Aim(user, 6);
    var mutant = Mutant(Vector3.Lerp(from, point, 0.6f));
    Projectile bullet = MutantsBullet(Vector3.MoveTowards(from, point, 1)); // held in the swing's way

    Hold(2);
    PlayerLoop.RunFrames(20);
    Assert.Equal(Content.UserShotLayer, bullet.gameObject.layer);
    Assert.Equal(95, mutant.GetHealthValue(), 3); // still the shooter's bullet: half damage to its own team
  }

  [Fact]
  public void WithHomingTheLasersBeamBendsOntoAMutantNearTheCursor() {
    UserPlayer user = Play();
    Take(user, "Laser");
    var mutant = Mutant(Aim(user, 6) + new Vector3(1.5f, 0.5f, 0));

    Hold(3);
    // The plain beam misses a mutant 1.5 m right of the cursor. With Homing it bends onto it for
    // the same 12 as the laser's quick release.
    Assert.Equal(100, mutant.GetHealthValue(), 3);
    Mutate(user, MutationType.Homing);
    PlayerLoop.RunFrames(30);
    Hold(3);
    Assert.Equal(88, mutant.GetHealthValue(), 3);
  }

  [Fact]
  public void TheShotgunSoundsKicksBackAndWithChargingFiresADoubleLoad() {
    UserPlayer user = Play();
    Take(user, "Shotgun");
    var mutant = Mutant(Vector3.MoveTowards(user.transform.position, Aim(user, 4), 1.5f) + Vector3.up * 0.8f);
    mutant.bodies[0].isKinematic = true;
    Random.InitState(3);

    Vector3 at = user.transform.position;
    InputState.SetMouseButton(0, true);
    PlayerLoop.RunFrames(2);
    Assert.Contains(Object.FindObjectsOfType<AudioSource>(), s => s.isPlaying && s.clip.name == "Shotgun shot 1");
    Hold(0);
    // The user has moved away from the mutant, so the shot's kick pushed them backwards.
    Assert.True(Vector3.Dot(user.transform.position - at, mutant.transform.position - at) < -0.01f);
    Assert.Equal(70, mutant.GetHealthValue(), 3); // five pellets
    Mutate(user, MutationType.Charging);
    PlayerLoop.RunFrames(60); // the cooldown
    // Held a second with Charging, the next shot fires ten pellets. At the 6 each that five
    // pellets showed, that is 60.
    Hold(60);
    Assert.Equal(10, mutant.GetHealthValue(), 3); // ten
  }

  [Fact]
  public void TheAisQueriesReadTheWeaponsReachAndTravelAndPreferAReadySpecialAttack() {
    UserPlayer user = Play();
    Weapon pistol = ((WeaponItem)user.equipment.GetItem(0, true)).weaponPrimary;
    Vector3 cursor = Aim(user, 6);
    Assert.Equal(18 * 0.75f, pistol.WeaponRange(1, true), 3); // 30 m/s for 0.6 s, the AI's share of it
    // The time to reach the cursor is the distance from the attack's origin divided by 30 m/s.
    Assert.Equal(Vector3.Distance(((AttackAdapter)pistol.attack).GetOrigin(), cursor) / 30, pistol.TimeToReachCursor(1), 3);
    // The pistol does not count a point 100 m past the cursor as outside its area.
    Assert.True(pistol.attack.CanAttack() && !pistol.IsOutsideAreaOfEffect(cursor + Vector3.forward * 100));
    Take(user, "Machete");
    Weapon machete = ((WeaponItem)user.equipment.GetItem(0, true)).weaponPrimary;
    Transform source = user.meleeAttackSource;
    Vector3 ahead = source.position + source.forward * 2.5f;
    float reach = machete.WeaponRange(1, false);

    // 2.5 m ahead is beyond the machete's reach until the mutation.
    Assert.True(machete.IsOutsideAreaOfEffect(ahead));
    Mutate(user, MutationType.SpecialAttack); // the sweep reaches a metre further
    Assert.Equal(reach + 1, machete.WeaponRange(1, false), 3);
    Assert.False(machete.IsOutsideAreaOfEffect(ahead));
  }

  /// <summary>
  /// Matches by prefix, so numbered variants of a clip count.
  /// </summary>
  static bool Played(string clip) => Object.FindObjectsOfType<AudioSource>().Any(s => s.isPlaying && s.clip.name.StartsWith(clip));

  [Fact]
  public void AHitMutantBleedsAndGushesOnAHeavyHitAndTheUsersVestSparksEachTimeItHasAbsorbedTenDamage() {
    UserPlayer user = Play();
    AIPlayer mutant = Level.current.GetEnemies().First(e => e.equipment.GetActiveArmor() == null); // all of each hit reaches the body
    bool Hit(float amount) {
      mutant.destructible.DealDamage(new DamageInfo(amount, 0, 0, mutant.transform.position + Vector3.up, Vector3.forward, null, null));
      return Played("Heavy Hit");
    }
    Assert.False(Hit(10) || Hit(10)); // a heavy hit is 20 at once, not added up
    PlayerLoop.RunFrame();
    // After a frame the hit plays a flesh sound and leaves a blood decal.
    Assert.True(Played("Flesh Hit"));
    Assert.Contains(Object.FindObjectsOfType<Decal>(), d => d.name == "Blood Decal(Clone)");
    Assert.True(Hit(20));

    var sparked = new bool[3].Select(_ => { // the vest takes half of each 8: 4, 8, then 12 sparks
      user.destructible.DealDamage(new DamageInfo(8, 0, 0, user.transform.position + Vector3.up, Vector3.forward, null, null));
      bool played = Played("Armor hit");
      PlayerLoop.RunFrames(40);
      return played;
    }).ToArray();
    Assert.Equal(new[] { false, false, true }, sparked);
  }

  [Fact]
  public void TheRockByThePondShakesAndWearsDownWhileTheUserStandsNearThenFallsApart() {
    UserPlayer user = Play();
    var wear = Object.FindObjectOfType<ProximityDamaged>();
    Vector3 rock = wear.transform.position;
    user.transform.position = rock + Vector3.left * 5;
    PlayerLoop.RunFrames(30);
    Assert.Equal(30, wear.damagedDestructible.GetHealthValue());
    // Five metres away, the rock keeps its 30 and does not shake.
    Assert.Equal(0, wear.shake.strength);

    user.transform.position = rock + Vector3.left * 0.5f;
    PlayerLoop.RunFrames(30); // half a second within the inner radius
    // Ten health in half a second puts the rock at 20, and the shake is at 0.1.
    Assert.Equal(20, wear.damagedDestructible.GetHealthValue(), 3);
    Assert.Equal(0.1f, wear.shake.strength, 3);
    PlayerLoop.RunFrames(70);
    // Seventy frames later the rock is gone and its crumbling sound is playing.
    Assert.True(wear == null);
    Assert.True(Played("Rock crumbles"));
  }
}

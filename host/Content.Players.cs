// Content of [players]: the user's character prefab, one for every character (Level's InitializeNewUser sets it up from
// the class chosen in the menu), and the Animator content its body plays.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Aim = CharacterAnimation.Aim;
using AttackType = CharacterAnimation.AttackAnimationType;

public static partial class Content {
  public static UserPlayer UserPrefab => Once("UserPrefab", () => Assets.Prefab<UserPlayer>("User", BuildUser));

  /// <summary>The user's body: walking, jumping and flying; flinches; for each arm and attack type a state its trigger
  /// starts, sped up by the arm's attack speed, the melee ones sending their impact at half their length.</summary>
  public static RuntimeAnimatorController UserAnimator => Once("UserAnimator", () => {
    var c = new RuntimeAnimatorController();
    c.AddParameter("Speed", AnimatorControllerParameterType.Float);
    c.AddState("Walking", 1).loop = true;
    c.AddState("Jumping", 0.2f);
    c.AddState("Flying", 1).loop = true;
    c.AddTransition(null, "JumpStart", "Jumping");
    c.AddTransition("Jumping", null, "Flying");
    c.AddTransition(null, "JumpEnd", "Walking", 0.1f);
    int flinch = c.AddLayer("Flinch", 1);
    c.AddState(flinch, "Calm", 1);
    foreach (var side in new[] { "Left", "Right", "Middle" }) {
      c.AddState(flinch, "Damaged " + side, 0.3f);
      c.AddTransition(null, "Damaged " + side, "Damaged " + side);
      c.AddTransition("Damaged " + side, null, "Calm");
    }
    AddArmAttacks(c, UserAttacks.Select(a => (a.type.ToString(), a.length, a.melee)));
    return c;
  });

  /// <summary>A layer an arm with an attack state for each attack (triggered by its name plus the arm), sped up by the
  /// arm's attack speed; a melee attack sends its impact at half its length.</summary>
  static void AddArmAttacks(RuntimeAnimatorController c, IEnumerable<(string name, float length, bool melee)> attacks) {
    foreach (var arm in new[] { "Left", "Right" }) {
      int layer = c.AddLayer("Arm " + arm);
      c.AddState(layer, "Idle " + arm, 1);
      c.AddParameter("Attack Speed " + arm, AnimatorControllerParameterType.Float, 1);
      foreach (var (attack, length, melee) in attacks) {
        string name = attack + arm;
        var state = c.AddState(layer, name, length);
        if (melee) state.events = new[] { (length / 2, "OnMeleeImpact" + (arm == "Left" ? "Primary" : "Secondary")) };
        state.speedParameter = "Attack Speed " + arm;
        c.AddParameter(name, AnimatorControllerParameterType.Trigger);
        c.AddTransition(null, name, name);
        c.AddTransition(name, null, "Idle " + arm);
      }
    }
  }

  static readonly (AttackType type, float length, bool melee)[] UserAttacks = {
    (AttackType.Shoot, 0.3f, false), (AttackType.Shoot2Handed, 0.3f, false), (AttackType.Shoot2HandedLocked, 0.3f, false),
    (AttackType.Shoot2HandedShake, 0.3f, false), (AttackType.Swing, 0.5f, true), (AttackType.SwingHip, 0.5f, true),
    (AttackType.ShieldBash, 0.5f, true), (AttackType.SwingStreetlamp, 0.7f, true), (AttackType.Chop, 0.5f, true),
    (AttackType.Swing2Handed, 0.6f, true), (AttackType.FallbackSwing, 0.4f, true), (AttackType.FallbackSwing2Handed, 0.5f, true),
  };

  static void BuildUser(UserPlayer user) {
    var go = user.gameObject;
    go.layer = UserLayer;
    user.liquorPrefab = Liquor;
    user.body = go.AddComponent<Rigidbody>();
    user.body.mass = 5;
    var capsule = go.AddComponent<CapsuleCollider>();
    capsule.center = Vector3.up;
    capsule.radius = 0.4f;
    user.aliveColliders.Add(capsule);
    go.AddComponent<GroundContact>();
    var health = go.AddComponent<HealthContainer>();
    user.destructible = go.AddComponent<Destructible>();
    user.destructible.health = health;
    user.destructible.team = Team.User;
    user.destructible.highPriority = true;
    user.damageTarget = go.AddComponent<Target>();
    user.damageTarget.destructible = user.destructible;
    user.mutations = go.AddComponent<MutationManager>();
    user.inputController = go.AddComponent<InputController>();
    user.inputController.user = user;
    var controls = go.AddComponent<UserControls>();
    controls.user = user;
    controls.equipmentScrolling = true; // the mouse wheel cycles the item setups
    user.placement = go.AddComponent<KeepInReachableArea>();
    user.placement.bodies.Add(user.body);

    user.feet = Child<PlayerFeet>(go, "Feet");
    user.feet.groundLayers = Physics.DefaultRaycastLayers;
    user.feet.sandLayers = 1 << SandLayer;
    user.bodyFacing = Child<BodyFacing>(go, "Facing");
    user.bodyFacing.maxSpeed = 720;
    user.bodyFacing.maxAcceleration = 3600;
    user.bodyFacing.easeOutDistance = 10;
    user.meleeAttackSource = Child<Transform>(user.bodyFacing.gameObject, "Melee Source", new Vector3(0, 1, 0.5f));
    user.tubeSampler = Child<PositionSampler>(go, "Tube Sampler", Vector3.up);

    user.movement = go.AddComponent<PlayerMovement>();
    user.movement.body = user.body;
    user.movement.feet = user.feet;
    user.movement.facing = user.bodyFacing.transform;
    user.movement.footstepSoundGround = UserSound(go, "Footstep");
    user.movement.footstepSoundSand = UserSound(go, "Footstep in sand");

    var jumping = go.AddComponent<UserJumping>();
    jumping.user = user;
    jumping.feet = user.feet;
    jumping.jumpSpeed = 5;
    jumping.jumpDelay = 0.5f;
    jumping.dodgeSpeedDirectional = 8;
    jumping.dodgeSpeedUpwards = 3;
    foreach (var pool in new[] { jumping.jumpEffects, jumping.dodgeEffectsVertical, jumping.dodgeEffectsLeft, jumping.dodgeEffectsRight })
      pool.prototype = UserEffect;
    jumping.jumpSoundGround = UserSound(go, "Jump");
    jumping.jumpSoundSand = UserSound(go, "Jump in sand");
    jumping.landSoundGround = UserSound(go, "Land");
    jumping.landSoundSand = UserSound(go, "Land in sand");

    // Pickups are touched by a trigger that raycasts pass through.
    user.pickups = go.AddComponent<UserPickups>();
    user.pickups.user = user;
    var reach = Child<SphereCollider>(go, "Pickup Reach", Vector3.up);
    reach.gameObject.layer = 2;
    reach.isTrigger = true;
    reach.radius = 1.5f;
    foreach (var pool in new[] { user.pickups.gainAmmoEffects, user.pickups.gainHealthEffects, user.pickups.gainExperienceEffects })
      pool.prototype = UserEffect;
    user.pickups.healthPickedUpSound = UserSound(go, "Health picked up");
    user.pickups.ammoPickedUpSound = UserSound(go, "Ammo picked up");
    user.pickups.experiencePickedUpSound = UserSound(go, "Experience picked up");
    user.pickups.weaponPickedUpSound = UserSound(go, "Weapon picked up");
    user.pickups.armorPickedUpSound = UserSound(go, "Armor picked up");

    user.voice = Child<UserVoice>(go, "Voice", Vector3.up * 1.6f);
    var voice = user.voice.gameObject;
    user.voice.meleeAttackSound = UserSound(voice, "Melee shout");
    user.voice.jumpSound = UserSound(voice, "Jump grunt");
    user.voice.healedSound = UserSound(voice, "Healed sigh");
    user.voice.seeNemesisSound = UserSound(voice, "Nemesis spotted");
    user.voice.damagedSound = UserSound(voice, "Pain");
    user.voice.deathSound = UserSound(voice, "Death cry");

    // The cursor follows the mouse on the floor, or the stick around the user; the crosshair sits on it.
    user.terrainAim = Child<TerrainCursor>(go, "Terrain Aim");
    user.terrainAim.user = user;
    user.terrainAim.target = user.cursor = user.terrainAim.transform;
    user.terrainAim.offset = Child<Transform>(user.terrainAim.gameObject, "Offset");
    user.crosshair = Child(user.terrainAim.offset.gameObject, "Crosshair");
    user.crosshair.AddComponent<MeshFilter>();
    user.crosshair.AddComponent<MeshRenderer>().sharedMaterial = BlankMaterial("Crosshair");

    BuildUserBody(user, Child<UserBody>(user.bodyFacing.gameObject, "Body"));
  }

  /// <summary>The body's ragdoll: a kinematic spine, its collider off until the body dies.</summary>
  static Rigidbody Ragdoll(CharacterBody body) {
    var go = body.gameObject;
    body.ragdoll = go.AddComponent<CharacterRagdoll>();
    var spine = Child<Rigidbody>(go, "Spine", Vector3.up * 1.2f);
    spine.isKinematic = true;
    spine.useGravity = false;
    var spineCollider = spine.gameObject.AddComponent<SphereCollider>();
    spineCollider.radius = 0.3f;
    spineCollider.enabled = false;
    body.ragdoll.spine = spine.transform;
    body.ragdoll.bodies.Add(spine);
    body.ragdoll.colliders = new Collider[] { spineCollider };
    return spine;
  }

  static void BuildUserBody(UserPlayer user, UserBody body) {
    var go = body.gameObject;
    user.userBody = body;
    user.bodyAnchor = body.transform;
    body.animator = go.AddComponent<Animator>();
    body.animator.runtimeAnimatorController = UserAnimator;
    body.animator.updateMode = AnimatorUpdateMode.AnimatePhysics;
    body.infoTarget = Child<Transform>(go, "Info Target", Vector3.up * 2.4f);
    body.defaultSkin = Child<SkinnedMeshRenderer>(go, "Skin");
    body.electricSkin = Child<SkinnedMeshRenderer>(go, "Electric Skin");
    body.electrifiedParticles = new[] { Child<ParticleSystem>(go, "Sparks", Vector3.up) };
    body.destroyOnDeath = new[] { Child(go, "Shadow") };

    // Physical once dead: the spine drops where the user fell.
    Ragdoll(body).gameObject.AddComponent<GroundContact>();

    var dressform = go.AddComponent<Dressform>();
    dressform.aliveBodyRenderer = body.defaultSkin;
    dressform.deadBodyRenderer = Child<SkinnedMeshRenderer>(go, "Dead Skin");
    dressform.deadBodyRenderer.enabled = false;
    foreach (var skin in new[] { body.defaultSkin, body.electricSkin, dressform.deadBodyRenderer }) skin.sharedMaterial = BlankMaterial(skin.name);
    dressform.anchorLegLeft = Child<Transform>(go, "Leg Left", new Vector3(-0.15f, 0.5f, 0));
    dressform.anchorLegRight = Child<Transform>(go, "Leg Right", new Vector3(0.15f, 0.5f, 0));
    dressform.anchorArmLeft = Child<Transform>(go, "Arm Left", new Vector3(-0.35f, 1.3f, 0));
    dressform.anchorArmRight = Child<Transform>(go, "Arm Right", new Vector3(0.35f, 1.3f, 0));
    dressform.anchorNeck = Child<Transform>(go, "Neck", Vector3.up * 1.5f);
    dressform.anchorHelm = Child<Transform>(go, "Helm", Vector3.up * 1.75f);
    dressform.anchorCap = Child<Transform>(go, "Cap", Vector3.up * 1.8f);
    dressform.anchorHat = Child<Transform>(go, "Hat", Vector3.up * 1.85f);

    var equipment = user.equipment = body.equipment = go.AddComponent<Equipment>();
    equipment.userOwned = true;
    equipment.itemLayer.Index = ItemLayer;
    equipment.dressform = dressform;
    equipment.droppedSound = UserSound(go, "Item dropped");
    equipment.itemSwapSound = UserSound(go, "Item swapped");
    equipment.bodyAimByDistance = AnimationCurve.Linear(1, 1, 3, 0);
    equipment.handFixedLeft = Child<Transform>(go, "Hand Fixed Left", new Vector3(-0.4f, 1.2f, 0.2f));
    equipment.handFixedRight = Child<Transform>(go, "Hand Fixed Right", new Vector3(0.4f, 1.2f, 0.2f));
    equipment.aimLeft = Child<LookAt>(go, "Hand Aimed Left", new Vector3(-0.4f, 1.2f, 0.2f));
    equipment.aimRight = Child<LookAt>(go, "Hand Aimed Right", new Vector3(0.4f, 1.2f, 0.2f));
    equipment.handAimedLeft = equipment.aimLeft.transform;
    equipment.handAimedRight = equipment.aimRight.transform;
    equipment.handBackLeft = Child<Transform>(go, "Hand Back Left", new Vector3(-0.4f, 1.0f, -0.1f));
    equipment.handBackRight = Child<Transform>(go, "Hand Back Right", new Vector3(0.4f, 1.0f, -0.1f));
    equipment.backpackLeft = Child<Transform>(go, "Backpack Left", new Vector3(-0.2f, 1.3f, -0.3f));
    equipment.backpackRight = Child<Transform>(go, "Backpack Right", new Vector3(0.2f, 1.3f, -0.3f));

    var animation = equipment.characterAnimation = go.AddComponent<CharacterAnimation>();
    animation.animator = body.animator;
    animation.equipment = equipment;
    animation.aims = new[] {
      UserAim(HeldItem.AimType.Walk), UserAim(HeldItem.AimType.Ranged), UserAim(HeldItem.AimType.Melee), UserAim(HeldItem.AimType.Shield),
      UserAim(HeldItem.AimType.MeleeHip), UserAim(HeldItem.AimType.Ranged2Handed, HeldItem.AimType.Ranged),
      UserAim(HeldItem.AimType.Melee2Handed, HeldItem.AimType.Melee),
    };
    animation.attackAnimations = System.Array.ConvertAll(UserAttacks, a => new CharacterAnimation.AttackAnimation {
      type = a.type, triggerNamePrefix = a.type.ToString(), AttackAnimationLength = a.length,
      twohanded = a.type.ToString().Contains("2Handed"), fallback = a.melee ? AttackType.Swing : AttackType.Shoot,
    });

    // Kept apart from the body's colliders: a projectile finds the field only through the field's own collider.
    var field = equipment.forcefield = Child<UserForcefield>(user.gameObject, "Forcefield", Vector3.up);
    field.gameObject.layer = UserLayer;
    field.forcefieldLoop = Child(field.gameObject, "Loop");
    var sphere = field.gameObject.AddComponent<SphereCollider>();
    sphere.radius = 1.2f;
    sphere.isTrigger = true;
    field.forcefieldCollider = sphere;
    foreach (var pool in new[] { field.startEffects, field.hitEffects, field.stopEffects }) {
      pool.prototype = UserEffect;
      pool.root = field.transform;
    }
    field.startSound = UserSound(field.gameObject, "Forcefield up");
    field.hitSound = UserSound(field.gameObject, "Forcefield hit");
    field.stopSound = UserSound(field.gameObject, "Forcefield down");
    field.duration = 3;
  }

  /// <summary>Sand (its own layer) that the feet tell from other ground by its steps, jumps and landings: a patch lying
  /// flush in the floor, its top just below the start pieces' and path tiles'.</summary>
  public const int SandLayer = 9;
  public static Transform SandPatch => Once("Sand", () => Assets.Prefab("Sand", go => {
    LayerMask.SetLayerName(SandLayer, "Sand");
    go.layer = SandLayer;
    go.AddComponent<BoxCollider>().size = new Vector3(AreaScenes.Cell, 0.1f, AreaScenes.Cell);
  }).transform);

  static Aim UserAim(HeldItem.AimType type, HeldItem.AimType fallback = HeldItem.AimType.Walk) =>
    new Aim { aimType = type, prefix = type.ToString(), twohanded = type != fallback && fallback != HeldItem.AimType.Walk, fallback = fallback };

  static Effect UserEffect => Once("UserEffect", () => Assets.Prefab<Effect>("Effect", e => e.minDuration = 0.5f));

  static AudioEmitter UserSound(GameObject parent, string name) => MenuScene.Emitter(parent, name, 1);
}

// Content of [enemies]: the mutant prefabs of the two sizes DifficultySetup names (gear group 0, small: any weapon and
// maybe a shield; 1, medium: the area's resource), each with its nemesis variant (AIPlayer.nemesisPrefab, which
// ReplaceWithNemesis swaps in), the body each spawns (MutantBody: the animator, the equipment with its hands, aims and
// dressform, the emoticons, the ragdoll), their voices and drops, and the cover spots the scared ones run to (a low
// wall's, and those beside the walls and props).
using System;
using System.Linq;
using Pathfinding;
using UnityEngine;
using UnityEngine.UI;

public static partial class Content {
  public static AIPlayer[] Mutants => Once("Mutants", () => new[] { Mutant("Small Mutant", 0, 1f, 60), Mutant("Medium Mutant", 1, 1.3f, 120) });

  /// <summary>The boss of a boss area (BossArea.bossPrefab): a big medium mutant that introduces itself to the first user
  /// who comes near and raises its forcefield each time it has taken a fifth of its health.</summary>
  public static AIPlayer Boss => Once("Boss", () => Mutant("Boss Mutant", 1, 2f, 1000, boss: true));

  static AIPlayer Mutant(string name, int gearGroup, float scale, float health, bool nemesis = false, bool boss = false) => Assets.Prefab<AIPlayer>(name, ai => {
    var go = ai.gameObject;
    ai.mutantType = name;
    ai.gearGroupIndex = gearGroup;
    ai.characterScale = scale;
    ai.scaleHealthByPlayers = ai.scaleArmorByPlayers = true;
    ai.trackReachDistance = 1f;
    ai.evolveGrowthRate = 0.1f;
    ai.boss = boss;
    ai.alwaysShowMarker = nemesis || boss;
    // Only a nemesis or a boss reveals itself (its name, the boss intro, the user's cry) to a user who comes near.
    typeof(AIPlayer).GetField("canReveal", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(ai, nemesis || boss);
    typeof(AIPlayer).GetField("revealRange", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(ai, 15f);
    if (!nemesis && !boss) ai.nemesisPrefab = Mutant(name + " Nemesis", gearGroup, scale * 1.2f, health * 2, true);
    ai.body = go.AddComponent<Rigidbody>();
    ai.body.mass = 5;
    go.AddComponent<GroundContact>();
    ai.destructible = go.AddComponent<Destructible>();
    ai.destructible.health = go.AddComponent<HealthContainer>();
    ai.destructible.health.value = ai.destructible.health.max = health;
    ai.destructible.team = Team.Mutant;
    ai.destructible.reportDamageByUser = true;
    ai.destructible.activatesFallbackWeapon = true; // face to face, a user's pistol whips it (WeaponItem's fallback ray)
    ai.damageTarget = go.AddComponent<Target>();
    ai.damageTarget.destructible = ai.destructible;

    ai.bodyFacing = Child<BodyFacing>(go, "Facing");
    ai.bodyFacing.maxSpeed = 360;
    ai.bodyFacing.maxAcceleration = 1800;
    ai.bodyAnchor = Child<Transform>(ai.bodyFacing.gameObject, "Body Anchor");
    ai.bodyPrefab = MutantBodyPrefab(boss ? health / 5 : 0);
    ai.meleeAttackSource = Child<Transform>(ai.bodyFacing.gameObject, "Melee Source", new Vector3(0, 1, 0.5f));
    ai.colliderRoot = Child<Transform>(go, "Colliders");
    var capsule = Child<CapsuleCollider>(ai.colliderRoot.gameObject, "Capsule");
    capsule.gameObject.layer = MutantLayer;
    capsule.center = Vector3.up;
    capsule.radius = 0.4f;
    ai.aliveColliders.Add(capsule);
    ai.cursor = Child<Transform>(go, "Cursor", Vector3.forward);
    ai.feet = Child<PlayerFeet>(go, "Feet");
    ai.feet.groundLayers = Physics.DefaultRaycastLayers;
    ai.tubeSampler = Child<PositionSampler>(go, "Tube Sampler", Vector3.up);
    ai.movement = go.AddComponent<PlayerMovement>();
    ai.movement.body = ai.body;
    ai.movement.feet = ai.feet;
    ai.movement.facing = ai.bodyFacing.transform;
    ai.movement.maxSpeed = 3;
    go.AddComponent<AIDrag>().body = ai.body;

    // Sight (alert and calm) and hearing all sense from the body's eyes (set in Start); walls block sight, not sound.
    View Sense(string sense, float range, LayerMask blocking) {
      var view = Child<View>(go, sense, Vector3.up * 1.5f);
      view.maxViewDistance = range;
      view.viewMask = blocking;
      return view;
    }
    ai.visionAlert = Sense("Vision Alert", 20, 1 << SightBlockingLayer);
    ai.visionCalm = Sense("Vision Calm", 12, 1 << SightBlockingLayer);
    ai.hearing = Sense("Hearing", 15, 0);

    ai.nameText = Ui.Text(Child<Canvas>(go, "Name", Vector3.up * 2.5f).gameObject, "Name Text", boss ? name : "");
    ai.mapMarkerRoot = Child(go, "Map Marker", Vector3.up * 50);
    ai.mapMarkerDefault = Child(ai.mapMarkerRoot, "Mutant Marker");
    ai.mapMarkerNemesis = Child(ai.mapMarkerRoot, "Nemesis Marker");
    ai.mapMarkerRoot.SetActive(false);

    ai.behaviour = go.AddComponent<AIBehaviour>();
    ai.behaviour.player = ai;
    ai.behaviour.alertDistance = 12;
    ai.behaviour.coverOcclusionLayers = 1 << SightBlockingLayer;
    ai.behaviour.recognizeDuration = 0.5f;
    ai.behaviour.fleeReachedDistanceTarget = ai.behaviour.fleeReachedDistanceDestination = 1;
    ai.behaviour.aimDuringCooldown = AnimationCurve.Linear(0, 1, 1, 1);
    ai.behaviour.interruptTriggerNames = new[] { "Interrupt" };
    ai.scanning = go.AddComponent<AITargetScanning>();
    ai.scanning.player = ai;
    ai.pathing = go.AddComponent<AIPathing>();
    ai.pathing.player = ai;
    ai.pathing.seeker = go.AddComponent<Seeker>();
    ai.pathing.cursor = ai.cursor;
    ai.pathing.distanceModifier = AnimationCurve.Linear(0, 0.2f, 2, 1);
    ai.pathing.wanderRayHitMask = Walls;

    ai.drops = go.AddComponent<AIDrops>();
    ai.drops.root = go.transform;
    ai.drops.ammoDropChance = 0.5f;
    ai.drops.liquourDropChance = 0.5f;
    ai.drops.healthDropChance = 0.2f;
    ai.drops.xpDropAmount = 1 + gearGroup;
    var drops = Child(go, "Drops", Vector3.up);
    LegacySpawner Drop(Component prefab) {
      var spawner = Child<LegacySpawner>(drops, prefab.name + " Drop");
      spawner.anchors = new[] { drops.transform };
      spawner.prefabs = new[] { prefab.transform };
      spawner.spendAnchors = spawner.spendPrefabs = spawner.attachToAnchors = false;
      return spawner;
    }
    ai.drops.smallAmmoSpawner = Drop(AmmoDrop);
    ai.drops.healthSpawner = Drop(HealthPickups[0]);
    ai.drops.experienceSpawner = Drop(ExperienceOrb);

    ai.voice = Child<MutantVoice>(go, "Voice");
    var v = ai.voice;
    (v.alertSoundPrefab, v.alertedSoundPrefab, v.idleSoundPrefab, v.exploreSoundPrefab, v.recognizeSoundPrefab, v.aimSoundPrefab) =
      (MutantCry("Alert"), MutantCry("Alerted"), MutantCry("Idle"), MutantCry("Explore"), MutantCry("Recognize"), MutantCry("Aim"));
    (v.attackSoundPrefab, v.roarSoundPrefab, v.damagedSoundPrefab, v.deathSoundPrefab) = (MutantCry("Attack"), MutantCry("Roar"), MutantCry("Damaged"), MutantCry("Death"));
    v.meleeAttackSound = MutantCry("Melee");
    v.painLoopSoundPrefabs = new[] { PainLoop("Pain Loop 1"), PainLoop("Pain Loop 2") };
  });

  // The layer of the walls and blocks that stop the mutants' sight and hide their cover (one of the arsenal's Walls,
  // which stop their wandering): the ground and the characters are on Default, which sight aims along at feet level.
  const int SightBlockingLayer = 8;

  /// <summary>The mutant's body: the animator (and the CharacterAnimation that hears its events), the equipment with
  /// its hands, aims and dressform, the eyes, voice and info anchors, the emoticons and a one-bone ragdoll.</summary>
  static MutantBody MutantBodyPrefab(float overload) => Once("MutantBody" + overload, () => Assets.Prefab<MutantBody>("Mutant Body", body => {
    var go = body.gameObject;
    if (overload > 0) {
      var field = body.overload.forcefield = Child<CharacterForcefield>(go, "Forcefield", Vector3.up);
      body.overload.damageThreshold = overload;
      field.duration = 3;
      field.forcefieldLoop = Child(field.gameObject, "Loop");
      var sphere = field.gameObject.AddComponent<SphereCollider>();
      (sphere.radius, sphere.isTrigger) = (1.5f, true);
      field.forcefieldCollider = sphere;
      foreach (var pool in new[] { field.startEffects, field.hitEffects, field.stopEffects }) (pool.prototype, pool.root) = (MutantEffect, field.transform);
    }
    body.animator = go.AddComponent<Animator>();
    body.animator.runtimeAnimatorController = MutantAnimator;
    body.infoTarget = Child<Transform>(go, "Info Target", Vector3.up * 2.4f);
    body.voiceAnchor = Child<Transform>(go, "Voice Anchor", Vector3.up * 1.6f);
    body.characterView = Child<Transform>(go, "Eyes", Vector3.up * 1.5f);
    body.defaultSkin = Child<SkinnedMeshRenderer>(go, "Skin");
    body.defaultSkin.sharedMaterial = BlankMaterial("Mutant Skin");
    body.electricSkin = Child<SkinnedMeshRenderer>(go, "Electric Skin");
    body.electrifiedParticles = new[] { Child<ParticleSystem>(go, "Sparks", Vector3.up) };
    body.destroyOnDeath = new[] { Child(go, "Shadow") };
    BodyEffects(body);

    Ragdoll(body);

    var emoticons = body.emoticons = Child<Emoticons>(go, "Emoticons", Vector3.up * 2.8f);
    (emoticons.emoticonAttention, emoticons.emoticonThinking, emoticons.emoticonConfused, emoticons.emoticonAiming, emoticons.emoticonStunned) =
      (Emoticon(emoticons, "Attention"), Emoticon(emoticons, "Thinking"), Emoticon(emoticons, "Confused"), Emoticon(emoticons, "Aiming"), Emoticon(emoticons, "Stunned"));
    emoticons.emoticonAlarming.prototype = MutantEffect;

    var dressform = go.AddComponent<Dressform>();
    dressform.aliveBodyRenderer = body.defaultSkin;
    dressform.deadBodyRenderer = Child<SkinnedMeshRenderer>(go, "Dead Skin");
    dressform.deadBodyRenderer.sharedMaterial = BlankMaterial("Mutant Corpse");
    dressform.deadBodyRenderer.enabled = false;
    (dressform.anchorLegLeft, dressform.anchorLegRight) = (Child<Transform>(go, "Leg Left", new Vector3(-0.15f, 0.5f, 0)), Child<Transform>(go, "Leg Right", new Vector3(0.15f, 0.5f, 0)));
    (dressform.anchorArmLeft, dressform.anchorArmRight) = (Child<Transform>(go, "Arm Left", new Vector3(-0.35f, 1.3f, 0)), Child<Transform>(go, "Arm Right", new Vector3(0.35f, 1.3f, 0)));
    dressform.anchorNeck = Child<Transform>(go, "Neck", Vector3.up * 1.5f);
    dressform.anchorHelm = dressform.anchorCap = dressform.anchorHat = Child<Transform>(go, "Head", Vector3.up * 1.8f);

    var equipment = body.equipment = go.AddComponent<Equipment>();
    equipment.dressform = dressform;
    equipment.setups = new[] { new ItemSetup() };
    equipment.meleeAttackRangeBonus = 0.3f;
    equipment.bodyAimByDistance = AnimationCurve.Linear(1, 1, 3, 0);
    equipment.handFixedLeft = Child<Transform>(go, "Hand Fixed Left", new Vector3(-0.4f, 1.2f, 0.2f));
    equipment.handFixedRight = Child<Transform>(go, "Hand Fixed Right", new Vector3(0.4f, 1.2f, 0.2f));
    equipment.aimLeft = Child<LookAt>(go, "Hand Aimed Left", new Vector3(-0.4f, 1.2f, 0.2f));
    equipment.aimRight = Child<LookAt>(go, "Hand Aimed Right", new Vector3(0.4f, 1.2f, 0.2f));
    (equipment.handAimedLeft, equipment.handAimedRight) = (equipment.aimLeft.transform, equipment.aimRight.transform);
    (equipment.handBackLeft, equipment.handBackRight) = (Child<Transform>(go, "Hand Back Left", new Vector3(-0.4f, 1, -0.1f)), Child<Transform>(go, "Hand Back Right", new Vector3(0.4f, 1, -0.1f)));
    (equipment.backpackLeft, equipment.backpackRight) = (Child<Transform>(go, "Backpack Left", new Vector3(-0.2f, 1.3f, -0.3f)), Child<Transform>(go, "Backpack Right", new Vector3(0.2f, 1.3f, -0.3f)));

    var animation = equipment.characterAnimation = go.AddComponent<CharacterAnimation>();
    animation.animator = body.animator;
    animation.equipment = equipment;
    animation.aims = Enum.GetValues(typeof(HeldItem.AimType)).Cast<HeldItem.AimType>().Select(t => new CharacterAnimation.Aim { aimType = t, prefix = t.ToString() }).ToArray();
    animation.attackAnimations = MutantAttacks.Select(a => new CharacterAnimation.AttackAnimation {
      type = a.type, triggerNamePrefix = a.type.ToString(), AttackAnimationLength = a.length, fallback = a.melee ? MeleeAttack : ShootAttack,
    }).ToArray();
  }));

  const CharacterAnimation.AttackAnimationType ShootAttack = CharacterAnimation.AttackAnimationType.Shoot, MeleeAttack = CharacterAnimation.AttackAnimationType.Swing;

  static readonly (CharacterAnimation.AttackAnimationType type, float length, bool melee)[] MutantAttacks =
    Enum.GetValues(typeof(CharacterAnimation.AttackAnimationType)).Cast<CharacterAnimation.AttackAnimationType>().Skip(1)
      .Select(t => (t, 0.5f, !t.ToString().StartsWith("Shoot"))).ToArray();

  /// <summary>The mutant's Animator content: moving, idling and the other states AIBehaviour triggers (the steal sends
  /// its grab to the body halfway, and a forget or a stun plays out), and for each arm the attack states, the melee ones
  /// sending their impact halfway.</summary>
  static RuntimeAnimatorController MutantAnimator => Once("MutantAnimator", () => {
    var c = new RuntimeAnimatorController();
    c.AddParameter("Speed", AnimatorControllerParameterType.Float);
    c.AddState("Moving", 1).loop = true;
    foreach (var (state, length) in new[] { ("Idle", 3f), ("Recognize", 0.5f), ("Forget", 1f), ("Stun", 0.5f), ("Posing", 2f), ("Roaring", 2f), ("Steal", 2f) }) {
      c.AddState(state, length, state == "Steal" ? new[] { (length / 2, "OnStealItems") } : new (float, string)[0]);
      c.AddParameter(state, AnimatorControllerParameterType.Trigger);
      c.AddTransition(null, state, state);
      c.AddTransition(state, null, "Moving", 0.2f);
    }
    c.AddState("Evolve", 1).loop = true;
    c.AddTransition(null, "Evolve", "Evolve");
    c.AddTransition(null, "Walk", "Moving", 0.2f);
    AddArmAttacks(c, MutantAttacks.Append((CharacterAnimation.AttackAnimationType.None, 0.5f, false))
      .Select(a => (a.Item1 == CharacterAnimation.AttackAnimationType.None ? "Throw" : a.Item1.ToString(), a.Item2, a.Item3)));
    return c;
  });

  static Effect MutantEffect => Once("MutantEffect", () => Assets.Prefab<Effect>("Mutant Effect", e => e.minDuration = 1));

  static GameObject Emoticon(Emoticons emoticons, string name) {
    var emoticon = Child(emoticons.gameObject, name);
    emoticon.AddComponent<MeshRenderer>().sharedMaterial = BlankMaterial(name);
    emoticon.SetActive(false);
    return emoticon;
  }

  static OneshotAudioSource MutantOneshot => Once("MutantOneshot", () => {
    OneshotAudioSource source = null;
    Assets.Prefab("Mutant cry", go => { go.AddComponent<AudioSource>(); source = go.AddComponent<OneshotAudioSource>(); });
    return source;
  });

  /// <summary>A cry: an emitter prefab of one silent clip, spawned at the body's voice anchor.</summary>
  static AudioEmitter MutantCry(string name) => Once("Cry " + name, () => Assets.Prefab<AudioEmitter>("Mutant " + name, e => {
    e.prototype = MutantOneshot;
    e.clips = new[] { Clip("Mutant " + name, 0.8f) };
  }));

  static AudioLoop PainLoop(string name) => Once(name, () => Assets.Prefab<AudioLoop>(name, loop => {
    var source = loop.gameObject.AddComponent<AudioSource>();
    source.clip = Clip(name, 2);
    source.playOnAwake = false;
  }));

  /// <summary>A cover spot: a low wall with an AICover behind it, hidden from whoever stands on the wall's far side.</summary>
  public static AICover CoverSpot => Once("CoverSpot", () => Assets.Prefab<AICover>("Cover", cover => {
    var wall = Child<BoxCollider>(cover.gameObject, "Cover Wall", Vector3.forward * 2);
        wall.gameObject.layer = SightBlockingLayer;
    wall.size = new Vector3(3, 2.5f, 0.5f);
    wall.center = Vector3.up * 1.25f;
    cover.occluders.Add(wall);
  }));

  /// <summary>The cover spots of a wall or prop: one beside each side of its box, half a metre up, hidden by the box
  /// from whoever stands across it.</summary>
  public static void Covers(BoxCollider box) {
    foreach (var side in new[] { Vector3.forward, Vector3.back, Vector3.left, Vector3.right })
      Child<AICover>(box.gameObject, "Cover", Vector3.Scale(side, box.size / 2 + Vector3.one * 0.5f) + Vector3.up * 0.5f).occluders.Add(box);
  }
}

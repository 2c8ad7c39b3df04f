// Content of [weapons] and [items]: the physics layers the shots sort by, weapon items with each attack kind
// (projectile, beam, electric arc, explosion, melee view, sequence), shields, armors, their pickups, crates, ammo,
// health and experience pickups, the corpse pickup and the mutation setups.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static partial class Content {
  // Layers (Unity's tag manager and collision matrix): a shot does not touch its own side. Characters go on User or
  // Mutant, props on Prop, pickups on Pickup, held items' colliders on Item; walls and floors on Default, cover walls
  // on 8 ([enemies]). The mutants' attacks also reach Default, where a user left there stands.
  public const int UserLayer = 10, UserShotLayer = 14, MutantShotLayer = 15, ItemLayer = 12, PickupLayer = 13, MutantLayer = 25, PropLayer = 29;
  const int Walls = 1 << 0 | 1 << 8, UserHits = 1 << MutantLayer | 1 << PropLayer, AiHits = 1 << 0 | 1 << UserLayer | 1 << PropLayer;

  static void Layers() => Once("Layers", () => {
    foreach (var (layer, name) in new[] { (UserLayer, "User"), (UserShotLayer, "UserShot"), (MutantShotLayer, "MutantShot"),
        (ItemLayer, "Item"), (PickupLayer, "Pickup"), (MutantLayer, "Mutant"), (PropLayer, "Prop") })
      LayerMask.SetLayerName(layer, name);
    Physics.IgnoreLayerCollision(UserShotLayer, UserLayer);
    Physics.IgnoreLayerCollision(MutantShotLayer, MutantLayer);
    return "";
  });

  /// <summary>The held items: weapons of every attack kind, the shield and the fallback fists.</summary>
  public static HeldItem[] Weapons => Once("Weapons", () => {
    Layers();
    return new HeldItem[] { Pistol(), Shotgun(), Launcher(), Laser(), Zapper(), Machete(), BurstRifle(), Shield(), Fists(), RustyPistol() };
  });

  public static HeldItem Weapon(string name) => Weapons.First(item => item.name == name);

  /// <summary>The users' armors (the Armors resource), then the mutants' (DifficultySetup's armors): a mutant wears the
  /// one of its weapon's resource, so those with a laser, zapper or launcher go bare.</summary>
  public static ArmorItem[] Armors => Once("Armors", () => new[] { Armor("Vest", 0, 0.5f, 50), Armor("Plate", 1, 0.75f, 100),
    Armor("Kevlar", 3, 0.25f, 30, ResourceType.WeaponsBullet), Armor("Padded Coat", 3, 0.25f, 30, ResourceType.WeaponsShell),
    Armor("Leathers", 3, 0.25f, 30, ResourceType.WeaponsMelee) });

  public static MutationSetup[] Mutations => Once("Mutations", () =>
    Enum.GetValues(typeof(MutationType)).Cast<MutationType>().Skip(1).Select((type, i) => Assets.Prefab<MutationSetup>(type.ToString(), m => {
      m.type = type;
      m.title = type.ToString();
      m.description = "Mutation: " + type;
      // What works on each shot, hit, pickup or kill (or only asks HasMutation) works every time; what the code asks to
      // be ready first (a dodge, the forcefield, a deflection, a special attack) cools down.
      m.delay = type switch { MutationType.Dodging => 3f, MutationType.ArmorForcefield => 10f, MutationType.Deflecting or MutationType.SpecialAttack => 5f, _ => 0f };
      m.category = (MutationSetup.Category)(i % 3);
      m.iconSingleUser = BlankSprite(type + " Icon");
      m.iconsMultiUser = Enumerable.Range(1, 4).Select(u => BlankSprite(type + " Icon " + u)).ToArray();
    })).ToArray());

  public static AmmoPickup[] AmmoPickups => Once("AmmoPickups", () => new[] { PickupPrefab<AmmoPickup>("Ammo Box", p => { p.value = 30f; p.supplyHeal = 10; }) });

  public static HealthPickup[] HealthPickups => Once("HealthPickups", () => new[] { PickupPrefab<HealthPickup>("Medkit", p => p.amount = 25) });

  /// <summary>The drink a mutant drops for a user with KillHeal (UserPlayer.liquorPrefab); it vanishes unless taken.</summary>
  public static HealthPickup Liquor => Once("Liquor", () => PickupPrefab<HealthPickup>("Liquor", p => { p.amount = 10; Timed(p); }));

  /// <summary>The few rounds a mutant drops; they flicker and vanish unless taken.</summary>
  public static AmmoPickup AmmoDrop => Once("AmmoDrop", () => PickupPrefab<AmmoPickup>("Ammo Drop", p => { p.value = 10f; Timed(p); }));

  static void Timed(Pickup pickup) {
    var timed = pickup.gameObject.AddComponent<TimedPickup>();
    timed.delayDuration = 8f;
    timed.flickerDuration = 2f;
    timed.renderSearchRoots = new[] { Child<MeshRenderer>(pickup.gameObject, "Model").gameObject };
  }

  public static ExperiencePickup ExperienceOrb => Once("ExperienceOrb", () => PickupPrefab<ExperiencePickup>("Experience", p => p.amount = 5));

  /// <summary>The crate for a resource (the difficulty's crates); Undefined gives the generic crate.</summary>
  public static CratePickup Crate(ResourceType resource) => Once("Crate " + resource, () => PickupPrefab<CratePickup>(resource + " Crate", crate => {
    crate.resourceType = resource;
    crate.contentAnchor = Child(crate.gameObject, "Content", Vector3.up).transform;
  }));

  /// <summary>The trigger that lets a user loot a corpse's stashed items, as a child of the corpse.</summary>
  public static CorpsePickup AddCorpsePickup(CorpseBody corpse) {
    Layers();
    var pickup = Child<CorpsePickup>(corpse.gameObject, "Corpse Pickup");
    pickup.corpse = corpse;
    pickup.popupName = "Corpse";
    PickupTrigger(pickup);
    return pickup;
  }

  static T PickupPrefab<T>(string name, Action<T> build) where T : Pickup {
    Layers();
    return Assets.Prefab<T>(name, p => {
      p.popupName = name;
      p.icon = BlankSprite(name + " Icon");
      PickupTrigger(p);
      // Set moving (launched, thrown or pushed), it falls, stops at walls and comes to rest on the ground; raycasts
      // pass through its body.
      var solid = Child<SphereCollider>(p.gameObject, "Body", Vector3.up * 0.25f);
      (solid.radius, solid.gameObject.layer) = (0.25f, 2);
      p.gameObject.AddComponent<GroundContact>();
      build(p);
    });
  }

  static void PickupTrigger(Pickup pickup) {
    pickup.gameObject.tag = "Pickup";
    pickup.gameObject.layer = PickupLayer;
    var trigger = pickup.gameObject.AddComponent<SphereCollider>();
    trigger.isTrigger = true;
    trigger.radius = 0.75f;
    pickup.body = pickup.gameObject.AddComponent<Rigidbody>();
    pickup.body.isKinematic = true;
  }

  /// <summary>A sign beside a pickup placed in the level (the tutorial's racks) that lights (its State) once the item is
  /// taken: an animator outside the pickup, which hides when taken.</summary>
  public static void SignWhenTaken(ItemPickup pickup, Animator sign) {
    var shown = sign.gameObject.AddComponent<EquipAnimatorBool>();
    (shown.pickup, shown.animator) = (pickup, sign);
  }

  /// <summary>An item prefab with its model and its pickup; build adds the rest.</summary>
  static T ItemPrefab<T>(string name, int level, ResourceType resource, Action<T> build) where T : Item {
    T item = Assets.Prefab<T>(name, it => {
      it.shortName = name;
      it.unlockId = name + "-Item";
      it.level = level;
      it.codexSpriteRevealed = BlankSprite(name + " Codex");
      it.codexSpriteConcealed = BlankSprite(name + " Codex Concealed");
      it.flavor = "A plain " + name.ToLower() + ".";
      it.modelTransform = Child(it.gameObject, "Model").transform;
      if (it is HeldItem held) {
        held.attachedToToggledOn = HeldItem.Anchor.HandAimed;
        held.attachedToToggledOff = HeldItem.Anchor.Backpack;
      }
      build(it);
    });
    item.pickupPrefab = PickupPrefab<ItemPickup>(name + " Pickup", p => {
      p.popupName = name;
      p.prefab = item;
      p.resourceType = resource;
      p.level = level;
      p.modelTransform = Child(p.gameObject, "Model").transform;
      p.throwSpeed = p.throwHeight = 0f;
    });
    return item;
  }

  /// <summary>A weapon item whose primary weapon fires the given attack from a muzzle; ammo None needs no ammo.</summary>
  static WeaponItem Gun(string name, int level, ResourceType resource, AmmoType ammo, bool twoHanded, float cooldown,
      Func<GameObject, Attack> attack, Action<WeaponItem> build = null) => ItemPrefab<WeaponItem>(name, level, resource, item => {
    item.twoHanded = twoHanded;
    item.iconPrimary = BlankSprite(name + " Icon");
    item.iconSecondary = BlankSprite(name + " Icon Left");
    AmmoContainer container = null;
    if (ammo != AmmoType.None) {
      container = item.gameObject.AddComponent<AmmoContainer>();
      container.ammoType = ammo;
      container.nameSingular = ammo.ToString().ToLower();
      container.namePlural = container.nameSingular + "s";
      container.ammoMax = 60;
      item.ammoContainers.Add(container);
      item.durabilityUsingAmmo = true;
    }
    item.weaponPrimary = Weapon(item.gameObject, "Primary", cooldown, container, attack);
    build?.Invoke(item);
  });

  static Weapon Weapon(GameObject item, string name, float cooldown, AmmoContainer ammo, Func<GameObject, Attack> attack) {
    var muzzle = Child(item, name, new Vector3(0, 0, 0.6f));
    var weapon = muzzle.AddComponent<Weapon>();
    weapon.displayName = name == "Primary" ? "" : name;
    weapon.cooldownTime = cooldown;
    weapon.ammoContainer = ammo;
    weapon.charge.supported = weapon.spin.supported = weapon.specialAttack.supported = false;
    weapon.attack = attack(muzzle);
    return weapon;
  }

  static Effect Flash => Once("Flash", () => Assets.Prefab<Effect>("Flash"));

  static EffectPool Flashes(GameObject root) => new EffectPool { prototype = Flash, root = root.transform };

  static T NewAttack<T>(GameObject muzzle, float damage, string name = null) where T : AttackAdapter {
    var attack = (name == null ? muzzle : Child(muzzle, name)).AddComponent<T>();
    attack.damageProperties = new DamageProperties { impactDamage = damage, impactForce = damage / 10f };
    attack.animationType = CharacterAnimation.AttackAnimationType.Shoot;
    attack.fireSound = MenuScene.Emitter(attack.gameObject, muzzle.transform.root.name + " " + (name ?? "shot"), 1);
    return attack;
  }

  static ProjectileAttack Shooter(GameObject muzzle, Projectile bullet, float damage, string name = null) {
    var attack = NewAttack<ProjectileAttack>(muzzle, damage, name);
    attack.projectiles = new ProjectileAttack.ProjectilePool { prototype = bullet, root = muzzle.transform };
    attack.muzzleFlashes = Flashes(muzzle);
    attack.occlusion.layers = Walls; // a new shot hits a wall between it and its owner, one its muzzle reached into
    return attack;
  }

  /// <summary>A pooled projectile; every capability is off unless build turns it on with its mutation.</summary>
  static Projectile Bullet(string name, float speed, float life, Action<Projectile> build = null) => Assets.Prefab<Projectile>(name, p => {
    p.gameObject.AddComponent<Rigidbody>().useGravity = false;
    var collider = p.gameObject.AddComponent<SphereCollider>();
    collider.radius = 0.1f;
    collider.isTrigger = true;
    p.userOwnedLayer.Index = UserShotLayer;
    p.aiOwnedLayer.Index = MutantShotLayer;
    p.impactLayers = Walls | UserHits | AiHits;
    p.minSpeed = p.maxSpeed = speed;
    p.minLife = p.maxLife = life;
    p.explodeOnExpire = false;
    p.explosionShake = 0f;
    p.animation.supported = p.scale.supported = p.burn.supported = p.stick.supported = false;
    p.bounce.supported = p.seeker.supported = p.marker.supported = p.penetration.supported = false;
    build?.Invoke(p);
  });

  static HeldItem Pistol() => Gun("Pistol", 0, ResourceType.WeaponsBullet, AmmoType.Bullet, false, 0.3f, muzzle =>
    Shooter(muzzle, Bullet("Bullet", 30f, 0.6f, p => {
      p.bounce.supported = p.seeker.supported = p.penetration.supported = true;
      p.bounce.mutation = MutationType.Bouncing;
      p.bounce.layers = Walls;
      p.seeker.mutation = MutationType.Homing;
      p.seeker.scanLayersUser = UserHits;
      p.seeker.scanLayersAi = AiHits;
      p.seeker.scanBlockedLayers = Walls;
      p.seeker.scanRadius = 8f;
      p.seeker.strengthAcrossTime = AnimationCurve.Linear(0, 1, 1, 1);
      p.penetration.mutation = MutationType.Penetrating;
      p.penetration.layers = UserHits | AiHits;
    }), 10f), item => {
      // Out of ammo or face to face with a mutant, the pistol whips; with Spinup it fires faster the longer it fires.
      item.fallbackWeapon = Weapon(item.gameObject, "Whip", 0.5f, null, muzzle => Swing(muzzle, 8f, 1.5f));
      item.weaponPrimary.spin.supported = true;
      item.weaponPrimary.spin.mutation = MutationType.Spinup;
    });

  /// <summary>A worn pistol: it unlocks nothing and is destroyed rather than dropped.</summary>
  static HeldItem RustyPistol() => Gun("Rusty Pistol", 0, ResourceType.WeaponsBullet, AmmoType.Bullet, false, 0.4f, muzzle =>
    Shooter(muzzle, Bullet("Rusty Bullet", 25f, 0.6f), 8f), item => item.rusty = true);

  /// <summary>It kicks the holder back; with Charging, a held trigger loads a double charge of pellets.</summary>
  static HeldItem Shotgun() => Gun("Shotgun", 1, ResourceType.WeaponsShell, AmmoType.Shell, true, 0.8f, muzzle => Scatter(muzzle, 5), item => {
    var weapon = item.weaponPrimary;
    weapon.charge.supported = true;
    weapon.charge.mutation = MutationType.Charging;
    weapon.charge.attacks = new Attack[] { Scatter(weapon.gameObject, 10, "Charged") };
  });

  static ProjectileAttack Scatter(GameObject muzzle, int pellets, string name = null) {
    var attack = Shooter(muzzle, Once("Pellet", () => Bullet("Pellet", 25f, 0.4f)), 6f, name);
    attack.count = pellets;
    attack.deviation = 15f;
    attack.recoil = pellets / 2f;
    attack.descriptionType = ProjectileAttack.ItemDescriptionType.Scatter;
    return attack;
  }

  /// <summary>Rockets burst with an explosion attack; with Burning they leave a burning zone; with Marking they mark the
  /// mutant they hit, and with Seeking they seek that mark; with Sticking they stick to it and burst when they expire; with
  /// Deflecting their blast turns the mutants' shots within it towards the cursor.</summary>
  static HeldItem Launcher() => Gun("Launcher", 2, ResourceType.WeaponsExplosive, AmmoType.Explosive, true, 1.2f, muzzle =>
    Shooter(muzzle, Bullet("Rocket", 12f, 1.5f, p => {
      p.explodeOnExpire = true;
      p.explosionShake = 0.5f;
      p.explosions = Flashes(p.gameObject);
      var blast = NewAttack<ExplosionAttack>(p.gameObject, 0f, "Blast");
      blast.animationType = CharacterAnimation.AttackAnimationType.None;
      blast.damageProperties = new DamageProperties { areaDamage = 30f, areaForce = 10f, areaOfEffect = 3f };
      blast.hitExplosions = Flashes(blast.gameObject);
      blast.burn.supported = false;
      blast.deflect.mutation = MutationType.Deflecting;
      blast.deflect.layersUser = 1 << MutantShotLayer;
      blast.deflect.layersAi = 1 << UserShotLayer;
      blast.deflect.duration = 0.2f;
      p.explosionAttacks = new Attack[] { blast };
      p.burn.supported = true;
      p.burn.mutation = MutationType.Burning;
      p.burn.prefab = Assets.Prefab<DamageZone>("Burn", zone => zone.layers = UserHits | AiHits);
      p.seeker.supported = true;
      p.seeker.mode = SeekerCapability.SeekerMode.WeaponMarker;
      p.seeker.mutation = MutationType.Seeking;
      p.seeker.strengthAcrossTime = AnimationCurve.Linear(0, 1, 1, 1);
      p.marker.supported = true;
      p.marker.mutation = MutationType.Marking;
      p.marker.effects = new EffectPool { prototype = Assets.Prefab<Effect>("Mark", mark => mark.minDuration = 10f), root = p.transform };
      p.marker.markLayersUser = UserHits;
      p.marker.markLayersAi = AiHits;
      p.stick.supported = true;
      p.stick.mutation = MutationType.Sticking;
      p.stick.layersUserOwned = UserHits;
      p.stick.layersAiOwned = AiHits;
      p.stick.decal = DecalPrefab("Scorch", 1f);
    }), 20f), item => item.weaponSecondary = GrenadeLob(item));

  /// <summary>Holding the trigger charges the laser (its glow shows the charge); released past half charge it fires the
  /// heavy beam. With Homing the beam bends onto the mutant nearest the cursor.</summary>
  static HeldItem Laser() => Gun("Laser", 1, ResourceType.WeaponsEnergy, AmmoType.Energy, true, 0.4f, muzzle => Beamer(muzzle, 12f), item => {
    var weapon = item.weaponPrimary;
    weapon.charge.supported = true;
    weapon.charge.attacks = new Attack[] { Beamer(weapon.gameObject, 40f, "Charged") };
    weapon.chargeEffectPrefab = Assets.Prefab<ChargeEffect>("Charge Glow", glow => glow.animators = new[] { glow.gameObject.AddComponent<Animator>() });
    LaserSight(weapon.gameObject);
  });

  static BeamAttack Beamer(GameObject muzzle, float damage, string name = null) {
    var attack = NewAttack<BeamAttack>(muzzle, damage, name);
    attack.muzzleFlashes = Flashes(muzzle);
    attack.beams = new BeamAttack.BeamPool { prototype = BeamPrefab(), root = muzzle.transform };
    attack.obstacleLayersUser = attack.obstacleLayersAi = Walls;
    attack.victimLayersUser = UserHits;
    attack.victimLayersAi = AiHits;
    attack.victimRayRadius = 0.2f;
    attack.maxDistance = 15f;
    attack.bounce.supported = attack.marker.supported = false;
    attack.homing.mutation = MutationType.Homing;
    attack.homing.targetLayersUser = UserHits;
    attack.homing.targetLayersAi = AiHits;
    attack.homing.distance = 3f;
    return attack;
  }

  static Beam BeamPrefab() => Once("Beam", () => Assets.Prefab<Beam>("Beam", beam => {
    beam.lifespan = 0.2f;
    beam.slackOverDistance = beam.slackOverLifeAlpha = beam.twistOverLength = AnimationCurve.Linear(0, 1, 1, 1);
    beam.lines = new[] { Line(beam.gameObject, "Line") };
  }));

  static AdvancedLine Line(GameObject parent, string name) {
    var line = Child<AdvancedLine>(parent, name);
    line.lineRenderer = line.gameObject.AddComponent<LineRenderer>();
    line.source = line.target = Child(line.gameObject, "End").transform;
    return line;
  }

  /// <summary>Arcs to the mutant nearest the cursor; with Bouncing the arc jumps on to the next one.</summary>
  static HeldItem Zapper() => Gun("Zapper", 1, ResourceType.WeaponsEnergy, AmmoType.Energy, false, 0.25f, muzzle => {
    var attack = NewAttack<ElectricAttack>(muzzle, 5f);
    attack.damageProperties.electrifyPower = 0.5f;
    attack.muzzleFlashes = Flashes(muzzle);
    attack.userHitLayers = UserHits;
    attack.aiHitLayers = AiHits;
    attack.userBlockingLayers = attack.aiBlockingLayers = Walls;
    attack.maxDistance = 10f;
    attack.bounceSupported = true;
    attack.bounceRequirement = MutationType.Bouncing;
    attack.beams = new[] { "Arc", "Bounce Arc" }.Select(name => {
      var arc = Child<ElectricalBeam>(muzzle, name);
      arc.duration = 0.2f;
      arc.line = Line(arc.gameObject, "Line");
      arc.slackPerDistance = AnimationCurve.Linear(0, 1, 1, 1);
      arc.audioLoopSoft = Child<AudioSource>(arc.gameObject, "Soft").gameObject.AddComponent<AudioLoop>();
      arc.audioLoopHard = Child<AudioSource>(arc.gameObject, "Hard").gameObject.AddComponent<AudioLoop>();
      arc.gameObject.SetActive(false);
      return arc;
    }).ToArray();
    return attack;
  });

  /// <summary>A melee view: hits the nearest target within reach of the owner's melee source (with a radius, a
  /// CapsuleView: only within that radius of the line ahead of the source).</summary>
  static ViewAttack Swing(GameObject muzzle, float damage, float reach, string name = null, float radius = 0) {
    var attack = NewAttack<ViewAttack>(muzzle, damage, name);
    attack.animationType = CharacterAnimation.AttackAnimationType.Swing;
    attack.completion.supported = attack.deflect.supported = attack.burn.supported = false;
    attack.range = radius > 0 ? attack.gameObject.AddComponent<CapsuleView>() : attack.gameObject.AddComponent<View>();
    if (attack.range is CapsuleView capsule) capsule.radius = radius;
    attack.range.maxViewDistance = reach;
    attack.range.viewMask = Walls;
    attack.userHitLayers = UserHits;
    attack.aiHitLayers = AiHits;
    attack.maxHits = 1;
    attack.addMeleeRangeBonus = true;
    return attack;
  }

  /// <summary>With Deflecting the swing turns shots back; with SpecialAttack it sweeps wide.</summary>
  static HeldItem Machete() => Gun("Machete", 0, ResourceType.WeaponsMelee, AmmoType.None, false, 0.6f, muzzle => {
    var swing = Swing(muzzle, 25f, 2f, radius: 0.75f); // cuts only ahead
    swing.deflect.supported = true;
    swing.deflect.mutation = MutationType.Deflecting;
    swing.deflect.layersUser = 1 << MutantShotLayer;
    swing.deflect.layersAi = 1 << UserShotLayer;
    swing.deflect.duration = 0.2f;
    return swing;
  }, item => {
    item.attachedToToggledOn = HeldItem.Anchor.HandFixed;
    var sweep = Swing(item.weaponPrimary.gameObject, 25f, 3f, "Sweep");
    sweep.maxHits = 3;
    item.weaponPrimary.specialAttack.supported = true;
    item.weaponPrimary.specialAttack.mutation = MutationType.SpecialAttack;
    item.weaponPrimary.specialAttack.attack = sweep;
  });

  /// <summary>Three shots of one projectile attack, a tenth of a second apart.</summary>
  static HeldItem BurstRifle() => Gun("Burst Rifle", 2, ResourceType.WeaponsBullet, AmmoType.Bullet, true, 0.9f, muzzle => {
    var shot = Shooter(muzzle, Bullet("Rifle Bullet", 35f, 0.6f), 9f, "Shot");
    var burst = muzzle.AddComponent<AttackSequence>();
    burst.attacks = new Attack[] { shot, shot, shot };
    burst.delay = 0.1f;
    return burst;
  });

  /// <summary>A shield that bashes; its blocker takes hits on its own health and passes the rest to the holder.</summary>
  static HeldItem Shield() => ItemPrefab<ShieldItem>("Shield", 1, ResourceType.Undefined, shield => {
    shield.attachedToToggledOn = HeldItem.Anchor.HandFixed;
    shield.icons = new[] { BlankSprite("Shield Icon"), BlankSprite("Shield Icon Broken") };
    shield.modelRoot = Child(shield.gameObject, "Shield Model").transform;
    shield.transformActive = Child(shield.gameObject, "Raised", new Vector3(0, 0, 0.4f)).transform;
    shield.transformInactive = Child(shield.gameObject, "Lowered").transform;
    var blocker = Child<BoxCollider>(shield.modelRoot.gameObject, "Blocker");
    blocker.size = new Vector3(1f, 1.5f, 0.2f);
    shield.blocker = blocker;
    shield.userBlockerLayer.Index = UserLayer;
    shield.aiBlockerLayer.Index = MutantLayer;
    shield.damageTarget = blocker.gameObject.AddComponent<Target>();
    shield.damageTarget.destructible = Durable(blocker.gameObject, 60f);
    shield.expireEffect = Flashes(shield.gameObject);
    shield.weaponPrimary = Weapon(shield.gameObject, "Bash", 0.8f, null, muzzle => Swing(muzzle, 10f, 1.5f));
  });

  /// <summary>The bare hands a character falls back on (CharacterClassSetup.fallbackHeldItem).</summary>
  static HeldItem Fists() => Gun("Fists", -1, ResourceType.Undefined, AmmoType.None, false, 0.5f, muzzle => Swing(muzzle, 5f, 1.2f),
    item => item.attachedToToggledOn = HeldItem.Anchor.HandFixed);

  static Destructible Durable(GameObject go, float health) {
    var container = go.AddComponent<HealthContainer>();
    container.value = container.max = health;
    var destructible = go.AddComponent<Destructible>();
    destructible.health = container;
    return destructible;
  }

  static ArmorItem Armor(string name, int level, float effectiveness, float health, ResourceType resource = ResourceType.Armors) {
    Layers();
    return ItemPrefab<ArmorItem>(name, level, resource, armor => {
      armor.effectiveness = effectiveness;
      armor.icon = BlankSprite(name + " Icon");
      armor.appearances = new[] { new ArmorItem.Appearance { materialsAlive = new[] { BlankMaterial(name) }, materialDead = BlankMaterial(name + " Dead"), attachments = new PlayerAttachment[0] } };
      armor.destructible = Durable(armor.gameObject, health);
    });
  }
}

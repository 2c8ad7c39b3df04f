/*
 * Exercises items, equipment, pickups, ammo, mutations and mutants' item taking, mostly without
 * loading a scene. The constructor builds an inactive Level with its roots, a building controller
 * and eight floating texts, plus an inactive GameSession with settings and a PlaySession, and
 * installs them as the static current instances. Builders assemble objects on inactive roots,
 * tests call the game's methods directly, and ShownTexts reads the floating messages after letting
 * them play. The last group instead plays the host's game through WeaponsTests.Play or scene loads
 * and drives keys with a two-frame Tap.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Items, equipment, pickups, ammo and mutations, driven on a level that is never woken (its Awake
/// would generate a whole area): only the roots, the floating texts and the users the items reach
/// are wired. Characters are built on inactive roots and called directly.
/// </summary>
public class ItemsTests : EngineTest {
  /// <summary>
  /// The smallest Player the equipment works with: it aims at its own transform, has no voice or
  /// profile, and counts armor updates so the armor test can see each report.
  /// </summary>
  class TestPlayer : Player {
    public int armorUpdates;
    /// <summary>
    /// Sets the protected body that armor is dressed on.
    /// </summary>
    public void SetBody(PlayerBody body) { playerBody = body; }
    public override Transform GetInfoTarget() { return transform; }
    public override PlayerVoice GetVoice() { return null; }
    public override CharacterProfile GetCharacterInfo() { return null; }
    public override void OnArmorItemUpdated() { armorUpdates++; }
  }

  readonly Level level;
  readonly GameSettings settings;
  readonly PlaySession session;
  /// <summary>
  /// The Text of each floating-message slot, in slot order, as ShownTexts reads them.
  /// </summary>
  readonly List<Text> floatingTexts = new List<Text>();

  public ItemsTests() {
    var levelObject = new GameObject("Level");
    // Inactive so that Level's Awake never runs.
    levelObject.SetActive(false);
    level = levelObject.AddComponent<Level>();
    level.temporaryRoot = new GameObject("Temporary").transform;
    level.outsideRoot = new GameObject("Outside").transform;
    level.buildingControl = levelObject.AddComponent<BuildingController>();
    level.buildingControl.level = level;
    level.floatingText = new GameObject("Floating").AddComponent<FloatingMessagesUI>();
    // Eight message slots, each with an Animation for AnimatedTextUI to play and a Text to show.
    level.floatingText.texts = new AnimatedTextUI[8];
    for (int i = 0; i < 8; i++) {
      var textObject = new GameObject("Text" + i);
      textObject.AddComponent<Animation>();
      AnimatedTextUI animated = textObject.AddComponent<AnimatedTextUI>();
      animated.text = textObject.AddComponent<Text>();
      level.floatingText.texts[i] = animated;
      floatingTexts.Add(animated.text);
    }
    // No users by default; tests that share pickups among users assign level.users themselves.
    level.users = new UserPlayer[0];
    Level.current = level;

    var sessionObject = new GameObject("Sessions");
    // Also inactive, so the sessions never wake.
    sessionObject.SetActive(false);
    GameSession gameSession = sessionObject.AddComponent<GameSession>();
    settings = gameSession.settings = sessionObject.AddComponent<GameSettings>();
    GameSession.current = gameSession;
    session = sessionObject.AddComponent<PlaySession>();
    PlaySession.current = session;
  }

  // ---- builders ----

  T BuildCharacter<T>(string name, bool userOwned) where T : Player {
    // A destructible with health sits on the root and a child model holds the animator and the aim
    // and dress parts; Equipment.Initialize runs last, once every part it uses is assigned.
    var root = new GameObject(name);
    root.SetActive(false);
    T player = root.AddComponent<T>();
    player.destructible = root.AddComponent<Destructible>();
    player.destructible.health = root.AddComponent<HealthContainer>();
    var model = new GameObject(name + " Model");
    model.transform.parent = root.transform;
    CharacterAnimation animation = model.AddComponent<CharacterAnimation>();
    animation.animator = model.AddComponent<Animator>();
    animation.animator.updateMode = AnimatorUpdateMode.AnimatePhysics;
    Equipment equipment = root.AddComponent<Equipment>();
    equipment.characterAnimation = animation;
    // userOwned tells users' equipment from mutants': as the two-handed tests show, a user's
    // displaced items are stashed while a mutant's are destroyed.
    equipment.userOwned = userOwned;
    // Two setups, 0 and 1, as GetItem(setup, hand) indexes them.
    equipment.setups = new[] { new ItemSetup(), new ItemSetup() };
    equipment.aimLeft = model.AddComponent<LookAt>();
    equipment.aimRight = model.AddComponent<LookAt>();
    equipment.dressform = model.AddComponent<Dressform>();
    player.equipment = equipment;
    equipment.Initialize(player, player.destructible, animation.animator, 0);
    return player;
  }

  /// <summary>
  /// Adds the user-only parts on top of BuildCharacter: pickups with their gain effects, mutations,
  /// class and voice.
  /// </summary>
  UserPlayer BuildUser(string name) {
    UserPlayer user = BuildCharacter<UserPlayer>(name, true);
    GameObject root = user.gameObject;
    user.pickups = root.AddComponent<UserPickups>();
    user.pickups.user = user;
    // Gains of health, ammo and experience spawn their effects from these prototypes.
    user.pickups.gainHealthEffects.prototype = Assets.Prefab<Effect>("Health Sparkle");
    user.pickups.gainAmmoEffects.prototype = Assets.Prefab<Effect>("Ammo Sparkle");
    user.pickups.gainExperienceEffects.prototype = Assets.Prefab<Effect>("Experience Sparkle");
    user.mutations = root.AddComponent<MutationManager>();
    user.characterClass = root.AddComponent<CharacterClassSetup>();
    user.voice = root.AddComponent<UserVoice>();
    return user;
  }

  /// <summary>
  /// Gives the dressform alive and dead renderers with one material slot each, which wearing armor
  /// needs.
  /// </summary>
  static void Dress(Dressform dressform) {
    dressform.aliveBodyRenderer = new GameObject("Alive").AddComponent<SkinnedMeshRenderer>();
    dressform.aliveBodyRenderer.sharedMaterials = new Material[1];
    dressform.deadBodyRenderer = new GameObject("Dead").AddComponent<SkinnedMeshRenderer>();
    dressform.deadBodyRenderer.sharedMaterials = new Material[1];
  }

  /// <summary>
  /// A held item with no behaviour of its own; its model is a child so a test can see it hidden
  /// when stashed.
  /// </summary>
  static EmptyItem MakeHeld(string name, bool twoHanded) {
    EmptyItem item = new GameObject(name).AddComponent<EmptyItem>();
    item.twoHanded = twoHanded;
    item.modelTransform = new GameObject(name + " Model").transform;
    item.modelTransform.parent = item.transform;
    return item;
  }

  /// <summary>
  /// A tagged pickup with a Rigidbody, which launched and thrown pickups move by.
  /// </summary>
  static T MakePickup<T>(string name) where T : Pickup {
    T pickup = new GameObject(name).AddComponent<T>();
    pickup.gameObject.tag = "Pickup";
    pickup.body = pickup.gameObject.AddComponent<Rigidbody>();
    return pickup;
  }

  List<string> ShownTexts() {
    // Ten frames let queued messages come out in their slots; every slot is returned, empty ones
    // included.
    PlayerLoop.RunFrames(10);
    return floatingTexts.Select(text => text.text).ToList();
  }

  // ---- equipment ----

  [Fact]
  public void TwoHandedItemIntoAFullSetupStashesBothHandsInTheOtherSetup() {
    UserPlayer user = BuildUser("User");
    Equipment equipment = user.equipment;
    EmptyItem pistol = MakeHeld("Pistol", false);
    EmptyItem knife = MakeHeld("Knife", false);
    EmptyItem rifle = MakeHeld("Rifle", true);

    // Pistol in the left hand, knife in the right, then the two-handed rifle into the left of the
    // full setup 0.
    equipment.PickupHeldItem(pistol, true);
    equipment.PickupHeldItem(knife, false);
    equipment.PickupHeldItem(rifle, true);

    Assert.True(equipment.GetSetup(0).IsTwoHanded());
    Assert.Same(rifle, equipment.GetSetup(0).GetTwoHandedItem());
    // The rifle takes setup 0 alone, leaving the right hand empty.
    Assert.Null(equipment.GetItem(0, false));
    // Both displaced items go to setup 1 in their own hands; the stashed model is hidden while the
    // rifle's is shown.
    Assert.Same(pistol, equipment.GetItem(1, true));
    Assert.Same(knife, equipment.GetItem(1, false));
    Assert.False(pistol.modelTransform.gameObject.activeSelf);
    Assert.True(rifle.modelTransform.gameObject.activeSelf);
  }

  [Fact]
  public void AMutantTakingATwoHandedItemLosesBothItemsItHeld() {
    TestPlayer mutant = BuildCharacter<TestPlayer>("Mutant", false);
    EmptyItem club = MakeHeld("Club", false);
    EmptyItem shield = MakeHeld("Shield", false);
    mutant.equipment.PickupHeldItem(club, true);
    mutant.equipment.PickupHeldItem(shield, false);

    // The hammer comes in through the right hand, yet both the club and the shield are displaced.
    mutant.equipment.PickupHeldItem(MakeHeld("Hammer", true), false);
    // A frame lets the discarded items be destroyed.
    PlayerLoop.RunFrame();

    // Unity's == on a destroyed object compares equal to null while the C# reference remains, so
    // Assert.Null could not see the destruction.
    Assert.True(club == null);
    Assert.True(shield == null);
    Assert.True(mutant.equipment.GetSetup(0).IsTwoHanded());
  }

  [Fact]
  public void AThrownItemLiesInItsPickupUntilTakenBack() {
    UserPlayer user = BuildUser("User");
    level.users = new[] { user };
    EmptyItem pistol = MakeHeld("Pistol", false);
    // The callback configures each pickup made from the prefab.
    pistol.pickupPrefab = Assets.Prefab<ItemPickup>("Pistol Pickup", p => {
      p.body = p.gameObject.AddComponent<Rigidbody>();
      p.popupName = "Pistol";
    });
    user.equipment.PickupHeldItem(pistol, true);

    // Throws the left hand's item and returns the pickup it now lies in.
    ItemPickup pickup = user.equipment.ThrowAwayActiveItem(true);

    Assert.Null(user.equipment.GetItem(0, true));
    Assert.True(pickup.gameObject.activeInHierarchy);
    // The pickup lies under the level's outside root, holds the inactive pistol as its child and
    // flies upward.
    Assert.Same(level.outsideRoot, pickup.transform.parent);
    Assert.Same(pickup.transform, pistol.transform.parent);
    Assert.False(pistol.gameObject.activeSelf);
    Assert.True(pickup.body.velocity.y > 0f);
    // A thrown pickup cannot be taken right away; 60 frames later it can.
    Assert.False(pickup.CanUse(user));

    PlayerLoop.RunFrames(60);
    Assert.True(pickup.CanUse(user));
    // Taking it with these flags puts the pistol in the right hand of setup 0.
    user.pickups.PickupItem(pickup, false, false);

    Assert.Same(pistol, user.equipment.GetItem(0, false));
    Assert.True(pistol.gameObject.activeSelf);
    Assert.False(pickup.gameObject.activeSelf);
    // Afterwards the parenting is reversed: the inactive pickup hangs under the active pistol.
    Assert.Same(pistol.transform, pickup.transform.parent);
  }

  [Fact]
  public void ArmorAbsorbsItsShareUntilItExpires() {
    TestPlayer owner = BuildCharacter<TestPlayer>("Owner", false);
    GameObject model = owner.equipment.characterAnimation.gameObject;
    owner.SetBody(model.AddComponent<PlayerBody>());
    Dress(owner.equipment.dressform);

    ArmorItem vest = new GameObject("Vest").AddComponent<ArmorItem>();
    // Half of each hit goes to the vest, which holds 10 points.
    vest.effectiveness = 0.5f;
    vest.appearances = new[] { new ArmorItem.Appearance { attachments = new PlayerAttachment[0] } };
    vest.destructible = vest.gameObject.AddComponent<Destructible>();
    vest.destructible.health = vest.gameObject.AddComponent<HealthContainer>();
    vest.destructible.health.value = vest.destructible.health.max = 10f;
    owner.equipment.PickupArmorItem(vest);
    owner.equipment.PickupArmorItem(Object.Instantiate(vest)); // taken off for another and put on again
    owner.equipment.PickupArmorItem(vest);

    int updates = owner.armorUpdates;
    // From 100 health a 30 hit sends 15 to the vest, which absorbs only its 10; the other 20 reach
    // the owner, leaving 80 and the vest at 0.
    owner.destructible.DealDamage(new DamageInfo(30f, 0f, 0f, Vector3.zero, Vector3.forward, null, null));
    Assert.Equal(80f, owner.destructible.GetHealthValue());
    Assert.Equal(updates + 1, owner.armorUpdates); // one report of the hit
    Assert.Equal(0f, vest.GetDurabilityRatio());

    updates = owner.armorUpdates;
    // CheckItemExpire reports the spent vest once more.
    owner.equipment.CheckItemExpire();
    Assert.Equal(updates + 1, owner.armorUpdates);

    // With the vest expired the whole 30 lands: 80 drops to 50.
    owner.destructible.DealDamage(new DamageInfo(30f, 0f, 0f, Vector3.zero, Vector3.forward, null, null));
    Assert.Equal(50f, owner.destructible.GetHealthValue());
  }

  // ---- pickups ----

  [Fact]
  public void HealthIsSharedAndRefusedAtFullHealth() {
    UserPlayer full = BuildUser("Full");
    UserPlayer hurt = BuildUser("Hurt");
    hurt.destructible.health.value = 50f;
    level.users = new[] { full, hurt };
    HealthPickup medkit = MakePickup<HealthPickup>("Medkit");
    medkit.amount = 40;

    // Touched by the full user the medkit is refused: it stays and the hurt user is unchanged.
    full.pickups.Touch(medkit.gameObject);
    PlayerLoop.RunFrame();
    Assert.True(medkit != null);
    Assert.Equal(50f, hurt.destructible.GetHealthValue());

    // Touched by the hurt user, the 40 is split between the two users, 20 each: 50 rises to 70
    // while the full user stays capped at 100, and only the gained amount is shown.
    hurt.pickups.Touch(medkit.gameObject);
    Assert.Equal(70f, hurt.destructible.GetHealthValue());
    Assert.Equal(100f, full.destructible.GetHealthValue());
    Assert.Contains("+20 health", ShownTexts());
    Assert.True(medkit == null);
  }

  [Fact]
  public void AmmoIsSharedByTheUsersAndReportsFullWithTheirMutations() {
    // The content's mutation setups supply the MoreAmmo and SupplyHeal effects.
    settings.mutationSetups = Content.Mutations;
    UserPlayer empty = BuildUser("Empty");
    UserPlayer stocked = BuildUser("Stocked");
    level.users = new[] { empty, stocked };
    AmmoContainer emptyBullets = GiveGun(empty);
    AmmoContainer fullBullets = GiveGun(stocked);
    // The stocked user's gun is filled to 100; the other's starts empty.
    fullBullets.FillAmmo();
    // Each user gets one remaining mutation and spends it on the given type.
    foreach (var (user, mutation) in new[] { (empty, MutationType.MoreAmmo), (stocked, MutationType.SupplyHeal) }) {
      user.mutations.Initialize();
      user.mutations.IncreaseMutationsRemaining();
      user.mutations.SelectMutation(mutation);
    }
    stocked.destructible.health.value = 50f;
    AmmoPickup box = MakePickup<AmmoPickup>("Bullets");
    box.value = 20f;
    box.supplyHeal = 10;

    // The box's 20 is split between the two users: the empty gun's share of 10 grows by a fifth to
    // 12, and the full gun takes nothing.
    empty.pickups.Touch(box.gameObject);

    Assert.Equal(12, emptyBullets.GetCount()); // a fifth more
    Assert.Equal(100, fullBullets.GetCount());
    Assert.Equal(70f, stocked.destructible.GetHealthValue()); // twice the supply heal at full ammo
    List<string> shown = ShownTexts();
    Assert.Contains("+12 bullets", shown);
    Assert.Contains("Ammo full!", shown);
    Assert.True(box == null);
  }

  [Fact]
  public void AResourceCrateOpensOnceIntoAnItemOfItsResource() {
    // The callback gives every copy of the prefab level 1.
    EmptyItem gun = Assets.Prefab<EmptyItem>("Gun", item => item.level = 1);
    gun.pickupPrefab = Assets.Prefab<ItemPickup>("Gun Pickup", p => {
      p.body = p.gameObject.AddComponent<Rigidbody>();
      p.prefab = gun;
      p.resourceType = ResourceType.WeaponsBullet;
    });
    // The gun is the only held item the crate can draw.
    settings.heldItems = new List<HeldItem> { gun };
    DifficultySetup difficulty = new GameObject("Difficulty").AddComponent<DifficultySetup>();
    // With weights 0 then 1 only the second entry can be drawn.
    difficulty.userItemLevelWeights = new[] { 0f, 1f };
    settings.difficulties = new[] { difficulty };
    settings.areaSetups = new[] { new GameSettings.AreaSetup() };
    UserPlayer user = BuildUser("User");
    CratePickup crate = MakePickup<CratePickup>("Crate");
    crate.transform.parent = level.outsideRoot;
    // Content appears at the crate itself.
    crate.contentAnchor = crate.transform;
    crate.resource = true;
    crate.resourceType = ResourceType.WeaponsBullet;

    Assert.True(crate.CanUse(user));
    // Using the crate drops one item pickup of the gun under the outside root, launched upward,
    // after which the crate cannot be used again.
    crate.Use(user);

    ItemPickup content = level.outsideRoot.GetComponentsInChildren<ItemPickup>().Single();
    Assert.Same(gun, content.prefab);
    Assert.True(content.body.velocity.y > 0f);
    Assert.False(crate.CanUse(user));
  }

  /// <summary>
  /// Puts an inactive gun with one bullet container into setup 0's left hand and returns the
  /// container; the names are those the ammo message uses, as in "+12 bullets".
  /// </summary>
  AmmoContainer GiveGun(UserPlayer user) {
    var gunObject = new GameObject("Gun");
    gunObject.SetActive(false);
    WeaponItem gun = gunObject.AddComponent<WeaponItem>();
    AmmoContainer bullets = gunObject.AddComponent<AmmoContainer>();
    bullets.ammoType = AmmoType.Bullet;
    bullets.nameSingular = "bullet";
    bullets.namePlural = "bullets";
    gun.ammoContainers = new List<AmmoContainer> { bullets };
    user.equipment.GetSetup(0).SetItem(gun, true, false);
    return bullets;
  }

  [Fact]
  public void ALaunchedPickupWaitsItsDelayAndServesOnlyItsBoundUser() {
    UserPlayer owner = BuildUser("Owner");
    UserPlayer other = BuildUser("Other");
    HealthPickup liquor = MakePickup<HealthPickup>("Liquor");
    // Both users are hurt, so only the binding decides who may use it.
    owner.destructible.health.value = other.destructible.health.value = 10f;

    liquor.SetUserBound(owner);
    liquor.LaunchAtRandom();
    // Just launched, it flies upward and cannot be used yet.
    Assert.False(liquor.CanUse(owner));
    Assert.True(liquor.body.velocity.y > 0f);

    // After 60 frames the delay has passed, for the owner only.
    PlayerLoop.RunFrames(60);
    Assert.True(liquor.CanUse(owner));
    Assert.False(liquor.CanUse(other));
  }

  [Fact]
  public void ExperienceCounts() {
    settings.xpRequirementFactor = 30;
    UserPlayer user = BuildUser("User");
    level.users = new[] { user };
    ExperiencePickup orb = MakePickup<ExperiencePickup>("Orb");
    orb.amount = 5;

    // The second touch adds nothing: the orb counts once.
    user.pickups.Touch(orb.gameObject);
    user.pickups.Touch(orb.gameObject);

    Assert.Equal(5, session.progression.experience);
  }

  // ---- mutations ----

  [Fact]
  public void AMutationIsPickedFromTheOfferCoolsDownAfterUseAndIsSavedWithTheUser() {
    // Plays the host's game to get a real user's mutations.
    MutationManager mutations = WeaponsTests.Play().mutations;
    mutations.IncreaseMutationsRemaining();
    // The types the user can select are the ones offered.
    List<MutationType> offered = Content.Mutations.Select(m => m.type).Where(mutations.CanSelectMutationType).ToList();
    Assert.Equal(4, offered.Count); // settings.mutationsInSelection of the shuffled ones
    mutations.SelectMutation(offered[0]);
    // Picking spends the one remaining mutation.
    Assert.True(mutations.HasMutation(offered[0]) && !mutations.CanMutate());

    // Saves after the first pick; the second pick is then undone by reading the saved state back.
    var saved = new System.IO.MemoryStream();
    mutations.WriteMutationsState(saved);
    mutations.IncreaseMutationsRemaining();
    mutations.SelectMutation(offered[1]);
    saved.Position = 0;
    mutations.ReadMutationsState(saved);
    Assert.Equal(new[] { offered[0] }, mutations.GetActiveMutations());

    Assert.False(mutations.TryUseMutation(offered[1])); // not taken
    // Except drops whichever of Dodging and Bouncing was already taken as offered[0], so none is
    // selected twice.
    foreach (MutationType type in new[] { MutationType.Dodging, MutationType.Bouncing }.Except(offered.Take(1))) {
      mutations.IncreaseMutationsRemaining();
      mutations.SelectMutation(type);
    }
    // Dodging works once and then cools down.
    Assert.True(mutations.TryUseMutation(MutationType.Dodging));
    Assert.False(mutations.TryUseMutation(MutationType.Dodging)); // on cooldown
    Assert.True(mutations.TryUseMutation(MutationType.Bouncing) && mutations.TryUseMutation(MutationType.Bouncing)); // every shot
    // 190 frames outlast the cooldown.
    PlayerLoop.RunFrames(190);
    Assert.True(mutations.TryUseMutation(MutationType.Dodging));
  }

  // ---- mutants ----

  [Fact]
  public void RandomizedBagDrawsByWeightAndEmpties() {
    int heavy = 0;
    for (int i = 0; i < 400; i++) {
      // A new bag per draw with weights 1, 3 and 0: heavy should win about 3 draws in 4, 300 of
      // 400, with 260 to 340 allowed for chance.
      var bag = new RandomizedBag<string>(new Dictionary<string, float> { { "light", 1f }, { "heavy", 3f }, { "never", 0f } }, false);
      if (bag.Extract() == "heavy") heavy++;
    }
    Assert.InRange(heavy, 260, 340);

    // With only zero weights each item is still drawn once, in either order, and a third draw
    // throws because the bag is empty.
    var zeros = new RandomizedBag<string>(new Dictionary<string, float> { { "a", 0f }, { "b", 0f } }, false);
    var drawn = new HashSet<string> { zeros.Extract(), zeros.Extract() };
    Assert.Equal(new HashSet<string> { "a", "b" }, drawn);
    Assert.Throws<UnityException>(() => zeros.Extract());
  }

  [Fact]
  public void AKillerPlansToTakeTheUsersBetterItemAndTakesIt() {
    UserPlayer user = BuildUser("User");
    EmptyItem gun = MakeHeld("Gun", false);
    // A level-2 gun in the user's left hand.
    gun.level = 2;
    gun.pickupPrefab = Assets.Prefab<ItemPickup>("Gun Pickup", p => p.body = p.gameObject.AddComponent<Rigidbody>());
    user.equipment.PickupHeldItem(gun, true);

    AIPlayer mutant = BuildCharacter<AIPlayer>("Mutant", false);
    var bodyObject = new GameObject("Mutant Body");
    bodyObject.SetActive(false);
    MutantBody body = bodyObject.AddComponent<MutantBody>();
    body.equipment = mutant.equipment;
    body.ragdoll = bodyObject.AddComponent<CharacterRagdoll>();
    body.defaultSkin = bodyObject.AddComponent<SkinnedMeshRenderer>();
    // The body is initialized from the mutant's parts while its own object is inactive.
    body.Initialize(mutant, mutant.destructible, mutant.aliveColliders, bodyObject.transform);
    EmptyItem club = MakeHeld("Club", false);
    EmptyItem plank = MakeHeld("Plank", false);
    mutant.equipment.PickupHeldItem(club, true);
    mutant.equipment.PickupHeldItem(plank, false);

    body.PrepareToPickupUserItems(user);

    // One plan: the key is the mutant's socket, its right hand, and the value the user's socket
    // holding the gun.
    KeyValuePair<ItemSocket, ItemSocket> planned = Assert.Single(body.GetItemsPickedupFromUser());
    Assert.False(planned.Key.primaryItem);
    Assert.Same(gun, planned.Value.GetItem());
    // Only the right hand needs room.
    Assert.True(body.NeedsRoomForItem(0, false));
    Assert.False(body.NeedsRoomForItem(0, true));

    // Carrying out the plan and running a frame moves the gun.
    body.OnPickupUserItems();
    PlayerLoop.RunFrame();

    // The gun replaces the plank in the right hand, the club stays, the user's hand is emptied and
    // the plank is destroyed.
    Assert.Same(gun, mutant.equipment.GetItem(0, false));
    Assert.Same(club, mutant.equipment.GetItem(0, true));
    Assert.Null(user.equipment.GetItem(0, true));
    Assert.True(plank == null);
  }

  [Fact]
  public void LiquorDropsOnlyForAUserWithAReadyKillHeal() {
    MutationSetup killHeal = new GameObject("Kill Heal").AddComponent<MutationSetup>();
    killHeal.type = MutationType.KillHeal;
    // KillHeal with a 5 s delay is the only mutation the settings know.
    killHeal.delay = 5f;
    settings.mutationSetups = new[] { killHeal };
    var cameraObject = new GameObject("Camera");
    cameraObject.SetActive(false);
    // The level gets a camera controller with a boss intro, both on an inactive object.
    level.cameraControl = cameraObject.AddComponent<CameraController>();
    level.cameraControl.bossIntro = cameraObject.AddComponent<BossIntroduction>();
    UserPlayer drinker = BuildUser("Drinker");
    UserPlayer sober = BuildUser("Sober");
    level.users = new[] { drinker, sober };
    // Each user's mutations are initialized and given a liquor prefab with a Rigidbody.
    foreach (UserPlayer user in level.users) {
      user.mutations.Initialize();
      user.liquorPrefab = Assets.Prefab<HealthPickup>("Liquor", p => p.body = p.gameObject.AddComponent<Rigidbody>());
    }
    // Only the drinker takes KillHeal.
    drinker.mutations.IncreaseMutationsRemaining();
    drinker.mutations.SelectMutation(MutationType.KillHeal);

    var mutant = new GameObject("Mutant");
    mutant.transform.parent = level.outsideRoot;
    AIDrops drops = mutant.AddComponent<AIDrops>();
    drops.root = mutant.transform;
    drops.ammoDropChance = 0f;
    // Ammo never drops, while liquor always may.
    drops.liquourDropChance = 1f;
    drops.experienceSpawner = mutant.AddComponent<PickupSpawner>();

    // Two spawn calls still leave a single liquor, as Single checks.
    drops.SpawnDrops();
    drops.SpawnDrops();

    HealthPickup liquor = level.outsideRoot.GetComponentsInChildren<HealthPickup>().Single();
    // Both users are hurt, so only the liquor's binding decides.
    drinker.destructible.health.value = sober.destructible.health.value = 10f;
    // 60 frames pass the launch delay.
    PlayerLoop.RunFrames(60);
    Assert.True(liquor.CanUse(drinker));
    Assert.False(liquor.CanUse(sober));
  }

  [Fact]
  public void ItemsWorthCountsATwoHandedItemAlone() {
    EmptyItem one = MakeHeld("One", false);
    one.level = 1;
    EmptyItem two = MakeHeld("Two", false);
    two.level = 1;
    EmptyItem big = MakeHeld("Big", true);
    big.level = 2;

    // Two one-handed level-1 items are worth 400, and one of them beside an empty hand 200.
    Assert.Equal(400f, MutantBody.ComputeItemsWorth(new HeldItem[] { one, two }));
    // A level-1 item beside a two-handed level-2 one gives 300.
    Assert.Equal(300f, MutantBody.ComputeItemsWorth(new HeldItem[] { one, big }));
    Assert.Equal(200f, MutantBody.ComputeItemsWorth(new HeldItem[] { one, null }));
  }

  // ---- the host's items ----

  [Fact]
  public void TooltipsListTheWeaponsAndTheDurability() {
    Scenes.Register();
    HeldItem shotgun = Object.Instantiate(Content.Weapon("Shotgun"));
    string tooltip = shotgun.BuildItemTooltip();

    // The name in bold, the description in italics, then the primary weapon's stats, with the
    // projectile count ending the text.
    Assert.StartsWith("<b>Shotgun</b>\n\n<i>A plain shotgun.</i>\n\n<color=#FFC28C>Primary:</color>\nCooldown: 0.8s\nProjectile Damage: 6", tooltip);
    Assert.EndsWith("Projectile Count: 5", tooltip);
    Assert.Equal("Two-Handed Weapon", shotgun.GetClassification());
    // An armor tooltip ends with its durability.
    Assert.EndsWith("\n\nDurability: 100", Object.Instantiate(Content.Armors[1]).BuildItemTooltip());
  }

  [Fact]
  public void AShieldTakesWhatItCanPassesTheRestAndBlocksAgainOnceHealed() {
    Scenes.Register();
    TestPlayer holder = BuildCharacter<TestPlayer>("Holder", false);
    // The holder gets a Rigidbody and is activated, and a frame runs before the shield is hit.
    holder.body = holder.gameObject.AddComponent<Rigidbody>();
    var shield = holder.equipment.TryCopyItem((ShieldItem)Content.Weapon("Shield"));
    holder.equipment.PickupHeldItem(shield, false);
    holder.gameObject.SetActive(true);
    PlayerLoop.RunFrame();

    // 80 damage to the shield; CheckItemExpire then applies the break.
    shield.damageTarget.destructible.DealDamage(new DamageInfo(80f, 0f, 0f, Vector3.zero, Vector3.forward, null, null));
    holder.equipment.CheckItemExpire();

    // From 100 the holder is at 80: the shield took what it could and the remaining 20 passed
    // through.
    Assert.Equal(80f, holder.destructible.GetHealthValue());
    // The broken shield stays in hand with its blocker off, and healing 10 turns the blocker on
    // again.
    Assert.False(shield.blocker.enabled);
    Assert.Same(shield, holder.equipment.GetItem(0, false));
    shield.damageTarget.destructible.Heal(10f);
    Assert.True(shield.blocker.enabled);
  }

  [Fact]
  public void AnAmmoPickupRepairsADamagedShield() {
    Scenes.Register();
    UserPlayer user = BuildUser("User");
    level.users = new[] { user };
    var shield = user.equipment.TryCopyItem((ShieldItem)Content.Weapon("Shield"));
    user.equipment.PickupHeldItem(shield, false);
    shield.damageTarget.destructible.health.value = 30f;

    // Touching a copy of the first ammo pickup repairs the held shield.
    user.pickups.Touch(Object.Instantiate(Content.AmmoPickups[0]).gameObject);

    Assert.Equal(36f, shield.damageTarget.destructible.GetHealthValue()); // its 30 at 5 a point
    Assert.Contains("+6 Shield Repair", ShownTexts());
  }

  [Fact]
  public void EquipmentIsSavedAndRestoredWithItsAmmoAndArmor() {
    Scenes.Register();
    // The full content lists let the reader find items again when restoring.
    settings.heldItems = Content.Weapons.ToList();
    settings.armorItems = Content.Armors.ToList();
    UserPlayer saved = BuildUser("Saved");
    var pistol = saved.equipment.TryCopyItem((WeaponItem)Content.Weapon("Pistol"));
    saved.equipment.PickupHeldItem(pistol, true);
    // Using 25 of the pistol's 60 rounds leaves 35, which the restored copy must show.
    pistol.ammoContainers[0].Use(25);
    Dress(saved.equipment.dressform);
    saved.equipment.PickupArmorItem(saved.equipment.TryCopyItem(Content.Armors[0]));
    // Armor at 20 health comes back with a ratio of 0.4, that is 20 of a 50-point maximum.
    saved.equipment.GetActiveArmor().destructible.health.value = 20f;
    var stream = new System.IO.MemoryStream();
    saved.equipment.WriteEquipmentState(stream);

    UserPlayer restored = BuildUser("Restored");
    // The restored user needs a dressed body for the armor to go back on.
    Dress(restored.equipment.dressform);
    stream.Position = 0;
    // The stream is rewound before reading.
    restored.equipment.ReadEquipmentState(stream);

    var item = (WeaponItem)restored.equipment.GetItem(0, true);
    Assert.Equal("Pistol", item.name);
    Assert.Equal(35, item.ammoContainers[0].GetCount());
    Assert.Null(restored.equipment.GetItem(0, false));
    Assert.Equal(0.4f, restored.equipment.GetActiveArmor().GetDurabilityRatio(), 3);
  }

  // ---- in the host's game (WeaponsTests.Play: from the menu into the first area) ----

  static void Tap(KeyCode key) {
    // Holds the key for two frames and releases it for two, so the game sees both the press and
    // the release before the test reads the result.
    InputState.SetKey(key, true);
    PlayerLoop.RunFrames(2);
    InputState.SetKey(key, false);
    PlayerLoop.RunFrames(2);
  }

  [Fact]
  public void EquipPrimaryTakesTheNearestPickupIntoTheHandThenOpensACrate() {
    UserPlayer user = WeaponsTests.Play();
    Tap(KeyCode.Q); // nothing selected: the hand's item trades places with the other setup's
    Assert.Equal("Pistol", user.equipment.GetItem(1, true).name);
    Assert.True(user.equipment.GetItem(0, true).IsFallback());
    // Q again swaps the pistol back into setup 0.
    Tap(KeyCode.Q);
    Vector3 at = user.transform.position;
    // The shotgun lies about 0.94 units away, the root of 0.5 squared plus 0.8 squared, and the
    // laser about 1.98, the root of 1.4 squared twice, so the shotgun is the nearer and is
    // selected.
    var shotgun = Object.Instantiate(Content.Weapon("Shotgun").pickupPrefab, at + new Vector3(0.5f, 0, 0.8f), Quaternion.identity);
    var laser = Object.Instantiate(Content.Weapon("Laser").pickupPrefab, at + new Vector3(-1.4f, 0, 1.4f), Quaternion.identity);
    // Three frames let the selection update.
    PlayerLoop.RunFrames(3);
    Assert.Same(shotgun, user.pickups.GetSelectedPickup());

    Tap(KeyCode.Q);
    Assert.Equal("Shotgun", user.equipment.GetItem(0, true).name);
    Assert.Equal("Pistol", user.equipment.GetItem(1, true).name); // both hands stashed in the other setup
    Assert.Equal("Machete", user.equipment.GetItem(1, false).name);
    Assert.Equal("Shotgun", WeaponsTests.Shown("Hud0Setup0HandLeftName"));
    // The taken shotgun's pickup is hidden, while the laser stays.
    Assert.False(shotgun.gameObject.activeSelf);
    Assert.True(laser.gameObject.activeSelf);

    // The crate is also about 0.94 away, now the nearest remaining pickup.
    var crate = Object.Instantiate(Content.Crate(ResourceType.WeaponsBullet), at + new Vector3(0.8f, 0, -0.5f), Quaternion.identity);
    crate.resource = true;
    PlayerLoop.RunFrames(3);
    Tap(KeyCode.Q);
    // Opened once, the crate drops a bullet-weapon item pickup and cannot be used again.
    Assert.False(crate.CanUse(user));
    Assert.Contains(Object.FindObjectsOfType<ItemPickup>(), p => p.resourceType == ResourceType.WeaponsBullet); // the crate's content
  }

  [Fact]
  public void TheTutorialsRackSignsLightOnceTheirWeaponsAreTakenWhichDropLikeAnyOther() {
    Persistency.CompletedTutorial1.value = true; // the user wakes in the building and takes both racks' weapons
    WeaponsTests.Play();
    Level.current.OnCompletedLevel();
    // After the first area is completed the tutorial scene is loaded.
    SceneManager.LoadScene("Tutorial");
    PlayerLoop.RunFrames(10);
    EquipAnimatorBool[] signs = Object.FindObjectsOfType<EquipAnimatorBool>();
    Assert.Equal(2, signs.Length);
    Assert.All(signs, sign => Assert.True(sign.animator.GetBool("State") && !sign.pickup.gameObject.activeSelf));
    // A two-handed launcher next: the full backpack drops a rack's weapon, whose pickup is thrown back into the world.
    Equipment equipment = Level.current.users[0].equipment;
    // The two-handed launcher goes into the left hand while the backpack is full.
    equipment.PickupHeldItem(equipment.TryCopyItem(Content.Weapon("Launcher")), true);
    Assert.Contains(signs, sign => sign.pickup.gameObject.activeSelf && !sign.pickup.body.isKinematic);
  }

  [Fact]
  public void AFallenUsersCorpseGivesUpItsStashedItemsOnce() {
    Scenes.Register();
    SceneManager.LoadScene("Menu");
    PlayerLoop.RunFrame();
    // The play session is spawned directly rather than started from the menu.
    PlaySession session = Spawner.Spawn(Content.PlaySessionPrefab);
    PlayerLoop.RunFrame();
    session.TravelToArea(1);
    PlayerLoop.RunFrames(3);
    Equipment fallen = Level.current.users[0].equipment;
    fallen.PickupHeldItem(fallen.TryCopyItem(Content.Weapon("Shotgun")), true); // the pistol and machete go to the stash
    // The death with these items is logged; after the restart, area 1 holds the fallen user's
    // corpse.
    GameSession.current.persistency.LogUserDeath(Level.current.users[0]);
    session.RestartGame();
    PlayerLoop.RunFrames(3);
    Level.current.OnCompletedLevel();
    session.TravelToArea(1);
    PlayerLoop.RunFrames(3);
    UIInteraction.Click(GameObject.Find("LoadingReturn"));
    UserPlayer user = Level.current.users[0];
    CorpsePickup corpse = Object.FindObjectOfType<CorpsePickup>();
    // Half a unit from the corpse, which becomes the selected pickup.
    user.transform.position = corpse.transform.position + Vector3.right * 0.5f;
    PlayerLoop.RunFrames(3);
    Assert.Same(corpse, user.pickups.GetSelectedPickup());

    // Q opens the corpse, which cannot be used a second time.
    Tap(KeyCode.Q);
    Assert.False(corpse.CanUse(user));
    // Both stashed items lie within 3 units of it, sorted by name.
    Assert.Equal(new[] { "Machete", "Pistol" }, Object.FindObjectsOfType<ItemPickup>().Where(p => Vector3.Distance(p.transform.position, corpse.transform.position) < 3).Select(p => p.popupName).OrderBy(n => n));
  }

  [Fact]
  public void ADroppedPickupFlickersThenVanishes() {
    UserPlayer user = WeaponsTests.Play();
    // Dropped 8 units away so the user does not take it.
    AmmoPickup drop = Object.Instantiate(Content.AmmoDrop, user.transform.position + new Vector3(8, 0, 0), Quaternion.identity);
    var timed = drop.GetComponent<TimedPickup>();
    // One second of waiting, then one second of flickering.
    timed.delayDuration = timed.flickerDuration = 1f;
    var model = drop.GetComponentInChildren<MeshRenderer>();

    // At 55 frames, still within the delay, the model shows.
    PlayerLoop.RunFrames(55);
    Assert.True(model.enabled);
    int flickers = 0;
    // Counts every change of the model's visibility until the pickup is destroyed, which Unity's
    // == null detects.
    for (bool shown = true; drop != null; PlayerLoop.RunFrame()) {
      if (model.enabled != shown) flickers++;
      shown = model.enabled;
    }
    // Between 10 and 20 changes over the flicker second.
    Assert.InRange(flickers, 10, 20);
  }
}

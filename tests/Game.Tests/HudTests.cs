using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The in-game UI: the host's "IngameUI" scene loaded additively, as Level.Awake loads it. Until [boot], [session]
/// and [players] land, Stage gives it what it needs from them: a GameSession with its settings (one character, four
/// areas), the IntroAudio, a PlaySession, and a Level that is never woken (its Awake would generate an area) holding
/// users made by UserPlayer.InitializeNewUser.
/// </summary>
public class HudTests : EngineTest {
  static Sprite Blank => Content.BlankSprite("blank");

  static Level Stage(int userCount) {
    Scenes.Register();
    Persistency.LocalUserCount.value = userCount;
    var boot = new GameObject("GameSession");
    boot.SetActive(false);
    var settings = boot.AddComponent<GameSettings>();
    settings.hints = new[] { "Reload before you run dry." };
    settings.menuSceneName = "Menu";
    settings.areaSetups = new[] { 0, 1, 1, 2 }.Select((depth, i) => new GameSettings.AreaSetup {
      depth = depth, referenceName = "Area" + i, area = new GameObject("AreaInfo" + i).AddComponent<AreaInfo>() }).ToArray();
    settings.resourceTypeInfos = new[] { new GameSettings.ResourceTypeInfo { resourceType = ResourceType.Undefined } };
    settings.playableCharacters = new[] { ("PlayableCharacter1", 0), ("Runner", 0), ("Veteran", 1000) }.Select(c => {
      var character = boot.AddComponent<CharacterClassSetup>();
      character.characterId = character.title = c.Item1;
      character.requiredPoints = c.Item2;
      character.presentationTexts = new[] { "Fast.", "Free." };
      character.faceSprites = character.eyesSprites = character.mouthSprites = new[] { new PortraitSprite { aliveSprite = Blank, deadSprite = Blank } };
      if (c.Item1 != "PlayableCharacter1") character.armorItem = Assets.Prefab<ArmorItem>(c.Item1 + "Vest", a => {
        a.shortName = a.unlockId = c.Item1 + "Vest";
        a.icon = Blank;
        a.destructible = a.gameObject.AddComponent<Destructible>();
        a.destructible.health = a.gameObject.AddComponent<HealthContainer>();
      });
      return character;
    }).ToArray();
    var game = boot.AddComponent<GameSession>();
    game.settings = settings;
    game.persistency = boot.AddComponent<Persistency>();
    game.persistency.eventLog = boot.AddComponent<EventLog>();
    game.inputSetup = boot.AddComponent<InputSetup>();
    game.inputSetup.fallbackJoystickSetup = boot.AddComponent<JoystickSetup>();
    game.inputSetup.fallbackJoystickSetup.assignments = System.Enum.GetValues<InputType>().Select(type => new InputSetup.InputAssignment {
      type = type, isKey = type < InputType.JoystickAimLeft, keyCode = KeyCode.JoystickButton0 + (int)type,
      axis = type == InputType.JoystickAimLeft ? "+Joystick X" : "-Joystick Y" }).ToArray();
    var mutation = boot.AddComponent<MutationSetup>();
    mutation.type = MutationType.MoreAmmo;
    mutation.title = "More Ammo";
    mutation.delay = 1;
    mutation.iconSingleUser = Blank;
    mutation.iconsMultiUser = new[] { Blank, Blank };
    settings.mutationSetups = new[] { mutation };
    game.analytics = boot.AddComponent<UnityAnalyticsIntegration>();
    game.achievements = boot.AddComponent<Achievements>();
    game.characterSeeds = new int[2];
    var audio = boot.AddComponent<IntroAudio>();
    audio.mainMenuMusic = audio.defaultMenuMusic = audio.mutateMenuMusic = audio.arrivalMusic = boot.AddComponent<AudioSource>();
    boot.SetActive(true);
    new GameObject("PlaySession").AddComponent<PlaySession>();
    PlayerLoop.RunFrame();

    var levelObject = new GameObject("Level");
    levelObject.SetActive(false);
    var level = levelObject.AddComponent<Level>();
    level.audioLoops = levelObject.AddComponent<IngameAudioLoops>();
    new GameObject("Main Camera", typeof(Camera)) { tag = "MainCamera" };
    level.mapController = levelObject.AddComponent<MapController>();
    level.mapController.mapCamera = levelObject.AddComponent<Camera>();
    level.users = Enumerable.Range(0, userCount).Select(User).ToArray();
    level.floatingText = IngameUIScene.FloatingText(null);
    Level.current = level;
    SceneManager.LoadScene("IngameUI", LoadSceneMode.Additive);
    PlayerLoop.RunFrame();
    IngameUI.current.InitializeUI();
    PlayerLoop.RunFrame();
    return level;
  }

  static UserPlayer User(int index) {
    var root = new GameObject("User" + index);
    root.SetActive(false);
    var user = root.AddComponent<UserPlayer>();
    user.destructible = root.AddComponent<Destructible>();
    user.destructible.health = root.AddComponent<HealthContainer>();
    user.userBody = root.AddComponent<UserBody>();
    user.userBody.animator = root.AddComponent<Animator>();
    user.userBody.infoTarget = root.transform;
    user.terrainAim = new GameObject("Aim" + index).AddComponent<TerrainCursor>();
    user.terrainAim.enabled = false;
    var equipment = user.equipment = root.AddComponent<Equipment>();
    equipment.aimLeft = root.AddComponent<LookAt>();
    equipment.aimRight = root.AddComponent<LookAt>();
    user.mutations = new GameObject("Mutations" + index).AddComponent<MutationManager>();
    user.mutations.Initialize();
    user.InitializeNewUser(index);
    return user;
  }

  [Fact]
  public void EachUserGetsAHudThatFadesIn() {
    Level level = Stage(2);
    IngameUI ui = IngameUI.current;

    Assert.Equal(2, ui.huds.Length);
    Assert.Equal(new[] { "Hud1", "Hud2" }, ui.huds.Select(h => h.name));
    Assert.True(ui.nemesesUiMultiUser.gameObject.activeSelf);
    Assert.False(ui.nemesesUiSingleUser.gameObject.activeSelf);
    Assert.True(ui.fadeOverlay.image.color.a > 0.5f);
    PlayerLoop.RunFrames(40);
    Assert.Equal(0, ui.fadeOverlay.image.color.a, 3);
  }

  [Fact]
  public void LoadingAnAreaShowsTheLoadingDialogUntilTheUserReturns() {
    Stage(1);
    SceneManager.RegisterScene("Outpost", () => new GameObject("Outpost"));
    LoadingDialogUI loading = IngameUI.current.dialogs.loadingDialog;

    IngameUI.current.LoadArea("Outpost", 1);
    Assert.True(loading.IsShowing());
    Assert.Equal("Loading", loading.headerLabel.text);
    Assert.StartsWith(loading.hintPrefix, loading.hintText.text);
    PlayerLoop.RunFrames(2);
    Assert.NotNull(GameObject.Find("Outpost"));
    Assert.Equal("Loaded", loading.headerLabel.text);
    Assert.Equal(0, Time.timeScale);
    Assert.True(UIInteraction.Click(loading.returnButton.gameObject));
    Assert.False(loading.IsShowing());
    Assert.Equal(1, Time.timeScale);
  }

  [Fact]
  public void DeathEndsInTheSummaryWhoseMenuButtonLoadsTheMenu() {
    Level level = Stage(1);
    IngameUI ui = IngameUI.current;
    ui.InitializeUserInfo(level.users, false);
    ui.userStats.SetupUserStats(false);

    ui.OnDeathCamEnded();
    PlayerLoop.RunFrame();
    Assert.True(ui.summaryScreen.isActiveAndEnabled);
    Assert.Equal("<i>You died here.</i>", ui.summaryScreen.map.buttons[0].tooltipText.text);
    Assert.False(ui.userStats.gameObject.activeSelf);
    PlayerLoop.RunFrames(100); // 1.25 s before the stats, then a line each quarter second
    Assert.Equal(new[] { "Time", "Areas" }, ui.userStats.lines.Where(l => l.gameObject.activeSelf).Select(l => l.headerText.text));
    Assert.Equal("Deceased", ui.userInfoUi.headerLabel.text);
    PlayerLoop.RunFrames(90);
    Assert.All(ui.userStats.lines, l => Assert.True(l.gameObject.activeSelf));
    UIInteraction.Click(GameObject.Find("CharacterUnlockReturn"));
    Assert.True(ui.summaryScreen.buttonRoot.activeInHierarchy);

    UIInteraction.Click(GameObject.Find("SummaryMenu"));
    Assert.True(ui.dialogs.loadingDialog.IsShowing());
    PlayerLoop.RunFrames(2);
    Assert.Null(IngameUI.current);
  }

  [Fact]
  public void TheSummaryPresentsEachUnlockedCharacterOnceAndUnlocksItsItems() {
    Stage(1);
    IngameUI ui = IngameUI.current;
    ui.OnWinCamEnded();
    PlayerLoop.RunFrames(190);

    Assert.True(ui.summaryScreen.winRoot.activeSelf);
    Assert.True(ui.dialogs.characterUnlockDialog.IsShowing());
    Assert.Equal("Unlocked: Runner", ui.dialogs.characterUnlockDialog.headerText.text);
    Assert.Equal(new[] { "PlayableCharacter1", "Runner" }, Persistency.CharactersPresented.value);
    Assert.True(Persistency.IsItemUnlocked("RunnerVest"));
    Assert.False(Persistency.IsItemUnlocked("VeteranVest"));
  }

  [Fact]
  public void AFloatingMessageWaitsForTheOneBeforeIt() {
    Level level = Stage(1);
    level.DisplayFloatingText("12", Vector3.zero);
    level.DisplayEvadedText(Vector3.right);
    AnimatedTextUI[] texts = level.floatingText.texts;

    PlayerLoop.RunFrame();
    Assert.Equal("12", texts[0].text.text);
    Assert.False(texts[1].gameObject.activeSelf);
    PlayerLoop.RunFrames(13); // the 0.2 s delay
    Assert.Equal("Dodged!", texts[1].text.text);
    Assert.Equal(Vector3.right + Vector3.up, texts[1].transform.position);
    PlayerLoop.RunFrames(60);
    Assert.False(texts[0].gameObject.activeSelf);
  }

  [Fact]
  public void TheSecondUsersMutationIsPickedWithTheirJoystickAlone() {
    InputState.SetJoysticks(new[] { "Pad" });
    Level level = Stage(2);
    MutationManager mutations = level.users[1].mutations;
    mutations.IncreaseMutationsRemaining();
    MutateDialog2UI dialog = IngameUI.current.dialogs.mutateDialog;
    var input = (AdvancedInputModule)IngameUI.current.inputModule;

    dialog.SetUser(level.users[1]);
    dialog.OpenDialog();
    Assert.Equal("More Ammo", dialog.optionTitles[0].text);
    Assert.False(dialog.optionButtons[1].gameObject.activeSelf);
    Assert.Equal(new[] { false, false, true, false }, new[] { input.mouseActive }.Concat(input.inputsActive.Take(3)));
    UIInteraction.Select(dialog.optionButtons[0].gameObject);
    InputState.SetKey(KeyCode.Return, true);
    PlayerLoop.RunFrame();
    Assert.True(dialog.IsShowing());
    InputState.SetKey(KeyCode.Joystick1Button0, true);
    PlayerLoop.RunFrame();

    Assert.True(mutations.HasMutation(MutationType.MoreAmmo));
    Assert.False(dialog.IsShowing());
    Assert.True(input.mouseActive && input.inputsActive.All(on => on));
    Assert.True(mutations.TryUseMutation(MutationType.MoreAmmo));
    Assert.False(mutations.TryUseMutation(MutationType.MoreAmmo));
    PlayerLoop.RunFrames(70);
    Assert.True(mutations.TryUseMutation(MutationType.MoreAmmo));
  }

  [Fact]
  public void TheTravelDialogsMapTakesTheUserToAReachableArea() {
    Stage(1);
    SceneManager.RegisterScene("Outpost", () => new GameObject("Outpost"));
    foreach (var setup in GameSession.current.settings.areaSetups) setup.area.sceneName = "Outpost";
    TravelDialogUI travel = IngameUI.current.dialogs.travelDialog;
    travel.OpenDialog();
    Assert.Equal(new[] { false, true, true, false }, travel.map.buttons.Select(b => b.reachableRoot.activeSelf));
    Assert.True(UIInteraction.Click(travel.map.buttons[2].gameObject));
    PlayerLoop.RunFrames(200);
    Assert.Equal(new[] { 0, 2 }, PlaySession.current.progression.route);
    Assert.True(IngameUI.current.dialogs.loadingDialog.IsShowing());
  }

  [Fact]
  public void TheMenusCharacterPanelDrawsItsCalloutToThePod() {
    Scenes.Register();
    SceneManager.LoadScene("Menu");
    PlayerLoop.RunFrames(5);
    InputState.SetKey(KeyCode.Escape, true);
    PlayerLoop.RunFrames(2);
    CharacterInfoUI info = Object.FindObjectsOfType<CharacterInfoUI>().First(i => i.userIndex == 0);

    Assert.True(info.line1.isActiveAndEnabled && info.line2.isActiveAndEnabled);
    Assert.Equal(0, Vector3.Distance(info.target.position, info.dot.rectTransform.position), 3);
  }
}

using System.Linq;
using UnityEngine;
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
    var portrait = new[] { new PortraitSprite { aliveSprite = Blank, deadSprite = Blank } };
    var character = boot.AddComponent<CharacterClassSetup>();
    character.characterId = character.title = "Runner";
    character.presentationTexts = new[] { "Fast." };
    character.faceSprites = character.eyesSprites = character.mouthSprites = portrait;
    settings.playableCharacters = new[] { character };
    var game = boot.AddComponent<GameSession>();
    game.settings = settings;
    game.persistency = boot.AddComponent<Persistency>();
    game.persistency.eventLog = boot.AddComponent<EventLog>();
    game.inputSetup = boot.AddComponent<InputSetup>();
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
}

/*
 * Drives the Menu scene frame by frame through the engine's player loop, then checks UI text,
 * persisted settings and play sessions. LoadMenu registers the scenes, loads Menu, runs a given
 * number of frames and caches the MainMenu. Passing fewer frames leaves the intro still playing.
 * Click, Tap and Select act through UIInteraction and InputState, and the frames run after each
 * action let the menu react before the asserts. Persistency values carry state between menu
 * actions and across Restart, which quits, resets the loop and points persistentDataPath back at
 * dataFolder, so saved values are read again. Until polls a condition for up to 400 frames.
 */
using Steamworks;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The main menu, character selection, dialogs, options and stats, through the Menu scene that host/ builds: the
/// intro plays through (or is skipped), then the menu's buttons are clicked as the host's click command does.
/// </summary>
public class MenusTests : EngineTest {
  /// <summary>
  /// Set by LoadMenu, so each Restart or reload replaces it with the new scene's instance.
  /// </summary>
  MainMenu menu;

  /// <summary>
  /// The default 100 frames let the intro finish so the menu buttons exist; the first test passes
  /// 10 to catch the intro while it is still running.
  /// </summary>
  void LoadMenu(int frames = 100) {
    Scenes.Register();
    SceneManager.LoadScene("Menu");
    PlayerLoop.RunFrames(frames);
    menu = Object.FindObjectOfType<MainMenu>();
  }

  /// <summary>
  /// The name goes into the failure message. The three frames afterwards let the menu handle the
  /// click and refresh its texts before anything reads them.
  /// </summary>
  static void Click(string name) {
    Assert.True(UIInteraction.Click(GameObject.Find(name)), "click " + name);
    PlayerLoop.RunFrames(3);
  }

  /// <summary>
  /// The key is held for exactly one frame and released on the next, so a key-down check sees one
  /// press and the release is registered before the next Tap.
  /// </summary>
  static void Tap(KeyCode key) {
    InputState.SetKey(key, true);
    PlayerLoop.RunFrame();
    InputState.SetKey(key, false);
    PlayerLoop.RunFrame();
  }

  /// <summary>
  /// GameObject.Find returns null for an absent name, so a missing label makes this throw rather
  /// than return an empty string.
  /// </summary>
  static string Text(string name) => GameObject.Find(name).GetComponent<Text>().text;

  /// <summary>
  /// Both checks are needed because a dialog can stay in the controller's stack while another
  /// dialog hides it, as Graphics hides options in the Escape test.
  /// </summary>
  bool InDialog(DialogUI dialog) => menu.dialogController.IsInDialog(dialog) && dialog.IsShowing();

  [Fact]
  public void IntroIsSkippedByAnyKeyThenTheCheatWordAllowsTheDebugDialog() {
    // Ten frames stop inside the intro, so Start is absent until Escape skips it; after that
    // canSkip is off and no dialog is open.
    LoadMenu(10);
    Assert.Null(GameObject.Find("Start"));
    Tap(KeyCode.Escape);
    Assert.NotNull(GameObject.Find("Start"));
    Assert.False(menu.canSkip);
    Assert.False(menu.dialogController.IsInDialog());

    // U alone opens nothing. Only after the typed word has been seen for a frame does U open the
    // debug dialog.
    Tap(KeyCode.U);
    Assert.False(menu.dialogController.IsInDialog());
    InputState.TypeText("astierslank");
    PlayerLoop.RunFrame();
    Tap(KeyCode.U);
    Assert.True(InDialog(menu.debugDialog));
    Assert.Equal("Steam user: Player", Text("Steam Status"));
    Click("Hide Intro Pod");
    Assert.True(Persistency.IntroHidePod.value);
    Click("Debug Return");

    // The highlight stays until Changes is clicked, which records 3 as the read change-log count
    // and removes it.
    Assert.NotNull(GameObject.Find("Changes Highlight"));
    Click("Changes");
    Assert.Equal(3, Persistency.ChangeLogsRead.value);
    Assert.Null(GameObject.Find("Changes Highlight"));

    // The Credits link is observed as the OpenURL line written to Console.Out, so output is
    // captured only around that one click and then restored.
    var log = new System.IO.StringWriter();
    var stdout = System.Console.Out;
    System.Console.SetOut(log);
    Click("Credits");
    System.Console.SetOut(stdout);
    Assert.Contains("OpenURL: http://www.studio.example#credits", log.ToString());
  }

  [Fact]
  public void AnUnknownJoystickIsPromptedForAndAllowsLocalCoop() {
    // One unrecognised joystick name makes the menu raise the confirm dialog on load, quoting the
    // name in its text.
    InputState.SetJoysticks(new[] { "Odd Pad" });
    LoadMenu();
    Assert.True(InDialog(menu.confirmDialog));
    Assert.Equal("Unknown joystick(s) registered: \nOdd Pad.\n\nSet up joystick controls?", Text("Confirm Text"));
    Click("Confirm");
    Assert.True(Persistency.JoystickRequested.value);
    Assert.True(InDialog(menu.controlsDialog));
    Click("Controls Back");
    // With a joystick present, player 2 reads inactive rather than unavailable until Local Coop
    // raises LocalUserCount to 2.
    Assert.Equal("Player 2 inactive", Text("Character Header 2"));
    Click("Local Coop");
    Assert.Equal(2, Persistency.LocalUserCount.value);
    Assert.Equal("Scavenger #2", Text("Character Header 2"));
    Click("Next Character 2");
    Assert.Equal("Brute", Text("Character Title 2"));
  }

  [Fact]
  public void ConfirmingANewGameSpawnsThePlaySessionAndTheOutroLoadsTheFirstArea() {
    // A non-empty SavedGame makes Start ask for confirmation first.
    Persistency.SavedGame.value = "saved";
    LoadMenu();
    Click("Start");
    Click("Confirm");
    // Confirming clears the save and spawns the session at once; after 60 more frames the first
    // area's scene is active and the menu is gone.
    Assert.Equal("", Persistency.SavedGame.value);
    Assert.NotNull(PlaySession.current);
    Assert.Null(GameObject.Find("Start"));
    PlayerLoop.RunFrames(60);
    Assert.Equal(PlaySession.current.GetAreaInfo(0).GetSceneName(), SceneManager.GetActiveScene().name);
    Assert.Null(Object.FindObjectOfType<MainMenu>());
  }

  [Fact]
  public void WithTheIntroUiHiddenAKeyStartsOneNewGame() {
    // With IntroHideUI set, the first Return only skips the intro, the second starts a game, and a
    // third during that game is ignored.
    Persistency.IntroHideUI.value = true;
    LoadMenu(10);
    Tap(KeyCode.Return); // skips the intro
    Assert.Null(PlaySession.current);
    Tap(KeyCode.Return);
    PlaySession session = PlaySession.current;
    Assert.NotNull(session);
    Tap(KeyCode.Return);
    Assert.Same(session, PlaySession.current); // no second game replaces it
    PlayerLoop.RunFrames(60);
    session.EndGame();
    // The wait for the menu is capped at 100 frames; if the menu never returns, the final NotSame
    // assert fails.
    for (int i = 0; i < 100 && Object.FindObjectOfType<MainMenu>() == null; i++) PlayerLoop.RunFrame();
    PlayerLoop.RunFrames(3);
    Tap(KeyCode.Return); // back in the menu, a key starts the next game
    Assert.NotSame(session, PlaySession.current);
  }

  [Fact]
  public void DecliningTheNewGameConfirmationKeepsTheSavedGame() {
    Persistency.SavedGame.value = "saved";
    LoadMenu();
    // Continue exists only because a save is present.
    Assert.NotNull(GameObject.Find("Continue"));
    Click("Start");
    Assert.True(InDialog(menu.confirmDialog));
    Assert.Equal("Start new game deleting saved session?", Text("Confirm Text"));
    // Declining leaves the save and spawns no PlaySession.
    Click("Decline");
    Assert.False(menu.dialogController.IsInDialog());
    Assert.Equal("saved", Persistency.SavedGame.value);
    Assert.Null(Object.FindObjectOfType<PlaySession>());
  }

  [Fact]
  public void EscapeOpensTheFallbackThenClosesDialogsBackDownTheStack() {
    LoadMenu();
    // With no dialog open, Escape opens options as the fallback. Each further Escape closes the
    // top dialog: Graphics first, which brings options back, then options itself.
    Tap(KeyCode.Escape);
    Assert.True(InDialog(menu.optionsDialog));
    Click("Graphics");
    Assert.False(menu.optionsDialog.IsShowing());
    Tap(KeyCode.Escape);
    Assert.True(InDialog(menu.optionsDialog));
    Tap(KeyCode.Escape);
    Assert.False(menu.dialogController.IsInDialog());
  }

  [Fact]
  public void OptionsChangeQualityVolumeAndDifficulty() {
    LoadMenu();
    Click("Options");
    Click("Graphics");
    // The label shows the new level plus one out of 6. For example, from level 3, Previous gives
    // level 2 and the label reads names[2] + " ( 3 / 6 )".
    int quality = QualitySettings.GetQualityLevel();
    Click("Previous Quality");
    Assert.Equal(quality - 1, QualitySettings.GetQualityLevel());
    Assert.Equal(QualitySettings.names[quality - 1] + " ( " + quality + " / 6 )", Text("Quality Name"));
    Assert.Equal("1280x720", Text("Resolution Name"));
    // The resolution choice and the fullscreen toggle take effect only on Apply, which sets both
    // the screen and the persisted values.
    Click("Next Resolution");
    Assert.Equal("1920x1080", Text("Resolution Name"));
    Click("Fullscreen");
    Click("Apply");
    Assert.Equal((1920, 1080, true), (Screen.width, Screen.height, Screen.fullScreen));
    Assert.Equal((1920, 1080, true), (Persistency.resolutionWidth.value, Persistency.resolutionHeight.value, Persistency.fullscreen.value));
    Click("Graphics Return");
    Click("Audio");
    // Setting the slider value raises its change callback immediately, so the volume is stored and
    // applied without running a frame.
    GameObject.Find("Master Volume").GetComponent<Slider>().value = 0.25f;
    Assert.Equal(0.25f, Persistency.masterVolume.value);
    Assert.Equal(0.25f, AudioListener.volume);
    Click("Audio Return");
    Click("Difficulty");
    // The choice stays pending: the stored difficulty is still Normal until Difficulty Return
    // commits Easy.
    Click("Easy");
    Assert.Equal(PlaySession.DifficultyLevel.Normal, Persistency.Difficulty.value);
    Click("Difficulty Return");
    Assert.Equal(PlaySession.DifficultyLevel.Easy, Persistency.Difficulty.value);
    Assert.True(InDialog(menu.optionsDialog));
  }

  [Fact]
  public void CharacterSelectionCyclesTheUsersCharacterAndShowsItsInfo() {
    LoadMenu();
    // Index 0 is the Scavenger. Next stores index 1 (Brute), and the header becomes the
    // character's name plus the user number.
    Assert.Equal("Scavenger #1", Text("Character Header 1"));
    Click("Next Character 1");
    Assert.Equal(1, Persistency.characterIndices[0].value);
    Assert.Equal("Brute", Text("Character Title 1"));
    Assert.Equal("Brute #1", Text("Character Header 1"));
    Assert.Equal("Shaky aim", Text("Modifier Text 3 1"));
    Assert.Null(GameObject.Find("Modifier 4 1"));
    // Without a joystick, player 2 reads unavailable and the Local Coop toggle cannot be used.
    Assert.Equal("Player 2 unavailable", Text("Character Header 2"));
    Assert.False(menu.localCoopToggle.interactable); // no joystick
    Assert.StartsWith("Face ", GameObject.Find("Face 1").GetComponent<Image>().sprite.name); // the portrait's layers
    Assert.True(menu.startButton.interactable);

    // Selecting an item shows its tooltip. Selecting another control hides it and may show that
    // control's own tooltip instead.
    UIInteraction.Select(GameObject.Find("Item 1 1"));
    Assert.NotNull(GameObject.Find("Item 1 1 Tooltip"));
    UIInteraction.Select(GameObject.Find("Local Coop"));
    Assert.Null(GameObject.Find("Item 1 1 Tooltip"));
    Assert.Equal("Each player needs a joystick.", Text("Local Coop Tooltip Text"));
    UIInteraction.Select(GameObject.Find("Start"));
    Assert.Null(GameObject.Find("Local Coop Tooltip"));
    // The pointer on an item shows its tooltip, which follows the mouse until the pointer leaves.
    UIInteraction.Point(GameObject.Find("Item 1 1"));
    Transform tooltip = GameObject.Find("Item 1 1 Tooltip").transform;
    Vector3 at = tooltip.position;
    // One frame after the mouse moves, the tooltip is already at a new position.
    InputState.MoveMouse(new Vector2(300, 200));
    PlayerLoop.RunFrame();
    Assert.NotEqual(at, tooltip.position);
    UIInteraction.Point(GameObject.Find("Start"));
    Assert.Null(GameObject.Find("Item 1 1 Tooltip"));
  }

  [Fact]
  public void ALockedCharacterCannotStartUntilUnlockedThenStartsWithItsItems() {
    LoadMenu();
    // Previous from index 0 wraps round to the locked Veteran. The body text gives the points
    // still missing: 1000 needed minus 0 earned is 1000.
    Click("Previous Character 1");
    Assert.Equal("Veteran (locked)", Text("Character Header 1"));
    Assert.Equal("Earn 1000 points over all games to unlock. 1000 points to go.", Text("Character Body 1"));
    Assert.NotNull(GameObject.Find("Locked Portrait 1"));
    Assert.False(menu.startButton.interactable);
    // The header is rebuilt only when the character is chosen again, so the test moves away and
    // back after raising TotalPoints.
    Persistency.TotalPoints.value = 1000;
    Click("Next Character 1");
    Click("Previous Character 1");
    Assert.Equal("Veteran #1", Text("Character Header 1"));
    Click("Start");
    Until(() => IngameUI.current != null);
    // The Veteran starts with two setups. The two-handed rifle takes the first setup's left hand,
    // and the second setup holds fists.
    Assert.Equal(2, Level.current.users[0].equipment.setups.Length);
    Assert.Equal("Burst Rifle", Text("Hud0Setup0HandLeftName")); // two-handed: kept, not thrown off for the other hand
    Assert.Equal("Fists", Text("Hud0Setup1HandLeftName"));
  }

  [Fact]
  public void StatsCountAchievementsAndShowAHiddenOneOnceAchieved() {
    LoadMenu();
    Click("Stats");
    // The hidden area achievement has no entry until it is achieved. Reaching area 5 through the
    // game session's achievements raises the count to 1 of 3 and shows it.
    Assert.Equal("Achievements 0 / 3", Text("Achievements Header"));
    Assert.Null(GameObject.Find("Achievement ACH_AREA_5"));
    Click("Stats Return");
    GameSession.current.achievements.OnReachedArea(5);
    Click("Stats");
    Assert.Equal("Achievements 1 / 3", Text("Achievements Header"));
    Assert.Equal("Survivor", Text("Achievement Title ACH_AREA_5"));
    Assert.Equal("Boomstick", Text("Achievement Title ACH_SHOTGUN"));
  }

  [Fact]
  public void TheCodexTabIsKeptAcrossARestart() {
    LoadMenu();
    Click("Stats");
    // Previous from Generic Items gives Shell Weapons; after the same quit and reset that Restart
    // does, the stats panel reopens on that tab.
    Assert.Equal("Generic Items", Text("Codex Tab"));
    Click("Previous Codex Tab");
    Assert.Equal("Shell Weapons", Text("Codex Tab"));
    Application.Quit();
    PlayerLoop.Reset();
    Application.persistentDataPath = dataFolder;
    LoadMenu();
    Click("Stats");
    Assert.Equal("Shell Weapons", Text("Codex Tab"));
  }

  [Fact]
  public void LeaderboardsPageBothWaysAndFillTheRows() {
    // Two Kills entries are added. The Points board comes first and has no rows.
    SteamStandIn.AddEntry("Kills", "Ann", 40, true);
    SteamStandIn.AddEntry("Kills", "Bob", 60, false);
    LoadMenu();
    Click("Stats");
    Assert.Equal("Points", Text("Leaderboard Name"));
    Assert.Null(GameObject.Find("Score 1"));
    Click("Next Leaderboard");
    Assert.Equal("Kills", Text("Leaderboard Name"));
    Assert.Equal("Ann", Text("Score Name 1"));
    Assert.Equal("40", Text("Score Value 1"));
    Assert.Null(GameObject.Find("Score 2"));
    // The Friends Only view lists neither entry. Show Me lists Bob above Ann.
    Click("Friends Only"); // the scores around mine: none
    Assert.Null(GameObject.Find("Score 1"));
    Click("Show Me");
    Assert.Equal(("Bob", "Ann"), (Text("Score Name 1"), Text("Score Name 2")));
    // The boards run Points 0, Kills 1, Fastest Win 2. Two steps back from 1 go to 0 and then wrap
    // to 2, and that index is persisted.
    Click("Previous Leaderboard");
    Click("Previous Leaderboard");
    Assert.Equal("Fastest Win", Text("Leaderboard Name"));
    Assert.Equal(2, ScoresPanel.leaderboardIndex.value);
  }

  /// <summary>
  /// The condition is checked once more after the loop, so a timeout after 400 frames fails the
  /// test.
  /// </summary>
  static void Until(System.Func<bool> done) {
    for (int i = 0; i < 400 && !done(); i++) PlayerLoop.RunFrame();
    Assert.True(done());
  }

  /// <summary>
  /// Restoring persistentDataPath to dataFolder after the reset makes the next run read the same
  /// saved values.
  /// </summary>
  void Restart() {
    Application.Quit();
    PlayerLoop.Reset();
    Application.persistentDataPath = dataFolder;
    LoadMenu();
  }

  [Fact]
  public void ASavedGameContinuesFromTheMenuInTheSameRunAndTheNext() {
    LoadMenu();
    Click("Start");
    Until(() => IngameUI.current != null);
    // The level is completed before travelling to area 1, which the route then records as 0 then
    // 1.
    Level.current.OnCompletedLevel(); // as the area's exit does
    PlaySession.current.TravelToArea(1);
    Until(() => IngameUI.current.dialogs.loadingDialog.ready);
    // The save click also leaves the loading dialog's zero timeScale in place, which the loop
    // below asserts.
    Click("LoadingSave"); // saves and goes back to the menu, the loading dialog still stopping time
    Until(() => Object.FindObjectOfType<MainMenu>() != null);
    Restart();
    // Run 0 continues after a restart and run 1 continues in the same run. Each time Continue
    // consumes the save and loads Area1 with the saved route and items.
    for (int run = 0; run < 2; run++) {
      Click("Continue");
      Assert.Equal("", Persistency.SavedGame.value);
      Until(() => IngameUI.current != null && IngameUI.current.dialogs.loadingDialog.ready);
      Assert.Equal("Area1", SceneManager.GetActiveScene().name);
      Assert.Equal(new[] { 0, 1 }, PlaySession.current.GetAreaRoute());
      // The second setup's left hand holds only the fallback item, so loading the save did not add
      // its items a second time.
      Assert.True(Level.current.users[0].equipment.setups[1].GetItem(true).IsFallback()); // the saved items, not twice
      Click("LoadingSave");
      Until(() => Object.FindObjectOfType<MainMenu>() != null);
      PlayerLoop.RunFrames(100);
      Assert.Equal(0, Time.timeScale); // the menu plays on regardless
    }
  }

  [Fact]
  public void TheCheatDialogSpawnsAPickupAtTheFirstUserAndSetsTheCheats() {
    LoadMenu();
    // The word is typed in the menu before Start so the pause dialog offers the cheat dialog in
    // game.
    InputState.TypeText("astierslank");
    Click("Start");
    Until(() => IngameUI.current != null);
    Tap(KeyCode.Escape);
    Assert.Equal(0, Time.timeScale); // a dialog in game stops time, shows the cursor and plays the menu music
    Assert.True(Cursor.visible && IntroAudio.current.defaultMenuMusic.isPlaying);
    Click("PauseCheat");
    // The browser starts at Fists, level -1. Two Next Level steps go from -1 to 0 to 1, which
    // lands on Plate, the first of five at that level.
    Assert.Equal(("Fists ( 1 / 1 )", "Level -1"), (Text("CheatItemName"), Text("CheatItemLevel")));
    Click("CheatNextLevel");
    Click("CheatNextLevel");
    Assert.Equal(("Plate ( 1 / 5 )", "Level 1"), (Text("CheatItemName"), Text("CheatItemLevel")));
    // Rusty toggles a filter that lists only the rusty items, at level 0; the second click clears
    // it.
    Click("CheatRusty"); // the rusty items alone, then back
    Assert.Equal(("Rusty Pistol (Rusty) ( 1 / 1 )", "Level 0"), (Text("CheatItemName"), Text("CheatItemLevel")));
    Click("CheatRusty");
    Click("CheatNextLevel");
    Click("CheatNextLevel");
    foreach (string cheat in new[] { "CheatAmmo", "CheatMutations", "CheatSpectator", "CheatLevelUp" }) Click(cheat);
    var cheating = PlaySession.current.cheating;
    Assert.True(cheating.ammoCheating && cheating.mutationCheating && cheating.spectatorCheating && cheating.cheated);
    Assert.Equal(1, PlaySession.current.progression.level);

    // Spawning unlocks the item and makes the pickup the user's selected one, within 1 unit of the
    // first user.
    Assert.False(Persistency.IsItemUnlocked("Plate-Item"));
    Click("CheatSpawn");
    UserPlayer user = Level.current.users[0];
    var pickup = (ItemPickup)user.pickups.GetSelectedPickup();
    Assert.Equal("Plate", pickup.prefab.name);
    Assert.True(Vector3.Distance(user.transform.position, pickup.transform.position) < 1);
    Assert.True(Persistency.IsItemUnlocked("Plate-Item"));
    // After the spawn the cheat dialog closes onto the pause dialog. Returning from that restores
    // timeScale to 1.
    Assert.True(IngameUI.current.dialogs.pauseDialog.IsShowing()); // back to the dialog below
    Click("PauseReturn");
    Assert.Equal(1, Time.timeScale);
  }

  [Fact]
  public void TheCodexNamesAndDescribesUnlockedItemsAndHidesLockedOnes() {
    LoadMenu();
    // The Pistol is unlocked before the panel opens, so its codex entry is built with its name and
    // description.
    Persistency.UnlockItem(Content.Weapon("Pistol"));
    Click("Stats");
    Click("Next Codex Tab");
    Assert.Equal("Bullet Weapons", Text("Codex Tab"));
    UIInteraction.Select(GameObject.Find("Codex 0-1"));
    Assert.Equal(("Pistol", "One-Handed Weapon"), (Text("Item Title"), Text("Item Classification")));
    Assert.Equal("<color=#FFC28C>Primary:</color>", Text("Description Name 2"));
    Assert.NotNull(GameObject.Find("Item Unlocked"));
    UIInteraction.Select(GameObject.Find("Codex 2-1"));
    // A locked entry hides the item's name but still shows its classification and flavor text.
    Assert.Equal(("Unknown item", "Two-Handed Weapon", "A plain burst rifle."), (Text("Item Title"), Text("Item Classification"), Text("Item Flavor")));
    Assert.NotNull(GameObject.Find("Item Locked"));
  }
}

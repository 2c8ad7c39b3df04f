/*
 * Plays the host's game from the menu and checks the in-game UI through the simulated player loop,
 * reading labels by object name. Play loads the menu, skips the intro, presses Start (after Local
 * Coop with one simulated pad when asked) and waits for IngameUI.current; every test but the
 * menu-panel one begins with it. Travel leaves the level for another area and waits for the
 * loading dialog. Tests act through Tap, Click and Hit and re-read Level.current after anything
 * that replaces the level, since a held reference keeps pointing at the old one.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The in-game UI as the host plays it: from the menu (intro skipped, Start) into the first area, whose Level loads
/// the "IngameUI" scene additively; then input, clicks and the game's own events.
/// </summary>
public class HudTests : EngineTest {
  static Level Play(bool coop = false) {
    Scenes.Register();
    // The pad is registered before the menu loads, so the second user that Local Coop adds plays
    // with it; the coop tests expect huds named Hud1 and Hud2.
    if (coop) InputState.SetJoysticks(new[] { "Xbox 360 Controller" });
    SceneManager.LoadScene("Menu");
    PlayerLoop.RunFrames(5);
    Tap(KeyCode.Escape); // skips the intro
    if (coop) Click("Local Coop");
    Click("Start");
    // Polls at most 300 frames for the additively loaded UI; if it never appears the loop ends and
    // the test fails on the assertions that follow instead of hanging.
    for (int i = 0; i < 300 && IngameUI.current == null; i++) PlayerLoop.RunFrame();
    // Two further frames so the HUD has updated from the user's equipment before it is read.
    PlayerLoop.RunFrames(2);
    return Level.current;
  }

  /// <summary>
  /// Press and release both land before a single frame runs; the UI still sees the tap, which the
  /// Escape, Tab and pad-button taps rely on.
  /// </summary>
  static void Tap(KeyCode key) {
    InputState.SetKey(key, true);
    InputState.SetKey(key, false);
    PlayerLoop.RunFrame();
  }

  /// <summary>
  /// GameObject.Find sees only active objects, so a hidden button makes the click fail and the
  /// assertion message names it.
  /// </summary>
  static void Click(string name) => Assert.True(UIInteraction.Click(GameObject.Find(name)), "click " + name);

  /// <summary>
  /// Returns null when no active object has the name, which lets tests assert that a label such as
  /// the killstreak has been hidden.
  /// </summary>
  static string Text(string name) => GameObject.Find(name)?.GetComponent<Text>().text;

  /// <summary>
  /// The attacker is credited with the hit; 1000 is used throughout as a killing blow.
  /// </summary>
  static void Hit(Player victim, float amount, Player attacker) => victim.destructible.DealDamage(
    new DamageInfo(amount, 0, 0, victim.transform.position, Vector3.left, attacker, null));

  /// <summary>Leaves the level for the area as its exit and the travel dialog do; the loading dialog waits.</summary>
  static Level Travel(int area) {
    Level level = Level.current;
    level.OnCompletedLevel();
    PlaySession.current.TravelToArea(area);
    // Bounded at 300 frames; the new level is read only once the loading dialog reports ready.
    for (int i = 0; i < 300 && !IngameUI.current.dialogs.loadingDialog.ready; i++) PlayerLoop.RunFrame();
    return Level.current;
  }

  [Fact]
  public void EachOfTwoUsersGetsAHudThatFadesIn() {
    Level level = Play(coop: true);
    IngameUI ui = IngameUI.current;

    // Huds are ordered by user, and their names are the prefixes the label lookups below use.
    Assert.Equal(new[] { "Hud1", "Hud2" }, ui.huds.Select(h => h.name));
    Assert.All(ui.huds, h => Assert.True(h.gameObject.activeSelf));
    Assert.Equal("Pistol", Text("Hud1Setup0HandLeftName"));
    Assert.Equal("Pistol", Text("Hud2Setup0HandLeftName"));
    // With two users the multi-user nemeses panel and minimap are shown and the single-user ones
    // hidden.
    Assert.True(ui.nemesesUiMultiUser.gameObject.activeSelf && ui.miniMapUiMultiUser.gameObject.activeSelf);
    Assert.False(ui.nemesesUiSingleUser.gameObject.activeSelf || ui.miniMapUiSingleUser.gameObject.activeSelf);
    // The same object: the minimap image displays the map camera's render target directly.
    Assert.Same(level.mapController.mapCamera.targetTexture, ui.miniMapUiMultiUser.mapImage.texture);
    // The fade overlay starts mostly opaque and reaches zero alpha, to three decimal places,
    // within 30 frames.
    Assert.True(ui.fadeOverlay.image.color.a > 0.5f);
    PlayerLoop.RunFrames(30);
    Assert.Equal(0, ui.fadeOverlay.image.color.a, 3);
    Assert.Equal(TransparencySortMode.Orthographic, Camera.main.transparencySortMode);
  }

  [Fact]
  public void TheHudShowsEachHandsItemAmmoArmorTheActiveSetupAndKillstreak() {
    Level level = Play();
    EquipmentUI[] setups = IngameUI.current.huds[0].setupUIs;

    // Names pair with expected texts in order: setup 0 holds a pistol with 60 rounds and a
    // machete, setup 1 fists in both hands, and the armor reads 50 HP at 50%.
    Assert.Equal(new[] { "Pistol", "60", "Machete", "Fists", "Fists", "50 HP", "50%" }, new[] { "Setup0HandLeftName",
      "Setup0HandLeftAmmoCount", "Setup0HandRightName", "Setup1HandLeftName", "Setup1HandRightName", "ArmorHealth", "ArmorEffectiveness" }
      .Select(name => Text("Hud0" + name)));
    // Only two setup panels are in use, so the third stays hidden.
    Assert.False(setups[2].gameObject.activeSelf);
    Assert.Equal(setups[0].itemActive, setups[0].itemUILeft.nameText.color);
    // Tab makes setup 1 active; the extra frame lets the HUD recolor both panels' item names.
    Tap(KeyCode.Tab);
    PlayerLoop.RunFrame();
    Assert.Equal(setups[0].itemInactive, setups[0].itemUILeft.nameText.color);
    Assert.Equal(setups[1].itemActive, setups[1].itemUILeft.nameText.color);

    foreach (AIPlayer mutant in level.GetEnemies().Take(2).ToArray()) Hit(mutant, 1000, level.users[0]);
    PlayerLoop.RunFrame();
    Assert.Equal("Killstreak: 2", Text("Hud0Killstreak"));
    PlayerLoop.RunFrames(200); // the streak's 3 s
    // Once the streak lapses the label is inactive, so Find misses it and Text returns null.
    Assert.Null(Text("Hud0Killstreak"));
  }

  [Fact]
  public void TheLowAmmoWarningShowsOnceFewerThanThreeShotsAreLeft() {
    Level level = Play();
    Weapon pistol = ((WeaponItem)level.users[0].equipment.GetItem(0, true)).weaponPrimary;
    WarningUI warnings = IngameUI.current.huds[0].warningUI;
    // The pistol's 60 rounds minus 56 leaves 4, so a couple of shots cross the threshold of fewer
    // than three.
    pistol.ammoContainer.Use(56);

    InputState.SetMouseButton(0, true);
    // Every frame the warning must be shown exactly when fewer than 3 rounds remain, so it appears
    // on the shot from 3 to 2 and not before.
    for (int i = 0; i < 80 && pistol.GetAmmoLeft() > 2; i++) {
      PlayerLoop.RunFrame();
      Assert.Equal(pistol.GetAmmoLeft() < 3, warnings.lowAmmoUI.gameObject.activeSelf);
    }
    Assert.Equal("2", Text("Hud0Setup0HandLeftAmmoCount"));
    Assert.Equal("Low Ammo!", Text("Hud0LowAmmo"));
    // Keeps firing until empty; the frame after lets the HUD swap the low-ammo warning for the
    // out-of-ammo one.
    for (int i = 0; i < 80 && pistol.GetAmmoLeft() > 0; i++) PlayerLoop.RunFrame();
    PlayerLoop.RunFrame();
    Assert.False(warnings.lowAmmoUI.gameObject.activeSelf);
    Assert.Equal("Out of Ammo!", Text("Hud0OutOfAmmo"));
  }

  [Fact]
  public void TheMapTakesTheUserToTheNextAreaWhoseNemesisIsRevealedNearby() {
    Level level = Play();
    IngameDialogs dialogs = IngameUI.current.dialogs;
    level.OnCompletedLevel(); // as the area's exit would, then its travel dialog
    dialogs.travelDialog.OpenDialog();
    // Of the four map buttons only the second and third are reachable from the first area.
    Assert.Equal(new[] { false, true, true, false }, dialogs.travelDialog.map.buttons.Select(b => b.reachableRoot.activeSelf));

    Click("Area1");
    for (int i = 0; i < 300 && Level.current == level; i++) PlayerLoop.RunFrame();
    PlayerLoop.RunFrame();
    Assert.True(dialogs.loadingDialog.IsShowing());
    Assert.Equal("Loaded", dialogs.loadingDialog.headerLabel.text);
    Assert.StartsWith("<b>Tip: </b>", Text("LoadingHint"));
    // The loading dialog holds the game at a zero time scale until it is dismissed.
    Assert.Equal(0, Time.timeScale);
    Click("LoadingReturn");
    Assert.Equal(1, Time.timeScale);

    // The first nemesis slot stays hidden until its nemesis has been seen nearby.
    NemesisInfoUI slot = IngameUI.current.nemesesUI.infoUis[0];
    Assert.False(slot.gameObject.activeSelf);
    // Three units to the nemesis's right is near enough to reveal it within five frames.
    Level.current.users[0].transform.position = slot.GetNemesis().transform.position + Vector3.right * 3;
    PlayerLoop.RunFrames(5);
    Assert.True(slot.gameObject.activeSelf);
    Assert.Equal(slot.GetNemesis().GetCharacterInfo().fullname, slot.nameText.text);
    Hit(slot.GetNemesis(), 1000, Level.current.users[0]);
    PlayerLoop.RunFrame();
    Assert.False(slot.gameObject.activeSelf);
  }

  [Fact]
  public void DeathEndsInTheSummaryThatPresentsNewlyUnlockedCharactersOnceThenRestarts() {
    Level level = Play();
    IngameUI ui = IngameUI.current;
    Arrive();
    Hit(level.users[0], 1000, level.GetEnemies()[0]);
    // The HUD is hidden at once and the cutscene borders are raised for the kill cam.
    Assert.False(ui.huds[0].gameObject.activeSelf);
    Assert.True(ui.cutsceneAnimator.gameObject.activeSelf && ui.cutsceneAnimator.GetBool("Active")); // the kill cam's borders
    for (int i = 0; i < 400 && !ui.dialogs.summaryDialog.IsShowing(); i++) PlayerLoop.RunFrame(); // the kill cam
    Assert.Equal("<i>You died here.</i>", ui.summaryScreen.map.buttons[0].tooltipText.text.Split('\n')[0]);
    Assert.Equal(0, Time.timeScale);

    PlayerLoop.RunFrames(100); // 1.25 s until the stats, then a line each quarter second
    // After 100 frames only the first two stat lines have appeared.
    Assert.Equal(new[] { "Time", "Areas" }, ui.userStats.lines.Where(l => l.gameObject.activeSelf).Select(l => l.headerText.text));
    Assert.Equal("Deceased", Text("UserInfoSingleUserHeader"));
    PlayerLoop.RunFrames(90);
    Assert.True(ui.dialogs.characterUnlockDialog.IsShowing());
    Assert.Equal("Unlocked: Brute", Text("CharacterUnlockHeader"));
    Assert.Equal(new[] { "PlayableCharacter1", "PlayableCharacter2" }, Persistency.CharactersPresented.value); // not the locked Veteran
    Assert.True(new[] { "Shotgun-Item", "Shield-Item", "Plate-Item" }.All(Persistency.IsItemUnlocked));

    Click("CharacterUnlockReturn");
    Assert.True(ui.summaryScreen.buttonRoot.activeInHierarchy);
    Click("SummaryRestart");
    PlayerLoop.RunFrames(3);
    // Restart builds a new level with no dialog open, the HUD shown again and time running.
    Assert.NotSame(level, Level.current);
    Assert.False(ui.dialogs.controller.IsInDialog());
    Assert.True(ui.huds[0].gameObject.activeSelf);
    Assert.Equal(1, Time.timeScale);
  }

  [Fact]
  public void EscapeOpensThePauseDialogWhoseMenuButtonLoadsTheMenu() {
    Play();
    Tap(KeyCode.Escape);
    Assert.True(IngameUI.current.dialogs.pauseDialog.IsShowing());
    Click("PauseMenu");
    // The menu button shows the loading dialog first; three frames later the in-game UI is gone
    // and the main menu is loaded.
    Assert.True(IngameUI.current.dialogs.loadingDialog.IsShowing());
    PlayerLoop.RunFrames(3);
    Assert.Null(IngameUI.current);
    Assert.NotNull(Object.FindObjectOfType<MainMenu>());
  }

  [Fact]
  public void AFloatingMessageWaitsForTheOneBeforeIt() {
    Level level = Play();
    level.DisplayFloatingText("12", Vector3.zero);
    level.DisplayEvadedText(Vector3.right);
    AnimatedTextUI[] texts = level.floatingText.texts;

    PlayerLoop.RunFrame();
    Assert.Equal("12", texts[0].text.text);
    // The second message waits inactive while the first is shown.
    Assert.False(texts[1].gameObject.activeSelf);
    PlayerLoop.RunFrames(13); // the 0.2 s delay
    Assert.Equal("Dodged!", texts[1].text.text);
    // The dodge text is placed one unit above the position it was given.
    Assert.Equal(0, Vector3.Distance(Vector3.right + Vector3.up, texts[1].transform.position), 3);
    PlayerLoop.RunFrames(60);
    Assert.False(texts[0].gameObject.activeSelf);
  }

  [Fact]
  public void TheSecondUsersMutationIsPickedWithTheirJoystickAlone() {
    Level level = Play(coop: true);
    MutationManager mutations = level.users[1].mutations;
    mutations.IncreaseMutationsRemaining();
    MutateDialog2UI dialog = IngameUI.current.dialogs.mutateDialog;
    var input = (AdvancedInputModule)IngameUI.current.inputModule;

    Tap(KeyCode.Joystick1Button6); // Mutate on the pad
    Assert.True(dialog.IsShowing());
    // While the dialog is open only input slot 2, the pad's, is active; the mouse and slots 0 and
    // 1 are off.
    Assert.Equal(new[] { false, false, true, false }, new[] { input.mouseActive }.Concat(input.inputsActive.Take(3)));
    UIInteraction.Select(dialog.optionButtons[0].gameObject);
    // Maps the title shown on the first option back to its mutation type, since the offer is drawn
    // by the game.
    MutationType picked = GameSession.current.settings.mutationSetups.First(m => m.title == dialog.optionTitles[0].text).type;
    // Return on the keyboard does not confirm: the keyboard is shut out while the pad's user
    // picks.
    Tap(KeyCode.Return);
    Assert.True(dialog.IsShowing());
    Tap(KeyCode.Joystick1Button0);

    Assert.True(mutations.HasMutation(picked));
    Assert.False(dialog.IsShowing());
    // Confirming restores the mouse and every input slot.
    Assert.True(input.mouseActive && input.inputsActive.All(on => on));
  }

  [Fact]
  public void TheMenusCharacterPanelDrawsItsCalloutToThePod() {
    Scenes.Register();
    SceneManager.LoadScene("Menu");
    PlayerLoop.RunFrames(5);
    // Escape skips the intro; the extra frame lets the character panels lay out.
    Tap(KeyCode.Escape);
    PlayerLoop.RunFrame();
    CharacterInfoUI info = Object.FindObjectsOfType<CharacterInfoUI>().First(i => i.userIndex == 0);

    Assert.True(info.line1.isActiveAndEnabled && info.line2.isActiveAndEnabled);
    // The callout's dot sits on its target, to three decimal places.
    Assert.Equal(0, Vector3.Distance(info.target.position, info.dot.rectTransform.position), 3);
  }

  [Fact]
  public void TheCursorNamesThePickupUnderIt() {
    Level level = Play();
    Pickup crate = Object.FindObjectsOfType<Pickup>().First(p => p.CompareTag("Pickup"));
    CursorTextUI cursor = level.floatingText.cursorText;

    InputState.MoveMouse(Camera.main.WorldToScreenPoint(crate.transform.position));
    PlayerLoop.RunFrame();
    Assert.Equal(crate.popupName, cursor.text.text);
    Assert.Equal(0, Vector3.Distance(crate.transform.position, cursor.transform.position), 3);
    // Moving to the screen corner, away from any pickup, hides the text.
    InputState.MoveMouse(Vector2.zero);
    PlayerLoop.RunFrame();
    Assert.False(cursor.text.gameObject.activeSelf);
  }

  [Fact]
  public void ABrokenShieldWarnsWhenUsedAndTheLowFpsLabelShowsOnSlowFramesWhenSet() {
    Level level = Play();
    UserPlayer user = level.users[0];
    // The shield is copied into the user's equipment and held in the left hand.
    var shield = user.equipment.TryCopyItem((ShieldItem)Content.Weapon("Shield"));
    user.equipment.PickupHeldItem(shield, false);
    // 80 damage breaks the shield; CheckItemExpire applies the break before the shield is used.
    shield.damageTarget.destructible.DealDamage(new DamageInfo(80, 0, 0, Vector3.zero, Vector3.forward, null, null));
    user.equipment.CheckItemExpire();
    InputState.SetMouseButton(1, true);
    PlayerLoop.RunFrames(2);
    Assert.Equal("Broken!", Text("Hud0OutOfAmmo"));

    Text label = IngameUI.current.lowFpsWarning;
    // A fixed 0.1 s frame delta makes every frame slow, yet the label stays off until ShowFPS is
    // set.
    Time.captureDeltaTime = 0.1f;
    PlayerLoop.RunFrames(3);
    Assert.False(label.enabled);
    Persistency.ShowFPS.value = true;
    PlayerLoop.RunFrame();
    Assert.True(label.enabled);
    // Back at 1/60 s the label turns off again within three frames.
    Time.captureDeltaTime = 1 / 60f;
    PlayerLoop.RunFrames(3);
    Assert.False(label.enabled);
  }

  [Fact]
  public void ANemesisKillerIsShownBeforeItsVictimWithTheItemsItTook() {
    Play();
    Level level = Travel(1);
    Click("LoadingReturn");
    Arrive();
    AIPlayer killer = level.GetEnemies()[0];
    Hit(level.users[0], 1000, killer);
    KillerInfoUI panel = IngameUI.current.killerInfoUi;
    // Waits up to 400 frames for the kill cam to end in the killer panel.
    for (int i = 0; i < 400 && !panel.gameObject.activeSelf; i++) PlayerLoop.RunFrame();

    Assert.Equal("Your killer", panel.headerText.text);
    Assert.EndsWith("\n" + killer.GetCharacterInfo().fullname, panel.bodyText.text);
    // GetItem(0, true) is setup 0's left hand, so the first icon is the killer's left-hand item.
    Assert.Equal(killer.equipment.GetItem(0, true).GetIcon(), panel.itemImages[0].sprite);
    // A slot hidden for a killer with no such item shows the next killer's item.
    var killed = GameSession.current.persistency.IterateEvents<EvolvedEvent>().Last();
    (killed.heldItem2, killed.armorItem) = (null, null);
    panel.SetUpItemIcons(killed);
    // With no second held item and no armor, slot 1 is hidden rather than left empty.
    Assert.False(panel.itemImages[1].gameObject.activeSelf);
    (killed.heldItem2, killed.armorItem) = ((HeldItem)Content.Weapon("Machete"), Content.Armors[0]);
    panel.SetUpItemIcons(killed);
    Assert.True(panel.itemImages[1].gameObject.activeSelf && panel.itemImages[2].gameObject.activeSelf);
    Assert.False(IngameUI.current.userInfoUi.gameObject.activeSelf);
    PlayerLoop.RunFrames(20); // the stats' line delay
    Assert.True(IngameUI.current.userInfoUi.gameObject.activeSelf);
    UIInteraction.Select(IngameUI.current.summaryScreen.map.buttons[1].gameObject); // the area on the map, now the killer's
    Assert.Equal("Killed here by", panel.headerText.text);
  }

  [Fact]
  public void TheLoadingDialogSavesAndQuitsToTheMenuWhichContinuesTheRun() {
    Play();
    Travel(1);
    // Saving from the loading dialog quits to the menu; the in-game UI is gone three frames later.
    Click("LoadingSave");
    PlayerLoop.RunFrames(3);
    Assert.Null(IngameUI.current);

    Click("Continue");
    for (int i = 0; i < 300 && IngameUI.current == null; i++) PlayerLoop.RunFrame();
    PlayerLoop.RunFrames(2);
    // Continue resumes the run in area 1, at its loading dialog.
    Assert.Equal(1, PlaySession.current.progression.currentAreaIndex);
    Assert.True(IngameUI.current.dialogs.loadingDialog.IsShowing());
    Assert.Equal("Loaded", IngameUI.current.dialogs.loadingDialog.headerLabel.text);
  }

  [Fact]
  public void TheComplaintDeathAndWinNoticesOpenFromThePauseTheDeathScreenAndTheWinAndEndTheRun() {
    Level level = Play();
    Tap(KeyCode.Escape);
    Click("PauseComplain");
    Click("ComplaintReturn");
    PlayerLoop.RunFrames(3);
    // Arguments are evaluated left to right, so the old level is compared before level is set to
    // the new one.
    Assert.NotSame(level, level = Level.current);

    Hit(level.users[0], 1000, level.GetEnemies()[0]);
    PlayerLoop.RunFrame();
    Click("DeathNotice");
    Assert.Equal("Kills: 0", Text("DeathStats"));
    Tap(KeyCode.Escape);
    Assert.True(IngameUI.current.dialogs.deathDialog.IsShowing());
    Click("DeathReturn");
    PlayerLoop.RunFrames(3);
    Assert.NotSame(level, level = Level.current);

    level.OnWonGame();
    // Waits up to 200 frames for the summary's buttons after the win.
    for (int i = 0; i < 200 && !IngameUI.current.summaryScreen.buttonRoot.activeInHierarchy; i++) PlayerLoop.RunFrame();
    Click("CharacterUnlockReturn"); // the characters unlocked by the first run's end
    Click("SummaryWon");
    Assert.Equal(new[] { "Kills: 0", "Congratulations, you escaped the outposts." }, new[] { Text("WinKills"), Text("WinCongratulations") });
    // The win dialog's menu button returns to the main menu.
    Click("WinMenu");
    PlayerLoop.RunFrames(3);
    Assert.NotNull(Object.FindObjectOfType<MainMenu>());
  }
}

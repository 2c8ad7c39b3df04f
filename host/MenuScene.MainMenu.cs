// The main menu of the "Menu" scene ([menus]): its camera, the pod and logo, the canvas with the menu buttons, the
// co-op toggle, both users' character selection and the dialogs, wired as the scene would wire them. One Animator
// plays the intro (its events reach MainMenu), then Idle, and the outro that loads the first area.
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
public static partial class MenuScene {
  static partial void BuildMainMenu() {
    var camera = new GameObject("Menu Camera").AddComponent<Camera>();
    camera.tag = "MainCamera";
    camera.transform.position = new Vector3(0, 1, -10);
    var canvas = Ui.Canvas("Menu Canvas", camera);
    var root = canvas.gameObject;
    // The canvas root and everything under it (menu UI, dialogs, tooltips) is built while
    // inactive, so none of it shows or runs until the root is turned on.
    root.SetActive(false); // shown by the intro
    var menu = new GameObject("Main Menu").AddComponent<MainMenu>();
    menu.canvas = canvas;
    menu.playSessionPrefab = Content.PlaySessionPrefab;
    menu.canvasHeight = 10;
    menu.podRoot = new GameObject("Pod");
    menu.logoRoot = new GameObject("Logo");
    // One Animator serves as the intro, idle and outro animator. Unity delivers animation events
    // to components on the Animator's own GameObject, which is why MenuPose is added to this same
    // object.
    var animator = menu.gameObject.AddComponent<Animator>();
    animator.runtimeAnimatorController = IntroController();
    animator.updateMode = AnimatorUpdateMode.UnscaledTime; // the menu plays on while a game left paused (timeScale 0)
    menu.skippedAnimators = new[] { animator };
    // The two trigger names must match IntroController's transitions: "Idle" only leads out of
    // Intro, while "Outro" has no source state and so can fire from any state.
    menu.idleAnimator = menu.outroAnimator = animator;
    menu.idleTrigger = "Idle";
    menu.outroTrigger = "Outro";
    menu.gameObject.AddComponent<MenuPose>().menu = menu;
    menu.completedIntroSound = Emitter(menu.gameObject, "Intro Done Sound", 1);

    // The controller sits on the canvas root, the common parent of every dialog built below. It
    // must be assigned to menu.dialogController before CharacterSelection runs, because
    // CharacterSelection copies that field into each selection.
    var controller = menu.dialogController = root.AddComponent<DialogController>();
    controller.ingame = false;
    controller.clickSound = Emitter(root, "Click Sound", 1);
    controller.toggleSound = Emitter(root, "Toggle Sound", 1);
    controller.openDialogSound = Emitter(root, "Open Dialog Sound", 1);
    controller.closeDialogSound = Emitter(root, "Close Dialog Sound", 1);
    controller.backgroundUI = Ui.Image(root, "Dialog Background").gameObject;

    var ui = menu.uiRoot = Ui.Node(root, "Menu UI");
    // Labelled returns the label, which is a child of the button's object, so the Button is
    // reached through the label's parent. The start button also becomes the controller's default
    // button.
    menu.startButtonLabel = Labelled(ui, "Start", menu.OnClickedStart);
    menu.startButton = controller.defaultButton = menu.startButtonLabel.transform.parent.GetComponent<Button>();
    menu.startButtonGlowRoot = Ui.Image(menu.startButton.gameObject, "Start Glow").gameObject;
    // The continue button gets its own node, continueRoot, which the menu keeps as a field
    // alongside the button's label.
    menu.continueRoot = Ui.Node(ui, "Continue Root");
    menu.continueButtonLabel = Labelled(menu.continueRoot, "Continue", menu.OnClickedContinue);
    // Stats and Changes keep no reference to their button or label. Only a highlight image, made a
    // child of the button object (the label's parent), is stored.
    menu.statsButtonHighlight = Ui.Image(Labelled(ui, "Stats", menu.OnClickedStats).transform.parent.gameObject, "Stats Highlight").gameObject;
    menu.changesButtonHighlight = Ui.Image(Labelled(ui, "Changes", menu.OnClickedChanges).transform.parent.gameObject, "Changes Highlight").gameObject;
    Labelled(ui, "Options", menu.OnClickedOptions);
    Labelled(ui, "Credits", menu.OnClickedCredits);
    Labelled(ui, "Quit", menu.OnClickedQuit);
    // The label's text is a composite format string with one {0} placeholder.
    menu.buildLabel = Ui.Text(ui, "Build Label", "Build 1.{0}");

    // This single Tooltips node is the tooltip anchor for the co-op toggle and for both players'
    // character info, so it must exist before either selection is built.
    var tooltips = Ui.Node(root, "Tooltips").transform;
    // Player one's selection sits directly under the menu UI. Player two's goes inside the co-op
    // panel, a CanvasGroup under coopRoot.
    menu.characterSelection1 = CharacterSelection(ui, 0, menu, tooltips);
    menu.coopRoot = Ui.Node(ui, "Coop");
    // The toggle's new value is dropped. OnToggledLocalCoop is called with no argument.
    menu.localCoopToggle = Ui.Toggle(menu.coopRoot, "Local Coop", false, on => menu.OnToggledLocalCoop());
    menu.localCoopLabel = Ui.Text(menu.localCoopToggle.gameObject, "Local Coop Label", "Local co-op (needs a joystick)");
    var coopTip = menu.localCoopToggle.gameObject.AddComponent<ToolTipTarget>();
    coopTip.tooltipAnchor = tooltips;
    coopTip.tooltipUI = Ui.Node<TooltipUI>(menu.coopRoot, "Local Coop Tooltip");
    Ui.Text(coopTip.tooltipUI.gameObject, "Local Coop Tooltip Text", "Each player needs a joystick.");
    menu.localCoopPanel = Ui.Node<CanvasGroup>(menu.coopRoot, "Coop Panel");
    menu.characterSelection2 = CharacterSelection(menu.localCoopPanel.gameObject, 1, menu, tooltips);
    // localCoopInfo is the very CharacterInfoUI built for player two, not a second object.
    menu.localCoopInfo = menu.characterSelection2.characterInfo;

    // Graphics and audio are built inside OptionsDialog but are not kept on the menu; they are
    // reached only through the options dialog's buttons.
    var options = OptionsDialog(root, controller);
    menu.optionsDialog = options.options;
    menu.difficultyDialog = options.difficulty;
    menu.controlsDialog = options.controls;
    menu.debugDialog = options.debug;
    menu.statsDialog = StatsDialog(root, controller);
    menu.changesDialog = Dialog<DialogUI>(root, "Changes", controller);
    menu.changeLogsAnchor = Ui.Node(menu.changesDialog.gameObject, "Change Log").transform;
    // Each entry's text before its first colon names its Text object. For example, "1.1: local
    // co-op with joysticks" becomes "Change 1.1".
    foreach (string change in new[] { "1.0: first release", "1.1: local co-op with joysticks", "1.2: the codex in Stats" })
      Ui.Text(menu.changeLogsAnchor.gameObject, "Change " + change.Split(':')[0], change);
    // The menu and the controller share one confirm dialog.
    menu.confirmDialog = controller.confirmDialog = ConfirmDialog(root, controller);
    controller.fallbackDialog = menu.optionsDialog;
    // This runs last so that every DialogUI built above is found. The true argument includes
    // dialogs on inactive objects, which is all of them here. The confirm dialog is left out of
    // the array, and a dialog created after this line would not be in it.
    controller.dialogs = root.GetComponentsInChildren<DialogUI>(true).Where(d => d != menu.confirmDialog).ToArray();
  }

  /// <summary>Intro (its events: music, logo, UI, done), Idle once the intro is done, Outro that loads the area.</summary>
  static RuntimeAnimatorController IntroController() {
    // Event times lie within each state's length and run in ascending order. Intro (1.5 long)
    // fires PlayAudio at 0, OnReadyToStartLogo at 0.5, OnReadyToDisplayUI at 1 and CompletedIntro
    // at its end. Idle fires ShowMenu on entry, and Outro fires CompletedOutro at its end.
    var c = new RuntimeAnimatorController();
    c.AddState("Intro", 1.5f, (0, "PlayAudio"), (0.5f, "OnReadyToStartLogo"), (1, "OnReadyToDisplayUI"), (1.5f, "CompletedIntro"));
    c.AddState("Idle", 1, (0, "ShowMenu"));
    c.AddState("Outro", 1, (1, "CompletedOutro"));
    // Idle, and with it ShowMenu, is only reached from Intro through the "Idle" trigger.
    c.AddTransition("Intro", "Idle", "Idle");
    c.AddTransition(null, "Outro", "Outro");
    return c;
  }

  static CharacterSelectionUI CharacterSelection(GameObject parent, int user, MainMenu menu, Transform tooltips) {
    // The suffix, " 1" for user 0 and " 2" for user 1, is appended to every object name below.
    // This keeps the two selections' objects distinct for lookups by name such as GameObject.Find.
    string n = " " + (user + 1);
    var selection = Ui.Node<CharacterSelectionUI>(parent, "Character Selection" + n);
    var go = selection.gameObject;
    selection.mainMenu = menu;
    selection.dialogController = menu.dialogController;
    selection.characterTitleLabel = Ui.Text(go, "Character Title" + n);
    selection.nextCharacterButton = Ui.Button(go, "Next Character" + n, selection.OnClickedNextCharacter);
    selection.previousCharacterButton = Ui.Button(go, "Previous Character" + n, selection.OnClickedPreviousCharacter);
    // info and selection.characterInfo are the same object, which MainMenu later reads back for
    // player two.
    var info = selection.characterInfo = Ui.Node<CharacterInfoUI>(go, "Character Info" + n);
    var at = info.gameObject;
    info.userIndex = user;
    info.canvas = menu.canvas;
    info.target = menu.podRoot.transform;
    info.tooltipAnchor = tooltips;
    info.totalItemHeight = 120;
    info.userInactiveHeader = "Player" + n + " inactive";
    info.userInactiveDescription = "Turn on local co-op to play together.";
    info.userUnavailableHeader = "Player" + n + " unavailable";
    info.userUnavailableDescription = "Connect a joystick for player" + n + ".";
    // The two nodes' transforms are cast to RectTransform; the cast throws InvalidCastException if
    // one is a plain Transform.
    info.nodes = new[] { Ui.Node(at, "Left Node" + n), Ui.Node(at, "Right Node" + n) }.Select(o => (RectTransform)o.transform).ToArray();
    info.headerText = Ui.Text(at, "Character Header" + n);
    info.bodyText = Ui.Text(at, "Character Body" + n);
    info.portrait = Ui.Node<PortraitRenderer>(at, "Portrait" + n);
    // There are three portrait layers, each an Image child of the portrait named by its layer and
    // the suffix, for example "Eyes 2".
    info.portrait.layers = new[] { "Face", "Eyes", "Mouth" }.Select(l => Ui.Image(info.portrait.gameObject, l + n)).ToArray();
    info.portraitPlaceholder = Ui.Image(at, "Locked Portrait" + n);
    info.itemSpritePlaceholder = Content.BlankSprite("Hidden item");
    info.line1 = Line(at, "Line A" + n);
    info.line2 = Line(at, "Line B" + n);
    info.dot = Ui.Image(at, "Dot" + n);
    // This call comes only after line1, line2 and dot have been assigned.
    info.SetRenderLines(true);
    info.itemPanel = (RectTransform)Ui.Node(at, "Items" + n).transform;
    // Range(1, 3) yields 1, 2 and 3, giving three icons under the item panel, for example "Item 3
    // 2" for player two's third. The modifier lines below use Range(1, 4), so there are four.
    info.itemIcons = Enumerable.Range(1, 3).Select(i => ItemIcon(info.itemPanel.gameObject, "Item " + i + n)).ToArray();
    // Every modifier line carries both a benefit and a drawback marker, plus its text label.
    info.modifierLines = Enumerable.Range(1, 4).Select(i => {
      var line = Ui.Node<CharacterModifierLine>(at, "Modifier " + i + n);
      line.benefitMarker = Ui.Image(line.gameObject, "Benefit " + i + n).gameObject;
      line.drawbackMarker = Ui.Image(line.gameObject, "Drawback " + i + n).gameObject;
      line.descriptionLabel = Ui.Text(line.gameObject, "Modifier Text " + i + n);
      return line;
    }).ToArray();
    return selection;
  }

  static UILine Line(GameObject parent, string name) {
    var line = Ui.Node<UILine>(parent, name);
    // The line's Image is a child named after the line plus " Image".
    line.image = Ui.Image(line.gameObject, name + " Image");
    return line;
  }

  /// <summary>An item's icon with its tooltip (moved under the tooltip anchor when initialized).</summary>
  static ItemIcon ItemIcon(GameObject parent, string name) {
    var icon = Ui.Node<ItemIcon>(parent, name);
    icon.icon = Ui.Image(icon.gameObject, name + " Icon");
    icon.icon.gameObject.AddComponent<LayoutElement>();
    icon.tooltip = Ui.Node<TooltipUI>(icon.gameObject, name + " Tooltip");
    icon.tooltipLabel = Ui.Text(icon.tooltip.gameObject, name + " Tooltip Text");
    return icon;
  }

  /// <summary>A dialog under parent with its return button ("NAME Return", the default button).</summary>
  static T Dialog<T>(GameObject parent, string name, DialogController controller, string returnName = null) where T : DialogUI {
    // The object is named name plus " Dialog". Its return button becomes the default button and
    // calls Return. When returnName is null the button is named name plus " Return", so "Options"
    // gives "Options Return".
    var dialog = Ui.Node<T>(parent, name + " Dialog");
    dialog.dialogController = controller;
    dialog.defaultButton = Ui.Button(dialog.gameObject, returnName ?? name + " Return", dialog.Return);
    return dialog;
  }

  static Toggle Toggle(Component parent, string name, UnityEngine.Events.UnityAction<Toggle> onChanged) {
    Toggle toggle = null;
    // The lambda captures toggle, which the return expression assigns as soon as Ui.Toggle
    // returns. The callback ignores the bool and passes the Toggle itself to onChanged.
    return toggle = Ui.Toggle(parent.gameObject, name, false, on => onChanged(toggle));
  }

  static Slider Slider(Component parent, string name, UnityEngine.Events.UnityAction<Slider> onChanged) {
    Slider slider = null;
    // As with Toggle, the closure captures slider and hands the Slider itself, not the float
    // value, to onChanged.
    return slider = Ui.Slider(parent.gameObject, name, 0, 1, 1, v => onChanged(slider));
  }

  /// <summary>A button with its label; returns the label.</summary>
  static Text Labelled(GameObject parent, string name, UnityEngine.Events.UnityAction onClick) =>
    Ui.Text(Ui.Button(parent, name, onClick).gameObject, name + " Label", name);

  /// <summary>
  /// This overload takes a Component, so dialogs and panels can be passed directly as the parent.
  /// </summary>
  static Button Button(Component parent, string name, UnityEngine.Events.UnityAction onClick) => Ui.Button(parent.gameObject, name, onClick);

  internal static ConfirmDialogUI ConfirmDialog(GameObject parent, DialogController controller) {
    // Passing "Decline" names the return button "Decline", so declining is the dialog's default
    // button and its Return action.
    var confirm = Dialog<ConfirmDialogUI>(parent, "Confirm", controller, "Decline");
    confirm.declineLabel = Ui.Text(confirm.defaultButton.gameObject, "Decline Label");
    // The confirm button is separate from the default button and calls OnClickedConfirm.
    confirm.confirmLabel = Ui.Text(Button(confirm, "Confirm", confirm.OnClickedConfirm).gameObject, "Confirm Label");
    confirm.headerLabel = Ui.Text(confirm.gameObject, "Confirm Header");
    confirm.descriptionLabel = Ui.Text(confirm.gameObject, "Confirm Text");
    return confirm;
  }

  /// <summary>Options and the dialogs its buttons open on top of it.</summary>
  internal static (OptionsDialogUI options, DifficultyDialogUI difficulty, ControlsDialog controls, DebugDialogUI debug)
      OptionsDialog(GameObject parent, DialogController controller) {
    // Every sub-dialog is created as a sibling of options under parent, not inside it. They are
    // all built before the options buttons at the end, because a method group such as
    // graphics.OpenDialog binds to an instance that must already exist.
    var options = Dialog<OptionsDialogUI>(parent, "Options", controller);

    var graphics = Dialog<GraphicsDialog>(parent, "Graphics", controller);
    graphics.fullscreenToggle = Toggle(graphics, "Fullscreen", graphics.ToggleFullscreen);
    graphics.qualityNameLabel = Ui.Text(graphics.gameObject, "Quality Name");
    graphics.qualityNextButton = Button(graphics, "Next Quality", graphics.OnClickedNextQuality);
    graphics.qualityPreviousButton = Button(graphics, "Previous Quality", graphics.OnClickedPreviousQuality);
    graphics.resolutionNameLabel = Ui.Text(graphics.gameObject, "Resolution Name");
    graphics.nextResolutionButton = Button(graphics, "Next Resolution", graphics.NextResolution);
    graphics.previousResolutionButton = Button(graphics, "Previous Resolution", graphics.PreviousResolution);
    Button(graphics, "Apply", graphics.OnClickedApply);

    var audio = Dialog<AudioDialog>(parent, "Audio", controller);
    audio.masterVolumeSlider = Slider(audio, "Master Volume", audio.OnMasterVolumeChanged);
    audio.musicVolumeSlider = Slider(audio, "Music Volume", audio.OnMusicVolumeChanged);
    audio.ambienceVolumeSlider = Slider(audio, "Ambience Volume", audio.OnAmbienceVolumeChanged);

    var difficulty = Dialog<DifficultyDialogUI>(parent, "Difficulty", controller);
    // These two toggles use Ui.Toggle's short form, and their listeners are added separately just
    // below.
    difficulty.toggleEasy = Ui.Toggle(difficulty.gameObject, "Easy");
    difficulty.toggleNormal = Ui.Toggle(difficulty.gameObject, "Normal");
    // One of the two is on, as a toggle group keeps them.
    difficulty.toggleEasy.onValueChanged.AddListener(on => difficulty.toggleNormal.isOn = !on);
    // Traced: turning Easy on sets Normal off, and turning Normal on sets Easy off.
    difficulty.toggleNormal.onValueChanged.AddListener(on => difficulty.toggleEasy.isOn = !on);

    // The controls dialog comes from ControlsDialogContent.Build rather than from Dialog here.
    var controls = ControlsDialogContent.Build(parent, controller);

    var debug = Dialog<DebugDialogUI>(parent, "Debug", controller);
    debug.hudToggle = Toggle(debug, "Show HUD", debug.ToggleHUD);
    debug.crosshairToggle = Toggle(debug, "Show Crosshair", debug.ToggleCrosshair);
    debug.controlsToggle = Toggle(debug, "Experimental Controls", debug.ToggleControls);
    debug.vignetteToggle = Toggle(debug, "Show Vignette", debug.ToggleVignette);
    debug.introLogoToggle = Toggle(debug, "Hide Intro Logo", debug.ToggleIntroLogo);
    debug.introUIToggle = Toggle(debug, "Hide Intro UI", debug.ToggleIntroUI);
    debug.introPodToggle = Toggle(debug, "Hide Intro Pod", debug.ToggleIntroPod);
    debug.tutorialSignsToggle = Toggle(debug, "Hide Tutorial Signs", debug.ToggleTutorialSigns);
    debug.obstacleFadeToggle = Toggle(debug, "Obstacle Fade", debug.ToggleObstacleFade);
    debug.persistentPodsToggle = Toggle(debug, "Persistent Pods", debug.TogglePersistentPods);
    debug.overlaysToggle = Toggle(debug, "Hide Camera Overlays", debug.ToggleCameraOverlays);
    // Unlike the toggles above, these two handlers take no argument, so the passed Toggle is
    // dropped.
    debug.unlockAllToggle = Toggle(debug, "Unlock All", t => debug.OnToggledUnlockAll());
    debug.lowFpsToggle = Toggle(debug, "Show FPS", t => debug.OnToggledLowFps());
    debug.steamStatus = Ui.Text(debug.gameObject, "Steam Status", "Steam unavailable");

    Button(options, "Graphics", graphics.OpenDialog);
    Button(options, "Audio", audio.OpenDialog);
    Button(options, "Controls", controls.OpenDialog);
    Button(options, "Difficulty", difficulty.OpenDialog);
    // Only the Debug button's GameObject is kept on options, as debugButton.
    options.debugButton = Button(options, "Debug", debug.OpenDialog).gameObject;
    return (options, difficulty, controls, debug);
  }

  /// <summary>Stats: the achievements, the codex of items by resource type and tier, the leaderboards.</summary>
  internal static StatsDialog StatsDialog(GameObject parent, DialogController controller) {
    var stats = Dialog<StatsDialog>(parent, "Stats", controller);

    var achievements = stats.achievementsPanel = Ui.Node<AchievementsPanel>(stats.gameObject, "Achievements");
    achievements.headerLabel = Ui.Text(achievements.gameObject, "Achievements Header", "Achievements {0} / {1}");
    achievements.achievementInfoAnchor = Ui.Node(achievements.gameObject, "Achievement List").transform;
    // These two sprites are shared by every achievement entry.
    var achieved = Content.BlankSprite("Achieved");
    var unachieved = Content.BlankSprite("Unachieved");
    // Each Achievements entry is deconstructed into five fields, and the last two are discarded.
    foreach (var (id, title, description, _, _) in Achievements) {
      var info = Ui.Node<AchievementInfo>(achievements.achievementInfoAnchor.gameObject, "Achievement " + id);
      info.achievementId = id;
      info.placeholderDisplayName = title;
      info.placeholderDescription = description;
      // Only entries whose id equals the id of the list's last entry are hidden.
      // Achievements.Last() is evaluated on every pass.
      info.hidden = id == Achievements.Last().id; // shown once achieved
      info.titleLabel = Ui.Text(info.gameObject, "Achievement Title " + id);
      info.descriptionLabel = Ui.Text(info.gameObject, "Achievement Text " + id);
      info.icon = Ui.Image(info.gameObject, "Achievement Icon " + id);
      info.spriteAchieved = achieved;
      info.spriteUnachieved = unachieved;
    }

    var items = stats.itemsPanel = Ui.Node<ItemsPanel>(stats.gameObject, "Codex");
    var go = items.gameObject;
    items.dialog = stats;
    items.resourceTypeColors = new[] { Color.white, Color.yellow, Color.cyan, Color.red, Color.grey, Color.green };
    items.resourceTypeNameLabel = Ui.Text(go, "Codex Tab");
    items.resourceTypeIconImage = Ui.Image(go, "Codex Tab Icon");
    items.nextResourceTypeButton = Button(items, "Next Codex Tab", items.OnClickedNextResourceType);
    items.previousResourceTypeButton = Button(items, "Previous Codex Tab", items.OnClickedPreviousResourceType);
    items.itemTitle = Ui.Text(go, "Item Title");
    items.itemImage = Ui.Image(go, "Item Image");
    items.itemBackground = Ui.Image(go, "Item Background");
    items.itemSpriteFallback = Content.BlankSprite("No item");
    items.itemTitleFallback = "Select an item";
    items.itemTitleLocked = "Unknown item";
    items.lockedRoot = Ui.Image(go, "Item Locked").gameObject;
    items.unlockedRoot = Ui.Image(go, "Item Unlocked").gameObject;
    // A locked item still shows its classification and flavor; only its description rows sit under the unlocked root.
    items.itemClassification = Ui.Text(go, "Item Classification");
    items.itemFlavor = Ui.Text(go, "Item Flavor");
    // The description anchor is a child of unlockedRoot, so the rows below show only with that
    // root.
    items.itemDescriptionRowAnchor = Ui.Node(items.unlockedRoot, "Item Description").transform;
    for (int i = 1; i <= 6; i++) {
      var row = Ui.Node<DescriptionRow>(items.itemDescriptionRowAnchor.gameObject, "Description " + i);
      row.labelLeft = Ui.Text(row.gameObject, "Description Name " + i);
      row.labelCenter = Ui.Text(row.gameObject, "Description Line " + i);
      row.labelRight = Ui.Text(row.gameObject, "Description Value " + i);
      // All six rows start inactive.
      row.gameObject.SetActive(false);
    }
    // Tier 0 holds the items below level 1; then one tier a level.
    items.itemTiers = Enumerable.Range(0, 6).Select(t => {
      var tier = Ui.Node<ItemTier>(go, "Tier " + t);
      tier.itemInfos = Enumerable.Range(1, 6).Select(i => {
        var slot = Ui.Node<ItemInfo2>(tier.gameObject, "Codex " + t + "-" + i);
        // Each slot points back at the codex panel and gets a plain Selectable component, plus its
        // border and icon images.
        slot.itemsPanel = items;
        slot.selectable = slot.gameObject.AddComponent<Selectable>();
        slot.border = Ui.Image(slot.gameObject, "Codex Border " + t + "-" + i);
        slot.itemIcon = Ui.Image(slot.gameObject, "Codex Icon " + t + "-" + i);
        return slot;
      }).ToArray();
      return tier;
    }).ToList();

    var scores = stats.scoresPanel = Ui.Node<ScoresPanel>(stats.gameObject, "Scores");
    scores.dialog = stats;
    scores.leaderboardNameLabel = Ui.Text(scores.gameObject, "Leaderboard Name");
    scores.friendOnlyToggle = Ui.Toggle(scores.gameObject, "Friends Only", false, on => scores.OnToggledFriends());
    scores.showMeToggle = Ui.Toggle(scores.gameObject, "Show Me", false, on => scores.OnToggledShowMe());
    scores.nextLeaderboard = Button(scores, "Next Leaderboard", scores.OnClickedNextLeaderboard);
    scores.previousLeaderboard = Button(scores, "Previous Leaderboard", scores.OnClickedPreviousLeaderboard);
    scores.scoreInfoAnchor = Ui.Node(scores.gameObject, "Score List").transform;
    // Ten score rows are built; a row uses userColor (yellow) instead of defaultColor (white).
    for (int i = 1; i <= 10; i++) {
      var row = Ui.Node<ScoreInfo>(scores.scoreInfoAnchor.gameObject, "Score " + i);
      row.rankLabel = Ui.Text(row.gameObject, "Score Rank " + i);
      row.titleLabel = Ui.Text(row.gameObject, "Score Name " + i);
      row.scoreLabel = Ui.Text(row.gameObject, "Score Value " + i);
      row.defaultColor = Color.white;
      row.userColor = Color.yellow;
    }
    return stats;
  }
}

/// <summary>
/// Stands in for the menu animation's curves (the Animator stand-in only keeps state): entering Idle, once the intro
/// is over or skipped, its animation event ShowMenu shows the menu UI, and the intro can no longer be skipped.
/// </summary>
public class MenuPose : MonoBehaviour {
  public MainMenu menu;
  /// <summary>
  /// ShowMenu takes no arguments and is called by name as the Idle state's animation event. After
  /// it runs, canSkip stays false.
  /// </summary>
  void ShowMenu() {
    menu.uiRoot.SetActive(true);
    menu.canSkip = false;
  }
}

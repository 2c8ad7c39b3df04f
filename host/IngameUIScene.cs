// The "IngameUI" scene that Level loads additively ([hud]): under one root (IngameUI keeps it across area loads) the UI
// camera, the EventSystem with the AdvancedInputModule, the canvas with a HUD per user slot (slot 0 alone, slots 1
// and 2 in local coop), the nemeses, minimap, user and killer panels, the stats lines, cutscene borders, the fade and
// damage overlays, the summary screen with the world map, and IngameDialogs with every dialog in game (the pause opens
// the complaint notice, the death screen the death notice, the summary's "You won!" the win notice). FloatingText
// builds the world-space floating messages and cursor text that an area scene gives its Level.
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class IngameUIScene {
  /// <summary>
  /// The UI camera's orthographic size is half of this, so the view is 1080 units tall.
  /// </summary>
  const float CanvasHeight = 1080;

  /// <summary>
  /// Builds the UI root, its cameras, its event system and its canvas in turn; the dialogs come
  /// near the end, followed by the fade overlay and the tooltip anchor, which are the last canvas
  /// children.
  /// </summary>
  public static void Build() {
    var root = new GameObject("IngameUI");
    var ui = root.AddComponent<IngameUI>();
    ui.canvasHeight = CanvasHeight;
    var uiCamera = Content.Child<Camera>(root, "UICamera", new Vector3(0, 0, -100));
    uiCamera.orthographic = true;
    uiCamera.orthographicSize = CanvasHeight / 2;
    // The debug camera carries the MainCamera tag but starts inactive.
    ui.debugCamera = Content.Child<Camera>(root, "DebugCamera", new Vector3(0, 30, -30));
    ui.debugCamera.gameObject.tag = "MainCamera";
    ui.debugCamera.gameObject.SetActive(false);
    var events = Content.Child<EventSystem>(root, "EventSystem");
    ui.inputModule = events.gameObject.AddComponent<AdvancedInputModule>();

    ui.canvas = Ui.Node<Canvas>(root, "Canvas");
    ui.canvas.worldCamera = uiCamera;
    GameObject c = ui.canvas.gameObject;
    // The damage overlay is the canvas's first child. UI siblings draw in order, so everything
    // made after it, ending with the fade overlay, draws over it.
    ui.damageOverlay = DamageOverlay(c);
    ui.deathBackground = Ui.Image(c, "DeathBackground").gameObject;
    ui.lowFpsWarning = Ui.Text(c, "LowFpsWarning", "Low FPS!");
    // The four small ammo icons are blank sprites kept on IngameUI; AmmoUI reaches them through
    // the hud field set in Hand.
    ui.ammoIconSmallBullet = Content.BlankSprite("AmmoBullet");
    ui.ammoIconSmallShell = Content.BlankSprite("AmmoShell");
    ui.ammoIconSmallEnergy = Content.BlankSprite("AmmoEnergy");
    ui.ammoIconSmallExplosive = Content.BlankSprite("AmmoExplosive");
    // Three HUDs, Hud0 to Hud2, one for each user slot; Hud builds each one inactive.
    ui.huds = Enumerable.Range(0, 3).Select(i => Hud(c, "Hud" + i, ui)).ToArray();
    ui.nemesesUiSingleUser = Nemeses(c, "NemesesSingleUser");
    ui.nemesesUiMultiUser = Nemeses(c, "NemesesMultiUser");
    ui.miniMapUiSingleUser = MiniMap(c, "MiniMapSingleUser");
    ui.miniMapUiMultiUser = MiniMap(c, "MiniMapMultiUser");
    // The single-user panel has one name format and the multi-user panel has two ("P1: {0}", "P2:
    // {0}"); UserInfo builds one portrait panel for each format.
    ui.userInfoUiSingleUser = UserInfo(c, "UserInfoSingleUser", ui.canvas, "{0}");
    ui.userInfoUiMultiUser = UserInfo(c, "UserInfoMultiUser", ui.canvas, "P1: {0}", "P2: {0}");
    ui.killerInfoUi = Info<KillerInfoUI>(c, "KillerInfo", ui.canvas);
    ui.killerInfoUi.headerTextAlive = "Your killer";
    ui.killerInfoUi.headerTextDead = "Killed here by";
    // Three item images, Item0 to Item2, each at least 30 high.
    ui.killerInfoUi.itemImages = Enumerable.Range(0, 3).Select(i => {
      var icon = Ui.Image(ui.killerInfoUi.gameObject, "Item" + i);
      icon.gameObject.AddComponent<LayoutElement>().minHeight = 30;
      return icon;
    }).ToArray();
    ui.killerInfoUi.itemTintDefault = Color.white;
    ui.killerInfoUi.itemTintRusty = new Color(0.7f, 0.4f, 0.2f);
    ui.userStats = Ui.Node<UserStatsUI>(c, "UserStats");
    // Seven ValueUI lines, Stat0 to Stat6, revealed 0.25 apart.
    ui.userStats.lines = Enumerable.Range(0, 7).Select(i => Value(ui.userStats.gameObject, "Stat" + i)).ToArray();
    ui.userStats.revealLineDelay = 0.25f;
    foreach (Component panel in new Component[] { ui.userInfoUiSingleUser, ui.userInfoUiMultiUser, ui.killerInfoUi, ui.userStats })
      panel.gameObject.SetActive(false); // shown at the end of a run
    ui.cutsceneAnimator = Ui.Node<Animator>(c, "CutsceneBorders");
    Ui.Image(ui.cutsceneAnimator.gameObject, "BorderTop");
    Ui.Image(ui.cutsceneAnimator.gameObject, "BorderBottom");

    var dialogs = Ui.Node<IngameDialogs>(c, "Dialogs");
    ui.dialogs = dialogs;
    // Dialogs needs ui.deathBackground to exist already, since it adds the death notice button to
    // it; it returns the summary screen.
    ui.summaryScreen = Dialogs(dialogs, ui);
    ui.fadeOverlay = Ui.Node<FadeOverlay>(c, "FadeOverlay");
    ui.fadeOverlay.image = ui.fadeOverlay.gameObject.AddComponent<Image>();
    // The fade overlay starts black, over the rest of the canvas.
    ui.fadeOverlay.SetColor(Color.black);
    ui.tooltipAnchor = Ui.Node(c, "Tooltips").transform;
  }

  /// <summary>The world-space floating messages of an area's Level: a ring of texts, each carried by a one-second
  /// animation, and the text naming the pickup under the mouse.</summary>
  public static FloatingMessagesUI FloatingText(GameObject parent) {
    // Builds eight message slots, FloatingMessage0 to FloatingMessage7, that are reused in turn,
    // each with a delay of 0.2, and a cursor label for pickups.
    var floating = Ui.Node<FloatingMessagesUI>(parent, "FloatingText");
    floating.delay = 0.2f;
    floating.texts = Enumerable.Range(0, 8).Select(i => {
      var animation = Ui.Node<Animation>(floating.gameObject, "FloatingMessage" + i);
      animation.playAutomatically = false;
      // Each slot has its own Animation holding a one-second FloatUp clip, which only plays when
      // asked since playAutomatically is off.
      animation.clip = new AnimationClip { name = "FloatUp", length = 1 };
      var text = animation.gameObject.AddComponent<AnimatedTextUI>();
      text.text = text.gameObject.AddComponent<Text>();
      return text;
    }).ToArray();
    floating.cursorText = Ui.Node<CursorTextUI>(floating.gameObject, "CursorText");
    floating.cursorText.pickupTag = "Pickup";
    floating.cursorText.pickupLayers = ~0; // pickups are told by their tag
    floating.cursorText.text = Ui.Text(floating.cursorText.gameObject, "CursorLabel");
    return floating;
  }

  /// <summary>
  /// Two color keys at 0 and 1 with full alpha at both ends; the midpoint is an even blend, so
  /// Gradient(Color.red, Color.green) gives half red and half green at 0.5.
  /// </summary>
  static Gradient Gradient(Color from, Color to) {
    var gradient = new Gradient();
    gradient.SetKeys(new[] { new GradientColorKey(from, 0), new GradientColorKey(to, 1) },
      new[] { new GradientAlphaKey(1, 0), new GradientAlphaKey(1, 1) });
    return gradient;
  }

  static DamageOverlay DamageOverlay(GameObject parent) {
    var overlay = Ui.Node<DamageOverlay>(parent, "DamageOverlay");
    overlay.image = overlay.gameObject.AddComponent<Image>();
    // The animated multiplier is a constant 1. Intensity rises with damage, with 50 damage giving
    // 0.5 and 100 giving 1, and equals the damage ratio. Decay runs from 0.2 at zero health to 1
    // at full health.
    overlay.animatedMultiplier = AnimationCurve.Linear(0, 1, 1, 1);
    overlay.intensityFromDamageValue = AnimationCurve.Linear(0, 0, 100, 1);
    overlay.intensityFromDamageRatio = AnimationCurve.Linear(0, 0, 1, 1);
    overlay.decayFromHealthRatio = AnimationCurve.Linear(0, 0.2f, 1, 1);
    return overlay;
  }

  // ---- dialogs ----

  static T Dialog<T>(GameObject parent, string name, DialogController controller, string header = null, bool returns = true) where T : DialogUI {
    var dialog = Ui.Node<T>(parent, name);
    dialog.dialogController = controller;
    if (header != null) Ui.Text(dialog.gameObject, name + "Header", header);
    if (returns) dialog.defaultButton = Ui.Button(dialog.gameObject, name + "Return", dialog.Return);
    return dialog;
  }

  static Text Label(Component parent, string name, string text = "") => Ui.Text(parent.gameObject, name, text);

  static Button Button(Component parent, string name, UnityAction onClick) => Ui.Button(parent.gameObject, name, onClick);

  static Toggle Toggle(Component parent, string name, UnityAction<Toggle> onChanged) {
    var toggle = Ui.Toggle(parent.gameObject, name);
    // The listener ignores the new bool and passes the Toggle itself, so the handler reads its
    // state from the toggle.
    toggle.onValueChanged.AddListener(on => onChanged(toggle));
    return toggle;
  }

  /// <summary>Every dialog in game under one DialogController (Escape opens the pause dialog); returns the summary
  /// screen, which sits in the summary dialog with the world map it shares with the travel dialog.</summary>
  static SummaryScreen Dialogs(IngameDialogs dialogs, IngameUI ui) {
    // Every dialog built here is handed the same DialogController, and the DialogUIs under this
    // object end up in its dialogs list at the end.
    GameObject d = dialogs.gameObject;
    var controller = dialogs.controller = d.AddComponent<DialogController>();
    controller.backgroundUI = Ui.Image(d, "DialogBackground").gameObject;

    // The confirm dialog comes from MenuScene and is left out of controller.dialogs at the end.
    controller.confirmDialog = MenuScene.ConfirmDialog(d, controller);
    var pause = dialogs.pauseDialog = Dialog<PauseDialogUI>(d, "Pause", controller, "Paused");
    controller.fallbackDialog = pause;
    var options = MenuScene.OptionsDialog(d, controller);
    (dialogs.optionsDialog, dialogs.difficultyDialog, dialogs.controlsDialog, dialogs.debugDialog) = options;
    var cheat = dialogs.cheatDialog = Dialog<CheatDialogUI>(d, "Cheat", controller, "Cheats");
    Button(pause, "PauseOptions", options.options.OpenDialog);
    Button(pause, "PauseMenu", pause.OnClickedMenu);
    Button(pause, "PauseQuit", pause.OnClickedQuit);
    // The cheat button is kept as a GameObject on the pause dialog; the cheat dialog is only
    // opened through it.
    pause.cheatButton = Button(pause, "PauseCheat", cheat.OpenDialog).gameObject;

    cheat.itemIcon = Ui.Image(cheat.gameObject, "CheatItemIcon");
    cheat.itemIdName = Label(cheat, "CheatItemName");
    cheat.itemLevelName = Label(cheat, "CheatItemLevel");
    cheat.nextItemLevelButton = Button(cheat, "CheatNextLevel", cheat.NextItemLevel);
    cheat.previousItemLevelButton = Button(cheat, "CheatPreviousLevel", cheat.PreviousItemLevel);
    cheat.nextItemButton = Button(cheat, "CheatNextItem", cheat.NextItem);
    cheat.previousItemButton = Button(cheat, "CheatPreviousItem", cheat.PreviousItem);
    Button(cheat, "CheatSpawn", cheat.SpawnItem);
    Button(cheat, "CheatLevelUp", cheat.IncreaseLevel);
    cheat.ammoToggle = Toggle(cheat, "CheatAmmo", cheat.ToggleAmmo);
    cheat.mutationToggle = Toggle(cheat, "CheatMutations", cheat.ToggleMutations);
    cheat.spectatorToggle = Toggle(cheat, "CheatSpectator", cheat.ToggleSpectator);
    cheat.rustyToggle = Toggle(cheat, "CheatRusty", cheat.ToggleRusty);

    dialogs.statsDialog = MenuScene.StatsDialog(d, controller);
    var rate = dialogs.rateDialog = Dialog<RateDialogUI>(d, "Rate", controller, "Rate the game");
    Button(rate, "RateRate", rate.OnClickedRate);
    dialogs.sampleUnlockDialog = Dialog<SampleUnlockDialog>(d, "SampleUnlock", controller, "Sample unlocked");
    dialogs.characterUnlockDialog = CharacterUnlock(d, controller);
    dialogs.objectivesDialog = Dialog<DialogUI>(d, "Objectives", controller, "Clear the area and find the exit.");
    dialogs.tutorialDialog = Content.TutorialMovie(d, controller);

    var death = Dialog<DeathDialogUI>(d, "Death", controller, "You died");
    dialogs.deathDialog = death;
    death.canBeCancelled = false; // opened from the death screen during the kill cam, which a closed dialog would leave paused
    // The death notice button sits on the death background, outside the dialogs, with the label
    // "In memoriam".
    Ui.Text(Ui.Button(ui.deathBackground, "DeathNotice", death.OpenDialog).gameObject, "DeathNoticeLabel", "In memoriam");
    death.bodyText = Label(death, "DeathBody");
    // "{0}" is the place for the kill count; the win texts use the same form for kills and time.
    death.statsText = Label(death, "DeathStats", "Kills: {0}");
    death.lines = new[] { "The outpost claims another.", "Nobody will remember your name." };
    var win = dialogs.winDialog = Dialog<WinDialogUI>(d, "Win", controller, "You made it");
    win.killsText = Label(win, "WinKills", "Kills: {0}");
    win.timeText = Label(win, "WinTime", "Time: {0}");
    win.congratulatoryTextArea = Label(win, "WinCongratulations", "Congratulations, you escaped the outposts.");
    win.gratitudeTextArea = Label(win, "WinGratitude", "Thank you for playing.");
    win.congratulatoryTextAlpha = win.gratitudeTextAlpha = 1; // where the dialog's typing animation ends
    Button(win, "WinMenu", win.Menu);
    // The complaint dialog is created inline and kept nowhere but in this pause button's click
    // handler.
    Button(pause, "PauseComplain", Dialog<ComplaintDialogUI>(d, "Complaint", controller, "Stuck? Sorry; the run restarts.").OpenDialog);

    var mutate = dialogs.mutateDialog = Dialog<MutateDialog2UI>(d, "Mutate", controller, "Mutate");
    mutate.remainingText = Label(mutate, "MutateRemaining");
    // The four option buttons start with no click action and get MutateIcon, MutateTitle and
    // MutateDescription children with the same index.
    mutate.optionButtons = Enumerable.Range(0, 4).Select(i => Button(mutate, "MutateOption" + i, null)).ToArray();
    mutate.optionIcons = mutate.optionButtons.Select((b, i) => Ui.Image(b.gameObject, "MutateIcon" + i)).ToArray();
    mutate.optionTitles = mutate.optionButtons.Select((b, i) => Label(b, "MutateTitle" + i)).ToArray();
    mutate.optionDescriptions = mutate.optionButtons.Select((b, i) => Label(b, "MutateDescription" + i)).ToArray();

    var loading = dialogs.loadingDialog = Dialog<LoadingDialogUI>(d, "Loading", controller);
    loading.canBeCancelled = false;
    loading.headerLabel = Label(loading, "LoadingHeader", "Loading");
    loading.descriptionText = Label(loading, "LoadingDescription", "{0}");
    loading.hintText = Label(loading, "LoadingHint");
    // returnButton is the Return button that Dialog made as the default button, not a second one.
    loading.returnButton = loading.defaultButton;
    loading.saveButton = Button(loading, "LoadingSave", loading.OnClickedSave);
    // IngameDialogs hides the description as the dialog opens; its pop-in shows it half a second later.
    var popIn = loading.gameObject.AddComponent<Animator>();
    // The pop-in runs on unscaled time, so it still plays if the game's time scale is 0.
    popIn.updateMode = AnimatorUpdateMode.UnscaledTime;
    popIn.runtimeAnimatorController = new RuntimeAnimatorController();
    // A 0.5 state whose event sends PopIn at 0.5, its end, to LoadingPose on the same object.
    popIn.runtimeAnimatorController.AddState("Pop in", 0.5f, (0.5f, "PopIn"));
    loading.gameObject.AddComponent<LoadingPose>().dialog = loading;

    // One WorldMap is given to both the travel dialog and the summary screen, each of which has
    // its own anchor for it.
    WorldMap map = WorldMap(d);
    dialogs.worldMapUI = map.gameObject;
    var travel = dialogs.travelDialog = Dialog<TravelDialogUI>(d, "Travel", controller, "Choose your next area");
    travel.map = map;
    travel.mapAnchor = Ui.Node(travel.gameObject, "TravelMapAnchor").transform;
    travel.outOfReachPanel = InfoPanel(travel, "OutOfReach", "That area is out of reach.");
    travel.youAreHerePanel = InfoPanel(travel, "YouAreHere", "You are here.");

    // With returns false and canBeCancelled false, the summary dialog has no Return button and
    // cannot be cancelled; it is left through the screen's restart, menu and stats buttons.
    var summary = dialogs.summaryDialog = Dialog<DialogUI>(d, "Summary", controller, returns: false);
    summary.canBeCancelled = false;
    var screen = Ui.Node<SummaryScreen>(summary.gameObject, "SummaryScreen");
    screen.map = map;
    screen.dialogController = controller;
    screen.mapAnchor = Ui.Node(screen.gameObject, "SummaryMapAnchor").transform;
    screen.winRoot = Button(screen, "SummaryWon", win.OpenDialog).gameObject; // the details of the win
    Label(screen.winRoot.GetComponent<Button>(), "SummaryWonLabel", "You won!");
    screen.buttonRoot = Ui.Node(screen.gameObject, "SummaryButtons");
    Ui.Button(screen.buttonRoot, "SummaryRestart", screen.OnClickedRestart);
    Ui.Button(screen.buttonRoot, "SummaryMenu", screen.OnClickedMenu);
    Ui.Button(screen.buttonRoot, "SummaryStats", screen.OnClickedStats);

    // The loading dialog stays out: a level that starts behind it hides the others, not the one waiting for return.
    controller.dialogs = d.GetComponentsInChildren<DialogUI>(true).Where(dialog => dialog != controller.confirmDialog && dialog != loading).ToArray();
    return screen;
  }

  /// <summary>
  /// A panel with its text and an Ok button wired to the panel's OkClicked.
  /// </summary>
  static InfoPanelUI InfoPanel(Component parent, string name, string text) {
    var panel = Ui.Node<InfoPanelUI>(parent.gameObject, name);
    Label(panel, name + "Text", text);
    Button(panel, name + "Ok", panel.OkClicked);
    return panel;
  }

  /// <summary>The unlocked character: its title in the header, two body texts, portrait, items and modifiers.</summary>
  static CharacterUnlockDialog CharacterUnlock(GameObject parent, DialogController controller) {
    // Dialog makes a Return button but no header; the header label here takes the character's
    // title in "{0}".
    var unlock = Dialog<CharacterUnlockDialog>(parent, "CharacterUnlock", controller);
    GameObject u = unlock.gameObject;
    unlock.headerText = Label(unlock, "CharacterUnlockHeader", "Unlocked: {0}");
    unlock.bodyTexts = new[] { Label(unlock, "CharacterUnlockBody1"), Label(unlock, "CharacterUnlockBody2") };
    unlock.portrait = Portrait(u, "CharacterUnlockPortrait");
    unlock.portraitPlaceholder = Ui.Image(u, "CharacterUnlockPlaceholder");
    unlock.itemSpritePlaceholder = Content.BlankSprite("ItemPlaceholder");
    unlock.itemPanel = (RectTransform)Ui.Node(u, "CharacterUnlockItems").transform;
    unlock.totalItemHeight = 120;
    // Three item icons, each with a LayoutElement and its own tooltip, inside an item panel given
    // a total height of 120.
    unlock.itemIcons = Enumerable.Range(0, 3).Select(i => {
      var icon = Ui.Node<ItemIcon>(unlock.itemPanel.gameObject, "CharacterUnlockItem" + i);
      icon.icon = Ui.Image(icon.gameObject, "CharacterUnlockItemIcon" + i);
      icon.icon.gameObject.AddComponent<LayoutElement>();
      icon.tooltip = Ui.Node<TooltipUI>(icon.gameObject, "CharacterUnlockItemTooltip" + i);
      icon.tooltipLabel = Label(icon.tooltip, "CharacterUnlockItemTooltipLabel" + i);
      return icon;
    }).ToArray();
    // Six modifier lines, each with a benefit and a drawback marker and a description label.
    unlock.modifierLines = Enumerable.Range(0, 6).Select(i => {
      var line = Ui.Node<CharacterModifierLine>(u, "CharacterUnlockModifier" + i);
      line.benefitMarker = Ui.Image(line.gameObject, "CharacterUnlockBenefit" + i).gameObject;
      line.drawbackMarker = Ui.Image(line.gameObject, "CharacterUnlockDrawback" + i).gameObject;
      line.descriptionLabel = Label(line, "CharacterUnlockModifierText" + i);
      return line;
    }).ToArray();
    return unlock;
  }

  /// <summary>The world map: a button per area of the settings, placed by depth (left to right) and by its place
  /// among the areas of that depth, each joined to every area one depth further; the paths between them are made
  /// as the map's editor step would (WorldMap.CreateConnections).</summary>
  static WorldMap WorldMap(GameObject parent) {
    // The lines, nodes and paths each have their own anchor, and their prefabs are built here
    // before the area buttons.
    var map = Ui.Node<WorldMap>(parent, "WorldMap");
    GameObject m = map.gameObject;
    map.lineAnchor = Ui.Node(m, "MapLines").transform;
    map.nodeAnchor = Ui.Node(m, "MapNodes").transform;
    map.pathAnchor = Ui.Node(m, "MapPaths").transform;
    map.linePrefab = Assets.Prefab<UILine>("MapLine", l => { l.gameObject.AddComponent<RectTransform>(); l.image = l.gameObject.AddComponent<Image>(); });
    map.nodePrefab = Assets.Prefab<TravelNode>("MapNode", n => {
      n.gameObject.AddComponent<RectTransform>();
      n.image = n.gameObject.AddComponent<Image>();
      n.gridPoint = Grid(n.gameObject, 0, 0);
    });
    map.pathPrefab = Assets.Prefab<TravelPath>("MapPath");
    map.tooltipGroup = Ui.Node<CanvasGroup>(m, "MapTooltips");
    map.tooltips = map.tooltipGroup.transform;
    map.userIcon = Ui.Node<UserIcon>(m, "MapUserIcon");
    map.userIcon.map = map;
    map.userIcon.iconAnimator = map.userIcon.gameObject.AddComponent<Animator>();
    map.userIcon.nemesisIcon = NemesisIcon(map.userIcon.gameObject, "MapUserNemesis");

    // The areas come from GameSession.current, so a session must be current before Build runs.
    GameSettings.AreaSetup[] setups = GameSession.current.settings.areaSetups;
    // With no areas, the maximum depth is 0, because Max would throw on an empty array.
    int maxDepth = setups.Length == 0 ? 0 : setups.Max(a => a.depth);
    GameObject buttons = Ui.Node(m, "MapAreas");
    map.buttons = setups.Select((setup, id) => {
      var area = Ui.Node<AreaButton>(buttons, "Area" + id);
      GameObject a = area.gameObject;
      // An area's row is the number of earlier areas with the same depth: for depths [0, 1, 1, 2],
      // area 2 is row 1 and so sits at grid point (2, 1).
      int row = setups.Take(id).Count(other => other.depth == setup.depth);
      area.gridPoint = Grid(a, setup.depth * 2, row);
      // Areas at depth 0 cannot be entered, and areas at the deepest level cannot be exited.
      area.canBeEntered = setup.depth > 0;
      area.canBeExited = setup.depth < maxDepth;
      area.button = a.AddComponent<Button>();
      // The lambda captures this area, so each button reports its own area to the map.
      area.button.onClick.AddListener(() => map.AreaClicked(area));
      area.nodeIcon = a.AddComponent<Image>();
      // An area's label is its mapName, or the setup's referenceName when no area is set.
      area.headerText = Label(area, "Area" + id + "Name", setup.area != null ? setup.area.mapName : setup.referenceName);
      area.nemesisIcon = NemesisIcon(a, "Area" + id + "Nemesis");
      area.corpseRoot = Ui.Image(a, "Area" + id + "Corpse").gameObject;
      area.resourceIcon = Ui.Image(a, "Area" + id + "Resource");
      area.genericIcons = Enumerable.Range(0, 3).Select(i => Ui.Image(a, "Area" + id + "Generic" + i)).ToArray();
      area.reachableRoot = Ui.Image(a, "Area" + id + "Reachable").gameObject;
      area.animators = new[] { a.AddComponent<Animator>() };
      area.containsPrefix = "Contains ";
      area.containsSuffix = ".";
      area.tooltip = Ui.Node<TooltipUI>(a, "Area" + id + "Tooltip");
      area.tooltipText = Label(area.tooltip, "Area" + id + "TooltipText");
      area.tooltip.gameObject.SetActive(false);
      return area;
    }).ToArray();
    // Each area leads to every area exactly one depth deeper: with depths [0, 1, 1, 2], area 0
    // leads to 1 and 2, both of those lead to 3, and area 3 gets an empty array.
    for (int id = 0; id < setups.Length; id++)
      map.buttons[id].destinations = map.buttons.Where((b, to) => setups[to].depth == setups[id].depth + 1).ToArray();
    // This runs after every destinations array is set, since the connections are made from them.
    map.CreateConnections();
    return map;
  }

  static GridPoint Grid(GameObject go, int i, int j) {
    var grid = go.AddComponent<GridPoint>();
    grid.iDirection = Vector3.right;
    grid.jDirection = Vector3.down;
    grid.mapScale = 80;
    grid.i = i;
    grid.j = j;
    // Each grid step is 80, with j going down: (2, 1) is placed at (160, -80).
    go.transform.localPosition = new Vector3(i, -j) * grid.mapScale; // where the editor snapped it
    return grid;
  }

  /// <summary>
  /// An icon with images for two held items and the armor, built inactive.
  /// </summary>
  static NemesisIcon NemesisIcon(GameObject parent, string name) {
    var icon = Ui.Node<NemesisIcon>(parent, name);
    icon.heldItem1Icon = Ui.Image(icon.gameObject, name + "Item1");
    icon.heldItem2Icon = Ui.Image(icon.gameObject, name + "Item2");
    icon.armorItemIcon = Ui.Image(icon.gameObject, name + "Armor");
    icon.gameObject.SetActive(false);
    return icon;
  }

  // ---- HUD ----

  static HeadsUpDisplay Hud(GameObject parent, string name, IngameUI ui) {
    // The warnings, three equipment setups, armor and killstreak of one user slot; the HUD is
    // built inactive.
    var hud = Ui.Node<HeadsUpDisplay>(parent, name);
    GameObject h = hud.gameObject;
    hud.warningUI = Ui.Node<WarningUI>(h, name + "Warnings");
    GameObject w = hud.warningUI.gameObject;
    hud.warningUI.lowAmmoUI = Ui.Text(w, name + "LowAmmo", "Low Ammo!");
    hud.warningUI.outOfAmmoUI = Ui.Text(w, name + "OutOfAmmo", "Out of Ammo!");
    hud.warningUI.reloadingUI = Ui.Text(w, name + "Reloading", "Reloading");
    hud.warningUI.coopWaitingUI = Ui.Text(w, name + "CoopWaiting", "Waiting for the other user");
    hud.setupUIs = Enumerable.Range(0, 3).Select(i => Equipment(h, name + "Setup" + i, ui)).ToArray();
    hud.armorUI = Ui.Node<ArmorUI>(h, name + "Armor");
    GameObject a = hud.armorUI.gameObject;
    hud.armorUI.background = ItemBackground(a, name + "ArmorBackground");
    hud.armorUI.icon = Ui.Image(a, name + "ArmorIcon");
    hud.armorUI.durabilityBar = Ui.Image(a, name + "ArmorDurability");
    hud.armorUI.effectiveness = Ui.Text(a, name + "ArmorEffectiveness");
    hud.armorUI.health = Ui.Text(a, name + "ArmorHealth");
    // The durability bar's color runs from red at 0 to green at 1.
    hud.armorUI.durabilityGradient = Gradient(Color.red, Color.green);
    hud.comboUI = Ui.Node<ComboUI>(h, name + "Combo");
    hud.comboUI.headerText = Ui.Text(hud.comboUI.gameObject, name + "Killstreak");
    hud.comboUI.fillImage = Ui.Image(hud.comboUI.gameObject, name + "KillstreakBar");
    hud.comboUI.barGradient = Gradient(Color.yellow, Color.red);
    h.SetActive(false);
    return hud;
  }

  static EquipmentUI Equipment(GameObject parent, string name, IngameUI ui) {
    var setup = Ui.Node<EquipmentUI>(parent, name);
    GameObject s = setup.gameObject;
    setup.backgroundLeft = ItemBackground(s, name + "Left");
    setup.backgroundRight = ItemBackground(s, name + "Right");
    setup.backgroundBoth = ItemBackground(s, name + "Both");
    setup.itemUILeft = Hand(s, name + "HandLeft", ui);
    setup.itemUIRight = Hand(s, name + "HandRight", ui);
    // The ammo colors depend on whether the setup is active and has ammo. Dark red (0.5, 0, 0) is
    // for an inactive setup that is out of ammo.
    setup.hasAmmoActive = Color.white;
    setup.hasAmmoInactive = Color.gray;
    setup.noAmmoActive = Color.red;
    setup.noAmmoInactive = new Color(0.5f, 0, 0);
    setup.backgroundActive = setup.itemActive = setup.itemEmptyActive = Color.white;
    setup.backgroundInactive = setup.itemInactive = setup.itemEmptyInactive = Color.gray;
    setup.reloadGradient = Gradient(Color.yellow, Color.white);
    // Clip and durability share one red-to-green gradient object.
    setup.clipGradient = setup.durabilityGradient = Gradient(Color.red, Color.green);
    return setup;
  }

  /// <summary>
  /// An item slot: its background image, an icon, a blank sprite for when empty, and a tooltip with
  /// a label.
  /// </summary>
  static ItemBackgroundUI ItemBackground(GameObject parent, string name) {
    var background = Ui.Node<ItemBackgroundUI>(parent, name);
    background.background = background.gameObject.AddComponent<Image>();
    background.icon = Ui.Image(background.gameObject, name + "Icon");
    background.emptySprite = Content.BlankSprite("Empty");
    background.tooltip = Ui.Node<TooltipUI>(background.gameObject, name + "Tooltip");
    background.tooltipLabel = Ui.Text(background.tooltip.gameObject, name + "TooltipLabel");
    return background;
  }

  static HandUI Hand(GameObject parent, string name, IngameUI ui) {
    var hand = Ui.Node<HandUI>(parent, name);
    GameObject h = hand.gameObject;
    hand.nameText = Ui.Text(h, name + "Name");
    hand.ammoUI = Ui.Node<AmmoUI>(h, name + "Ammo");
    // AmmoUI is given the IngameUI, which holds the four small ammo icons.
    hand.ammoUI.hud = ui;
    hand.ammoUI.iconImage = Ui.Image(hand.ammoUI.gameObject, name + "AmmoIcon");
    hand.ammoUI.countText = Ui.Text(hand.ammoUI.gameObject, name + "AmmoCount");
    hand.ammoUI.backgroundImage = hand.ammoUI.gameObject.AddComponent<Image>();
    hand.clipBar = Ui.Image(h, name + "Clip");
    hand.durabilityBar = Ui.Image(h, name + "Durability");
    return hand;
  }

  // ---- panels ----

  static PortraitRenderer Portrait(GameObject parent, string name) {
    var portrait = Ui.Node<PortraitRenderer>(parent, name);
    // Three image layers in the order Face, Eyes, Mouth, named after the portrait plus the layer.
    portrait.layers = new[] { "Face", "Eyes", "Mouth" }.Select(l => Ui.Image(portrait.gameObject, name + l)).ToArray();
    return portrait;
  }

  static NemesesUI Nemeses(GameObject parent, string name) {
    var nemeses = Ui.Node<NemesesUI>(parent, name);
    // Six nemesis slots, each with a name, portrait and health bar, all built inactive.
    nemeses.infoUis = Enumerable.Range(0, 6).Select(i => {
      var info = Ui.Node<NemesisInfoUI>(nemeses.gameObject, name + "Nemesis" + i);
      info.nameText = Ui.Text(info.gameObject, name + "NemesisName" + i);
      info.portrait = Portrait(info.gameObject, name + "NemesisPortrait" + i);
      info.healthBar = Ui.Image(info.gameObject, name + "NemesisHealth" + i);
      info.gameObject.SetActive(false);
      return info;
    }).ToArray();
    return nemeses;
  }

  static MiniMapUI MiniMap(GameObject parent, string name) {
    var map = Ui.Node<MiniMapUI>(parent, name);
    map.mapImage = Ui.Node<RawImage>(map.gameObject, name + "Image");
    return map;
  }

  /// <summary>A character's panel with its callout line (two legs and a dot) from the nearest corner node.</summary>
  static T Info<T>(GameObject parent, string name, Canvas canvas) where T : WorldInfoUI {
    var info = Ui.Node<T>(parent, name);
    GameObject i = info.gameObject;
    info.canvas = canvas;
    info.headerText = Ui.Text(i, name + "Header");
    info.bodyText = Ui.Text(i, name + "Body");
    info.portrait = Portrait(i, name + "Portrait");
    info.nodes = new[] { new Vector2(-100, 0), new Vector2(100, 0) }.Select((p, n) => {
      var node = (RectTransform)Ui.Node(i, name + "Node" + n).transform;
      node.anchoredPosition = p;
      return node;
    }).ToArray();
    info.line1 = Line(i, name + "Line1");
    info.line2 = Line(i, name + "Line2");
    info.dot = Ui.Image(i, name + "Dot");
    info.SetRenderLines(true);
    return info;
  }

  static UILine Line(GameObject parent, string name) {
    var line = Ui.Node<UILine>(parent, name);
    line.image = line.gameObject.AddComponent<Image>();
    return line;
  }

  static UserInfoUI UserInfo(GameObject parent, string name, Canvas canvas, params string[] nameFormats) {
    var info = Ui.Node<UserInfoUI>(parent, name);
    info.headerLabel = Ui.Text(info.gameObject, name + "Header");
    info.bodyLabel = Ui.Text(info.gameObject, name + "Body");
    info.headerTextAlive = "Survived";
    info.headerTextDead = "Deceased";
    info.nameFormats = nameFormats;
    // One PlayerInfoUI panel is built for each name format, so the panel for one user has one
    // portrait and the panel for two has two.
    info.portraits = nameFormats.Select((f, i) => Info<PlayerInfoUI>(info.gameObject, name + "User" + i, canvas)).ToArray();
    return info;
  }

  /// <summary>
  /// A line with a header, a count and a background image.
  /// </summary>
  static ValueUI Value(GameObject parent, string name) {
    var value = Ui.Node<ValueUI>(parent, name);
    value.headerText = Ui.Text(value.gameObject, name + "Header");
    value.countText = Ui.Text(value.gameObject, name + "Count");
    value.backgroundImage = value.gameObject.AddComponent<Image>();
    return value;
  }
}

/// <summary>
/// Stands in for the loading dialog's pop-in curve (the Animator stand-in only keeps state): the Pop in state, played
/// each time the dialog opens, sends PopIn, which shows the area's description.
/// </summary>
public class LoadingPose : MonoBehaviour {
  /// <summary>
  /// Set by Dialogs in IngameUIScene to the loading dialog on the same object.
  /// </summary>
  public LoadingDialogUI dialog;
  /// <summary>
  /// Called by the PopIn event at the end of the Pop in state; it enables the description text of
  /// the same loading dialog.
  /// </summary>
  void PopIn() => dialog.descriptionText.enabled = true;
}

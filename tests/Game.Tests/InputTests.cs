/*
 * Checks bindings and the input controller against simulated keys, axes and joysticks. Start loads
 * the menu so that GameSession builds its InputSetup; User builds a bare user wired as its
 * character would be, under an inactive in-game UI whose dialogs use the test's DialogController;
 * OpenControls builds the controls dialog on a fresh canvas. The constructor fixes English and a
 * 1920x1080 screen for every test, so key names and the screen centre at x 960 stay stable.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>
/// Bindings of the host's GameSession, the user's controller on a plain user object (wired as the user's
/// character would be, under an in-game UI holding only its dialog controller), the user's keys on the user that the
/// menu's Start brings into the area, and the host's controls dialog.
/// </summary>
public class InputTests : EngineTest {
  /// <summary>
  /// One controller, not in-game, shared by the bare user's UI, the test dialog and the controls
  /// dialog.
  /// </summary>
  readonly DialogController dialogs;

  public InputTests() {
    Application.systemLanguage = SystemLanguage.English;
    Screen.SetResolution(1920, 1080, true);
    dialogs = new GameObject("Dialogs").AddComponent<DialogController>();
    dialogs.ingame = false;
  }

  /// <summary>
  /// Two frames let the menu's GameSession set up its bindings from the current system language.
  /// </summary>
  static InputSetup Start() {
    Scenes.Register();
    SceneManager.LoadScene("Menu");
    PlayerLoop.RunFrames(2);
    return GameSession.current.inputSetup;
  }

  static void Tap(KeyCode key) {
    InputState.SetKey(key, true);
    InputState.SetKey(key, false);
    PlayerLoop.RunFrame();
  }

  [Fact]
  public void AJoystickTakesSlotTwoThenTheNextTakesSlotOne() {
    InputSetup setup = Start();
    InputState.SetJoysticks(new[] { "Xbox 360 Controller" });
    // Pressing A on the first pad claims slot 2 for it.
    InputState.SetKey(KeyCode.Joystick1Button0, true);
    PlayerLoop.RunFrame();
    Assert.Equal(("A", "Left Stick Left"), (setup.GetInputName(InputType.Jump, 2), setup.GetInputName(InputType.MoveLeft, 2)));
    // Without a slot GetInputState reads every slot, so the pad's jump counts while keyboard slot
    // 0 stays off.
    Assert.True(setup.GetInputState(InputType.Jump, 2) && setup.GetInputState(InputType.Jump));
    Assert.False(setup.GetInputState(InputType.Jump, 0));

    InputState.SetJoysticks(new[] { "Xbox 360 Controller", "USB Gamepad" });
    // Moving the second pad's X axis claims slot 1, the free one.
    InputState.SetAxis("Joystick2 X", -0.8f);
    PlayerLoop.RunFrame();
    // Slot 1's jump is named by its raw button, unlike the named layout in slot 2.
    Assert.Equal(("A", "Joystick2Button0"), (setup.GetInputName(InputType.Jump, 2), setup.GetInputName(InputType.Jump, 1)));
    // An axis at -0.8 reads as 0.8 of MoveLeft.
    Assert.Equal(0.8f, setup.GetInputValue(InputType.MoveLeft, 1));
    Assert.True(setup.GetInputState(InputType.MoveLeft, 1));
    Assert.Equal("Space", setup.GetInputName(InputType.Jump, 0));
  }

  [Fact]
  public void AFrenchSystemGetsTheFrenchKeyboardLayout() {
    // The language is read when the bindings are set up, so restoring English right after Start
    // leaves the French layout in place.
    Application.systemLanguage = SystemLanguage.French;
    InputSetup setup = Start();
    Application.systemLanguage = SystemLanguage.English;
    InputState.SetKey(KeyCode.Z, true);
    PlayerLoop.RunFrame();
    Assert.True(setup.GetInputState(InputType.MoveUp));
    // Move left, move up and equip primary sit on Q, Z and A.
    Assert.Equal(new[] { "Q", "Z", "A" }, new[] { InputType.MoveLeft, InputType.MoveUp, InputType.EquipPrimary }.Select(t => setup.GetInputName(t, 0)));
  }

  // A user object as the user's character wires it: the controller and the controls on a child of the level's root.
  UserPlayer User() {
    // Components are added to inactive objects so none wakes before its fields are set; the user
    // object is activated last, with everything wired.
    Start();
    // Camera.main finds the camera by its MainCamera tag; it looks down at 60 degrees from 20
    // units up.
    var camera = new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
    camera.transform.position = new Vector3(0, 20, -10);
    camera.transform.rotation = Quaternion.Euler(60, 0, 0);
    var ui = new GameObject("IngameUI");
    // The in-game UI stays inactive; only IngameUI.current, its dialogs and PlaySession.current
    // are needed.
    ui.SetActive(false);
    IngameUI.current = ui.AddComponent<IngameUI>();
    IngameUI.current.dialogs = ui.AddComponent<IngameDialogs>();
    IngameUI.current.dialogs.controller = dialogs;
    PlaySession.current = ui.AddComponent<PlaySession>();
    var go = new GameObject("User");
    go.SetActive(false);
    go.transform.SetParent(new GameObject("Root").transform);
    var user = go.AddComponent<UserPlayer>();
    // The UserPlayer component stays disabled, so only the controller and UserControls run.
    user.enabled = false;
    user.destructible = go.AddComponent<Destructible>();
    user.movement = go.AddComponent<PlayerMovement>();
    user.inputController = go.AddComponent<InputController>();
    user.inputController.user = user;
    var animation = go.AddComponent<CharacterAnimation>();
    animation.animator = go.AddComponent<Animator>();
    // The animator gets both arm layers before Equipment.Initialize reads it.
    animation.animator.runtimeAnimatorController = new RuntimeAnimatorController();
    animation.animator.runtimeAnimatorController.AddLayer("Arm Left");
    animation.animator.runtimeAnimatorController.AddLayer("Arm Right");
    var equipment = user.equipment = go.AddComponent<Equipment>();
    equipment.characterAnimation = animation;
    equipment.setups = new[] { new ItemSetup(), new ItemSetup() };
    equipment.aimLeft = go.AddComponent<LookAt>();
    equipment.aimRight = go.AddComponent<LookAt>();
    equipment.dressform = go.AddComponent<Dressform>();
    equipment.Initialize(user, user.destructible, animation.animator, 0);
    go.AddComponent<UserControls>().user = user;
    go.SetActive(true);
    return user;
  }

  [Fact]
  public void TheControllerMovesAndAimsTheUserByMouseOrStick() {
    UserPlayer user = User();
    InputController input = user.inputController;
    InputState.SetJoysticks(new[] { "Xbox 360 Controller" });
    InputState.SetAxis("Joystick1 Axis 4", -1);
    InputState.SetKey(KeyCode.W, true);
    InputState.SetKey(KeyCode.D, true);
    PlayerLoop.RunFrame();

    // Movement reads (1, 1) raw while the user moves along the normalized diagonal.
    Assert.Equal(new Vector2(1, 1), input.GetMovementVector());
    Assert.Equal(new Vector3(1, 0, 1).normalized, user.movement.GetMove());
    // The right stick held fully left gives a look-ahead 0.75 to the left and aims left of centre,
    // at the height of a point one unit up.
    Assert.Equal(new Vector2(-0.75f, 0), input.GetLookAheadOffset());
    Vector2 aim = input.GetScreenPosition(user);
    Assert.True(aim.x < 960 && Mathf.Abs(aim.y - Camera.main.WorldToScreenPoint(Vector3.up).y) < 1);

    InputState.SetAxis("Joystick1 Axis 4", 0);
    InputState.MoveMouse(new Vector2(1900, 540));
    PlayerLoop.RunFrame();
    // With the stick released, the mouse at (1900, 540) takes over aim and the look-ahead points
    // fully right.
    Assert.False(input.IsUsingJoystickAiming());
    Assert.Equal(new Vector2(1900, 540), input.GetScreenPosition(user));
    Assert.Equal(new Vector2(1, 0), input.GetLookAheadOffset());

    // With the virtual crosshair the cursor moves by the mouse delta, here 100 on X.
    GameSession.current.settings.useVirtualCrosshair = true;
    Vector2 cursor = input.GetScreenPosition(user);
    InputState.SetAxis("Mouse X", 100);
    PlayerLoop.RunFrame();
    Assert.Equal(cursor + new Vector2(100, 0), input.GetScreenPosition(user));
  }

  [Fact]
  public void TheUsersKeysSwapHandsAndSetsTheWheelCyclesSetupsAndMOpensTheMutateDialog() {
    Start();
    // The intro is skipped with Return after 28 frames, and 70 frames after Start the area is
    // ready.
    PlayerLoop.RunFrames(28);
    Tap(KeyCode.Return);
    PlayerLoop.RunFrames(5);
    UIInteraction.Click(GameObject.Find("Start"));
    PlayerLoop.RunFrames(70);
    Equipment equipment = Level.current.users.Single().equipment;
    Assert.Equal(("Pistol", "Machete"), (equipment.GetItem(0, true).name, equipment.GetItem(0, false).name));
    int weapons = equipment.GetWeapons().Count;
    Tap(KeyCode.T);
    PlayerLoop.RunFrame();
    Assert.Equal(("Machete", "Pistol"), (equipment.GetItem(0, true).name, equipment.GetItem(0, false).name));
    Assert.Equal(weapons, equipment.GetWeapons().Count); // the swapped items' weapons are not registered again
    Tap(KeyCode.Tab);
    PlayerLoop.RunFrame();
    Assert.Equal(1, equipment.GetActiveSetupIndex());
    // One scroll step moves from setup 1 back to setup 0 of the two.
    InputState.Scroll(1);
    PlayerLoop.RunFrames(2);
    Assert.Equal(0, equipment.GetActiveSetupIndex());
    Tap(KeyCode.M);
    var dialogs = IngameUI.current.dialogs;
    Assert.True(dialogs.controller.IsInDialog(dialogs.mutateDialog));
  }

  [Fact]
  public void InputIsSuppressedWhileADialogIsOpenAndOnTheFrameItCloses() {
    InputController input = User().inputController;
    var dialog = Ui.Node<DialogUI>(null, "Dialog");
    dialog.dialogController = dialogs;
    // Space is held down before the dialog opens.
    InputState.SetKey(KeyCode.Space, true);
    PlayerLoop.RunFrame();
    Assert.True(input.GetInputPressed(InputType.Jump) && input.GetInputHeld(InputType.Jump));

    // While a dialog is open the release is not reported and the key no longer counts as held.
    dialog.OpenDialog();
    InputState.SetKey(KeyCode.Space, false);
    PlayerLoop.RunFrame();
    Assert.False(input.GetInputReleased(InputType.Jump) || input.GetInputHeld(InputType.Jump));

    dialog.CloseDialog();
    // A key held across the closing is ignored for two frames and counts only after it is
    // released.
    InputState.SetKey(KeyCode.Space, true);
    PlayerLoop.RunFrames(2);
    Assert.False(input.GetInputPressed(InputType.Jump) || input.GetInputHeld(InputType.Jump));
    InputState.SetKey(KeyCode.Space, false);
    PlayerLoop.RunFrame();
    // A fresh tap after the release is reported.
    Tap(KeyCode.Space);
    Assert.True(input.GetInputPressed(InputType.Jump));
  }

  /// <summary>
  /// Builds the controls dialog on a new canvas with the shared controller and opens it.
  /// </summary>
  ControlsDialog OpenControls() {
    var dialog = ControlsDialogContent.Build(Ui.Canvas("Canvas").gameObject, dialogs);
    dialog.OpenDialog();
    return dialog;
  }

  [Fact]
  public void ARebindingThatOverlapsAnotherWarnsAndIsKeptAfterARestart() {
    InputSetup setup = Start();
    ControlsDialog dialog = OpenControls();
    Assert.Equal("Space", GameObject.Find("Jump 0 Binding").GetComponent<UnityEngine.UI.Text>().text);
    // Clicking the row starts a capture, and the binding label prompts for a key.
    UIInteraction.Click(GameObject.Find("Jump 0"));
    PlayerLoop.RunFrames(3);
    Assert.Equal("Press A Button", GameObject.Find("Jump 0 Binding").GetComponent<UnityEngine.UI.Text>().text);
    Tap(KeyCode.Q);
    PlayerLoop.RunFrame();

    Assert.Equal("Q", GameObject.Find("Jump 0 Binding").GetComponent<UnityEngine.UI.Text>().text);
    // Q is already bound elsewhere in slot 0, so the overlap is flagged and exactly one tooltip
    // warns of it.
    Assert.True(setup.HasOverlappingAssignment(InputType.Jump, 0));
    Assert.Single(dialog.tooltipAnchor.GetComponentsInChildren<TooltipUI>());
    // Quitting, resetting the loop and starting again reads Q back, so the rebinding was saved.
    Application.Quit();
    PlayerLoop.Reset();
    Assert.Equal("Q", Start().GetInputName(InputType.Jump, 0));
  }

  [Fact]
  public void TheControlsDialogCapturesAStickSetsTheSlidersResetsAndSummarizes() {
    // The pad is present before Start so slot 2 is bound to it.
    InputState.SetJoysticks(new[] { "Xbox 360 Controller" });
    InputSetup setup = Start();
    ControlsDialog dialog = OpenControls();
    UIInteraction.Click(GameObject.Find("Jump 2"));
    PlayerLoop.RunFrames(3);
    // Capturing the first pad's axis 5 at -1 binds jump to the right stick pushed up.
    InputState.SetAxis("Joystick1 Axis 5", -1);
    PlayerLoop.RunFrame();
    Assert.Equal("Right Stick Up", setup.GetInputName(InputType.Jump, 2));
    UIInteraction.Click(GameObject.Find("Character Movement 1"));
    dialog.joystickSensitivities[1].value = 2;
    // The toggle and the slider write straight through to the static settings.
    Assert.True(InputSetup.characterMovements[0].value);
    Assert.Equal(2, InputSetup.joystickSensivities[1].value);

    UIInteraction.Click(GameObject.Find("Controls Summary"));
    // The summary lists each action's three bindings as key codes or a signed axis.
    Assert.Contains("Jump: KeyCode:Space / KeyCode:None / Axis:-Joystick1 Axis 5", dialog.inputDialog.inputField.text);
    Assert.True(dialogs.IsInDialog(dialog.inputDialog));
    UIInteraction.Click(GameObject.Find("Input Back"));
    // Reset restores A for the pad's jump, clears the toggle and puts the sensitivity back to 1.
    UIInteraction.Click(GameObject.Find("Controls Reset"));
    Assert.Equal("A", setup.GetInputName(InputType.Jump, 2));
    Assert.False(InputSetup.characterMovements[0].value);
    Assert.Equal(1, dialog.joystickSensitivities[1].value);
  }
}

// The controls dialog ([input]), built for the options dialogs of the main menu ([menus]) and of the in-game UI
// ([hud]): a binding button per action (InputType) and binding slot (0: keyboard and mouse, 1 and 2: joysticks),
// named "<action> <slot>" (click "Jump 0", then press a key), the movement-mode toggles, the stick sliders, the
// look-ahead slider, reset, and the summary shown in an InputDialog beside it. Both are returned inactive, as the
// dialogs of a scene start hidden.
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public static class ControlsDialogContent {
  static readonly string[] StickAxes = { "X", "Y", "Axis 4", "Axis 5" };

  public static ControlsDialog Build(GameObject parent, DialogController controller) {
    var root = Ui.Node(parent, "ControlsDialog");
    root.SetActive(false);
    var dialog = root.AddComponent<ControlsDialog>();
    dialog.dialogController = controller;
    dialog.group = root.AddComponent<CanvasGroup>();
    dialog.tooltipAnchor = Ui.Node(root, "Tooltips").transform;
    Ui.Text(root, "Controls Title", "Controls");

    var warning = Assets.Prefab("Overlap Warning", p => {
      p.AddComponent<RectTransform>();
      Ui.Text(p, "Overlap Warning Text", "Also bound to another action");
    }).AddComponent<TooltipUI>();
    string[] axes = new[] { 1, 2 }.SelectMany(j => StickAxes.Select(a => "Joystick" + j + " " + a)).ToArray();
    foreach (InputType type in Enum.GetValues(typeof(InputType))) {
      var row = Ui.Node(root, type + " Row");
      Ui.Text(row, type + " Label", type.ToString());
      for (int slot = 0; slot < InputSetup.InputCounts; slot++) {
        var button = Ui.Button(row, type + " " + slot);
        var input = button.gameObject.AddComponent<InputButton>();
        input.controllerDialog = dialog;
        input.inputType = type;
        input.inputIndex = slot;
        input.button = button;
        input.label = Ui.Text(button.gameObject, type + " " + slot + " Binding");
        input.axisNames = axes;
        input.inputOverlapWarningPrefab = warning;
      }
    }

    dialog.characterMovementToggles = new Toggle[2];
    dialog.joystickSensitivities = new Slider[2];
    dialog.joystickRanges = new Slider[2];
    for (int i = 0; i < 2; i++) {
      var toggle = dialog.characterMovementToggles[i] = Ui.Toggle(root, "Character Movement " + (i + 1));
      toggle.onValueChanged.AddListener(_ => dialog.OnToggledCharacterMovement(toggle));
      var sensitivity = dialog.joystickSensitivities[i] = Ui.Slider(root, "Joystick Sensitivity " + (i + 1), 0.1f, 3, 1);
      sensitivity.onValueChanged.AddListener(_ => dialog.OnChangedJoystickSensitivity(sensitivity));
      var range = dialog.joystickRanges[i] = Ui.Slider(root, "Joystick Range " + (i + 1), 0.1f, 1, 0.75f);
      range.onValueChanged.AddListener(_ => dialog.OnChangedJoystickRange(range));
    }
    dialog.lookAheadDistance = Ui.Slider(root, "Look Ahead Distance", 0, 10, 3.5f, _ => dialog.OnChangedLookAheadSlider());
    Ui.Button(root, "Controls Reset", dialog.OnClickedResetDefaults);
    Ui.Button(root, "Controls Summary", dialog.OnClickedSummary);
    dialog.defaultButton = Ui.Button(root, "Controls Back", dialog.Return);

    var summary = Ui.Node(parent, "InputDialog");
    summary.SetActive(false);
    var inputDialog = dialog.inputDialog = summary.AddComponent<InputDialog>();
    inputDialog.dialogController = controller;
    inputDialog.headerLabel = Ui.Text(summary, "Input Header");
    inputDialog.inputDescription = Ui.Text(summary, "Input Description");
    inputDialog.inputField = Ui.Node<InputField>(summary, "Input Field");
    inputDialog.defaultButton = Ui.Button(summary, "Input Back", inputDialog.Return);
    return dialog;
  }
}

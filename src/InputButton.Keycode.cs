using UnityEngine;

public partial class InputButton
{
	private static readonly KeyCode[] keyCodes = (KeyCode[])System.Enum.GetValues (typeof(KeyCode));

	/// <summary>
	/// Binds a key pressed this frame that is not in ignoredKeyCodes; Escape is stored as unassigned
	/// by InputSetup.SetInputKeycode. The search runs from the last KeyCode, so a joystick's own
	/// button (Joystick1Button0) wins over the any-joystick code (JoystickButton0) that it also sets.
	/// </summary>
	void CheckKeycodeInput()
	{
		for (int i = keyCodes.Length - 1; i >= 0; i--) {
			KeyCode keyCode = keyCodes [i];
			if (!Input.GetKeyDown (keyCode) || ignoredKeyCodes.Contains (keyCode)) {
				continue;
			}

			inputSetup.SetInputKeycode (inputType, keyCode, inputIndex);
			controllerDialog.StopEditing (this);
			controllerDialog.PlayClickSound ();
			break;
		}
	}
}

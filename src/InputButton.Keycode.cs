using UnityEngine;

public partial class InputButton
{
	private static readonly KeyCode[] keyCodes = (KeyCode[])System.Enum.GetValues (typeof(KeyCode));

	/// <summary>
	/// Binds the first key pressed this frame, in KeyCode order, that is not in ignoredKeyCodes.
	/// Escape is stored as unassigned by InputSetup.SetInputKeycode.
	/// </summary>
	void CheckKeycodeInput()
	{
		foreach (KeyCode keyCode in keyCodes) {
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

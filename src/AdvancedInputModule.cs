using UnityEngine;

namespace UnityEngine.EventSystems
{
	/// <summary>
	/// Input module of the in-game UI that listens only to the devices switched on, so in local coop
	/// a dialog answers just the user it belongs to. inputsActive[0] is the keyboard and
	/// inputsActive[j + 1] joystick j; mouseActive is the mouse, whose clicks the stand-in delivers
	/// straight to the UI (the host's click command) rather than through an input module.
	/// </summary>
	public class AdvancedInputModule : BaseInputModule
	{
		public bool mouseActive = true;
		public bool[] inputsActive = new bool[] { true, true, true, true };

		/// <summary>
		/// A submit (return or enter on the keyboard, button 0 on a joystick) from an active device
		/// presses the selected object, as a click on it would.
		/// </summary>
		public override void Process()
		{
			GameObject selected = eventSystem.currentSelectedGameObject;
			if (selected == null || !SubmitPressed()) {
				return;
			}

			var data = new PointerEventData(eventSystem);
			ExecuteEvents.Execute(selected, data, ExecuteEvents.pointerClickHandler);
		}

		bool SubmitPressed()
		{
			if (inputsActive[0]) {
				if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter)) {
					return true;
				}
			}
			for (int i = 1; i < inputsActive.Length; i++) {
				if (inputsActive[i] && Input.GetKeyDown(JoystickSetup.ConvertKeyCode(KeyCode.JoystickButton0, i - 1))) {
					return true;
				}
			}
			return false;
		}
	}
}

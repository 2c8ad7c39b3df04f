/*
 * Per-user input layer for a Unity component: each frame, Update samples every InputType from the
 * session's InputSetup and derives pressed, released and held flags, then picks mouse or joystick
 * aiming, smooths the joystick aim and moves a virtual cursor. In local co-op, user index 0 merges
 * device slots 0 and 1, and every other user reads slot userIndex+1. The aim queries read whatever
 * state the latest Update left behind. Awake must run first, since it fills the four dictionaries
 * that Update, ResetInput and the getters index.
 */
using System.Collections.Generic;
using UnityEngine;

public class InputController : MonoBehaviour
{
	public UserPlayer user;

	private System.Array inputTypes;

	/// <summary>
	/// inputPressed and inputReleased are one-frame edges; inputHeld stays true from a counted
	/// press until the state drops or a dialog frame occurs.
	/// </summary>
	private Dictionary<InputType, bool> inputPressed;
	private Dictionary<InputType, bool> inputReleased;
	private Dictionary<InputType, bool> inputState;
	private Dictionary<InputType, bool> inputHeld;

	/// <summary>
	/// Dialog flag from the previous frame, so edges stay suppressed on the first frame after a
	/// dialog closes.
	/// </summary>
	private bool wasInDialog;

	/// <summary>
	/// Toggled only by UpdateAimMethod; each Check method looks only for a switch away from the
	/// current method.
	/// </summary>
	private bool mouseAiming;
	/// <summary>
	/// Cursor offset relative to the user, in the space chosen by virtualCursorMode.
	/// </summary>
	private Vector3 virtualMousePosition;
	private Vector2 previousPositionMouse;
	/// <summary>
	/// Allocated on the first UpdateAimMethod call with InputSetup.InputCounts zeroed entries, so
	/// the first stick reading farther than 0.25 from the origin counts as movement.
	/// </summary>
	private Vector2[] previousPositionJoystick;
	/// <summary>
	/// Written by GetJoystickInput as a side effect, not by Update.
	/// </summary>
	private bool joystickAiming;

	/// <summary>
	/// Lerp factor per frame: 1 takes the new input at once, 0 freezes the smoothed value.
	/// </summary>
	[Range(0,1)]
	public float joystickAimingSpeed = 1f;
	private Vector2 smoothJoystickInput = Vector2.zero;

	public VirtualCursorMode virtualCursorMode
		= VirtualCursorMode.UserScreenSpace;

	public enum VirtualCursorMode {
		None,
		UserLocalSpace,  // virtual cursor is always x distance away from position of the object that is being controlled
		UserScreenSpace, // virtual cursor always has same x,y distance on screen from object the player is controlling
	}

	/// <summary>
	/// Keeps the last aim direction so a stick resting inside the dead zone still points somewhere.
	/// </summary>
	private Vector2 lastAimOffset = Vector2.zero;

	[Range(0,1)]
	public float minJoystickDistance = 0.05f;

	public bool userRelativeJoystick = true;

	public float userRelativeJoystickDistance = 10f;

	public float userRelativeJoystickElevation = 1f;

	//
	// Initialization
	//

	void Awake() {
		inputPressed  = new Dictionary<InputType, bool>();
		inputReleased = new Dictionary<InputType, bool>();
		inputState    = new Dictionary<InputType, bool>();
		inputHeld     = new Dictionary<InputType, bool>();
		inputTypes    = System.Enum.GetValues(typeof(InputType));
		
		foreach(InputType inputType in inputTypes) {
			inputPressed .Add(inputType, false);
			inputReleased.Add(inputType, false);
			inputState   .Add(inputType, false);
			inputHeld    .Add(inputType, false);
		}
	}
	
	/// <summary>
	/// All four maps are cleared, so a button still down on the next Update reports a fresh press,
	/// because its last state now reads false.
	/// </summary>
	public void ResetInput() {
		foreach(InputType inputType in inputTypes) {
			inputState   [inputType] = false;
			inputPressed [inputType] = false;
			inputReleased[inputType] = false;
			inputHeld    [inputType] = false;
		}
	}

	//
	// Frame Logic
	//

	public void Update()
	{
		bool inDialog = IngameUI.current.dialogs.controller.IsInDialog();

		foreach(InputType inputType in inputTypes) {
			
			// special case: when closing a dialog, don't
			// process keyup, this is a feature.
			bool ignoreNextRelease = inDialog || wasInDialog;

			bool state    = GetInputState(inputSetup, inputType);
			bool lastInputState = inputState[inputType];
			bool wasHeld  = inputHeld[inputType];

			// Example: a button held through a dialog records state true while ignored; on the
			// next normal frame last state is true, so pressed stays false and held becomes state
			// && (false || false), which is false until the button is pressed again.
			bool pressed  = !ignoreNextRelease && state && !lastInputState;
			bool released = !ignoreNextRelease && !state && lastInputState;
			bool held     = !ignoreNextRelease && state && (pressed || wasHeld);

			// The raw state is stored even while edges are ignored, so later edges compare against
			// the real previous state.
			inputState   [inputType] = state;
			inputPressed [inputType] = pressed;
			inputReleased[inputType] = released;
			inputHeld    [inputType] = held;
		}

		// Aim method runs before smoothing and virtual cursor; wasInDialog is updated last so this
		// frame's loop used the old value.
		UpdateAimMethod();
		UpdateSmoothJoystickInput();
		UpdateVirtualMouseInput();

		wasInDialog = inDialog;
	}

	public void LateUpdate() {
	}

	// Input switching

	public void UpdateAimMethod() {

		if (previousPositionJoystick == null)
		{
			previousPositionJoystick = new Vector2[InputSetup.InputCounts];
		}

		// Outside co-op, the mouse or any input slot can switch the method; in co-op, user 0
		// watches the mouse and slots 0 and 1, and other users are forced to joystick.
		if(!IsLocalCoop()) {
			if(CheckMousePostionInput()) { mouseAiming = true; }

			for (int i = 0; i < InputSetup.InputCounts; i++)
			{
				// The joystick checks run after the mouse check, so when both move in one frame
				// the joystick wins.
				if(CheckJoystickAxisInput(i)) { mouseAiming = false; }
			}
		}
		else if(user.GetUserIndex() == 0) {
			if(CheckMousePostionInput()) { mouseAiming = true; }

			for (int i = 0; i < 2; i++)
			{
				if (CheckJoystickAxisInput(i)) { mouseAiming = false; }
			}
		}
		else {
			mouseAiming = false;
		}
	}

	private bool CheckJoystickAxisInput(int inputIndex) {
		// Stick positions are tracked only while the mouse is active, so the stored value is the
		// one from the last switch, not from the last frame.
		if(!mouseAiming) { return false; }

		Vector2 posJoystick = inputSetup.JoystickAimPosition(inputIndex);
		if((previousPositionJoystick[inputIndex] - posJoystick).magnitude <= 0.25f) {
			return false;
		}
		previousPositionJoystick[inputIndex] = posJoystick;

		Debug.Log(user + " is using joystick for aiming!", this);
		return true;
	}

	private bool CheckMousePostionInput() {
		if(mouseAiming) { return false; }
		Vector2 posMouse = Input.mousePosition;

		// We run this function every frame and don't want to count every little
		// jiggle of the mouse so we return false if the difference the mouse
		// position from the last position is a couple of pixels.
		Vector2 mouseDelta = previousPositionMouse - posMouse;
		float absMouseDeltaX = Mathf.Abs(mouseDelta.x);
		float absMouseDeltaY = Mathf.Abs(mouseDelta.y);
		// Movement counts only when it exceeds a quarter of the camera size: on a 1920-wide
		// camera, more than 480 pixels horizontally.
		bool significantDeltaX = 4*absMouseDeltaX > Camera.main.pixelWidth;
		bool significantDeltaY = 4*absMouseDeltaY > Camera.main.pixelHeight;
		if(!significantDeltaX && !significantDeltaY) { return false; }
		
		// Updated only on a switch, so the delta accumulates from the position at that switch.
		previousPositionMouse = posMouse;
		Debug.Log(user + " is using mouse for aiming!", this);
		return true;
	}

	public bool IsUsingJoystickAiming() {
		int userIndex = user.GetUserIndex();

		if(!IsLocalCoop() || userIndex == 0) {
			return !mouseAiming;
		}

		// Co-op users other than 0 have no mouse and always aim by joystick.
		return true;
	}

	//
	// Input query and mux
	//

	InputSetup inputSetup {
		get { return GameSession.current.inputSetup; }
	}

	private bool GetInputState(InputSetup inputSetup, InputType inputType) {
		if(!IsLocalCoop()) {
			return inputSetup.GetInputState(inputType);
		}

		int userIndex = user.GetUserIndex();

		if(userIndex == 0) {
			// Example: user 0 is pressed if either slot 0 or slot 1 reports it; user 1 reads slot
			// 2.
			return inputSetup.GetInputState(inputType, userIndex)
				|| inputSetup.GetInputState(inputType, userIndex+1);
		}

		return inputSetup.GetInputState(inputType, userIndex+1);
	}

	private float GetInputValuePositive(InputType inputType) {
		if(!IsLocalCoop()) {
			return inputSetup.GetInputValuePositive(inputType);
		}

		int userIndex = user.GetUserIndex();
		
		if(userIndex == 0) {
			// Values from both slots are added, not maxed.
			return inputSetup.GetInputValuePositive(inputType, userIndex)
				+  inputSetup.GetInputValuePositive(inputType, userIndex+1);
		}
		
		return inputSetup.GetInputValuePositive(inputType, userIndex+1);
	}

	public string GetInputName(InputType inputType) {
		if(!IsLocalCoop()) {
			return inputSetup.GetInputName(inputType, 0);
		}
		
		int userIndex = user.GetUserIndex();
		
		if(userIndex == 0) {
			// Unlike the state queries, user 0 takes names from slot 0 only.
			return inputSetup.GetInputName(inputType, userIndex);
		}
		
		return inputSetup.GetInputName(inputType, userIndex+1);
	}

	private Vector2 GetJoystickAimPosition() {
		if(!IsLocalCoop()) {
			return inputSetup.JoystickAimPosition();
		}
		
		int userIndex = user.GetUserIndex();
		
		if(userIndex == 0) {
			return inputSetup.JoystickAimPosition(userIndex)
				+  inputSetup.JoystickAimPosition(userIndex+1);
		}
		
		return inputSetup.JoystickAimPosition(userIndex+1);
	}

	public bool IsLocalCoop() {
		return PlaySession.current.IsLocalCoop();
	}

	public bool GetInputState(InputType inputType) {
		return inputState[inputType];
	}

	public bool GetInputPressed(InputType inputType) {
		return inputPressed[inputType];
	}

	public bool GetInputReleased(InputType inputType) {
		return inputReleased[inputType];
	}

	public bool GetInputHeld(InputType inputType) {
		return inputHeld[inputType];
	}

	/// <summary>
	/// Example: raw (1,0), sensitivity 2, range 1.5 gives (2,0), magnitude 2 above 1.5, scaled by
	/// 0.75 to (1.5,0); a Lerp factor of 0.5 from zero then yields (0.75,0). Sensitivity and range
	/// are indexed by user index, not device slot.
	/// </summary>
	public void UpdateSmoothJoystickInput() {
		int userIndex = user.GetUserIndex();
		float responsiveness = joystickAimingSpeed;

		Vector3 rawInput = GetJoystickAimPosition();
		float sensivity = InputSetup.joystickSensivities[userIndex].value;
		Vector2 scaledInput = rawInput*sensivity;

		float scaledInputMagnitude = scaledInput.magnitude;
		float maxInputMagnitude = InputSetup.joystickRanges[userIndex].value;
		
		if(scaledInputMagnitude > maxInputMagnitude) {
			scaledInput *= maxInputMagnitude/scaledInputMagnitude;
		}

		smoothJoystickInput = Vector2.Lerp(
			smoothJoystickInput,
			scaledInput,
			responsiveness
		);
	}

	private void UpdateVirtualMouseInput() {
		// Raw mouse axis deltas move the virtual cursor, scaled by the user's joystick
		// sensitivity.
		float joyMoveX = Input.GetAxisRaw("Mouse X");
		float joyMoveY = Input.GetAxisRaw("Mouse Y");

		Vector3 joyMove = new Vector3(joyMoveX, joyMoveY, 0f);

		int userIndex = user.GetUserIndex();
		float sensity = InputSetup.joystickSensivities[userIndex].value;

		// The cursor is moved and clamped in screen space, then stored back relative to the user,
		// so it follows the user yet stays on screen.
		Vector3 pos = VirtualToScreen(virtualMousePosition);
		pos += joyMove * sensity;
		pos.x = Mathf.Clamp(pos.x, 0, Screen.width);
		pos.y = Mathf.Clamp(pos.y, 0, Screen.height);
		virtualMousePosition = ScreenToVirtual(pos);
	}

	// source is in virtual space
	// target is in screen space
	private Vector3 VirtualToScreen(Vector3 source) {
		
		if(virtualCursorMode == VirtualCursorMode.UserScreenSpace) {
			Vector3 pos = user.transform.position;
			// The anchor uses the parent's height instead of the user's own y.
			pos.y = user.transform.parent.position.y;
			
			Vector3 screenPos = Camera.main.WorldToScreenPoint(pos);
			
			// Depth is zeroed so only the x and y screen offset is added; the source keeps its own
			// z.
			screenPos.z = 0f;
			return source + screenPos;
		}
		
		if(virtualCursorMode == VirtualCursorMode.UserLocalSpace) {
			Vector3 pos = user.transform.position;
			pos.y = user.transform.parent.position.y;
			
			Vector3 target = source + pos;
			return Camera.main.WorldToScreenPoint(target);
		}
		
		// Any other mode, including None, reaches this throw.
		throw new System.Exception("Undefined virtual cursor mode: " + virtualCursorMode);
	}

	// source and target are both in screen space
	private Vector3 ScreenToVirtual(Vector3 screen) {

		if(virtualCursorMode == VirtualCursorMode.UserScreenSpace) {
			Vector3 pos = user.transform.position;
			pos.y = user.transform.parent.position.y;

			Vector3 screenPos = Camera.main.WorldToScreenPoint(pos);
			
			screenPos.z = 0f;
			return screen - screenPos;
		}

		if(virtualCursorMode == VirtualCursorMode.UserLocalSpace) {
			Vector3 pos = user.transform.position;
			pos.y = user.transform.parent.position.y;

			// The z carried from VirtualToScreen is the camera depth, so ScreenToWorldPoint
			// inverts the earlier WorldToScreenPoint.
			Vector3 target = Camera.main.ScreenToWorldPoint(screen);
			return target - pos;
		}

		throw new System.Exception("Undefined virtual cursor mode: " + virtualCursorMode);
	}

	private Vector3 mousePosition {
		get {
			return GameSession.current.settings.useVirtualCrosshair
				? VirtualToScreen(virtualMousePosition)
				: Input.mousePosition;
		}
	}

	public Vector2 GetMovementVector() {
		float moveX = 0, moveY = 0;

		// Each axis is the positive side minus the negative side, so opposite inputs cancel.
		moveX -= GetInputValuePositive(InputType.MoveLeft);
		moveX += GetInputValuePositive(InputType.MoveRight);
		moveY -= GetInputValuePositive(InputType.MoveDown);
		moveY += GetInputValuePositive(InputType.MoveUp);

		return new Vector2(moveX, moveY);
	}

	public bool IsJoystickAiming() {
		return joystickAiming;
	}

	public Vector2 GetJoystickInput() {
		float deadZone = minJoystickDistance;

		Vector2 position = smoothJoystickInput;
		float distance = position.magnitude;

		// Sets joystickAiming as a side effect that IsJoystickAiming reports.
		joystickAiming = distance > deadZone;

		if(joystickAiming) {
			lastAimOffset = position;
		}
		else {
			// Example: last offset (0.6,0.8) and dead zone 0.05 give (0.03,0.04); with no earlier
			// aim the normalized zero vector returns zero.
			position = lastAimOffset.normalized * deadZone;
		}

		return position;
	}

	public Vector2 GetLookAheadOffset() {
		if(IsUsingJoystickAiming()) {
			// Joystick look-ahead uses the smoothed input directly, without the dead zone.
			return smoothJoystickInput;
		}
		
		Camera cam = Camera.main;
		Vector2 center = cam.pixelRect.center;
		
		Vector2 target = mousePosition;
		Vector2 direction = target - center;
		Vector2 unit = direction.normalized;
		
		float distance = direction.magnitude;
		// Example: on a 1920x1080 camera rad is 540, so a cursor 270 pixels from centre gives 0.5,
		// and anything beyond 540 clamps to 1.
		float rad = 0.5f*Mathf.Min(cam.pixelWidth, cam.pixelHeight);
		float distanceNormalized = Mathf.Min(1f, distance/rad);

		return unit * distanceNormalized;
	}
	
	/// <summary>
	/// The parameter shadows the user field, and the world point is built from the parameter's
	/// position.
	/// </summary>
	public Vector2 GetScreenPosition(UserPlayer user) {
		Camera cam = Camera.main;
		
		if(IsUsingJoystickAiming()) {
			Vector2 input = GetJoystickInput();

			if (userRelativeJoystick) {
				Vector3 forward = Camera.main.transform.forward;
				Vector3 right = Camera.main.transform.right;
				// Camera axes are flattened to the horizontal plane, so pushing the stick up aims
				// along the ground ahead of the camera.
				forward.y = 0;
				right.y = 0;
				forward = forward.normalized;
				right = right.normalized;
				
				// relative control
				Vector3 direction = input.y*forward + input.x*right;
				
				// The target lies userRelativeJoystickDistance along the stick direction, raised
				// by the elevation, around the user's position.
				Vector3 worldPoint = userRelativeJoystickDistance * direction
					+ userRelativeJoystickElevation * Vector3.up
					+ user.transform.position;

				Vector3 screenPoint = Camera.main.WorldToScreenPoint(worldPoint);
				
				return new Vector2(screenPoint.x, screenPoint.y);
			}
			else {
				// absolute locked control
				Vector2 center = new Vector2(cam.pixelWidth, cam.pixelHeight)/2f;
				float rad = Mathf.Min(cam.pixelWidth, cam.pixelHeight);
				// Input of magnitude 1 reaches half the smaller camera dimension from the centre.
				return center + input*rad/2f;
			}
		}
		
		// The mouse path returns the virtual cursor or the hardware cursor, depending on the
		// crosshair setting.
		return mousePosition;
	}
}

/*
 * Reads one user's input. Swap-hands and swap-sets presses are latched in Update and applied in
 * FixedUpdate. When equipmentScrolling is on, mouse-wheel scroll is gathered and turned into setup
 * cycling with a cooldown. The movement stick becomes a world-space direction handed to the user's
 * movement, and Mutate opens the mutate dialog for this user.
 */
using UnityEngine;
using Controls;

public class UserControls : MonoBehaviour {

	public UserPlayer user;

	private int activeSetupIndex = 0;
	private float setupCycleCooldown;
	private float setupCycleScroll;
	private bool switchingHands;
	private bool switchingSets;

	private float unprocessedScroll;

	public bool equipmentScrolling = false;

	public float setupCycleThreshold = 0.075f;
	public static readonly float setupCycleDelay = 0.25f;

	protected void Update() {

		InputController input = user.inputController;

		// Get hand & setup switching input
		if( input.GetInputPressed( InputType.SwapHands ) ) {
			// The flag holds the press until the next physics step. Several presses before that
			// step collapse into one.
			switchingHands = true;
		}
		if( input.GetInputPressed( InputType.SwapSets ) ) {
			switchingSets = true;
		}

		if( setupCycleCooldown <= 0.0f ) {
			// Scroll arriving during the cooldown is discarded, not saved.
			unprocessedScroll += Input.GetAxis("Mouse ScrollWheel");
		}
			
		CheckKeyboardEvents();

		Vector3 moveDirection = GetAxisDirection();
		user.movement.SetMove( moveDirection );
	}

	private Vector3 GetAxisDirection() {

		Vector2 inputPlaneVector = user.inputController.GetMovementVector();

		float inputMagnitude = inputPlaneVector.magnitude;

		// Zero input returns early, before Camera.main is read.
		if( inputMagnitude == 0 ) {
			return Vector3.zero;
		}

		Vector3 cameraForward = Camera.main.transform.forward;
		Vector3 cameraRight   = Camera.main.transform.right;

		int userIndex = user.GetUserIndex();
		// A per-user setting makes movement relative to the body's facing instead of the camera.
		if( InputSetup.characterMovements[userIndex].value ) {
			cameraForward = user.bodyFacing.transform.forward;
			cameraRight = user.bodyFacing.transform.right;
		}

		// Flattening and then normalizing keeps a tilted view from slowing forward motion: a
		// forward of (0,-0.71,0.71) becomes (0,0,1). A view pointing straight down flattens to
		// zero.
		cameraForward.y = 0.0f;
		cameraRight.y = 0.0f;

		cameraForward = cameraForward.normalized;
		cameraRight   = cameraRight.normalized;

		// Caps length at 1 while keeping smaller analog values: (1,1) becomes about (0.71,0.71),
		// and (0.5,0) is unchanged.
		if( inputMagnitude > 1.0f ) {
			inputPlaneVector = inputPlaneVector / inputMagnitude;
		}

		return cameraForward * inputPlaneVector.y + cameraRight * inputPlaneVector.x;
	}

	private void CheckKeyboardEvents() {
		
		var input = user.inputController;
		var dialogs = IngameUI.current.dialogs;

		if( input.GetInputPressed( InputType.Mutate ) ) {
			dialogs.mutateDialog.SetUser( user );
			dialogs.mutateDialog.OpenDialog();
		}
	}

	public static void ToggleFullscreen() {

		// Go into windowed mode
		if( Screen.fullScreen ) {
			Screen.fullScreen = false;
		}
		// Go into fullscreen mode
		// Works only for PC currently!
		else {

			var width = Screen.currentResolution.width;
			var height = Screen.currentResolution.height;
			Screen.SetResolution( width, height, true );
		}
	}

	protected void FixedUpdate() {

		CheckEquipmentScrolling();

		if( switchingHands ) {
			user.equipment.SwapHeldItems();
			switchingHands = false;
		}

		if( switchingSets ) {
			// Set swapping always advances by exactly one.
			user.equipment.CycleSetup( 1 );
			switchingSets = false;
		}
	}

	public void CheckEquipmentScrolling() {

		if( !equipmentScrolling ) {
			return;
		}

		// The cooldown only counts down while scrolling is enabled, in physics steps.
		setupCycleCooldown -= Time.deltaTime;

		if( setupCycleCooldown <= 0.0f ) {

			setupCycleScroll += unprocessedScroll;
			unprocessedScroll = 0;

			if( Mathf.Abs( setupCycleScroll ) > setupCycleThreshold ) {
				// The sign is inverted, and one step is taken whatever the amount. With threshold
				// 0.075, a scroll of +0.1 cycles by -1, clears the total and blocks cycling for
				// 0.25 seconds.
				int neededClicks = -(int)Mathf.Sign( setupCycleScroll );
				user.equipment.CycleSetup( neededClicks ); 
				setupCycleScroll = 0.0f;

				setupCycleCooldown = setupCycleDelay;
			}
		}
	}
}

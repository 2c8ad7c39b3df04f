/*
 * Drives the main menu scene: the intro, the start, continue and side-menu buttons, local co-op
 * options, joystick prompts and a typed cheat code. Awake hides the menu dialogs and the UI and
 * logo roots. The intro reveals the logo and canvas through OnReadyToStartLogo and
 * OnReadyToDisplayUI, or SkipIntro jumps there while canSkip is true. UpdateUI recomputes button
 * states from Persistency after each change to co-op, saves, read change logs or new items.
 * StartGame plays the outro and spawns the play session, and CompletedOutro loads its current
 * area.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class MainMenu : MonoBehaviour {
	/// <summary>
	/// Set once CheatString has been typed, so the cheat and debug settings are switched on only
	/// once.
	/// </summary>
	private bool hasActivatedCheats = false;

	public float canvasHeight;

	[Header("References")]
	public PlaySession playSessionPrefab;

	public Toggle localCoopToggle;
	public Text localCoopLabel;
	public CanvasGroup localCoopPanel;
	public CharacterInfoUI localCoopInfo;

	public CharacterSelectionUI characterSelection1;
	public CharacterSelectionUI characterSelection2;

	public AudioEmitter completedIntroSound;
	public Text buildLabel;
	public GameObject changesButtonHighlight;
	public GameObject statsButtonHighlight;
	public Transform changeLogsAnchor;

	public DialogController dialogController;

	public Button startButton;
	public GameObject startButtonGlowRoot;
	public Text startButtonLabel;
	public Text continueButtonLabel;

	public Canvas canvas;
	
	[Header("Animation")]
	public Animator[] skippedAnimators;
	public Animator idleAnimator;
	public string idleTrigger;

	public Animator outroAnimator;
	public string outroTrigger;

	[Header("Roots")]
	public GameObject uiRoot;
	public GameObject logoRoot;
	public GameObject podRoot;
	public GameObject coopRoot;
	public GameObject continueRoot;

	[Header("Dialogs")]
	public DifficultyDialogUI difficultyDialog;
	public OptionsDialogUI optionsDialog;
	public DialogUI changesDialog;
	public ControlsDialog controlsDialog;
	public ConfirmDialogUI confirmDialog;
	public StatsDialog statsDialog;
	public DebugDialogUI debugDialog;

	private bool hadJoysticks;
	private bool startedGame;

	/// <summary>
	/// Collects every character typed while this menu runs; only its ending is compared with
	/// CheatString.
	/// </summary>
	private string inputString = String.Empty;
	private static readonly String CheatString = "astierslank";

	/// <summary>
	/// Stays true until SkipIntro runs; while it is true, a press skips the intro instead of
	/// starting a game.
	/// </summary>
	public bool canSkip = true;

	/// <summary>
	/// Update the UI for when the character gets swapped.
	/// </summary>
	/// <param name="characterSelectionUI">Character selection UI that was used to change the character.</param>
	public void OnCharacterSelectionChanged(CharacterSelectionUI characterSelectionUI) {
		this.UpdateUI();
	}

	/// <summary>
	/// Test function. Planned for the start of the intro video.
	/// </summary>
	public void PlayAudio() {
		IntroAudio.current.PlayMainMenu();
	}

	/// <summary>
	/// Test function for animation.
	/// </summary>
	public void DoNothing() {
	}

	#region Main

	protected void Awake() {
		this.difficultyDialog.HideUI();
		this.optionsDialog.HideUI();
		this.changesDialog.HideUI();
		this.statsDialog.HideUI();
		this.controlsDialog.HideUI();
		this.confirmDialog.HideUI();
		this.debugDialog.HideUI();

		this.dialogController.InitializeUI();

		this.uiRoot.SetActive(false);
		this.logoRoot.SetActive(false);

		this.podRoot.SetActive(!Persistency.IntroHidePod.value);

		// The label's own text serves as the format, so any {0} in it becomes the child count of
		// changeLogsAnchor.
		this.buildLabel.text = String.Format(this.buildLabel.text, this.changeLogsAnchor.childCount);
	}

	protected void Start() {
		// hadJoysticks starts false, so when a joystick is present the first Update's
		// UpdateJoysticks runs this refresh again.
		var withController = GameSession.HasJoystick();
		this.UpdateLocalCoop(withController);
		this.UpdateUI();
	}

	#endregion

	#region Events

	public void OnReadyToStartLogo() {
		Debug.Log("OnReadyToStartLogo");
		
		if (!Persistency.IntroHideLogo.value) {
			this.logoRoot.SetActive(true);
		}
	}

	public void OnReadyToDisplayUI() {
		Cursor.visible = true;
		GameSession.current.ResetCursorLockState();

		Debug.Log("OnReadyToDisplayUI");

		if (!Persistency.IntroHideUI.value) {
			this.canvas.gameObject.SetActive(true);
		}
	}

	protected void Update() {
		this.inputString += Input.inputString;

		if (!this.hasActivatedCheats && this.inputString.EndsWith(CheatString)) {
			Debug.Log("Cheat & Debug mode activated!");
			GameSession.current.settings.alwaysAllowCheating = true;
			GameSession.current.settings.alwaysAllowDebugging = true;
			this.hasActivatedCheats = true;
		}

		const string StartButton = "Submit";

		// A left click, Escape or the Submit button each count as a press, whether for skipping
		// the intro or for starting a game.
		bool pressedAnyKey = Input.GetMouseButtonDown(0) || Input.GetKeyDown(KeyCode.Escape) || Input.GetButtonDown(StartButton);
		bool hideUi = Persistency.IntroHideUI.value;

		// With the intro UI hidden there is no start button, so once skipping is over any key
		// starts a new game, once for this menu.
		if (!this.canSkip && pressedAnyKey && hideUi && !this.startedGame) {
			this.startedGame = true;
			this.StartGame(true);
		}

		// Tested after the start-game check, so the press that skips the intro cannot also start a
		// game in the same frame. It also skips without any press once GameSession records a
		// started game.
		bool skip = this.canSkip && (pressedAnyKey || GameSession.current.hasStartedGame);
		if (skip) {
			this.SkipIntro();
		}

		if (GameSession.current.AllowDebug() && Input.GetKeyDown(KeyCode.U)) {
			this.debugDialog.OpenDialog();
		}

		// Scaling ratio so it fits!
		var aspect = this.canvas.worldCamera.aspect;
		this.canvas.GetComponent<RectTransform>().sizeDelta = new Vector2(aspect, 1) * this.canvasHeight;

		this.UpdateJoysticks();
	}

	private void UpdateJoysticks() {
		var hasJoysticks = GameSession.HasJoystick();
		// The co-op controls are refreshed only when joystick presence changes, not every frame.
		if (hasJoysticks != this.hadJoysticks) {
			this.hadJoysticks = hasJoysticks;
			this.UpdateLocalCoop(hasJoysticks);
			this.UpdateUI();
		}
	}

	private void UpdateLocalCoop(bool hasJoysticks) {
		if (!hasJoysticks) {
			// Two player coop requires joysticks for now
			Persistency.LocalUserCount.value = 1;
			this.localCoopToggle.interactable = false;
		} else {
			this.localCoopToggle.interactable = true;
		}
	}

	protected void UpdateUI() {
		bool optionsCoop = Persistency.LocalUserCount.value > 1;

		// Local co-op options
		this.localCoopToggle.isOn = optionsCoop;
		
		// The co-op panel is dimmed to half opacity and made non-interactive while only one local
		// player is set.
		this.localCoopPanel.alpha = optionsCoop ? 1 : 0.5f;
		this.localCoopPanel.interactable = optionsCoop;
		this.localCoopInfo.UpdateUI();

		this.localCoopInfo.SetRenderLines(optionsCoop);
		this.localCoopInfo.worldSpace = true;

		var class1 = this.characterSelection1.GetCharacterClass();
		var class2 = this.characterSelection2.GetCharacterClass();

		// Player two's class matters only in co-op. Start needs player one's class unlocked, and
		// in co-op player two's as well.
		var lockedCoop = optionsCoop ? !class2.IsUnlocked() : false;

		this.startButton.interactable = class1.IsUnlocked() && !lockedCoop;
		this.startButtonGlowRoot.SetActive(this.startButton.interactable);

		this.continueRoot.SetActive(Persistency.HasSavedGame());

		int readLogs = Persistency.ChangeLogsRead.value;
		int changeLogs = this.changeLogsAnchor.childCount;
		// Highlighted while the stored read count differs from the current number of change-log
		// entries; OnClickedChanges brings the two back into step.
		this.changesButtonHighlight.SetActive(readLogs != changeLogs);

		// Any non-empty stored value counts as new items; OnClickedStats clears it.
		bool hasNewItems = !String.IsNullOrEmpty(Persistency.NewItemsUnlocked.value);
		this.statsButtonHighlight.SetActive(hasNewItems);
	}

	public void OnToggledLocalCoop() {
		Toggle toggle = this.localCoopToggle;
		this.dialogController.PlayToggleSound(toggle);
		// Stores 2 players when the toggle is on and 1 otherwise; UpdateUI then updates the panel
		// and the start button to match.
		Persistency.LocalUserCount.value = toggle.isOn ? 2 : 1;
		this.UpdateUI();
	}

	public void OnClickedStart() {
		this.PlayClickSound();

		// When a saved game exists, a new game starts only after OK in the confirm dialog.
		if (Persistency.HasSavedGame()) {
			this.ConfirmStartNewGame();
		} else {
			this.StartGame(true);
		}
	}

	public void OnClickedContinue() {
		this.PlayClickSound();
		this.StartGame(false);
	}

	public void OnClickedStats() {
		this.PlayClickSound();

		this.dialogController.CloseAllDialogs();
		this.statsDialog.OpenDialog();

		Persistency.NewItemsUnlocked.value = String.Empty;
		this.UpdateUI();
	}

	public void OnClickedChanges() {
		this.dialogController.CloseAllDialogs();
		this.changesDialog.OpenDialog();

		int numberLogs = this.changeLogsAnchor.childCount;
		Persistency.ChangeLogsRead.value = numberLogs;

		this.PlayClickSound();
		this.UpdateUI();
	}

	public void OnClickedOptions() {
		this.dialogController.CloseAllDialogs();
		this.optionsDialog.OpenDialog();

		this.PlayClickSound();
		this.UpdateUI();
	}

	public void OnClickedCredits() {
		const string CreditsURL = "http://www.studio.example#credits";

		Application.OpenURL(CreditsURL);

		this.PlayClickSound();
	}

	public void OnClickedQuit() {
		Debug.Log("Quitting...");
		GameSession.current.QuitGame();
	}

	#endregion

	#region Audio

	public void PlayClickSound() {
		if (this.dialogController.clickSound != null) {
			this.dialogController.clickSound.Emit();
		}
	}

	#endregion

	#region Intro

	public void StartGame(bool newGame) {
		GameSession.current.hasStartedGame = true;
		
		// Any open dialog is closed before the outro plays.
		if (this.dialogController.IsInDialog()) {
			this.dialogController.CloseDialog(null);
		}

		this.outroAnimator.SetTrigger(this.outroTrigger);
		this.uiRoot.SetActive(false);
		this.logoRoot.SetActive(false);

		// The spawned session takes the prefab's name, and only Continue loads the stored session
		// into it.
		var session = Spawner.Spawn(this.playSessionPrefab);
		session.name = this.playSessionPrefab.name;

		if (!newGame) {
			session.LoadSession();
		}

		// The saved game is reset after the session is spawned, and for Continue also after
		// LoadSession has run.
		Persistency.SavedGame.Reset();
	}

	public void SkipIntro() {
		this.OnReadyToStartLogo();
		this.OnReadyToDisplayUI();

		foreach (Animator animator in this.skippedAnimators) {
			var animatorState = animator.GetCurrentAnimatorStateInfo(0);
			// Jumps each listed animator to the end (normalized time 1) of its current layer-0
			// state.
			animator.Play(animatorState.shortNameHash, 0, 1);
		}

		IntroAudio.current.SkipIntro();
		this.CompletedIntro();
		// Cleared last, so from the next Update the intro is no longer skipped and the start path
		// for a hidden UI becomes available.
		this.canSkip = false;
	}

	public void CompletedIntro() {
		this.idleAnimator.SetTrigger(this.idleTrigger);

		if (this.completedIntroSound != null) {
			this.completedIntroSound.Emit();
		}

		this.dialogController.TrySelectDefaultButton();
		this.CheckJoystickSupport();
	}

	public void CompletedOutro() {
		PlaySession.current.LoadCurrentArea();
	}

	#endregion

	#region Joystick
	
	public void CheckJoystickSupport() {
		// Check joystick support
		var hasJoystick = GameSession.HasJoystick();
		if (hasJoystick) {
			InputSetup inputSetup = GameSession.current.inputSetup;
			var hasRecognizedJoystick = inputSetup.HasRecognizedJoystick();
			// Prompts only for a joystick the input setup does not recognize, and only until the
			// player has answered once. Unplugging all joysticks clears that answer, so the prompt
			// can appear again.
			if (!Persistency.JoystickRequested.value && !hasRecognizedJoystick) {
				this.RequestJoystickSetup();
			}
		} else {
			Debug.Log("No joystick detected.");
			Persistency.JoystickRequested.value = false;
		}
	}

	public void RequestJoystickSetup() {
		var names = Input.GetJoystickNames();
		// Builds a comma-separated list of joystick names, capped at InputSetup.MaxJoysticks
		// entries.
		var joystickList = names[0];
		int length = names.Length;
		length = Math.Min(length, InputSetup.MaxJoysticks);
		for (int i = 1; i < length; i++) {
			joystickList += ", " + names[i];
		}

		var title = "Unknown Joystick";
		var yesLabel = "Yes";
		var noLabel = "No";
		var content = String.Format("Unknown joystick(s) registered: \n{0}.\n\nSet up joystick controls?", joystickList);
		// Either answer marks the request as handled; Yes also opens the controls dialog.
		this.confirmDialog.Initialize(title, yesLabel, noLabel, content, () => {
			Persistency.JoystickRequested.value = true;
			this.controlsDialog.OpenDialog();
		}, () => {
			Persistency.JoystickRequested.value = true;
		});

		this.confirmDialog.OpenDialog();
		this.UpdateUI();
	}

	#endregion

	#region Save

	public void ConfirmStartNewGame() {
		string title = "Start New Game";
		string okLabel = "Ok";
		string cancelLabel = "Cancel";
		string content = "Start new game deleting saved session?";
		// Only OK starts the new game; Cancel just closes the dialog and leaves the saved session
		// in place.
		this.confirmDialog.Initialize(title, okLabel, cancelLabel, content, () => {
			this.StartGame(true);
		}, () => {
			// Just close on cancel
		});

		this.confirmDialog.OpenDialog();
		this.UpdateUI();
	}

	#endregion
}

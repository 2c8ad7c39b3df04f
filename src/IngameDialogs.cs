/*
 * Holds references to the in-game dialogs and panels and sets their start state. Awake deactivates
 * the listed dialogs so none of them shows when the scene begins. InitializeUI then turns this
 * object on and has the DialogController and the mutate, sample-unlock and character-unlock
 * dialogs prepare themselves. Closing is passed straight to the controller, and the loading dialog
 * is opened directly with its description text disabled.
 */
using UnityEngine;

public class IngameDialogs : MonoBehaviour {
	public GameObject worldMapUI;
	public TravelDialogUI travelDialog;
	public DialogUI summaryDialog;
	public OptionsDialogUI optionsDialog;
	public PauseDialogUI pauseDialog;
	public DebugDialogUI debugDialog;
	public CheatDialogUI cheatDialog;
	public DialogUI objectivesDialog;
	public DialogUI tutorialDialog;
	public DialogUI deathDialog;
	public MutateDialog2UI mutateDialog;
	public LoadingDialogUI loadingDialog;
	public WinDialogUI winDialog;
	public DifficultyDialogUI difficultyDialog;
	public ControlsDialog controlsDialog;
	public StatsDialog statsDialog;
	public RateDialogUI rateDialog;
	public SampleUnlockDialog sampleUnlockDialog;
	public CharacterUnlockDialog characterUnlockDialog;
	public WarningUI warningUI;
	
	public DialogController controller;

	/// <summary>
	/// Only the dialogs named here are switched off; rateDialog, sampleUnlockDialog,
	/// characterUnlockDialog and warningUI keep whatever active state the scene gives them.
	/// </summary>
	public void Awake() {
		this.worldMapUI.gameObject.SetActive(false);
		this.travelDialog.gameObject.SetActive(false); 
		this.summaryDialog.gameObject.SetActive(false); 
		this.optionsDialog.gameObject.SetActive(false); 
		this.pauseDialog.gameObject.SetActive(false); 
		this.debugDialog.gameObject.SetActive(false); 
		this.cheatDialog.gameObject.SetActive(false); 
		this.deathDialog.gameObject.SetActive(false); 
		this.mutateDialog.gameObject.SetActive(false); 
		this.winDialog.gameObject.SetActive(false);
		this.objectivesDialog.gameObject.SetActive(false);
		this.tutorialDialog.gameObject.SetActive(false);
		this.difficultyDialog.gameObject.SetActive(false);
		this.loadingDialog.gameObject.SetActive(false);
		this.controlsDialog.gameObject.SetActive(false);
		this.statsDialog.gameObject.SetActive(false);
	}

	public void InitializeUI() {
		this.gameObject.SetActive(true);
		this.controller.InitializeUI();

		this.mutateDialog.InitializeUI();
		this.sampleUnlockDialog.InitializeUI();
		this.characterUnlockDialog.InitializeUI();
	}

	public void AssignTooltipAnchor(Transform tooltipAnchor) {
	}

	public void ShowLoadingForArea(int areaIndex) {
		this.loadingDialog.SetAreaDescription(areaIndex);
		this.loadingDialog.descriptionText.enabled = false; // delay to pop in
		this.loadingDialog.OpenDialog();
	}

	/// <summary>
	/// Same as ShowLoadingForArea but sets no area description, so the dialog keeps whichever one
	/// it last held.
	/// </summary>
	public void ShowLoadingForMenu() {
		this.loadingDialog.descriptionText.enabled = false; // delay to pop in
		this.loadingDialog.OpenDialog();
	}

	public void CloseAllDialogs() {
		this.controller.CloseAllDialogs();
	}

	public void CloseDialog() {
		this.controller.CloseDialog();
	}
}

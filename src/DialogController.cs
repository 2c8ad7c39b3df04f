/*
 * Manages a stack of modal dialogs. Opening a dialog while another is shown pushes the current one
 * onto the stack and hides it. Closing with no successor pops the previous dialog and reopens it.
 * SetInDialog records the current dialog and, in game, pauses or resumes time, the cursor, terrain
 * aiming and the audio loops. Update turns a fresh Escape press into either closing a cancellable
 * dialog or opening the fallback dialog.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class DialogController : MonoBehaviour {

	[Header("Sounds")]
	public AudioEmitter clickSound;
	public AudioEmitter toggleSound;
	public AudioEmitter openDialogSound;
	public AudioEmitter closeDialogSound;

	/// <summary>
	/// Escape state from the previous frame, so holding the key triggers only once.
	/// </summary>
	bool wasEscaping;

	[Header("Settings")]
	public bool ingame = true;
	public Stack<DialogUI> stack = new Stack<DialogUI>();

	/// <summary>
	/// Clearing the stack first means CloseDialog(null) finds nothing to pop, so the dialog closes
	/// without reopening an earlier one.
	/// </summary>
	public void CloseAllDialogs () {
		stack.Clear();
		if (IsInDialog()) {
			CloseDialog(null);
		}
	}
	public void CloseDialog () {
		if (IsInDialog()) {
			CloseDialog(null);
		}
	}

	public delegate void DialogCommand ();

	public Button defaultButton;
	public GameObject backgroundUI;
	public ConfirmDialogUI confirmDialog;
	public DialogUI[] dialogs;
	DialogCommand dialogClosed;

	public void InitializeUI () {
		if (backgroundUI != null) {
			backgroundUI.gameObject.SetActive(false);
		}
		foreach (var dialog in dialogs) {
			dialog.HideUI ();
		}
		confirmDialog.gameObject.SetActive(false);

		//reset in dialog state
		stack.Clear();
		// Reapplies the pause or resume side effects for whatever dialog is still stored as
		// current.
		SetInDialog(currentDialog);

		TrySelectDefaultButton();
	}

	DialogUI currentDialog;
	public bool IsInDialog () {
		return currentDialog != null;
	}

	public bool IsInDialog (DialogUI dialog) {
		if (dialog == null) {
			Debug.LogError("Dialog was null", this);
		}
		return currentDialog == dialog;
	}

	public void SetInDialog (DialogUI dialog) {
		currentDialog = dialog;

		if (ingame) {
			Level level = Level.current;
			bool gameOver = PlaySession.current.IsGameOver();
			// Game over keeps the game paused and the cursor shown even when no dialog is open.
			if (dialog != null || gameOver) {
				if (level != null) {
					foreach (var user in level.users) {
						user.terrainAim.gameObject.SetActive(false);
					}
				}
				Cursor.visible = true;
				GameSession.current.ResetCursorLockState();
				Time.timeScale = 0;
				if (level != null) {
					level.audioLoops.FadeOutAudio();
				}
			} else {
				if (level != null) {
					foreach (var user in level.users) {
						user.terrainAim.gameObject.SetActive(true);
					}
				}
				// The system cursor is hidden whenever the crosshair setting is on.
				Cursor.visible = !Persistency.CrosshairVisible.value;
				GameSession.current.UpdateCursorLockState();
				Time.timeScale = 1.0f;
				if (level != null) {
					level.audioLoops.FadeInAudio();
				}
			}
		}
	}

	public void OpenDialog (DialogUI dialog, bool fromStack = false) {
		if (dialog == null) {
			Debug.LogError("No dialog specified", this);
		}
		if (currentDialog == dialog) {
			Debug.LogError("Already in dialog: "+dialog, this);
		}

		// A reopen from the stack must not push again, or the dialog just popped would go straight
		// back onto the stack.
		bool wasInDialog = IsInDialog();
		if (wasInDialog && !fromStack) {
			stack.Push(currentDialog);
			// Hides the current dialog without popping, because a next dialog is given.
			CloseDialog(dialog);
		}

		if (openDialogSound != null) {
			openDialogSound.Emit();
		}

		if (backgroundUI != null) {
			backgroundUI.SetActive(true);
		}

		if (ingame && IntroAudio.current != null) {
			if (dialog == IngameUI.current.dialogs.mutateDialog) {
				// The flag passed here says whether a menu was already showing before this open.
				IntroAudio.current.PlayMutateMenuMusic(wasInDialog || fromStack);
			} else {
				IntroAudio.current.PlayDefaultMenuMusic(wasInDialog || fromStack);
			}
		}

		SetInDialog(dialog);
		currentDialog.ShowUI ();
	}

	public void CloseDialog (DialogUI nextDialog) {
		TrySelectDefaultButton();

		if (backgroundUI != null) {
			backgroundUI.SetActive(false);
		}
		if (closeDialogSound != null) {
			closeDialogSound.Emit();
		}

		currentDialog.HideUI ();

		// With no successor, the previous dialog returns from the stack. Only when the stack is
		// empty does the game leave dialog mode and fade out the menu music.
		if (nextDialog == null && stack.Count > 0) {
			OpenDialog(stack.Pop(), true);
		} else {
			if (nextDialog == null) {
				SetInDialog(null);
			}
			if (ingame && nextDialog == null && IntroAudio.current != null) {
				IntroAudio.current.FadeoutMenuMusic();
			}
		}
	}
		
	public void TrySelectDefaultButton () {

		if (defaultButton == null) {
			return;
		}

		if (EventSystem.current == null) {
			Debug.Log("No event system assigned");
			return;
		}

		EventSystem.current.SetSelectedGameObject(defaultButton.gameObject);
	}

	public void PlayToggleSound (Toggle toggle) {
		if (toggleSound != null) {
			toggleSound.Emit();
		}
	}

	public void PlayClickSound () {
		if (clickSound != null) {
			clickSound.Emit();
		}
	}

	public bool canShowFallbackDialog = true;
	public DialogUI fallbackDialog;

	protected void Update () {
		InputSetup inputSetup = GameSession.current.inputSetup;
		bool isEscaping = inputSetup.GetInputState(InputType.Escape);
		// Only the frame in which the press begins counts.
		bool triggeredEscape = isEscaping && !wasEscaping;
		if (triggeredEscape) {
			if (IsInDialog()) {
				Debug.Log("Pressed Escape in dialog: "+currentDialog, this);
				if (currentDialog.CanCancel()) {
					currentDialog.CloseDialog();
				}
			} else {
				Debug.Log("Pressed Escape with no dialog", this);
				if (canShowFallbackDialog && fallbackDialog != null) {
					fallbackDialog.OpenDialog();
				}
			}
		}
		wasEscaping = isEscaping;
	}	
}

/*
 * Base for dialogs run by a DialogController: opening and closing are handed to the controller,
 * ShowUI and HideUI just switch the GameObject on or off, and Return either runs onClose or closes
 * the dialog. Subclasses override ShowUI to fill their controls and Return to apply changes.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;

public class DialogUI : MonoBehaviour 
{
    public delegate void CloseAction();
 
    [FormerlySerializedAs("submitButton")]
    public Button defaultButton;


    /// <summary>
    /// When set, Return calls this instead of closing, so the owner decides what happens next.
    /// </summary>
    public CloseAction onClose;
    public DialogController dialogController;

	public bool canBeCancelled = true;

    public virtual void OpenDialog()
    {
        dialogController.OpenDialog(this, false);
    }

    public virtual void CloseDialog()
    {
        dialogController.CloseDialog(null);
    }

	public virtual void ShowUI()
	{
		gameObject.SetActive(true);
        // Selecting the default button gives keyboard or gamepad navigation a starting point.
        TrySelectDefaultButton();
    }
	public virtual void HideUI()
	{
        gameObject.SetActive(false);
    }

    public bool IsShowing()
    {
        return gameObject.activeSelf;
    }

	public virtual bool CanCancel()
	{
		return canBeCancelled;
	}

    #region Buttons

    public virtual void Return()
    {
        PlayClickSound();
        if (onClose != null)
        {
            onClose();
        }
        else
        {
            CloseDialog();
        }
    }


    #endregion
    public void PlayToggleSound(Toggle toggle)
    {
        // Toggles that are not interactable make no sound.
        if (toggle.interactable == false)
        {
            return;
        }

        dialogController.PlayToggleSound(toggle);
    }
    public void PlayClickSound()
    {
        dialogController.PlayClickSound();
    }


    protected virtual void TrySelectDefaultButton()
    {
        // A missing default button or a missing EventSystem leaves the current selection
        // unchanged.
        if (defaultButton == null)
        {
            return;
        }

        if (EventSystem.current == null)
        {
            return;
        }

        EventSystem.current.SetSelectedGameObject(defaultButton.gameObject);
    }
}

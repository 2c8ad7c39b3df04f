/*
 * Yes/no dialog: Initialize sets its texts and callbacks, confirming closes it and runs the
 * confirm action, and any other return closes it and runs the decline action.
 */
using UnityEngine;
using UnityEngine.UI;

public class ConfirmDialogUI : DialogUI
{
    public Text headerLabel;
    public Text descriptionLabel;
    public Text confirmLabel;
    public Text declineLabel;

    private CloseAction confirmAction;
    private CloseAction declineAction;

    public override void ShowUI()
    {
        base.ShowUI();

        UpdateUI();
    }

    /// <summary>
    /// Both actions must be set before the dialog closes, since whichever applies is invoked
    /// unchecked.
    /// </summary>
    public void Initialize(string headerText, string confirmText, string declineText, string description, CloseAction confirmAction, CloseAction declineAction)
    {
        headerLabel.text = headerText;
        confirmLabel.text = confirmText;
        declineLabel.text = declineText;
        descriptionLabel.text = description;

        this.confirmAction = confirmAction;
        this.declineAction = declineAction;
    }

    public void OnClickedConfirm()
    {
        // Calls the base Return, not the override, so the decline action does not also run.
        base.Return();
        confirmAction();
    }

    public override void Return()
    {
        base.Return();
        declineAction();
    }

    private void UpdateUI()
    {
        
    }
}

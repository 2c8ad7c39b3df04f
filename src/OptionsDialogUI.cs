using UnityEngine;

/// <summary>
/// Hub of the option dialogs, reached from the main menu and in game. Its buttons open the
/// graphics, audio, controls and difficulty dialogs on top of it, so returning from one comes back
/// here; the debug button shows only where debugging is allowed.
/// </summary>
public class OptionsDialogUI : DialogUI
{
    public GameObject debugButton;

    public override void ShowUI()
    {
        base.ShowUI();

        debugButton.SetActive(GameSession.current.AllowDebug());
    }
}

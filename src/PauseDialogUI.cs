using UnityEngine;

/// <summary>
/// In-game pause menu, opened by Escape as the dialog controller's fallback. Returning resumes the
/// game; the cheat button shows only where cheating is allowed.
/// </summary>
public class PauseDialogUI : DialogUI
{
    public GameObject cheatButton;

    public override void ShowUI()
    {
        base.ShowUI();

        cheatButton.SetActive(GameSession.current.AllowCheat());
    }

    #region Buttons
    public void OnClickedMenu()
    {
        PlayClickSound();
        PlaySession.current.EndGame();
    }

    public void OnClickedQuit()
    {
        PlayClickSound();
        GameSession.current.QuitGame();
    }
    #endregion
}

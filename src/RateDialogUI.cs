using UnityEngine;

/// <summary>
/// Asks the player to rate the game: rating opens the rating page, returning just closes.
/// </summary>
public class RateDialogUI : DialogUI
{
    public string rateURL;

    public void OnClickedRate()
    {
        PlayClickSound();
        Application.OpenURL(rateURL);
        CloseDialog();
    }
}

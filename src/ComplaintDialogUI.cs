/*
 * Dialog whose Return restarts the game after the click sound.
 */
using UnityEngine;
using UnityEngine.UI;

public class ComplaintDialogUI : DialogUI
{
    public override void Return()
    {
        PlayClickSound();
        PlaySession.current.RestartGame();
    }
}

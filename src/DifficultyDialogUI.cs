/*
 * Lets the player choose Easy or Normal difficulty; the toggles are loaded from Persistency when
 * the dialog shows and written back only on Return.
 */
using UnityEngine;
using UnityEngine.UI;

public class DifficultyDialogUI : DialogUI
{

    public Toggle toggleEasy;
    public Toggle toggleNormal;



    #region UI CALLBACKS

    public override void ShowUI()
    {
        base.ShowUI();
        PlaySession.DifficultyLevel difficulty = Persistency.Difficulty.value;

        // Any stored level other than Easy or Normal leaves both toggles off.
        bool easyOn = (difficulty == PlaySession.DifficultyLevel.Easy);
        bool normalOn = (difficulty == PlaySession.DifficultyLevel.Normal);

        toggleEasy.isOn = easyOn;
        toggleNormal.isOn = normalOn;

        UpdateUI();
    }

    public override void Return()
    {
        // apply changes
        PlaySession.DifficultyLevel newDifficulty;
        // Every state other than Easy on, including both toggles off, stores Normal.
        newDifficulty = toggleEasy.isOn ? PlaySession.DifficultyLevel.Easy : PlaySession.DifficultyLevel.Normal;

        Persistency.Difficulty.value = newDifficulty;
        Debug.Log("Difficulty set to: " + newDifficulty);

        base.Return();
    }
    #endregion


    void UpdateUI()
    {
    }
}

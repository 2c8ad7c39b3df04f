/*
 * Runs the controls options dialog: it binds toggles and sliders to the static settings in
 * InputSetup, coordinates which InputButton is being rebound, and builds a plain-text summary of
 * the setup. An edit goes from a UI callback into InputSetup, then UpdateUI copies every stored
 * value back into the controls. Rebinding disables the cached EventSystem while it lasts, so
 * StartEditing and StopEditing come in pairs, and CanCancel reports false in between.
 */
using UnityEngine;
using System;
using System.Collections;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class ControlsDialog : DialogUI 
{
    /// <summary>
    /// Every InputButton under this dialog, inactive ones included, gathered once in Awake.
    /// </summary>
    InputButton[] inputs;
    public CanvasGroup group;

    public Toggle[] characterMovementToggles;
    public Slider[] joystickSensitivities;
    public Slider[] joystickRanges;
    public Slider lookAheadDistance;


    public InputDialog inputDialog;

    public Transform tooltipAnchor;

    /// <summary>
    /// Cached in Awake; its enabled flag is turned off by StartEditingNow and back on by
    /// StopEditing, and CanCancel reads it to tell whether a rebind is running.
    /// </summary>
    EventSystem eventSystem;

    protected void Awake()
    {
       inputs = GetComponentsInChildren<InputButton>(true);
       eventSystem = EventSystem.current;
    }


    public void StartEditing(InputButton edited)
    {
        // Cancels a pending delayed start so only the latest request takes effect; the switch to
        // editing itself happens one frame later in DelayedStartEditing.
        StopAllCoroutines();
        eventSystem.SetSelectedGameObject(null);

        StartCoroutine(DelayedStartEditing(edited));
    }
    IEnumerator DelayedStartEditing(InputButton edited)
    {
        yield return null;
        StartEditingNow(edited);
    }
    private void StartEditingNow(InputButton edited)
    {
        // disable input during edit
        eventSystem.enabled = false;

        // Only one button may be editing at a time, so every other button is told to stop before
        // the chosen one starts.
        foreach (InputButton input in inputs)
        {
            if (input == edited)
            {
                continue;
            }
            input.StopEditing();
        }

        edited.StartEditing();
    }

    public void StopEditing(InputButton edited)
    {
        StopAllCoroutines();

        // Input is restored first, then focus goes back to the edited button's own Button so
        // navigation resumes from it.
        eventSystem.enabled = true;
        eventSystem.SetSelectedGameObject(edited.button.gameObject);
        edited.StopEditing(  );

        StartCoroutine(DelayedStopEditing());
    }

    public override bool CanCancel()
    {
        // A disabled EventSystem means a rebind is running, so the dialog cannot be cancelled
        // until StopEditing re-enables it.
        return base.CanCancel() && eventSystem.enabled;
    }

    /// <summary>
    /// Waits one frame and does nothing else; because StopEditing starts it after
    /// StopAllCoroutines, any delayed start requested earlier is still cancelled.
    /// </summary>
    public IEnumerator DelayedStopEditing()
    {
        yield return null;
    }


	public override void ShowUI()
	{
		base.ShowUI();
		// Refreshes the controls from stored settings each time the dialog appears.
		UpdateUI();
	}
    #region Buttons.

    public void OnClickedSummary()
    {
        PlayClickSound();

        // Report layout: joystick names in quotes one per line, the system language, each
        // InputType with its InputSetup.InputCounts assignments joined by " / " (two slots give
        // "<type>: a / b"), then the look-ahead distance and each joystick sensitivity and range.
        string info = "Controls setup for joysticks: ";
        string[] joystickNames = Input.GetJoystickNames();
        foreach (string joy in joystickNames)
        {
            info += "\n\"" + joy + "\"";
        }

        info += "\n";
        info += "\nLanguage: " + Application.systemLanguage;

        info += "\n";
        info += "\nInput Assignments";

        InputSetup setup = GameSession.current.inputSetup;
        foreach (InputType type in System.Enum.GetValues(typeof(InputType)))
        {
            info += "\n\t" + type + ": ";
            for (int i = 0; i < InputSetup.InputCounts; i++)
            {
                if (i > 0)
                {
                    info += " / ";
                }
                info += setup.GetPersistentInput(type, i).value;
            }
        }

        info += "\n";
        info += "\nLook Ahead Distance: " + InputSetup.lookAheadDistance.value;

        info += "\n";
        info += "\nJoystick Aim Settings";
        foreach (Persistency.PersistentFloat sensitivity in InputSetup.joystickSensivities)
        {
            info += "\n\tJoystick sensitivity: " + sensitivity.value;
        }
        foreach (Persistency.PersistentFloat range in InputSetup.joystickRanges)
        {
            info += "\n\tJoystick range: " + range.value;
        }
        
        // The summary goes into the shared InputDialog's text field rather than into this dialog.
        inputDialog.headerLabel.text = "Controls Summary";
        inputDialog.inputDescription.text = "Please provide the information below to us in it's unaltered form along with a short description of your reasoning behind your customizations.";
        inputDialog.inputField.text = info;
        inputDialog.OpenDialog();
    }

    public void OnToggledCharacterMovement(Toggle toggle)
    {
        PlayToggleSound(toggle);

        // The sender's position in characterMovementToggles indexes InputSetup.characterMovements,
        // so both arrays must line up. The toggle has to be in the array: otherwise index stays -1
        // and the lookup throws. If it appears twice, the last match wins.
        int index = -1;
        for (int i = 0; i < characterMovementToggles.Length; i++)
        {
            if (characterMovementToggles[i] == toggle)
            {
                index = i;
            }
        }
        InputSetup.characterMovements[index].value = toggle.isOn;
        UpdateUI();
    }
    public void OnChangedJoystickSensitivity(Slider slider)
    {
        // Same lookup as for the toggles, pairing joystickSensitivities with
        // InputSetup.joystickSensivities by position.
        int index = -1;
        for (int i = 0; i < joystickSensitivities.Length; i++)
        {
            if (joystickSensitivities[i] == slider)
            {
                index = i;
            }
        }
        InputSetup.joystickSensivities[index].value = slider.value;
        UpdateUI();
    }
    public void OnChangedJoystickRange(Slider slider)
    {
        // Pairs joystickRanges with InputSetup.joystickRanges by position.
        int index = -1;
        for (int i = 0; i < joystickRanges.Length; i++)
        {
            if (joystickRanges[i] == slider)
            {
                index = i;
            }
        }
        InputSetup.joystickRanges[index].value = slider.value;
        UpdateUI();
    }
    public void OnChangedLookAheadSlider()
    {
        InputSetup.lookAheadDistance.value = lookAheadDistance.value;
        UpdateUI();
    }
    
    public void OnClickedResetDefaults()
    {
        Debug.Log("OnClickedResetDefaults");
        // Each InputButton resets its own binding; the float and bool settings then return to
        // their defaults, and UpdateUI pushes the results into the controls.
        foreach (InputButton input in inputs)
        {
            input.ResetInput();
        }
        foreach (Persistency.PersistentFloat value in InputSetup.joystickSensivities)
        {
            value.Reset();
        }
        foreach (Persistency.PersistentFloat value in InputSetup.joystickRanges)
        {
            value.Reset();
        }
        foreach (Persistency.PersistentBool value in InputSetup.characterMovements)
        {
            value.Reset();
        }
        UpdateUI();
    }
    
    
    #endregion

    /// <summary>
    /// Copies the stored values into the controls. Each loop runs over the UI array, so each
    /// InputSetup array must be at least as long as its matching UI array. Last of all, each
    /// InputButton refreshes its own display.
    /// </summary>
    void UpdateUI()
    {
        for (int i = 0; i < characterMovementToggles.Length; i++)
        {
            characterMovementToggles[i].isOn = InputSetup.characterMovements[i].value; 
        }
        for (int i = 0; i < joystickSensitivities.Length; i++)
        {
            joystickSensitivities[i].value = InputSetup.joystickSensivities[i].value; 
        }
        for (int i = 0; i < joystickRanges.Length; i++)
        {
            joystickRanges[i].value = InputSetup.joystickRanges[i].value; 
        }
        lookAheadDistance.value = InputSetup.lookAheadDistance.value;

        foreach (InputButton input in inputs)
        {
            input.UpdateUI();
        }
    }
    


}

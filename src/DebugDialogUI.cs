/*
 * Debug options dialog that mirrors a set of persistent boolean flags in toggles. Each toggle
 * callback writes the toggle state into its Persistency flag through TogglePersistentValue, which
 * then refreshes every toggle from storage. The HUD, vignette and crosshair callbacks also push
 * the new state into live scene objects when those exist. ShowUI refreshes the toggles on open and
 * also shows the Steam user name when Steam is initialized.
 */
using UnityEngine;
using UnityEngine.UI;

public class DebugDialogUI : DialogUI
{
    public Toggle hudToggle;
    public Toggle crosshairToggle;
    public Toggle controlsToggle;
    public Toggle vignetteToggle;


    public Toggle introLogoToggle;
    public Toggle introUIToggle;
    public Toggle introPodToggle;
    public Toggle tutorialSignsToggle;
    public Toggle obstacleFadeToggle;
    public Toggle persistentPodsToggle;
    public Toggle overlaysToggle;

    public Toggle unlockAllToggle;

    public Toggle lowFpsToggle;

    public Text steamStatus;

    public override void ShowUI()
    {
        base.ShowUI();

        UpdateUI();
    }

    #region Buttons
    public void OnToggledLowFps()
    {
        TogglePersistentValue(lowFpsToggle, Persistency.ShowFPS);
    }
    public void OnToggledUnlockAll()
    {
        TogglePersistentValue(unlockAllToggle, Persistency.UnlockAll);
    }
    /// <summary>
    /// The callbacks from here on receive the sending toggle as an argument, while the two above
    /// use their own fields.
    /// </summary>
    public void ToggleCameraOverlays(Toggle toggle)
    {
        TogglePersistentValue(toggle, Persistency.CameraHideOverlay);
    }
    public void TogglePersistentPods(Toggle toggle)
    {
        TogglePersistentValue(toggle, Persistency.PersistentPods);
    }
    public void ToggleObstacleFade(Toggle toggle)
    {
        TogglePersistentValue(toggle, Persistency.ObstacleFade);
    }
    public void ToggleTutorialSigns(Toggle toggle)
    {
        TogglePersistentValue(toggle, Persistency.TutorialHideSigns);
    }

    public void ToggleHUD(Toggle toggle)
    {
        TogglePersistentValue(toggle, Persistency.HudVisible);
        // IngameUI.current may be null, and the flag is stored either way; only the live refresh
        // is skipped.
        if (IngameUI.current != null)
        {
        IngameUI.current.UpdateGameInfoVisibility();
                }
    }
    public void ToggleVignette(Toggle toggle)
    {
        TogglePersistentValue(toggle, Persistency.VignetteVisible);
        if (IngameUI.current != null)
        {
           // Visibility follows the toggle directly; it matches the stored flag because that was
           // just written.
           IngameUI.current.damageOverlay.SetVisible(toggle.isOn);
        }
    }
    public void ToggleCrosshair(Toggle toggle)
    {
        TogglePersistentValue(toggle, Persistency.CrosshairVisible);
        if (Level.current != null)
        {
            // Every user player in the current level gets the new crosshair state.
            foreach (UserPlayer player in Level.current.users)
            {
                player.SetCrosshairVisible(toggle.isOn);
            }
        }
    }
    public void ToggleIntroLogo(Toggle toggle)
    {
        TogglePersistentValue(toggle, Persistency.IntroHideLogo);
    }
    public void ToggleIntroUI(Toggle toggle)
    {
        TogglePersistentValue(toggle, Persistency.IntroHideUI);
    }
    public void ToggleIntroPod(Toggle toggle)
    {
        TogglePersistentValue(toggle, Persistency.IntroHidePod);
    }
    public void ToggleControls(Toggle toggle)
    {
        TogglePersistentValue(toggle, Persistency.ExperimentalControls);
    }


    /// <summary>
    /// Shared path for every toggle: sound, store, refresh. The refresh sets each toggle's isOn to
    /// its stored value, which for the sender equals what was just written.
    /// </summary>
    private void TogglePersistentValue(Toggle toggle, Persistency.PersistentBool persistentBool)
    {
        PlayToggleSound(toggle);
        persistentBool.value = toggle.isOn;
        UpdateUI();
    }
    #endregion

    public void UpdateUI()
    {
        hudToggle.isOn = Persistency.HudVisible.value;
        crosshairToggle.isOn = Persistency.CrosshairVisible.value;
        controlsToggle.isOn = Persistency.ExperimentalControls.value;
        vignetteToggle.isOn = Persistency.VignetteVisible.value;

        introLogoToggle.isOn = Persistency.IntroHideLogo.value;
        introUIToggle.isOn = Persistency.IntroHideUI.value;
        introPodToggle.isOn = Persistency.IntroHidePod.value;

        obstacleFadeToggle.isOn = Persistency.ObstacleFade.value;
        persistentPodsToggle.isOn = Persistency.PersistentPods.value;
        tutorialSignsToggle.isOn = Persistency.TutorialHideSigns.value;
        overlaysToggle.isOn = Persistency.CameraHideOverlay.value;

        unlockAllToggle.isOn = Persistency.UnlockAll.value;
        lowFpsToggle.isOn = Persistency.ShowFPS.value;

        // Without Steam, steamStatus keeps whatever text it already had.
        if (SteamManager.Initialized)
        {
            string name = Steamworks.SteamFriends.GetPersonaName();
            steamStatus.text = "Steam user: " + name;
        }
    }
}

/*
 * Settings dialog that copies the three persisted volume values into its sliders when shown, and
 * writes each slider back when it changes. The master value is also applied to the global
 * AudioListener volume, and IntroAudio, when present, is asked to refresh.
 */
using UnityEngine;
using UnityEngine.UI;

public class AudioDialog : DialogUI
{
    public Slider masterVolumeSlider;
    public Slider musicVolumeSlider;
    public Slider ambienceVolumeSlider;

    public override void ShowUI()
    {
        base.ShowUI();

        masterVolumeSlider.value = Persistency.masterVolume.value;
        musicVolumeSlider.value = Persistency.musicVolume.value;
        ambienceVolumeSlider.value = Persistency.ambienceVolume.value;

        UpdateUI();
    }

    public void OnMusicVolumeChanged(Slider slider)
    {
        // A mismatched slider only logs a warning; its value is still stored as the music volume.
        if (slider != musicVolumeSlider)
        {
            Debug.LogWarning("Incorrect slider: " + slider);
        }

        Persistency.musicVolume.value = slider.value;

        if (IntroAudio.current != null)
        {
            IntroAudio.current.UpdateVolume();
        }
    }

    public void OnAmbienceVolumeChanged(Slider slider)
    {
        if (slider != ambienceVolumeSlider)
        {
            Debug.LogWarning("Incorrect slider: " + slider);
        }

        Persistency.ambienceVolume.value = slider.value;

        if (IntroAudio.current != null)
        {
            IntroAudio.current.UpdateVolume();
        }
    }

    public void OnMasterVolumeChanged(Slider slider)
    {
        if (slider != masterVolumeSlider)
        {
            Debug.LogWarning("Incorrect slider: " + slider);
        }

        Persistency.masterVolume.value = slider.value;
        // AudioListener.volume scales all audio output at once, so a master change takes effect
        // without each source updating.
        AudioListener.volume = slider.value;

        if (IntroAudio.current != null)
        {
            IntroAudio.current.UpdateVolume();
        }
    }

    public void UpdateUI()
    {
        
    }
}

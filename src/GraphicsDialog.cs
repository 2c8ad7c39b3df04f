/*
 * Graphics options dialog for quality level, screen resolution and fullscreen. Quality changes go
 * straight to QualitySettings. The resolution choice is only an index into Screen.resolutions,
 * applied and saved by OnClickedApply, which Return also runs. The fullscreen toggle applies at
 * once using the current screen size. resolutionIndex stays in range only because the next and
 * previous buttons are disabled at the ends of the list.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class GraphicsDialog : DialogUI 
{
	public Toggle fullscreenToggle;

	[Header("Quality")]
	public Text qualityNameLabel;
	public Button qualityNextButton;
	public Button qualityPreviousButton;

	[Header("Screen Resolution")]
	public Text resolutionNameLabel;
	public Button nextResolutionButton;
	public Button previousResolutionButton;

	/// <summary>
	/// Rebuilt from Screen.resolutions on every UpdateResolutions call.
	/// </summary>
	List<Resolution> resolutions;

	/// <summary>
	/// Position of the selected entry in resolutions, set by FindCurrentResolution when the dialog
	/// opens.
	/// </summary>
	int resolutionIndex;

	#region UI CALLBACKS

	public override void ShowUI()
	{
		base.ShowUI();
		UpdateResolutions();
		FindCurrentResolution();

        fullscreenToggle.isOn = Screen.fullScreen;
        UpdateUI();
	}

	void FindCurrentResolution()
	{
		int width = Screen.width;
		int height = Screen.height;
		// Needs an exact match on both width and height. If none matches, resolutionIndex keeps
		// its earlier value, and the warning is skipped in the editor.
		for (int i = 0; i < resolutions.Count; i++)
		{
			if (resolutions[i].width == width)
			{
				if (resolutions[i].height == height)
				{
					resolutionIndex = i;
					return;
				}
			}
		}

		if (Application.isEditor == false)
		{
			Debug.LogWarning("Current ratio not found", this);
		}
	}

    public void ToggleFullscreen(Toggle toggle)
    {
        PlayToggleSound(toggle);

        bool fullscreen = toggle.isOn;

        // Uses the current screen size, not the selected resolution, so only the fullscreen mode
        // changes here.
        int width = Screen.width;
        int height = Screen.height;

        Persistency.resolutionWidth.value = Screen.width;
        Persistency.resolutionHeight.value = Screen.height;
        Persistency.fullscreen.value = fullscreen;

        GameSession.current.ApplyScreenSettings(width, height, fullscreen);

        UpdateUI();
    }
    #endregion
    #region BUTTONS
	public override void Return()
	{
		// apply changes
		OnClickedApply();

		base.Return();
	}
    
    public void OnClickedNextQuality()
	{
		QualitySettings.IncreaseLevel();
		UpdateUI();
		PlayClickSound();
	}

	public void OnClickedPreviousQuality()
	{
		QualitySettings.DecreaseLevel();
		UpdateUI();
		PlayClickSound();
	}

	public void OnClickedApply()
	{
		// resolutionIndex must lie within resolutions, otherwise this indexing throws.
		Resolution resolution = resolutions[resolutionIndex];
		int width = resolution.width;
		int height = resolution.height;
		bool fullscreen = fullscreenToggle.isOn;

		Persistency.resolutionWidth.value = width;
		Persistency.resolutionHeight.value = height;
		Persistency.fullscreen.value = fullscreen;

		GameSession.current.ApplyScreenSettings(width, height, fullscreen);
		PlayClickSound();
	}

	public void NextResolution()
	{
		resolutionIndex++;
		UpdateUI();
		PlayClickSound();
	}

	public void PreviousResolution()
	{
		resolutionIndex--;
		UpdateUI();
		PlayClickSound();
	}
	#endregion

	public void UpdateUI()
	{
		UpdateResolutions();

		Resolution resolution = resolutions[resolutionIndex];
		resolutionNameLabel.text = resolution.width + "x" + resolution.height;

        int qualityIndex = QualitySettings.GetQualityLevel();
        string[] qualityNames = QualitySettings.names;
        // One-based position for display: index 2 of 5 names reads "<name> ( 3 / 5 )".
        int qualityNumber = (qualityIndex + 1);
        int qualityCount = qualityNames.Length;
        string countAndIndexString = "( " + qualityNumber + " / " + qualityCount + " )";
        qualityNameLabel.text = qualityNames[qualityIndex] + " " + countAndIndexString;
        

        // Disabling the arrows at the ends of the quality list keeps IncreaseLevel and
        // DecreaseLevel within it.
        qualityNextButton.interactable = (qualityIndex < qualityNames.Length - 1);
        qualityPreviousButton.interactable = (qualityIndex > 0);
	}


    void UpdateResolutions()
	{
        resolutions = new List<Resolution>(Screen.resolutions);


        // Button states use the index as it stands now, so the UpdateUI after a step disables an
        // arrow once the first or last entry is reached.
        nextResolutionButton.interactable = (resolutionIndex < resolutions.Count - 1);
		previousResolutionButton.interactable = (resolutionIndex > 0);
	}

	void AddResolutionByAspect(Dictionary<float, List<Resolution>> resolutionsByRatio, Resolution resolution)
	{
		// Groups resolutions by width over height: 1920x1080 and 1280x720 both give 1.777..., so
		// they share one list. Float keys have to match exactly.
		float ratio = (float)resolution.width / resolution.height;

		List<Resolution> resolutions;
		if (resolutionsByRatio.TryGetValue(ratio, out resolutions) == false)
		{
			resolutions = new List<Resolution>();
			resolutionsByRatio.Add(ratio, resolutions);
		}
		resolutions.Add(resolution);
	}
}

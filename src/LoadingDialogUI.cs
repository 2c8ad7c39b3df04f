/*
 * Loading dialog showing a description, a random hint and, once ready, return and save buttons; it
 * cannot be cancelled until marked ready.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;

public class LoadingDialogUI : DialogUI
{
	public Text descriptionText;
	public Text hintText;
	string descriptionFormat;
	public string hintPrefix = "<b>Tip: </b>";

	public Button returnButton;
	public Button saveButton;
	public Text headerLabel;

	public bool ready;

	protected void Awake()
	{
		// The scene's original text is kept as the format string for SetAreaName.
		descriptionFormat = descriptionText.text;
	}

	public void SetAreaName(string areaName)
	{
		descriptionText.text = string.Format (descriptionFormat, areaName);
	}

	public void SetAreaDescription(int areaIndex)
	{
		AreaInfo area = PlaySession.current.GetAreaInfo (areaIndex);
		SetDescription (area.description);
	}

	public void SetDescription(string description)
	{
		descriptionText.text = description;
	}

	public void SetReady(bool ready)
	{
		this.ready = ready;
		returnButton.gameObject.SetActive (ready);
		saveButton.gameObject.SetActive (ready);
		headerLabel.text = ready ? "Loaded" : "Loading";

		// Clearing the selection first makes the return button get selected afresh even if it was
		// already selected.
		if (ready) {
			EventSystem.current.SetSelectedGameObject (null);
			EventSystem.current.SetSelectedGameObject (returnButton.gameObject);
		}
	}

	public override bool CanCancel ()
	{
		return base.CanCancel () && ready;
	}

	public void OnClickedSave()
	{
		PlayClickSound ();
		PlaySession.current.SaveSession ();
		// Saves the session before ending the game.
		PlaySession.current.EndGame ();
	}

	public override void ShowUI ()
	{
		var settings = GameSession.current.settings;

		base.ShowUI ();
		// Showing always starts not ready. The int overload of Random.Range excludes the maximum,
		// so i stays inside the hints array.
		SetReady (false);

		// random hint
		var hints = settings.hints;
		int i = Random.Range (0, hints.Length);
		hintText.text = hintPrefix + hints [i];
	}
}

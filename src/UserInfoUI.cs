using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The users' panel at the end of a run: a header, the users' names and a portrait for each user,
/// pointing at that user's character.
/// </summary>
public class UserInfoUI : MonoBehaviour {
	public Text headerLabel;
	public Text bodyLabel;
	public string headerTextAlive;
	public string headerTextDead;

	public PlayerInfoUI[] portraits;
	/// <summary>
	/// One per portrait, with {0} for the user's full name.
	/// </summary>
	public string[] nameFormats;

	/// <summary>
	/// Only the portraits of the level's users are shown, each aimed at its user.
	/// </summary>
	public void ShowUI() {
		gameObject.SetActive(true);

		UserPlayer[] users = Level.current.users;
		for (int i = 0; i < portraits.Length; i++) {
			bool used = i < users.Length;
			portraits[i].gameObject.SetActive(used);
			if (used) {
				portraits[i].target = users[i].GetInfoTarget();
			}
		}
	}

	public void HideUI() {
		gameObject.SetActive(false);
	}

	public void UpdateUI() {
		foreach (var portrait in portraits) {
			if (portrait.gameObject.activeInHierarchy) {
				portrait.UpdateUI();
			}
		}
	}
}

/*
 * Fills one achievement entry from Steam when Steam is initialized, and from the placeholder
 * fields otherwise. The icon shows one of two sprites depending on whether the achievement is
 * unlocked, and a hidden entry appears only once it is unlocked.
 */
using UnityEngine;
using UnityEngine.UI;

public class AchievementInfo : MonoBehaviour {

	public string achievementId;

	public Text descriptionLabel;
	public Text titleLabel;
	public Image icon;
	public Sprite spriteAchieved;
	public Sprite spriteUnachieved;

	public string placeholderDisplayName;
	public string placeholderDescription;
	public bool hidden;

	public void UpdateUI () {
		if (SteamManager.Initialized) {
			SteamManager steam = SteamManager.current;
			titleLabel.text = steam.GetAchievementDisplayName(achievementId);
			descriptionLabel.text = steam.GetAchievementDisplayDescription(achievementId);
			bool isAchieved = steam.IsAchieved(achievementId);
			icon.sprite = isAchieved ? spriteAchieved : spriteUnachieved;
			// A hidden entry becomes visible only after it is achieved. A non-hidden entry is
			// always shown.
			gameObject.SetActive( !hidden || isAchieved );
		} else {
			titleLabel.text = placeholderDisplayName;
			descriptionLabel.text = placeholderDescription;
			icon.sprite = spriteUnachieved;
			// Without Steam nothing counts as achieved, so hidden entries are switched off here.
			gameObject.SetActive( !hidden );
		}
	}

	public bool IsAchieved () {
		if (SteamManager.Initialized) {
			SteamManager steam = SteamManager.current;
			return steam.IsAchieved(achievementId);
		}
		return false;
	}
}

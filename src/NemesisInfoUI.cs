using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The slot of one special enemy (nemesis or boss) in NemesesUI: hidden until the enemy is
/// revealed, then its portrait, name and health bar until it dies.
/// </summary>
public class NemesisInfoUI : MonoBehaviour {
	public Text nameText;
	public PortraitRenderer portrait;
	public Image healthBar;

	private AIPlayer nemesis;

	public void SetPlayer(AIPlayer enemy) {
		nemesis = enemy;
		HideUI();
	}

	public AIPlayer GetNemesis() {
		return nemesis;
	}

	/// <summary>
	/// The profile is read here rather than in SetPlayer, since an enemy may become a nemesis after
	/// it was given its slot.
	/// </summary>
	public void Reveal() {
		CharacterProfile profile = nemesis.GetCharacterInfo();
		nameText.text = profile.fullname;
		portrait.SetCharacterPortrait(profile, true);
		gameObject.SetActive(true);
		UpdateUI();
	}

	public void HideUI() {
		gameObject.SetActive(false);
	}

	/// <summary>
	/// A dead or destroyed enemy's slot is hidden.
	/// </summary>
	public void UpdateUI() {
		if (nemesis == null || nemesis.IsDead()) {
			HideUI();
			return;
		}
		healthBar.fillAmount = nemesis.destructible.GetHealthRatio();
	}
}

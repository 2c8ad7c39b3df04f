using UnityEngine;

/// <summary>
/// One slot per special enemy of the level (Level.AddSpecialEnemy fills them in order); a slot shows
/// once its enemy is revealed.
/// </summary>
public class NemesesUI : MonoBehaviour {
	public NemesisInfoUI[] infoUis;

	/// <summary>
	/// Slots left from an earlier area, whose enemies are gone, are hidden.
	/// </summary>
	public void InitializeUI() {
		foreach (var info in infoUis) {
			if (info.GetNemesis() == null) {
				info.HideUI();
			}
		}
	}

	public void Reveal(AIPlayer enemy) {
		foreach (var info in infoUis) {
			if (info.GetNemesis() == enemy) {
				info.Reveal();
			}
		}
	}

	public void SetVisible(bool visible) {
		gameObject.SetActive(visible);
	}

	public void UpdateUI() {
		foreach (var info in infoUis) {
			if (info.gameObject.activeSelf) {
				info.UpdateUI();
			}
		}
	}
}

using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows a portrait as stacked images, one for each of its sprites in the order face, eyes, mouth.
/// </summary>
public class PortraitRenderer : MonoBehaviour {

	public Image[] layers;

	public void SetCharacterPortrait (CharacterPortrait portrait, bool alive) {
		int i = 0;
		foreach (Sprite sprite in portrait.IterateSprites(alive)) {
			layers[i++].sprite = sprite;
		}
	}

	public void SetCharacterPortrait (CharacterProfile profile, bool alive) {
		SetCharacterPortrait(profile.portrait, alive);
	}
}

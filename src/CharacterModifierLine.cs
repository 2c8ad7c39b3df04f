/*
 * One benefit or drawback row. Setting a modifier shows the row with exactly one of the two
 * markers, and clearing it hides the whole row.
 */
using UnityEngine;
using UnityEngine.UI;

public class CharacterModifierLine : MonoBehaviour {

	public GameObject benefitMarker;
	public GameObject drawbackMarker;
	public Text descriptionLabel;

	public void SetModifier (bool beneficial, string descriptionText) {
		gameObject.SetActive(true);
		descriptionLabel.text = descriptionText;
		benefitMarker.SetActive(beneficial);
		drawbackMarker.SetActive(!beneficial);
	}

	public void ClearModifier () {
		gameObject.SetActive(false);
	}

}

/*
 * Renders one row of a description. A null description gives an empty spacer row. An
 * ItemDescriptionProperty gives a name on the left and a value on the right. Any other object is
 * shown centered through ToString. Clear hides the row entirely.
 */
using UnityEngine;
using UnityEngine.UI;

public class DescriptionRow : MonoBehaviour {
	public Text labelLeft;
	public Text labelCenter;
	public Text labelRight;

	public void Clear () {
		gameObject.SetActive(false);
	}

	public void Initialize (object description) {
		gameObject.SetActive(true);

		// A null description keeps the row active but blank, unlike Clear, which deactivates it.
		if (description == null) {
			labelLeft.gameObject.SetActive(false);
			labelCenter.gameObject.SetActive(false);
			labelRight.gameObject.SetActive(false);
			return;
		}
		ItemDescriptionProperty itemProperty = description as ItemDescriptionProperty;
		if (itemProperty != null) {
			labelLeft.text = itemProperty.name;
			labelRight.text = itemProperty.value;

			labelLeft.gameObject.SetActive(true);
			labelCenter.gameObject.SetActive(false);
			labelRight.gameObject.SetActive(true);

		} else {
			labelCenter.text = description.ToString();

			labelLeft.gameObject.SetActive(false);
			labelCenter.gameObject.SetActive(true);
			labelRight.gameObject.SetActive(false);

		}

	}
}

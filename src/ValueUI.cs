/*
 * Holds a header label, a count label and a background image, and sets their text or color on
 * request.
 */
using UnityEngine;
using UnityEngine.UI;

public class ValueUI : MonoBehaviour {
    public Text headerText;
    public Text countText;
    public Image backgroundImage;

    public void SetText(string header, string count) {
        headerText.text = header;
        countText.text = count;
    }

    public void SetValue(string value) {
        countText.text = value;
    }

    public void SetColor(Color color) {
        backgroundImage.color = color;
    }
}

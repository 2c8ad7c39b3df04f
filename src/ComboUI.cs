/*
 * Shows a killstreak header and a bar that widens outward from its centre as comboAlpha rises,
 * tinted by the gradient at the same alpha.
 */
using UnityEngine;
using UnityEngine.UI;

public class ComboUI : MonoBehaviour
{
	public Text headerText;
	public Image fillImage;
	public Gradient barGradient;

	public void DisplayUI(float comboAlpha, int comboValue)
	{
		gameObject.SetActive(true);
		headerText.text = "Killstreak: " + comboValue;
		SetBar(fillImage, comboAlpha);
		fillImage.color = barGradient.Evaluate(comboAlpha);
	}

	protected void SetBar(Image barImage, float alpha)
	{
		// Alpha 0.5 gives anchors 0.25 to 0.75, a half-width bar centred; alpha 1 fills the whole
		// width.
		float left = 0.5f - 0.5f*alpha;
		float right = 0.5f + 0.5f*alpha;
		barImage.rectTransform.anchorMin = new Vector2(left, 0f);
		barImage.rectTransform.anchorMax = new Vector2(right, 1f);
	}

	public void HideUI()
	{
		gameObject.SetActive(false);
	}
}

/*
 * Shows an ammo panel: DisplayUI activates it, takes the icon for the ammo type from the hud and
 * sets the count text, and HideUI deactivates it.
 */
using UnityEngine;
using UnityEngine.UI;

public class AmmoUI : MonoBehaviour
{
	public IngameUI hud;
	public Image iconImage;
	public Text countText;
	public Image backgroundImage;
	public Color countColorFull = Color.green;
	public Color countColorEmpty = Color.red;

	public void DisplayUI(AmmoType type, int count)
	{
		gameObject.SetActive(true);

		iconImage.sprite = hud.GetAmmoIcon(type);
		countText.text = count.ToString();

		// Zero or negative counts use the empty colour; any positive count uses the full colour.
		countText.color = count > 0 ? countColorFull : countColorEmpty;
	}

	public void HideUI()
	{
		gameObject.SetActive(false);
	}
}

/*
 * Fills an armor slot from an ArmorItem with its background, icon, HP label, effectiveness
 * percentage and gradient-tinted durability bar. All three readouts are shown only when the item's
 * effectiveness is above zero. The first time a different item is displayed, the activation
 * animation restarts. That item is remembered until HideUI clears it, so the next display animates
 * again.
 */
using UnityEngine;
using UnityEngine.UI;

public class ArmorUI : MonoBehaviour
{
	public ItemBackgroundUI background;
	public Image icon;
	public Image durabilityBar;
	public Text effectiveness;
	public Text health;
	public Gradient durabilityGradient;

	private Item lastActivatedItem;
	public Animator activatedAnimator;

	public void SetTooltipAnchor(Transform anchor)
	{
		background.SetTooltipAnchor(anchor);
	}

	private void SetBar(float ratio)
	{
		var bar = durabilityBar;
		bar.gameObject.SetActive(true);
		bar.color = durabilityGradient.Evaluate(ratio);
		bar.fillAmount = ratio;
	}

	private void SetBarShown(bool shown)
	{
		durabilityBar.gameObject.SetActive(shown);
	}

	public void DisplayUI(ArmorItem item)
	{
		gameObject.SetActive(true);
		background.DisplayArmorItemUI(item);
		icon.sprite = item.GetIcon();
		icon.enabled = icon.sprite != null;

		float durabilityRatio = item.GetDurabilityRatio();
		float value = item.GetDurabilityValue();
		// An effectiveness of zero or less hides the HP label, the percentage and the bar.
		bool hasDurability = item.effectiveness > 0f;

		// An infinite ratio hides only the HP label; only NaN hides the bar below.
		if(hasDurability && !float.IsInfinity(durabilityRatio))
		{
			var health = Mathf.CeilToInt(value);
			this.health.text = health + " HP";
			this.health.enabled = true;
		}
		else
		{
			this.health.enabled = false;
		}

		if(hasDurability && item.effectiveness != 1f)
		{
			// For example, 0.75 shows as "75%". An effectiveness of exactly 1 is treated as the
			// default and hidden.
			this.effectiveness.text = (item.effectiveness*100f) + "%";
			this.effectiveness.enabled = true;
		}
		else
		{
			this.effectiveness.enabled = false;
		}

		if(hasDurability && !float.IsNaN(durabilityRatio))
		{
			SetBar(durabilityRatio);
			SetBarShown(true);
		}
		else
		{
			SetBarShown(false);
		}

		CheckItemActivation(item);
	}

	private void CheckItemActivation(Item item)
	{
		// This is a reference comparison, so showing the same item again does not restart the
		// animation.
		if(item != lastActivatedItem)
		{
			if(activatedAnimator != null) 
			{
				activatedAnimator.Play("ItemUIActivated", -1, 0f);
				activatedAnimator.transform.localScale = Vector3.zero;
			}

			lastActivatedItem = item;
		}
	}

	private void ResetItemActivation()
	{
		lastActivatedItem = null;
	}

	public void HideUI()
	{
		gameObject.SetActive(false);
		ResetItemActivation();
		background.HideUI();
	}
}

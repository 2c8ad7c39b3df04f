using UnityEngine;

/// <summary>
/// One user's HUD: the item setups (the active one highlighted), the armor, the killstreak and the
/// warnings. IngameUI calls UpdateUI every frame while it is shown.
/// </summary>
public class HeadsUpDisplay : MonoBehaviour
{
	public WarningUI warningUI;
	public EquipmentUI[] setupUIs;
	public ArmorUI armorUI;
	public ComboUI comboUI;

	/// <summary>
	/// Each kill restarts the streak's timer; the streak ends when no kill follows within
	/// comboDuration seconds, and shows from comboMinimum kills.
	/// </summary>
	public float comboDuration = 3f;
	public int comboMinimum = 2;

	private UserPlayer user;
	private int comboValue;
	private float comboRemaining;
	private int lastKills;

	public void AssignTooltipAnchor(Transform anchor)
	{
		foreach (var setupUI in setupUIs)
		{
			setupUI.SetTooltipAnchor(anchor);
		}
		armorUI.SetTooltipAnchor(anchor);
	}

	public void InitializeUI(UserPlayer user)
	{
		this.user = user;
		comboValue = 0;
		comboRemaining = 0f;
		lastKills = PlaySession.current.statistics.enemyKills;
		comboUI.HideUI();
		UpdateUI();
	}

	public void SetVisible(bool visible)
	{
		gameObject.SetActive(visible);
	}

	public void UpdateUI()
	{
		warningUI.UpdateUI();

		// Without a user (the UI scene run on its own) there is nothing to show.
		if (user == null)
		{
			return;
		}

		UpdateEquipment();
		UpdateCombo();
	}

	/// <summary>
	/// Setup i shows in setupUIs[i]; slots beyond the user's setups are hidden.
	/// </summary>
	private void UpdateEquipment()
	{
		Equipment equipment = user.equipment;
		int activeIndex = equipment.GetActiveSetupIndex();
		for (int i = 0; i < setupUIs.Length; i++)
		{
			if (i < equipment.setups.Length)
			{
				setupUIs[i].DisplaySetupUI(user, equipment.GetSetup(i), i == activeIndex);
			}
			else
			{
				setupUIs[i].HideUI();
			}
		}

		ArmorItem armor = equipment.GetActiveArmor();
		if (armor != null)
		{
			armorUI.DisplayUI(armor);
		}
		else
		{
			armorUI.HideUI();
		}
	}

	private void UpdateCombo()
	{
		int kills = PlaySession.current.statistics.enemyKills;
		if (kills > lastKills)
		{
			comboValue = comboRemaining > 0f ? comboValue + kills - lastKills : kills - lastKills;
			comboRemaining = comboDuration;
		}
		lastKills = kills;

		comboRemaining -= Time.deltaTime;
		if (comboRemaining > 0f && comboValue >= comboMinimum)
		{
			comboUI.DisplayUI(comboRemaining / comboDuration, comboValue);
		}
		else
		{
			comboUI.HideUI();
		}
	}
}

using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Offers the user the mutations they may pick now (the first few of their shuffled available
/// list) and mutates them on a click. Each offer slot is a button with its icon, title and
/// description; slots beyond the offer are hidden.
/// </summary>
public class MutateDialog2UI : DialogUI
{
	public Button[] optionButtons;
	public Image[] optionIcons;
	public Text[] optionTitles;
	public Text[] optionDescriptions;
	public Text remainingText;

	private UserPlayer user;
	private List<MutationSetup> offered = new List<MutationSetup>();

	public void InitializeUI()
	{
		for (int i = 0; i < optionButtons.Length; i++)
		{
			int index = i;
			optionButtons[i].onClick.AddListener(() => SelectOption(index));
		}
	}

	/// <summary>
	/// In local coop only the user's own devices answer the dialog until it hides again.
	/// </summary>
	public void SetUser(UserPlayer user)
	{
		this.user = user;
		IngameUI.current.AssignInputModeToUser(user);
	}

	public override void HideUI()
	{
		base.HideUI();
		IngameUI.current.ResetInputMode();
	}

	public override void ShowUI()
	{
		base.ShowUI();
		UpdateUI();
	}

	private void UpdateUI()
	{
		MutationManager mutations = user.mutations;
		offered.Clear();
		foreach (MutationSetup setup in GameSession.current.settings.mutationSetups)
		{
			if (mutations.IsMutationSelectable(setup.type))
			{
				offered.Add(setup);
			}
		}

		bool coop = PlaySession.current.LocalUserCount() > 1;
		int userIndex = user.GetUserIndex();
		for (int i = 0; i < optionButtons.Length; i++)
		{
			bool shown = i < offered.Count;
			optionButtons[i].gameObject.SetActive(shown);
			if (!shown)
			{
				continue;
			}
			MutationSetup setup = offered[i];
			optionIcons[i].sprite = setup.GetIcon(coop, userIndex);
			optionTitles[i].text = setup.title;
			optionDescriptions[i].text = setup.description;
			optionButtons[i].interactable = mutations.CanSelectMutationType(setup.type);
		}
		remainingText.text = "Mutations left: " + mutations.GetMutationsRemaining();
	}

	/// <summary>
	/// The dialog stays open while the user has picks left and something to pick.
	/// </summary>
	private void SelectOption(int index)
	{
		MutationManager mutations = user.mutations;
		MutationType type = offered[index].type;
		if (!mutations.CanSelectMutationType(type))
		{
			return;
		}
		PlayClickSound();
		mutations.SelectMutation(type);
		if (mutations.CanMutate())
		{
			UpdateUI();
		}
		else
		{
			CloseDialog();
		}
	}
}

/*
 * Presents a character that has just been unlocked. SetCharacter stores the character, builds its
 * portrait from the user's seed, and fills the dialog with the title, presentation texts, items
 * and modifier lines. InitializeUI ties the item icons' tooltips to the in-game UI's tooltip
 * anchor.
 */
using UnityEngine;
using UnityEngine.UI;

public class CharacterUnlockDialog : DialogUI {

	public Text headerText;
	string headerTextFormat;
	public Text[] bodyTexts;
	public PortraitRenderer portrait;
	public CharacterModifierLine[] modifierLines;
	public RectTransform itemPanel;

	public ItemIcon[] itemIcons;
	public Image portraitPlaceholder;
	public Sprite itemSpritePlaceholder;
	public int userIndex;

	CharacterClassSetup character;

	public float totalItemHeight;

	protected void Awake () {
		// The header's authored text is kept as a format string, with the title filling {0}. It
		// must be captured here, before UpdateUI overwrites the label.
		headerTextFormat = headerText.text;
	}

	public void SetCharacter (CharacterClassSetup character) {
		this.character = character;
		
		int characterSeed = GameSession.current.characterSeeds[userIndex];
		CharacterPortrait characterPortrait = character.CreatePortrait(characterSeed, userIndex);
		portrait.SetCharacterPortrait(characterPortrait, true);
		portraitPlaceholder.sprite = character.lockedPortrait;

		UpdateUI();
	}

	public void UpdateUI () {

		if (character == null ) {
			return;
		}

		portrait.gameObject.SetActive(true);
		portraitPlaceholder.gameObject.SetActive(false);

		headerText.text = string.Format(headerTextFormat, character.title);
		
		for (int i = 0; i < bodyTexts.Length; i++) {
			// presentationTexts must hold at least as many entries as bodyTexts. Empty entries
			// hide their text object.
			bodyTexts[i].text = character.presentationTexts[i];
			bodyTexts[i].gameObject.SetActive(!string.IsNullOrEmpty(bodyTexts[i].text));
		}
		
		itemIcons[0].SetItem(character.heldItem1);
		itemIcons[1].SetItem(character.heldItem2);
		itemIcons[2].SetItem(character.armorItem);
		
		// Benefits come first, then drawbacks, and the spare lines are hidden. The line count must
		// cover both lists.
		int iLine = 0;
		foreach (string benefitLine in character.benefits) {
			modifierLines[iLine++].SetModifier(true, benefitLine);
		}
		foreach (string drawbackLine in character.drawbacks) {
			modifierLines[iLine++].SetModifier(false, drawbackLine);
		}
		for (int i = iLine; i < modifierLines.Length; i++) {
			modifierLines[i].ClearModifier();
		}

		ItemIcon.FitItemIcons(itemIcons, totalItemHeight);
	}

	public void InitializeUI () {
		Transform tooltipAnchor = IngameUI.current.tooltipAnchor;
		foreach (ItemIcon icon in itemIcons) {
			icon.Initialize(tooltipAnchor);
		}
	}

}

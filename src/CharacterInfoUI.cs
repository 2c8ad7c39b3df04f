/*
 * Shows one local user's selected character in a panel with a portrait, a header, flavor text,
 * three item icons, and benefit and drawback lines. Awake rerolls the character seeds and loads
 * the stored selection for this user. SetCharacter builds the portrait from the user's seed and
 * then redraws the panel. UpdateUI chooses one of four layouts. The choice depends on whether
 * enough joysticks exist for this user, whether the user is among the active local users, and
 * whether the character is unlocked.
 */
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.UI;

public class CharacterInfoUI : WorldInfoUI {

	public CharacterModifierLine[] modifierLines;
	public RectTransform itemPanel;

	public ItemIcon[] itemIcons;
	public Image portraitPlaceholder;
	public Sprite itemSpritePlaceholder;
	/// <summary>
	/// Index of the local user this panel belongs to. It selects the character seed, the stored
	/// selection and the play-number offset.
	/// </summary>
	public int userIndex;
	public string userInactiveHeader;
	public string userInactiveDescription;
	public string userUnavailableHeader;
	public string userUnavailableDescription;

	CharacterClassSetup character;

	public float totalItemHeight;
	public Transform tooltipAnchor;

	protected void Awake () {
		// Seeds are rerolled before SetCharacter reads characterSeeds[userIndex], so the portrait
		// is built from a fresh seed.
		GameSession.current.RandomizeCharacterSeed();

		int characterIndex = CharacterSelectionUI.GetSelectedCharacterIndex(userIndex);
		SetCharacter(CharacterSelectionUI.GetCharacterClassByIndex(characterIndex));
	}

	public void Start () {

		foreach (ItemIcon icon in itemIcons) {
			icon.Initialize(tooltipAnchor);
		}

	}

	public void SetCharacter (CharacterClassSetup character) {
		this.character = character;

		int characterSeed = GameSession.current.characterSeeds[userIndex];
		CharacterPortrait characterPortrait = character.CreatePortrait(characterSeed, userIndex);
		portrait.SetCharacterPortrait(characterPortrait, true);
		portraitPlaceholder.sprite = character.lockedPortrait;

		UpdateUI();
	}

	protected void LateUpdate () {
		UpdateLines();
	}

	public override void UpdateUI () {

		int joystickCount = Input.GetJoystickNames().Length;
		int userCount = Persistency.LocalUserCount.value;
		bool userActive = userIndex < userCount;
		// The +1 makes one user available even with no joysticks connected. For example, with two
		// joysticks, users 0 to 2 are available.
		bool userAvailable = userIndex < joystickCount + 1;

		if (character == null ) {
			return;
		}

		// The unavailable case is checked first, so a user beyond the joystick count gets the
		// unavailable text even if that user is also inactive.
		if (!userAvailable) {

			portrait.gameObject.SetActive(false);
			portraitPlaceholder.gameObject.SetActive(true);

			headerText.text = userUnavailableHeader;
			bodyText.text = userUnavailableDescription;
			bodyText.gameObject.SetActive(true);

			foreach (ItemIcon icon in itemIcons) {
				icon.SetItem(null);
			}

			for (int i = 0; i < modifierLines.Length; i++) {
				modifierLines[i].ClearModifier();
			}

		} else if (!userActive) {

			portrait.gameObject.SetActive(false);
			portraitPlaceholder.gameObject.SetActive(true);

			headerText.text = userInactiveHeader;
			bodyText.text = userInactiveDescription;
			bodyText.gameObject.SetActive(true);

			foreach (ItemIcon icon in itemIcons) {
				icon.SetItem(null);
			}

			for (int i = 0; i < modifierLines.Length; i++) {
				modifierLines[i].ClearModifier();
			}

		} else if (character.IsUnlocked()) {

			portrait.gameObject.SetActive(true);
			portraitPlaceholder.gameObject.SetActive(false);

			int characterPlays = GameSession.current.persistency.GetCharacterPlays(character);
			// The play number counts earlier plays, plus one, plus this user's offset. For
			// example, with 4 stored plays, user 1 is shown as #6.
			int characterPlayNumber = characterPlays + 1 + userIndex;
			headerText.text = character.title + " #" + characterPlayNumber;
			bodyText.text = character.flavor;
			// The body text is hidden when the character has no flavor text.
			bodyText.gameObject.SetActive(!string.IsNullOrEmpty(bodyText.text));

			itemIcons[0].SetItem(character.heldItem1);
			itemIcons[1].SetItem(character.heldItem2);
			itemIcons[2].SetItem(character.armorItem);

			// Benefits fill the lines from the top, drawbacks follow, and leftover lines are
			// hidden. modifierLines must hold at least as many lines as benefits and drawbacks
			// together, or the indexing throws.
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

		} else {

			portrait.gameObject.SetActive(false);
			portraitPlaceholder.gameObject.SetActive(true);

			headerText.text = character.title + " (locked)";
			bodyText.text = character.GetUnlockDescription();
			bodyText.gameObject.SetActive(true);

			// Locked characters pass each item with the placeholder sprite, and all modifier lines
			// are hidden below.
			itemIcons[0].SetLockedItem(character.heldItem1, itemSpritePlaceholder);
			itemIcons[1].SetLockedItem(character.heldItem2, itemSpritePlaceholder);
			itemIcons[2].SetLockedItem(character.armorItem, itemSpritePlaceholder);

			for (int i = 0; i < modifierLines.Length; i++) {
				modifierLines[i].ClearModifier();
			}
		}

		// Runs after every branch, including the emptied ones, so the icons are refit to
		// totalItemHeight whatever was set.
		ItemIcon.FitItemIcons(itemIcons, totalItemHeight);
		
	}


}

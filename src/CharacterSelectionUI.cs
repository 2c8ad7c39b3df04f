/*
 * Arrow buttons step one user's character choice through the playable characters. The index is
 * stored in persistent per-user storage, and the label and the linked CharacterInfoUI are
 * refreshed. The static helpers read that stored index and map it to a character, so other panels
 * resolve the same selection.
 */
using UnityEngine;
using UnityEngine.UI;

public class CharacterSelectionUI : MonoBehaviour {

	public Text characterTitleLabel;
	public Button nextCharacterButton;
	public Button previousCharacterButton;
	public DialogController dialogController;
	public CharacterInfoUI characterInfo;
	public MainMenu mainMenu;

	public void Start () {
		UpdateUI();
	}

	public void OnClickedNextCharacter () {
		dialogController.PlayClickSound();
		CycleCharacterIndex(+1);
		UpdateUI();
	}

	public void OnClickedPreviousCharacter () {
		dialogController.PlayClickSound();
		CycleCharacterIndex(-1);
		UpdateUI();
	}

	void CycleCharacterIndex (int offset) {
		GameSettings settings = GameSession.current.settings;
		CharacterClassSetup[] playerCharacters = settings.playableCharacters;
		int userIndex = characterInfo.userIndex;
		Persistency.PersistentInt storedIndex = Persistency.characterIndices[userIndex];
		int characterIndex = storedIndex.value;
		int characterCount = playerCharacters.Length;
		// Adding characterCount keeps the sum non-negative before the modulo. For example,
		// stepping back from 0 with 5 characters gives (0+5-1)%5 = 4.
		characterIndex = (characterIndex + characterCount + offset) % characterCount;
		// The new index is stored before the main menu is told of the change.
		storedIndex.value = characterIndex;

		mainMenu.OnCharacterSelectionChanged(this);
	}

	public static int GetSelectedCharacterIndex (int userIndex) {
		return Persistency.characterIndices[userIndex].value;
	}

	public static CharacterClassSetup GetCharacterClassByIndex (int characterIndex) {
		GameSettings settings = GameSession.current.settings;
		CharacterClassSetup[] playerCharacters = settings.playableCharacters;

		// There is no range check, so the stored index must lie inside playableCharacters.
		return playerCharacters[characterIndex];
	}

	public CharacterClassSetup GetCharacterClass () {
		int userIndex = characterInfo.userIndex;
		int characterIndex = GetSelectedCharacterIndex(userIndex);
		return GetCharacterClassByIndex(characterIndex);
	}


	public void UpdateUI () {
		int characterIndex = GetSelectedCharacterIndex(characterInfo.userIndex);
		CharacterClassSetup character = GetCharacterClassByIndex(characterIndex);

		characterTitleLabel.text = character.title;
		characterInfo.SetCharacter(character);
	}


}

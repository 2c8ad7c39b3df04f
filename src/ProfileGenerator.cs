using UnityEngine;

/// <summary>
/// Makes random characters: a first and last name, a title and a portrait, each drawn from its
/// list.
/// </summary>
public class ProfileGenerator : MonoBehaviour {

	public string[] firstNames;

	public string[] lastNames;

	public string[] titles;

	public PortraitSprite[] faceSprites;

	public PortraitSprite[] eyesSprites;

	public PortraitSprite[] mouthSprites;

	public CharacterProfile CreateProfile() {
		string fullname = Pick(this.firstNames) + " " + Pick(this.lastNames);
		CharacterPortrait portrait = new CharacterPortrait();
		portrait.faceSprite = Pick(this.faceSprites);
		portrait.eyesSprite = Pick(this.eyesSprites);
		portrait.mouthSprite = Pick(this.mouthSprites);
		return new CharacterProfile(fullname, Pick(this.titles), portrait);
	}

	static T Pick<T>(T[] options) {
		return options[Random.Range(0, options.Length)];
	}
}

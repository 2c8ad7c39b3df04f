/// <summary>
/// Name, title and portrait of one character, playable or mutant.
/// </summary>
public class CharacterProfile {

	public string fullname;

	public string title;

	public CharacterPortrait portrait;

	public CharacterProfile(string fullname, string title, CharacterPortrait portrait) {
		this.fullname = fullname;
		this.title = title;
		this.portrait = portrait;
	}
}

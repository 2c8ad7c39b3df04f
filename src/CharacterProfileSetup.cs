/*
 * Inspector-set profile fields, from which CreateProfile builds a new CharacterProfile using the
 * name, title and portrait.
 */
using UnityEngine;

public class CharacterProfileSetup : MonoBehaviour {

	public string fullname;
	
	public string title;
	
	public string hint;
	
	public CharacterPortrait portrait;
	
	public CharacterProfile CreateProfile() {
		return new CharacterProfile(this.fullname, this.title, this.portrait);
	}
}

/*
 * Reports whether a given portrait sprite is one of this hair's sprites, using Unity object
 * equality.
 */
using UnityEngine;


public class CharacterHair : MonoBehaviour {

    public Sprite[] sprites;

    public bool MatchesPortraitSprite(Sprite portraitSprite) {
        foreach (Sprite sprite in sprites) {
            if (sprite == portraitSprite) {
                return true;
            }
        }
        return false;
    }
}

/*
 * Groups a portrait's face, eyes and mouth layers. Its two lazy enumerators yield them in that
 * fixed order, either as raw layers or resolved to the sprite for the alive or dead state.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class CharacterPortrait {

    public PortraitSprite faceSprite;
    public PortraitSprite eyesSprite;
    public PortraitSprite mouthSprite;

    public IEnumerable<Sprite> IterateSprites(bool alive) {
        yield return faceSprite.GetSprite(alive);
        yield return eyesSprite.GetSprite(alive);
        yield return mouthSprite.GetSprite(alive);
    }

    public IEnumerable<PortraitSprite> IterateSprites() {
        yield return faceSprite;
        yield return eyesSprite;
        yield return mouthSprite;
    }
}

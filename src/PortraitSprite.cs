using UnityEngine;

/// <summary>
/// One layer of a portrait, drawn one way while the character lives and another once it is dead.
/// </summary>
[System.Serializable]
public class PortraitSprite {

    public Sprite aliveSprite;
    public Sprite deadSprite;

    public Sprite GetSprite(bool alive) {
        return alive ? aliveSprite : deadSprite;
    }
}

using UnityEngine;

/// <summary>
/// One playable character: how it is presented in the menus, what it starts with, how it handles
/// its items, and the points needed to unlock it.
/// </summary>
public class CharacterClassSetup : MonoBehaviour {

	/// <summary>
	/// Key of the character's saved plays, points and wins, and of its presentation once unlocked.
	/// </summary>
	[Header("Presentation")]
	public string characterId;
	public string title;
	[Multiline]
	public string flavor;
	/// <summary>
	/// One text per body label of the unlock dialog; an empty entry hides its label.
	/// </summary>
	[Multiline]
	public string[] presentationTexts;
	public Sprite lockedPortrait;

	[Header("Portrait")]
	public PortraitSprite[] faceSprites;
	public PortraitSprite[] eyesSprites;
	public PortraitSprite[] mouthSprites;

	[Header("Items")]
	public HeldItem heldItem1;
	public HeldItem heldItem2;
	public ArmorItem armorItem;
	/// <summary>
	/// What an empty hand or an empty armor slot holds.
	/// </summary>
	public HeldItem fallbackHeldItem;
	public ArmorItem fallbackArmorItem;
	public int itemSetupCount = 2;
	public float baseOnehandedDeviation;
	public float baseTwohandedDeviation;
	public bool ignoreTwoHandedness;

	[Header("Modifiers")]
	public float healMultiplier = 1f;
	public string[] benefits;
	public string[] drawbacks;

	/// <summary>
	/// Points earned over all games that unlock the character; 0 means unlocked from the start.
	/// </summary>
	[Header("Unlock")]
	public int requiredPoints;

	/// <summary>
	/// The same seed and user give the same portrait; each part is drawn from its list.
	/// </summary>
	public CharacterPortrait CreatePortrait (int seed, int userIndex) {
		System.Random random = new System.Random(seed + userIndex);
		CharacterPortrait portrait = new CharacterPortrait();
		portrait.faceSprite = faceSprites[random.Next(faceSprites.Length)];
		portrait.eyesSprite = eyesSprites[random.Next(eyesSprites.Length)];
		portrait.mouthSprite = mouthSprites[random.Next(mouthSprites.Length)];
		return portrait;
	}

	public bool IsUnlocked () {
		return Persistency.UnlockAll.value || Persistency.TotalPoints.value >= requiredPoints;
	}

	public string GetUnlockDescription () {
		int missingPoints = requiredPoints - Persistency.TotalPoints.value;
		return "Earn " + requiredPoints + " points over all games to unlock. " + missingPoints + " points to go.";
	}
}

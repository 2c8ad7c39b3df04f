// Content of [menus]: the playable characters (CharacterClassSetup), the named and the generated profiles
// (CharacterProfileSetup, ProfileGenerator) and the portrait parts they draw from, with blank sprites. The characters'
// items are Weapons and Armors found by name: null until [weapons] and [items] fill those lists.
using System.Linq;
using UnityEngine;
public static partial class Content {
  /// <summary>Two characters free from the start, the third unlocked by points earned over all games.</summary>
  public static CharacterClassSetup[] Characters => Once("Characters", () => new[] {
    Character(1, "Scavenger", "Picks through the wreckage for anything that still shoots.", 0, "Pistol", "Machete", "Vest",
      new[] { "Steady aim" }, new string[0], c => { c.baseOnehandedDeviation = 2; c.baseTwohandedDeviation = 4; }),
    Character(2, "Brute", "Too big for the pod, too stubborn to die.", 0, "Shotgun", "Shield", "Plate",
      new[] { "Heals twice as much", "Holds two-handed weapons in one hand" }, new[] { "Shaky aim" },
      c => { c.healMultiplier = 2; c.ignoreTwoHandedness = true; c.baseOnehandedDeviation = 6; c.baseTwohandedDeviation = 10; }),
    // Two item setups, as Equipment handles (moving items between setups is defined for two); the burst rifle takes
    // both hands of the first.
    Character(3, "Veteran", "Has seen every outpost fall once already.", 1000, "Burst Rifle", null, null,
      new[] { "Steadiest aim" }, new[] { "Starts without armor" },
      c => { c.baseOnehandedDeviation = 1; c.baseTwohandedDeviation = 2; }),
  });

  /// <summary>The named mutants that nemeses and corpses are given first.</summary>
  public static CharacterProfileSetup[] CharacterSetups => Once("CharacterSetups", () => new[] {
    ("Rook Hale", "the Butcher"), ("Ada Voss", "the Quiet"), ("Moss Keller", "the Tall"),
  }.Select((p, i) => Assets.Prefab<CharacterProfileSetup>("Profile " + p.Item1, s => {
    s.fullname = p.Item1;
    s.title = p.Item2;
    s.hint = "Last seen near outpost " + (i + 1);
    s.portrait = new CharacterPortrait { faceSprite = Faces[i % 2], eyesSprite = Eyes[i % 2], mouthSprite = Mouths[i % 2] };
  })).ToArray());

  /// <summary>Makes the other mutants' names, titles and portraits.</summary>
  public static ProfileGenerator[] ProfileGenerators => Once("ProfileGenerators", () => new[] {
    Assets.Prefab<ProfileGenerator>("Mutant Generator", g => {
      g.firstNames = new[] { "Bram", "Cole", "Edda", "Juno", "Odo" };
      g.lastNames = new[] { "Ash", "Crane", "Dunn", "Pike" };
      g.titles = new[] { "the Mangled", "the Hungry", "the Loud" };
      g.faceSprites = Faces;
      g.eyesSprites = Eyes;
      g.mouthSprites = Mouths;
    }),
  });

  static PortraitSprite[] Faces => Once("Faces", () => PortraitParts("Face"));
  static PortraitSprite[] Eyes => Once("Eyes", () => PortraitParts("Eyes"));
  static PortraitSprite[] Mouths => Once("Mouths", () => PortraitParts("Mouth"));
  static PortraitSprite[] PortraitParts(string part) => Enumerable.Range(1, 2).Select(i => new PortraitSprite {
    aliveSprite = BlankSprite(part + " " + i), deadSprite = BlankSprite(part + " " + i + " dead"),
  }).ToArray();

  static CharacterClassSetup Character(int number, string title, string flavor, int requiredPoints, string weapon1, string weapon2,
      string armor, string[] benefits, string[] drawbacks, System.Action<CharacterClassSetup> init) =>
    Assets.Prefab<CharacterClassSetup>(title, c => {
      c.characterId = "PlayableCharacter" + number;
      c.title = title;
      c.flavor = flavor;
      c.presentationTexts = new[] { flavor, "Unlocked with " + requiredPoints + " points." };
      c.lockedPortrait = BlankSprite(title + " locked");
      c.faceSprites = Faces;
      c.eyesSprites = Eyes;
      c.mouthSprites = Mouths;
      c.heldItem1 = Weapons.FirstOrDefault(w => w.name == weapon1);
      c.heldItem2 = Weapons.FirstOrDefault(w => w.name == weapon2);
      c.armorItem = Armors.FirstOrDefault(a => a.name == armor);
      c.fallbackHeldItem = Weapons.FirstOrDefault(w => w.name == "Fists");
      c.requiredPoints = requiredPoints;
      c.benefits = benefits;
      c.drawbacks = drawbacks;
      init(c);
    });
}

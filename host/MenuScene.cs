// The "Menu" scene, the first one the game loads: the GameSession object with its components and the audio objects
// ([boot]), then the main menu (MenuScene.MainMenu.cs, [menus]). The Steam stand-in's achievements are defined here,
// as the Steamworks partner site would hold them; the game finds or creates its leaderboards itself.
using System.Linq;
using Steamworks;
using UnityEngine;
using static InputType;

public static partial class MenuScene {
  /// <summary>The app's achievements: unlocked by an item's unlockId or by reaching an area (areaId; 0: none).</summary>
  public static readonly (string id, string name, string description, string unlockId, int areaId)[] Achievements = {
    ("ACH_SHOTGUN", "Boomstick", "Unlock the shotgun.", "Shotgun-Item", 0),
    ("ACH_AREA_2", "Explorer", "Reach the second area.", null, 2),
    ("ACH_AREA_5", "Survivor", "Reach the fifth area.", null, 5),
  };

  public static void Build() {
    oneshot = null;
    BuildSession();
    BuildMainMenu();
  }

  static partial void BuildMainMenu();

  static void BuildSession() {
    foreach (var a in Achievements) SteamStandIn.DefineAchievement(a.id, a.name, a.description, false);

    var go = new GameObject("GameSession");
    var session = go.AddComponent<GameSession>();
    session.characterSeeds = new int[2];
    var settings = session.settings = go.AddComponent<GameSettings>();
    settings.menuSceneName = "Menu";
    settings.playableCharacters = Content.Characters;
    settings.characterSetups = Content.CharacterSetups;
    settings.characterGenerators = Content.ProfileGenerators;
    settings.heldItems = Content.Weapons.ToList();
    settings.armorItems = Content.Armors.ToList();
    settings.mutationSetups = Content.Mutations;
    Content.SessionSettings(settings);

    session.persistency = go.AddComponent<Persistency>();
    session.persistency.eventLog = go.AddComponent<EventLog>();
    session.persistency.eventLog.usePlayerPrefs = true;
    session.inputSetup = go.AddComponent<InputSetup>();
    session.inputSetup.joystickSetups = new[] { Joystick(go, "Xbox Controller", "(?i)xbox|x-?input", true) };
    session.inputSetup.fallbackJoystickSetup = Joystick(go, "Generic Joystick", ".", false);
    session.analytics = go.AddComponent<UnityAnalyticsIntegration>();
    session.achievements = go.AddComponent<Achievements>();
    session.achievements.itemAchievements = Achievements.Where(a => a.unlockId != null)
      .Select(a => new Achievements.ItemAchievement { unlockId = a.unlockId, achievementId = a.id }).ToArray();
    session.achievements.areaAchievements = Achievements.Where(a => a.areaId > 0)
      .Select(a => new Achievements.AreaAchievement { areaId = a.areaId, achievementId = a.id }).ToArray();
    session.achievedSound = Emitter(go, "Achieved Sound", 1);
    session.levelUpSound = Emitter(go, "Level Up Sound", 1);

    new GameObject("ObjectPoolController").AddComponent<ObjectPoolController>();

    var intro = new GameObject("IntroAudio").AddComponent<IntroAudio>();
    intro.introDuration = 8;
    intro.mainMenuMusic = Music(intro.gameObject, "Main Menu Music", 60);
    intro.defaultMenuMusic = Music(intro.gameObject, "Menu Music", 40);
    intro.mutateMenuMusic = Music(intro.gameObject, "Mutate Music", 40);
    intro.arrivalMusic = Music(intro.gameObject, "Arrival Music", 20);
    intro.ambienceSources = new[] { Music(intro.gameObject, "Wind Ambience", 30) };
    intro.ambienceSources[0].Play(); // the wind blows from the start (Unity's Play On Awake); IntroAudio sets its volume
  }

  /// <summary>A one-shot sound prototype: an AudioSource that a OneshotAudioSource plays once.</summary>
  public static OneshotAudioSource OneshotPrefab => oneshot ??= Assets.Prefab("One Shot Audio", p => p.AddComponent<AudioSource>()).AddComponent<OneshotAudioSource>();
  static OneshotAudioSource oneshot;

  /// <summary>An AudioEmitter under parent playing one of `count` blank clips of half a second.</summary>
  public static AudioEmitter Emitter(GameObject parent, string name, int count) {
    var emitter = Content.Child<AudioEmitter>(parent, name);
    emitter.prototype = OneshotPrefab;
    emitter.clips = Enumerable.Range(1, count).Select(i => Content.Clip(name + " " + i, 0.5f)).ToArray();
    return emitter;
  }

  static AudioSource Music(GameObject parent, string name, float length) {
    var source = Content.Child<AudioSource>(parent, name);
    source.clip = Content.Clip(name, length);
    source.playOnAwake = false;
    source.loop = true;
    return source;
  }

  // A joystick layout: buttons as on an Xbox pad, the left stick moves and the right stick aims. Axis names take the
  // joystick's number after "Joystick"; named layouts show the pad's names for buttons and stick directions.
  static JoystickSetup Joystick(GameObject parent, string name, string pattern, bool named) {
    var setup = Content.Child<JoystickSetup>(parent, name);
    setup.patterns = new[] { pattern };
    (InputType type, object input)[] map = {
      (AttackPrimary, KeyCode.JoystickButton5), (AttackSecondary, KeyCode.JoystickButton4), (EquipPrimary, KeyCode.JoystickButton2),
      (EquipSecondary, KeyCode.JoystickButton1), (SwapHands, KeyCode.JoystickButton3), (SwapSets, KeyCode.JoystickButton9),
      (Jump, KeyCode.JoystickButton0), (Mutate, KeyCode.JoystickButton6), (Escape, KeyCode.JoystickButton7),
      (MoveLeft, "-Joystick X"), (MoveRight, "+Joystick X"), (MoveUp, "-Joystick Y"), (MoveDown, "+Joystick Y"),
      (JoystickAimLeft, "-Joystick Axis 4"), (JoystickAimUp, "-Joystick Axis 5"),
    };
    setup.assignments = map.Select(m => m.input is KeyCode key
      ? new InputSetup.InputAssignment { type = m.type, isKey = true, keyCode = key }
      : new InputSetup.InputAssignment { type = m.type, axis = (string)m.input }).ToArray();
    if (named) {
      string[] buttons = { "A", "B", "X", "Y", "LB", "RB", "Back", "Start", "LS", "RS" };
      setup.keyCodeAliases = buttons.Select((b, i) => new InputSetup.KeyCodeAlias { keyCode = KeyCode.JoystickButton0 + i, alias = b }).ToList();
      setup.axisAliases = new[] { ("-Joystick X", "Left Stick Left"), ("+Joystick X", "Left Stick Right"), ("-Joystick Y", "Left Stick Up"),
        ("+Joystick Y", "Left Stick Down"), ("-Joystick Axis 4", "Right Stick Left"), ("-Joystick Axis 5", "Right Stick Up") }
        .Select(a => new InputSetup.AxisAlias { axis = a.Item1, alias = a.Item2 }).ToList();
    }
    return setup;
  }
}

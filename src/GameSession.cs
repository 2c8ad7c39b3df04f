/*
 * Keeps the first awakened instance as the static current session. In play mode it survives scene
 * loads and initializes persistency, input, analytics, screen settings and volume. Later
 * duplicates are destroyed in play mode and only warned about in edit mode. Update polls the
 * joystick count each frame to reinitialize input. The class also decides debug and cheat access
 * from the platform and settings, sets the cursor lock, and quits by killing the process outside
 * the editor.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using Debug = UnityEngine.Debug;

public class GameSession : MonoBehaviour {

  [Header("References")]

  public AudioEmitter achievedSound;

  public AudioEmitter levelUpSound;

  public Persistency persistency;

  public InputSetup inputSetup;
  
  public UnityAnalyticsIntegration analytics;

  public GameSettings settings;

  public Achievements achievements;

  public bool hasStartedGame;

  private bool hasBeenInitialized;

  /// <summary>
  /// Array length comes from the inspector; RandomizeCharacterSeed overwrites each entry.
  /// </summary>
  public int[] characterSeeds;

  public int bestAreasVisited;

  public int bestMutations;

  public int bestKills;

  public int bestExperience;

  public int bestRevives;

  public int bestPoints;

  // Used to detect joystick connection
  private int previousJoystickCount = 0;
	
	/// <summary>
	/// Assigned by CheckSingleton; Instance() can also fill it in edit mode.
	/// </summary>
	public
  static GameSession current;

  /// <summary>
  /// Picks the second-highest preset index. For example, with 6 quality names it returns 4. Fewer
  /// than 2 presets gives a negative index.
  /// </summary>
  public static int DefaultQualityLevel() {
    var names = QualitySettings.names;
    // NOTE: Exlude Low Quality preset since it doesn't really matter and causes
    // issues on OSX when running game in explicit fullscreen mode.
    var lowestQuality = names.Length - 2;
    return lowestQuality;
  }

  /// <summary>
  /// Random.Range with int arguments excludes the maximum, so each seed lies in [0, int.MaxValue).
  /// </summary>
  public void RandomizeCharacterSeed() {
    for (var i = 0; i < characterSeeds.Length; ++i) {
      characterSeeds[i] = UnityEngine.Random.Range(0, int.MaxValue);
    }
  }

  /// <summary>
  /// previousJoystickCount starts at 0. So if joysticks are connected at launch, the first Update
  /// reinitializes input; a disconnect does too.
  /// </summary>
  private void UpdateJoysticks() {
    int currentJoystickCount = Input.GetJoystickNames().Length;
    if (currentJoystickCount != previousJoystickCount) {
      Debug.Log("Joystick count changed. Reinitialize Input Setup.", this);
      inputSetup.Initialize();
      previousJoystickCount = currentJoystickCount;
    }
  }

  public static bool HasJoystick() {
    return Input.GetJoystickNames().Length > 0;
  }

  public bool AllowDebug() {
    var allowed = Application.isEditor || Application.isWebPlayer;
    var always = settings.alwaysAllowDebugging;
    return allowed || always;
  }

  public bool AllowCheat() {
    // NOTE: Don't use command line arguments for this. It causes issues with
    // steam when rungning the game from script.
    var allowed = Application.isEditor || Application.isWebPlayer;
    var always = settings.alwaysAllowCheating;
    return allowed || always;
  }

  protected void Awake() {
    CheckSingleton();
  }

  protected void Update() {
    UpdateJoysticks();
  }

  /// <summary>
  /// In edit mode Awake may not have run, so the scene is searched. In play mode only the
  /// registered instance is returned, or null with a logged error.
  /// </summary>
  public static GameSession Instance() {
    if (current == null && !Application.isPlaying) {
      current = FindObjectOfType<GameSession>();
    }

    if (current == null) {
      Debug.LogError("No instance found");
    }

    return current;
  }

  /// <summary>
  /// Whichever instance wakes first keeps current; a duplicate never replaces it.
  /// </summary>
  private void CheckSingleton() {
    if (current == null) {
      current = this;
      Debug.Log("Assigning instance: " + this, this);
      if (Application.isPlaying) {
        DontDestroyOnLoad(gameObject);
        Initialize();
      }
    } else if (Application.isPlaying) {
      Debug.Log("Destroying redundant: " + this, this);
      Destroy(gameObject);
    } else {
      Debug.LogWarning("Ignoring redundant: " + this, this);
    }
  }

  /// <summary>
  /// Persistency and input are initialized on every call. Analytics and the +DeleteData check run
  /// only before hasBeenInitialized is set, so only on the first call. Persistency is initialized
  /// before its data is deleted or read.
  /// </summary>
  public void Initialize() {
    persistency.Initialize();
    inputSetup.Initialize();

    if (!hasBeenInitialized) {
      analytics.Initialize();

      var cmdLine = System.Environment.CommandLine;
      // The flag is matched as a substring anywhere in the full command line.
      if (cmdLine.Contains("+DeleteData")) {
        Debug.LogWarning("Deleting all data!");
        persistency.DeleteData();
      }
    }

    foreach (string joystickName in Input.GetJoystickNames()) {
      TryReportJoystick(joystickName);
    }

    // The counter goes up on each Initialize call, including repeated calls on the same instance.
    Persistency.GameSessionIndex.value += 1;
    Debug.Log("GameSession: " + Persistency.GameSessionIndex.value);

    // The first-run branch runs only if the counter reads 0 after the increment, meaning it was -1
    // before. It captures the current screen into persistency instead of applying stored values.
    if (Persistency.GameSessionIndex.value == 0) {
      Debug.Log("Force default quality setting");
      QualitySettings.SetQualityLevel(DefaultQualityLevel());
      if (!Application.isEditor) {
        Debug.Log("Grabbed fullscreen, width and height settings");
        Persistency.resolutionWidth.value = Screen.width;
        Persistency.resolutionHeight.value = Screen.height;
        Persistency.fullscreen.value = Screen.fullScreen;
      } else {
        Debug.Log("Not grabbing screen settings in editor");
      }
    } else if (!Application.isEditor) {
      Debug.Log("Apply previous fullscreen, width and height settings");
      var width = Persistency.resolutionWidth.value;
      var height = Persistency.resolutionHeight.value;
      var fullscreen = Persistency.fullscreen.value;
      ApplyScreenSettings(width, height, fullscreen);
    } else {
      Debug.Log("Not applying screen settings in editor");
    }

    // NOTE: this is only to set the listener's volume on startup
    AudioListener.volume = Persistency.masterVolume.value;

    // NOTE: Add steam components only in persisting game session
    if (gameObject.GetComponent<SteamManager>() == null) {
      // Added only when absent, so repeated Initialize calls do not stack SteamManager components.
      gameObject.AddComponent<SteamManager>();
    }

    hasBeenInitialized = true;
  }

  /// <summary>
  /// Runs as a coroutine on this object, so the second SetResolution happens only while this
  /// component stays active.
  /// </summary>
  public void ApplyScreenSettings(int width, int height, bool fullscreen) {
    StartCoroutine(ApplyScreenSettingsDelayed(width, height, fullscreen));
  }

  public IEnumerator ApplyScreenSettingsDelayed(
      int width, int height, bool fullscreen) {
    // Sets the resolution, waits through two end-of-frame points, then sets the same resolution
    // again.
    Screen.SetResolution(width, height, fullscreen);
    yield return new WaitForEndOfFrame();
    yield return new WaitForEndOfFrame();
    Screen.SetResolution(width, height, fullscreen);
  }

  public void ResetCursorLockState() {
    Cursor.lockState = CursorLockMode.None;
  }

  /// <summary>
  /// The cursor is locked only while the virtual crosshair setting is on.
  /// </summary>
  public void UpdateCursorLockState() {
    if (settings.useVirtualCrosshair) {
      Cursor.lockState = CursorLockMode.Locked;
    } else {
      Cursor.lockState = CursorLockMode.None;
    }
  }

  public void QuitGame() {
    // Save player preferences. This should be save, but is not. Therefore we
    // do it explicitly
    PlayerPrefs.Save();

    if (!Application.isEditor) {
      // Application.Quit() crashes Unity when calling Quit from editor. Use
      // process kill to work around this issue.
      Debug.Log("Kill process because Unity cannot shutdown without crashing...");
      // Kill ends the process at once, so the explicit PlayerPrefs.Save above is the only save
      // that runs.
      Process.GetCurrentProcess().Kill();
    } else {
      Debug.Log("Quit disabled in editor");
    }
  }

  /// <summary>
  /// Registered names are kept as one comma-terminated string. For example, with a stored value of
  /// "Pad A,Pad B,", "Pad B" matches "Pad B," and is neither appended nor reported to analytics
  /// again.
  /// </summary>
  public void TryReportJoystick(string joystickName) {
    var joysticks = Persistency.JoysticksRegistered;
    if (!joysticks.value.Contains(joystickName + ",")) {
      joysticks.value += joystickName + ",";
      analytics.RegisterJoystick(joystickName);
    }
  }
}

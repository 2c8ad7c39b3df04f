/*
 * Runs the in-game canvas as one persistent instance. Awake stores it in current, keeps it across
 * scene loads and trims the HUD array to the level's users. InitializeUI then hides panels, fades
 * in, binds each HUD to its user, and picks the single-user or local-coop variant of the user
 * info, nemeses and minimap panels. Each frame, Update rescales the canvas to envelope the camera
 * view and tracks a running frame time for the low-FPS warning, while LateUpdate refreshes the
 * active panels. Coroutines drive scene loading through the dialogs, the end-of-game stat reveal
 * with real-time delays, and per-user input-device masking for local coop.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class IngameUI : MonoBehaviour
{
	/// <summary>
	/// Set in Awake and cleared by DestroyInstance; other code reaches this UI through it.
	/// </summary>
	public static IngameUI current;

	/// <summary>
	/// Picks the multi-user panel when the session is local coop. The nemeses and minimap
	/// properties below follow the same rule, so all three need PlaySession.current to be set when
	/// read.
	/// </summary>
	public UserInfoUI userInfoUi {
		get { return PlaySession.current.IsLocalCoop () ? userInfoUiMultiUser : userInfoUiSingleUser; }
	}

	public NemesesUI nemesesUI {
		get { return PlaySession.current.IsLocalCoop () ? nemesesUiMultiUser : nemesesUiSingleUser; }
	}

	public MiniMapUI miniMapUi {
		get { return PlaySession.current.IsLocalCoop () ? miniMapUiMultiUser : miniMapUiSingleUser; }
	}

	public WarningUI GetWarningUI(UserPlayer user)
	{
		return GetHudUI (user).warningUI;
	}

	/// <summary>
	/// Indexes huds by the user's index, so it relies on Initialize having compacted huds so that
	/// slot i belongs to user i.
	/// </summary>
	public HeadsUpDisplay GetHudUI(UserPlayer user)
	{
		int index = user.GetUserIndex ();
		return huds [index];
	}

	/// <summary>
	/// Weight of the newest frame time in the running average. At 0.9 the average takes 90% from
	/// the latest frame and 10% from the old average; lower values smooth more.
	/// </summary>
	[Range(0,1)]
	public float runAvgFrameDurationAlpha = 0.9f;
	private float runAvgFrameDuration;
	public UnityEngine.EventSystems.AdvancedInputModule inputModule;
	/// <summary>
	/// Screens narrower than this aspect get a taller canvas in Update, so this width-to-height
	/// ratio always fits.
	/// </summary>
	public float targetAspect = 1.77f;
	/// <summary>
	/// Canvas height in UI units at or above targetAspect; Update multiplies it for narrower
	/// screens.
	/// </summary>
	public float canvasHeight;
	public float fadeInDuration = 0.5f;

	public UserInfoUI userInfoUiSingleUser;
	public UserInfoUI userInfoUiMultiUser;

	public KillerInfoUI killerInfoUi;
	public UserStatsUI userStats;

	public Text lowFpsWarning;

	public NemesesUI nemesesUiSingleUser;
	public NemesesUI nemesesUiMultiUser;
	public MiniMapUI miniMapUiSingleUser;
	public MiniMapUI miniMapUiMultiUser;

	public Animator cutsceneAnimator;
	public string cutsceneStateBool = "Active";

	public Canvas canvas;

	public HeadsUpDisplay[] huds;

	public FadeOverlay fadeOverlay;
	public DamageOverlay damageOverlay;
	public GameObject deathBackground;
	public SummaryScreen summaryScreen;
	public IngameDialogs dialogs;
	/// <summary>
	/// Set by RevealGameInfoUIs and ConcealGameInfoUIs, and combined with the HudVisible preference
	/// in UpdateGameInfoVisibility.
	/// </summary>
	private bool hudsRevealed;

	/// <summary>
	/// Makes the continue-or-close dialog step in InitializeUI run only on its first call.
	/// </summary>
	private bool uiInitialized;

	/// <summary>
	/// Needed because Awake marks the object DontDestroyOnLoad, so scene loads alone never remove
	/// it.
	/// </summary>
	public static void DestroyInstance ()
	{
		if (current != null) {
			Destroy (current.gameObject);
			Debug.Log ("Destroy Instance", current);
			current = null;
		} else {
			Debug.LogWarning ("No instance defined");
		}
	}

	public void LoadMenu(string sceneName)
	{
		StartCoroutine (LoadMenuAsync(sceneName));
	}

	/// <summary>
	/// Hides the game panels and shows the menu loading dialog before the load starts, then
	/// destroys this UI once the menu scene has finished loading.
	/// </summary>
	IEnumerator LoadMenuAsync(string sceneName)
	{
		Debug.Log ("LoadMenuAsync", this);
		killerInfoUi.HideUI ();
		userInfoUi.HideUI ();
		userStats.gameObject.SetActive (false);
		damageOverlay.ResetUI ();
		dialogs.ShowLoadingForMenu ();

		yield return LoadSceneAsync (sceneName);

		DestroyInstance ();
	}

	public void LoadArea(string sceneName, int areaIndex)
	{
		StartCoroutine (LoadAreaAsync(sceneName, areaIndex));
	}

	/// <summary>
	/// Keeps this UI alive across the load. The loading dialog is marked not ready so its return
	/// and save buttons stay hidden until the scene has loaded.
	/// </summary>
	IEnumerator LoadAreaAsync(string sceneName, int areaIndex)
	{
		killerInfoUi.HideUI ();
		userInfoUi.HideUI ();
		damageOverlay.ResetUI ();
		dialogs.ShowLoadingForArea (areaIndex);
		dialogs.loadingDialog.SetReady (false);

		yield return LoadSceneAsync (sceneName);

		dialogs.loadingDialog.SetReady (true);

		// For area 0 the dialog is returned from at once instead of waiting for the player.
		if (areaIndex == 0) {
			dialogs.loadingDialog.Return();
		}
	}

	AsyncOperation LoadSceneAsync(string sceneName)
	{	
		return SceneManager.LoadSceneAsync (sceneName);
	}

	protected void Awake()
	{
		Debug.Log ("IngameUI awake", this);
		// Keeps the UI across area loads; in this code only DestroyInstance removes it.
		DontDestroyOnLoad (gameObject);
		current = this;
		Initialize ();
	}

	/// <summary>
	/// Compacts huds to one entry per level user and destroys the rest. Example: with four hud
	/// slots and two users and no coop, slots 0 and 1 are kept. With local coop, slot 0 is skipped,
	/// slots 1 and 2 become newHuds[0] and [1], and slots 0 and 3 are destroyed.
	/// </summary>
	protected void Initialize()
	{
		if (Level.current != null) {
			// delete unneeded huds
			bool localCoop = PlaySession.current.IsLocalCoop ();
			UserPlayer[] levelUsers = Level.current.users;
			HeadsUpDisplay[] newHuds = new HeadsUpDisplay[levelUsers.Length];

			for (int i = 0; i < huds.Length; i++) {
				int startIndex = localCoop ? 1 : 0; // ignore hud slot of player1 if local coop
				if (i < levelUsers.Length + startIndex && i >= startIndex) {
					// keep
					HeadsUpDisplay keptHud = huds [i];
					Debug.Log ("Keep hud: " + keptHud, keptHud);
					newHuds [i - startIndex] = huds [i];
					keptHud.gameObject.SetActive (true);
				} else {
					// destroy
					HeadsUpDisplay deleteHud = huds [i];
					Debug.Log ("Destroy hud: " + deleteHud, deleteHud);
					Object.Destroy (deleteHud.gameObject);
				}
			}

			// From here on, huds.Length equals the user count, which InitializeUI and GetHudUI
			// depend on.
			huds = newHuds;
		}
	}

	public void Start()
	{
		// Without a level the scene runs on its own, so the debug camera is turned on and the UI
		// initializes itself. With a level, InitializeUI is not called here.
		if (Level.current == null) {
			Debug.LogWarning ("Debugging IngameUI", this);
			debugCamera.gameObject.SetActive (true);
			InitializeUI ();
		} else {
			debugCamera.gameObject.SetActive (false);
		}
	}

	public Transform tooltipAnchor;

	public Camera debugCamera;

	public void Update()
	{
		// update aspect ratio, fitMode = envelope
		float aspect = canvas.worldCamera.aspect;
		var canvasRect = (RectTransform)canvas.transform;
		float ortSize = canvas.worldCamera.orthographicSize;
		// Envelope fit: a narrower screen needs a taller canvas. Example: canvasHeight 1080 and
		// aspect 1.5 give overscan 1.77 / 1.5 = 1.18, height about 1274 and width 1.5 × 1274 ≈
		// 1911. Aspect 2.0 keeps height 1080 and gives width 2160.
		float overscanRatio = (aspect < targetAspect ? targetAspect / aspect : 1f);
		float requiredHeight = canvasHeight * overscanRatio;
		canvasRect.sizeDelta = new Vector2 (aspect, 1f) * requiredHeight;
		// Scales the canvas so its height always equals the camera's view height, 2 ×
		// orthographicSize, whatever requiredHeight is.
		canvasRect.localScale = Vector3.one * (2f * ortSize / requiredHeight);

		// calc
		runAvgFrameDuration = Mathf.Lerp (runAvgFrameDuration, Time.deltaTime, runAvgFrameDurationAlpha);
		// Below 15 fps means an average frame time over about 0.0667 seconds.
		bool runningBelow15Fps = runAvgFrameDuration > 1f/15f;

		// update user interface
		lowFpsWarning.enabled = Persistency.ShowFPS.value && runningBelow15Fps;
	}

	public void RevealGameInfoUIs()
	{
		hudsRevealed = true;
		UpdateGameInfoVisibility ();
	}

	public void ConcealGameInfoUIs()
	{
		hudsRevealed = false;
		UpdateGameInfoVisibility ();
	}

	/// <summary>
	/// The game info panels show only when revealed and allowed by the player's HUD preference;
	/// call this after changing either one.
	/// </summary>
	public void UpdateGameInfoVisibility()
	{
		bool visible = hudsRevealed && Persistency.HudVisible.value;

		// update nemesis visiblity
		nemesesUI.SetVisible(visible);
		miniMapUi.SetVisible (visible);

		// update health bars
		foreach (var hud in huds) {
			hud.SetVisible (visible);
		}
	}

	/// <summary>
	/// Resets every panel to its start state and binds HUDs to users. It assumes huds and
	/// Level.current.users line up index by index, as Initialize arranges.
	/// </summary>
	public void InitializeUI()
	{
		canvas.gameObject.SetActive (true);
		fadeOverlay.gameObject.SetActive (true);

		cutsceneAnimator.gameObject.SetActive (false);

		deathBackground.SetActive (false);
		summaryScreen.HideUI();
		killerInfoUi.HideUI ();
		userInfoUiSingleUser.HideUI ();
		userInfoUiMultiUser.HideUI ();
		userStats.HideUI ();

		// make screen black and fade in
		FadeIn ();

		// assign tooltip anchor
		foreach (var hud in huds)
		{
			hud.AssignTooltipAnchor (tooltipAnchor);
		}
		dialogs.AssignTooltipAnchor (tooltipAnchor);

		// HUD
		if (Level.current != null) {
			// assign hud
			UserPlayer[] users = Level.current.users;
			for (int i = 0; i < huds.Length; i++) {
				huds [i].InitializeUI (users [i]);
				// Removing the handler before adding it keeps it registered once even when
				// InitializeUI runs again.
				users [i].destructible.onDamaged -= damageOverlay.HandleOnDamaged;
				users [i].destructible.onDamaged += damageOverlay.HandleOnDamaged;
			}
		}

		// display correct panels
		nemesesUiSingleUser.gameObject.SetActive (nemesesUiSingleUser == nemesesUI);
		nemesesUiMultiUser.gameObject.SetActive (nemesesUiMultiUser == nemesesUI);
		miniMapUiSingleUser.gameObject.SetActive (miniMapUiSingleUser == miniMapUi);
		miniMapUiMultiUser.gameObject.SetActive (miniMapUiMultiUser == miniMapUi);
		RevealGameInfoUIs ();

		dialogs.InitializeUI ();

		// damage overlay
		damageOverlay.InitializeUI ();

		// nemeses
		nemesesUI.InitializeUI ();

		//minimap
		miniMapUi.InitializeUI ();

		StartCoroutine (SlowdownAudioAfterDelay());

		// continue hint values
		if (!uiInitialized) {
			// A continued session opens the loading dialog for the saved area, already marked
			// ready; a new session closes all dialogs.
			if (PlaySession.current.continuedSession) {
				int index = PlaySession.current.progression.currentAreaIndex;
				dialogs.ShowLoadingForArea (index);
				dialogs.loadingDialog.SetReady (true);
			}
			else
			{
				dialogs.CloseAllDialogs();
			}
			uiInitialized = true;
		}
	}

	/// <summary>
	/// The three null yields delay the arrival audio by three frames.
	/// </summary>
	IEnumerator SlowdownAudioAfterDelay()
	{
		yield return null;
		yield return null;
		yield return null;

		// slow down music
		IntroAudio.current.PlayArrival ();
	}

	public void FadeIn()
	{
		fadeOverlay.SetColor (Color.black);
		// Starts from black and fades in over fadeInDuration with an empty completion callback.
		fadeOverlay.Fadein (fadeInDuration, () => {});
	}

	/// <summary>
	/// Returns early when the summary is already open so it is not opened twice. Unlike
	/// OnWinCamEnded, it passes false to the summary screen and enables the fallback dialog.
	/// </summary>
	public void OnDeathCamEnded()
	{
		if (dialogs.summaryDialog.IsShowing ()) {
			Debug.LogWarning ("Summary already showing", this);
			return;
		}

		dialogs.summaryDialog.OpenDialog ();
		summaryScreen.ShowUI (false);
		dialogs.controller.canShowFallbackDialog = true;
	}

	public void OnWinCamEnded()
	{
		if (dialogs.summaryDialog.IsShowing ()) {
			Debug.LogWarning ("Summary already showing", this);
			return;
		}

		dialogs.summaryDialog.OpenDialog ();
		summaryScreen.ShowUI (true);
	}

	/// <summary>
	/// A lost game with a new nemesis reveals the killer first and then the victim; every other
	/// case reveals the victim only.
	/// </summary>
	public void RevealStats(bool hasNewNemesis, bool wonGame)
	{
		Debug.Log ("Has new nemesis: " + hasNewNemesis);
		if (!wonGame && hasNewNemesis) {
			StartCoroutine (RevealVictimAfterNemesis ());
		} else {
			StartCoroutine (RevealVictim ());
		}
	}

	/// <summary>
	/// Shows the user info, waits one reveal-line delay, runs the stat reveal to its end, then
	/// notifies the summary screen.
	/// </summary>
	IEnumerator RevealVictim()
	{
		// reveal killed user
		userInfoUi.ShowUI ();

		float delay = userStats.revealLineDelay;
		yield return WaitForDelay (delay);

		yield return userStats.RevealStats ();

		summaryScreen.OnStatsRevealed ();
	}

	public IEnumerator RevealVictimAfterNemesis()
	{
		// reveal killer
		killerInfoUi.ShowUI ();

		// wait for reveal
		float delay = userStats.revealLineDelay;
		yield return WaitForDelay (delay);

		// reveal killed
		yield return StartCoroutine (RevealVictim());
	}

	/// <summary>
	/// Waits in real time by running CallAfterDelayScripted with an empty callback.
	/// </summary>
	Coroutine WaitForDelay(float delay)
	{
		return CallAfterDelay (delay, delegate() {});
	}

	delegate void Callback();

	Coroutine CallAfterDelay(float delay, Callback callback)
	{
		return StartCoroutine (CallAfterDelayScripted(delay, callback));
	}

	/// <summary>
	/// Uses realtimeSinceStartup, so the wait ignores Time.timeScale. A delay of zero or less fails
	/// the first check and calls back within StartCoroutine, in the same frame.
	/// </summary>
	IEnumerator CallAfterDelayScripted(float delay, Callback callback)
	{
		float start = Time.realtimeSinceStartup;
		float end = start + delay;
		while (Time.realtimeSinceStartup < end) {
			yield return null;
		}
		callback ();
	}

	public void DeactivateCutsceneBorders()
	{
		cutsceneAnimator.gameObject.SetActive (false);
	}

	public void RevealCutsceneBorders()
	{
		cutsceneAnimator.gameObject.SetActive (true);
		cutsceneAnimator.SetBool (cutsceneStateBool, true);
	}

	/// <summary>
	/// Runs after all Update calls, so panels show this frame's state. Inactive HUDs and info
	/// panels are skipped, but the nemeses panel is always updated.
	/// </summary>
	protected void LateUpdate()
	{
		// only update if visible
		foreach (var hud in huds) {
			if (hud.gameObject.activeInHierarchy) {
				hud.UpdateUI ();
			}
		}

		nemesesUI.UpdateUI ();

		if (killerInfoUi.gameObject.activeInHierarchy) {
			killerInfoUi.UpdateUI ();
		}
		if (userInfoUi.gameObject.activeInHierarchy) {
			userInfoUi.UpdateUI ();
		}
	}

	/// <summary>
	/// Maps each of the four handled ammo types to its small icon; any other value logs a warning
	/// and returns null.
	/// </summary>
	public Sprite GetAmmoIcon(AmmoType ammoType)
	{
		if (ammoType == AmmoType.Bullet) {
			return ammoIconSmallBullet;
		} else if (ammoType == AmmoType.Shell) {
			return ammoIconSmallShell;
		} else if (ammoType == AmmoType.Energy) {
			return ammoIconSmallEnergy;
		} else if (ammoType == AmmoType.Explosive) {
			return ammoIconSmallExplosive;
		} else {
			Debug.LogWarning ("Unknown ammo type: " + ammoType);
			return null;
		}
	}

	public Sprite ammoIconSmallBullet;
	public Sprite ammoIconSmallShell;
	public Sprite ammoIconSmallExplosive;
	public Sprite ammoIconSmallEnergy;

	private void DisplayDamage()
	{
		damageOverlay.ShowUI ();
		damageOverlay.UpdateUI ();
	}

	private void HideDamage()
	{
		damageOverlay.HideUI ();
	}
		
	/// <summary>
	/// Does nothing unless both killer and evolution are set. Otherwise it points the killer panel
	/// at the killer and fills it from the killer's profile.
	/// </summary>
	public void InitializeKillerInfo(Player killer, EvolvedEvent evolution, bool alive)
	{
		if (killer != null && evolution != null) {
			killerInfoUi.target = killer.GetInfoTarget ();
			CharacterProfile info = killer.GetCharacterInfo ();
			InitializeKillerInfo (info, evolution, alive);
		}
	}

	/// <summary>
	/// The body shows the title and full name on two lines, and the header text depends on whether
	/// the killer is alive.
	/// </summary>
	public void InitializeKillerInfo(CharacterProfile profile, EvolvedEvent evolveEvent, bool alive)
	{
		killerInfoUi.SetUpItemIcons (evolveEvent);

		// set body
		killerInfoUi.bodyText.text = profile.title + "\n" + profile.fullname;
		killerInfoUi.portrait.SetCharacterPortrait (profile, false);

		// header
		killerInfoUi.headerText.text = alive ? killerInfoUi.headerTextAlive : killerInfoUi.headerTextDead;
	}

	/// <summary>
	/// Fills one portrait and one name line per user, so userInfoUi needs at least users.Length
	/// portraits and name formats. Example: formats "{0}" and "P2 {0}" give name0, a newline, then
	/// "P2 name1".
	/// </summary>
	public void InitializeUserInfo(UserPlayer[] users, bool alive)
	{
		{
			// header
			userInfoUi.headerLabel.text = alive ? userInfoUi.headerTextAlive : userInfoUi.headerTextDead;
		}
		{
			// body
			string combinedFullnames = string.Empty;
			for (int i = 0; i < users.Length; i++) {
				UserPlayer user = users [i];
				CharacterProfile profile = user.GetCharacterInfo ();
				userInfoUi.portraits [i].portrait.SetCharacterPortrait (profile, alive);

				if (i > 0) {
					combinedFullnames += "\n";
				}
				string nameFormat = userInfoUi.nameFormats [i];
				combinedFullnames += string.Format (nameFormat, profile.fullname);
			}
			userInfoUi.bodyLabel.text = combinedFullnames;
		}
	}

	/// <summary>
	/// Turns on the mouse and every input slot, the state used outside local coop.
	/// </summary>
	public void ResetInputMode()
	{
		inputModule.mouseActive = true;
		for (int i = 0; i < inputModule.inputsActive.Length; i++) {
			inputModule.inputsActive [i] = true;
		}
	}

	InputSetup inputSetup
	{
		get{ return GameSession.current.inputSetup; }
	}

	/// <summary>
	/// In local coop, limits the input module to this user's devices: slot 0 is the keyboard and
	/// slot i from 1 on is joystick i - 1. Other modes turn everything on.
	/// </summary>
	public void AssignInputModeToUser(UserPlayer user)
	{
		if (PlaySession.current.IsLocalCoop ()) {
			int userIndex = user.GetUserIndex ();

			inputModule.mouseActive = UsingMouseInputInLocalCoop (userIndex);
			inputModule.inputsActive [0] = UsingKeyboardInLocalCoop (userIndex);

			for (int i = 1; i < inputModule.inputsActive.Length; i++) {
				int joystickIndex = i - 1;
				inputModule.inputsActive [i] = UsingJoystickInputInLocalCoop (userIndex, joystickIndex);
			}
		} else {
			ResetInputMode ();
		}
	}

	/// <summary>
	/// User 0 also takes the devices of setup index 1, while every other user reads index userIndex
	/// + 1. Example: user 0 checks indices 0 and 1, user 1 checks index 2. The mouse and joystick
	/// helpers use the same rule.
	/// </summary>
	bool UsingKeyboardInLocalCoop(int userIndex)
	{
		if (userIndex == 0) {
			return inputSetup.HasKeyboardAssignment (userIndex) || inputSetup.HasKeyboardAssignment (userIndex + 1);
		} else {
			return inputSetup.HasKeyboardAssignment (userIndex + 1);
		}
	}

	bool UsingMouseInputInLocalCoop(int userIndex)
	{
		if (userIndex == 0) {
			return inputSetup.HasMouseAssignment (userIndex) || inputSetup.HasMouseAssignment (userIndex + 1);
		} else {
			return inputSetup.HasMouseAssignment (userIndex + 1);
		}
	}

	bool UsingJoystickInputInLocalCoop(int userIndex, int joystickIndex)
	{
		if (userIndex == 0) {
			return inputSetup.HasJoystickAssignment (userIndex, joystickIndex) || inputSetup.HasJoystickAssignment (userIndex + 1, joystickIndex);
		} else {
			return inputSetup.HasJoystickAssignment (userIndex + 1, joystickIndex);
		}
	}
}

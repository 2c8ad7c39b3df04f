using System.Diagnostics;
using System.IO;
using System.Linq;
using Steamworks;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>The Menu scene's GameSession as the host builds it: start, saved data, event log, Steam, audio.</summary>
public class BootTests : EngineTest {
  /// <summary>
  /// Registers the scenes before loading Menu by name, then runs three frames before reading
  /// GameSession.current, which every caller expects to be set by then.
  /// </summary>
  static GameSession Start() {
    Scenes.Register();
    SceneManager.LoadScene("Menu");
    PlayerLoop.RunFrames(3);
    return GameSession.current;
  }

  /// <summary>The host's end (Application.Quit saves PlayerPrefs), then a new start with the same data folder.</summary>
  static GameSession Restart() {
    Application.Quit();
    PlayerLoop.Reset();
    return Start();
  }

  [Fact]
  public void FirstStartSavesTheScreenAndLaterStartsRestoreItOnceEach() {
    // Screen, quality and joystick state are set before the first start, so the asserts below show
    // which of them the session saves and which it overrides.
    Screen.SetResolution(1920, 1080, true);
    QualitySettings.SetQualityLevel(0);
    InputState.SetJoysticks(new[] { "Xbox 360 Controller" });
    // Events are counted from here, so only the events of this start are compared.
    int events = Analytics.events.Count;
    GameSession session = Start();

    // The first start on a fresh data folder is session index 0.
    Assert.Equal(0, Persistency.GameSessionIndex.value);
    // Quality 0 was set above, yet the first start is expected to leave level 4.
    Assert.Equal(4, QualitySettings.GetQualityLevel());
    // The screen in effect at the first start is the one stored: 1920 by 1080, full screen.
    Assert.Equal((1920, 1080, true), (Persistency.resolutionWidth.value, Persistency.resolutionHeight.value, Persistency.fullscreen.value));
    Assert.True(SteamManager.Initialized);
    // The Steam manager lives on the session's own GameObject.
    Assert.Same(session.gameObject, SteamManager.current.gameObject);
    // A first start with one joystick logs exactly GameStarted, then JoystickRegistered.
    Assert.Equal(new[] { "GameStarted", "JoystickRegistered" }, Analytics.events.Skip(events).Select(e => e.name));
    // Jump's default binding at index 0 is Space.
    Assert.Equal("Space", session.inputSetup.GetInputName(InputType.Jump, 0));

    // Loading Menu again in the same run must keep the existing session: no second GameSession or
    // IntroAudio appears and the session index does not advance.
    SceneManager.LoadScene("Menu");
    PlayerLoop.RunFrames(2);
    Assert.Same(session, GameSession.current);
    Assert.Single(Object.FindObjectsOfType<GameSession>());
    Assert.Single(Object.FindObjectsOfType<IntroAudio>());
    Assert.Equal(0, Persistency.GameSessionIndex.value);

    // Settings are changed before Restart, so the next start has to restore them from saved data
    // rather than from what is in memory.
    Persistency.resolutionWidth.value = 1280;
    Persistency.resolutionHeight.value = 720;
    Persistency.fullscreen.value = false;
    Persistency.masterVolume.value = 0.5f;
    QualitySettings.SetQualityLevel(1);
    events = Analytics.events.Count;
    Restart();

    // The second start counts up to index 1 and applies the saved quality, screen and master
    // volume (0.5).
    Assert.Equal(1, Persistency.GameSessionIndex.value);
    Assert.Equal(1, QualitySettings.GetQualityLevel());
    Assert.Equal((1280, 720, false), (Screen.width, Screen.height, Screen.fullScreen));
    Assert.Equal(0.5f, AudioListener.volume);
    // This time only GameStarted is logged; JoystickRegistered is not sent again.
    Assert.Equal(new[] { "GameStarted" }, Analytics.events.Skip(events).Select(e => e.name));
  }

  /// <summary>Runs the host program on the test's data folder with the given commands; its output and exit code.</summary>
  (string output, int exit) Host(string commands, params string[] args) {
    // The executable is looked up next to the test assembly, and the data folder always goes
    // first, ahead of extra arguments such as +DeleteData.
    var host = Process.Start(new ProcessStartInfo(Path.Combine(System.AppContext.BaseDirectory, "Host"), args.Prepend(dataFolder)) {
      RedirectStandardInput = true, RedirectStandardOutput = true });
    // Closing standard input after writing marks the end of input for the host after its last
    // command.
    host.StandardInput.Write(commands);
    host.StandardInput.Close();
    // All output is read before WaitForExit, since waiting first could block if the host filled
    // the redirected output pipe.
    string output = host.StandardOutput.ReadToEnd();
    host.WaitForExit();
    return (output, host.ExitCode);
  }

  [Fact]
  public void QuittingFromTheMenuSavesAndEndsTheHostAndDeleteDataWipesTheData() {
    // The host runs 100 frames, clicks Quit, and would then print the screen.
    var (output, exit) = Host("run 100\nclick Quit\nscreen\n");
    Assert.Equal(137, exit); // killed by QuitGame, before the screen command
    // No "text " line appears, so the screen command never produced output.
    Assert.DoesNotContain("text ", output);
    // Points this process at the folder the host used, to read back what it saved on quitting; the
    // host's single start was index 0.
    Application.persistentDataPath = dataFolder;
    Assert.Equal(0, Persistency.GameSessionIndex.value);

    Start();
    // Marks an item unlocked so the wipe below has something to remove; Quit then saves it before
    // the host opens the same folder.
    Persistency.ItemsUnlocked.value += "Shotgun-Item,";
    Application.Quit();
    PlayerLoop.Reset();
    // Started with +DeleteData, the host reports the wipe, and re-reading the folder gives index 0
    // and no unlocked shotgun.
    Assert.Contains("Deleting all data!", Host("run 1\n", "+DeleteData").output);
    Application.persistentDataPath = dataFolder;
    Assert.Equal(0, Persistency.GameSessionIndex.value);
    Assert.False(Persistency.IsItemUnlocked("Shotgun-Item"));
  }

  [Fact]
  public void SettingsAndCharacterRecordsSurviveARestart() {
    // Writes records for playableCharacters[1] and a spread of saved settings, then restarts and
    // reads every one of them back.
    Persistency persistency = Start().persistency;
    CharacterClassSetup brute = GameSession.current.settings.playableCharacters[1];
    // IncrementCharacterPlays returns the new count, 1 for a character never played before.
    Assert.Equal(1, persistency.IncrementCharacterPlays(brute));
    persistency.AddCharacterPoints(brute, 40);
    persistency.IncrementCharacterWins(brute);
    Persistency.Difficulty.value = PlaySession.DifficultyLevel.Easy;
    Persistency.musicVolume.value = 0.25f;
    Persistency.HudVisible.value = false;
    Persistency.SamplesUnlocked.TryAddUnique(3);
    Persistency.CharactersPresented.TryAddUnique("PlayableCharacter2");
    Persistency.LocalUserCount.value = 2;
    Persistency.SavedGame.value = "two users";
    Application.Quit();
    PlayerLoop.Reset();
    InputState.SetJoysticks(new[] { "Xbox 360 Controller" }); // without one the main menu sets one user back
    Start();

    persistency = GameSession.current.persistency;
    brute = GameSession.current.settings.playableCharacters[1];
    Assert.Equal((1, 40, 1), (persistency.GetCharacterPlays(brute), persistency.GetCharacterPoints(brute), persistency.GetCharacterWins(brute)));
    // playableCharacters[0] was never touched, so its plays stay 0: records are kept per
    // character.
    Assert.Equal(0, persistency.GetCharacterPlays(GameSession.current.settings.playableCharacters[0]));
    Assert.Equal(PlaySession.DifficultyLevel.Easy, Persistency.Difficulty.value);
    Assert.Equal(0.25f, Persistency.musicVolume.value);
    Assert.False(Persistency.HudVisible.value);
    Assert.Equal(new[] { 3 }, Persistency.SamplesUnlocked.value);
    // PlayableCharacter1 is expected ahead of PlayableCharacter2 although this test only added the
    // second.
    Assert.Equal(new[] { "PlayableCharacter1", "PlayableCharacter2" }, Persistency.CharactersPresented.value);
    // The saved game counts while LocalUserCount is 2, as when it was saved; with 1 user
    // HasSavedGame turns false though the saved text is unchanged.
    Assert.True(Persistency.HasSavedGame());
    Persistency.LocalUserCount.value = 1;
    Assert.False(Persistency.HasSavedGame());
  }

  [Fact]
  public void CrashedPodsAreLoggedWithCountedIdsTrimmedAndReadBack() {
    Persistency persistency = Start().persistency;
    // The object is made inactive before AddComponent, so under Unity's rules the PlaySession gets
    // no Awake, yet it still serves as PlaySession.current.
    var sessionObject = new GameObject("Session");
    sessionObject.SetActive(false);
    PlaySession.current = sessionObject.AddComponent<PlaySession>();
    // With maxPods 3, four pods at x = 0 to 3 and one frame log only ids 1, 2 and 3.
    persistency.maxPods = 3;
    for (int i = 0; i < 4; i++) new GameObject("Pod").AddComponent<CrashPod>().transform.position = new Vector3(i, 0, 0);
    PlayerLoop.RunFrame();
    Assert.Equal(new[] { 1, 2, 3 }, persistency.IterateEvents<PodEvent>().Select(e => e.eventId));

    // Lowering maxPods to 1 and adding a fifth pod trims the log to the single event with id 1.
    persistency.maxPods = 1;
    new GameObject("Pod").AddComponent<CrashPod>();
    PlayerLoop.RunFrame();
    Assert.Equal(new[] { 1 }, persistency.IterateEvents<PodEvent>().Select(e => e.eventId));

    // After Restart the kept event is read back at the origin, and the next id is 4: ids keep
    // counting and are not derived from the events left.
    persistency = Restart().persistency;
    Assert.Equal(Vector3.zero, persistency.IterateEvents<PodEvent>().Single().position);
    Assert.Equal(4, persistency.eventLog.NextEventId());
  }

  [Fact]
  public void UnlockingAnItemAchievesItsSteamAchievementOnce() {
    GameSession session = Start();
    // Playing one-shots are counted before the unlock, so later checks see only the ones it adds.
    int sounds = Sounds();
    var shotgun = new GameObject("Shotgun").AddComponent<EmptyItem>();
    shotgun.unlockId = "Shotgun-Item";
    Persistency.UnlockItem(shotgun);
    session.achievements.OnReachedArea(3);
    // Unlocking the shotgun item achieves ACH_SHOTGUN and plays exactly one sound.
    Assert.Equal("Boomstick", SteamManager.current.GetAchievementDisplayName("ACH_SHOTGUN"));
    Assert.True(SteamManager.current.IsAchieved("ACH_SHOTGUN"));
    // Reaching area 3 above leaves ACH_AREA_2 unachieved.
    Assert.False(SteamManager.current.IsAchieved("ACH_AREA_2"));
    Assert.Equal(sounds + 1, Sounds());

    // Reporting the same unlock again plays no second sound, and after Restart the achievement is
    // still set.
    session.achievements.OnItemUnlocked("Shotgun-Item");
    Assert.Equal(sounds + 1, Sounds());
    Restart();
    Assert.True(SteamManager.current.IsAchieved("ACH_SHOTGUN"));
  }

  /// <summary>
  /// Counts one-shot sources whose AudioSource is still playing; those already returned to the pool
  /// are inactive, and FindObjectsOfType skips inactive objects.
  /// </summary>
  static int Sounds() => Object.FindObjectsOfType<OneshotAudioSource>().Count(s => s.GetComponent<AudioSource>().isPlaying);

  [Fact]
  public void AGamesEndUploadsItsPointsAndLeaderboardsDownloadFriendsOrAroundTheUser() {
    // Fifteen entries score 100 to 1500; every fifth (500, 1000, 1500) is flagged, and those three
    // are expected back as friends.
    for (int i = 1; i <= 15; i++) SteamStandIn.AddEntry("Points", "Player " + i, i * 100, i % 5 == 0);
    Start();
    var sessionObject = new GameObject("Session");
    sessionObject.SetActive(false);
    PlaySession session = sessionObject.AddComponent<PlaySession>();
    // At game over the session's 750 experience is uploaded as the user's Points score within two
    // frames.
    session.progression.experience = 750;
    session.OnGameOver(null, new UserPlayer[0]);
    PlayerLoop.RunFrames(2);
    SteamLeaderboard points = SteamManager.current.leaderboards[0];

    // DownloadScores(false, true) yields the flagged entries plus the user's own, best first:
    // 1500, 1000, 750, 500.
    points.DownloadScores(false, true);
    PlayerLoop.RunFrames(2);
    Assert.Equal(new[] { 1500, 1000, 750, 500 }, points.FetchDownloadedScores().Select(e => e.m_nScore));
    // Fetching consumes the download, so nothing is pending afterwards.
    Assert.False(points.HasDownloadedScores());

    // DownloadScores(true, false) is expected to give global ranks 5 to 14: eight scores (800 to
    // 1500) beat 750, so the user ranks 9th, with four entries above and five below.
    points.DownloadScores(true, false);
    PlayerLoop.RunFrames(2);
    Assert.Equal(Enumerable.Range(5, 10), points.FetchDownloadedScores().Select(e => e.m_nGlobalRank));
  }

  [Fact]
  public void AnEmittersSourceReturnsToThePoolWhenItsClipEnds() {
    GameSession session = Start();
    // Emit is expected to take the source from the pool, leaving it parented under
    // ObjectPoolController's transform.
    OneshotAudioSource source = session.achievedSound.Emit();
    Assert.Same(ObjectPoolController.current.transform, source.transform.parent);
    // The clip still plays after 20 frames and is done by 40, when the source is deactivated; the
    // next Emit, even from another emitter, gets the same instance back.
    PlayerLoop.RunFrames(20);
    Assert.True(source.GetComponent<AudioSource>().isPlaying);
    PlayerLoop.RunFrames(20);
    Assert.False(source.gameObject.activeSelf);
    Assert.Same(source, session.levelUpSound.Emit());
  }

  [Fact]
  public void TheMenuMusicFadesOutWhileTheArrivalMusicStarts() {
    Start();
    IntroAudio audio = IntroAudio.current;
    // Music volume 0.5 is set before PlayMainMenu, which is expected to use it.
    Persistency.musicVolume.value = 0.5f;
    audio.PlayMainMenu();
    // SkipIntro is expected to move the main menu music to 8 seconds in while it keeps playing.
    audio.SkipIntro();
    Assert.Equal((true, 0.5f, 8f), (audio.mainMenuMusic.isPlaying, audio.mainMenuMusic.volume, audio.mainMenuMusic.time));
    // Starting the arrival music fades the main menu music: half volume (0.25) after 30 frames,
    // then both menu tracks stopped by frame 61 while the arrival music plays.
    audio.PlayDefaultMenuMusic(false);
    audio.PlayArrival();
    PlayerLoop.RunFrames(30);
    Assert.Equal(0.25f, audio.mainMenuMusic.volume, 3);
    PlayerLoop.RunFrames(31);
    Assert.False(audio.mainMenuMusic.isPlaying || audio.defaultMenuMusic.isPlaying);
    Assert.True(audio.arrivalMusic.isPlaying);
  }
}

using System;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>[playthrough]: a short run through the host's scenes, driven by input alone as the host's commands drive it:
/// the menu, a new game, a kill, the user's death, the summary and back to the menu.</summary>
public class PlaythroughTests : EngineTest {
  static void Click(string name) => Assert.True(UIInteraction.Click(GameObject.Find(name)), name);

  static void RunUntil(Func<bool> done, int frames = 600) {
    for (int i = 0; i < frames && !done(); i++) PlayerLoop.RunFrame();
    Assert.True(done());
  }

  /// <summary>The menu, its intro skipped by a key, then Start: the first area with the in-game UI.</summary>
  static void StartNewGame() {
    Scenes.Register();
    SceneManager.LoadScene("Menu");
    PlayerLoop.RunFrames(10);
    InputState.SetKey(KeyCode.Space, true); // skips the intro
    PlayerLoop.RunFrame();
    InputState.SetKey(KeyCode.Space, false);
    RunUntil(() => GameObject.Find("Start") != null);
    Click("Start");
    RunUntil(() => Level.current != null && IngameUI.current != null);
  }

  [Fact]
  public void AShortRunFromTheMenuToAKillAndTheSummary() {
    StartNewGame();
    PlayerLoop.RunFrames(30);
    UserPlayer user = Level.current.users.Single();

    // A mutant steps up in front of the user, who keeps aiming at it and fires until it falls.
    AIPlayer mutant = Level.current.GetEnemies().First(e => !e.boss);
    mutant.transform.position = user.transform.position + new Vector3(0, 0, 3);
    PlayerLoop.RunFrame();
    InputState.SetMouseButton(0, true);
    RunUntil(() => {
      if (mutant != null) InputState.MoveMouse(Camera.main.WorldToScreenPoint(mutant.transform.position + Vector3.up));
      return PlaySession.current.statistics.enemyKills == 1;
    });
    InputState.SetMouseButton(0, false);
    Assert.Null(mutant == null ? null : mutant.gameObject.activeInHierarchy ? mutant : null);

    // Another kills the user: the kill cam ends in the summary, whose Menu button leads back to the main menu.
    AIPlayer killer = Level.current.GetEnemies().First();
    user.destructible.DealDamage(new DamageInfo(10000, 0, 0, user.transform.position, Vector3.forward, killer, null));
    RunUntil(() => IngameUI.current.dialogs.summaryDialog.IsShowing());
    Assert.True(PlaySession.current.IsGameOver());
    // The first death unlocks a character, presented in its dialog before the summary's buttons show.
    RunUntil(() => IngameUI.current.dialogs.characterUnlockDialog.IsShowing(), 1200);
    Click("CharacterUnlockReturn");
    RunUntil(() => GameObject.Find("SummaryMenu") != null);
    Click("SummaryMenu");
    RunUntil(() => SceneManager.GetActiveScene().name == "Menu" && GameObject.Find("Start") != null);
  }

  [Fact]
  public void TheBossForcefieldsBallsOfASecondRaiseDoNotStopTheZaps() {
    StartNewGame();
    PlaySession.current.TravelToArea(3);
    RunUntil(() => UnityEngine.Object.FindObjectOfType<BossArea>() != null);
    BossArea arena = UnityEngine.Object.FindObjectOfType<BossArea>();
    arena.SpawnPowerBalls();
    arena.SpawnPowerBalls(); // the boss raised its forcefield twice: four balls, two waves on the same spots
    arena.TryZapPowerNodes();
  }
}

using System;
using System.IO;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

/// <summary>Base of the tests: each starts from a fresh engine state with its own data folder.</summary>
public abstract class EngineTest : IDisposable {
  protected readonly string dataFolder = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));

  protected EngineTest() {
    PlayerLoop.Reset();
    Application.persistentDataPath = dataFolder;
    AreaScenes.Seed = 1;
    Physics.gravity = new Vector3(0, -9.81f, 0);
    // A fresh machine: the display settings that Unity itself keeps between starts of the program.
    Screen.SetResolution(1280, 720, false);
    QualitySettings.SetQualityLevel(3);
    Application.systemLanguage = SystemLanguage.English; // whatever LANG the tests run with
    // The tutorial done: a new game starts in the first area itself (tests of the tutorial clear this).
    Persistency.CompletedTutorial2.value = true;
    UnityEngine.Object.DontDestroyOnLoad(new GameObject("Reader").AddComponent<ObjectivesReader>());
  }

  /// <summary>The user of the tests reads an area's objectives as soon as its arrival opens them
  /// (Level.ShowObjectivesAfterDelay), closing them in the same frame as `click ObjectivesReturn` does.</summary>
  class ObjectivesReader : MonoBehaviour {
    internal static int read;

    void LateUpdate() {
      if (IngameUI.current != null && IngameUI.current.dialogs.objectivesDialog.IsShowing()
        && UIInteraction.Click(GameObject.Find("ObjectivesReturn"))) read++;
    }
  }

  /// <summary>Runs frames until the user has read the objectives of the area just entered: a user who dies before
  /// then has them open over the kill cam, which stops it for good.</summary>
  protected static void Arrive() {
    int read = ObjectivesReader.read;
    for (int i = 0; i < 300 && ObjectivesReader.read == read; i++) PlayerLoop.RunFrame();
    Assert.NotEqual(read, ObjectivesReader.read);
  }

  public void Dispose() {
    PlayerLoop.Reset();
    if (Directory.Exists(dataFolder)) Directory.Delete(dataFolder, true);
  }
}

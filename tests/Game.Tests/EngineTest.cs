using System;
using System.IO;
using UnityEngine;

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
  }

  public void Dispose() {
    PlayerLoop.Reset();
    if (Directory.Exists(dataFolder)) Directory.Delete(dataFolder, true);
  }
}

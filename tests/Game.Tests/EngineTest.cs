using System;
using System.IO;
using UnityEngine;

/// <summary>Base of the tests: each starts from a fresh engine state with its own data folder.</summary>
public abstract class EngineTest : IDisposable {
  protected readonly string dataFolder = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));

  protected EngineTest() {
    PlayerLoop.Reset();
    Application.persistentDataPath = dataFolder;
  }

  public void Dispose() {
    PlayerLoop.Reset();
    if (Directory.Exists(dataFolder)) Directory.Delete(dataFolder, true);
  }
}

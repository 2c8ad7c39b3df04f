/*
 * Checks that UITextureRenderer renders its camera into a texture sized from the screen, shows
 * that texture on the sample renderer's material, and reacts to quality and resolution changes.
 * One frame runs after each change, and the asserts read the state that frame left behind.
 */
using UnityEngine;
using Xunit;

public class TextureRendererTests : EngineTest {
  [Fact]
  public void RendersIntoAScreenSizedTextureAndTurnsCamerasOffBelowDefaultQuality() {
    Screen.SetResolution(800, 600, false);
    var renderCamera = new GameObject("render").AddComponent<Camera>();
    var sampleCamera = new GameObject("sample").AddComponent<Camera>();
    var plane = new GameObject("plane").AddComponent<MeshRenderer>();
    plane.sharedMaterial = new Material(Shader.Find("Unlit/Texture"));
    var texRenderer = new GameObject("ui").AddComponent<UITextureRenderer>();
    texRenderer.renderCamera = renderCamera;
    texRenderer.sampleCamera = sampleCamera;
    texRenderer.sampleRenderer = plane;
    texRenderer.downsampling = 1;

    QualitySettings.SetQualityLevel(GameSession.DefaultQualityLevel());
    PlayerLoop.RunFrame();
    // With downsampling 1 the texture is half the screen on each side, so 800x600 gives 400x300
    // and the later 1000x600 gives a width of 500.
    Assert.Equal(400, renderCamera.targetTexture.width);
    Assert.Equal(300, renderCamera.targetTexture.height);
    Assert.Same(renderCamera.targetTexture, plane.material.mainTexture);
    Assert.True(sampleCamera.gameObject.activeSelf);

    var first = renderCamera.targetTexture;
    QualitySettings.DecreaseLevel();
    Screen.SetResolution(1000, 600, false);
    PlayerLoop.RunFrame();
    Assert.True(first == null); // released for the new size's
    Assert.False(renderCamera.gameObject.activeSelf);
    Assert.False(sampleCamera.gameObject.activeSelf);
    Assert.Equal(500, renderCamera.targetTexture.width);
  }
}

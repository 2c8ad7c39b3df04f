using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class LibrariesTests : EngineTest {
  [Fact]
  public void LineRendererBuildsCappedQuadsFromItsPoints() {
    var go = new GameObject("line", typeof(RectTransform));
    go.AddComponent<CanvasRenderer>();
    var line = go.AddComponent<UILineRenderer2>();
    ((RectTransform)go.transform).sizeDelta = new Vector2(200, 50);
    line.Points = new[] { new Vector2(0, 0), new Vector2(100, 0) };
    line.CapSize = 10f;
    line.LineThickness = 2f;
    line.SetVerticesDirty();
    Canvas.ForceUpdateCanvases();

    var mesh = go.GetComponent<CanvasRenderer>().mesh;
    // Start, start cap, end cap, end: three quads, two vertices a point.
    Assert.Equal(8, mesh.vertexCount);
    Assert.Equal(18, mesh.triangles.Length);
    float offset = -100f; // the pivot (0.5) of a 200 wide rect
    Assert.Equal(new[] { 0f, 0f, 10f, 10f, 90f, 90f, 100f, 100f }.Select(x => x + offset), mesh.vertices.Select(v => Mathf.Round(v.x)));
    Assert.All(mesh.vertices, v => Assert.Equal(1f, Mathf.Abs(v.y + 25f), 3));
  }

  [Fact]
  public void LineRendererScalesPointsByTheRectWhenRelative() {
    var go = new GameObject("line", typeof(RectTransform));
    go.AddComponent<CanvasRenderer>();
    var line = go.AddComponent<UILineRenderer2>();
    ((RectTransform)go.transform).sizeDelta = new Vector2(200, 50);
    line.Points = new[] { new Vector2(0, 0), new Vector2(1, 0) };
    line.CapSize = 0.1f;
    line.relativeSize = true;
    line.SetVerticesDirty();
    Canvas.ForceUpdateCanvases();

    var xs = go.GetComponent<CanvasRenderer>().mesh.vertices.Select(v => Mathf.Round(v.x)).Distinct();
    Assert.Equal(new[] { -100f, -80f, 80f, 100f }, xs);
  }
}

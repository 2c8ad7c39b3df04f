/*
 * Checks bundled libraries against the behaviour the game relies on: GameSense zone and pattern
 * assets, rate serialization, FullSerializer's direct converters, the effect scripts in the Demo
 * scene, and the UI line renderer. Scene tests always call LoadDemo first, then step the engine
 * with PlayerLoop and drive input through InputState. Find only works once that first frame has
 * loaded the scene. The line renderer tests build their object by hand and force a canvas rebuild
 * instead of stepping frames.
 */
using System.Linq;
using BriviLia;
using FullSerializer;
using MeltaRa.Effects.Trails;
using SteelSeries.GameSense;
using SteelSeries.GameSense.DeviceZone;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Each test builds its own serializer or reloads the Demo scene, so no state carries from one test
/// to the next.
/// </summary>
public class LibrariesTests : EngineTest {
  // GameSense assets

  [Fact]
  public void ZonesNameTheirDeviceAndZone() {
    (string, string) Zone<T>() where T : AbstractDevice_Zone {
      // ScriptableObject subclasses have to be made through CreateInstance; the zone assets fill
      // in their device and zone strings themselves.
      var z = ScriptableObject.CreateInstance<T>();
      return (z.device, z.zone);
    }
    Assert.Equal(("rgb-per-key-zones", "a-row"), Zone<RGBPerkeyZoneRowA>());
    Assert.Equal(("rgb-3-zone", "two"), Zone<RGBThreeZoneTwo>());
    Assert.Equal(("tactile", "one"), Zone<TactileZoneOne>());
  }

  [Fact]
  public void TactilePatternsReportTheirType() {
    // The effect arrays are empty, so the reported type can only come from the pattern class and
    // not from its contents.
    Assert.Equal(TactilePatternType.Simple, TactilePatternSimple.Create(new TactileEffectSimple[0]).PatternType());
    Assert.Equal(TactilePatternType.Custom, TactilePatternCustom.Create(new TactileEffectCustom[0]).PatternType());
    Assert.Equal(TactilePatternType.Range, TactilePatternRange.Create(new TactileEffectRange[0]).PatternType());
  }

  [Fact]
  public void RatesAreWrittenThroughTheirConverters() {
    var s = new fsSerializer();
    // RateStatic.Create takes frequency first and then repeat limit, as the read-back on the tuple
    // check below shows.
    s.TrySerialize(RateStatic.Create(5, 2), out fsData staticData).AssertSuccess();
    var range = RateRange.Create(new[] { new FreqRepeatLimitPair { low = 0, high = 50, frequency = 2, repeatLimit = 3 } });
    s.TrySerialize(range, out fsData rangeData).AssertSuccess();
    Assert.Equal("{\"frequency\":5,\"repeat_limit\":2}", staticData.ToString());
    // The range converter splits each pair into two arrays, and each entry keeps the pair's low
    // and high. The pair {0, 50, 2, 3} becomes frequency [{0,50,2}] and repeat_limit [{0,50,3}].
    Assert.Equal("{\"frequency\":[{\"low\":0,\"high\":50,\"frequency\":2}],\"repeat_limit\":[{\"low\":0,\"high\":50,\"repeat_limit\":3}]}", rangeData.ToString());

    // Both targets start null, so deserialization must build the instances itself.
    RateStatic rate = null;
    RateRange back = null;
    s.TryDeserialize(staticData, ref rate).AssertSuccess();
    s.TryDeserialize(rangeData, ref back).AssertSuccess();
    Assert.Equal((5u, 2u), (rate.frequency, rate.repeatLimit));
    // These compare the arrays element by element against the original range.
    Assert.Equal(range.frequency, back.frequency);
    Assert.Equal(range.repeatLimit, back.repeatLimit);
  }

  [Fact]
  public void RateRangeCreatePairsEachIndexAndCloneSharesTheArrays() {
    // Two pairs with different values show that entry i of each array comes from pair i and from
    // no other.
    var range = RateRange.Create(new[] {
      new FreqRepeatLimitPair { low = 0, high = 50, frequency = 2, repeatLimit = 3 },
      new FreqRepeatLimitPair { low = 50, high = 100, frequency = 8, repeatLimit = 1 }
    });
    Assert.Equal(new[] { (0u, 50u, 2u), (50u, 100u, 8u) }, range.frequency.Select(f => (f.low, f.high, f.frequency)));
    Assert.Equal(new[] { (0u, 50u, 3u), (50u, 100u, 1u) }, range.repeatLimit.Select(r => (r.low, r.high, r.repeatLimit)));

    // The clone is a new object but holds the same two arrays, so editing an entry through either
    // one changes both.
    var clone = range.Clone();
    Assert.NotSame(range, clone);
    Assert.Same(range.frequency, clone.frequency);
    Assert.Same(range.repeatLimit, clone.repeatLimit);
  }

  // FullSerializer direct converters

  static T RoundTrip<T>(fsSerializer s, T value) {
    // The value is written and then read back into default(T), and each step must succeed. For
    // class types this means the converter creates the instance.
    s.TrySerialize(value, out fsData data).AssertSuccess();
    T back = default;
    s.TryDeserialize(data, ref back).AssertSuccess();
    return back;
  }

  [Fact]
  public void DirectConvertersReadBackWhatTheyWrite() {
    var s = new fsSerializer();
    // Only postWrapMode is set. preWrapMode keeps the curve's default, ClampForever, and the round
    // trip must keep it as well.
    var curve = RoundTrip(s, new AnimationCurve(new Keyframe(0, 1), new Keyframe(2, 3, 0.5f, -0.5f)) { postWrapMode = WrapMode.Loop });
    Assert.Equal(new[] { new Keyframe(0, 1), new Keyframe(2, 3, 0.5f, -0.5f) }, curve.keys);
    Assert.Equal((WrapMode.ClampForever, WrapMode.Loop), (curve.preWrapMode, curve.postWrapMode));
    var bounds = new Bounds(new Vector3(1, 2, 3), new Vector3(4, 5, 6));
    Assert.Equal(bounds, RoundTrip(s, bounds));
    // The background texture has to serialize without failing. Only textColor is checked after
    // reading back.
    var style = RoundTrip(s, new GUIStyleState { background = new Texture2D(2, 2), textColor = Color.red });
    Assert.Equal(Color.red, style.textColor);
  }

  [Fact]
  public void ConverterFailsOnAMissingMemberAndStillReadsTheRest() {
    var s = new fsSerializer();
    s.TrySerialize(new Bounds(new Vector3(1, 2, 3), Vector3.one), out fsData data).AssertSuccess();
    // With "size" removed, the converter has to report the gap and still read the members that
    // remain.
    data.AsDictionary.Remove("size");
    Bounds back = default;
    var result = s.TryDeserialize(data, ref back);
    Assert.True(result.Failed);
    Assert.Contains("\"size\"", result.FormattedMessages);
    // center was read even though the result failed, so a failure does not stop the rest of the
    // object from being read.
    Assert.Equal(new Vector3(1, 2, 3), back.center);
  }

  // Trail and effect scripts, in the host's Demo scene

  static void LoadDemo() {
    // The scene must be registered before LoadScene can find it by name. LoadScene finishes on the
    // following frame, so one frame runs before any Find.
    Scenes.Register();
    SceneManager.LoadScene("Demo");
    PlayerLoop.RunFrame();
  }

  /// <summary>
  /// Returns null when no active object of the type exists, which is what the destroyed-shot check
  /// relies on.
  /// </summary>
  static T Find<T>() where T : Object => Object.FindObjectOfType<T>();

  /// <summary>
  /// The key goes down and up, and then exactly one frame runs for the scripts to react to the tap.
  /// </summary>
  static void Tap(KeyCode key) {
    InputState.SetKey(key, true);
    InputState.SetKey(key, false);
    PlayerLoop.RunFrame();
  }

  [Fact]
  public void TankDrivesForwardAndScrollsItsTrailEachFixedStep() {
    LoadDemo();
    // Together with LoadDemo's frame this makes 60 frames at 1/60 s. That is 50 fixed steps of
    // 0.02 s, and each one adds Speed to z and TrailSpeed to the offset.
    PlayerLoop.RunFrames(59); // one second: 50 fixed steps
    var tank = Find<TankAlwaysForward>();
    Assert.Equal(50 * tank.Speed, tank.transform.position.z, 3);
    Assert.Equal(50 * tank.TrailSpeed, tank.TrailMaterial.mainTextureOffset.x, 3);
  }

  [Fact]
  public void AAndDShiftTheTankAndItsTrails() {
    LoadDemo();
    PlayerLoop.RunFrames(30);
    var tank = Find<TankTranslator>();
    var trails = tank.GetComponentsInChildren<TrailRenderer_Base>();
    // More than three points ensures the shift check below covers trail history and not just the
    // head.
    Assert.All(trails, t => Assert.True(t.Points.Count() > 3));
    Tap(KeyCode.A);
    // Unrotated, A moves the tank +1 on x, and every trail point moves with it, so each point
    // stays on its trail's x.
    Assert.Equal(1f, tank.transform.position.x, 4);
    Assert.All(trails, t => Assert.All(t.Points, p => Assert.Equal(t.transform.position.x, p.x, 4)));
    Tap(KeyCode.D);
    Assert.Equal(0f, tank.transform.position.x, 4);
    Assert.All(trails, t => Assert.All(t.Points, p => Assert.Equal(t.transform.position.x, p.x, 4)));
    tank.transform.rotation = Quaternion.Euler(0, 180, 0); // turned round, A shifts it to its own right, west, as its trails
    Tap(KeyCode.A);
    // Starting from x = 0 with the tank turned 180°, the same key moves it to -1, because the
    // shift is applied in the tank's own axes.
    Assert.Equal(-1f, tank.transform.position.x, 4);
  }

  [Fact]
  public void SpaceFiresAProjectileThatFliesUntilItsLifetimeEnds() {
    LoadDemo();
    Tap(KeyCode.Space);
    var shot = Find<TankProjectile>();
    float z = shot.transform.position.z;
    // 30 frames is 0.5 s, so the shot moves Speed × 0.5 along z. No second shot appears.
    PlayerLoop.RunFrames(30);
    Assert.Single(Object.FindObjectsOfType<TankProjectile>());
    Assert.Equal(z + shot.Speed * 0.5f, shot.transform.position.z, 3);
    PlayerLoop.RunFrames(35);
    // After 65 frames, about 1.08 s, the shot is gone. Unity's == returns true for a destroyed
    // object.
    Assert.True(shot == null);
  }

  [Fact]
  public void AlwaysForwardStepsAndTurnsEachFrame() {
    LoadDemo();
    var mover = Find<AlwaysForward>();
    Vector3 at = mover.transform.position, heading = mover.transform.forward;
    PlayerLoop.RunFrame();
    // The step is Speed per frame and is not scaled by time, and the heading turns by yRotation
    // degrees in the same frame.
    Assert.Equal(at + heading * mover.Speed, mover.transform.position);
    Assert.Equal(mover.yRotation, Vector3.Angle(heading, mover.transform.forward), 3);
  }

  [Fact]
  public void MouseFollowerFollowsAndEmitsOnlyWhileTheButtonIsHeld() {
    LoadDemo();
    var follower = Find<MouseFollower>();
    InputState.MoveMouse(new Vector2(1500, 300));
    InputState.SetMouseButton(0, true);
    PlayerLoop.RunFrame();
    Vector3 screen = Camera.main.WorldToScreenPoint(follower.transform.position);
    // Screen coordinates are rounded because the follower's world position only maps back onto the
    // pixel approximately.
    Assert.Equal((1500f, 300f), (Mathf.Round(screen.x), Mathf.Round(screen.y)));
    Assert.True(follower.Trails[0].Emit);

    Vector3 at = follower.transform.position;
    InputState.SetMouseButton(0, false);
    InputState.MoveMouse(new Vector2(100, 100));
    PlayerLoop.RunFrame();
    // With the button up, the follower ignores the new mouse position and stops emitting.
    Assert.Equal(at, follower.transform.position);
    Assert.False(follower.Trails[0].Emit);
  }

  [Fact]
  public void ConstForcePushesTheSmokeAlongTheCurrentHeading() {
    LoadDemo();
    PlayerLoop.RunFrames(20);
    var force = Find<ConstForce>();
    // After 20 frames the plume's force must still match forward × speed, so it follows the
    // current heading.
    Assert.True((force.transform.forward * force.speed - force.GetComponent<SmokePlume>().ConstantForce).magnitude < 1e-5f);
  }

  [Fact]
  public void PitchShifterPicksAPitchInItsRange() {
    LoadDemo();
    var shifter = Find<PitchShifter>();
    // The bounds are inclusive on both ends.
    Assert.InRange(shifter.src.pitch, shifter.pitchRange.Min, shifter.pitchRange.Max);
  }

  [Fact]
  public void ExplosionPlaysOneOfItsClipsAndPushesTheBodiesInReach() {
    LoadDemo();
    PlayerLoop.RunFrame(); // the first fixed step
    var blast = Find<Explosion>();
    Vector3 at = blast.transform.position;
    // Exactly one source named "One shot audio" must exist, and its clip must be one of the
    // blast's Sounds.
    Assert.Contains(Object.FindObjectsOfType<AudioSource>().Single(a => a.name == "One shot audio").clip, blast.Sounds);
    var bodies = Object.FindObjectsOfType<Rigidbody>();
    var pushed = bodies.Where(b => b.velocity != Vector3.zero).ToArray();
    Assert.Equal(2, pushed.Length);
    // The pushed bodies are exactly those within Radius, inclusive, listed in the order
    // FindObjectsOfType returns them.
    Assert.Equal(bodies.Where(b => Vector3.Distance(b.position, at) <= blast.Radius), pushed);
    // Every push points away from the blast centre and also upward.
    Assert.All(pushed, b => Assert.True(Vector3.Dot(b.velocity, b.position - at) > 0 && b.velocity.y > 0));
  }

  [Fact]
  public void ScrollingUVsMovesTheTextureOffsetAtItsRate() {
    LoadDemo();
    PlayerLoop.RunFrames(30);
    var scroller = Find<ScrollingUVs>();
    Vector2 offset = scroller.GetComponent<Renderer>().materials[0].GetTextureOffset("_MainTex");
    // The offset equals rate × Time.time, so it is derived from total time rather than summed
    // frame by frame.
    Assert.Equal(scroller.uvAnimationRate * Time.time, offset);
  }

  [Fact]
  public void AnimatedTextureShowsTheCellOfTheCurrentTime() {
    LoadDemo();
    PlayerLoop.RunFrames(32); // 0.55 s at 10 cells a second: cell 5, column 1 of row 1
    var m = Find<AnimatedTextureExtendedUV>().GetComponent<Renderer>().material;
    // A 0.25 scale gives a 4 × 4 grid. Cell 5 is column 1, row 1, so x = 1 × 0.25 and y = 1 − 0.25
    // × (1 + 1) = 0.5.
    Assert.Equal(new Vector2(0.25f, 0.5f), m.mainTextureOffset);
    Assert.Equal(new Vector2(0.25f, 0.25f), m.mainTextureScale);
  }

  [Fact]
  public void DelayedAnimatorStartsItsAnimatorOnceBothDelaysRunOut() {
    LoadDemo();
    var delayed = Find<DelayedAnimator>();
    PlayerLoop.RunFrames(50);
    // After 50 frames the delays have not run out, so the animator is still off and has not
    // advanced.
    Assert.False(delayed.target.enabled);
    Assert.Equal(0f, delayed.target.GetCurrentAnimatorStateInfo(0).normalizedTime);
    PlayerLoop.RunFrames(20);
    Assert.True(delayed.target.enabled);
    // Once it has started the animator, the script disables itself.
    Assert.False(delayed.enabled);
    Assert.True(delayed.target.GetCurrentAnimatorStateInfo(0).normalizedTime > 0);
  }

  [Fact]
  public void AnimatorTesterSetsAndResetsTheTrigger() {
    LoadDemo();
    var animator = Find<AnimatorTester>().animator;
    UIInteraction.Click(GameObject.Find("Wave"));
    PlayerLoop.RunFrame();
    Assert.True(animator.GetCurrentAnimatorStateInfo(0).IsName("Wave"));
    PlayerLoop.RunFrames(40);
    UIInteraction.Click(GameObject.Find("Wave"));
    // Both clicks land before the same frame, so Reset clears the fresh trigger and the animator
    // returns to Idle.
    UIInteraction.Click(GameObject.Find("Reset"));
    PlayerLoop.RunFrame();
    Assert.True(animator.GetCurrentAnimatorStateInfo(0).IsName("Idle"));
  }

  // UI line renderer

  [Fact]
  public void LineRendererBuildsCappedQuadsFromItsPoints() {
    // The mesh is read back from the CanvasRenderer, and the RectTransform supplies the size and
    // pivot.
    var go = new GameObject("line", typeof(RectTransform));
    go.AddComponent<CanvasRenderer>();
    var line = go.AddComponent<UILineRenderer2>();
    ((RectTransform)go.transform).sizeDelta = new Vector2(200, 50);
    line.Points = new[] { new Vector2(0, 0), new Vector2(100, 0) };
    line.CapSize = 10f;
    line.LineThickness = 2f;
    line.SetVerticesDirty();
    // Forcing the canvas update rebuilds the mesh at once, without stepping a frame.
    Canvas.ForceUpdateCanvases();

    var mesh = go.GetComponent<CanvasRenderer>().mesh;
    // Start, start cap, end cap, end: three quads, two vertices a point.
    Assert.Equal(8, mesh.vertexCount);
    // Three quads, each made of two triangles of three indices, give 18 indices.
    Assert.Equal(18, mesh.triangles.Length);
    float offset = -100f; // the pivot (0.5) of a 200 wide rect
    // The caps sit CapSize (10) inside each end, so the x values are 0, 10, 90 and 100 before the
    // pivot shift.
    Assert.Equal(new[] { 0f, 0f, 10f, 10f, 90f, 90f, 100f, 100f }.Select(x => x + offset), mesh.vertices.Select(v => Mathf.Round(v.x)));
    // Points at y = 0 sit on the rect's bottom edge at −25, and a thickness of 2 puts the vertices
    // at ±1 around it.
    Assert.All(mesh.vertices, v => Assert.Equal(1f, Mathf.Abs(v.y + 25f), 3));
  }

  [Fact]
  public void LineRendererScalesPointsByTheRectWhenRelative() {
    var go = new GameObject("line", typeof(RectTransform));
    go.AddComponent<CanvasRenderer>();
    var line = go.AddComponent<UILineRenderer2>();
    ((RectTransform)go.transform).sizeDelta = new Vector2(200, 50);
    // When relative, points and cap size are multiplied by the rect size. 1 becomes 200 and 0.1
    // becomes 20, which gives −100, −80, 80 and 100 after the pivot shift.
    line.Points = new[] { new Vector2(0, 0), new Vector2(1, 0) };
    line.CapSize = 0.1f;
    line.relativeSize = true;
    line.SetVerticesDirty();
    Canvas.ForceUpdateCanvases();

    // Each x appears twice, on the top and bottom vertices, so Distinct leaves one value per
    // point.
    var xs = go.GetComponent<CanvasRenderer>().mesh.vertices.Select(v => Mathf.Round(v.x)).Distinct();
    Assert.Equal(new[] { -100f, -80f, 80f, 100f }, xs);
  }
}

// The "Demo" scene: the trail and effect scripts (src/TankAlwaysForward.cs and its neighbours, BriviLia/Explosion)
// and the first commit's components that no other scene places (FPSController, SpamOnStart, DeactivateInWebBuild,
// Inventory, Targeting, CharacterHair, SinusCurve, UITextureRenderer, UILineRenderer2) in a small scene built in
// code, with blank placeholder art. Hardly any of those scripts logs anything, so each gets a readout Text that the
// host's `screen` command prints. Keys: A/D shift the tank, Space fires (and the FPS weapon's Fire), W walks the
// FPS body; hold mouse 0 to drag the follower; click Wave or Reset for the AnimatorTester, and Spam, AddAmmo,
// UseAmmo, AddTarget, RemoveTarget, Portrait, QualityUp, QualityDown or LinePoint (at the mouse) for the others.
using System;
using System.Linq;
using BriviLia;
using MeltaRa.Effects.Trails;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class DemoScene {
  public static void Build() {
    var camera = new GameObject("Main Camera", typeof(Camera)) { tag = "MainCamera" };
    camera.transform.position = new Vector3(0, 20, 0);
    camera.transform.rotation = Quaternion.Euler(90, 0, 0); // looking down: screen x is world x, screen y world z

    // The tank drives forward, A/D shift it with its two trails, Space fires from the nozzle.
    var tank = new GameObject("Tank");
    var recoil = tank.AddComponent<Animation>();
    recoil.playAutomatically = false;
    recoil.clip = new AnimationClip { name = "Recoil", length = 0.25f };
    var forward = tank.AddComponent<TankAlwaysForward>();
    forward.TrailMaterial = Blank("Tank trail");
    forward.Speed = 0.02f;
    forward.TrailSpeed = 0.01f;
    var translator = tank.AddComponent<TankTranslator>();
    translator.TranslateDistance = 1;
    translator.TrailTranslationEnabled = true;
    var left = Child<TrailRenderer_Base>(tank, "Left trail", new Vector3(-0.5f, 0, -0.5f));
    var right = Child<TrailRenderer_Base>(tank, "Right trail", new Vector3(0.5f, 0, -0.5f));
    left.Lifetime = right.Lifetime = 3;
    var weapon = tank.AddComponent<TankWeaponController>();
    weapon.Nozzle = Child<Transform>(tank, "Nozzle", new Vector3(0, 0, 1));
    weapon.ProjectilePrefab = Assets.Prefab<TankProjectile>("Projectile", p => { p.Speed = 10; p.Lifetime = 1; });

    // Follows the mouse while button 0 is held; its trail emits only then.
    var follower = new GameObject("Follower").AddComponent<MouseFollower>();
    follower.Trails.Add(follower.gameObject.AddComponent<TrailRenderer_Base>());

    // Circles forever, trailing smoke that drifts along its heading.
    var orbiter = new GameObject("Orbiter");
    orbiter.transform.position = new Vector3(-6, 0, 0);
    var circling = orbiter.AddComponent<AlwaysForward>();
    circling.Speed = 0.05f;
    circling.yRotation = 2;
    var plume = orbiter.AddComponent<SmokePlume>();
    orbiter.AddComponent<ConstForce>().speed = 2;

    var engine = new GameObject("Engine sound");
    var source = engine.AddComponent<AudioSource>();
    source.clip = Clip("Engine", 1);
    source.loop = true;
    var shifter = engine.AddComponent<PitchShifter>();
    shifter.src = source;
    shifter.pitchRange.Min = 1.1f;
    shifter.pitchRange.Max = 1.4f;

    // Two crates in reach of the explosion, one out of it.
    var crates = new[] { new Vector3(7, 0, 5), new Vector3(5, 0, 8), new Vector3(15, 0, 5) }.Select((p, i) => {
      var crate = new GameObject("Crate " + (i + 1), typeof(BoxCollider));
      crate.transform.position = p;
      var body = crate.AddComponent<Rigidbody>();
      body.useGravity = false;
      return body;
    }).ToArray();
    var explosion = new GameObject("Explosion");
    explosion.transform.position = new Vector3(5, 0, 5);
    var blast = explosion.AddComponent<Explosion>();
    blast.Force = 500;
    blast.Radius = 4;
    blast.Sounds = new[] { Clip("Boom 1", 2), Clip("Boom 2", 2), Clip("Boom 3", 2) };

    var scroller = Shown("Lava").AddComponent<ScrollingUVs>();
    scroller.uvAnimationRate = new Vector2(0.5f, 0.25f);
    var sheet = Shown("Sprite sheet").AddComponent<AnimatedTextureExtendedUV>();
    sheet.colCount = sheet.rowCount = 4;
    sheet.totalCells = 16;

    // The door's Animator waits for DelayedAnimator; the waver's Animator takes the tester's trigger.
    var door = new GameObject("Door").AddComponent<Animator>();
    door.runtimeAnimatorController = Controller(c => c.AddState("Opening", 1));
    door.enabled = false;
    var delayed = door.gameObject.AddComponent<DelayedAnimator>();
    delayed.frameDelay = 10;
    delayed.timeDelay = 1;
    delayed.target = door;
    var waver = new GameObject("Waver").AddComponent<Animator>();
    waver.runtimeAnimatorController = Controller(c => {
      c.AddState("Idle", 1);
      c.AddState("Wave", 0.5f);
      c.AddTransition("Idle", "Wave", "Wave");
      c.AddTransition("Wave", null, "Idle");
    });
    var tester = waver.gameObject.AddComponent<AnimatorTester>();
    tester.animator = waver;
    tester.triggerName = "Wave";

    // W walks the FPS body and sets its camera's Running, Space sets its weapon's Fire.
    var fps = new GameObject("FPS").AddComponent<FPSController>();
    fps.moveSpeed = 1;
    fps.CamAnimator = Child<Animator>(fps.gameObject, "FPS camera", Vector3.up);
    fps.CamAnimator.runtimeAnimatorController = Controller(c => c.AddParameter("Running", AnimatorControllerParameterType.Bool));
    fps.WeaponAnimator = Child<Animator>(fps.gameObject, "FPS weapon", Vector3.forward);
    fps.WeaponAnimator.runtimeAnimatorController = Controller(c => c.AddParameter("Fire", AnimatorControllerParameterType.Bool));
    // Each Spammer logs its message on its first frame; the Spam button adds one.
    int spams = 0;
    UnityEngine.Events.UnityAction spam = () => new GameObject("Spammer").AddComponent<SpamOnStart>().message = "Spam " + ++spams;
    spam();
    var offWeb = new GameObject("Off the web player");
    offWeb.AddComponent<DeactivateInWebBuild>();
    var inventory = new GameObject("Inventory").AddComponent<Inventory>();
    var targeting = new GameObject("Targeting").AddComponent<Targeting>();
    var target = new GameObject("Target").AddComponent<Target>();
    var hair = new GameObject("Hair").AddComponent<CharacterHair>();
    hair.sprites = new[] { Content.BlankSprite("Hair 1"), Content.BlankSprite("Hair 2") };
    var portraits = hair.sprites.Append(Content.BlankSprite("Bald")).ToArray();
    // The wave runs along world x, one crest every 4 units; the readout samples it under the mouse.
    var wave = new SinusCurve(new Vector2(1, 0), 1, 0.25f, 0, 0, 1);
    // A second camera renders into a texture that a plane shows to a third (the UI's); below the default quality
    // both cameras are off.
    var uiTexture = new GameObject("UI texture").AddComponent<UITextureRenderer>();
    uiTexture.renderCamera = new GameObject("UI render camera").AddComponent<Camera>();
    uiTexture.sampleCamera = new GameObject("UI sample camera").AddComponent<Camera>();
    uiTexture.sampleRenderer = Shown("UI sample").GetComponent<Renderer>();

    var canvas = new GameObject("Canvas", typeof(RectTransform), typeof(Canvas));
    new GameObject("EventSystem", typeof(EventSystem));
    UI<Button>(canvas, "Wave").onClick.AddListener(tester.SetTrigger);
    UI<Button>(canvas, "Reset").onClick.AddListener(tester.ResetTrigger);
    UI<Button>(canvas, "Spam").onClick.AddListener(spam);
    int ammoMoved = 0;
    UI<Button>(canvas, "AddAmmo").onClick.AddListener(() => ammoMoved = inventory.AddAmmo(AmmoType.Bullet, 100));
    UI<Button>(canvas, "UseAmmo").onClick.AddListener(() => ammoMoved = inventory.UseAmmo(AmmoType.Bullet, 30));
    UI<Button>(canvas, "AddTarget").onClick.AddListener(() => targeting.AddTarget(target));
    UI<Button>(canvas, "RemoveTarget").onClick.AddListener(() => targeting.RemoveTarget(target));
    UI<Button>(canvas, "QualityUp").onClick.AddListener(() => QualitySettings.IncreaseLevel());
    UI<Button>(canvas, "QualityDown").onClick.AddListener(() => QualitySettings.DecreaseLevel());
    // The portrait is a button: each click shows the next sprite.
    var portrait = UI<Image>(canvas, "Portrait");
    portrait.sprite = portraits[0];
    portrait.gameObject.AddComponent<Button>().onClick.AddListener(() => portrait.sprite = portraits[(Array.IndexOf(portraits, portrait.sprite) + 1) % portraits.Length]);
    // A UI line through two points; LinePoint adds the mouse position as its next point.
    var line = UI<UILineRenderer2>(canvas, "Line");
    line.Points = new[] { new Vector2(100, 100), new Vector2(500, 100) };
    UI<Button>(canvas, "LinePoint").onClick.AddListener(() => {
      line.Points = line.Points.Append((Vector2)Input.mousePosition).ToArray();
      line.SetVerticesDirty();
    });
    Func<TrailRenderer_Base, string> xs = t => t.Points.Any() ? F(t.Points.Min(p => p.x)) + ".." + F(t.Points.Max(p => p.x)) : "-";
    Readout(canvas, "Tank", () => $"at {tank.transform.position}, trail texture offset {F(forward.TrailMaterial.mainTextureOffset.x)}, trail points x {xs(left)} and {xs(right)}");
    Readout(canvas, "Projectiles", () => string.Join(" ", UnityEngine.Object.FindObjectsOfType<TankProjectile>().Select(p => p.transform.position.ToString()).DefaultIfEmpty("none")));
    Readout(canvas, "Follower", () => $"at {follower.transform.position} (screen {Camera.main.WorldToScreenPoint(follower.transform.position)}), trail {(follower.Trails[0].Emit ? "emitting" : "off")}, {follower.Trails[0].Points.Count()} points");
    Readout(canvas, "Orbiter", () => $"at {orbiter.transform.position} heading {orbiter.transform.forward}, smoke force {plume.ConstantForce}");
    Readout(canvas, "Engine sound", () => "pitch " + F(source.pitch));
    string boom = "";
    Readout(canvas, "Explosion", () => {
      boom = UnityEngine.Object.FindObjectsOfType<AudioSource>().FirstOrDefault(a => a.name == "One shot audio")?.clip.name ?? boom;
      return $"played {boom}, crate velocities {string.Join(" ", crates.Select(c => c.velocity.ToString()))}";
    });
    Readout(canvas, "Lava", () => "texture offset " + F(scroller.GetComponent<Renderer>().materials[0].mainTextureOffset));
    Readout(canvas, "Sprite sheet", () => {
      var m = sheet.GetComponent<Renderer>().material;
      return $"cell offset {F(m.mainTextureOffset)}, scale {F(m.mainTextureScale)}";
    });
    Readout(canvas, "Door", () => $"animator {(door.enabled ? "on" : "off")} at {F(door.GetCurrentAnimatorStateInfo(0).normalizedTime)} of Opening, delay {(delayed.enabled ? "counting" : "done")}: {delayed.frameDelay} frames, {F(delayed.timeDelay)} s left");
    Readout(canvas, "Waver", () => $"state {(waver.GetCurrentAnimatorStateInfo(0).IsName("Wave") ? "Wave" : "Idle")}, trigger {(waver.GetBool("Wave") ? "set" : "clear")}");
    Readout(canvas, "FPS", () => $"at {fps.transform.position}, camera Running {fps.CamAnimator.GetBool("Running")}, weapon Fire {fps.WeaponAnimator.GetBool("Fire")}");
    Readout(canvas, "Spam", () => "logged " + string.Join(", ", UnityEngine.Object.FindObjectsOfType<SpamOnStart>().Select(s => s.message)));
    Readout(canvas, "Off the web player", () => $"{(offWeb.activeSelf ? "active" : "inactive")}, web player {Application.isWebPlayer}");
    Readout(canvas, "Inventory", () => string.Join(", ", inventory.GetAmmoContainers().Select(c => c.Key + " " + c.Value.Get())) + $" (max {inventory.maxAmmo}), the last call moved {ammoMoved}");
    Readout(canvas, "Targeting", () => "targets: " + string.Join(" ", targeting.GetTargets().Cast<Target>().Select(t => t.name).DefaultIfEmpty("none")));
    Readout(canvas, "Hair", () => $"portrait {portrait.sprite.name} is {(hair.MatchesPortraitSprite(portrait.sprite) ? "one of its own" : "not its own")}");
    Readout(canvas, "Sinus curve", () => {
      Vector3 at = Camera.main.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, 20));
      var p = new Vector2(at.x, at.z);
      return $"at the mouse {F(p)}: value {F(wave.SampleValue(p, Time.time))}, normal {wave.SampleNormal(p, Time.time)}";
    });
    Readout(canvas, "UI texture", () => {
      var t = uiTexture.renderCamera.targetTexture;
      return $"quality {QualitySettings.names[QualitySettings.GetQualityLevel()]}: cameras {(uiTexture.renderCamera.gameObject.activeSelf ? "on" : "off")}, rendering into {t.width} x {t.height}, shown by the sample: {uiTexture.sampleRenderer.material.mainTexture == t}";
    });
    Readout(canvas, "Line", () => {
      Canvas.ForceUpdateCanvases(); // the mesh as this frame leaves it (Unity rebuilds it before drawing)
      var v = line.GetComponent<CanvasRenderer>().mesh.vertices;
      return $"through {string.Join(" ", line.Points.Select(F))}: {v.Length} vertices, x {F(v.Min(p => p.x))}..{F(v.Max(p => p.x))}, y {F(v.Min(p => p.y))}..{F(v.Max(p => p.y))}";
    });
  }

  static string F(float f) => f.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture);
  static string F(Vector2 v) => "(" + F(v.x) + ", " + F(v.y) + ")";

  static T Child<T>(GameObject parent, string name, Vector3 at) where T : Component {
    var go = new GameObject(name);
    go.transform.SetParent(parent.transform, false);
    go.transform.localPosition = at;
    return go.AddComponent<T>();
  }

  static Material Blank(string name) => new Material(Shader.Find("Unlit/Texture")) { name = name };

  static AudioClip Clip(string name, float seconds) => AudioClip.Create(name, (int)(seconds * 44100), 1, 44100, false);

  static RuntimeAnimatorController Controller(Action<RuntimeAnimatorController> build) {
    var c = new RuntimeAnimatorController();
    build(c);
    return c;
  }

  // A renderer with a blank material of its own.
  static GameObject Shown(string name) {
    var go = new GameObject(name);
    go.AddComponent<MeshRenderer>().sharedMaterial = Blank(name);
    return go;
  }

  static T UI<T>(GameObject canvas, string name) where T : Component {
    var go = new GameObject(name, typeof(RectTransform));
    go.transform.SetParent(canvas.transform, false);
    return go.AddComponent<T>();
  }

  static void Readout(GameObject canvas, string name, Func<string> read) {
    UI<Text>(canvas, name + " readout").gameObject.AddComponent<DemoReadout>().read = read;
  }
}

/// <summary>Demo only: shows what one of the scripts did in a Text, refreshed at the end of each frame.</summary>
public class DemoReadout : MonoBehaviour {
  [NonSerialized] public Func<string> read;

  void LateUpdate() { GetComponent<Text>().text = read(); }
}

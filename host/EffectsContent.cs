// Content of [death-fx]: what an area needs for its effects (the pools, the decal manager and a ground surface the
// decals land on), the blood splats, decals and sounds of hits and deaths, the corpse of a user fallen in an earlier
// run (a ragdoll that is shot into gib parts), the pods (the one a run arrives in, and the crashed ones that come back,
// rusting with age), the walls that fade when a user stands behind them and the laser sight.
using System.Linq;
using UnityEngine;

public static partial class Content {
  /// <summary>The area's effects: the object pools (the menu's go with its scene), a blank ground surface the decals
  /// land on, and the decal manager over the Default layer.</summary>
  public static DecalManager AreaEffects(GameObject root) {
    Child<ObjectPoolController>(root, "Object Pools");
    var ground = Child<MeshFilter>(root, "Ground Surface");
    float h = AreaScenes.Size * AreaScenes.Cell / 2;
    ground.sharedMesh = new Mesh { vertices = new[] { new Vector3(-h, 0, -h), new Vector3(-h, 0, h), new Vector3(h, 0, h), new Vector3(h, 0, -h) }, triangles = new[] { 0, 1, 2, 0, 2, 3 } };
    ground.gameObject.AddComponent<MeshRenderer>().sharedMaterial = BlankMaterial("Ground");
    var decals = Child<DecalManager>(root, "Decals");
    decals.affectedLayers = 1;
    return decals;
  }

  /// <summary>A short burst of particles, pooled.</summary>
  public static Effect Splat(string name) => Once("Splat " + name, () => Assets.Prefab<Effect>(name, e => {
    var particles = Child<ParticleSystem>(e.gameObject, "Particles");
    particles.duration = 0.2f;
    particles.startLifetime = 0.5f;
  }));

  static EffectPool Splats(GameObject root, string name = "Blood Splat") => new EffectPool { prototype = Splat(name), root = root.transform };

  /// <summary>A decal projected along its forward through a box of the given size; it fades away after a minute.</summary>
  public static Decal DecalPrefab(string name, float size) => Once("Decal " + name, () => Assets.Prefab<Decal>(name, d => {
    d.gameObject.AddComponent<MeshFilter>();
    d.gameObject.AddComponent<MeshRenderer>().sharedMaterial = BlankMaterial(name);
    d.transform.localScale = new Vector3(size, size, 3);
    d.gameObject.AddComponent<DestroyAfterTime>().lifetime = 60;
  }));

  public static Decal Blood => DecalPrefab("Blood Decal", 1.5f);

  static AudioEmitter Sound(string name) => Once("Sound " + name, () => Assets.Prefab<AudioEmitter>(name, e => {
    e.prototype = MenuScene.OneshotPrefab;
    e.clips = new[] { Clip(name, 0.5f) };
  }));

  /// <summary>A body's blood: a spray, splats and a grunt on each hit, a gush on a heavy one, and on death (MutantBody.Kill) a pool of
  /// blood on the ground, splats and a thud.</summary>
  public static void BodyEffects(CharacterBody body) {
    body.damageEffect = Child<DamageEffect>(body.gameObject, "Damage Effect", Vector3.up);
    (body.damageEffect.splats, body.damageEffect.decal) = (Splats(body.damageEffect.gameObject), Blood);
    body.damageEffect.sound = MenuScene.Emitter(body.damageEffect.gameObject, "Flesh Hit", 2);
    // A hit of 20 or more at once also gushes (the ordered effects stop at the first that fires).
    var gush = Child<ThresholdDamageEffect>(body.gameObject, "Heavy Hit Effect", Vector3.up);
    (gush.damageEffectThreshold, gush.storeDamageAmount, gush.splats) = (20, false, Splats(gush.gameObject, "Gore Gush"));
    (body.orderedDamageEffects, gush.sound) = (new DamageEffect[] { gush }, MenuScene.Emitter(gush.gameObject, "Heavy Hit", 1));
    var death = Child<DeathEffect>(body.gameObject, "Death Effect", Vector3.up);
    (death.splats, death.decal, death.decalSource) = (Splats(death.gameObject), Blood, body.transform);
    death.sound = MenuScene.Emitter(death.gameObject, "Body Fall", 1);
  }

  /// <summary>A user fallen in an earlier run: lying as a ragdoll of three bones (on the Prop layer, so shots of
  /// either side hit it) with the name over it, searched through its pickup, and shot into three gib parts.</summary>
  public static CorpseBody Corpse => Once("Corpse", () => Assets.Prefab<CorpseBody>("Corpse", c => {
    var go = c.gameObject;
    c.defaultSkin = Child<SkinnedMeshRenderer>(go, "Skin");
    c.defaultSkin.sharedMaterial = BlankMaterial("Corpse Skin");
    var nameCanvas = Child<Canvas>(go, "Name", Vector3.up * 2);
    c.nameText = Ui.Text(nameCanvas.gameObject, "Name Text");
    c.ragdoll = go.AddComponent<CharacterRagdoll>();
    c.gibManager = go.AddComponent<GibManager>();
    c.gibManager.ragdoll = c.ragdoll;
    var bones = new[] { ("Torso", Vector3.zero), ("Head", Vector3.forward * 0.7f), ("Legs", Vector3.back * 0.8f) }.Select(b => {
      var bone = Child<Rigidbody>(go, b.Item1, b.Item2 + Vector3.up * 0.3f);
      bone.mass = 4;
      bone.gameObject.layer = PropLayer;
      bone.gameObject.AddComponent<SphereCollider>().radius = 0.3f;
      bone.gameObject.AddComponent<GroundContact>();
      c.ragdoll.bodies.Add(bone);
      return bone;
    }).ToArray();
    c.ragdoll.spine = bones[0].transform;
    c.ragdoll.colliders = bones.Select(b => (Collider)b.GetComponent<SphereCollider>()).ToArray();
    c.gibManager.gibParts = bones.Select(b => Gib(b.gameObject, b.name + " Gib")).ToArray();
    c.gibManager.destroyOnGib = new[] { nameCanvas.gameObject };
    c.gibManager.damageEffect = Child<DamageEffect>(bones[0].gameObject, "Damage Effect");
    (c.gibManager.damageEffect.splats, c.gibManager.damageEffect.decal) = (Splats(c.gibManager.damageEffect.gameObject), Blood);
    c.gibManager.damageEffect.sound = MenuScene.Emitter(c.gibManager.damageEffect.gameObject, "Corpse Hit", 2);
    (c.gibManager.gibSpawnedSplats, c.gibManager.gibSpawnedDecal) = (Splats(bones[0].gameObject, "Gore Burst"), DecalPrefab("Gore Decal", 3));
    AddCorpsePickup(c);
  }));

  /// <summary>A gib part under a ragdoll bone: its own body and health, blood when hit or hurt by a collision, gone
  /// when its health runs out, and rotting away (AnimatedDestruction at the end of its Rot state) after 20 seconds.</summary>
  static CharacterGibpart Gib(GameObject bone, string name) {
    var gib = Child<CharacterGibpart>(bone, name);
    var go = gib.gameObject;
    go.layer = PropLayer;
    gib.body = go.AddComponent<Rigidbody>();
    gib.body.mass = 2;
    go.AddComponent<SphereCollider>().radius = 0.2f;
    go.AddComponent<GroundContact>();
    gib.destructible = Durable(go, 20);
    gib.destructible.bodies.Add(gib.body);
    gib.target = go.AddComponent<Target>();
    gib.target.destructible = gib.destructible;
    (gib.gibDamagedSplats, gib.gibDamagedDecal, gib.gibDeathSplats, gib.gibDeathDecal) = (Splats(go), Blood, Splats(go, "Gore Burst"), Blood);
    (gib.damagedSound, gib.deathSound) = (MenuScene.Emitter(go, "Gib Hit", 1), MenuScene.Emitter(go, "Gib Burst", 1));
    gib.collisionSoundPrefab = Sound("Gib Thud");
    var rot = new RuntimeAnimatorController();
    rot.AddState("Rot", 20, (20, "Destroy"));
    go.AddComponent<Animator>().runtimeAnimatorController = rot;
    go.AddComponent<AnimatedDestruction>();
    return gib;
  }

  /// <summary>The pod a run arrives in: the first area's start piece, the landing pad with the pod crashed beside it
  /// (CrashPod logs where).</summary>
  public static Transform CrashSite => Once("Crash site", () => Assets.Prefab("Crash site", go => {
    go.AddComponent<ElevatedArea>().innerRadius = 4;
    go.AddComponent<BoxCollider>().size = new Vector3(4, 0.2f, 4);
    var pod = Child<CrashPod>(go, "Crash Pod", new Vector3(-4, 0, 1));
    pod.gameObject.AddComponent<MeshFilter>();
    pod.gameObject.AddComponent<MeshRenderer>().sharedMaterial = PodPaint;
  }).transform);

  static Material PodPaint => Once("Pod Paint", () => BlankMaterial("Pod Paint"));

  /// <summary>A pod crashed in an earlier run, shot apart through three damage models; older ones are rusty.</summary>
  public static DestructiblePod CrashedPod => Once("Pod", () => Pod("Crashed Pod", false));

  public static DestructiblePod OldPod => Once("Old Pod", () => Pod("Old Pod", true));

  static DestructiblePod Pod(string name, bool rusty) => Assets.Prefab<DestructiblePod>(name, pod => {
    var go = pod.gameObject;
    go.layer = PropLayer;
    var box = go.AddComponent<BoxCollider>();
    (box.size, box.center) = (new Vector3(2, 2, 3), Vector3.up);
    pod.destructible = Durable(go, 60);
    go.AddComponent<Target>().destructible = pod.destructible;
    pod.model = go.AddComponent<DestructibleModel>();
    pod.model.models = new[] { "Intact", "Dented", "Wrecked" }.Select(m => {
      var model = Child<MeshFilter>(go, m + " Model").gameObject;
      model.AddComponent<MeshRenderer>().sharedMaterial = PodPaint;
      return model;
    }).ToArray();
    (pod.dyingEffects, pod.dyingDecal) = (Splats(go, "Pod Explosion"), DecalPrefab("Scorch Decal", 4));
    pod.dyingSound = MenuScene.Emitter(go, "Pod Burst", 1);
    if (rusty) go.AddComponent<MaterialReplacer>().swapSetup = Once("Rust", () => Assets.Prefab<MaterialSwapSetup>("Rust", s =>
      s.swaps = new[] { new MaterialSwapSetup.MaterialSwap { current = PodPaint, replacement = BlankMaterial("Rust") } }));
  });

  /// <summary>A corner wall that fades (its opaque model swapped for a see-through one) while a user behind it, as
  /// the camera sees it, could see one of the eight spots around it.</summary>
  public static Transform FadingWall(string name) => Once("Fading " + name, () => Assets.Prefab(name, go => {
    var box = go.AddComponent<BoxCollider>();
    (box.size, box.center) = (new Vector3(2, 4, 2), Vector3.up * 2);
    Covers(box);
    var fader = go.AddComponent<ObstacleFader>();
    var trigger = Child<BoxCollider>(go, "Fade Trigger", Vector3.up);
    (trigger.size, trigger.isTrigger, trigger.gameObject.layer) = (new Vector3(8, 4, 8), true, 2);
    (fader.triggerBox, fader.occluders, fader.viewMask) = (trigger, new Collider[] { box }, 1);
    fader.viewReferences = Enumerable.Range(0, 8).Select(i =>
      Child(go, "View Reference", Quaternion.Euler(0, 45 * i, 0) * Vector3.forward * 2.2f + Vector3.up * 0.5f).transform).ToArray();
    fader.opaqueRoot = Child(go, "Opaque");
    fader.opaqueRoot.AddComponent<MeshFilter>();
    fader.opaqueRoot.AddComponent<MeshRenderer>().sharedMaterial = BlankMaterial(name);
    fader.fadingRoot = Child(go, "Fading");
    fader.fadingRoot.AddComponent<MeshFilter>();
    var faded = BlankMaterial(name + " Faded");
    faded.color = Color.white;
    fader.fadingRoot.AddComponent<MeshRenderer>().sharedMaterial = faded;
    fader.fadingRenderers.Add(fader.fadingRoot.GetComponent<MeshRenderer>());
  }).transform);

  /// <summary>A laser sight on a muzzle: a red line to what the muzzle points at, and a dot there.</summary>
  public static LineOfSight LaserSight(GameObject muzzle) {
    var sight = Child<LineOfSight>(muzzle, "Laser Sight");
    sight.source = muzzle.transform;
    sight.viewMask = Walls | UserHits | AiHits;
    sight.maxLineDistance = sight.maxDotDistance = 15;
    sight.line = sight.gameObject.AddComponent<LineRenderer>();
    sight.dot = Child<MeshFilter>(sight.gameObject, "Dot").transform;
    sight.dot.gameObject.AddComponent<MeshRenderer>().sharedMaterial = BlankMaterial("Laser Dot");
    return sight;
  }
}

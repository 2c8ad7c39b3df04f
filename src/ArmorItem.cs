/*
 * Armor that sits between its owner and incoming damage, backed by its own Destructible. While the
 * armor is intact, it registers a damage modifier on the equipment's destructible. The modifier
 * sends a share of each hit into the armor's health and takes off the owner whatever the armor
 * absorbed. Initialize picks one appearance, hides the pieces of the other appearances, puts the
 * chosen pieces on the dressform anchors and sets the body materials from durability. Expire plays
 * the break effects, hides the worn pieces except the cap and unhooks the modifier. Cleanup undoes
 * what Initialize hooked, and health value and max are saved as two floats.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

public class ArmorItem : Item {

  /// <summary>
  /// One visual variant. The alive materials run from intact at index 0 to most worn at the last
  /// index, as GetDamagedMaterial reads them. It also holds the material for the dead body and six
  /// optional pieces that go onto dressform anchors. The attachments are prefabs that Initialize
  /// instantiates.
  /// </summary>
  [System.Serializable]
  public class Appearance {
    public Material[] materialsAlive;
    public Material materialDead;

    public Transform attachmentLegLeft;
    public Transform attachmentLegRight;
    public Transform attachmentArmLeft;
    public Transform attachmentArmRight;
    public Transform attachmentHelm;
    public Transform attachmentCap;

    public PlayerAttachment[] attachments;
  }

  /// <summary>
  /// Fraction of each incoming hit that ReducePlayerDamage passes to the armor. At 0.1, a 50 damage
  /// hit asks the armor to take 5.
  /// </summary>
  [Range(0f, 1f)]
  public float effectiveness = 0.1f;

  public AudioEmitter expireSound;

  public Sprite icon;

  public string descriptionSpecial;

  /// <summary>
  /// Set by Expire, or by Initialize when durability is already zero. It stops Expire from running
  /// its effects twice.
  /// </summary>
  private bool expired = false;

  private Appearance primaryAppearance;
  public Appearance[] appearances;
  /// <summary>
  /// Chosen by Initialize, and reset to 0 there when it is past the end of appearances. The
  /// appearance property indexes with it, so appearances needs at least one element.
  /// </summary>
  private int appearanceIndex = 0;
  public Appearance appearance {
    get { return appearances[appearanceIndex]; }
  }

  public EffectPool[] expireEffects;

  public Effect expireLegLeft;
  public Effect expireLegRight;
  public Effect expireArmLeft;
  public Effect expireArmRight;
  public Effect expireHelm;
  public Effect expireCap;

  public Destructible destructible;

  /// <summary>
  /// One pool per body part. Awake fills in the prototypes and Initialize fills in the roots from
  /// dressform anchors, so Expire can fire them only after both have run.
  /// </summary>
  EffectPool expirePoolLegLeft = new EffectPool();
  EffectPool expirePoolLegRight = new EffectPool();
  EffectPool expirePoolArmLeft = new EffectPool();
  EffectPool expirePoolArmRight = new EffectPool();
  EffectPool expirePoolHelm = new EffectPool();
  EffectPool expirePoolCap = new EffectPool();

  public override string GetClassification() {
    return "Armor";
  }

  /// <summary>
  /// Durability shown is the destructible's health, rounded by Mathf.RoundToInt, which rounds
  /// halves to even: 12.5 shows as 12. A null entry goes in before the property.
  /// </summary>
  public override void BuildItemDescription(List<object> description) {
    float value = destructible.health.GetValue();
    int rounded = Mathf.RoundToInt(value);
    description.Add(null);
    description.Add(new ItemDescriptionProperty("Durability", rounded));
    TryAddDescriptionSpecial(description, descriptionSpecial);
  }

  public override Sprite GetIcon() {
    return icon;
  }

  /// <summary>
  /// Writes current health, then max health. ReadItemState reads them back in that same order. The
  /// writer is flushed but not disposed, which leaves the caller's stream open.
  /// </summary>
  public void WriteItemState(Stream stream) {
    BinaryWriter writer = new BinaryWriter(stream);
    writer.Write(destructible.health.value);
    writer.Write(destructible.health.max);
    writer.Flush();
  }

  public void ReadItemState(Stream stream) {
    BinaryReader reader = new BinaryReader(stream);
    destructible.health.value = reader.ReadSingle();
    destructible.health.max = reader.ReadSingle();
  }

  /// <summary>
  /// Only the prototypes are known here. The roots depend on the dressform and are set in
  /// Initialize.
  /// </summary>
  protected override void Awake() {
    base.Awake();

    expirePoolLegLeft.prototype = expireLegLeft;
    expirePoolLegRight.prototype = expireLegRight;
    expirePoolArmLeft.prototype = expireArmLeft;
    expirePoolArmRight.prototype = expireArmRight;
    expirePoolHelm.prototype = expireHelm;
    expirePoolCap.prototype = expireCap;
  }

  public void Initialize(Equipment equipment, int appearanceIndex) {
    base.Initialize(equipment);
    this.appearanceIndex = appearanceIndex;

    // An index past the end logs an error and falls back to 0. A negative index is not checked
    // here.
    if(appearanceIndex >= appearances.Length) {
      Debug.LogError("Armor does not have appearance: " + appearanceIndex, this);
      this.appearanceIndex = 0;
    }

    expirePoolLegLeft.root = equipment.dressform.anchorLegLeft;
    expirePoolLegRight.root = equipment.dressform.anchorLegRight;
    expirePoolArmLeft.root = equipment.dressform.anchorArmLeft;
    expirePoolArmRight.root = equipment.dressform.anchorArmRight;
    expirePoolHelm.root = equipment.dressform.anchorHelm;
    expirePoolCap.root = equipment.dressform.anchorCap;

    // Subscribed on every call to Initialize and removed in Cleanup.
    destructible.onDamaged += OnDamaged;

    // Pieces of every variant except the chosen one are moved back under the armor and hidden.
    // This way a re-initialize with another index shows only one variant.
    for(int i = 0; i < appearances.Length; i++) {
      if(i == appearanceIndex) continue;
      TryDetachAll(appearances[i]);
    }

    // Armor that is already broken starts expired. No damage modifier is registered, so it reduces
    // nothing, and only the cap is put on.
    if(GetDurabilityRatio() <= 0f) {
      expired = true;

      InitializeMaterials();
      TryDetach(appearance.attachmentArmLeft);
      TryDetach(appearance.attachmentArmRight);
      TryDetach(appearance.attachmentLegLeft);
      TryDetach(appearance.attachmentLegRight);
      TryDetach(appearance.attachmentHelm);

      TryAttach(appearance.attachmentCap, equipment.dressform.anchorCap);
    }
    else {
      expired = false;
      // This modifier is removed by both Expire and Cleanup.
      equipment.GetDestructible().AddDamageModifier(ReducePlayerDamage);

      InitializeMaterials();
      TryAttach(appearance.attachmentArmLeft, equipment.dressform.anchorArmLeft);
      TryAttach(appearance.attachmentArmRight, equipment.dressform.anchorArmRight);
      TryAttach(appearance.attachmentLegLeft, equipment.dressform.anchorLegLeft);
      TryAttach(appearance.attachmentLegRight, equipment.dressform.anchorLegRight);
      TryAttach(appearance.attachmentCap, equipment.dressform.anchorCap);
      TryAttach(appearance.attachmentHelm, equipment.dressform.anchorHelm);
    }

    // Attachment prefabs are instantiated whether or not the armor is expired. Null entries are
    // skipped in TryEquipAttachment.
    foreach(var attachment in appearance.attachments) {
      TryEquipAttachment(attachment);
    }
  }

  /// <summary>
  /// Handler for the armor destructible's onDamaged. The alive material is refreshed only when some
  /// damage was absorbed. The player body and the owner are told on every call, even when nothing
  /// was absorbed.
  /// </summary>
  private void OnDamaged(Destructible victim, DamageInfo info, float absorbed) {
    if(absorbed > 0f) {
      UpdateAliveMaterial();
    }

    PlayerBody body = equipment.GetOwner().GetPlayerBody();
    body.OnArmorDamageTaken(victim, info, absorbed);
    owner.OnArmorItemUpdated();
  }

  private void TryEquipAttachment(PlayerAttachment prefab) {
    if(prefab == null) return;

    PlayerAttachment attachment = Object.Instantiate(prefab);
    attachment.name = prefab.name;

    attachment.AttachTo(destructible, transform, equipment.dressform);
  }

  /// <summary>
  /// Maps wear onto the array, where wear is 1 minus the durability ratio. With 4 materials and a
  /// ratio of 0.4, wear is 0.6, and 0.6 × 3 = 1.8 rounds to index 2. Full durability gives index 0
  /// and zero durability gives the last one. A NaN ratio returns the first material.
  /// </summary>
  public Material GetDamagedMaterial(Material[] materials) {
    if(materials == null || materials.Length == 0) return null;

    float durability = GetDurabilityRatio();
    if(float.IsNaN(durability)) return materials[0];

    float wear = 1f - durability;
    int highest = materials.Length - 1;

    int index = Mathf.RoundToInt(wear * highest);
    return materials[index];
  }

  protected void InitializeMaterials() {
    UpdateAliveMaterial();
    UpdateDeadMaterial();
  }

  private void UpdateDeadMaterial() {
    SetMaterial(equipment.dressform.deadBodyRenderer, 0, appearance.materialDead);
  }

  private void UpdateAliveMaterial() {
    Material damaged = GetDamagedMaterial(appearance.materialsAlive);
    SetMaterial(equipment.dressform.aliveBodyRenderer, 0, damaged);
  }

  /// <summary>
  /// Renderer.sharedMaterials hands back a copy of the array. The slot is changed on that copy and
  /// the array is assigned back so the renderer picks it up.
  /// </summary>
  public void SetMaterial(Renderer renderer, int index, Material material) {
    Material[] materials = renderer.sharedMaterials;
    materials[index] = material;
    renderer.sharedMaterials = materials;
  }

  private void TryDisable(Transform attachment) {
    if(attachment == null) return;
    attachment.gameObject.SetActive(false);
  }

  /// <summary>
  /// Makes the piece active again and snaps it to the anchor with zero offset, no rotation and unit
  /// scale. Nothing happens if either the piece or the anchor is missing.
  /// </summary>
  private void TryAttach(Transform attachment, Transform anchor) {
    if(attachment == null) return;
    if(anchor == null) return;

    attachment.gameObject.SetActive(true);
    attachment.parent = anchor;
    attachment.localPosition = Vector3.zero;
    attachment.localRotation = Quaternion.identity;
    attachment.localScale = Vector3.one;
  }

  /// <summary>
  /// Moves the piece back under the armor and deactivates it, so it stays available for a later
  /// TryAttach.
  /// </summary>
  public void TryDetach(Transform attachment) {
    if(attachment == null) return;
    attachment.parent = transform;
    attachment.gameObject.SetActive(false);
  }

  private void TryDetachAll(Appearance appearance) {
    TryDetach(appearance.attachmentArmLeft);
    TryDetach(appearance.attachmentArmRight);
    TryDetach(appearance.attachmentLegLeft);
    TryDetach(appearance.attachmentLegRight);
    TryDetach(appearance.attachmentHelm);
    TryDetach(appearance.attachmentCap);
  }

  /// <summary>
  /// Detaches the pieces of every appearance and removes the owner damage modifier, also when
  /// Expire already removed it. It then unsubscribes from onDamaged, matching the subscription made
  /// in Initialize.
  /// </summary>
  public override void Cleanup() {
    foreach(var appearance in appearances) {
      TryDetachAll(appearance);
    }
    equipment.GetDestructible().RemoveDamageModifier(ReducePlayerDamage);
    destructible.onDamaged -= OnDamaged;
    base.Cleanup();
  }

  /// <summary>
  /// Durability is the base item's value plus the destructible's health, so both count toward the
  /// ratio used for materials and expiry.
  /// </summary>
  public override float GetDurabilityMax() {
    float itemMax = base.GetDurabilityMax();
    float destructibleMax = destructible.GetHealthMax();
    return itemMax + destructibleMax;
  }

  public override float GetDurabilityValue() {
    float itemValue = base.GetDurabilityValue();
    float destructibleValue = destructible.GetHealthValue();
    return itemValue + destructibleValue;
  }

  /// <summary>
  /// Returns false on both paths. The cap is left attached, which matches the expired branch of
  /// Initialize.
  /// </summary>
  public override bool Expire() {
    if(expired) return false;
    expired = true;

    Transform parent = Level.current.temporaryRoot;

    foreach(var effect in expireEffects) {
      effect.FireAndCleanup(parent);
    }

    expirePoolLegLeft.TryFireAndCleanup(parent);
    expirePoolLegRight.TryFireAndCleanup(parent);
    expirePoolArmLeft.TryFireAndCleanup(parent);
    expirePoolArmRight.TryFireAndCleanup(parent);
    expirePoolHelm.TryFireAndCleanup(parent);
    expirePoolCap.TryFireAndCleanup(parent);

    // Expire then hides the same five pieces that Initialize's expired branch hides, and stops the
    // armor from reducing the owner's damage.
    TryEmit(expireSound);

    TryDetach(appearance.attachmentArmLeft);
    TryDetach(appearance.attachmentArmRight);
    TryDetach(appearance.attachmentLegLeft);
    TryDetach(appearance.attachmentLegRight);
    TryDetach(appearance.attachmentHelm);

    equipment.GetDestructible().RemoveDamageModifier(ReducePlayerDamage);

    return false;
  }

  /// <summary>
  /// A copy of the hit, scaled by effectiveness, is dealt to the armor. The original hit is then
  /// lowered by what the armor absorbed. For example, 40 damage at 0.25 sends 10 to the armor, and
  /// if all 10 are absorbed the owner takes 30.
  /// </summary>
  private void ReducePlayerDamage(DamageInfo damage) {
    DamageInfo armorDamage = new DamageInfo(damage);
    armorDamage.amount *= effectiveness;

    float absorbed = destructible.DealDamage(armorDamage);
    damage.amount -= absorbed;
  }

}

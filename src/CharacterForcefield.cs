/*
 * A timed shield that hooks into a Destructible as a damage modifier. StartForcefield opens a
 * window of duration seconds, during which each positive hit has its amount zeroed and its
 * electrify and stun set to negative infinity. Update counts the window down and calls
 * StopForcefield when it runs out; start and stop switch the loop object and collider.
 * CheckSelfActivation is an empty virtual hook that gets every positive hit. Initialize must run
 * before damage arrives, and Cleanup removes the modifier.
 */
using UnityEngine;

public class CharacterForcefield : MonoBehaviour {

  [Header("Components")]
  public GameObject forcefieldLoop;
  public Collider forcefieldCollider;
  protected Equipment equipment;
  protected Destructible destructible;

  [Header("Effects")]
  public EffectPool startEffects;
  public AudioEmitter startSound;
  public EffectPool hitEffects;
  public AudioEmitter hitSound;
  public EffectPool stopEffects;
  public AudioEmitter stopSound;

  public delegate void ForcefieldEvent(CharacterForcefield forcefield);
  public event ForcefieldEvent onStartForcefield;

  [Header("Settings")]
  public float duration = 1f;
  private float remaining = 0f;

  /// <summary>
  /// CanDeflect is false for deflectDelay seconds after each start. The cooldown keeps dropping
  /// every frame, whether or not the field is up.
  /// </summary>
  public float deflectDelay = 0.1f;
  private float deflectCooldown = 0f;
  public bool CanDeflect() {
    return deflectCooldown <= 0f;
  }

  public virtual void Initialize(Equipment equipment, Destructible destructible) {
    this.equipment = equipment;
    this.destructible = destructible;
    destructible.AddDamageModifier(ReducePlayerDamage);
    SetForcefieldActive(false);
  }

  public virtual void Cleanup() {
    destructible.RemoveDamageModifier(ReducePlayerDamage);
  }

  protected void Update() {
    StepForcefield();
  }

  /// <summary>
  /// A remaining value at or below zero means the field is idle. StopForcefield fires only on the
  /// frame the countdown crosses zero; with a duration of 1, that is the first frame where the
  /// summed deltas reach 1 second.
  /// </summary>
  private void StepForcefield() {
    deflectCooldown -= Time.deltaTime;

    if(remaining <= 0f) return;
    remaining -= Time.deltaTime;
    if(remaining <= 0f) {
      StopForcefield();
    }
  }

  /// <summary>
  /// Starting again while the field is active resets remaining to the full duration.
  /// startEffects.root must be assigned, because both parent and position come from it.
  /// </summary>
  public void StartForcefield() {
    remaining = duration;
    deflectCooldown = deflectDelay;

    Transform parent = startEffects.root;
    Vector3 position = startEffects.root.position;
    startEffects.Fire(parent, position, true);

    if(startSound != null) startSound.Emit();
    SetForcefieldActive(true);

    if(onStartForcefield != null) onStartForcefield(this);
  }

  public void StopForcefield() {
    Transform parent = stopEffects.root;
    Vector3 position = stopEffects.root.position;
    stopEffects.Fire(parent, position, true);

    if(stopSound != null) stopSound.Emit();
    SetForcefieldActive(false);
  }

  private void SetForcefieldActive(bool active) {
    if(forcefieldLoop != null) {
      forcefieldLoop.SetActive(active);
    }
    if(forcefieldCollider != null) {
      forcefieldCollider.enabled = active;
    }
  }

  /// <summary>
  /// Places the effects at startEffects' root, not at hitEffects' own root, facing the given
  /// direction.
  /// </summary>
  public void HitForcefield(Vector3 direction) {
    Transform parent = startEffects.root;
    Vector3 position = startEffects.root.position;
    hitEffects.Fire(parent, position, direction, true);

    if(hitSound != null) hitSound.Emit();
  }

  /// <summary>
  /// Hits of zero or less are ignored. Blocking happens before CheckSelfActivation, so while the
  /// field is up the hook sees an amount of 0.
  /// </summary>
  private void ReducePlayerDamage(DamageInfo damage) {
    if(damage.amount <= 0) return;

    if(remaining > 0f) BlockDamage(damage);
    CheckSelfActivation(damage);
  }

  /// <summary>
  /// The effect faces back along the incoming damage direction.
  /// </summary>
  protected void BlockDamage(DamageInfo damage) {
    HitForcefield(-damage.direction);

    damage.amount = 0f;
    damage.electrify = float.NegativeInfinity;
    damage.stun = float.NegativeInfinity;
  }

  protected virtual void CheckSelfActivation(DamageInfo damage) {

  }

  public Player GetOwner() {
    return equipment.GetOwner();
  }

}

/*
 * Base for items held in a hand of an item setup. It keeps its ItemSocket, shows the models for
 * that hand and, when toggled, parents itself to a hand or backpack anchor. Subclasses override
 * the use, reload and state-stream hooks, whose defaults do nothing or return false. SetAnchors
 * must run before Toggle so the anchor transforms exist. Start rolls once whether AI treats the
 * item as aggressive.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.Serialization;

public abstract class HeldItem : Item {

  public enum AimType { Ranged, Melee, Shield, Walk, Ranged2Handed, MeleeHip, Melee2Handed }

  public enum Anchor { Undefined, Backpack, HandFixed, HandAimed, HandBack }

  /// <summary>
  /// At 0, Start skips the roll and aggressive stays false. Otherwise aggressive is true with this
  /// probability.
  /// </summary>
  [Range(0f, 1f)]
  public float aiAggressiveChance = 0.5f;
  private bool aggressive = false;

  public GameObject toggled;
  protected bool toggledOn = false;
  public GameObject[] modelsPrimary;
  public GameObject[] modelsSecondary;

  public bool twoHanded = false;
  private bool fallback = false;
  protected ItemSocket socket;
  public Transform aimSource;

  [FormerlySerializedAs("itemCollider")]
  public Collider[] itemColliders;

  [SerializeField]
  protected AimType aimType;
  private Transform handAimed;
  private Transform handFixed;
  private Transform handBack;
  private Transform backpack;

  public Anchor attachedToToggledOn;
  public Anchor attachedToToggledOff;

  /// <summary>
  /// Each level adds 100, and rust costs 50. A rusty item at level 2 scores (2 + 1) × 100 − 50 =
  /// 250.
  /// </summary>
  public int usefulness {
    get {
      int score = (level + 1) * 100;
      if(rusty) {
        score -= 50;
      }
      return score;
    }
  }

  public override string GetClassification() {
    return twoHanded ? "Two-Handed Held Item" : "One-Handed Held Item";
  }

  public virtual AimType GetAimType() {
    return aimType;
  }

  public virtual bool UseFallback() {
    return false;
  }

  public void SetFallback(bool fallback) {
    this.fallback = fallback;
  }

  public bool IsFallback() {
    return fallback;
  }

  protected virtual void Start() {
    if(aiAggressiveChance > 0f) {
      float roll = UnityEngine.Random.Range(0f, 1f);
      aggressive = roll < aiAggressiveChance;
    }
  }

  public void SetSocket(ItemSocket socket) {
    this.socket = socket;
  }

  public ItemSocket GetSocket() {
    return socket;
  }

  /// <summary>
  /// The socket is stored first, and the base Initialize receives the socket's equipment.
  /// </summary>
  public virtual void Initialize(Player owner, Animator animator, ItemSocket socket) {
    this.socket = socket;
    Initialize(socket.equipment);
  }

  public override void Cleanup() {
    base.Cleanup();
    socket = null;
  }

  public bool IsHeldInPrimaryHand() {
    return socket.primaryItem;
  }

  public abstract void WriteItemState(Stream stream);

  public abstract void ReadItemState(Stream stream);

  public virtual void UpdateItem() {

  }

  public virtual void CheckItemUse() {

  }

  public virtual bool TryUseItem(bool primaryUse) {
    return false;
  }

  public virtual bool CanUse(bool primary) {
    return false;
  }

  public virtual bool HasUse(bool primary) {
    return false;
  }

  public virtual bool IsReloading() {
    return false;
  }

  public virtual bool IsReloading(bool primary) {
    return false;
  }

  public bool IsAggressive() {
    return aggressive;
  }

  public virtual bool TryReload() {
    return false;
  }

  /// <summary>
  /// Needs the socket to be set. Primary models show only in the primary hand and secondary models
  /// only in the other hand. The anchor and the model root follow the on or off state.
  /// </summary>
  public virtual void Toggle(bool on) {
    toggledOn = on;

    if(toggled != null) toggled.SetActive(on);
    UpdateAnchoring();

    foreach(GameObject model in modelsPrimary) {
      model.SetActive(socket.primaryItem);
    }

    foreach(GameObject model in modelsSecondary) {
      model.SetActive(!socket.primaryItem);
    }

    modelTransform.gameObject.SetActive(on);
  }

  public virtual void UpdateAnchoring() {
    AttachTo(toggledOn ? attachedToToggledOn : attachedToToggledOff);
  }

  /// <summary>
  /// Anchor.Undefined matches no branch, so the item keeps its current parent.
  /// </summary>
  protected void AttachTo(Anchor anchor) {
    if(anchor == Anchor.HandAimed) {
      AttachTo(handAimed);
    }
    if(anchor == Anchor.HandBack) {
      AttachTo(handBack);
    }
    if(anchor == Anchor.HandFixed) {
      AttachTo(handFixed);
    }
    if(anchor == Anchor.Backpack) {
      AttachTo(backpack);
    }
  }

  public virtual void SetAnchors(Transform handAimed, Transform handFixed, Transform handBack, Transform backpack) {
    this.handAimed = handAimed;
    this.handFixed = handFixed;
    this.handBack = handBack;
    this.backpack = backpack;
  }

  /// <summary>
  /// Moves each enabled, active item collider onto the equipment's item layer. It then walks up
  /// from the collider's parent to the first ancestor with a Collider and stops the two from
  /// colliding. If no such ancestor exists, or it is disabled or inactive, a log entry is written
  /// instead.
  /// </summary>
  public void SetupCorpseCollider(Equipment equipment) {
    foreach(Collider collider in itemColliders) {
      if(!collider.enabled) continue;
      if(!collider.gameObject.activeInHierarchy) continue;

      collider.gameObject.layer = equipment.itemLayer.Index;
      collider.enabled = true;

      Collider ancestorCollider = null;

      for(Transform ancestor = collider.transform.parent; ancestor != null; ancestor = ancestor.parent) {
        ancestorCollider = ancestor.GetComponent<Collider>();
        
        if(ancestorCollider != null) {
          break;
        }
      }

      if(ancestorCollider == null) {
        Debug.LogError("No ancestor collider found", this);
      }
      else if(ancestorCollider != collider) { 
        if(ancestorCollider.enabled && ancestorCollider.gameObject.activeInHierarchy) {
          Physics.IgnoreCollision(ancestorCollider, collider);
        }
        else {
          Debug.LogWarning("Collider not enabled and active", ancestorCollider);
        }
      }
      else {
        Debug.LogWarning("Collider found itself");
      }
    }
  }

}

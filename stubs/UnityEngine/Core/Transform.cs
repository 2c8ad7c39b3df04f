// Stand-in for UnityEngine.Transform (Unity engine, not available here): local position, rotation and
// scale under a parent, with the world values and conversions derived from the parent chain.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {

  public enum Space { World = 0, Self = 1 }

  public class Transform : Component, IEnumerable {
    [NonSerialized] internal Transform parentTransform;
    [NonSerialized] internal readonly List<Transform> children = new List<Transform>();
    Vector3 m_LocalPosition = Vector3.zero;
    Quaternion m_LocalRotation = Quaternion.identity;
    Vector3 m_LocalScale = Vector3.one;
    // The world matrix and its inverse, kept until this or a parent above moves (a valid one has valid parents).
    [NonSerialized] Matrix4x4 world, worldInverse;
    [NonSerialized] bool worldValid, inverseValid;

    public Vector3 localPosition { get => m_LocalPosition; set { m_LocalPosition = value; hasChanged = true; Moved(); } }
    public Quaternion localRotation { get => m_LocalRotation; set { m_LocalRotation = value; hasChanged = true; Moved(); } }
    public Vector3 localScale { get => m_LocalScale; set { m_LocalScale = value; hasChanged = true; Moved(); } }

    /// <summary>Drops the kept world matrices of this transform and of those below it.</summary>
    internal void Moved() {
      if (!worldValid) return;
      worldValid = inverseValid = false;
      foreach (var c in children) c.Moved();
    }
    public bool hasChanged { get; set; }

    public Vector3 localEulerAngles { get => localRotation.eulerAngles; set => localRotation = Quaternion.Euler(value); }

    public Vector3 position {
      get => parentTransform == null ? localPosition : parentTransform.TransformPoint(localPosition);
      set => localPosition = parentTransform == null ? value : parentTransform.InverseTransformPoint(value);
    }

    public Quaternion rotation {
      get => parentTransform == null ? localRotation : parentTransform.rotation * localRotation;
      set => localRotation = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value;
    }

    public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }

    /// <summary>
    /// The parent scales are multiplied axis by axis with rotation ignored, unlike Unity, which
    /// reads the scale off the world matrix. For example, a child turned 90° about z under a parent
    /// scaled (2,1,1) gets (2,1,1) here, but (1,2,1) in Unity.
    /// </summary>
    public Vector3 lossyScale {
      get {
        if (parentTransform == null) return localScale;
        var p = parentTransform.lossyScale;
        return new Vector3(p.x * localScale.x, p.y * localScale.y, p.z * localScale.z);
      }
    }

    public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }
    public Vector3 right { get => rotation * Vector3.right; set => rotation = Quaternion.FromToRotation(Vector3.right, value); }
    public Vector3 up { get => rotation * Vector3.up; set => rotation = Quaternion.FromToRotation(Vector3.up, value); }

    public Matrix4x4 localToWorldMatrix {
      get {
        if (worldValid) return world;
        var local = Matrix4x4.TRS(localPosition, localRotation, localScale);
        world = parentTransform == null ? local : parentTransform.localToWorldMatrix * local;
        worldValid = true;
        return world;
      }
    }

    public Matrix4x4 worldToLocalMatrix {
      get {
        if (inverseValid) return worldInverse;
        worldInverse = localToWorldMatrix.inverse;
        inverseValid = true;
        return worldInverse;
      }
    }

    public Transform parent { get => parentTransform; set => SetParent(value, true); }

    public Transform root { get { var t = this; while (t.parentTransform != null) t = t.parentTransform; return t; } }

    public int childCount => children.Count;

    /// <summary>
    /// An index out of range throws the list's ArgumentOutOfRangeException here, not the
    /// UnityException that Unity throws.
    /// </summary>
    public Transform GetChild(int index) => children[index];

    public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();

    public void SetParent(Transform parent) => SetParent(parent, true);

    public void SetParent(Transform newParent, bool worldPositionStays) {
      if (newParent == (object)parentTransform) return;
      // As Unity does, a transform is never put under itself or under one of its own children.
      if (newParent != null && newParent.IsChildOf(this)) { Debug.LogError("Can't set the parent of " + name + " to itself or to its child"); return; }
      Vector3 pos = position; Quaternion rot = rotation; Vector3 scale = lossyScale;
      bool wasActive = gameObject.activeInHierarchy;
      parentTransform?.children.Remove(this);
      parentTransform = newParent;
      newParent?.children.Add(this);
      Moved();
      var go = gameObject;
      if (newParent != null && newParent.gameObject.isAsset && !go.isAsset) MakeAsset(go);
      if (newParent == null && !go.isAsset && !GameObject.sceneObjects.Contains(go)) GameObject.sceneObjects.Add(go);
      if (worldPositionStays) {
        position = pos; rotation = rot;
        var ps = newParent == null ? Vector3.one : newParent.lossyScale;
        localScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
      }
      bool isActive = go.activeInHierarchy;
      if (wasActive != isActive) Lifecycle.HierarchyActiveChanged(go, isActive);
    }

    static float Div(float a, float b) => b == 0f ? a : a / b;

    static void MakeAsset(GameObject go) {
      go.isAsset = true;
      GameObject.sceneObjects.Remove(go);
      foreach (var child in go.transform.children) MakeAsset(child.gameObject);
    }

    internal void RemoveChild(Transform child) { children.Remove(child); child.parentTransform = null; child.Moved(); }

    /// <summary>Puts a replacement transform (a RectTransform) in this one's place, keeping the hierarchy.</summary>
    internal void ReplaceWith(Transform other) {
      other.m_LocalPosition = m_LocalPosition; other.m_LocalRotation = m_LocalRotation; other.m_LocalScale = m_LocalScale;
      other.parentTransform = parentTransform;
      if (parentTransform != null) parentTransform.children[parentTransform.children.IndexOf(this)] = other;
      other.children.AddRange(children);
      foreach (var c in children) { c.parentTransform = other; c.Moved(); }
      children.Clear();
      parentTransform = null;
      Moved();
    }

    public void SetPositionAndRotation(Vector3 position, Quaternion rotation) { this.position = position; this.rotation = rotation; }

    /// <summary>
    /// A root transform always reports 0 here, and SetSiblingIndex does nothing on a root. Unity
    /// instead orders root objects within their scene.
    /// </summary>
    public int GetSiblingIndex() => parentTransform == null ? 0 : parentTransform.children.IndexOf(this);

    public void SetSiblingIndex(int index) {
      if (parentTransform == null) return;
      var list = parentTransform.children;
      list.Remove(this);
      list.Insert(Mathf.Clamp(index, 0, list.Count), this);
    }

    public void SetAsFirstSibling() => SetSiblingIndex(0);

    public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

    public bool IsChildOf(Transform parent) {
      for (var t = this; t != null; t = t.parentTransform) if (t == (object)parent) return true;
      return false;
    }

    public void DetachChildren() { foreach (var c in children.ToArray()) c.SetParent(null, true); }

    public Transform Find(string path) {
      Transform t = this;
      foreach (var part in path.Split('/')) {
        Transform next = null;
        foreach (var c in t.children) if (c.name == part) { next = c; break; }
        if (next == null) return null;
        t = next;
      }
      return t;
    }

    public Vector3 TransformPoint(Vector3 p) => localToWorldMatrix.MultiplyPoint3x4(p);
    public Vector3 TransformPoint(float x, float y, float z) => TransformPoint(new Vector3(x, y, z));
    public Vector3 InverseTransformPoint(Vector3 p) => worldToLocalMatrix.MultiplyPoint3x4(p);
    public Vector3 InverseTransformPoint(float x, float y, float z) => InverseTransformPoint(new Vector3(x, y, z));
    public Vector3 TransformDirection(Vector3 d) => rotation * d;
    public Vector3 TransformDirection(float x, float y, float z) => TransformDirection(new Vector3(x, y, z));
    public Vector3 InverseTransformDirection(Vector3 d) => Quaternion.Inverse(rotation) * d;
    public Vector3 InverseTransformDirection(float x, float y, float z) => InverseTransformDirection(new Vector3(x, y, z));
    public Vector3 TransformVector(Vector3 v) => localToWorldMatrix.MultiplyVector(v);
    public Vector3 InverseTransformVector(Vector3 v) => worldToLocalMatrix.MultiplyVector(v);

    public void Translate(Vector3 translation) => Translate(translation, Space.Self);
    public void Translate(float x, float y, float z) => Translate(new Vector3(x, y, z), Space.Self);
    public void Translate(float x, float y, float z, Space relativeTo) => Translate(new Vector3(x, y, z), relativeTo);
    public void Translate(Vector3 translation, Space relativeTo) =>
      position += relativeTo == Space.World ? translation : TransformDirection(translation);
    public void Translate(Vector3 translation, Transform relativeTo) =>
      position += relativeTo == null ? translation : relativeTo.TransformDirection(translation);

    public void Rotate(Vector3 eulers) => Rotate(eulers, Space.Self);
    public void Rotate(float x, float y, float z) => Rotate(new Vector3(x, y, z), Space.Self);
    public void Rotate(float x, float y, float z, Space relativeTo) => Rotate(new Vector3(x, y, z), relativeTo);
    public void Rotate(Vector3 eulers, Space relativeTo) {
      var q = Quaternion.Euler(eulers);
      if (relativeTo == Space.Self) localRotation = localRotation * q;
      else rotation = q * rotation;
    }
    public void Rotate(Vector3 axis, float angle) => Rotate(axis, angle, Space.Self);
    public void Rotate(Vector3 axis, float angle, Space relativeTo) {
      if (relativeTo == Space.Self) localRotation = localRotation * Quaternion.AngleAxis(angle, axis);
      else rotation = Quaternion.AngleAxis(angle, axis) * rotation;
    }

    public void RotateAround(Vector3 point, Vector3 axis, float angle) {
      var q = Quaternion.AngleAxis(angle, axis);
      position = point + q * (position - point);
      rotation = q * rotation;
    }

    public void LookAt(Transform target) => LookAt(target.position, Vector3.up);
    public void LookAt(Transform target, Vector3 worldUp) => LookAt(target.position, worldUp);
    public void LookAt(Vector3 worldPosition) => LookAt(worldPosition, Vector3.up);
    public void LookAt(Vector3 worldPosition, Vector3 worldUp) {
      var dir = worldPosition - position;
      if (dir.sqrMagnitude > 1e-10f) rotation = Quaternion.LookRotation(dir, worldUp);
    }
  }
}

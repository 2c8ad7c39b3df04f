// Stand-in for UnityEngine.RectTransform (Unity engine, not available here): a Transform with a rectangle laid out
// against its parent's rect. Its size is the parent's size times (anchorMax - anchorMin) plus sizeDelta; the pivot
// sits at localPosition, anchoredPosition away from the anchor point. As in Unity, changing anchors, pivot or size
// keeps the anchoredPosition of it and of the RectTransforms below it, and dirties the Graphics there.
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine {
  public class RectTransform : Transform {
    Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f), m_AnchorMax = new Vector2(0.5f, 0.5f);
    Vector2 m_SizeDelta = new Vector2(100, 100), m_Pivot = new Vector2(0.5f, 0.5f);

    public Vector2 anchorMin { get => m_AnchorMin; set { if (m_AnchorMin != value) Relayout(() => m_AnchorMin = value); } }
    public Vector2 anchorMax { get => m_AnchorMax; set { if (m_AnchorMax != value) Relayout(() => m_AnchorMax = value); } }
    public Vector2 sizeDelta { get => m_SizeDelta; set { if (m_SizeDelta != value) Relayout(() => m_SizeDelta = value); } }
    public Vector2 pivot { get => m_Pivot; set { if (m_Pivot != value) Relayout(() => m_Pivot = value); } }

    public Rect rect {
      get {
        var p = parent as RectTransform;
        Vector2 size = m_SizeDelta + (p == null ? Vector2.zero : Vector2.Scale(p.rect.size, m_AnchorMax - m_AnchorMin));
        return new Rect(-Vector2.Scale(m_Pivot, size), size);
      }
    }

    public Vector2 anchoredPosition {
      get => (Vector2)localPosition - AnchorPoint();
      set { Vector2 a = AnchorPoint(); localPosition = new Vector3(a.x + value.x, a.y + value.y, localPosition.z); }
    }

    // The point in the parent's rect, between anchorMin and anchorMax as the pivot lies in this rect.
    Vector2 AnchorPoint() {
      var p = parent as RectTransform;
      if (p == null) return Vector2.zero;
      Rect r = p.rect;
      var a = new Vector2(Mathf.LerpUnclamped(m_AnchorMin.x, m_AnchorMax.x, m_Pivot.x), Mathf.LerpUnclamped(m_AnchorMin.y, m_AnchorMax.y, m_Pivot.y));
      return r.position + Vector2.Scale(r.size, a);
    }

    void Relayout(System.Action change) {
      var below = new List<RectTransform>();
      Collect(this, below);
      var kept = new Vector2[below.Count];
      for (int i = 0; i < below.Count; i++) kept[i] = below[i].anchoredPosition;
      change();
      for (int i = 0; i < below.Count; i++) {
        below[i].anchoredPosition = kept[i];
        foreach (Graphic g in below[i].GetComponents<Graphic>()) g.SetVerticesDirty();
      }
    }

    static void Collect(Transform t, List<RectTransform> list) {
      if (t is RectTransform rt) list.Add(rt);
      for (int i = 0; i < t.childCount; i++) Collect(t.GetChild(i), list);
    }

    // Bottom-left, top-left, top-right, bottom-right corners of rect, in world space.
    public void GetWorldCorners(Vector3[] fourCornersArray) {
      if (fourCornersArray == null || fourCornersArray.Length < 4) {
        Debug.LogError("Calling GetWorldCorners with an array that is null or has less than 4 elements.");
        return;
      }
      Rect r = rect;
      fourCornersArray[0] = TransformPoint(new Vector3(r.xMin, r.yMin, 0));
      fourCornersArray[1] = TransformPoint(new Vector3(r.xMin, r.yMax, 0));
      fourCornersArray[2] = TransformPoint(new Vector3(r.xMax, r.yMax, 0));
      fourCornersArray[3] = TransformPoint(new Vector3(r.xMax, r.yMin, 0));
    }
  }
}

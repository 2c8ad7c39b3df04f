// Stand-in for UnityEngine.RectTransformUtility (Unity engine, not available here): where the ray through a screen
// point (from cam, or straight along +z when cam is null, as for an overlay canvas) meets the plane of a rect.
namespace UnityEngine {
  public static class RectTransformUtility {
    public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint) {
      worldPoint = Vector2.zero;
      Ray ray = cam != null ? cam.ScreenPointToRay(screenPoint) : new Ray(new Vector3(screenPoint.x, screenPoint.y, -100f), Vector3.forward);
      var plane = new Plane(rect.rotation * Vector3.back, rect.position);
      if (!plane.Raycast(ray, out float enter)) return false;
      worldPoint = ray.GetPoint(enter);
      return true;
    }
  }
}

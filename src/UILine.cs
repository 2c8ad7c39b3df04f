using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A straight line in the UI: this rect stretched from one point to another, drawn by its image.
/// With from and to set, it follows those two transforms.
/// </summary>
public class UILine : MonoBehaviour
{
    public Image image;
    public Transform from;
    public Transform to;
    public float thickness = 2f;

    protected void LateUpdate()
    {
        if (from != null && to != null)
        {
            Render(from.position, to.position);
        }
    }

    /// <summary>
    /// Centres the rect between the two world points, as long as they are apart in its parent's
    /// space and turned to run from the first to the second.
    /// </summary>
    public void Render(Vector3 from, Vector3 to)
    {
        var rect = (RectTransform)transform;
        Vector3 a = rect.parent.InverseTransformPoint(from);
        Vector3 b = rect.parent.InverseTransformPoint(to);
        Vector3 d = b - a;

        rect.localPosition = (a + b) * 0.5f;
        rect.sizeDelta = new Vector2(new Vector2(d.x, d.y).magnitude, thickness);
        rect.localRotation = Quaternion.Euler(0f, 0f, Mathf.Atan2(d.y, d.x) * Mathf.Rad2Deg);
    }
}

using UnityEngine;

/// <summary>
/// The plainest volume: a box of the given size around the object, turned and scaled with it.
/// </summary>
public class BoxVolume : Volume {
    public Vector3 size = Vector3.one;

    public override bool ContainsPoint(Vector3 point) {
        Vector3 local = transform.InverseTransformPoint(point);
        return Mathf.Abs(local.x) <= size.x * 0.5f && Mathf.Abs(local.y) <= size.y * 0.5f && Mathf.Abs(local.z) <= size.z * 0.5f;
    }
}

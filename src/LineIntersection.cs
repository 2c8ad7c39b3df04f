/*
 * Each frame, casts a ray from source toward target against viewMask and moves reference to the
 * first hit, or to the target if nothing is hit. It also records whether the line counts as
 * blocked. Hits within intersectionGrace of the target are not counted, so a collider right at the
 * target does not flag the line.
 */
using UnityEngine;

public class LineIntersection : MonoBehaviour
{
    public Transform source;
    public Transform target;
    public Transform reference;
    public LayerMask viewMask;
    bool intersected;
    public float intersectionGrace = .1f;

    public void LateUpdate()
    {
        if (source == null)
        {
            return;
        }
        if (target == null)
        {
            return;
        }

        Vector3 source_position = source.position;
        Vector3 target_position = target.position;

        Vector3 delta = target_position - source_position;
        Vector3 forward = delta.normalized;
        float totalDistance = delta.magnitude;

        Ray ray = new Ray(source_position, forward);
        RaycastHit hit;
        if (Physics.Raycast(ray, out hit, totalDistance, viewMask))
        {
            // For example, with a 5 m line and a 0.1 m grace, a hit at 4.95 m is not an
            // intersection, yet reference is still placed at 4.95 m.
            intersected = hit.distance < totalDistance -  intersectionGrace;
            totalDistance = hit.distance;
        }
        else
        {
            intersected = false;
        }
        
        Vector3 lerpPoint = ray.GetPoint(totalDistance);
        reference.transform.position = lerpPoint;
    }

    public bool IsIntersected()
    {
        return intersected;
    }

    public void OnDrawGizmosSelected()
    {
        if (source == null)
        {
            return;
        }
        if (target == null)
        {
            return;
        }

        Vector3 source_position = source.position;
        Vector3 target_position = target.position;

        // The editor gizmo shows only the straight source-to-target segment, not the hit point.
        Gizmos.DrawLine(source_position, target_position);
    }
}

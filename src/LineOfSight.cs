/*
 * Drives a sight line and impact dot each frame from a ray that starts at source and points along
 * this object's forward. The ray reaches the longer of the two max distances. The dot appears only
 * on a hit within maxDotDistance. The line runs to the hit point or to maxLineDistance, and its
 * tail fades with the fraction of the max length it covers.
 */
using UnityEngine;

public class LineOfSight : MonoBehaviour
{
    public Transform source;
    public Transform target;
    public LayerMask viewMask;
    public LineRenderer line;
    public Transform dot;

    public float maxLineDistance = Mathf.Infinity;
    public float maxDotDistance = Mathf.Infinity;

    float dotPush = .02f;

    public Color lineColor = Color.red;

    public void LateUpdate()
    {
        Vector3 origin = source.position;
        Vector3 direction = transform.forward;

        Ray ray = new Ray(origin, direction);
        float distance = Mathf.Max(maxDotDistance, maxLineDistance);
        RaycastHit hit;
        bool hitSomething = Physics.Raycast(ray, out hit, distance, viewMask);

        if (dot != null)
        {
            if (hitSomething)
            {
                Vector3 point = ray.GetPoint(hit.distance);
                // Pushes the dot a little off the surface along the normal so it sits in front of
                // the surface, then turns it to face into the surface.
                dot.transform.position = point + hit.normal * dotPush;
                dot.transform.forward = -hit.normal;
                dot.gameObject.SetActive(hit.distance < maxDotDistance);
            }
            else
            {
                dot.gameObject.SetActive(false);
            }
        }

        if (line != null)
        {
            float lineDistance = hitSomething ? Mathf.Min(hit.distance, maxLineDistance) : maxLineDistance;
            Vector3 lerpPoint = ray.GetPoint(lineDistance);

            // The line starts at its own transform's origin, not at source, and its end point is
            // converted into the line's local space.
            line.SetPosition(0, Vector3.zero);
            line.SetPosition(1, line.transform.InverseTransformPoint(lerpPoint));
            // The tail alpha falls off linearly with the drawn fraction: a hit at 3 with a max of
            // 10 keeps 70% of lineColor's alpha.
            float lerpDistance = lineDistance / maxLineDistance;
            Color tailColor = lineColor;
            tailColor.a *= (1 - lerpDistance);
            line.SetColors(lineColor, tailColor);
            line.enabled = true;
        }
    }
}

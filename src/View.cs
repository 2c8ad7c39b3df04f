/*
 * Decides whether a point or transform can be seen from a source transform. A point counts as
 * visible when it lies within a scaled distance limit and no collider on the view mask lies on the
 * straight line to it. InView runs the distance test before the raycast, so distant targets skip
 * the physics query.
 */
using System.Collections.Generic;
using UnityEngine;

public class View : MonoBehaviour {
    public Transform source;
    public LayerMask viewMask;
    public float maxViewDistance = 1f;

    public Transform GetSource() {
        // Falls back to this object's own transform when no source is assigned.
        return (source == null) ? this.transform : source;
    }

    public bool InView(Transform target, float rangeModifier = 1f, float rangeBonus = 0f) {
        return InView(target.position, rangeModifier, rangeBonus);
    }

    public bool InView(Vector3 destination, float rangeModifier = 1f, float rangeBonus = 0f) {
        Vector3 source = GetSource().position;
        // A point at the source is visible, which also keeps the raycast from normalizing a zero
        // vector.
        if (destination == source) {
            return true;
        }

        if (!IsWithinArea(source, destination, rangeModifier, rangeBonus)) {
            return false;
        }

        return !IsViewBlocked(source, destination);
    }

    public virtual bool IsWithinArea(Vector3 origin, Vector3 destination,
        float rangeModifier = 1f, float rangeBonus = 0f) {
        Vector3 difference = destination - origin;
        float distance = difference.magnitude;
        // For example, maxViewDistance 10 with modifier 0.5 and bonus 2 gives a limit of 7.
        return (distance <= (maxViewDistance * rangeModifier) + rangeBonus);
    }

    public virtual bool IsViewBlocked(Vector3 origin, Vector3 destination) {
        Vector3 difference = destination - origin;
        Vector3 direction = difference.normalized;
        float distance = difference.magnitude;
        // Any hit on the viewMask layers between the two points counts as blocked.
        return Physics.Raycast(origin, direction, distance, viewMask);
    }

    public List<Collider> CollidersInRange(float rangeModififer = 1f) {
        List<Collider> found = new List<Collider>();
        Vector3 origin = this.transform.position;
        float range = maxViewDistance;
        // Candidates come from a sphere around this object's own transform rather than GetSource.
        // Each one is then kept or dropped by its transform position.
        Collider[] nearby = Physics.OverlapSphere(origin, range);
        for (int i = 0; i < nearby.Length; ++i) {
            Transform target = nearby[i].transform;
            Vector3 destination = target.position;
            if (IsWithinArea(origin, destination, rangeModififer)) {
                found.Add(nearby[i]);
            }
        }
        return found;
    }

    protected virtual void OnDrawGizmosSelected() {
        Transform source = GetSource();
        Vector3 origin = source.position;
        Gizmos.color = new Color(1f, 1f, 1f, 0.5f);
        // Shows the unmodified view radius around the source.
        Gizmos.DrawWireSphere(origin, maxViewDistance);
    }
}

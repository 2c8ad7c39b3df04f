/*
 * Draws a gizmo line from this object to the point that DamageUtil.ColliderContact returns for
 * target, and draws nothing while target is unset.
 */
using UnityEngine;

public class ClosestPointOnColliderTest : MonoBehaviour
{
    public Collider target;

    protected void OnDrawGizmos() {
        if (target == null) {
            return;
        }
        Vector3 intersection = DamageUtil.ColliderContact(
            transform.position, target);
        Gizmos.DrawLine(transform.position, intersection);
    }
}

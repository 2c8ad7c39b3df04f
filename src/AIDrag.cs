/*
 * Applies extra horizontal drag to a Rigidbody each physics step, leaving vertical velocity and
 * the direction of travel unchanged.
 */
using UnityEngine;

public class AIDrag : MonoBehaviour
{
    public Rigidbody body;
    public float dragFactor = 1.0f;
    public float dragExponent = 1.0f;

    protected void FixedUpdate()
    {
        ApplyDrag();
    }

    public void ApplyDrag()
    {
        // Speed loss is speed^exponent × dragFactor × deltaTime, clamped so speed never goes
        // negative. Example: speed 4, exponent 2, factor 0.5, delta 0.02 gives a loss of 0.16, so
        // speed becomes 3.84.
        var dragVelocity = dragFactor * Time.deltaTime;
        if (dragVelocity != 0.0f)
        {
            var currVelocity = body.velocity;
            var currVelocity2 = new Vector2(currVelocity.x, currVelocity.z);
            var normalVelocity2 = currVelocity2.normalized;
            var currVelocityMag = currVelocity2.magnitude;
            var dragExponential = Mathf.Pow(currVelocityMag, dragExponent) * dragVelocity;
            currVelocityMag = Mathf.Max(0f, currVelocityMag - dragExponential);
            currVelocity2 = normalVelocity2 * currVelocityMag;
            body.velocity = new Vector3(currVelocity2.x, currVelocity.y, currVelocity2.y);
        }
    }
}

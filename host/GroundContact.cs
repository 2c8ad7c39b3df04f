// Stands in for the contact of Unity's physics solver that the characters stand on: the engine stand-in moves a body by
// its velocity and gravity and stops it only at what stands in its way, so a body with this component that would fall
// onto a collider below it (not one of its own parts) within the next physics step stops on it and loses its downward
// velocity, as the solver's contact would do; there the friction of the default material (0.6) slows the sliding of a
// body that gravity holds to the ground by 0.6 g, so one that nothing steers comes to rest.
using UnityEngine;

public class GroundContact : MonoBehaviour {
  const float Lift = 0.5f, Friction = 0.6f;
  Rigidbody body;

  void Awake() { body = GetComponent<Rigidbody>(); }

  void FixedUpdate() {
    Vector3 v = body.velocity;
    if (body.isKinematic || v.y > 0) return;
    float dt = Time.fixedDeltaTime, reach = Lift + (-v.y - (body.useGravity ? Physics.gravity.y * dt : 0)) * dt;
    float? ground = null;
    foreach (var hit in Physics.RaycastAll(new Ray(transform.position + Vector3.up * Lift, Vector3.down), reach)) {
      if (hit.collider.isTrigger || hit.collider.transform.IsChildOf(transform) || hit.point.y < ground) continue;
      ground = hit.point.y;
    }
    if (ground == null) return;
    body.position = new Vector3(transform.position.x, ground.Value, transform.position.z);
    float grip = body.useGravity ? -Friction * Physics.gravity.y * dt : 0;
    body.velocity = Vector3.MoveTowards(new Vector3(v.x, 0, v.z), Vector3.zero, grip);
  }
}

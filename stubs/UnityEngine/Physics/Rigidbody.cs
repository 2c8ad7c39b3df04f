// Stand-in for UnityEngine.Rigidbody (Unity engine, not available here): a body with no solver. Each fixed step moves
// a non-kinematic body by its velocity (gravity added when useGravity), stopped at the solid colliders in its way
// (PhysicsWorld), and turns it by its angular velocity; forces change the velocity by mass. position and rotation are
// the transform's.
namespace UnityEngine {
    public class Rigidbody : Component {
        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public float mass { get; set; } = 1f;
        public bool useGravity { get; set; } = true;
        public bool isKinematic { get; set; }

        public Rigidbody() { PhysicsWorld.bodies.Add(this); }

        public Vector3 position { get => transform.position; set => transform.position = value; }
        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }

        public void MoveRotation(Quaternion rot) { transform.rotation = rot; }

        // Force is spread over one fixed step; Impulse changes the velocity at once.
        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force) {
            if (isKinematic) return;
            velocity += mode == ForceMode.Impulse ? force / mass : force / mass * Time.fixedDeltaTime;
        }

        // Pushes away from the explosion, lowered by upwardsModifier for the direction; the force falls off linearly
        // to zero at explosionRadius (a radius of 0 gives the full force at any distance).
        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius,
            float upwardsModifier = 0f, ForceMode mode = ForceMode.Force) {
            Vector3 p = position;
            float dist = Vector3.Distance(p, explosionPosition);
            if (explosionRadius > 0f && dist > explosionRadius) return;
            Vector3 dir = p - (explosionPosition - Vector3.up * upwardsModifier);
            if (dir.sqrMagnitude < 1e-12f) dir = Vector3.up;
            float falloff = explosionRadius > 0f ? 1f - dist / explosionRadius : 1f;
            AddForce(dir.normalized * (explosionForce * falloff), mode);
        }

        // Sweeps the body's colliders along direction; the nearest other collider met within maxDistance.
        public bool SweepTest(Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity) =>
            PhysicsWorld.Sweep(this, direction.normalized, maxDistance, out hitInfo);
    }
}

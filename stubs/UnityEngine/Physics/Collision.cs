// Stand-in for UnityEngine.Collision and UnityEngine.ContactPoint (Unity engine, not available here): what
// OnCollisionEnter/Stay/Exit receive about the other collider.
namespace UnityEngine {
    public class Collision {
        public Collider collider { get; }
        public Rigidbody rigidbody { get; }
        public Vector3 relativeVelocity { get; }
        public ContactPoint[] contacts { get; }

        internal Collision(Collider collider, Rigidbody rigidbody, Vector3 relativeVelocity, ContactPoint[] contacts) {
            this.collider = collider; this.rigidbody = rigidbody; this.relativeVelocity = relativeVelocity; this.contacts = contacts;
        }
    }

    public struct ContactPoint {
        public Vector3 point { get; internal set; }
    }
}

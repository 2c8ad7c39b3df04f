// Stand-in for UnityEngine.RaycastHit (Unity engine, not available here): what a cast hit. transform is the hit
// rigidbody's, or the collider's when it has none, as in Unity.
namespace UnityEngine {
    public struct RaycastHit {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider { get; internal set; }

        public Transform transform {
            get {
                if (collider == null) return null;
                Rigidbody body = collider.attachedRigidbody;
                return body != null ? body.transform : collider.transform;
            }
        }
    }
}

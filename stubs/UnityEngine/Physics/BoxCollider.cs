// Stand-in for UnityEngine.BoxCollider (Unity engine, not available here): a box of size around center (local),
// oriented and scaled with its transform.
namespace UnityEngine {
    public class BoxCollider : Collider {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        Vector3 H { get { Vector3 s = transform.lossyScale; return Vector3.Scale(size * 0.5f, new Vector3(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z))); } }

        public override Bounds bounds => BoxBounds(transform.TransformPoint(center), transform.rotation, H);

        public override Vector3 ClosestPoint(Vector3 position) =>
            BoxClosest(transform.TransformPoint(center), transform.rotation, H, position);

        internal override bool Cast(Vector3 origin, Vector3 dir, float radius, out float t, out Vector3 normal) =>
            BoxCast(transform.TransformPoint(center), transform.rotation, H, origin, dir, radius, out t, out normal);
    }
}

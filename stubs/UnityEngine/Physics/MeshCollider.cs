// Stand-in for UnityEngine.MeshCollider (Unity engine, not available here): stands for its mesh's bounds, an oriented
// box that follows the transform.
namespace UnityEngine {
    public class MeshCollider : Collider {
        public Mesh sharedMesh { get; set; }

        void Box(out Vector3 c, out Vector3 h) {
            // No mesh gives a zero-size box at the object's position that queries still hit;
            // Unity's has no shape.
            Bounds m = sharedMesh != null ? sharedMesh.bounds : default;
            Vector3 s = transform.lossyScale;
            c = transform.TransformPoint(m.center);
            h = Vector3.Scale(m.extents, new Vector3(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z)));
        }

        public override Bounds bounds { get { Box(out Vector3 c, out Vector3 h); return BoxBounds(c, transform.rotation, h); } }

        public override Vector3 ClosestPoint(Vector3 position) {
            Box(out Vector3 c, out Vector3 h);
            return BoxClosest(c, transform.rotation, h, position);
        }

        internal override bool Cast(Vector3 origin, Vector3 dir, float radius, out float t, out Vector3 normal) {
            Box(out Vector3 c, out Vector3 h);
            return BoxCast(c, transform.rotation, h, origin, dir, radius, out t, out normal);
        }
    }
}

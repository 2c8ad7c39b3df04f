// Stand-in for UnityEngine.CapsuleCollider (Unity engine, not available here): a capsule of radius and height
// (caps included) around center (local) along direction (0 = X, 1 = Y, 2 = Z), oriented and scaled with its transform.
namespace UnityEngine {
    public class CapsuleCollider : Collider {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public int direction { get; set; } = 1;

        // World segment ends and radius.
        void Shape(out Vector3 a, out Vector3 b, out float r) {
            Vector3 s = transform.lossyScale, axis = Vector3.zero;
            axis[direction] = 1f;
            r = radius * MaxAbs(s[(direction + 1) % 3], s[(direction + 2) % 3]);
            float half = Mathf.Max(height * 0.5f * Mathf.Abs(s[direction]) - r, 0f);
            Vector3 c = transform.TransformPoint(center), u = transform.rotation * axis * half;
            a = c - u; b = c + u;
        }

        public override Bounds bounds {
            get {
                Shape(out Vector3 a, out Vector3 b, out float r);
                Vector3 d = b - a;
                return new Bounds((a + b) * 0.5f, new Vector3(Mathf.Abs(d.x), Mathf.Abs(d.y), Mathf.Abs(d.z)) + Vector3.one * (2f * r));
            }
        }

        public override Vector3 ClosestPoint(Vector3 position) {
            Shape(out Vector3 a, out Vector3 b, out float r);
            Vector3 s = SegmentClosest(a, b, position), d = position - s;
            return d.sqrMagnitude <= r * r ? position : s + d.normalized * r;
        }

        internal override bool Cast(Vector3 origin, Vector3 dir, float radius, out float t, out Vector3 normal) {
            Shape(out Vector3 a, out Vector3 b, out float r);
            return CapsuleCast(a, b, r + radius, origin, dir, out t, out normal);
        }
    }
}

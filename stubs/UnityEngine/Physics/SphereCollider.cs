// Stand-in for UnityEngine.SphereCollider (Unity engine, not available here): a sphere of radius around center (local),
// scaled by the largest axis of the lossy scale, as Unity does.
namespace UnityEngine {
    public class SphereCollider : Collider {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;

        Vector3 C => transform.TransformPoint(center);
        float R { get { Vector3 s = transform.lossyScale; return radius * Mathf.Max(MaxAbs(s.x, s.y), Mathf.Abs(s.z)); } }

        public override Bounds bounds => new Bounds(C, Vector3.one * (2f * R));

        public override Vector3 ClosestPoint(Vector3 position) {
            Vector3 c = C, d = position - c;
            float r = R;
            return d.sqrMagnitude <= r * r ? position : c + d.normalized * r;
        }

        internal override bool Cast(Vector3 origin, Vector3 dir, float radius, out float t, out Vector3 normal) =>
            SphereCast(C, R + radius, origin, dir, out t, out normal);
    }
}

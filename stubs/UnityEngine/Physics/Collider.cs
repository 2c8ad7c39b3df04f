// Stand-in for UnityEngine.Collider (Unity engine, not available here): the base of the shapes. Each shape gives its
// world-space geometry (from the transform's position, rotation and lossy scale): bounds, closest point and the entry
// of a ray into the shape grown by a radius, which the queries and the fixed step use. Colliders register themselves
// when created; destroyed ones drop out of the registry.
namespace UnityEngine {
    public abstract class Collider : Component {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }

        protected Collider() { PhysicsWorld.colliders.Add(this); }

        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();
        public abstract Bounds bounds { get; }

        // The point of the shape nearest to position; position itself when it is inside.
        public abstract Vector3 ClosestPoint(Vector3 position);

        // Entry of the ray origin + dir * t (dir unit length, t >= 0) into the shape grown by radius.
        internal abstract bool Cast(Vector3 origin, Vector3 dir, float radius, out float t, out Vector3 normal);

        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) {
            hitInfo = default;
            return PhysicsWorld.Live(this) && PhysicsWorld.CastOne(this, ray.origin, ray.direction.normalized, 0f, maxDistance, false, ref hitInfo);
        }

        internal bool Contains(Vector3 p, float radius) => (ClosestPoint(p) - p).sqrMagnitude <= radius * radius + 1e-8f;

        // Oriented box helpers, shared by BoxCollider and MeshCollider.
        internal static Bounds BoxBounds(Vector3 c, Quaternion rot, Vector3 h) {
            Vector3 ax = rot * new Vector3(h.x, 0, 0), ay = rot * new Vector3(0, h.y, 0), az = rot * new Vector3(0, 0, h.z);
            Vector3 e = new Vector3(Mathf.Abs(ax.x) + Mathf.Abs(ay.x) + Mathf.Abs(az.x),
                Mathf.Abs(ax.y) + Mathf.Abs(ay.y) + Mathf.Abs(az.y), Mathf.Abs(ax.z) + Mathf.Abs(ay.z) + Mathf.Abs(az.z));
            return new Bounds(c, 2f * e);
        }

        internal static Vector3 BoxClosest(Vector3 c, Quaternion rot, Vector3 h, Vector3 p) {
            Vector3 l = Quaternion.Inverse(rot) * (p - c);
            l = new Vector3(Mathf.Clamp(l.x, -h.x, h.x), Mathf.Clamp(l.y, -h.y, h.y), Mathf.Clamp(l.z, -h.z, h.z));
            return c + rot * l;
        }

        // The box grown by r is the union of the box grown along each axis alone and the capsules on its 12 edges.
        internal static bool BoxCast(Vector3 c, Quaternion rot, Vector3 h, Vector3 origin, Vector3 dir, float r, out float t, out Vector3 normal) {
            Quaternion inv = Quaternion.Inverse(rot);
            Vector3 o = inv * (origin - c), d = inv * dir;
            t = float.PositiveInfinity; normal = Vector3.zero;
            for (int axis = 0; axis < (r > 0f ? 3 : 1); axis++) {
                Vector3 g = h; g[axis] += r;
                if (SlabCast(o, d, g, out float ti, out Vector3 ni) && ti < t) { t = ti; normal = ni; }
            }
            for (int axis = 0; r > 0f && axis < 3; axis++) {
                int u = (axis + 1) % 3, v = (axis + 2) % 3;
                for (int s = 0; s < 4; s++) {
                    Vector3 p0 = Vector3.zero;
                    p0[u] = (s & 1) == 0 ? -h[u] : h[u];
                    p0[v] = (s & 2) == 0 ? -h[v] : h[v];
                    Vector3 p1 = p0;
                    p0[axis] = -h[axis]; p1[axis] = h[axis];
                    if (CapsuleCast(p0, p1, r, o, d, out float ti, out Vector3 ni) && ti < t) { t = ti; normal = ni; }
                }
            }
            normal = rot * normal;
            return !float.IsPositiveInfinity(t);
        }

        static bool SlabCast(Vector3 o, Vector3 d, Vector3 h, out float t, out Vector3 normal) {
            float near = float.NegativeInfinity, far = float.PositiveInfinity;
            int hitAxis = 0;
            t = 0; normal = Vector3.zero;
            for (int i = 0; i < 3; i++) {
                if (Mathf.Abs(d[i]) < 1e-12f) {
                    if (o[i] < -h[i] || o[i] > h[i]) return false;
                    continue;
                }
                float t0 = (-h[i] - o[i]) / d[i], t1 = (h[i] - o[i]) / d[i];
                if (t0 > t1) { float x = t0; t0 = t1; t1 = x; }
                if (t0 > near) { near = t0; hitAxis = i; }
                if (t1 < far) far = t1;
                if (near > far) return false;
            }
            if (near < 0f) return false;
            t = near;
            normal[hitAxis] = d[hitAxis] > 0 ? -1f : 1f;
            return true;
        }

        internal static bool SphereCast(Vector3 c, float r, Vector3 o, Vector3 d, out float t, out Vector3 normal) {
            Vector3 oc = o - c;
            float b = Vector3.Dot(oc, d), h = b * b - (Vector3.Dot(oc, oc) - r * r);
            t = 0; normal = Vector3.zero;
            if (h < 0f) return false;
            t = -b - Mathf.Sqrt(h);
            if (t < 0f) return false;
            normal = (o + d * t - c).normalized;
            return true;
        }

        // A capsule is the union of its two end spheres and the cylinder between them.
        internal static bool CapsuleCast(Vector3 a, Vector3 b, float r, Vector3 o, Vector3 d, out float t, out Vector3 normal) {
            t = float.PositiveInfinity; normal = Vector3.zero;
            if (SphereCast(a, r, o, d, out float ti, out Vector3 ni) && ti < t) { t = ti; normal = ni; }
            if (SphereCast(b, r, o, d, out ti, out ni) && ti < t) { t = ti; normal = ni; }
            Vector3 axis = b - a;
            float len = axis.magnitude;
            if (len > 1e-6f) {
                Vector3 u = axis / len, w = o - a;
                Vector3 dp = d - u * Vector3.Dot(d, u), wp = w - u * Vector3.Dot(w, u);
                float A = Vector3.Dot(dp, dp), B = Vector3.Dot(wp, dp), h = B * B - A * (Vector3.Dot(wp, wp) - r * r);
                if (A > 1e-12f && h >= 0f) {
                    ti = (-B - Mathf.Sqrt(h)) / A;
                    float y = Vector3.Dot(w + d * ti, u);
                    if (ti >= 0f && ti < t && y >= 0f && y <= len) { t = ti; normal = (wp + dp * ti).normalized; }
                }
            }
            return !float.IsPositiveInfinity(t);
        }

        internal static Vector3 SegmentClosest(Vector3 a, Vector3 b, Vector3 p) {
            Vector3 ab = b - a;
            float l2 = Vector3.Dot(ab, ab);
            return l2 < 1e-12f ? a : a + ab * Mathf.Clamp01(Vector3.Dot(p - a, ab) / l2);
        }

        internal static float MaxAbs(float a, float b) => Mathf.Max(Mathf.Abs(a), Mathf.Abs(b));
    }
}

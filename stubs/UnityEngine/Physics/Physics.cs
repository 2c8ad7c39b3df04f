// Stand-in for UnityEngine.Physics (Unity engine, not available here): scene queries against the enabled colliders of
// active objects, by real geometry, honouring the layer mask; triggers are hit (Unity's default queriesHitTriggers).
// A cast does not hit a collider it starts inside, except SphereCastAll, which reports it at distance 0 as Unity does.
// IgnoreCollision and the layer matrix only affect the contacts of the fixed step.
using System.Collections.Generic;

namespace UnityEngine {
    public static class Physics {
        public const int DefaultRaycastLayers = ~(1 << 2);
        public const int AllLayers = -1;

        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) =>
            Cast(ray.origin, ray.direction, 0f, maxDistance, layerMask, out hitInfo);
        public static bool Raycast(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) =>
            Cast(ray.origin, ray.direction, 0f, maxDistance, layerMask, out _);
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) =>
            Cast(origin, direction, 0f, maxDistance, layerMask, out hitInfo);
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) =>
            Cast(origin, direction, 0f, maxDistance, layerMask, out _);

        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) =>
            CastAll(ray.origin, ray.direction, 0f, maxDistance, layerMask, false);

        public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask = DefaultRaycastLayers) =>
            Cast(start, end - start, 0f, (end - start).magnitude, layerMask, out hitInfo);

        public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) =>
            Cast(ray.origin, ray.direction, radius, maxDistance, layerMask, out hitInfo);

        public static RaycastHit[] SphereCastAll(Ray ray, float radius, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) =>
            CastAll(ray.origin, ray.direction, radius, maxDistance, layerMask, true);

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers) {
            var found = new List<Collider>();
            foreach (Collider c in PhysicsWorld.Query(layerMask)) {
                if (c.Contains(position, radius)) found.Add(c);
            }
            return found.ToArray();
        }

        public static bool CheckSphere(Vector3 position, float radius, int layerMask = DefaultRaycastLayers) {
            foreach (Collider c in PhysicsWorld.Query(layerMask)) {
                if (c.Contains(position, radius)) return true;
            }
            return false;
        }

        public static bool CheckCapsule(Vector3 start, Vector3 end, float radius, int layerMask = DefaultRaycastLayers) {
            foreach (Collider c in PhysicsWorld.Query(layerMask)) {
                float gap = PhysicsWorld.Gap(c.ClosestPoint, p => Collider.SegmentClosest(start, end, p), c.bounds.center, out _, out _);
                if (gap <= radius) return true;
            }
            return false;
        }

        public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore = true) {
            if (ignore) { PhysicsWorld.ignored.Add((collider1, collider2)); PhysicsWorld.ignored.Add((collider2, collider1)); }
            else { PhysicsWorld.ignored.Remove((collider1, collider2)); PhysicsWorld.ignored.Remove((collider2, collider1)); }
        }

        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true) {
            PhysicsWorld.SetLayerBit(layer1, layer2, ignore);
            PhysicsWorld.SetLayerBit(layer2, layer1, ignore);
        }

        public static bool GetIgnoreLayerCollision(int layer1, int layer2) => (PhysicsWorld.layerIgnores[layer1] & (1 << layer2)) != 0;

        static bool Cast(Vector3 origin, Vector3 direction, float radius, float maxDistance, int layerMask, out RaycastHit hitInfo) {
            hitInfo = default;
            bool found = false;
            Vector3 dir = direction.normalized;
            foreach (Collider c in PhysicsWorld.Query(layerMask)) {
                found |= PhysicsWorld.CastOne(c, origin, dir, radius, found ? hitInfo.distance : maxDistance, false, ref hitInfo);
            }
            return found;
        }

        static RaycastHit[] CastAll(Vector3 origin, Vector3 direction, float radius, float maxDistance, int layerMask, bool reportInside) {
            var hits = new List<RaycastHit>();
            Vector3 dir = direction.normalized;
            foreach (Collider c in PhysicsWorld.Query(layerMask)) {
                RaycastHit hit = default;
                if (PhysicsWorld.CastOne(c, origin, dir, radius, maxDistance, reportInside, ref hit)) hits.Add(hit);
            }
            return hits.ToArray();
        }
    }
}

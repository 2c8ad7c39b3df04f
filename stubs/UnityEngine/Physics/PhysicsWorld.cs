// Stand-in for Unity's physics scene (Unity engine, not available here; internal, no public API): the registry of
// colliders and bodies, the shared cast and distance helpers, and the fixed step. With no solver the step moves the
// bodies, each stopped where it meets a solid collider of what does not move (as the solver's contacts stop it at walls,
// props and buildings; moving bodies do not push each other), then finds the overlapping pairs where one side has a
// Rigidbody and sends OnTrigger* / OnCollision* Enter, Stay and Exit to the objects of both colliders and of their
// rigidbodies. A pair whose collider is destroyed, disabled or deactivated ends without Exit, as in Unity.
using System;
using System.Collections.Generic;

namespace UnityEngine {
    internal static class PhysicsWorld {
        internal static readonly List<Collider> colliders = new List<Collider>();
        internal static readonly List<Rigidbody> bodies = new List<Rigidbody>();
        internal static readonly HashSet<(Collider, Collider)> ignored = new HashSet<(Collider, Collider)>();
        // Layer collision matrix (project settings, kept across PlayerLoop.Reset): bit j of entry i ignores i with j.
        internal static readonly int[] layerIgnores = new int[32];

        sealed class Contact {
            public Collider a, b;
            public Rigidbody ra, rb;
            public bool trigger;
            public Vector3 point;
        }
        static List<Contact> touching = new List<Contact>();

        static PhysicsWorld() {
            PlayerLoop.fixedStepped += Step;
            PlayerLoop.reset += () => { colliders.Clear(); bodies.Clear(); ignored.Clear(); touching.Clear(); };
        }

        internal static void SetLayerBit(int layer, int other, bool ignore) {
            if (ignore) layerIgnores[layer] |= 1 << other; else layerIgnores[layer] &= ~(1 << other);
        }

        internal static bool Live(Collider c) => c != null && c.enabled && c.gameObject != null && c.gameObject.activeInHierarchy;

        internal static List<Collider> Query(int layerMask) {
            colliders.RemoveAll(c => c == null);
            var live = new List<Collider>(colliders.Count);
            foreach (Collider c in colliders) {
                if (Live(c) && (layerMask & (1 << c.gameObject.layer)) != 0) live.Add(c);
            }
            return live;
        }

        // Casts against one collider; hit is replaced only on a hit within maxDistance.
        internal static bool CastOne(Collider c, Vector3 origin, Vector3 dir, float radius, float maxDistance, bool reportInside, ref RaycastHit hit) {
            if (c.Contains(origin, radius)) {
                if (!reportInside) return false;
                hit = new RaycastHit { point = Vector3.zero, normal = -dir, distance = 0f, collider = c };
                return true;
            }
            if (!c.Cast(origin, dir, radius, out float t, out Vector3 normal) || t > maxDistance) return false;
            hit = new RaycastHit { point = c.ClosestPoint(origin + dir * t), normal = normal, distance = t, collider = c };
            return true;
        }

        // Distance between two convex shapes given by their closest-point maps, by alternating projections.
        internal static float Gap(Func<Vector3, Vector3> a, Func<Vector3, Vector3> b, Vector3 start, out Vector3 pa, out Vector3 pb) {
            pb = b(start);
            pa = a(pb);
            for (int i = 0; i < 32; i++) {
                Vector3 nb = b(pa), na = a(nb);
                bool still = (nb - pb).sqrMagnitude < 1e-12f && (na - pa).sqrMagnitude < 1e-12f;
                pa = na; pb = nb;
                if (still) break;
            }
            return Vector3.Distance(pa, pb);
        }

        static bool Collides(Collider a, Collider b) =>
            !ignored.Contains((a, b)) && (layerIgnores[a.gameObject.layer] & (1 << b.gameObject.layer)) == 0;

        internal static bool Sweep(Rigidbody body, Vector3 dir, float maxDistance, out RaycastHit hit) {
            hit = default;
            bool found = false;
            List<Collider> live = Query(Physics.AllLayers);
            var own = live.FindAll(c => c.attachedRigidbody == body);
            foreach (Collider c in own) {
                Bounds box = c.bounds;
                Vector3 e = box.extents;
                float r = Mathf.Min(e.x, Mathf.Min(e.y, e.z));
                foreach (Collider o in live) {
                    if (own.Contains(o) || !Collides(c, o)) continue;
                    found |= CastOne(o, box.center, dir, r, found ? hit.distance : maxDistance, false, ref hit);
                }
            }
            return found;
        }

        static void Step() {
            float dt = Time.fixedDeltaTime;
            bodies.RemoveAll(b => b == null);
            List<Collider> live = Query(Physics.AllLayers);
            var rbs = new Rigidbody[live.Count];
            var solids = new List<(Collider c, Bounds box)>();
            var own = new Dictionary<Rigidbody, List<Collider>>();
            for (int i = 0; i < live.Count; i++) {
                rbs[i] = live[i].attachedRigidbody;
                if (live[i].isTrigger) continue;
                if (!Dynamic(rbs[i])) solids.Add((live[i], live[i].bounds));
                else if (own.TryGetValue(rbs[i], out var mine)) mine.Add(live[i]);
                else own[rbs[i]] = new List<Collider> { live[i] };
            }
            foreach (Rigidbody b in bodies.ToArray()) {
                if (b == null || b.isKinematic || b.gameObject == null || !b.gameObject.activeInHierarchy) continue;
                if (b.useGravity) b.velocity += Physics.gravity * dt;
                if (own.TryGetValue(b, out var mine)) Move(b, b.velocity * dt, mine, solids);
                else b.position += b.velocity * dt;
                Vector3 w = b.angularVelocity;
                if (w.sqrMagnitude > 0f) b.rotation = Quaternion.AngleAxis(w.magnitude * dt * Mathf.Rad2Deg, w.normalized) * b.rotation;
            }
            FindContacts(live, rbs);
        }

        // What the contacts leave between a stopped body and the collider it met: within the touching distance.
        const float Skin = 5e-5f;

        // Moves the body as the solver's contacts with what does not move would: its own solid colliders, each swept as
        // the sphere at its bounds' centre with their smallest extent, stop at the first solid collider of no moving body
        // they meet (one they already overlap does not stop them); the body loses its velocity into it and the rest of
        // the move slides along it. A capsule meets with its side: the contact's normal is square to its axis.
        static void Move(Rigidbody body, Vector3 move, List<Collider> own, List<(Collider c, Bounds box)> solids) {
            for (int pass = 0; pass < 4 && move.sqrMagnitude > 1e-12f; pass++) {
                float length = move.magnitude, distance = length;
                Vector3 dir = move / length, normal = Vector3.zero;
                foreach (Collider c in own) {
                    Bounds box = c.bounds;
                    Vector3 e = box.extents, from = box.center, to = from + move;
                    float r = Mathf.Min(e.x, Mathf.Min(e.y, e.z));
                    Vector3 lo = Vector3.Min(from, to) - Vector3.one * r, hi = Vector3.Max(from, to) + Vector3.one * r;
                    foreach (var (o, ob) in solids) {
                        Vector3 omin = ob.min, omax = ob.max;
                        if (lo.x > omax.x || hi.x < omin.x || lo.y > omax.y || hi.y < omin.y || lo.z > omax.z || hi.z < omin.z || !Collides(c, o)) continue;
                        RaycastHit hit = default;
                        if (!CastOne(o, from, dir, r, distance, false, ref hit)) continue;
                        (distance, normal) = (hit.distance, hit.normal);
                        if (c is CapsuleCollider capsule) {
                            Vector3 axis = c.transform.rotation * (capsule.direction == 0 ? Vector3.right : capsule.direction == 1 ? Vector3.up : Vector3.forward);
                            Vector3 side = normal - axis * Vector3.Dot(normal, axis);
                            if (side.sqrMagnitude > 1e-6f) normal = side.normalized;
                        }
                    }
                }
                if (normal == Vector3.zero) break;
                float approach = -Vector3.Dot(dir, normal), reach = approach > 0f ? Mathf.Max(distance - Skin / approach, 0f) : distance;
                body.position += dir * reach;
                move -= dir * reach;
                move -= normal * Mathf.Min(Vector3.Dot(move, normal), 0f);
                body.velocity -= normal * Mathf.Min(Vector3.Dot(body.velocity, normal), 0f);
            }
            body.position += move;
        }

        static bool Dynamic(Rigidbody r) => r != null && !r.isKinematic;

        static void FindContacts(List<Collider> live, Rigidbody[] rbs) {
            int n = live.Count;
            var boxes = new Bounds[n];
            var lo = new Vector3[n];
            var hi = new Vector3[n];
            var movers = new List<int>();
            for (int i = 0; i < n; i++) {
                boxes[i] = live[i].bounds;
                lo[i] = boxes[i].min; hi[i] = boxes[i].max;
                if (rbs[i] != null) movers.Add(i);
            }
            var now = new List<Contact>();
            var nowKeys = new HashSet<(Collider, Collider)>();
            foreach (int m in movers) {
                for (int j = 0; j < n; j++) {
                    // The boxes first (Bounds.Intersects on the kept corners): most pairs are far apart.
                    if (!(lo[m].x <= hi[j].x && hi[m].x >= lo[j].x && lo[m].y <= hi[j].y && hi[m].y >= lo[j].y && lo[m].z <= hi[j].z && hi[m].z >= lo[j].z)) continue;
                    if (j == m || (rbs[j] != null && j < m) || rbs[j] == rbs[m]) continue;
                    int i = Math.Min(m, j), k = Math.Max(m, j);
                    Collider a = live[i], b = live[k];
                    bool trigger = a.isTrigger || b.isTrigger;
                    if (!trigger && !Dynamic(rbs[i]) && !Dynamic(rbs[k])) continue;
                    if (!Collides(a, b)) continue;
                    if (Gap(a.ClosestPoint, b.ClosestPoint, boxes[i].center, out Vector3 pa, out Vector3 pb) > 1e-4f) continue;
                    now.Add(new Contact { a = a, b = b, ra = rbs[i], rb = rbs[k], trigger = trigger, point = (pa + pb) * 0.5f });
                    nowKeys.Add((a, b));
                }
            }
            var was = touching;
            var wasKeys = new HashSet<(Collider, Collider)>();
            foreach (Contact c in was) wasKeys.Add((c.a, c.b));
            touching = now;
            foreach (Contact c in was) {
                if (!nowKeys.Contains((c.a, c.b)) && Live(c.a) && Live(c.b)) Send(c, "Exit");
            }
            foreach (Contact c in now) Send(c, wasKeys.Contains((c.a, c.b)) ? "Stay" : "Enter");
        }

        static void Send(Contact c, string phase) {
            if (c.trigger) {
                Deliver(c.a, c.ra, "OnTrigger" + phase, c.b);
                Deliver(c.b, c.rb, "OnTrigger" + phase, c.a);
                return;
            }
            Vector3 va = c.ra != null ? c.ra.velocity : Vector3.zero, vb = c.rb != null ? c.rb.velocity : Vector3.zero;
            var contacts = new[] { new ContactPoint { point = c.point } };
            Deliver(c.a, c.ra, "OnCollision" + phase, new Collision(c.b, c.rb, vb - va, contacts));
            Deliver(c.b, c.rb, "OnCollision" + phase, new Collision(c.a, c.ra, va - vb, contacts));
        }

        // To the collider's object, and to its rigidbody's object when that is another one.
        static void Deliver(Collider c, Rigidbody body, string message, object arg) {
            if (c == null) return;
            GameObject go = c.gameObject;
            go.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
            if (body != null && body.gameObject != go) body.gameObject.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
        }
    }
}

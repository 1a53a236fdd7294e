// Stand-in for Unity: Physics queries and frame step over plain shapes (oriented boxes and spheres), RaycastHit, LayerMask.
using System;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal = 0, Ignore = 1, Collide = 2 }

    public enum ForceMode { Force = 0, Acceleration = 5, Impulse = 1, VelocityChange = 2 }

    [Flags]
    public enum CollisionFlags { None = 0, Sides = 1, Above = 2, Below = 4 }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
    }

    public struct LayerMask
    {
        static readonly string[] names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "",
            "Player", "Flowers", "Highlight" };

        public int value { get; set; }

        public static implicit operator int(LayerMask mask) => mask.value;

        public static implicit operator LayerMask(int intVal) => new LayerMask { value = intVal };

        /// <summary>
        /// Names come from a fixed table, not from the project's layer settings. An unknown name
        /// gives -1, as in Unity.
        /// </summary>
        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName)) return -1;
            return Array.IndexOf(names, layerName);
        }
    }

    // A collider's world shape: an oriented box (axes, half sizes) or a sphere (radius in hx).
    internal struct Shape
    {
        public Vector3 c, ax, ay, az;
        public float hx, hy, hz;
        public bool sphere;

        internal static Shape Box(Transform t, Vector3 center, Vector3 size)
        {
            Vector3 s = t.lossyScale;
            return new Shape
            {
                c = t.TransformPoint(center), ax = t.right, ay = t.up, az = t.forward,
                hx = MathF.Abs(size.x * s.x) * 0.5f, hy = MathF.Abs(size.y * s.y) * 0.5f, hz = MathF.Abs(size.z * s.z) * 0.5f
            };
        }

        internal static Shape Aligned(Vector3 center, float hx, float hy, float hz)
        {
            return new Shape { c = center, ax = new Vector3(1f, 0f, 0f), ay = new Vector3(0f, 1f, 0f), az = new Vector3(0f, 0f, 1f), hx = hx, hy = hy, hz = hz };
        }

        internal Vector3 Extents
        {
            get
            {
                if (sphere) return new Vector3(hx, hx, hx);
                return new Vector3(
                    MathF.Abs(ax.x) * hx + MathF.Abs(ay.x) * hy + MathF.Abs(az.x) * hz,
                    MathF.Abs(ax.y) * hx + MathF.Abs(ay.y) * hy + MathF.Abs(az.y) * hz,
                    MathF.Abs(ax.z) * hx + MathF.Abs(ay.z) * hy + MathF.Abs(az.z) * hz);
            }
        }

        internal Vector3 Min => c - Extents;
        internal Vector3 Max => c + Extents;

        internal Bounds ToBounds() => new Bounds(c, Extents * 2f);

        internal Vector3 Closest(Vector3 p)
        {
            Vector3 d = p - c;
            if (sphere)
            {
                float m = d.magnitude;
                return m <= hx ? p : c + d * (hx / m);
            }
            return c + ax * Math.Clamp(Vector3.Dot(d, ax), -hx, hx) + ay * Math.Clamp(Vector3.Dot(d, ay), -hy, hy)
                + az * Math.Clamp(Vector3.Dot(d, az), -hz, hz);
        }

        internal static bool Overlap(Vector3 amin, Vector3 amax, Vector3 bmin, Vector3 bmax)
        {
            const float e = 1e-4f;
            return amin.x < bmax.x - e && bmin.x < amax.x - e && amin.y < bmax.y - e && bmin.y < amax.y - e
                && amin.z < bmax.z - e && bmin.z < amax.z - e;
        }
    }

    public static class Physics
    {
        internal const int DefaultRaycastLayers = ~(1 << 2);
        internal const int AllLayers = ~0;
        internal const float Gravity = -9.81f;

        static readonly bool[,] ignored = new bool[32, 32];
        static readonly List<(Collider trigger, Collider other)> touching = new List<(Collider, Collider)>();

        public static bool queriesHitBackfaces { get; set; }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo,
            float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Nearest(CastAll(origin, direction, 0f, maxDistance, layerMask, queryTriggerInteraction), out hitInfo);
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Nearest(CastAll(ray.origin, ray.direction, 0f, maxDistance, layerMask, queryTriggerInteraction), out hitInfo);
        }

        public static int RaycastNonAlloc(Ray ray, RaycastHit[] results, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Fill(CastAll(ray.origin, ray.direction, 0f, maxDistance, layerMask, queryTriggerInteraction), results);
        }

        public static int SphereCastNonAlloc(Vector3 origin, float radius, Vector3 direction, RaycastHit[] results,
            float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Fill(CastAll(origin, direction, radius, maxDistance, layerMask, queryTriggerInteraction), results);
        }

        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask = AllLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            int n = 0;
            foreach (Collider c in Live())
            {
                if (n >= results.Length) break;
                if (!Passes(c, layerMask, queryTriggerInteraction)) continue;
                if ((c.WorldShape().Closest(position) - position).sqrMagnitude <= radius * radius) results[n++] = c;
            }
            return n;
        }

        // The query box is taken as its world-space bounding box.
        public static int OverlapBoxNonAlloc(Vector3 center, Vector3 halfExtents, Collider[] results, Quaternion orientation,
            int mask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            Shape q = new Shape
            {
                c = center, ax = orientation * new Vector3(1f, 0f, 0f), ay = orientation * new Vector3(0f, 1f, 0f),
                az = orientation * new Vector3(0f, 0f, 1f), hx = MathF.Abs(halfExtents.x), hy = MathF.Abs(halfExtents.y), hz = MathF.Abs(halfExtents.z)
            };
            Vector3 qmin = q.Min, qmax = q.Max;
            int n = 0;
            foreach (Collider c in Live())
            {
                if (n >= results.Length) break;
                if (!Passes(c, mask, queryTriggerInteraction)) continue;
                Shape s = c.WorldShape();
                // Colliders are also compared by their world bounding boxes, so a rotated box can
                // count as overlapping where Unity's exact test would not. Faces that only touch,
                // within 1e-4, do not count.
                if (Shape.Overlap(qmin, qmax, s.Min, s.Max)) results[n++] = c;
            }
            return n;
        }

        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
        {
            ignored[layer1, layer2] = ignore;
            ignored[layer2, layer1] = ignore;
        }

        // Transforms are read live by every query: there is nothing to sync.
        public static void SyncTransforms()
        {
        }

        internal static bool Ignores(int layer1, int layer2) => ignored[layer1 & 31, layer2 & 31];

        // Moves the rigidbodies, then sends trigger enter/exit for pairs that began or ended.
        internal static void StepFrame(float dt)
        {
            if (dt <= 0f) return;
            foreach (Rigidbody body in Object.FindObjectsByType<Rigidbody>(FindObjectsSortMode.None)) body.Step(dt);
            UpdateTriggers();
        }

        internal static void ResetStandIn()
        {
            Array.Clear(ignored);
            touching.Clear();
            queriesHitBackfaces = false;
        }

        internal static List<Collider> Live()
        {
            List<Collider> list = new List<Collider>();
            foreach (Collider c in Object.FindObjectsByType<Collider>(FindObjectsSortMode.None))
            {
                if (c.enabled && c.gameObject.activeInHierarchy) list.Add(c);
            }
            return list;
        }

        static bool Passes(Collider c, int mask, QueryTriggerInteraction q)
        {
            // UseGlobal always counts triggers as hit, as Unity's default queriesHitTriggers
            // setting does. There is no such setting here.
            return ((1 << (c.gameObject.layer & 31)) & mask) != 0 && !(c.isTrigger && q == QueryTriggerInteraction.Ignore);
        }

        static List<RaycastHit> CastAll(Vector3 origin, Vector3 direction, float radius, float maxDistance, int mask, QueryTriggerInteraction q)
        {
            List<RaycastHit> hits = new List<RaycastHit>();
            float length = direction.magnitude;
            if (length < 1e-6f) return hits;
            Vector3 d = direction / length;
            foreach (Collider c in Live())
            {
                if (!Passes(c, mask, q)) continue;
                if (Cast(c, c.WorldShape(), origin, d, radius, maxDistance, queriesHitBackfaces && c is MeshCollider, out RaycastHit hit))
                {
                    hits.Add(hit);
                }
            }
            return hits;
        }

        static bool Nearest(List<RaycastHit> hits, out RaycastHit nearest)
        {
            nearest = default;
            bool found = false;
            foreach (RaycastHit h in hits)
            {
                if (!found || h.distance < nearest.distance) { nearest = h; found = true; }
            }
            return found;
        }

        static int Fill(List<RaycastHit> hits, RaycastHit[] results)
        {
            int n = Math.Min(hits.Count, results.Length);
            for (int i = 0; i < n; i++) results[i] = hits[i];
            return n;
        }

        // Ray (radius 0) or swept sphere against a shape. A cast starting inside hits nothing, except the
        // way out of a mesh when back faces count.
        internal static bool Cast(Collider col, Shape s, Vector3 o, Vector3 d, float radius, float maxDistance, bool backfaces, out RaycastHit hit)
        {
            hit = default;
            float t;
            Vector3 n;
            if (s.sphere)
            {
                float r = s.hx + radius;
                Vector3 m = o - s.c;
                float b = Vector3.Dot(m, d), cc = Vector3.Dot(m, m) - r * r;
                float disc = b * b - cc;
                if (cc <= 0f || b > 0f || disc < 0f) return false;
                t = -b - MathF.Sqrt(disc);
                n = (o + d * t - s.c) / r;
            }
            else
            {
                float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
                Vector3 nmin = Vector3.zero, nmax = Vector3.zero;
                Vector3 p = s.c - o;
                for (int i = 0; i < 3; i++)
                {
                    Vector3 a = i == 0 ? s.ax : i == 1 ? s.ay : s.az;
                    float h = (i == 0 ? s.hx : i == 1 ? s.hy : s.hz) + radius;
                    float e = Vector3.Dot(a, p), f = Vector3.Dot(a, d);
                    if (MathF.Abs(f) < 1e-8f)
                    {
                        if (-e - h > 0f || -e + h < 0f) return false;
                        continue;
                    }
                    float t1 = (e - h) / f, t2 = (e + h) / f;
                    Vector3 enter = f > 0f ? -a : a;
                    if (t1 > t2) { float tt = t1; t1 = t2; t2 = tt; }
                    if (t1 > tmin) { tmin = t1; nmin = enter; }
                    if (t2 < tmax) { tmax = t2; nmax = -enter; }
                    if (tmin > tmax) return false;
                }
                if (tmax < 0f) return false;
                if (tmin >= 0f) { t = tmin; n = nmin; }
                else if (backfaces) { t = tmax; n = nmax; }
                else return false;
            }
            if (t > maxDistance) return false;
            hit = new RaycastHit { collider = col, distance = t, normal = n, point = o + d * t - n * radius };
            return true;
        }

        static void UpdateTriggers()
        {
            List<Collider> live = Live();
            Dictionary<Collider, (Vector3 min, Vector3 max, Rigidbody body)> info = new Dictionary<Collider, (Vector3, Vector3, Rigidbody)>();
            foreach (Collider c in live)
            {
                Shape s = c.WorldShape();
                info[c] = (s.Min, s.Max, c.attachedRigidbody);
            }

            List<(Collider trigger, Collider other)> now = new List<(Collider, Collider)>();
            HashSet<(int, int)> keys = new HashSet<(int, int)>();
            foreach (Collider t in live)
            {
                if (!t.isTrigger) continue;
                var ti = info[t];
                foreach (Collider o in live)
                {
                    if (ReferenceEquals(o, t)) continue;
                    var oi = info[o];
                    // Only the other collider's rigidbody or CharacterController makes a pair
                    // count. A trigger with its own rigidbody still ignores a static collider,
                    // whereas Unity reports the pair when either side has a rigidbody.
                    if (!(o is CharacterController) && oi.body == null) continue;
                    if (ti.body != null && ReferenceEquals(ti.body, oi.body)) continue;
                    if (Ignores(t.gameObject.layer, o.gameObject.layer)) continue;
                    // Triggers are tested by world bounding boxes, not exact shapes, so rotated
                    // boxes can enter early.
                    if (!Shape.Overlap(ti.min, ti.max, oi.min, oi.max)) continue;
                    int a = t.GetInstanceID(), b = o.GetInstanceID();
                    if (keys.Add((Math.Min(a, b), Math.Max(a, b)))) now.Add((t, o));
                }
            }

            List<(Collider, Collider)> before = new List<(Collider, Collider)>(touching);
            touching.Clear();
            touching.AddRange(now);
            // Only enter and exit are sent. Unlike Unity, no OnTriggerStay is sent each frame.
            foreach (var pair in before)
            {
                if (!now.Contains(pair)) SendPair(pair.Item1, pair.Item2, "OnTriggerExit");
            }
            foreach (var pair in now)
            {
                if (!before.Contains(pair)) SendPair(pair.Item1, pair.Item2, "OnTriggerEnter");
            }
        }

        static void SendPair(Collider a, Collider b, string message)
        {
            SendSide(a, b, message);
            SendSide(b, a, message);
        }

        // To the collider's object and to its rigidbody's object when that is another one.
        static void SendSide(Collider self, Collider other, string message)
        {
            if (self == null) return;
            SendAll(self.gameObject, message, other);
            Rigidbody body = self.attachedRigidbody;
            if (body != null && !ReferenceEquals(body.gameObject, self.gameObject)) SendAll(body.gameObject, message, other);
        }

        internal static void SendAll(GameObject target, string message, object arg)
        {
            foreach (Component c in target.components.ToArray()) Engine.Send(c, message, arg);
        }
    }
}

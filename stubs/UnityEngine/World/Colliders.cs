// Stand-in for Unity: Collider and its shapes, CharacterController, ControllerColliderHit.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }

        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();

        // Empty when disabled or inactive, as in Unity.
        public Bounds bounds => enabled && gameObject.activeInHierarchy ? WorldShape().ToBounds() : default(Bounds);

        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default;
            if (!enabled || !gameObject.activeInHierarchy) return false;
            float length = ray.direction.magnitude;
            if (length < 1e-6f) return false;
            return Physics.Cast(this, WorldShape(), ray.origin, ray.direction / length, 0f, maxDistance,
                Physics.queriesHitBackfaces && this is MeshCollider, out hitInfo);
        }

        internal virtual Shape WorldShape() => Shape.Aligned(transform.position, 0f, 0f, 0f);
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = new Vector3(1f, 1f, 1f);

        internal override Shape WorldShape() => Shape.Box(transform, center, size);
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;

        internal override Shape WorldShape()
        {
            Vector3 s = transform.lossyScale;
            float scale = MathF.Max(MathF.Abs(s.x), MathF.Max(MathF.Abs(s.y), MathF.Abs(s.z)));
            return new Shape { c = transform.TransformPoint(center), hx = radius * scale, sphere = true };
        }
    }

    // Taken as its bounding box along its axis.
    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public int direction { get; set; } = 1;

        internal override Shape WorldShape()
        {
            float d = radius * 2f, h = MathF.Max(height, d);
            Vector3 size = direction == 0 ? new Vector3(h, d, d) : direction == 2 ? new Vector3(d, d, h) : new Vector3(d, h, d);
            return Shape.Box(transform, center, size);
        }
    }

    // Taken as its mesh's bounding box (the MeshFilter's mesh, or a unit quad).
    public class MeshCollider : Collider
    {
        internal override Shape WorldShape()
        {
            MeshFilter filter = GetComponent<MeshFilter>();
            Mesh.LocalBox(filter != null ? filter.sharedMesh : null, out Vector3 center, out Vector3 size);
            return Shape.Box(transform, center, size);
        }
    }

    public class ControllerColliderHit
    {
        public Collider collider { get; internal set; }
        public Vector3 point { get; internal set; }
        public Vector3 normal { get; internal set; }
        public Vector3 moveDirection { get; internal set; }
    }

    // An upright box: moves axis by axis against non-trigger colliders' bounds and the ground plane y = 0,
    // stepping up onto anything no taller than the step offset.
    public class CharacterController : Collider
    {
        /// <summary>
        /// Fixed here; Unity exposes it as the settable stepOffset, whose default is also 0.3.
        /// </summary>
        const float StepOffset = 0.3f;

        public float height { get; set; } = 2f;
        public float radius { get; set; } = 0.5f;
        public Vector3 center { get; set; }
        public bool isGrounded { get; private set; }
        public Vector3 velocity { get; private set; }

        internal override Shape WorldShape()
        {
            Vector3 s = transform.lossyScale;
            float r = radius * MathF.Max(MathF.Abs(s.x), MathF.Abs(s.z));
            return Shape.Aligned(transform.TransformPoint(center), r, MathF.Max(height * 0.5f * MathF.Abs(s.y), r), r);
        }

        /// <summary>
        /// Unlike Unity's capsule controller, there is no slope limit, skin width or sliding along
        /// slopes: each axis is swept on its own against boxes.
        /// </summary>
        public CollisionFlags Move(Vector3 motion)
        {
            if (!enabled || !gameObject.activeInHierarchy) return CollisionFlags.None;

            Shape me = WorldShape();
            Vector3 bmin = me.Min, bmax = me.Max;
            float[] lo = { bmin.x, bmin.y, bmin.z }, hi = { bmax.x, bmax.y, bmax.z };
            List<(Collider c, float[] lo, float[] hi)> solids = new List<(Collider, float[], float[])>();
            foreach (Collider c in Physics.Live())
            {
                if (c.isTrigger || ReferenceEquals(c, this) || IsOwn(c) || Physics.Ignores(gameObject.layer, c.gameObject.layer)) continue;
                Shape s = c.WorldShape();
                Vector3 smin = s.Min, smax = s.Max;
                if (Shape.Overlap(bmin, bmax, smin, smax)) continue;   // already inside at the start: free to leave
                solids.Add((c, new[] { smin.x, smin.y, smin.z }, new[] { smax.x, smax.y, smax.z }));
            }

            float[] want = { motion.x, motion.y, motion.z };
            float[] moved = new float[3];
            List<(Collider c, Vector3 normal)> hits = new List<(Collider, Vector3)>();
            CollisionFlags flags = CollisionFlags.None;
            foreach (int axis in new[] { 0, 2, 1 })
            {
                float w = want[axis];
                if (w == 0f) continue;
                float got = Sweep(solids, lo, hi, axis, w, out int blocker);
                float rise = blocker >= 0 ? solids[blocker].hi[1] - lo[1] + 0.001f : 0f;
                if (blocker >= 0 && axis != 1 && TryStep(solids, lo, hi, axis, w, rise))
                {
                    moved[1] += rise;
                    Shift(lo, hi, 1, rise);
                    got = w;
                }
                Shift(lo, hi, axis, got);
                moved[axis] += got;
                if (blocker < 0) continue;
                Vector3 n = Axis(axis, w > 0f ? -1f : 1f);
                hits.Add((solids[blocker].c, n));
                if (got != w) flags |= axis != 1 ? CollisionFlags.Sides : w < 0f ? CollisionFlags.Below : CollisionFlags.Above;
            }
            // The y = 0 floor belongs to this stub alone; Unity's controller collides only with
            // colliders and falls freely with none below.
            if (lo[1] < 0f)
            {
                moved[1] -= lo[1];
                Shift(lo, hi, 1, -lo[1]);
            }
            if (lo[1] <= 1e-4f && want[1] <= 0f) flags |= CollisionFlags.Below;

            Vector3 delta = new Vector3(moved[0], moved[1], moved[2]);
            transform.position = transform.position + delta;
            velocity = Time.deltaTime > 0f ? delta / Time.deltaTime : Vector3.zero;
            isGrounded = (flags & CollisionFlags.Below) != 0;

            Vector3 middle = new Vector3((lo[0] + hi[0]) * 0.5f, (lo[1] + hi[1]) * 0.5f, (lo[2] + hi[2]) * 0.5f);
            foreach ((Collider c, Vector3 normal) in hits)
            {
                if (c == null) continue;
                ControllerColliderHit hit = new ControllerColliderHit
                {
                    collider = c, normal = normal, moveDirection = motion.normalized, point = c.WorldShape().Closest(middle)
                };
                Physics.SendAll(gameObject, "OnControllerColliderHit", hit);
            }
            return flags;
        }

        bool IsOwn(Collider c)
        {
            for (Transform t = c.transform; t != null; t = t.parent)
            {
                if (ReferenceEquals(t, transform)) return true;
            }
            return false;
        }

        // How far the box can go along the axis; blocker is the index of the nearest solid in the way.
        static float Sweep(List<(Collider c, float[] lo, float[] hi)> solids, float[] lo, float[] hi, int axis, float w, out int blocker)
        {
            float allowed = w;
            blocker = -1;
            for (int i = 0; i < solids.Count; i++)
            {
                var s = solids[i];
                if (!Across(s.lo, s.hi, lo, hi, axis)) continue;
                float gap = w > 0f ? s.lo[axis] - hi[axis] : s.hi[axis] - lo[axis];
                if (w > 0f ? gap > -1e-4f && gap < allowed : gap < 1e-4f && gap > allowed)
                {
                    allowed = w > 0f ? MathF.Max(gap, 0f) : MathF.Min(gap, 0f);
                    blocker = i;
                }
            }
            return allowed;
        }

        static bool TryStep(List<(Collider c, float[] lo, float[] hi)> solids, float[] lo, float[] hi, int axis, float w, float rise)
        {
            if (rise <= 0.001f || rise > StepOffset) return false;
            float[] l = (float[])lo.Clone(), h = (float[])hi.Clone();
            Shift(l, h, 1, rise);
            Shift(l, h, axis, w);
            foreach (var s in solids)
            {
                if (Across(s.lo, s.hi, l, h, -1)) return false;
            }
            return true;
        }

        // Overlap on every axis but the skipped one.
        static bool Across(float[] alo, float[] ahi, float[] blo, float[] bhi, int skip)
        {
            for (int i = 0; i < 3; i++)
            {
                if (i != skip && (alo[i] >= bhi[i] - 1e-4f || blo[i] >= ahi[i] - 1e-4f)) return false;
            }
            return true;
        }

        static void Shift(float[] lo, float[] hi, int axis, float by)
        {
            lo[axis] += by;
            hi[axis] += by;
        }

        static Vector3 Axis(int axis, float sign) => new Vector3(axis == 0 ? sign : 0f, axis == 1 ? sign : 0f, axis == 2 ? sign : 0f);
    }
}

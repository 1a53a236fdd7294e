// Stand-in for Unity: Rigidbody (gravity down to a ground plane at y = 0, friction there, then rest).
using System;

namespace UnityEngine
{
    public class Rigidbody : Component
    {
        /// <summary>
        /// Mass is fixed at 1 in this stub, so Force acts like Acceleration and Impulse acts like
        /// VelocityChange, whereas Unity's Rigidbody has a settable mass that divides the first and
        /// third.
        /// </summary>
        const float Mass = 1f;

        Vector3 velocity;
        Vector3 pendingAcceleration;
        bool kinematic;
        bool sleeping;

        public Vector3 linearVelocity
        {
            get => velocity;
            set
            {
                velocity = value;
                if (value.sqrMagnitude > 0f) sleeping = false;
            }
        }

        public Vector3 angularVelocity { get; set; }
        public bool useGravity { get; set; } = true;
        /// <summary>
        /// In this stub the value is only stored and nothing reads it; a body that sinks below y =
        /// 0 is lifted back in a single step, whereas Unity caps how fast it pushes bodies out of
        /// overlaps.
        /// </summary>
        public float maxDepenetrationVelocity { get; set; } = 10f;

        public bool isKinematic
        {
            get => kinematic;
            set
            {
                if (kinematic && !value) sleeping = false;
                kinematic = value;
            }
        }

        public Vector3 position
        {
            get => transform.position;
            set => transform.position = value;
        }

        public Quaternion rotation
        {
            get => transform.rotation;
            set => transform.rotation = value;
        }

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            if (kinematic) return;
            switch (mode)
            {
                case ForceMode.Force: pendingAcceleration = pendingAcceleration + force / Mass; break;
                case ForceMode.Acceleration: pendingAcceleration = pendingAcceleration + force; break;
                case ForceMode.Impulse: velocity = velocity + force / Mass; break;
                default: velocity = velocity + force; break;
            }
            sleeping = false;
        }

        public void WakeUp()
        {
            sleeping = false;
        }

        internal void Step(float dt)
        {
            Vector3 v = velocity + pendingAcceleration * dt;
            pendingAcceleration = Vector3.zero;
            if (kinematic || sleeping) return;

            if (useGravity) v = v + new Vector3(0f, Physics.Gravity * dt, 0f);
            transform.position = transform.position + v * dt;
            Vector3 w = angularVelocity;
            if (w.sqrMagnitude > 1e-8f)
            {
                float speed = w.magnitude;
                transform.rotation = Quaternion.AngleAxis(speed * dt * 57.29578f, w / speed) * transform.rotation;
            }

            float bottom = Bottom();
            if (bottom < 1e-3f)
            {
                if (bottom < 0f) transform.position = transform.position + new Vector3(0f, -bottom, 0f);
                float keep = MathF.Max(0f, 1f - 6f * dt);
                v = new Vector3(v.x * keep, MathF.Max(v.y, 0f), v.z * keep);
                w = w * keep;
                if (v.sqrMagnitude < 0.0025f && w.sqrMagnitude < 0.01f)
                {
                    v = Vector3.zero;
                    w = Vector3.zero;
                    sleeping = true;
                }
            }
            velocity = v;
            angularVelocity = w;
        }

        // Lowest point of the enabled colliders attached to this body, or its position when it has none.
        float Bottom()
        {
            float bottom = float.PositiveInfinity;
            foreach (Collider c in GetComponentsInChildren<Collider>())
            {
                if (c.enabled && ReferenceEquals(c.attachedRigidbody, this)) bottom = MathF.Min(bottom, c.WorldShape().Min.y);
            }
            return float.IsPositiveInfinity(bottom) ? transform.position.y : bottom;
        }
    }
}

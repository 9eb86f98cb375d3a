// Stand-in for the Unity engine (UnityEngine): colliders, Rigidbody, Collision and a plain physics step (bodies move by velocity; overlaps that begin send OnTriggerEnter / OnCollisionEnter).
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }

    public class Collider : Component
    {
        internal bool _enabled = true;
        public bool enabled { get { return _enabled; } set { _enabled = value; } }
        public bool isTrigger { get; set; }
        public Rigidbody attachedRigidbody
        {
            get
            {
                for (var t = transform; t != null; t = t._parent)
                {
                    var rb = t._gameObject.GetComponent<Rigidbody>();
                    if (rb != null) return rb;
                }
                return null;
            }
        }
        /// <summary>
        /// Every collider is reduced to an axis-aligned box around this local box, so spheres and
        /// capsules collide as boxes and a MeshCollider as a unit cube, where Unity tests the exact
        /// shapes.
        /// </summary>
        internal virtual void LocalBox(out Vector3 center, out Vector3 size) { center = Vector3.zero; size = Vector3.one; }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        internal override void LocalBox(out Vector3 c, out Vector3 s) { c = center; s = size; }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        internal override void LocalBox(out Vector3 c, out Vector3 s) { c = center; s = Vector3.one * (radius * 2); }
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public int direction { get; set; } = 1;
        internal override void LocalBox(out Vector3 c, out Vector3 s)
        {
            c = center;
            float d = radius * 2, h = Mathf.Max(height, d);
            s = direction == 0 ? new Vector3(h, d, d) : direction == 2 ? new Vector3(d, d, h) : new Vector3(d, h, d);
        }
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public bool isKinematic { get; set; }
        public bool useGravity { get; set; } = true;
        public float mass { get; set; } = 1f;
        public Vector3 position { get { return transform.position; } set { transform.position = value; } }
        public Quaternion rotation { get { return transform.rotation; } set { transform.rotation = value; } }

        /// <summary>
        /// Torque is scaled by mass alone, where Unity uses the body's inertia tensor.
        /// </summary>
        public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force) { angularVelocity += Scaled(torque, mode); }
        public void MoveRotation(Quaternion rot) { transform.rotation = rot; }

        Vector3 Scaled(Vector3 v, ForceMode mode)
        {
            switch (mode)
            {
                case ForceMode.Impulse: return v / mass;
                case ForceMode.VelocityChange: return v;
                case ForceMode.Acceleration: return v * Time.fixedDeltaTime;
                default: return v * (Time.fixedDeltaTime / mass);
            }
        }
    }

    public class Collision
    {
        public Collider collider { get; internal set; }
        public Rigidbody rigidbody { get; internal set; }
        public GameObject gameObject { get { return collider.gameObject; } }
        public Transform transform { get { return rigidbody != null ? rigidbody.transform : collider.transform; } }
        public Vector3 relativeVelocity { get; internal set; }
    }

    public static class Physics
    {
        static HashSet<(int, int)> touching = new HashSet<(int, int)>();

        internal static void Reset() { touching.Clear(); }

        internal static void Step(float dt)
        {
            var cols = new List<(Collider c, Rigidbody rb, Vector3 min, Vector3 max)>();
            foreach (var go in EngineHost.LiveObjects(true))
                foreach (var comp in go._components.ToArray())
                {
                    if (comp is Rigidbody rb && !rb.isKinematic && !rb._destroyed)
                    {
                        var t = rb.transform;
                        // Velocity is never changed by this step, since useGravity and drag are
                        // ignored, where Unity applies gravity to non-kinematic bodies that use
                        // it.
                        t.position += rb.velocity * dt;
                        var w = rb.angularVelocity;
                        if (w != Vector3.zero) t.rotation = Quaternion.AngleAxis(w.magnitude * dt * Mathf.Rad2Deg, w.normalized) * t.rotation;
                    }
                }
            foreach (var go in EngineHost.LiveObjects(true))
                foreach (var comp in go._components)
                    if (comp is Collider c && c._enabled && !c._destroyed)
                    {
                        Vector3 min, max;
                        Bounds(c, out min, out max);
                        cols.Add((c, c.attachedRigidbody, min, max));
                    }
            var now = new HashSet<(int, int)>();
            var begun = new List<(Collider a, Collider b, Rigidbody ra, Rigidbody rb)>();
            for (int i = 0; i < cols.Count; i++)
                for (int j = i + 1; j < cols.Count; j++)
                {
                    var a = cols[i]; var b = cols[j];
                    if ((a.rb == null && b.rb == null) || a.rb == b.rb) continue;
                    if (a.max.x < b.min.x || b.max.x < a.min.x || a.max.y < b.min.y || b.max.y < a.min.y || a.max.z < b.min.z || b.max.z < a.min.z) continue;
                    var key = (a.c.GetInstanceID(), b.c.GetInstanceID());
                    now.Add(key);
                    if (!touching.Contains(key)) begun.Add((a.c, b.c, a.rb, b.rb));
                }
            touching = now;
            // Only overlaps that begin this step send messages; no Stay or Exit messages are sent,
            // and bodies are never pushed apart or have their velocities changed, unlike Unity's
            // contact response.
            foreach (var p in begun)
            {
                if (p.a.isTrigger || p.b.isTrigger)
                {
                    Send(p.a, p.ra, "OnTriggerEnter", p.b);
                    Send(p.b, p.rb, "OnTriggerEnter", p.a);
                }
                else if ((p.ra != null && !p.ra.isKinematic) || (p.rb != null && !p.rb.isKinematic))
                {
                    var va = p.ra != null ? p.ra.velocity : Vector3.zero;
                    var vb = p.rb != null ? p.rb.velocity : Vector3.zero;
                    Send(p.a, p.ra, "OnCollisionEnter", new Collision { collider = p.b, rigidbody = p.rb, relativeVelocity = vb - va });
                    Send(p.b, p.rb, "OnCollisionEnter", new Collision { collider = p.a, rigidbody = p.ra, relativeVelocity = va - vb });
                }
            }
        }

        static void Send(Collider c, Rigidbody rb, string message, object arg)
        {
            if (!Object.Alive(c)) return;
            EngineHost.SendToObject(c._gameObject, message, arg);
            if (rb != null && rb._gameObject != c._gameObject) EngineHost.SendToObject(rb._gameObject, message, arg);
        }

        static void Bounds(Collider c, out Vector3 min, out Vector3 max)
        {
            Vector3 center, size;
            c.LocalBox(out center, out size);
            var t = c.transform;
            min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
            max = -min;
            for (int i = 0; i < 8; i++)
            {
                var corner = center + Vector3.Scale(size * 0.5f, new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1));
                var w = t.TransformPoint(corner);
                min = Vector3.Min(min, w);
                max = Vector3.Max(max, w);
            }
        }
    }
}

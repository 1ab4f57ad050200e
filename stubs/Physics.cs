// Stand-in for Unity (not the engine): plain physics with boxes that never rotate, bodies that
// fall and land on static colliders, ray and sphere casts, and trigger messages.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.PlayerLoop;

namespace UnityEngine
{
    public class PhysicsMaterial : Object { }

    public class Collider : Component
    {
        public bool isTrigger;
        public bool enabled = true;
        internal virtual (Vector3 min, Vector3 max) Bounds() => (transform.position, transform.position);
    }

    public class BoxCollider : Collider
    {
        public Vector3 center = Vector3.zero, size = Vector3.one;

        internal override (Vector3 min, Vector3 max) Bounds()
        {
            // Only the object's own position and localScale are used and rotation is ignored,
            // whereas Unity's BoxCollider follows the full world transform, including parent scale
            // and rotation.
            Vector3 c = transform.position + Vector3.Scale(center, transform.localScale);
            Vector3 s = Vector3.Scale(size, transform.localScale) * 0.5f;
            Vector3 half = new Vector3(MathF.Abs(s.x), MathF.Abs(s.y), MathF.Abs(s.z));
            return (c - half, c + half);
        }
    }

    public enum ForceMode { Force = 0, Impulse = 1 }

    [Flags]
    public enum RigidbodyConstraints { None = 0, FreezeRotation = 112, FreezeAll = 126 }

    public class Rigidbody : Component
    {
        public Vector3 velocity, angularVelocity;
        public float mass = 1f;
        public bool isKinematic, useGravity = true, freezeRotation;
        public RigidbodyConstraints constraints;

        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }
        public void MoveRotation(Quaternion rot) => rotation = rot;

        // As in Unity, a force waits for the next physics step: velocity shows it only after that.
        internal Vector3 pending;

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force) =>
            pending += mode == ForceMode.Impulse ? force / mass : force / mass * Time.fixedDeltaTime;
    }

    public struct Ray
    {
        public Vector3 origin, direction;
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
    }

    public struct RaycastHit
    {
        public float distance;
        public Vector3 point, normal;
        public Collider collider;
        public Transform transform => collider.transform;
    }

    public static class Physics
    {
        static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask) =>
            Cast(origin, direction, 0f, maxDistance, layerMask, out _);

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask) =>
            Cast(origin, direction, 0f, maxDistance, layerMask, out hitInfo);

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) =>
            Cast(ray.origin, ray.direction, 0f, maxDistance, -1, out hitInfo);

        // The sphere is cast as a ray against each box grown by the radius.
        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance) =>
            Cast(origin, direction, radius, maxDistance, -1, out hitInfo);

        static List<Collider> Colliders() => Object.Find<Collider>().Where(c => c.enabled).ToList();

        // Nearest hit on an active collider in the mask, triggers included; a query that starts
        // inside a collider does not hit it.
        static bool Cast(Vector3 origin, Vector3 direction, float radius, float maxDistance, int layerMask, out RaycastHit hit)
        {
            hit = default;
            // Growing the box by the radius on every axis leaves square corners, so near an edge
            // or corner this reports hits that a Unity sphere cast, whose swept shape is rounded,
            // would miss.
            Vector3 d = direction.normalized, grow = Vector3.one * radius;
            foreach (Collider c in Colliders())
            {
                if ((layerMask & 1 << c.gameObject.layer) == 0) continue;
                var (lo, hi) = c.Bounds();
                lo -= grow;
                hi += grow;
                if (origin.x > lo.x && origin.x < hi.x && origin.y > lo.y && origin.y < hi.y && origin.z > lo.z && origin.z < hi.z) continue;
                if (Enter(origin, d, lo, hi, hit.collider ? hit.distance : maxDistance, out float t, out int axis))
                {
                    Vector3 normal = Vector3.zero;
                    normal[axis] = -MathF.Sign(d[axis]);
                    hit = new RaycastHit { distance = t, point = origin + d * t, normal = normal, collider = c };
                }
            }
            return hit.collider;
        }

        static bool Enter(Vector3 o, Vector3 d, Vector3 lo, Vector3 hi, float max, out float tMin, out int axis)
        {
            tMin = 0f;
            axis = -1;
            float tMax = max;
            for (int i = 0; i < 3; i++)
            {
                if (MathF.Abs(d[i]) < 1e-8f)
                {
                    if (o[i] < lo[i] || o[i] > hi[i]) return false;
                    continue;
                }
                float t1 = (lo[i] - o[i]) / d[i], t2 = (hi[i] - o[i]) / d[i];
                if (t1 > t2) (t1, t2) = (t2, t1);
                if (t1 >= tMin) { tMin = t1; axis = i; }
                tMax = MathF.Min(tMax, t2);
                if (tMin > tMax) return false;
            }
            return axis >= 0;
        }

        static bool Overlap((Vector3 min, Vector3 max) a, (Vector3 min, Vector3 max) b) =>
            a.min.x < b.max.x && a.max.x > b.min.x && a.min.y < b.max.y && a.max.y > b.min.y && a.min.z < b.max.z && a.max.z > b.min.z;

        static Rigidbody Body(Collider c)
        {
            for (Transform t = c.transform; t != null; t = t.parent)
                if (t.GetComponent<Rigidbody>() is Rigidbody rb) return rb;
            return null;
        }

        // One fixed step: gravity, movement, landing on static colliders, then trigger messages.
        internal static void Step(float dt)
        {
            List<Collider> colliders = Colliders();
            // Static colliders have no body, so nothing in this step moves them.
            var floors = colliders.Where(c => !c.isTrigger && Body(c) == null).Select(c => c.Bounds()).ToList();
            foreach (Rigidbody rb in Object.Find<Rigidbody>())
            {
                Vector3 pushed = rb.pending;
                rb.pending = Vector3.zero;
                if (rb.isKinematic || rb.constraints == RigidbodyConstraints.FreezeAll) continue;
                rb.velocity += pushed;
                // Gravity is fixed at 9.81 straight down; Unity takes it from the settable
                // Physics.gravity.
                if (rb.useGravity) rb.velocity.y -= 9.81f * dt;
                Vector3 move = rb.velocity * dt;
                Collider own = rb.GetComponent<Collider>();
                bool landed = false;
                if (own != null && move.y < 0f)
                {
                    var (lo, hi) = own.Bounds();
                    foreach (var (clo, chi) in floors)
                    {
                        bool across = lo.x + move.x < chi.x && hi.x + move.x > clo.x && lo.z + move.z < chi.z && hi.z + move.z > clo.z;
                        // Only downward motion onto the top face of a static box is stopped;
                        // sideways and upward moves and contacts between bodies pass straight
                        // through, whereas Unity resolves contacts in every direction.
                        if (across && lo.y >= chi.y - 1e-4f && lo.y + move.y < chi.y)
                        {
                            move.y = chi.y - lo.y;
                            landed = true;
                        }
                    }
                }
                rb.transform.position += move;
                if (landed) rb.velocity.y = 0f;
            }

            var now = new HashSet<(Collider, Collider)>();
            var boxes = colliders.Select(c => (collider: c, bounds: c.Bounds(), moving: Body(c) != null)).ToList();
            for (int i = 0; i < boxes.Count; i++)
                for (int j = i + 1; j < boxes.Count; j++)
                {
                    var (a, b) = (boxes[i], boxes[j]);
                    if ((a.collider.isTrigger || b.collider.isTrigger) && a.collider.gameObject != b.collider.gameObject
                        && (a.moving || b.moving) && Overlap(a.bounds, b.bounds))
                        now.Add((a.collider, b.collider));
                }
            foreach (var (a, b) in now) Touch(a, b, touching.Contains((a, b)) ? "OnTriggerStay" : "OnTriggerEnter");
            // A pair whose collider left the simulation (inactive, disabled, destroyed) drops out with no exit.
            foreach (var (a, b) in touching.Where(p => !now.Contains(p) && colliders.Contains(p.Item1) && colliders.Contains(p.Item2)).ToList())
                Touch(a, b, "OnTriggerExit");
            touching = now;
        }

        static void Touch(Collider a, Collider b, string message)
        {
            Host.Send(a.gameObject, message, b);
            Host.Send(b.gameObject, message, a);
        }

        internal static void Clear() => touching.Clear();
    }
}

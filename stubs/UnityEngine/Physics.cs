// Stand-in for Unity's physics (PhysX): axis-aligned colliders, CharacterController, Rigidbody,
// overlap and ray queries, trigger messages and resting on ground.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public struct Bounds
    {
        public Vector3 min, max;
        public Bounds(Vector3 center, Vector3 size) { min = center - size / 2; max = center + size / 2; }
        public Vector3 center => (min + max) / 2;

        public bool Intersects(Bounds o) =>
            min.x <= o.max.x && max.x >= o.min.x && min.y <= o.max.y && max.y >= o.min.y && min.z <= o.max.z && max.z >= o.min.z;

        public bool Contains(Vector3 p) =>
            p.x > min.x && p.x < max.x && p.y > min.y && p.y < max.y && p.z > min.z && p.z < max.z;

        public Vector3 ClosestPoint(Vector3 p) => new Vector3(
            Mathf.Clamp(p.x, min.x, max.x), Mathf.Clamp(p.y, min.y, max.y), Mathf.Clamp(p.z, min.z, max.z));
    }

    public abstract class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;
        public abstract Bounds bounds { get; }
        internal bool Live => enabled && !destroyed && gameObject.activeInHierarchy;
    }

    public class BoxCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public Vector3 size = Vector3.one;
        /// <summary>
        /// The transform's rotation and scale are ignored here, unlike Unity, whose collider bounds
        /// follow both.
        /// </summary>
        public override Bounds bounds => new Bounds(transform.position + center, size);
    }

    /// <summary>A box of the given size.</summary>
    public class MeshCollider : Collider
    {
        public Vector3 size = Vector3.one;
        public override Bounds bounds => new Bounds(transform.position, size);
    }

    public class ControllerColliderHit
    {
        public Vector3 normal { get; internal set; }
    }

    public class CharacterController : Collider
    {
        public Vector3 center = Vector3.zero;
        public float radius = 0.5f;
        public float height = 2f;
        public float stepOffset = 0.3f;
        public float slopeLimit = 45f;
        public bool isGrounded { get; private set; }
        public Vector3 velocity { get; private set; }

        public override Bounds bounds =>
            new Bounds(transform.position + center, new Vector3(radius * 2, Mathf.Max(height, radius * 2), radius * 2));

        /// <summary>
        /// Only tops of solid colliders below stop the motion here, so walls and ceilings are
        /// passed through, unlike Unity, and no CollisionFlags are returned.
        /// </summary>
        public void Move(Vector3 motion)
        {
            Vector3 start = transform.position;
            float startBottom = bounds.min.y;
            transform.position = start + motion;
            isGrounded = false;
            foreach (var ground in Physics.Solids().Where(c => c.gameObject != gameObject))
            {
                Bounds me = bounds, b = ground.bounds;
                bool footprint = me.min.x <= b.max.x && me.max.x >= b.min.x && me.min.z <= b.max.z && me.max.z >= b.min.z;
                // Lands on a top its bottom reached: crossed during the move, or sunk into with the centre above.
                bool reached = me.min.y <= b.max.y && (startBottom >= b.max.y - 0.01f || me.center.y >= b.max.y);
                if (!footprint || !reached || motion.y > 0) continue;
                transform.position += new Vector3(0, b.max.y - me.min.y, 0);
                isGrounded = true;
                // The normal is always straight up here, whereas Unity reports the normal of the
                // surface actually touched.
                var hit = new ControllerColliderHit { normal = Vector3.up };
                StandIn.SendToObject(gameObject, "OnControllerColliderHit", hit);
            }
            velocity = Time.deltaTime > 0 ? (transform.position - start) / Time.deltaTime : Vector3.zero;
        }
    }

    public enum ForceMode { Impulse }

    [Flags]
    public enum RigidbodyConstraints { None = 0, FreezePositionX = 2, FreezePositionY = 4, FreezeRotationX = 16 }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public float mass = 1f;
        public float drag;
        public float angularDrag = 0.05f;
        public bool isKinematic;
        public bool useGravity = true;
        public RigidbodyConstraints constraints;

        public Vector3 position { get => transform.position; set => transform.position = value; }

        /// <summary>Impulse: the force divided by the mass is added to the velocity at once.</summary>
        public void AddForce(Vector3 force, ForceMode mode) => velocity += force / mass;

        /// <summary>
        /// Only X and Y position freezing is applied; rotation flags such as FreezeRotationX have
        /// no effect in this stub.
        /// </summary>
        Vector3 Frozen(Vector3 v)
        {
            if ((constraints & RigidbodyConstraints.FreezePositionX) != 0) v.x = 0;
            if ((constraints & RigidbodyConstraints.FreezePositionY) != 0) v.y = 0;
            return v;
        }

        internal void Simulate(float dt)
        {
            if (isKinematic) return;
            velocity *= Mathf.Clamp01(1f - drag * dt);
            Vector3 before = Frozen(velocity);
            if (useGravity) velocity += Physics.gravity * dt;
            velocity = Frozen(velocity);
            var own = GetComponent<Collider>();
            position += (before + velocity) * 0.5f * dt;
            if (velocity.y > 0) return;
            foreach (var ground in Physics.Solids().Where(c => c.gameObject != gameObject && !(c is CharacterController)))
            {
                Bounds b = ground.bounds;
                float bottom = own != null ? own.bounds.min.y : position.y;
                Vector3 p = own != null ? own.bounds.center : position;
                bool above = p.x >= b.min.x && p.x <= b.max.x && p.z >= b.min.z && p.z <= b.max.z && p.y >= b.max.y;
                if (above && bottom < b.max.y)
                {
                    position += new Vector3(0, b.max.y - bottom, 0);
                    // Landing zeroes the horizontal velocity as well here, unlike Unity, where
                    // horizontal motion continues subject to friction.
                    velocity = Vector3.zero;
                }
            }
        }
    }

    public static class Physics
    {
        public static Vector3 gravity = new Vector3(0, -9.81f, 0);
        public const int DefaultRaycastLayers = -5;

        internal static IEnumerable<Collider> All() =>
            StandIn.LiveObjects().Where(g => g.activeInHierarchy).SelectMany(g => g.components.ToList()).OfType<Collider>().Where(c => c.Live);

        internal static IEnumerable<Collider> Solids() => All().Where(c => !c.isTrigger);

        static bool InMask(Collider c, int mask) => (mask & (1 << c.gameObject.layer)) != 0;

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = DefaultRaycastLayers) =>
            All().Where(c => InMask(c, layerMask) && (c.bounds.ClosestPoint(position) - position).magnitude <= radius).ToArray();

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) =>
            Raycast(origin, direction, out _, maxDistance, layerMask);

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers) =>
            Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask);

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            hitInfo = default;
            direction = direction.normalized;
            bool found = false;
            foreach (var c in All().Where(c => InMask(c, layerMask)))
            {
                Bounds b = c.bounds;
                if (b.Contains(origin) || !Slab(origin, direction, b, out float t, out Vector3 normal) || t > maxDistance) continue;
                if (found && t >= hitInfo.distance) continue;
                hitInfo = new RaycastHit { collider = c, distance = t, point = origin + direction * t, normal = normal };
                found = true;
            }
            return found;
        }

        /// <summary>Entry distance of a ray into a box, and the normal of the face it enters.</summary>
        static bool Slab(Vector3 o, Vector3 d, Bounds b, out float tEnter, out Vector3 normal)
        {
            tEnter = 0f; normal = Vector3.zero;
            float tExit = float.PositiveInfinity;
            float[] os = { o.x, o.y, o.z }, ds = { d.x, d.y, d.z }, mins = { b.min.x, b.min.y, b.min.z }, maxs = { b.max.x, b.max.y, b.max.z };
            for (int i = 0; i < 3; i++)
            {
                if (MathF.Abs(ds[i]) < 1e-8f)
                {
                    if (os[i] < mins[i] || os[i] > maxs[i]) return false;
                    continue;
                }
                float t1 = (mins[i] - os[i]) / ds[i], t2 = (maxs[i] - os[i]) / ds[i];
                float sign = -1f;
                if (t1 > t2) { (t1, t2) = (t2, t1); sign = 1f; }
                if (t1 > tEnter)
                {
                    tEnter = t1;
                    normal = Vector3.zero;
                    if (i == 0) normal.x = sign; else if (i == 1) normal.y = sign; else normal.z = sign;
                }
                tExit = MathF.Min(tExit, t2);
                if (tEnter > tExit) return false;
            }
            return true;
        }
    }
}

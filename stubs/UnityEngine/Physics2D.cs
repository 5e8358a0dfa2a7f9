// Stand-in for the Unity engine: Rigidbody2D integrating velocity, gravity, damping and forces each fixed
// step (no collisions), the colliders as data, and a 3D Physics whose raycasts find nothing.
using System;
using System.Linq;

namespace UnityEngine
{
    public enum ForceMode2D { Force = 0, Impulse = 1 }
    public enum RigidbodyType2D { Dynamic = 0, Kinematic = 1, Static = 2 }
    public enum CollisionDetectionMode2D { Discrete = 0, Continuous = 1 }

    /// <summary>A 2D body: Dynamic ones fall and carry their velocity, Kinematic ones move only by velocity or MovePosition.</summary>
    public class Rigidbody2D : Component
    {
        static readonly Vector2 Gravity = new Vector2(0f, -9.81f);
        const float Mass = 1f;
        const float Inertia = 1f;

        Vector2 force;
        float torque;
        bool hasMoveTarget;
        Vector2 moveTarget;

        public RigidbodyType2D bodyType { get; set; } = RigidbodyType2D.Dynamic;
        public Vector2 linearVelocity { get; set; }
        /// <summary>Degrees per second.</summary>
        public float angularVelocity { get; set; }
        public float gravityScale { get; set; } = 1f;
        public float linearDamping { get; set; }
        public float angularDamping { get; set; } = 0.05f;
        public bool freezeRotation { get; set; }
        public bool simulated { get; set; } = true;
        public CollisionDetectionMode2D collisionDetectionMode { get; set; } = CollisionDetectionMode2D.Discrete;

        /// <summary>The body's position: its transform's, in the plane.</summary>
        public Vector2 position
        {
            get => transform.position;
            set => transform.position = new Vector3(value.x, value.y, transform.position.z);
        }

        public void AddForce(Vector2 force) => AddForce(force, ForceMode2D.Force);

        /// <summary>Force: acts over the next step. Impulse: changes the velocity now.</summary>
        public void AddForce(Vector2 force, ForceMode2D mode)
        {
            if (bodyType != RigidbodyType2D.Dynamic) return;
            if (mode == ForceMode2D.Impulse) linearVelocity += force / Mass;
            else this.force += force;
        }

        public void AddTorque(float torque, ForceMode2D mode)
        {
            if (bodyType != RigidbodyType2D.Dynamic || freezeRotation) return;
            if (mode == ForceMode2D.Impulse) angularVelocity += torque / Inertia * Mathf.Rad2Deg;
            else this.torque += torque;
        }

        /// <summary>Moves the body there at the next fixed step.</summary>
        public void MovePosition(Vector2 position)
        {
            moveTarget = position;
            hasMoveTarget = true;
        }

        /// <summary>Nothing sleeps in the stand-in.</summary>
        public void WakeUp() { }

        /// <summary>One fixed step for every simulated body on an active GameObject.</summary>
        internal static void StepAll(float dt)
        {
            foreach (GameObject go in GameObject.AllObjects.ToArray())
            {
                if (go.IsDestroyed || !go.activeInHierarchy) continue;
                Rigidbody2D rb = go.GetComponent<Rigidbody2D>();
                if (rb != null && rb.simulated) rb.Step(dt);
            }
        }

        void Step(float dt)
        {
            if (bodyType == RigidbodyType2D.Static)
            {
                force = Vector2.zero;
                torque = 0f;
                hasMoveTarget = false;
                return;
            }
            if (bodyType == RigidbodyType2D.Dynamic)
            {
                linearVelocity += Gravity * (gravityScale * dt) + force * (dt / Mass);
                linearVelocity *= 1f / (1f + dt * linearDamping);
                if (!freezeRotation)
                {
                    angularVelocity += torque * dt / Inertia * Mathf.Rad2Deg;
                    angularVelocity *= 1f / (1f + dt * angularDamping);
                }
            }
            force = Vector2.zero;
            torque = 0f;

            if (hasMoveTarget)
            {
                hasMoveTarget = false;
                position = moveTarget;
            }
            else
            {
                position += linearVelocity * dt;
            }
            if (!freezeRotation && angularVelocity != 0f)
            {
                transform.rotation = Quaternion.Euler(0f, 0f, transform.rotation.eulerAngles.z + angularVelocity * dt);
            }
        }
    }

    public class PhysicsMaterial2D : Object
    {
        internal PhysicsMaterial2D() { }
    }

    /// <summary>A 2D collider as data: its world bounds follow the transform.</summary>
    public class Collider2D : Behaviour
    {
        public bool isTrigger { get; set; }
        public Vector2 offset { get; set; }
        public PhysicsMaterial2D sharedMaterial { get; set; }

        public Bounds bounds
        {
            get
            {
                Vector2 half = LocalHalfSize();
                var local = new Bounds(new Vector3(offset.x, offset.y, 0f), new Vector3(half.x * 2f, half.y * 2f, 0f));
                return Renderer.ToWorld(transform, local);
            }
        }

        internal virtual Vector2 LocalHalfSize() => Vector2.zero;
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = new Vector2(1f, 1f);

        internal override Vector2 LocalHalfSize() => size * 0.5f;
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius { get; set; } = 0.5f;

        /// <summary>The circle scales by the larger of the two scales, as the engine does.</summary>
        internal override Vector2 LocalHalfSize()
        {
            Vector3 s = transform.lossyScale;
            float k = Math.Max(Math.Abs(s.x), Math.Abs(s.y));
            float rx = s.x != 0f ? radius * k / Math.Abs(s.x) : 0f;
            float ry = s.y != 0f ? radius * k / Math.Abs(s.y) : 0f;
            return new Vector2(rx, ry);
        }
    }

    public struct ContactPoint2D
    {
        internal Vector2 Normal;

        public Vector2 normal => Normal;
    }

    /// <summary>A 2D contact report (the stand-in raises none itself).</summary>
    public class Collision2D
    {
        readonly ContactPoint2D[] contacts = new ContactPoint2D[0];
        readonly Rigidbody2D body;

        public Collision2D() { }

        internal Collision2D(Rigidbody2D rigidbody, params Vector2[] normals)
        {
            body = rigidbody;
            contacts = normals.Select(n => new ContactPoint2D { Normal = n }).ToArray();
        }

        public Rigidbody2D rigidbody => body;
        public int contactCount => contacts.Length;
        public ContactPoint2D GetContact(int index) => contacts[index];
    }

    /// <summary>A 3D collider as data.</summary>
    public class Collider : Component
    {
    }

    /// <summary>A 3D contact report (the stand-in raises none).</summary>
    public class Collision
    {
        public GameObject gameObject => null;
    }

    public struct RaycastHit
    {
        public Collider collider => null;
        public Vector3 point => Vector3.zero;
    }

    /// <summary>3D physics: there is no 3D world in the stand-in, so rays hit nothing.</summary>
    public static class Physics
    {
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default;
            return false;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default;
            return false;
        }
    }
}

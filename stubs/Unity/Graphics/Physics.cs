// Stand-in for Unity's physics classes in UnityEngine (Rigidbody, Collider, Joint, FixedJoint,
// Physics2D, RaycastHit2D). The game simulates its own 2-D physics; Unity's physics engine does not
// run here: bodies keep their settings and the velocity that forces give them, and 2-D raycasts hit
// nothing because no 2-D colliders exist in the stand-in.
namespace UnityEngine
{
    public enum ForceMode { Force = 0, Acceleration = 5, Impulse = 1, VelocityChange = 2 }

    public class Rigidbody : Component
    {
        public float mass { get; set; } = 1f;
        public bool useGravity { get; set; } = true;
        public bool isKinematic { get; set; }
        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }

        /// <summary>Impulse and VelocityChange change the velocity at once; Force and Acceleration over one fixed step (0.02 s).</summary>
        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            if (isKinematic) return;
            float m = mass > 0f ? mass : 1f;
            switch (mode)
            {
                case ForceMode.Impulse: velocity += force / m; break;
                case ForceMode.VelocityChange: velocity += force; break;
                case ForceMode.Force: velocity += force * (0.02f / m); break;
                case ForceMode.Acceleration: velocity += force * 0.02f; break;
            }
        }

        /// <summary>A sleeping body stays still until a force wakes it.</summary>
        public void Sleep() { velocity = Vector3.zero; angularVelocity = Vector3.zero; }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class Joint : Component
    {
        public Rigidbody connectedBody { get; set; }
    }

    public class FixedJoint : Joint { }

    public struct RaycastHit2D
    {
        public Vector2 point { get; set; }
        public float distance { get; set; }
    }

    public class Physics2D
    {
        /// <summary>Number of colliders hit; there are none in the stand-in.</summary>
        public static int RaycastNonAlloc(Vector2 origin, Vector2 direction, RaycastHit2D[] results, float distance, int layerMask) => 0;
    }
}

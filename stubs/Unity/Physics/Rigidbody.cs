// Stand-in for the engine's physics bodies (not the engine): plain data, nothing is simulated.
namespace UnityEngine
{
    public enum RigidbodyInterpolation { None, Interpolate }
    public enum CollisionDetectionMode { Discrete }
    public enum RigidbodyConstraints { None = 0 }
    public enum ForceMode { Force = 0 }

    /// <summary>A body's settings and state as data; its pose is its transform's.</summary>
    public partial class Rigidbody : Component
    {
        public float mass = 1f;
        public float linearDamping;
        public float angularDamping = 0.05f;
        public Vector3 linearVelocity;
        public Vector3 angularVelocity;
        public bool useGravity = true;
        public bool isKinematic;
        public bool detectCollisions = true;
        public RigidbodyInterpolation interpolation;
        public CollisionDetectionMode collisionDetectionMode;
        public RigidbodyConstraints constraints;
        public Vector3 inertiaTensor = Vector3.one;
        public Vector3 centerOfMass;
        public int solverIterations = Physics.defaultSolverIterations;
        public float maxAngularVelocity = 7f;
        public float maxDepenetrationVelocity = 10f;

        public Vector3 position { get => transform.position; set => transform.position = value; }
        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }

        /// <summary>
        /// Unity recomputes the tensor from the attached colliders, but this stub sets it back to
        /// one on each axis.
        /// </summary>
        public void ResetInertiaTensor() => inertiaTensor = Vector3.one;
        public void ResetCenterOfMass() => centerOfMass = Vector3.zero;
        public void WakeUp() { }
        /// <summary>Nothing is simulated: forces are not applied.</summary>
        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force) { }
        /// <summary>
        /// Torque is dropped as well, while Unity would change the angular velocity.
        /// </summary>
        public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force) { }
    }

    public partial class ArticulationBody : Behaviour
    {
        public Vector3 inertiaTensor = Vector3.one;
        public Vector3 centerOfMass;

        public void ResetInertiaTensor() => inertiaTensor = Vector3.one;
        public void ResetCenterOfMass() => centerOfMass = Vector3.zero;
    }
}

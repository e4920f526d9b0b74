// Stand-in for the engine's physics joints (not the engine): plain data, nothing is simulated.
namespace UnityEngine
{
    public enum ConfigurableJointMotion { Locked, Limited, Free }
    public enum RotationDriveMode { XYAndZ, Slerp }
    public enum JointProjectionMode { None, PositionAndRotation }

    public partial struct JointDrive
    {
        public float positionSpring;
        public float positionDamper;
        public float maximumForce;
    }

    public partial struct SoftJointLimit
    {
        public float limit;
        public float bounciness;
        public float contactDistance;
    }

    public partial struct SoftJointLimitSpring
    {
        public float spring;
        public float damper;
    }

    public partial class Joint : Component
    {
        public Rigidbody connectedBody;
        /// <summary>
        /// Only stored. Unity computes connectedAnchor itself while this is true.
        /// </summary>
        public bool autoConfigureConnectedAnchor = true;
        public Vector3 anchor;
        public Vector3 connectedAnchor;
        public Vector3 axis = Vector3.right;
        /// <summary>
        /// The joint never breaks here. Unity removes it when these are exceeded.
        /// </summary>
        public float breakForce = float.PositiveInfinity;
        public float breakTorque = float.PositiveInfinity;
        public bool enableCollision;
        public bool enablePreprocessing = true;
        public float massScale = 1f;
        public float connectedMassScale = 1f;
    }

    public partial class ConfigurableJoint : Joint
    {
        static readonly JointDrive FreeDrive = new JointDrive { maximumForce = float.MaxValue };

        public Vector3 secondaryAxis = Vector3.up;
        public ConfigurableJointMotion xMotion = ConfigurableJointMotion.Free, yMotion = ConfigurableJointMotion.Free, zMotion = ConfigurableJointMotion.Free;
        public ConfigurableJointMotion angularXMotion = ConfigurableJointMotion.Free, angularYMotion = ConfigurableJointMotion.Free, angularZMotion = ConfigurableJointMotion.Free;
        public SoftJointLimit linearLimit, lowAngularXLimit, highAngularXLimit, angularYLimit, angularZLimit;
        public SoftJointLimitSpring linearLimitSpring, angularXLimitSpring, angularYZLimitSpring;
        public JointDrive xDrive = FreeDrive, yDrive = FreeDrive, zDrive = FreeDrive;
        public JointDrive angularXDrive = FreeDrive, angularYZDrive = FreeDrive, slerpDrive = FreeDrive;
        public RotationDriveMode rotationDriveMode;
        public Vector3 targetPosition, targetVelocity, targetAngularVelocity;
        public Quaternion targetRotation = Quaternion.identity;
        public JointProjectionMode projectionMode;
        public float projectionDistance = 0.1f;
        public float projectionAngle = 180f;
        public bool configuredInWorldSpace;
        public bool swapBodies;
    }
}

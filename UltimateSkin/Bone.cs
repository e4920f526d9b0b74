using System;
using UltimateUtilities;
using UnityEngine;
using UnityEngine.Events;
using QuaternionUtilities = UltimateSkin.QuaternionUtilities;
using Random = UnityEngine.Random;

namespace UltimateSkin
{
    /// <summary>
    /// This script handles the conversion of a transform into a virtual bone. A virtual bone differs from a regular transform bone in that it is designed to work within an armature made of nodes of type Bone instead of Transform. This
    /// gives it (optional) handedness and joint rotation order. They are conceptually similar to Unity Joints, but the designation has been changed to avoid conflict with Physics Joint APIs.
    /// </summary>
    [ExecuteInEditMode]
    public class Bone : MonoBehaviour
    {
        /// <summary>
        /// This default order is swapped by ResolvedRotationOrder when swapSecondaryAndTwistAxis is
        /// set, so code that drives or reads angles must use ResolvedRotationOrder rather than this
        /// field.
        /// </summary>
        public QuaternionUtilities.RotationOrder rotationOrder = QuaternionUtilities.RotationOrder.ZXY;
        [Tooltip("Secondary axis is subject to singularities at 90 and -90 degrees. If secondary axis needs more range than about 85 degrees, and twist (third) axis does not need more than 85 degrees, use this option. Note that to accomplish this the rotation order is modified.")]
        public bool swapSecondaryAndTwistAxis = false;
        public Handedness handedness = Handedness.Left;
        public bool useLimits = false;
        public Vector3 lowLimit = new Vector3(-90f, -90f, -90f);
        public Vector3 highLimit = new Vector3(90f, 90f, 90f);
        public bool testRotation = false;
        public Vector3 testRotationStart;
        public Vector3 testRotationEnd;
        public float testRotationTime = 2f;

        protected bool testBackward = false;
        protected float testCurrentTime = 0f;

        /// <summary>
        /// The bind data is serialized so a bound bone keeps its bind pose across scene reloads.
        /// Root, ParentBone and the blend-shape bind values are not serialized and are rebuilt by
        /// Init.
        /// </summary>
        [SerializeField] protected bool _isBound = false;
        [SerializeField] protected Matrix4x4 _bindMatrix;
        [SerializeField] protected Matrix4x4 _inverseBindMatrix;
        [SerializeField] protected Vector3 _bindPosition;
        [SerializeField] protected Vector3 _bindRotationXYZ;

        [SerializeField] protected Vector3 _bindLocalPosition;
        [SerializeField] protected Quaternion _bindLocalRotation;
        [SerializeField] protected Quaternion _inverseBindLocalRotation;

        public QuaternionUtilities.RotationOrder ResolvedRotationOrder
        {
            get
            {
                // The swap exchanges the first two letters of the order and keeps the third, e.g.
                // ZXY becomes XZY. Applying it twice returns the original order, and an order not
                // listed passes through unchanged.
                var resolvedRotationOrder = rotationOrder;
                if (swapSecondaryAndTwistAxis)
                {
                    switch (rotationOrder)
                    {
                        case QuaternionUtilities.RotationOrder.YXZ:
                            resolvedRotationOrder = QuaternionUtilities.RotationOrder.XYZ;
                            break;
                        case QuaternionUtilities.RotationOrder.YZX:
                            resolvedRotationOrder = QuaternionUtilities.RotationOrder.ZYX;
                            break;
                        case QuaternionUtilities.RotationOrder.ZYX:
                            resolvedRotationOrder = QuaternionUtilities.RotationOrder.YZX;
                            break;
                        case QuaternionUtilities.RotationOrder.ZXY:
                            resolvedRotationOrder = QuaternionUtilities.RotationOrder.XZY;
                            break;
                        case QuaternionUtilities.RotationOrder.XYZ:
                            resolvedRotationOrder = QuaternionUtilities.RotationOrder.YXZ;
                            break;
                        case QuaternionUtilities.RotationOrder.XZY:
                            resolvedRotationOrder = QuaternionUtilities.RotationOrder.ZXY;
                            break;
                    }
                }

                return resolvedRotationOrder;
            }
        }

        /// <summary>
        /// Basic bone handedness option
        /// </summary>
        public enum Handedness
        {
            Left,
            Right,
        }

        #region Bind
        /// <summary>
        /// Returns bind matrix data as a boolean value
        /// </summary>
        public bool IsBound
        {
            get { return _isBound; }
            protected set { _isBound = value; }
        }

        /// <summary>
        /// The transform matrix of the bone at bind, relative to the armature
        /// </summary>
        public Matrix4x4 BindMatrix
        {
            get { return _bindMatrix; }
            protected set { _bindMatrix = value; }
        }

        /// <summary>
        /// The inverse of the BindMatrix
        /// </summary>
        public Matrix4x4 InverseBindMatrix
        {
            get { return _inverseBindMatrix; }
            protected set { _inverseBindMatrix = value; }
        }

        /// <summary>
        /// Returns the world position of the bone at bind
        /// </summary>
        public Vector3 BindPosition
        {
            get { return _bindPosition; }
            protected set { _bindPosition = value; }
        }

        /// <summary>
        /// Returns the world rotation of the bone at bind as an Euler XYZ, expressed in degrees
        /// </summary>
        public Vector3 BindRotationXYZ
        {
            get { return _bindRotationXYZ; }
            protected set { _bindRotationXYZ = value; }
        }

        /// <summary>
        /// Returns the local position of the bone at bind
        /// </summary>
        public Vector3 BindLocalPosition
        {
            get { return _bindLocalPosition; }
            protected set { _bindLocalPosition = value; }
        }

        /// <summary>
        /// Returns the local rotation of the bone at bind
        /// </summary>
        public Quaternion BindLocalRotation
        {
            get { return _bindLocalRotation; }
            protected set { _bindLocalRotation = value; }
        }

        /// <summary>
        /// Returns the inverse local rotation of the bone at bind
        /// </summary>
        public Quaternion InverseBindLocalRotation
        {
            get { return _inverseBindLocalRotation; }
            protected set { _inverseBindLocalRotation = value; }
        }

        /// <summary>
        /// Calculates current world to armature matrix as BindMatrix and sets it as the bind point
        /// </summary>
        public void Bind()
        {
            // GetComponentInParent also checks this object, so a bone that carries a RootBone
            // itself binds relative to its own transform.
            var firstRoot = GetComponentInParent<RootBone>();
            if (firstRoot != null)
            {
                // With a root, the bind is expressed relative to the first RootBone found. Without
                // one, it is the plain world matrix.
                BindMatrix = firstRoot.transform.worldToLocalMatrix * transform.localToWorldMatrix;
            }
            else
            {
                BindMatrix = transform.localToWorldMatrix;
            }
            InverseBindMatrix = Matrix4x4.Inverse(BindMatrix);

            BindPosition = BindMatrix.GetPosition();
            // The bind rotation is stored in XYZ order because CalculateBoneBlendShapeBindMatrices
            // rebuilds the rotation with XYZ. The two orders must stay the same, or offset binds
            // rotate wrongly.
            BindRotationXYZ = QuaternionUtilities.GetAnglesRadians(BindMatrix.rotation, QuaternionUtilities.RotationOrder.XYZ) * Mathf.Rad2Deg;

            BindLocalPosition = transform.localPosition;
            BindLocalRotation = transform.localRotation;
            InverseBindLocalRotation = Quaternion.Inverse(BindLocalRotation);

            IsBound = true;

            // Init must run after the bind fields are written, because InitBoneBlendShape copies
            // them into the blend-shape bind values.
            Init();
        }

        /// <summary>
        /// Sets the current bind point to identity
        /// </summary>
        public void Unbind()
        {
            // Only the plain bind is reset here. The blend-shape bind values keep their current
            // contents until Init runs again.
            BindMatrix = Matrix4x4.identity;
            InverseBindMatrix = Matrix4x4.identity;

            BindPosition = Vector3.zero;
            BindRotationXYZ = Vector3.zero;

            BindLocalPosition = Vector3.zero;
            BindLocalRotation = Quaternion.identity;
            InverseBindLocalRotation = Quaternion.identity;

            IsBound = false;
        }

        /// <summary>
        /// Sets the transform to the bind point local position and local rotation.
        /// </summary>
        public void ResetTransformToBind()
        {
            transform.localPosition = BindLocalPosition;
            transform.localRotation = BindLocalRotation;
        }

        /// <summary>
        /// Sets the transform to the bone blend shape bind point local position and local rotation.
        /// </summary>
        public void ResetTransformToBoneBlendShapeBind()
        {
            transform.localPosition = BoneBlendShapeBindLocalPosition;
            transform.localRotation = BoneBlendShapeBindLocalRotation;
        }

        /// <summary>
        /// Helper initialization function - checks for and caches components.
        /// </summary>
        protected void Init()
        {
            InitRootAndParent();
            InitBoneBlendShape();
            InitJoint();
        }

        /// <summary>
        /// The root bone (may be itself) of the bone (or sub bone) from which this is a member.
        /// </summary>
        public RootBone Root { get; protected set; }
        /// <summary>
        /// The parent bone (or null if this has no parent bone).
        /// </summary>
        public Bone ParentBone { get; protected set; }

        /// <summary>
        /// Finds the root and parent bone components
        /// </summary>
        protected void InitRootAndParent()
        {
            // The search includes this object and inactive parents, so Root may be this bone's own
            // RootBone.
            Root = GetComponentInParent<RootBone>(true);
            if (transform.parent != null)
            {
                // The search starts at the parent so that this bone never finds itself as its own
                // parent.
                ParentBone = transform.parent.GetComponentInParent<Bone>(true);
            }
        }
        #endregion

        #region Joint
        // Though the joints can be evaluated when Joint or JointInControl are accessed directly, it is recommended to InitJoint() before the Unity component lifecycle (or other initialization) to improve performance
        /// <summary>
        /// The configurable joint for the bone whose connected body is not kinematic, or null if there is none.
        /// </summary>
        public ConfigurableJoint Joint
        {
            get
            {
                InitJoint();
                return _joint;
            }
        }

        /// <summary>
        /// True if the joint of the bone is currently acting on the character bone sub-hierarchy (otherwise false).
        /// </summary>
        public bool JointInControl
        {
            get
            {
                InitJoint();
                return _jointInControl;
            }
        }

        /// <summary>
        /// The rigidbody on the bone object, or null if there is none.
        /// </summary>
        public Rigidbody Rigidbody
        {
            get
            {
                InitJoint();
                return _rigidbody;
            }
        }

        /// <summary>
        /// True if the bone object has a rigidbody that is not kinematic.
        /// </summary>
        public bool HasRealRigidbody
        {
            get
            {
                InitJoint();
                return _hasRealRigidbody;
            }
        }

        protected ConfigurableJoint _joint;
        protected bool _jointInControl = false;
        protected Rigidbody _rigidbody;
        protected bool _hasRealRigidbody;
        protected bool _jointWasInit = false;
        protected bool _jointWasSaved = false;
        protected Quaternion _savedLocalRotation;
        protected Vector3 _currentJointTargetRotation;

        /// <summary>
        /// Optionally allows InitJoint to reevaluate components if its called again after invalidated.
        /// </summary>
        public void InvalidateJointInit()
        {
            _jointWasInit = false;
        }

        /// <summary>
        /// Initializes joint and rigidbody from components.
        /// </summary>
        protected void InitJoint()
        {
            // This result is cached after the first call. Later changes to the rigidbody's
            // kinematic flag or to the joints go unseen until InvalidateJointInit is called.
            if (!_jointWasInit)
            {
                _jointWasInit = true;

                _joint = null;
                _jointInControl = false;
                _rigidbody = GetComponent<Rigidbody>();
                _hasRealRigidbody = false;
                if (_rigidbody != null && !_rigidbody.isKinematic)
                {
                    _hasRealRigidbody = true;
                }

                ConfigurableJoint[] joints = GetComponents<ConfigurableJoint>();
                // If several joints have a non-kinematic connected body, the last one returned
                // wins.
                foreach (var joint in joints)
                {
                    if (joint.connectedBody != null && !joint.connectedBody.isKinematic)
                    {
                        _joint = joint;
                        _jointInControl = true;
                    }
                }
            }
        }

        /// <summary>
        /// Saves local transform of a jointed bone, and then resets to bind rotation (this normally only should be called by OnDisable).
        /// </summary>
        protected void SaveAndResetJointRotation()
        {
            // The save happens only for a joint in control on a non-kinematic body. This leaves
            // the bone at its blend-shape bind rotation while disabled.
            if (_jointInControl)
            {
                if (_hasRealRigidbody)
                {
                    _jointWasSaved = true;
                    _savedLocalRotation = transform.localRotation;
                    transform.localRotation = BoneBlendShapeBindLocalRotation;
                }
            }
        }

        /// <summary>
        /// Restores saved local transform of a jointed bone (this normally only should be called by OnEnable).
        /// </summary>
        protected void RestoreJointRotation()
        {
            if (_jointInControl)
            {
                if (_hasRealRigidbody)
                {
                    // The restore needs an earlier save, so a first enable does not write an
                    // uninitialised rotation.
                    if (_jointWasSaved)
                    {
                        transform.localRotation = _savedLocalRotation;
                    }
                }
            }
        }
        #endregion

        #region Rotate
        /// <summary>
        /// Simple helper function to rotate an object around the X axis
        /// </summary>
        public void RotateX(float degrees)
        {
            transform.Rotate(degrees, 0f, 0f, Space.Self);
        }

        /// <summary>
        /// Simple helper function to rotate an object around the Y axis
        /// </summary>
        public void RotateY(float degrees)
        {
            transform.Rotate(0f, degrees, 0f, Space.Self);
        }

        /// <summary>
        /// Simple helper function to rotate an object around the Z axis
        /// </summary>
        public void RotateZ(float degrees)
        {
            transform.Rotate(0f, 0f, degrees, Space.Self);
        }

        /// <summary>
        /// Checks whether two quaternions are nearly equal by their dot product.
        /// </summary>
        protected bool IsQuaternionEqual(Quaternion a, Quaternion b)
        {
            // The sum is taken in double because the tolerance of 1e-8 is finer than float
            // precision near 1. Identical unit quaternions give 1. A quaternion and its negation
            // describe the same rotation but give -1, so this test treats them as different.
            double dp = (double)a.x * b.x + (double)a.y * b.y + (double)a.z * b.z + (double)a.w * b.w;
            return dp >= 0.99999999 && dp <= 1.00000001;
        }

        /// <summary>
        /// Target rotation angles in degrees.
        /// </summary>
        public Vector3 TargetRotationAngles { get; set; }

        /// <summary>
        /// The last input angles given to SetLocalRotationAngles.
        /// </summary>
        public Vector3 LastSetRotationAngles { get; protected set; }

        /// <summary>
        /// Output of what the target rotation as set to the joint actually ended up being (otherwise zero).
        /// </summary>
        public Vector3 CurrentJointTargetRotation
        {
            get
            {
                return _currentJointTargetRotation;
            }
        }

        /// <summary>
        /// Takes input angles in degrees, and either sets them as the joint target rotation if the joint is in control, or, if there is no non-kinematic rigidbody,
        /// sets the local transform rotation with handedness and blend shape adjustment.
        /// </summary>
        /// <param name="angles">The angles to set, which can be internally transformed before application if the bone has handedness set or the transform is subject to blend shape bind transforms.</param>
        public void SetLocalRotationAngles(Vector3 angles)
        {
            // The raw input is stored before any offset or clamp is added. Replaying it later, as
            // SetBonePoseBlendShape does, does not add the offsets twice.
            LastSetRotationAngles = angles;
            InitJoint();
            if (_jointInControl && _joint != null)
            {
                // The compensation is added only until an accurate blend-shape rebind has been
                // applied through ExternalSetBoneBlendShapeSet or CompleteBoneBlendShapeSet.
                if (!_usingAccurateBoneBlendShapeRotation)
                {
                    // for quickness in use cases where the overlay is set in a way that does not interfere with manipulating the joints, just apply a compensating offset to joint rotation rather than doing an accurate recalculation.
                    angles = angles + _boneBlendLocalRotationCompensataion;
                }

                var convertedRot = Vector3.zero;

                // The pose offset is added before clamping, so the limits bound the final angle
                // including the offset.
                angles = angles + BonePoseBlendShapeRotationOffset;

                // In the joint path the clamp always applies, whether or not useLimits is set.
                // Handedness is not applied here.
                var clampedRotation = angles;
                clampedRotation.x = Mathf.Clamp(clampedRotation.x, lowLimit.x, highLimit.x);
                clampedRotation.y = Mathf.Clamp(clampedRotation.y, lowLimit.y, highLimit.y);
                clampedRotation.z = Mathf.Clamp(clampedRotation.z, lowLimit.z, highLimit.z);

                // This remaps bone axes onto the joint's XYZ target and flips the sign of one axis
                // for some orders. For example, with ZXY an input of (10, 20, 30) becomes (20, 10,
                // 30), and with XZY it becomes (20, 30, -10).
                switch (ResolvedRotationOrder)
                {
                    case QuaternionUtilities.RotationOrder.XYZ:
                        convertedRot.x = clampedRotation.z;
                        convertedRot.y = clampedRotation.y;
                        convertedRot.z = clampedRotation.x;
                        break;
                    case QuaternionUtilities.RotationOrder.XZY:
                        convertedRot.x = clampedRotation.y;
                        convertedRot.y = clampedRotation.z;
                        convertedRot.z = -clampedRotation.x;
                        break;
                    case QuaternionUtilities.RotationOrder.YXZ:
                        convertedRot.x = clampedRotation.z;
                        convertedRot.y = clampedRotation.x;
                        convertedRot.z = -clampedRotation.y;
                        break;
                    case QuaternionUtilities.RotationOrder.YZX:
                        convertedRot.x = clampedRotation.x;
                        convertedRot.y = clampedRotation.z;
                        convertedRot.z = clampedRotation.y;
                        break;
                    case QuaternionUtilities.RotationOrder.ZYX:
                        convertedRot.x = clampedRotation.x;
                        convertedRot.y = clampedRotation.y;
                        convertedRot.z = -clampedRotation.z;
                        break;
                    case QuaternionUtilities.RotationOrder.ZXY:
                        convertedRot.x = clampedRotation.y;
                        convertedRot.y = clampedRotation.x;
                        convertedRot.z = clampedRotation.z;
                        break;
                }

                // The unjittered target is kept so that jitter and ResetJitter can build on it.
                _currentJointTargetRotation = convertedRot;
                _joint.targetRotation = (QuaternionUtilities.EulerToQuaternion(convertedRot, QuaternionUtilities.RotationOrder.XYZ));
            }
            else
            {
                // A non-kinematic rigidbody without a controlling joint leaves the rotation
                // untouched, because physics owns that transform.
                if (!_hasRealRigidbody)
                {
                    angles = angles + BonePoseBlendShapeRotationOffset;

                    var correctedAngles = angles;
                    // The negation of Y and Z for right-handed bones is mirrored in Calculate, so
                    // angles read back with the same sign convention they were set with.
                    if (handedness == Handedness.Right)
                    {
                        correctedAngles.y = -correctedAngles.y;
                        correctedAngles.z = -correctedAngles.z;
                    }

                    var convertedAngles = QuaternionUtilities.EulerToQuaternion(correctedAngles, ResolvedRotationOrder);
                    // The rotation is applied on top of the blend-shape bind rotation, so zero
                    // angles put the bone at its blend-shape bind rather than the plain bind.
                    transform.localRotation = BoneBlendShapeBindLocalRotation * convertedAngles;
                }
            }
        }

        public void SetLocalTranslation()
        {
            InitJoint();

            // With a joint in control, only the connected anchor moves and the transform is left
            // to physics.
            if (_jointInControl && _joint != null)
            {
                // The pose position offset is given in the bone's local bind frame. It is rotated
                // through the bind-local rotation and the inverse blend-shape bind rotation before
                // being added to the bind position.
                if (BonePoseBlendShapePositionSet)
                {
                    // apply local pose rotation to pose position offset
                    var convertedOffset = InverseBoneBlendShapeBindMatrix.rotation * BoneBlendShapeBindLocalRotation * BonePoseBlendShapePositionOffset;
                    _joint.connectedAnchor = BoneBlendShapeBindLocalPosition + convertedOffset;
                }
                else
                {
                    _joint.connectedAnchor = BoneBlendShapeBindLocalPosition;
                }
            }
            else
            {
                if (!_hasRealRigidbody)
                {
                    // same as above
                    if (BonePoseBlendShapePositionSet)
                    {
                        var convertedOffset2 = InverseBoneBlendShapeBindMatrix.rotation * BoneBlendShapeBindLocalRotation * BonePoseBlendShapePositionOffset;
                        transform.localPosition = BoneBlendShapeBindLocalPosition + convertedOffset2;
                    }
                    else
                    {
                        transform.localPosition = BoneBlendShapeBindLocalPosition;
                    }
                }
            }
        }

        /// <summary>
        /// Takes input angles in degrees, and sets them directly to the transform's local euler angles, applying handedness.
        /// </summary>
        public void UnitySetLocalRotationAngles(Vector3 angles)
        {
            // This bypasses rotation order, bind rotation, pose offsets, limits and joints, and
            // uses Unity's own Euler convention.
            if (handedness == Handedness.Right)
            {
                // handle right handedness
                angles.y = -angles.y;
                angles.z = -angles.z;
            }

            // set local rotation angles
            transform.localEulerAngles = angles;
        }

        /// <summary>
        /// Helper function to set the rotation to zero
        /// </summary>
        public void ResetRotation()
        {
            SetLocalRotationAngles(Vector3.zero);
        }
        #endregion

        #region Bone Jitter
        [Tooltip("Add random jitter movement to the bone (only applies if using a physics joint on the bone)")]
        public bool useJitter;
        [Tooltip("The min value to use for random jitter frequency")]
        public float jitterFrequencyMin = 2f;
        [Tooltip("The max value to use for random jitter frequency")]
        public float jitterFrequencyMax = 3f;
        [Tooltip("How fast the movement is relative to the frequency. Values above 1f will result in a pause of motion between jitter movement.")]
        public float jitterSpeed = 1.1f;
        [Tooltip("Minimum amount for random jitter. Range should be 0f to 1f. Default is 0.1f. Setting to 1f will result in always reaching maximum magnitude of the jitter.")]
        public float jitterMinimum = 0.1f;
        [Tooltip("The magnitude of jitter (in degrees) to apply to primary axis of the joint")]
        public float jitterMagnitudePrimary = 2f;
        [Tooltip("The magnitude of jitter (in degrees) to apply to secondary axis of the joint")]
        public float jitterMagnitudeSecondary = 2f;
        [Tooltip("Link the jitter target to parent bone. Useful for syncing the jitter movements for multiple bones. Note that magnitudes can vary even if linked based on magnitude settings.")]
        public bool linkJitterToParent = false;
        public AnimationCurve jitterCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);

        protected float startJitterPrimary = 0f;
        protected float startJitterSecondary = 0f;
        protected float targetJitterPrimary = 0f;
        protected float targetJitterSecondary = 0f;
        protected Vector3 targetJitter;
        protected Vector3 currentJitter;
        protected float targetJitterTime = 0f;
        protected float currentJitterTimeRemaining = 0f;

        protected float jitterTime = 0f;
        protected bool jitterCycleReverse = false;

        /// <summary>
        /// Sets a bool condition to make sure jitter should not be calculated. Generally meant to be set while playing with inspector values.
        /// </summary>
        public bool TempFreezeJitter { get; set; } = false;

        /// <summary>
        /// Calculates target jitter angle based on jitter values and previous target.
        /// </summary>
        protected void JitterTargetRotation()
        {
            // When linked, this bone takes the parent's normalised values but scales them with its
            // own magnitudes below, so linked bones move in step at different sizes.
            if (linkJitterToParent && ParentBone != null)
            {
                CurrentJitterPrimary = ParentBone.CurrentJitterPrimary;
                CurrentJitterSecondary = ParentBone.CurrentJitterSecondary;
            }
            else
            {
                // currentJitterTimeRemaining starts at 0, so the first call already goes below
                // zero and starts a cycle.
                currentJitterTimeRemaining -= Time.deltaTime;
                jitterTime += Time.deltaTime;
                if (currentJitterTimeRemaining < 0)
                {
                    jitterTime = 0f;
                    targetJitterTime = UnityEngine.Random.Range(jitterFrequencyMin, jitterFrequencyMax);
                    // A period of 0 would divide by zero in the curve time below. It can come out
                    // of Random.Range when both frequency limits are 0, so 2.5 seconds is used
                    // instead.
                    if (targetJitterTime == 0)
                    {
                        targetJitterTime = 2.5f;
                    }
                    currentJitterTimeRemaining = targetJitterTime;

                    // Targets alternate in sign each cycle, starting negative. jitterMinimum keeps
                    // each target at least that far from 0, e.g. 0.1 gives a range of [0.1, 1] or
                    // [-1, -0.1].
                    if (jitterCycleReverse)
                    {
                        targetJitterPrimary = UnityEngine.Random.Range(jitterMinimum, 1f);
                        targetJitterSecondary = UnityEngine.Random.Range(jitterMinimum, 1f);
                    }
                    else
                    {
                        targetJitterPrimary = UnityEngine.Random.Range(-1f, -jitterMinimum);
                        targetJitterSecondary = UnityEngine.Random.Range(-1f, -jitterMinimum);
                    }
                    jitterCycleReverse = !jitterCycleReverse;

                    // Each cycle starts from the current value rather than 0, so motion stays
                    // continuous across cycles.
                    startJitterPrimary = CurrentJitterPrimary;
                    startJitterSecondary = CurrentJitterSecondary;
                }

                // Example: a period of 2 s and a speed of 1.1 reach curve time 1 at about 1.82 s.
                // The default ease curve then holds its end value for the rest of the cycle.
                var t = jitterCurve.Evaluate((jitterTime / targetJitterTime) * jitterSpeed);
                CurrentJitterPrimary = Mathf.Lerp(startJitterPrimary, targetJitterPrimary, t);
                CurrentJitterSecondary = Mathf.Lerp(startJitterSecondary, targetJitterSecondary, t);
            }

            // With both magnitudes at 0, the joint target is left as SetLocalRotationAngles wrote
            // it.
            if (jitterMagnitudePrimary != 0f || jitterMagnitudeSecondary != 0f)
            {
                var jitterAngle = new Vector3
                {
                    x = CurrentJitterPrimary * jitterMagnitudePrimary
                };
                // The secondary jitter goes to whichever joint axis matches the swap setting. The
                // remaining axis gets no jitter.
                if (swapSecondaryAndTwistAxis)
                {
                    jitterAngle.y = 0;
                    jitterAngle.z = CurrentJitterSecondary * jitterMagnitudeSecondary;
                }
                else
                {
                    jitterAngle.y = CurrentJitterSecondary * jitterMagnitudeSecondary;
                    jitterAngle.z = 0;
                }

                // The jitter is added in joint space to the already remapped target. This needs
                // _joint to be set, which Update checks before calling.
                _joint.targetRotation = (QuaternionUtilities.EulerToQuaternion(_currentJointTargetRotation + jitterAngle, QuaternionUtilities.RotationOrder.XYZ));
            }
        }

        /// <summary>
        /// Clears the jitter states (and resets target rotation if it was in control)
        /// </summary>
        protected void ResetJitter()
        {
            CurrentJitterPrimary = 0;
            CurrentJitterSecondary = 0;
            currentJitterTimeRemaining = 0;

            // Writing the stored unjittered target removes any jitter that is still applied.
            if (_joint != null)
            {
                _joint.targetRotation = (QuaternionUtilities.EulerToQuaternion(_currentJointTargetRotation, QuaternionUtilities.RotationOrder.XYZ));
            }
        }

        /// <summary>
        /// Current primary jitter amount from -1f to 1f (taken from the parent if linked).
        /// </summary>
        public float CurrentJitterPrimary { get; protected set; }
        /// <summary>
        /// Current secondary jitter amount from -1f to 1f (taken from the parent if linked).
        /// </summary>
        public float CurrentJitterSecondary { get; protected set; }

        /// <summary>
        /// Sets use jitter (which in some circumstances may need to be toggled) and if set to false, makes sure normal position is returned to bone.
        /// </summary>
        public void SetUseJitter(bool use)
        {
            // Nothing happens unless the value changes, so repeated calls with false do not keep
            // resetting the joint target.
            if (useJitter != use)
            {
                useJitter = use;
                if (!useJitter)
                {
                    ResetJitter();
                }
            }
        }
        #endregion

        #region Blend Shape Bones
        /// <summary>
        /// When setting blend shape binding matrices in this way, if there is a parent bone the local offset position will be calculated on top of the
        /// parent binding local position. That means that if setting multiple skeleton joints which have hierarchy, the values should not be accumulated:
        /// the top parent should have the absolute local offset the contain from their parent in 3d space, and subsequent sub-joints should have their
        /// absolute difference from the point previously set.
        /// </summary>

        /// <summary>
        /// Matrix of the blend shape bone bind. This is used for adjusting bind pose values in the character hierarchy to correspond to a blend shape whose resulting
        /// bind pose does not have the exact same hierarchy of a normal bone.
        /// </summary>
        public Matrix4x4 BoneBlendShapeBindMatrix { get; protected set; }
        /// <summary>
        /// Inverted BoneBlendShapeBindMatrix
        /// </summary>
        public Matrix4x4 InverseBoneBlendShapeBindMatrix { get; protected set; }
        /// <summary>
        /// BoneBlendShapeBindLocalPosition
        /// </summary>
        public Vector3 BoneBlendShapeBindLocalPosition { get; internal set; }
        /// <summary>
        /// BoneBlendShapeBindLocalRotation
        /// </summary>
        public Quaternion BoneBlendShapeBindLocalRotation { get; protected set; }
        /// <summary>
        /// InverseBoneBlendShapeBindLocalRotation
        /// </summary>
        public Quaternion InverseBoneBlendShapeBindLocalRotation { get; protected set; }

        /// <summary>
        /// Offset to actual modified position of transform bone
        /// </summary>
        public Vector3 BoneBlendShapePositionOffset { get; protected set; }
        /// <summary>
        /// Offset to actual modified rotation of transform bone
        /// </summary>
        public Vector3 BoneBlendShapeRotationOffset { get; protected set; }

        public UnityEvent<Bone> OnBoneBlendShapeChanged
        {
            get
            {
                return _onBoneBlendShapeChanged;
            }
        }

        /// <summary>
        /// Returns if adjusting bind bone positions are currently dirty
        /// </summary>
        protected bool boneBlendShapeDirty = false;
        /// <summary>
        /// If bind position or rotations were actually changed this transfer
        /// </summary>
        protected bool boneBlendShapeBindChanged = false;
        /// <summary>
        /// Reset the hierarchy bind positions for accurately mapping blend shapes to a different hierarchy
        /// </summary>
        protected void InitBoneBlendShape()
        {
            // This runs from every Init, including each OnEnable. The blend-shape bind returns to
            // the plain bind, while the stored offsets remain and take effect only after the
            // calculate and complete steps.
            BoneBlendShapeBindMatrix = BindMatrix;
            InverseBoneBlendShapeBindMatrix = InverseBindMatrix;
            BoneBlendShapeBindLocalPosition = BindLocalPosition;
            BoneBlendShapeBindLocalRotation = BindLocalRotation;
            InverseBoneBlendShapeBindLocalRotation = InverseBindLocalRotation;
        }

        /// <summary>
        /// This does not apply changes immediately, it calculates a pending bind pose which should be completed in application just before late update
        /// stage.
        /// </summary>
        /// <param name="positionOffset">The position offset to the bind pose for this bone</param>
        /// <param name="rotationOffset">The rotation offset to the bind pose for this bone</param>
        public void SetBoneBlendShape(Vector3 positionOffset, Vector3 rotationOffset)
        {
            BoneBlendShapePositionOffset = positionOffset;
            BoneBlendShapeRotationOffset = rotationOffset;
            // The change is only marked here. CalculateBoneBlendShapeBindMatrices,
            // CalculateBoneBlendShapeBindLocal and CompleteBoneBlendShapeSet must run in that
            // order to apply it.
            boneBlendShapeDirty = true;
            // Listeners are notified at once, before the bind is recalculated.
            _onBoneBlendShapeChanged.Invoke(this);
        }

        /// <summary>
        /// Clears any current offsets to the bind pose
        /// </summary>
        public bool ClearBoneBlendShape()
        {
            if (BoneBlendShapePositionOffset != Vector3.zero)
            {
                BoneBlendShapePositionOffset = Vector3.zero;
                boneBlendShapeDirty = true;
            }
            if (BoneBlendShapeRotationOffset != Vector3.zero)
            {
                BoneBlendShapeRotationOffset = Vector3.zero;
                boneBlendShapeDirty = true;
            }

            // we're not holding a reference to the overlay, so we can't clear it from here and need to publish this result for another class to take action rather than acting directly
            if (boneBlendShapeDirty)
            {
                _onBoneBlendShapeChanged.Invoke(this);
            }

            // This also returns true when an earlier change is still pending, even if the offsets
            // were already zero.
            return boneBlendShapeDirty;
        }

        public Vector3 SaveAnglesDegrees { get; set; }

        public void CaptureSaveAnglesDegrees()
        {
            SaveAnglesDegrees = LastSetRotationAngles;
        }

        /// <summary>
        /// Calculates the bind matrix in terms of armature space (note: currently not applicable to multiple roots, which would need something with a root wrapper under another root to accomplish - this being the case, there may be a mismatch between calculated and actual local pos
        /// and rot when there is no parent root as the expected default is to use parent local rotation and current local position as opposed to absolute.
        /// </summary>
        public void CalculateBoneBlendShapeBindMatrices(bool force = false)
        {
            // The angles are captured on every call, dirty or not, so CompleteBoneBlendShapeSet
            // can re-pose the bone on the new bind.
            SaveAnglesDegrees = LastSetRotationAngles;

            if (boneBlendShapeDirty || force)
            {
                if (BoneBlendShapePositionOffset != Vector3.zero || BoneBlendShapeRotationOffset != Vector3.zero)
                {
                    // The offsets add to the bind values directly. For example, a bind position of
                    // (0, 1, 0) with an offset of (0, 0.1, 0) gives (0, 1.1, 0). This matrix is
                    // built with unit scale.
                    BoneBlendShapeBindMatrix = Matrix4x4.TRS(_bindPosition + BoneBlendShapePositionOffset, QuaternionUtilities.EulerToQuaternion(_bindRotationXYZ + BoneBlendShapeRotationOffset, QuaternionUtilities.RotationOrder.XYZ), Vector3.one);
                    InverseBoneBlendShapeBindMatrix = Matrix4x4.Inverse(BoneBlendShapeBindMatrix);
                }
                else
                {
                    // Zero offsets reuse BindMatrix unchanged, including any scale it holds.
                    BoneBlendShapeBindMatrix = BindMatrix;
                    InverseBoneBlendShapeBindMatrix = InverseBindMatrix;
                }
            }
        }

        /// <summary>
        /// Calculates a new set of local transform bind data for use in current characterization, generally can/should be done at the start of a matrix change completion stage (or earlier), and the results applied at LateUpdate or later.
        /// </summary>
        /// <returns>Returns true if the data has changed from this process (should update other transform bind data elements referencing it if true).</returns>
        public bool CalculateBoneBlendShapeBindLocal()
        {
            boneBlendShapeBindChanged = false;
            // Here the variable holds whether this bone or its parent bone has a pending change. A
            // parent's rebind moves the child's local bind even when the child's own offsets are
            // unchanged.
            bool jointInControl = boneBlendShapeDirty;

            var inverseParentBindMat = Matrix4x4.identity;
            if (ParentBone != null)
            {
                // This reads the parent's dirty flag, so it must run before the parent's
                // CompleteBoneBlendShapeSet clears it.
                jointInControl = jointInControl | ParentBone.boneBlendShapeDirty;

                if (jointInControl)
                {
                    // The parent's blend-shape matrix is only used when a change is pending.
                    // Otherwise identity stands in.
                    inverseParentBindMat = ParentBone.InverseBoneBlendShapeBindMatrix;
                }
            }

            if (jointInControl)
            {
                boneBlendShapeBindChanged = true;

                // Local = parent inverse × own matrix. For example, a parent at (0, 1, 0) and this
                // bone at (0, 1.5, 0), both unrotated, give a local position of (0, 0.5, 0). With
                // no parent bone, the armature-space matrix is taken as local.
                var newLocalMatrix = inverseParentBindMat * BoneBlendShapeBindMatrix;

                BoneBlendShapeBindLocalPosition = newLocalMatrix.GetPosition();
                BoneBlendShapeBindLocalRotation = newLocalMatrix.rotation;
                InverseBoneBlendShapeBindLocalRotation = Quaternion.Inverse(BoneBlendShapeBindLocalRotation);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Allows for a caller to set the bone blend shape bind (which it has either externally or internally derived) and sets the transform and joints
        /// (if present) to finish the update at a stage prior to LateUpdate stage.
        /// </summary>
        public void ExternalSetBoneBlendShapeSet(Vector3 positionOffset, Vector3 rotationOffset, Vector3 newLocalBindPosition, Quaternion newLocalBindRotation, Matrix4x4 newInverseBoneBlendShapeBindMatrix)
        {
            BoneBlendShapePositionOffset = positionOffset;
            BoneBlendShapeRotationOffset = rotationOffset;

            BoneBlendShapeBindLocalPosition = newLocalBindPosition;
            BoneBlendShapeBindLocalRotation = newLocalBindRotation;
            // Only the inverse matrix is taken here. BoneBlendShapeBindMatrix and
            // InverseBoneBlendShapeBindLocalRotation keep their previous values.
            InverseBoneBlendShapeBindMatrix = newInverseBoneBlendShapeBindMatrix;

            // This reads the cached joint fields without calling InitJoint, so it depends on Init
            // having run, as OnEnable does. A ConfigurableJoint requires a Rigidbody on the same
            // object, so _rigidbody is set whenever a joint is in control.
            if (_jointInControl)
            {
                _usingAccurateBoneBlendShapeRotation = true;

                var connectedBody = _joint.connectedBody;
                var tempLocalRot = transform.localRotation;
                var tempLocalPos = transform.localPosition;
                // Reassigning connectedBody makes the joint recapture its starting pose. It is
                // reassigned while the transform sits at the new bind, so the joint rests at the
                // new bind.
                _joint.connectedBody = null;
                transform.localPosition = newLocalBindPosition;
                transform.localRotation = newLocalBindRotation;
                _joint.connectedBody = connectedBody;

                if (BonePoseBlendShapePositionSet)
                {
                    // apply local pose rotation to pose position offset
                    var convertedOffset = InverseBoneBlendShapeBindMatrix.rotation * BoneBlendShapeBindLocalRotation * BonePoseBlendShapePositionOffset;
                    _joint.connectedAnchor = newLocalBindPosition + convertedOffset;
                }
                else
                {
                    _joint.connectedAnchor = newLocalBindPosition;
                }

                // The live pose is put back so the rebind does not snap the bone visibly.
                transform.localRotation = tempLocalRot;
                transform.localPosition = tempLocalPos;
                // Not sure about this test - it seems to work smoother, but not sure if it has any other effects?
                _rigidbody.WakeUp();
            }
            else
            {
                if (!_hasRealRigidbody)
                {
                    // same as above
                    if (BonePoseBlendShapePositionSet)
                    {
                        var convertedOffset2 = InverseBoneBlendShapeBindMatrix.rotation * BoneBlendShapeBindLocalRotation * BonePoseBlendShapePositionOffset;
                        transform.localPosition = BoneBlendShapeBindLocalPosition + convertedOffset2;
                    }
                    else
                    {
                        transform.localPosition = BoneBlendShapeBindLocalPosition;
                    }
                    // The saved angles are replayed so the rotation is rebuilt on top of the new
                    // bind rotation.
                    SetLocalRotationAngles(SaveAnglesDegrees);
                }
            }
        }

        /// <summary>
        /// Completes any pending update of the bones bind pose
        /// </summary>
        public void CompleteBoneBlendShapeSet()
        {
            // The flag is cleared first, so a pending mark clears even when nothing changed.
            // Children must have run CalculateBoneBlendShapeBindLocal before this.
            boneBlendShapeDirty = false;
            if (boneBlendShapeBindChanged)
            {
                if (_jointInControl)
                {
                    _usingAccurateBoneBlendShapeRotation = true;

                    var connectedBody = _joint.connectedBody;
                    var tempLocalRot = transform.localRotation;
                    var tempLocalPos = transform.localPosition;
                    _joint.connectedBody = null;
                    transform.localPosition = BoneBlendShapeBindLocalPosition;
                    transform.localRotation = BoneBlendShapeBindLocalRotation;
                    _joint.connectedBody = connectedBody;

                    if (BonePoseBlendShapePositionSet)
                    {
                        // apply local pose rotation to pose position offset
                        var convertedOffset = InverseBoneBlendShapeBindMatrix.rotation * BoneBlendShapeBindLocalRotation * BonePoseBlendShapePositionOffset;
                        _joint.connectedAnchor = BoneBlendShapeBindLocalPosition + convertedOffset;
                    }
                    else
                    {
                        _joint.connectedAnchor = BoneBlendShapeBindLocalPosition;
                    }

                    // In edit mode the transform stays at the new bind instead of returning to the
                    // live pose.
                    if (Application.isPlaying)
                    {
                        transform.localRotation = tempLocalRot;
                        transform.localPosition = tempLocalPos;
                    }
                    // Not sure about this test - it seems to work smoother, but not sure if it has any other effects?
                    _rigidbody.WakeUp();
                }
                else
                {
                    if (!_hasRealRigidbody)
                    {
                        // same as above
                        if (BonePoseBlendShapePositionSet)
                        {
                            var convertedOffset2 = InverseBoneBlendShapeBindMatrix.rotation * BoneBlendShapeBindLocalRotation * BonePoseBlendShapePositionOffset;
                            transform.localPosition = BoneBlendShapeBindLocalPosition + convertedOffset2;
                        }
                        else
                        {
                            transform.localPosition = BoneBlendShapeBindLocalPosition;
                        }
                        // The angles captured by CalculateBoneBlendShapeBindMatrices are reapplied
                        // on the new bind.
                        SetLocalRotationAngles(SaveAnglesDegrees);
                    }
                }

                boneBlendShapeBindChanged = false;
            }
        }

        public bool BonePoseBlendShapePositionSet { get; protected set; } = false;
        public bool BonePoseBlendShapeRotationSet { get; protected set; } = false;

        /// <summary>
        /// Offset to actual modified position of transform bone
        /// </summary>
        public Vector3 BonePoseBlendShapePositionOffset { get; protected set; }
        /// <summary>
        /// Offset to actual modified rotation of transform bone
        /// </summary>
        public Vector3 BonePoseBlendShapeRotationOffset { get; protected set; }

        /// <summary>
        /// Less accurate, but allowing for dynamic Unity updates, this adds a rotation offset to compensate joint rotation.
        /// </summary>
        public Vector3 _boneBlendLocalRotationCompensataion;
        /// <summary>
        /// When true, the compensating joint rotation offset is not applied
        /// </summary>
        protected bool _usingAccurateBoneBlendShapeRotation = false;

        protected UnityEvent<Bone> _onBoneBlendShapeChanged = new UnityEvent<Bone>();

        /// <summary>
        /// Subscribe to instructions for updating bone mappings when using Unity local pose offsets.
        /// </summary>
        public UnityEvent<Bone> OnBonePoseBlendShapeChanged
        {
            get
            {
                // This guards against the field being null, so subscribers always get an event
                // instance.
                if (_onBonePoseBlendShapeChanged == null)
                {
                    _onBonePoseBlendShapeChanged = new UnityEvent<Bone>();
                }
                return _onBonePoseBlendShapeChanged;
            }
        }

        protected UnityEvent<Bone> _onBonePoseBlendShapeChanged = new UnityEvent<Bone>();

        /// <summary>
        /// Sets the pose offset to any movement calculations, this can be used to add axis balance adjustments post modifier effects
        /// </summary>
        /// <param name="positionOffset">The position offset local to bind pose local rotation of the bone</param>
        /// <param name="rotationOffset">The rotation offset from the bind pose in euler degrees</param>
        public void SetBonePoseBlendShape(Vector3 positionOffset, Vector3 rotationOffset)
        {
            BonePoseBlendShapePositionOffset = positionOffset;
            // The flag must be set before SetLocalTranslation, which reads it to decide whether to
            // apply the offset.
            BonePoseBlendShapePositionSet = BonePoseBlendShapePositionOffset != Vector3.zero;
            SetLocalTranslation();
            BonePoseBlendShapeRotationOffset = rotationOffset;
            BonePoseBlendShapeRotationSet = BonePoseBlendShapeRotationOffset != Vector3.zero;
            // Replaying the raw last input applies the new rotation offset once, because
            // SetLocalRotationAngles adds the offset itself.
            SetLocalRotationAngles(LastSetRotationAngles);
            _onBonePoseBlendShapeChanged.Invoke(this);
        }

        public void ClearBonePoseBlendShape()
        {
            if (BonePoseBlendShapePositionOffset != Vector3.zero)
            {
                BonePoseBlendShapePositionOffset = Vector3.zero;
                BonePoseBlendShapePositionSet = false;
                SetLocalTranslation();
            }
            if (BonePoseBlendShapeRotationOffset != Vector3.zero)
            {
                BonePoseBlendShapeRotationOffset = Vector3.zero;
                BonePoseBlendShapeRotationSet = false;
                SetLocalRotationAngles(LastSetRotationAngles);
            }
            // Listeners are notified even when nothing was cleared.
            _onBonePoseBlendShapeChanged.Invoke(this);
        }
        #endregion

        #region Calculation
        public Matrix4x4 CurrentMatrix { get; protected set; }
        public Matrix4x4 ChangeMatrix { get; protected set; }
        public Quaternion CurrentLocalRotation { get; protected set; }
        public Vector3 CurrentAnglesDegrees { get; set; }

        public Vector3 ClampAngles(Vector3 inputAngles)
        {
            var clampedAngles = inputAngles;
            clampedAngles.x = Mathf.Clamp(inputAngles.x, lowLimit.x, highLimit.x);
            clampedAngles.y = Mathf.Clamp(inputAngles.y, lowLimit.y, highLimit.y);
            clampedAngles.z = Mathf.Clamp(inputAngles.z, lowLimit.z, highLimit.z);
            return clampedAngles;
        }
        public Vector3 CurrentAnglesDegreesClamped
        {
            get
            {
                return ClampAngles(CurrentAnglesDegrees);
            }
        }

        public Vector3 CurrentAnglesDegreesRounded
        {
            get
            {
                var currRounded = CurrentAnglesDegrees;
                currRounded.x = Mathf.Round(currRounded.x);
                // Rounding can give negative zero, e.g. Round(-0.3). Negative zero equals 0, so
                // the assignment turns it into +0, which displays as 0 rather than -0.
                if (currRounded.x == -0)
                {
                    currRounded.x = 0;
                }
                currRounded.y = Mathf.Round(currRounded.y);
                if (currRounded.y == -0)
                {
                    currRounded.y = 0;
                }
                currRounded.z = Mathf.Round(currRounded.z);
                if (currRounded.z == -0)
                {
                    currRounded.z = 0;
                }

                return currRounded;
            }
        }

        public bool ExternallyUpdated { get; protected set; }
        /// <summary>
        /// Marks the bone as externally updated and captures the current world matrix and local rotation.
        /// </summary>
        public void PrepCalculate()
        {
            // Nothing in this class clears this flag, so once it is set the edit-mode update in
            // Update stops for this bone.
            ExternallyUpdated = true;

            CurrentMatrix = transform.localToWorldMatrix;
            CurrentLocalRotation = transform.localRotation;
        }

        protected void InternalPrepCalculate()
        {
            CurrentMatrix = transform.localToWorldMatrix;
            CurrentLocalRotation = transform.localRotation;
        }

        /// <summary>
        /// Calculates the net world change from the bone blend shape bind and the current local angles in degrees. Assumes current world matrix has already been prepped.
        /// </summary>
        public void Calculate()
        {
            // ChangeMatrix is the net transform from the blend-shape bind to the current matrix
            // prepared by PrepCalculate or InternalPrepCalculate.
            ChangeMatrix = CurrentMatrix * InverseBoneBlendShapeBindMatrix;

            // The angles are taken relative to the blend-shape bind rotation in the resolved
            // order, the same frame SetLocalRotationAngles writes in. They therefore include any
            // pose rotation offset that was added there.
            var rawAngles = QuaternionUtilities.GetAnglesRadians(InverseBoneBlendShapeBindLocalRotation * CurrentLocalRotation, ResolvedRotationOrder) * Mathf.Rad2Deg;

            var correctedAngles = rawAngles;
            if (handedness == Handedness.Right)
            {
                correctedAngles.y = -correctedAngles.y;
                correctedAngles.z = -correctedAngles.z;
            }

            CurrentAnglesDegrees = correctedAngles;
        }

        /// <summary>
        /// Runs internalprepcalculate and calculate quickly (useful for setting axis still and recalculating for check matrix)
        /// </summary>
        public void ForceRecalculate()
        {
            InternalPrepCalculate();
            Calculate();
        }
        #endregion

        #region Utility
        /// <summary>
        /// Bone limits check (if enabled)
        /// </summary>
        public bool CheckAndFixLimits()
        {
            var didEdit = false;
            // Joint-driven bones are skipped because SetLocalRotationAngles already clamps their
            // joint target.
            if (useLimits && !_jointInControl)
            {
                var clampedAngles = CurrentAnglesDegrees;

                if (CurrentAnglesDegrees.x < lowLimit.x)
                {
                    clampedAngles.x = lowLimit.x;
                    didEdit = true;
                }
                else if (CurrentAnglesDegrees.x > highLimit.x)
                {
                    clampedAngles.x = highLimit.x;
                    didEdit = true;
                }

                if (CurrentAnglesDegrees.y < lowLimit.y)
                {
                    clampedAngles.y = lowLimit.y;
                    didEdit = true;
                }
                else if (CurrentAnglesDegrees.y > highLimit.y)
                {
                    clampedAngles.y = highLimit.y;
                    didEdit = true;
                }

                if (CurrentAnglesDegrees.z < lowLimit.z)
                {
                    clampedAngles.z = lowLimit.z;
                    didEdit = true;
                }
                else if (CurrentAnglesDegrees.z > highLimit.z)
                {
                    clampedAngles.z = highLimit.z;
                    didEdit = true;
                }

                if (didEdit)
                {
                    // The current angles include the pose rotation offset, which
                    // SetLocalRotationAngles adds again, so it is taken off first.
                    SetLocalRotationAngles(clampedAngles - BonePoseBlendShapeRotationOffset);
                    // The bone is recalculated so CurrentAnglesDegrees reflects the corrected pose
                    // before the caller reads it.
                    InternalPrepCalculate();
                    Calculate();
                }
            }
            return didEdit;
        }

        /// <summary>
        /// Helper function to animate test rotation values between start and end - limits need to be enabled separately.
        /// </summary>
        public void UpdateTest()
        {
            // This acts only in play mode. Each leg lasts testRotationTime, and the direction
            // flips when the time passes it, giving a back-and-forth motion.
            if (testRotation && Application.isPlaying)
            {
                testCurrentTime += Time.deltaTime;
                if (testCurrentTime > testRotationTime)
                {
                    testCurrentTime = 0f;
                    testBackward = !testBackward;
                }

                Vector3 testValue;
                if (testBackward)
                {
                    testValue = Vector3.Lerp(testRotationEnd, testRotationStart, animationCurve.Evaluate((testCurrentTime / testRotationTime)));
                }
                else
                {
                    testValue = (Vector3.Lerp(testRotationStart, testRotationEnd, animationCurve.Evaluate((testCurrentTime / testRotationTime))));
                }

                SetLocalRotationAngles(testValue);
            }
        }
        #endregion

        #region Component Lifecycle
        /// <summary>
        /// Confirm bone connection data on low-level lifecycle events.
        /// </summary>
        protected void OnEnable()
        {
            // Init runs on every enable, re-caching components and resetting the blend-shape bind
            // to the plain bind.
            Init();
            if (Application.isPlaying)
            {
                RestoreJointRotation();
            }
        }

        protected void OnDisable()
        {
            if (Application.isPlaying)
            {
                // The joint rotation is saved only in play mode, so editing in the editor does not
                // store or reset joint poses.
                SaveAndResetJointRotation();
            }
        }
        #endregion

        #region Update
        protected AnimationCurve animationCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);

        /// <summary>
        /// Jitter if appropriate while playing, and otherwise check limits and execute process necessary for this bone component (only if not externally updated).
        /// </summary>
        protected void Update()
        {
            if (Application.isPlaying)
            {
                // The jitter relies on _joint having been cached by Init. It does not call
                // InitJoint itself.
                if (_joint != null && useJitter)
                {
                    if (!TempFreezeJitter)
                    {
                        JitterTargetRotation();
                    }
                }
            }

            // With ExecuteInEditMode, this path keeps angles and limits current while editing,
            // unless something else has claimed the bone through PrepCalculate.
            if (!Application.isPlaying)
            {
                if (!ExternallyUpdated)
                {
                    UpdateTest();
                    InternalPrepCalculate();
                    Calculate();
                    CheckAndFixLimits();
                }
            }
        }
        #endregion
    }
}

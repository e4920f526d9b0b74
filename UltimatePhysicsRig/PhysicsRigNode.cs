/*
 * Each node wraps one bone of a physics rig and keeps serialized settings for the Rigidbody, the
 * ConfigurableJoint to the nearest ancestor body, an optional kinematic control object, a capsule
 * or prefab collider, collision debugging and jitter. The node pushes these settings onto its
 * connected GameObject through Sync methods. Property setters store a value only when it changes
 * and then call the matching Sync method, so the components follow the fields. Bone Euler angles
 * are mapped to the joint's primary, secondary and twist targets according to the bone's rotation
 * order. Posing by PID must run StartTryAlignToTargetAngles, then TryAlignToTargetAngles once or
 * more, then FinishTryAlignToTargetAngles. Teardown removes joints before the Rigidbody they
 * depend on.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System;
using UnityEngine;
using UnityEngine.Events;
using UltimateSkin;
using UltimateUtilities;


namespace UltimatePhysicsRig {
	/// <summary>
	/// One rig node. Most Sync methods read settings from Rig without a null check, so the managing
	/// object must be a PhysicsRig when they run. Teardown, pinning and collider settings are
	/// handled per node, while spring, control and debug values come from the rig.
	/// </summary>
	[Serializable]
	public class PhysicsRigNode : BonePoseNode {
		/// <summary>
		/// This is the number of decimal places Round keeps when a computed collider or anchor
		/// value is compared with the value already on a component. It is static, so one value
		/// applies to every node. With 5, the values 0.1234567 and 0.1234571 both round to 0.12346,
		/// so no write happens.
		/// </summary>
		public static int roundToDigits = 5;

		/// <summary>
		/// SyncCollider turns this into the sign of the capsule centre shift: None gives 0, Pos
		/// gives +1 and Neg gives -1.
		/// </summary>
		public enum CenterOffset {
			None,
			Pos,
			Neg
		}
		/// <summary>
		/// SyncCollider casts this to int and writes it to CapsuleCollider.direction. The order X,
		/// Y, Z must therefore stay 0, 1, 2 to match the capsule axis indices.
		/// </summary>
		public enum Direction {
			X,
			Y,
			Z
		}
		/// <summary>
		/// This is the runtime switch read by ProcessComply. It is not saved with the node's
		/// serialized data.
		/// </summary>
		[System.NonSerialized]
		public bool complyEnabled;
		/// <summary>
		/// This is the angle difference between target and present pose on one axis at which
		/// ProcessComply starts acting on that axis. The test is inclusive at both +range and
		/// -range.
		/// </summary>
		[System.NonSerialized]
		public float complyRange = 5;
		/// <summary>
		/// ProcessComply multiplies this by Time.fixedDeltaTime to get the Lerp fraction for each
		/// step, so higher values pull the target to the present pose faster.
		/// </summary>
		[System.NonSerialized]
		public float complySpeed = 10;

		/// <summary>
		/// Both constructors only forward to BonePoseNode. The first takes the rig that Rig later
		/// casts back, and the second copies from another node.
		/// </summary>
		public PhysicsRigNode(PhysicsRig physicsRig) : base(physicsRig) {}
		public PhysicsRigNode(PhysicsRigNode copyFrom) : base(copyFrom) {}

		// Get the PhysicsRig which manages this node
		public PhysicsRig Rig {
			get {
				// The `as` cast yields null when the manager is not a PhysicsRig, and callers that
				// dereference Rig directly then fail.
				return _manager as PhysicsRig;
			}
		}
		
		#region reference objects
		/// <summary>
		/// SyncJoint creates this joint on the connected object and links it to the nearest
		/// ancestor Rigidbody. It stays null for a node with no such ancestor, and SyncControl uses
		/// that null to treat the node as the root.
		/// </summary>
		[SerializeField]
		[HideInInspector]
		protected ConfigurableJoint _connectedJoint = null;
		// The ConfigurableJoint attached to the connected gameObject
		public ConfigurableJoint ConnectedJoint {
			get {
				return _connectedJoint;
			}
		}
		public override GameObject ConnectedGameObject {
			get {
				return base.ConnectedGameObject;
			}
			// Only a real change of object clears the joint reference. Assigning the same object
			// again keeps the existing joint.
			protected set {
				if (_connectedGameObject != value) {
					_connectedGameObject = value;
					// a newly generated connected object will not have an attached ConfigurableJoint, therefore setting _connectedJoint to null 
					_connectedJoint = null;
				}
			}
		}
		// Destroys the components added to this node by PhysicsRigNode
		protected override void DestroyConnectedGameObjectComponents() {
			// Does nothing when no object is connected. GetComponents removes every
			// ConfigurableJoint on the object, not only _connectedJoint, so a control joint that
			// SyncControl placed on the node itself is removed in the same pass.
			if (_connectedGameObject != null) {
				// destroy joints before rigidbodies
				var joints = _connectedGameObject.GetComponents<ConfigurableJoint>();
				foreach (var j in joints) {
					DestroyComponent(j);
				}

				// force delete rigidbodyoverride first since it references rigidbody
				var rigidbodyOverride = _connectedGameObject.GetComponent<RigidbodyOverride>();
				DestroyComponent(rigidbodyOverride);

				// delete rigidbody after joints
				var rigidbody = _connectedGameObject.GetComponent<Rigidbody>();
				DestroyComponent(rigidbody);
				
				// delete capsule collider
				var collider = _connectedGameObject.GetComponent<CapsuleCollider>();
				DestroyComponent(collider);

				// delete collider ignore component
				var ignoreNearbyColliders = _connectedGameObject.GetComponent<IgnoreNearbyColliders>();
				DestroyComponent(ignoreNearbyColliders);	

				// delete collision debug component
				var collisionDebug = _connectedGameObject.GetComponent<CollisionDebug>();
				DestroyComponent(collisionDebug);	

				// delete collider prefab child
				DestroyColliderGameObject();

				// invalidate bone init
				var bone = this._connectedGameObject.GetComponent<Bone>();
				if (bone != null) {
					bone.InvalidateJointInit();
				}

				// perform this last
				base.DestroyConnectedGameObjectComponents();
			}
		}
		// Destroys this PhysicsRigNode and its components
		public override void Destroy() {
			// The base teardown runs first. The control object and the collider prefab instance
			// are separate GameObjects, so each is removed afterwards, and each removal still asks
			// the manager whether it may be destroyed.
			base.Destroy();
			DestroyControl();
			DestroyColliderGameObject();
		}

		/// <summary>
		/// Invoked after this PhysicsRigNode has finished its SetBoneAngles() routine
		/// </summary>
		public UnityEvent<PhysicsRigNode> OnSetBoneAngles {
			// The event is created on the first read. Until some listener asks for it, the field
			// stays null, and SetBoneAngles then skips invocation through the null-conditional
			// call.
			get {
				if (onSetBoneAngles == null) {
					onSetBoneAngles = new UnityEvent<PhysicsRigNode>();
				}
				return onSetBoneAngles;
			}
		}
		protected UnityEvent<PhysicsRigNode> onSetBoneAngles = null;
		/// <summary>
		/// Sets this node's local rotation to boneAnglesToSet. Invokes OnSetBoneAngles afterwards.
		/// </summary>
		public override void SetBoneAngles() {
			// Angles are clamped to the bone's limits before use. The first axis letter of the
			// rotation order becomes twist, the middle one secondary and the last one primary. For
			// example, with ZXY and angles (10, 20, 30), secondary = 10, primary = 20 and twist =
			// 30. The fields are written directly, so SyncJointDrivePositionRotation is not
			// triggered. Without a bone nothing happens, and the event does not fire.
			var bone = ConnectedBone;
			if (bone != null) {
				boneAnglesToSet = bone.ClampAngles(boneAnglesToSet);
				switch (bone.rotationOrder) {
				case QuaternionUtilities.RotationOrder.XYZ:
					_jointDriveTargetRotationTwist = boneAnglesToSet.x;
					_jointDriveTargetRotationSecondary = boneAnglesToSet.y;
					_jointDriveTargetRotationPrimary = boneAnglesToSet.z;
					break;
				case QuaternionUtilities.RotationOrder.XZY:
					_jointDriveTargetRotationTwist = boneAnglesToSet.x;
					_jointDriveTargetRotationPrimary = boneAnglesToSet.y;
					_jointDriveTargetRotationSecondary = boneAnglesToSet.z;
					break;
				case QuaternionUtilities.RotationOrder.YXZ:
					_jointDriveTargetRotationSecondary = boneAnglesToSet.x;
					_jointDriveTargetRotationTwist = boneAnglesToSet.y;
					_jointDriveTargetRotationPrimary = boneAnglesToSet.z;
					break;
				case QuaternionUtilities.RotationOrder.YZX:
					_jointDriveTargetRotationPrimary = boneAnglesToSet.x;
					_jointDriveTargetRotationTwist = boneAnglesToSet.y;
					_jointDriveTargetRotationSecondary = boneAnglesToSet.z;
					break;
				case QuaternionUtilities.RotationOrder.ZXY:
					_jointDriveTargetRotationSecondary = boneAnglesToSet.x;
					_jointDriveTargetRotationPrimary = boneAnglesToSet.y;
					_jointDriveTargetRotationTwist = boneAnglesToSet.z;
					break;
				case QuaternionUtilities.RotationOrder.ZYX:
					_jointDriveTargetRotationPrimary = boneAnglesToSet.x;
					_jointDriveTargetRotationSecondary = boneAnglesToSet.y;
					_jointDriveTargetRotationTwist = boneAnglesToSet.z;
					break;
				}
				// The clamped angles become the setpoint that TryAlignToTargetAngles and
				// ProcessComply later compare the present pose against.
				bone.TargetRotationAngles = boneAnglesToSet;
				bone.SetLocalRotationAngles(boneAnglesToSet);
				onSetBoneAngles?.Invoke(this);
			}
		}
		// Prepares for TryAlignToTargetAngles
		public void StartTryAlignToTargetAngles() {
			// The derivative state is seeded with the current angles, so the first PID step sees
			// near-zero motion instead of a jump from stale values. The integral restarts at zero.
			// FinishTryAlignToTargetAngles clears the jitter freeze again. Nodes flagged
			// _ignoreForPose skip all three stages.
			if (!_ignoreForPose) {
				lastNodeAngles = GetCurrentBoneAngles();
				integralAlignAngles = Vector3.zero;
				var bone = ConnectedBone;
				if (bone != null) {
					bone.TempFreezeJitter = true;
				}
			}
		}
		/// <summary>
		/// Sets this node's local rotation to boneAnglesToSet via PID.
		/// <para/>
		/// P: Present. I: Integral. D: Derivative.
		/// </summary>
		/// <param name="PidPresentFactor">Sets the contribution of the P aspect to the PID rotation.</param>
		/// <param name="PidIntegralFactor">Sets the contribution of the I aspect to the PID rotation.</param>
		/// <param name="PidDerivFactor">Sets the contribution of the D aspect to the PID rotation.</param>
		public void TryAlignToTargetAngles(float PidPresentFactor, float PidIntegralFactor, float PidDerivFactor) {
			// Each call adds a correction to boneAnglesToSet: P times the error, plus the running
			// integral, minus D times the rate. For example, with target 30, present 20 and P =
			// 0.5, the P term is +5. If the bone moved 1 degree since the last call and
			// fixedDeltaTime is 0.02, the rate is 50. With D = 0.1 and a damper ratio of 0.5, that
			// rate subtracts 2.5. The integral grows by I × error × dt every call and is added in
			// full each time.
			if (!_ignoreForPose) {
				var bone = ConnectedBone;
				if (bone != null) {
					Vector3 presentAngles = GetCurrentBoneAnglesClamped();
					Vector3 proportional = bone.TargetRotationAngles - presentAngles;
					Vector3 proportionalTerm = PidPresentFactor * proportional;
					integralAlignAngles += PidIntegralFactor * proportional * Time.fixedDeltaTime;
					Vector3 deriv = presentAngles - lastNodeAngles;
					
					// A per-node damper ratio of 0 means the rig's global ratio is used. It does
					// not mean zero damping. Only the local copy of the D factor is scaled.
					if (_overrideGlobalDriveDamperRatio != 0) {
						PidDerivFactor *= _overrideGlobalDriveDamperRatio;
					} else {
						PidDerivFactor *= Rig.GlobalDriveDamperRatio;
					}

					Vector3 derivativeTerm = PidDerivFactor * deriv / Time.fixedDeltaTime; // flip sign of delta below to change overshoot
					
					// This is stored before the correction is applied, so the next derivative
					// measures how far the bone moved between two consecutive calls.
					lastNodeAngles = presentAngles;
					Vector3 pidCorrection = proportionalTerm + integralAlignAngles - derivativeTerm;
					boneAnglesToSet += pidCorrection;
					boneAnglesToSet = bone.ClampAngles(boneAnglesToSet);
					// Only the bone's local rotation changes here. TargetRotationAngles and the
					// joint drive fields stay untouched until the finishing call runs
					// SetBoneAngles.
					bone.SetLocalRotationAngles(boneAnglesToSet);
				}
			}
		}
		// Finishes up TryAlignToTargetAngles
		public void FinishTryAlignToTargetAngles() {
			// SetBoneAngles writes the final PID result into the joint drive target fields. It
			// also makes that result the new TargetRotationAngles, and only then is jitter
			// released.
			if (!_ignoreForPose) {
				var bone = ConnectedBone;
				if (bone != null) {
					SetBoneAngles();
					bone.TempFreezeJitter = false;
				}
			}
		}
		/// <summary>
		/// These fields hold PID state, meaningful only between StartTryAlignToTargetAngles and
		/// FinishTryAlignToTargetAngles: the previous present angles for the derivative, and the
		/// accumulated integral term.
		/// </summary>
		protected Vector3 lastNodeAngles;
		protected Vector3 integralAlignAngles;
		/// <summary>
		/// Rotates this node to better meet target angle bounds
		/// </summary>
		public void ProcessComply() {
			// On axes where the error is smaller than complyRange, the difference is zeroed, so
			// setAngles equals the target there and equals the present angle on engaged axes. The
			// target is then moved toward the present pose. For example, with range 5, speed 10
			// and fixedDeltaTime 0.02, the fraction is 0.2. A target of 40 with a present angle of
			// 30 becomes 40 + 0.2 × (30 - 40) = 38, and SetBoneAngles stores 38 as the new target.
			if (!_ignoreForPose && complyEnabled) {
				var bone = ConnectedBone;
				if (bone != null) {
					Vector3 presentAngles = GetCurrentBoneAnglesClamped();
					Vector3 targetAngles = bone.TargetRotationAngles;
					Vector3 diffAngles = targetAngles - presentAngles;

					bool engageXcomply = diffAngles.x <= -complyRange || diffAngles.x >= complyRange;
					bool engageYcomply = diffAngles.y <= -complyRange || diffAngles.y >= complyRange;
					bool engageZcomply = diffAngles.z <= -complyRange || diffAngles.z >= complyRange;

					if (!engageXcomply) {
						diffAngles.x = 0;
					}
					if (!engageYcomply) {
						diffAngles.y = 0;
					}
					if (!engageZcomply) {
						diffAngles.z = 0;
					}
					if (engageXcomply || engageYcomply || engageZcomply) {

						Vector3 setAngles = bone.TargetRotationAngles - diffAngles; 
						// Vector3.Lerp clamps its fraction to 0..1, so when fixedDeltaTime ×
						// complySpeed reaches 1 the engaged axes snap fully to the present pose.
						Vector3 newAngles = Vector3.Lerp(targetAngles, setAngles, Time.fixedDeltaTime * complySpeed);
						boneAnglesToSet = newAngles;
						SetBoneAngles();
					}
				}
			}
		}
		// Sets the transform and velocity of this node
		public void SetTransformAndVelocity(Vector3 position, Quaternion rotation, Vector3 velocity, Vector3 angularVelocity) {
			// Velocities are written only if a Rigidbody exists, but the transform is always
			// written. Assigning transform position and rotation places the body directly rather
			// than moving it through the physics step.
			if (_connectedGameObject != null) {
				var rb = _connectedGameObject.GetComponent<Rigidbody>();
				if (rb != null) {
					rb.linearVelocity = velocity;
					rb.angularVelocity = angularVelocity;
				}
				_connectedGameObject.transform.position = position;
				_connectedGameObject.transform.rotation = rotation;
			}
		}
		// Zeroes the velocity of this node
		public void ZeroVelocity() {
			// Only linear velocity is cleared. Angular velocity is left as it is.
			if (_connectedGameObject != null) {
				var rb = _connectedGameObject.GetComponent<Rigidbody>();
				if (rb != null) {
					rb.linearVelocity = Vector3.zero;
				}
			}
		}
		#endregion
	
		#region control
		/// <summary>
		/// This is the kinematic object that the control joint pulls the node toward. SyncControl
		/// keeps it only while it is parented under the rig's ControlContainer.
		/// </summary>
		[SerializeField]
		[HideInInspector]
		protected GameObject _controlGameObject;
		/// <summary>
		/// Depending on rig.addControlJointsToNodes, this joint lives either on the node's own
		/// object, connected to the control body, or on the control object, connected to the node's
		/// body.
		/// </summary>
		[SerializeField]
		[HideInInspector]
		protected ConfigurableJoint _controlJoint;
		/// <summary>
		/// This flag says whether a control is wanted at all. When it is false, SyncControl tears
		/// the control down.
		/// </summary>
		[SerializeField]
		[HideInInspector]
		protected bool _addControl = false;
		/// <summary>
		/// When this is false, the control object and its joint are kept, but every drive spring
		/// and damper is set to 0.
		/// </summary>
		[SerializeField]
		[HideInInspector]
		protected bool _controlOn = true;
		// The GameObject to which the control joint is attached
		public GameObject ControlGameObject {
			get {
				return _controlGameObject;
			}
		}
		/// <summary>
		/// Returns true if this node's control game object is destroyable.
		/// </summary>
		public bool IsControlDestroyable() {
			// Delegates to the manager's rule for whether this object may be removed.
			return Manager.CanBeDestroyed(_controlGameObject);
		}
		// Destroys the control game object
		protected void DestroyControl() {
			// The joint is destroyed separately from the control object because, when joints are
			// added to nodes, it sits on the node's own object and would survive the control
			// object's destruction.
			if (Manager.CanBeDestroyed(_controlGameObject)) {
				if (_controlGameObject != null) {
					DestroyGameObject(_controlGameObject);
				}
				if (_controlJoint != null) {
					DestroyComponent(_controlJoint);
				}
			}
		}
		/// <summary>
		/// Fixes the ConfigurableJoint on the control GameObject after Unity domain reload
		/// </summary>
		public void FixControlJointAfterEnable() {
			// ConfigurableJoint takes its reference orientation when connectedBody is assigned.
			// The control object is therefore moved onto the connected body, the body is
			// reconnected while the two coincide, and the saved pose is then restored. The joint's
			// rest frame ends up at zero relative offset without moving the control object.
			if (_controlGameObject != null && _controlJoint != null) {
				var rb = _controlJoint.connectedBody;
				if (rb != null) {
					Vector3 backupPosition = _controlGameObject.transform.position;
					Quaternion backupRotation = _controlGameObject.transform.rotation;
					_controlJoint.connectedBody = null;
					_controlGameObject.transform.position = rb.transform.position;
					_controlGameObject.transform.rotation = rb.transform.rotation;
					_controlJoint.connectedBody = rb;
					_controlGameObject.transform.position = backupPosition;
					_controlGameObject.transform.rotation = backupRotation;
				}
			}
		}
		/// <summary>
		/// This runs in stages. It first drops a control object that is not under the current
		/// container. It then discards a joint that sits on the wrong object for the current mode.
		/// Next it creates and aligns a missing control object, adds a missing joint and finally
		/// configures the drives. When no control is wanted or no object is connected, everything
		/// is destroyed.
		/// </summary>
		public void SyncControl() {
			var rig = this.Rig;
			if (_addControl && _connectedGameObject != null) {
				if (_controlGameObject != null) {
					// Only the reference is cleared, so a new control object is created below. A
					// null container drops the reference on every sync.
					if (rig.ControlContainer == null || _controlGameObject.transform.parent != rig.ControlContainer) {
						_controlGameObject = null;
					}
				}
				if (_controlJoint != null) {
					// In node mode a joint found on the control object is removed, and one found
					// on any other object is simply forgotten. The other branch applies the mirror
					// rule.
					if (rig.addControlJointsToNodes) {
						if (_controlJoint.gameObject == _controlGameObject) {
							DestroyComponent(_controlJoint);
							_controlJoint = null;
						} else if (_controlJoint.gameObject != _connectedGameObject) {
							_controlJoint = null;
						}
					} else {
						if (_controlJoint.gameObject == _connectedGameObject) {
							DestroyComponent(_controlJoint);
							_controlJoint = null;
						} else if (_controlJoint.gameObject != _controlGameObject) {
							_controlJoint = null;
						}
					}
				}
				if (_controlGameObject == null) {
					// CreateControl may return null. In that case no joint is added either,
					// because the later step requires a control object.
					_controlGameObject = rig.CreateControl();
					if (_controlGameObject != null) {
						_controlGameObject.name = this._nodeName + "Control";
						var rb = _controlGameObject.GetComponent<Rigidbody>();
						if (rb == null) {
							rb = AddComponentTo<Rigidbody>(_controlGameObject);	
						}
						// The body is kinematic, so only scripts move the control object. The
						// joint then drags the dynamic node toward it.
						rb.isKinematic = true;
						_controlGameObject.transform.position = _connectedGameObject.transform.position;
						_controlGameObject.transform.rotation = _connectedGameObject.transform.rotation;
						// This is reached only when a joint survived the earlier checks, which
						// means a joint on the node's object in node mode. That joint is
						// reattached to the new body with a zero connected anchor.
						if (_controlJoint != null) {
							_controlJoint.autoConfigureConnectedAnchor = false;
							_controlJoint.connectedBody = rb;
							_controlJoint.connectedAnchor = Vector3.zero;
						}
					}
				} else {
					// An existing control object is re-aligned to the node only outside play mode.
					// During play it keeps whatever pose it has been given.
					if (!Application.isPlaying) {
						_controlGameObject.transform.position = _connectedGameObject.transform.position;
						_controlGameObject.transform.rotation = _connectedGameObject.transform.rotation;
					}
				}
				// In node mode the joint is added to the node's object and connected to the
				// control body. Otherwise it is added to the control object and connected to the
				// node's body. In both cases both anchors are zeroed, so the drive pulls one
				// origin onto the other.
				if (_controlGameObject != null && _controlJoint == null) {
					var rb = _controlGameObject.GetComponent<Rigidbody>();
					if (rig.addControlJointsToNodes) {
						_controlJoint = AddComponent<ConfigurableJoint>();
						_controlJoint.autoConfigureConnectedAnchor = false;
						_controlJoint.connectedBody = rb;
					} else {
						_controlJoint = AddComponentTo<ConfigurableJoint>(_controlGameObject); 
						_controlJoint.autoConfigureConnectedAnchor = false;
						_controlJoint.connectedBody = _connectedGameObject.GetComponent<Rigidbody>();
					}
					_controlJoint.anchor = Vector3.zero;
					_controlJoint.connectedAnchor = Vector3.zero;
				}
				if (_controlJoint != null) {
					// The root is recognised by having no connected joint and gets five times the
					// factor. For example, with ControlFactor 2 and ControlPositionSpring 100, the
					// root's spring is 1000 while other nodes get 200.
					float effectiveControlFactor = rig.ControlFactor;
					if (_connectedJoint == null) { // root node
						// boost positional control force on root node since root node does not have a primary connected joint
						effectiveControlFactor *= 5;
					}

					// One drive is shared by X, Y and Z. With control off, spring and damper are 0
					// but maximumForce is still set, so the joint stays in place without pulling.
					var drive = new JointDrive();
					if (_controlOn) {
						drive.positionSpring = rig.ControlPositionSpring * effectiveControlFactor;
						drive.positionDamper = rig.ControlPositionDamper * effectiveControlFactor;
					} else {
						drive.positionSpring = 0;
						drive.positionDamper = 0;
					}
					drive.maximumForce = rig.ControlPositionMaxForce * effectiveControlFactor;
					_controlJoint.xDrive = drive;
					_controlJoint.yDrive = drive;
					_controlJoint.zDrive = drive;

					// Slerp mode makes the single slerpDrive govern rotation toward the control
					// object's orientation.
					_controlJoint.rotationDriveMode = RotationDriveMode.Slerp;
					var slerpDrive = new JointDrive();
					if (_controlOn) {
						slerpDrive.positionSpring = rig.ControlRotationSpring * effectiveControlFactor;
						slerpDrive.positionDamper = rig.ControlRotationDamper * effectiveControlFactor;
					} else {
						slerpDrive.positionSpring = 0;
						slerpDrive.positionDamper = 0;
					}
					slerpDrive.maximumForce = rig.ControlRotationMaxForce * effectiveControlFactor;
					_controlJoint.slerpDrive = slerpDrive;
				}
			} else {
				DestroyControl();
			}
		}
		// Returns true if this node has an attached control joint
		public bool AddControl {
			// The order matters. The control is created or removed first, then the rig resyncs
			// joint drives in play mode, because SearchForPinAtDepth counts a node with control on
			// as pinned. Only then do listeners hear of the change. The event fires in edit mode
			// too.
			get {
				return _addControl;
			}
			set {
				if (_addControl != value) {
					_addControl = value;
					SyncControl();
					if (Application.isPlaying && this.Rig != null) {
						this.Rig.SyncJointDrive();
						this.Rig.NotifyControlChange(this);
					}
					OnAddControlChanged.Invoke(this);
				}
			}
		}
		/// Invoked after this PhysicsRigNode control status is changed.
		public UnityEvent<PhysicsRigNode> OnAddControlChanged = new UnityEvent<PhysicsRigNode>();

		// Returns true if this node's control action is on
		public bool ControlOn {
			// This mirrors AddControl. It matters only while a control exists, but the same drive
			// resync applies because pin relaxation checks AddControl && ControlOn.
			get {
				return _controlOn;
			}
			set {
				if (_controlOn != value) {
					_controlOn = value;
					SyncControl();
					if (Application.isPlaying && this.Rig != null) {
						this.Rig.SyncJointDrive();
						this.Rig.NotifyControlChange(this);
					}
					OnControlOnChanged.Invoke(this);
				}
			}
		}
		/// Invoked after this PhysicsRigNode control on status is changed.
		public UnityEvent<PhysicsRigNode> OnControlOnChanged = new UnityEvent<PhysicsRigNode>();
		#endregion

		#region pinning
		/// <summary>
		/// This is stored for pins to read. Its setter triggers no sync.
		/// </summary>
		[SerializeField]
		[HideInInspector]
		protected float _pinPowerMultiplier = 1;
		/// <summary>
		/// This is created lazily on the first registration. As a set, it counts a pin registered
		/// twice only once, and one DeregisterPin call removes it.
		/// </summary>
		protected HashSet<GameObject> registeredPins = null;

		// Returns true if this node is pinned by a PhysicsRigPin
		public bool IsPinned {
			get {
				// A null set means no pin has ever registered. An emptied set also reports false.
				if (registeredPins != null && registeredPins.Count > 0) {
					return true;
				}
				return false;
			}
		}
		// Registers this node with the given pin
		public void RegisterPin(GameObject go) {
			if (registeredPins == null) {
				registeredPins = new HashSet<GameObject>();
			}
			// Adding a pin that is already present leaves the set unchanged.
			registeredPins.Add(go);
		}
		// Deregisters this node from the given pin
		public void DeregisterPin(GameObject go) {
			if (registeredPins != null) {
				// Deregistering before any registration, or deregistering an unknown pin, does
				// nothing.
				registeredPins.Remove(go);
			}
		}
		// Defines the factor by which the PhysicsRigPin positional and rotational control forces are multiplied
		public float PinPowerMultiplier {
			get {
				return _pinPowerMultiplier;
			}
			set {
				if (_pinPowerMultiplier != value) {
					_pinPowerMultiplier = value;
				}
			}
		}
		#endregion
		
		#region collider 
		/// <summary>
		/// This is the prefab template. SyncColliderPrefab keeps one instance of it as a direct
		/// child of the connected object.
		/// </summary>
		[SerializeField]
		[HideInInspector]
		protected PhysicsRigColliderPrefab _colliderPrefab = null;
		/// <summary>
		/// The reference is kept only while the instance is parented directly under the connected
		/// object.
		/// </summary>
		[SerializeField]
		[HideInInspector]
		protected GameObject _colliderGameObject = null; // collider game object generated from prefab
		// defines the collider prefab which may be attached to this node
		public PhysicsRigColliderPrefab ColliderPrefab {
			get {
				return _colliderPrefab;
			}
			set {
				if (_colliderPrefab != value) {
					_colliderPrefab = value;
					SyncColliderPrefab();
				}
			}
		}
		// the collider object generated from collider prefab
		public GameObject ColliderGameObject {
			get {
				return _colliderGameObject;
			}
		}
		/// <summary>
		/// Returns true if this node's collider game object is destroyable.
		/// </summary>
		public bool IsColliderGameObjectDestroyable() {
			// Delegates to the manager's rule for whether this object may be removed.
			return Manager.CanBeDestroyed(_colliderGameObject);
		}

		// destroys a collider gameobject created from collider prefab
		protected void DestroyColliderGameObject() {
			// When the manager forbids destruction, the reference is kept. It is cleared only
			// after an actual destroy.
			if (_colliderGameObject != null && Manager.CanBeDestroyed(_colliderGameObject)) {
				if (_colliderGameObject != null) {
					DestroyGameObject(_colliderGameObject);
					_colliderGameObject = null;
				}
			}
		}
		// generates a collider gameobject from collider prefab, or deletes the generated gameobject and collider prefab
		public void SyncColliderPrefab() {
			// A prefab instance not parented directly under the node is forgotten, a new one is
			// created, and any other child carrying PhysicsRigColliderPrefab is destroyed as a
			// duplicate. When no prefab is set, the instance is destroyed instead. Either way the
			// ignore component is updated last, since it depends on whether a prefab or capsule
			// collider exists.
			var rig = this.Rig;
			if (_colliderPrefab != null && _connectedGameObject != null) {
				if (_colliderGameObject != null) {
					if (_colliderGameObject.transform.parent != _connectedGameObject.transform) {
						_colliderGameObject = null;
					}
				}
				if (_colliderGameObject == null) {
					// The rig builds the instance from the prefab's transform with the node's
					// transform as parent. The parent check above relies on that parenting.
					_colliderGameObject = rig.CreateGameObject(_colliderPrefab.transform, _connectedGameObject.transform);

					// cleanup multiple collider prefabs if exists
					List<GameObject> destroyList = new List<GameObject>();
					// Enumerating a Transform yields only direct children. Matches are collected
					// first and destroyed afterwards, so the hierarchy is not changed while it is
					// being iterated.
					foreach (Transform t in _connectedGameObject.transform) {
						if (t.gameObject != _colliderGameObject) {
							var script = t.GetComponent<PhysicsRigColliderPrefab>();
							if (script != null) {
								destroyList.Add(t.gameObject);
							}
						}
					}
					foreach (var go in destroyList) {
						DestroyGameObject(go);
					}

					// Only a newly created instance is reset to zero local position and rotation.
					// An existing instance keeps its local pose.
					var tf = _colliderGameObject.transform;
					tf.localPosition = Vector3.zero;
					tf.localRotation = Quaternion.identity;
				}
			} else {
				DestroyColliderGameObject();
			}
			SyncIgnoreNearbyColliders();
		}
		#endregion
	
		#region rigidbody
		/// <summary>
		/// Each node stores these values itself. SyncRigidbody and SyncRigidbodyOverride copy them
		/// onto the components.
		/// </summary>
		[SerializeField]
		[HideInInspector]
		protected float _mass = 1;
		[SerializeField]
		[HideInInspector]
		protected float _drag = 0; // linear drag
		[SerializeField]
		[HideInInspector]
		protected float _angularDrag = 0.05f;
		[SerializeField]
		[HideInInspector]
		protected bool _useOverrideInertiaTensor = true;
		[SerializeField]
		[HideInInspector]
		protected float _overrideInertiaTensor = 0.1f;
		[SerializeField]
		[HideInInspector]
		protected bool _useOverrideCenterOfMass = true;
		[SerializeField]
		[HideInInspector]
		protected Vector3 _overrideCenterOfMass;
		/// <summary>
		/// This field is not serialized, so the flag is runtime only. It combines with the rig's
		/// DisableCollision in SyncRigidbodyCollision.
		/// </summary>
		protected bool _tempDisableCollision;
		// synchronizes the mass, drag and angular drag for the connected Rigidbody
		public void SyncRigidbody() {
			// A missing Rigidbody is added. Every sync then forces the body to be dynamic, use
			// gravity, have no constraints and use discrete collision detection, overwriting any
			// manual edits. Interpolation follows the rig's UseInterpolation.
			if (_connectedGameObject != null) {
				var rb = _connectedGameObject.GetComponent<Rigidbody>();
				if (rb == null) {
					rb = AddComponent<Rigidbody>();
				}
				rb.mass = _mass;
				rb.linearDamping = _drag;
				rb.angularDamping = _angularDrag;
				rb.useGravity = true;
				rb.isKinematic = false;
				var manager = this.Manager as PhysicsRig;
				if (manager.UseInterpolation) {
					rb.interpolation = RigidbodyInterpolation.Interpolate;
				} else {
					rb.interpolation = RigidbodyInterpolation.None;
				}
				rb.collisionDetectionMode = CollisionDetectionMode.Discrete;
				rb.constraints = RigidbodyConstraints.None;
			}
		}
		// Synchronizes the inertia tensor and center of mass overrides for the connected Rigidbody
		public void SyncRigidbodyOverride() {
			// The use flags are always copied. Values are written only for enabled overrides, so a
			// disabled override leaves the component's previous value in place. For example, an
			// inertia value of 0.1 becomes the tensor (0.1, 0.1, 0.1).
			if (_connectedGameObject != null) {
				var rigidbodyOverride = _connectedGameObject.GetComponent<RigidbodyOverride>();
				if (rigidbodyOverride == null) {
					rigidbodyOverride = AddComponent<RigidbodyOverride>();
				}
				rigidbodyOverride.useOverrideInertiaTensor = _useOverrideInertiaTensor;
				if (_useOverrideInertiaTensor) {
					Vector3 inertiaTensor;
					inertiaTensor.x = _overrideInertiaTensor;
					inertiaTensor.y = _overrideInertiaTensor;
					inertiaTensor.z = _overrideInertiaTensor;
					rigidbodyOverride.overrideInertiaTensor = inertiaTensor;
				}
				rigidbodyOverride.useOverrideCenterOfMass = _useOverrideCenterOfMass;
				if (_useOverrideCenterOfMass) {
					rigidbodyOverride.overrideCenterOfMass = _overrideCenterOfMass;
				}
			}
		}
		public bool TempDisableCollision {
			get {
				return _tempDisableCollision;
			}
			set {
				// Only a real change resyncs collision detection.
				if (_tempDisableCollision != value) {
					_tempDisableCollision = value;
					SyncRigidbodyCollision();
				}
			}
		}
		// Synchronizes the detectCollisions field for the connected Rigidbody
		public void SyncRigidbodyCollision() {
			if (_connectedGameObject != null) {
				var rb = _connectedGameObject.GetComponent<Rigidbody>();
				if (rb != null) {
					// Collisions stay on only when neither this node's temporary flag nor the
					// rig-wide flag is set. A missing Rigidbody is not created here.
					rb.detectCollisions = !_tempDisableCollision && !Rig.DisableCollision;
				}
			}
		}

		// specifies the mass of this node
		public float Mass {
			get {
				return _mass;
			}
			set {
				// Each of these setters calls SyncRigidbody, which rewrites every Rigidbody
				// setting, not only the changed one.
				if (_mass != value) {
					_mass = value;
					SyncRigidbody();
				}
			}
		}
		// Specifies the drag of this node
		public float Drag {
			get {
				return _drag;
			}
			set {
				if (_drag != value) {
					_drag = value;
					SyncRigidbody();
				}
			}
		}
		// Specifies the angular drag of this node
		public float AngularDrag {
			get {
				return _angularDrag;
			}
			set {
				if (_angularDrag != value) {
					_angularDrag = value;
					SyncRigidbody();
				}
			}
		}
		// Specifies if this node uses an override inertia tensor
		public bool UseOverrideInertiaTensor {
			get {
				return _useOverrideInertiaTensor;
			}
			set {
				// These setters resync the RigidbodyOverride component, which holds the inertia
				// tensor and centre of mass overrides.
				if (_useOverrideInertiaTensor != value) {
					_useOverrideInertiaTensor = value;
					SyncRigidbodyOverride();
				}
			}
		}
		// specifies the override inertia tensor for this node
		public float OverrideInertiaTensor {
			get {
				return _overrideInertiaTensor;
			}
			set {
				if (_overrideInertiaTensor != value) {
					_overrideInertiaTensor = value;
					SyncRigidbodyOverride();
				}
			}
		}
		// Specifies if this node uses an override center of mass
		public bool UseOverrideCenterOfMass {
			get {
				return _useOverrideCenterOfMass;
			}
			set {
				if (_useOverrideCenterOfMass != value) {
					_useOverrideCenterOfMass = value;
					SyncRigidbodyOverride();
				}
			}
		}
		// Specifies the override center of mass for this node
		public Vector3 OverrideCenterOfMass {
			get {
				return _overrideCenterOfMass;
			}
			set {
				if (_overrideCenterOfMass != value) {
					_overrideCenterOfMass = value;
					SyncRigidbodyOverride();
				}
			}
		}
		#endregion
		
		#region joint
		/// <summary>
		/// This locks every angular and linear axis in SyncJointLimits whatever the limits are.
		/// </summary>
		[SerializeField]
		[HideInInspector]
		protected bool _jointDisabled = false;
		[SerializeField]
		[HideInInspector]
		protected bool _swapSecondaryAndTwistAxis = false;

		[SerializeField]
		[HideInInspector]
		protected bool _scaleMassToParent = false;
		[SerializeField]
		[HideInInspector]
		protected int _relaxPinSearchDepth = 0;
		/// <summary>
		/// For the three override values, 0 means the rig's global setting is used.
		/// </summary>
		[SerializeField]
		[HideInInspector]
		protected float _overrideGlobalDriveSpring = 0f;
		[SerializeField]
		[HideInInspector]
		protected float _overrideGlobalDriveDamperRatio = 0f;
		[SerializeField]
		[HideInInspector]
		protected float _overrideGlobalDriveMaxForceRatio = 0f;
		/// <summary>
		/// These three targets, in degrees, are shared between the bone mapping in SetBoneAngles
		/// and SyncJointDrivePositionRotation.
		/// </summary>
		[SerializeField]
		[HideInInspector]
		protected float _jointDriveTargetRotationPrimary = 0;
		[SerializeField]
		[HideInInspector]
		protected float _jointDriveTargetRotationSecondary = 0;
		[SerializeField]
		[HideInInspector]
		protected float _jointDriveTargetRotationTwist = 0;
		[SerializeField]
		[HideInInspector]
		protected float _linearLimit;
		[SerializeField]
		[HideInInspector]
		protected float _linearDriveSpring;
		[SerializeField]
		[HideInInspector]
		protected Vector3 _jointDriveTargetPosition = Vector3.zero;

		/// <summary>
		/// SyncJoint recomputes this from the effective rotation order outside play mode.
		/// SyncJointDrivePositionRotation uses it to negate one target component when the node has
		/// no bone.
		/// </summary>
		[SerializeField]
		[HideInInspector]
		protected bool _invertTwistAxisAngle;

		// Synchronizes properties on the joint connecting this node
		public void SyncJoint() {
			// The joint links this node to the first Rigidbody found above it. When none exists,
			// an edit-mode sync removes the joint, and in play mode nothing changes. Axes, bone
			// limits and anchors are set up only outside play mode. Projection, break and mass
			// scale settings are applied on every call.
			var rig = this.Rig;
			if (_connectedGameObject != null) {
				var parent = _connectedGameObject.transform.parent;
				var rb = _connectedGameObject.GetComponent<Rigidbody>();
				Rigidbody parentRigidbody = FindRigidbodyInParent(parent);
				if (parentRigidbody == null) {
					if (_connectedJoint != null && !Application.isPlaying) {
						DestroyComponent(_connectedJoint);
						_connectedJoint = null;
						return;
					}
				} else {
					var bone = ConnectedBone;
					if (_connectedJoint == null) {
						// A newly added joint invalidates the bone's joint init, matching the
						// invalidation done on teardown.
						_connectedJoint = AddComponent<ConfigurableJoint>();
						if (bone != null) {
							bone.InvalidateJointInit();
						}
					}
					if (_connectedJoint == null) return; // unlikely
					if (!Application.isPlaying) {
						_invertTwistAxisAngle = false;
						if (bone != null) {
							QuaternionUtilities.RotationOrder effectiveRotOrder = bone.rotationOrder;
							// Bone limits use the unswapped order: the last axis letter gets the
							// primary min and max, the middle letter gets ±secondary and the first
							// gets ±twist. For example, XYZ with primary -90..90, secondary 60 and
							// twist 45 gives low (-45, -60, -90) and high (45, 60, 90). Swapping
							// exchanges the first two letters of the order used for the joint
							// axes.
							bone.swapSecondaryAndTwistAxis = _swapSecondaryAndTwistAxis;
							switch (bone.rotationOrder) {
							case QuaternionUtilities.RotationOrder.XYZ:
								if (_swapSecondaryAndTwistAxis) {
									effectiveRotOrder = QuaternionUtilities.RotationOrder.YXZ;
								}
								bone.lowLimit = new Vector3(-_twistAxisLimitAngle, -_secondaryAxisLimitAngle, _primaryAxisMinAngle);
								bone.highLimit = new Vector3(_twistAxisLimitAngle, _secondaryAxisLimitAngle, _primaryAxisMaxAngle);
								break;
							case QuaternionUtilities.RotationOrder.XZY:
								if (_swapSecondaryAndTwistAxis) {
									effectiveRotOrder = QuaternionUtilities.RotationOrder.ZXY;
								}
								bone.lowLimit = new Vector3(-_twistAxisLimitAngle, _primaryAxisMinAngle, -_secondaryAxisLimitAngle);
								bone.highLimit = new Vector3(_twistAxisLimitAngle, _primaryAxisMaxAngle, _secondaryAxisLimitAngle);
								break;
							case QuaternionUtilities.RotationOrder.YXZ:
								if (_swapSecondaryAndTwistAxis) {
									effectiveRotOrder = QuaternionUtilities.RotationOrder.XYZ;
								}
								bone.lowLimit = new Vector3(-_secondaryAxisLimitAngle, -_twistAxisLimitAngle, _primaryAxisMinAngle);
								bone.highLimit = new Vector3(_secondaryAxisLimitAngle, _twistAxisLimitAngle, _primaryAxisMaxAngle);
								break;
							case QuaternionUtilities.RotationOrder.YZX:
								if (_swapSecondaryAndTwistAxis) {
									effectiveRotOrder = QuaternionUtilities.RotationOrder.ZYX;
								}
								bone.lowLimit = new Vector3(_primaryAxisMinAngle, -_twistAxisLimitAngle, -_secondaryAxisLimitAngle);
								bone.highLimit = new Vector3(_primaryAxisMaxAngle, _twistAxisLimitAngle, _secondaryAxisLimitAngle);
								break;
							case QuaternionUtilities.RotationOrder.ZXY:
								if (_swapSecondaryAndTwistAxis) {
									effectiveRotOrder = QuaternionUtilities.RotationOrder.XZY;
								}
								bone.lowLimit = new Vector3(-_secondaryAxisLimitAngle, _primaryAxisMinAngle, -_twistAxisLimitAngle);
								bone.highLimit = new Vector3(_secondaryAxisLimitAngle, _primaryAxisMaxAngle, _twistAxisLimitAngle);
								break;
							case QuaternionUtilities.RotationOrder.ZYX:
								if (_swapSecondaryAndTwistAxis) {
									effectiveRotOrder = QuaternionUtilities.RotationOrder.YZX;
								}
								bone.lowLimit = new Vector3(_primaryAxisMinAngle, -_secondaryAxisLimitAngle, -_twistAxisLimitAngle);
								bone.highLimit = new Vector3(_primaryAxisMaxAngle, _secondaryAxisLimitAngle, _twistAxisLimitAngle);
								break;
							}
							// In each case the joint's axis lies along the effective order's last
							// axis letter, which is primary, and secondaryAxis lies along the
							// middle letter. This puts the primary axis on angular X, the
							// secondary on angular Y and the remaining axis on angular Z, as
							// SyncJointLimits expects. Right-handed bones negate the Y and Z
							// components, while X vectors keep -1. The invert flag is true for
							// XZY, YXZ and ZYX.
							bool leftHand = bone.handedness == Bone.Handedness.Left;
							switch (effectiveRotOrder) {
							case QuaternionUtilities.RotationOrder.XYZ: // twist by Z
								if (leftHand) {
									_connectedJoint.axis = new Vector3(0,0,1);
									_connectedJoint.secondaryAxis = new Vector3(0,1,0);
									_invertTwistAxisAngle = false;
								} else {
									_connectedJoint.axis = new Vector3(0,0,-1);
									_connectedJoint.secondaryAxis = new Vector3(0,-1,0);
									_invertTwistAxisAngle = false;
								}
								break;
							case QuaternionUtilities.RotationOrder.XZY: //twist by Y
								if (leftHand) {
									_connectedJoint.axis = new Vector3(0,1,0);
									_connectedJoint.secondaryAxis = new Vector3(0,0,1);
									_invertTwistAxisAngle = true;
								} else {
									_connectedJoint.axis = new Vector3(0,-1,0);
									_connectedJoint.secondaryAxis = new Vector3(0,0,-1);
									_invertTwistAxisAngle = true;
								}
								break;
							case QuaternionUtilities.RotationOrder.YXZ: //twist by Z
								if (leftHand) {
									_connectedJoint.axis = new Vector3(0,0,1);
									_connectedJoint.secondaryAxis = new Vector3(-1,0,0);
									_invertTwistAxisAngle = true;
								} else {
									_connectedJoint.axis = new Vector3(0,0,-1);
									_connectedJoint.secondaryAxis = new Vector3(-1,0,0);
									_invertTwistAxisAngle = true;
								}
								break;
							case QuaternionUtilities.RotationOrder.YZX: // twist by X
								if (leftHand) {
									_connectedJoint.axis = new Vector3(-1,0,0);
									_connectedJoint.secondaryAxis = new Vector3(0,0,1);
									_invertTwistAxisAngle = false;
								} else {
									_connectedJoint.axis = new Vector3(-1,0,0);
									_connectedJoint.secondaryAxis = new Vector3(0,0,-1);
									_invertTwistAxisAngle = false;
								}
								break;
							case QuaternionUtilities.RotationOrder.ZXY: // twist by Y
								if (leftHand) {
									_connectedJoint.axis = new Vector3(0,1,0);
									_connectedJoint.secondaryAxis = new Vector3(-1,0,0);
									_invertTwistAxisAngle = false;
								} else {
									_connectedJoint.axis = new Vector3(0,-1,0);
									_connectedJoint.secondaryAxis = new Vector3(-1,0,0);
									_invertTwistAxisAngle = false;
								}
								break;
							case QuaternionUtilities.RotationOrder.ZYX: // twist by X
								if (leftHand) {
									_connectedJoint.axis = new Vector3(-1,0,0);
									_connectedJoint.secondaryAxis = new Vector3(0,1,0);
									_invertTwistAxisAngle = true;
								} else {
									_connectedJoint.axis = new Vector3(-1,0,0);
									_connectedJoint.secondaryAxis = new Vector3(0,-1,0);
									_invertTwistAxisAngle = true;
								}
								break;
							}
						}
					
						// Auto-configuration is turned off so that the anchor on the parent is the
						// node's position expressed in the parent body's local space.
						_connectedJoint.autoConfigureConnectedAnchor = false;
						_connectedJoint.connectedBody = parentRigidbody;
						var parentLocalPos = parentRigidbody.transform.InverseTransformPoint(_connectedGameObject.transform.position);
						Vector3 connectedAnchor = _connectedJoint.connectedAnchor;
						// The anchor is rewritten only when a component differs after rounding to
						// roundToDigits. Float noise such as 0.1000001 against 0.1 therefore
						// causes no write.
						if (Round(parentLocalPos.x) != Round(connectedAnchor.x)
							|| Round(parentLocalPos.y) != Round(connectedAnchor.y)
							|| Round(parentLocalPos.z) != Round(connectedAnchor.z)) {
							_connectedJoint.connectedAnchor = parentLocalPos;
						}
					}
					// Outside play mode, limits, drives and targets are all pushed here. In play
					// mode they change only through their own setters.
					if (!Application.isPlaying) {
						SyncJointLimits();
						SyncJointDrive();
						SyncJointDrivePositionRotation();
					}

					if (rig.UseJointProjection) {
						_connectedJoint.projectionMode = JointProjectionMode.PositionAndRotation;
					} else {
						_connectedJoint.projectionMode = JointProjectionMode.None;
					}
					// The projection distance and angle are fixed values. The rig's
					// UseJointProjection flag decides whether projection is used at all.
					_connectedJoint.projectionDistance = 0.001f;
					_connectedJoint.projectionAngle = 1;
					_connectedJoint.configuredInWorldSpace = false;
					_connectedJoint.swapBodies = false;
					_connectedJoint.breakForce = Mathf.Infinity;
					_connectedJoint.breakTorque = Mathf.Infinity;
					_connectedJoint.enableCollision = false; // control collider collision separately
					_connectedJoint.enablePreprocessing = true;
					// The mass scale is the parent's mass divided by this node's mass. For
					// example, a parent of 10 and a node of 2 gives 5. The Rigidbody must already
					// exist, which Sync ensures by calling SyncRigidbody first.
					if (_scaleMassToParent) {
						_connectedJoint.massScale = parentRigidbody.mass / rb.mass;
					} else {
						_connectedJoint.massScale = 1;
					}
					_connectedJoint.connectedMassScale = 1;
				} 
			}
		}
		protected float Round(float f) {
			// The value is rounded through double with .NET's default midpoint-to-even rule.
			// Results are used only for equality tests against component values.
			return (float)Math.Round(f, roundToDigits);
		}
		protected Rigidbody FindRigidbodyInParent(Transform t) {
			// This walks up from the given transform and returns the first Rigidbody found. It
			// returns null when it reaches the top of the hierarchy or an object with a PhysicsRig
			// component, so joints never connect to bodies at or above the rig object.
			if (t == null) {
				return null;
			}
			if (t.GetComponent<PhysicsRig>() != null) {
				return null;
			}
			var rb = t.GetComponent<Rigidbody>();
			if (rb != null) {
				return rb;
			}
			return FindRigidbodyInParent(t.parent);
		}
		protected bool SearchForPinAtDepth(int depth) {
			// A node counts as pinned when a pin is registered on it or when its control is on.
			// Depth 0 checks only this node, depth 1 also checks the direct children, and so on.
			// Every child node must be a PhysicsRigNode, since the cast result is used without a
			// null check.
			if (this.IsPinned || (AddControl && ControlOn)) {
				return true;
			}
			if (depth > 0) {
				foreach (var child in ChildNodes) {
					var physNode = child as PhysicsRigNode;
					if (physNode.SearchForPinAtDepth(depth - 1)) {
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// These are the default angular limits in degrees. The primary axis has a signed range,
		/// while the secondary and twist axes use symmetric ± limits.
		/// </summary>
		[SerializeField]
		[HideInInspector]
		protected float _primaryAxisMinAngle = -90;
		[SerializeField]
		[HideInInspector]
		protected float _primaryAxisMaxAngle = 90;
		[SerializeField]
		[HideInInspector]
		protected float _secondaryAxisLimitAngle = 60;
		[SerializeField]
		[HideInInspector]
		protected float _twistAxisLimitAngle = 60;
		/// <summary>
		/// When this is true, SyncJointDrive gives the limits zero spring, so they behave as hard
		/// stops rather than soft springs.
		/// </summary>
		[SerializeField]
		[HideInInspector]
		protected bool _useHardJointLimits = true;

		
		// Synchronizes the angular limits for the joint connecting this node
		public void SyncJointLimits() {
			// Because && binds tighter than ||, the primary axis locks when both of its limits are
			// 0 or when the joint is disabled. Swapping sends the twist limit to angular Y and the
			// secondary limit to angular Z. For example, secondary 30 and twist 70 with swap give
			// Y 70 and Z 30. Limit values are written even for locked axes.
			if (_connectedJoint != null) {
				// primary limits
				if (_primaryAxisMinAngle == 0 && _primaryAxisMaxAngle == 0 || _jointDisabled) {
					_connectedJoint.angularXMotion = ConfigurableJointMotion.Locked;
				} else {
					_connectedJoint.angularXMotion = ConfigurableJointMotion.Limited;
				}

				float yLimit = _secondaryAxisLimitAngle;
				float zLimit = _twistAxisLimitAngle;
				if (_swapSecondaryAndTwistAxis) {
					yLimit = _twistAxisLimitAngle;
					zLimit = _secondaryAxisLimitAngle;
				}

				if (yLimit == 0 || _jointDisabled) {
					_connectedJoint.angularYMotion = ConfigurableJointMotion.Locked;
				} else {
					_connectedJoint.angularYMotion = ConfigurableJointMotion.Limited;
				}
				if (zLimit == 0 || _jointDisabled) {
					_connectedJoint.angularZMotion = ConfigurableJointMotion.Locked;
				} else {
					_connectedJoint.angularZMotion = ConfigurableJointMotion.Limited;
				}
				var lowLimitX = new SoftJointLimit();
				lowLimitX.limit = _primaryAxisMinAngle;
				lowLimitX.bounciness = 0;
				lowLimitX.contactDistance = 0;
				_connectedJoint.lowAngularXLimit = lowLimitX;

				var highLimitX = new SoftJointLimit();
				highLimitX.limit = _primaryAxisMaxAngle;
				highLimitX.bounciness = 0;
				highLimitX.contactDistance = 0;
				_connectedJoint.highAngularXLimit = highLimitX;
				
				var angularLimitY = new SoftJointLimit();
				angularLimitY.limit = yLimit;
				angularLimitY.bounciness = 0;
				angularLimitY.contactDistance = 0;
				_connectedJoint.angularYLimit = angularLimitY;
				
				var angularLimitZ = new SoftJointLimit();
				angularLimitZ.limit = zLimit;
				angularLimitZ.bounciness = 0;
				angularLimitZ.contactDistance = 0;
				_connectedJoint.angularZLimit = angularLimitZ;

				// linear limits
				if (_linearLimit == 0 || _jointDisabled) {
					_connectedJoint.xMotion = ConfigurableJointMotion.Locked;
					_connectedJoint.yMotion = ConfigurableJointMotion.Locked;
					_connectedJoint.zMotion = ConfigurableJointMotion.Locked;
				} else {
					_connectedJoint.xMotion = ConfigurableJointMotion.Limited;
					_connectedJoint.yMotion = ConfigurableJointMotion.Limited;
					_connectedJoint.zMotion = ConfigurableJointMotion.Limited;
				}

				var linearLimit = new SoftJointLimit();
				linearLimit.limit = _linearLimit;
				linearLimit.bounciness = 0;
				linearLimit.contactDistance = 0;
				_connectedJoint.linearLimit = linearLimit;
			}
		}
		
		// Synchronizes the drive parameters for the joint connecting this node
		public void SyncJointDrive() {
			// Base spring is GlobalDriveSpring × GlobalDriveFactor, or the per-node override
			// instead of that product. It is scaled by the global multiplier and, in play mode
			// only, by the relative multiplier. For example, a spring of 100, a global multiplier
			// of 2 and a relative multiplier of 0.5 give 100. With damper ratio 0.1 the damper is
			// 10. A pinned node within the relax depth is scaled by 0.2, giving 20 and 2.
			if (_connectedJoint != null) {
				PhysicsRig rig = this.Rig;
				float effectiveDriveMultiplier = 1;
				if (Application.isPlaying && _relaxPinSearchDepth > 0 && SearchForPinAtDepth(_relaxPinSearchDepth)) {
					effectiveDriveMultiplier *= 0.2f;
				}

				float effGlobalDriveMult = _globalDriveMultiplier;
				if (Application.isPlaying) {
					effGlobalDriveMult *= _relativeDriveMultiplier;
				}
				float spring;
				if (_overrideGlobalDriveSpring != 0) {
					spring = _overrideGlobalDriveSpring * effGlobalDriveMult;
				} else{
					spring = rig.GlobalDriveSpring * rig.GlobalDriveFactor * effGlobalDriveMult;
				}
				float effectiveSpring = spring * effectiveDriveMultiplier;
				float springDamper;
				if (_overrideGlobalDriveDamperRatio != 0) {
					springDamper = spring * _overrideGlobalDriveDamperRatio;
				} else {
					springDamper = spring * rig.GlobalDriveDamperRatio;
				}
				float effectiveSpringDamper = springDamper * effectiveDriveMultiplier;
				
				SoftJointLimitSpring angularSpring = new SoftJointLimitSpring();
				SoftJointLimitSpring positionSpring = new SoftJointLimitSpring();
				var linearSpring = _linearDriveSpring * effGlobalDriveMult;
				var linearDamper = _linearDriveDamperRatio * linearSpring;
				// Hard limits get zero spring. Soft limits use the unrelaxed spring and damper
				// times the rig's SoftLimitMultiplier, so pin relaxation does not soften them.
				if (_useHardJointLimits) {
					angularSpring.spring = 0;
					angularSpring.damper = 0;
					positionSpring.spring = 0;
					positionSpring.damper = 0;
				} else {
					angularSpring.spring = spring * rig.SoftLimitMultiplier;
					angularSpring.damper = springDamper * rig.SoftLimitMultiplier;
					positionSpring.spring = linearSpring * rig.SoftLimitMultiplier;
					positionSpring.damper = linearDamper * rig.SoftLimitMultiplier;
				}
				_connectedJoint.angularXLimitSpring = angularSpring;
				_connectedJoint.angularYZLimitSpring = angularSpring;
				_connectedJoint.linearLimitSpring = positionSpring;

				var driveX = new JointDrive();
				var driveY = new JointDrive();
				var driveZ = new JointDrive();

				// Each translation axis scales the shared linear spring and damper by its own
				// multiplier. The force cap is float.MaxValue.
				driveX.positionSpring = linearSpring * _linearJointDriveMultiplier.x;
				driveX.positionDamper = linearDamper * _linearJointDriveMultiplier.x;
				driveX.maximumForce = float.MaxValue;

				driveY.positionSpring = linearSpring * _linearJointDriveMultiplier.y;
				driveY.positionDamper = linearDamper * _linearJointDriveMultiplier.y;
				driveY.maximumForce = float.MaxValue;

				driveZ.positionSpring = linearSpring * _linearJointDriveMultiplier.z;
				driveZ.positionDamper = linearDamper * _linearJointDriveMultiplier.z;
				driveZ.maximumForce = float.MaxValue;

				_connectedJoint.xDrive = driveX;
				_connectedJoint.yDrive = driveY;
				_connectedJoint.zDrive = driveZ;

				_connectedJoint.targetVelocity = Vector3.zero;
				_connectedJoint.targetAngularVelocity = Vector3.zero;

				// Both the slerp drive and the X and YZ drives are written. The drive mode decides
				// which of them the joint uses.
				_connectedJoint.rotationDriveMode = _rotationDriveMode;

				var slerpDrive = new JointDrive();
				slerpDrive.positionSpring = effectiveSpring;
				slerpDrive.positionDamper = effectiveSpringDamper;
				// The force cap is the relaxed spring times the per-node override ratio, or times
				// the rig's ratio when the override is 0.
				if (_overrideGlobalDriveMaxForceRatio != 0) {
					slerpDrive.maximumForce = effectiveSpring * _overrideGlobalDriveMaxForceRatio;
				} else {
					slerpDrive.maximumForce = effectiveSpring * Rig.GlobalDriveMaxForceRatio;
				}
				_connectedJoint.slerpDrive = slerpDrive;

				_connectedJoint.angularXDrive = slerpDrive;
				// The YZ drive scales spring and damper by _yzDriveMultiplier. Its force cap
				// applies the relax factor a second time. For example, a spring of 20, a
				// multiplier of 2 and a cap of 100 give a spring of 40 and a cap of 100 × 2 × 0.2
				// = 40.
				var angularYZDrive = new JointDrive();
				angularYZDrive.positionSpring = slerpDrive.positionSpring * _yzDriveMultiplier;
				angularYZDrive.positionDamper = slerpDrive.positionDamper * _yzDriveMultiplier;
				angularYZDrive.maximumForce = slerpDrive.maximumForce * _yzDriveMultiplier * effectiveDriveMultiplier;
				_connectedJoint.angularYZDrive = angularYZDrive;
			}
		}
		// Synchronizes the target position and rotation limits for the joint connecting this node
		public void SyncJointDrivePositionRotation() {
			// The target position is always written. With a bone, the primary, secondary and twist
			// fields map back to Euler components as the inverse of SetBoneAngles, and the bone
			// receives them, but targetRotation is not written. Without a bone, the joint gets an
			// XYZ-order rotation built from (primary, secondary, ±twist).
			if (_connectedJoint != null) {
				_connectedJoint.targetPosition = _jointDriveTargetPosition;
				var bone = ConnectedBone;
				if (bone != null) {
					switch (bone.rotationOrder) {
					case QuaternionUtilities.RotationOrder.XYZ:
						boneAnglesToSet.x = _jointDriveTargetRotationTwist;
						boneAnglesToSet.y = _jointDriveTargetRotationSecondary;
						boneAnglesToSet.z = _jointDriveTargetRotationPrimary;
						break;
					case QuaternionUtilities.RotationOrder.XZY:
						boneAnglesToSet.x = _jointDriveTargetRotationTwist;
						boneAnglesToSet.y = _jointDriveTargetRotationPrimary;
						boneAnglesToSet.z = _jointDriveTargetRotationSecondary;
						break;
					case QuaternionUtilities.RotationOrder.YXZ:
						boneAnglesToSet.x = _jointDriveTargetRotationSecondary;
						boneAnglesToSet.y = _jointDriveTargetRotationTwist;
						boneAnglesToSet.z = _jointDriveTargetRotationPrimary;
						break;
					case QuaternionUtilities.RotationOrder.YZX:
						boneAnglesToSet.x = _jointDriveTargetRotationPrimary;
						boneAnglesToSet.y = _jointDriveTargetRotationTwist;
						boneAnglesToSet.z = _jointDriveTargetRotationSecondary;
						break;
					case QuaternionUtilities.RotationOrder.ZXY:
						boneAnglesToSet.x = _jointDriveTargetRotationSecondary;
						boneAnglesToSet.y = _jointDriveTargetRotationPrimary;
						boneAnglesToSet.z = _jointDriveTargetRotationTwist;
						break;
					case QuaternionUtilities.RotationOrder.ZYX:
						boneAnglesToSet.x = _jointDriveTargetRotationPrimary;
						boneAnglesToSet.y = _jointDriveTargetRotationSecondary;
						boneAnglesToSet.z = _jointDriveTargetRotationTwist;
						break;
					}
					bone.TargetRotationAngles = boneAnglesToSet;
					bone.SetLocalRotationAngles(boneAnglesToSet);
				
				} else {
					// The swap option puts twist in y and secondary in z, and the invert flag
					// negates z. For example, primary 10, secondary 20 and twist 30 give (10, 20,
					// 30). Swapped and inverted, they give (10, 30, -20).
					Vector3 vec;
					vec.x = _jointDriveTargetRotationPrimary;
					if (_swapSecondaryAndTwistAxis) {
						vec.y = _jointDriveTargetRotationTwist;
						if (_invertTwistAxisAngle) {
							vec.z = -_jointDriveTargetRotationSecondary;
						} else {
							vec.z = _jointDriveTargetRotationSecondary;
						}
					} else {
						vec.y = _jointDriveTargetRotationSecondary;
						if (_invertTwistAxisAngle) {
							vec.z = -_jointDriveTargetRotationTwist;
						} else {
							vec.z = _jointDriveTargetRotationTwist;
						}
					}
					_connectedJoint.targetRotation = QuaternionUtilities.EulerToQuaternion(vec, QuaternionUtilities.RotationOrder.XYZ);
				}
			}
		}
		// Sets the joint rotation drive targets based on current bone angles
		public void SetJointDriveFromCurrent() {
				// The rounded current angles are captured even when no joint exists. Only with
				// both a joint and a bone are they mapped into the target fields.
				// SyncJointDrivePositionRotation then runs whenever a joint exists, because the
				// bone check guards only the switch.
				boneAnglesToSet = GetCurrentBoneAnglesRounded();
				if (_connectedJoint != null) {
					var bone = this.ConnectedBone;
					if (bone != null)
					switch (bone.rotationOrder) {
					case QuaternionUtilities.RotationOrder.XYZ:
						_jointDriveTargetRotationTwist = boneAnglesToSet.x;
						_jointDriveTargetRotationSecondary = boneAnglesToSet.y;
						_jointDriveTargetRotationPrimary = boneAnglesToSet.z;
						break;
					case QuaternionUtilities.RotationOrder.XZY:
						_jointDriveTargetRotationTwist = boneAnglesToSet.x;
						_jointDriveTargetRotationPrimary = boneAnglesToSet.y;
						_jointDriveTargetRotationSecondary = boneAnglesToSet.z;
						break;
					case QuaternionUtilities.RotationOrder.YXZ:
						_jointDriveTargetRotationSecondary = boneAnglesToSet.x;
						_jointDriveTargetRotationTwist = boneAnglesToSet.y;
						_jointDriveTargetRotationPrimary = boneAnglesToSet.z;
						break;
					case QuaternionUtilities.RotationOrder.YZX:
						_jointDriveTargetRotationPrimary = boneAnglesToSet.x;
						_jointDriveTargetRotationTwist = boneAnglesToSet.y;
						_jointDriveTargetRotationSecondary = boneAnglesToSet.z;
						break;
					case QuaternionUtilities.RotationOrder.ZXY:
						_jointDriveTargetRotationSecondary = boneAnglesToSet.x;
						_jointDriveTargetRotationPrimary = boneAnglesToSet.y;
						_jointDriveTargetRotationTwist = boneAnglesToSet.z;
						break;
					case QuaternionUtilities.RotationOrder.ZYX:
						_jointDriveTargetRotationPrimary = boneAnglesToSet.x;
						_jointDriveTargetRotationSecondary = boneAnglesToSet.y;
						_jointDriveTargetRotationTwist = boneAnglesToSet.z;
						break;
					}
					SyncJointDrivePositionRotation();
				}
		}

		[SerializeField]
		[HideInInspector]
		protected RotationDriveMode _rotationDriveMode = RotationDriveMode.Slerp;
		[SerializeField]
		[HideInInspector]
		protected float _globalDriveMultiplier = 1;
		/// <summary>
		/// This field is not serialized. It is applied only in play mode, and InitVariables resets
		/// it to 1.
		/// </summary>
		protected float _relativeDriveMultiplier = 1;
		/// <summary>
		/// The default of 2 makes the secondary and twist drive twice as strong as the primary
		/// drive.
		/// </summary>
		[SerializeField]
		[HideInInspector]
		protected float _yzDriveMultiplier = 2;
		[SerializeField]
		[HideInInspector]
		protected float _linearDriveDamperRatio = 0.05f;
		[SerializeField]
		[HideInInspector]
		protected Vector3 _linearJointDriveMultiplier = Vector3.one;

		// Returns true if this node is disabled
		public bool JointDisabled {
			get {
				return _jointDisabled;
			}
			set {
				// Disabling only relocks the axes. Drives are left unchanged.
				if (_jointDisabled != value) {
					_jointDisabled = value;
					SyncJointLimits();
				}
			}
		}
		// Specifies the lower limit for rotation in the primary axis of this node
		public float PrimaryAxisMinAngle {
			get {
				return _primaryAxisMinAngle;
			}
			set {
				if (_primaryAxisMinAngle != value) {
					_primaryAxisMinAngle = value;
					SyncJointLimits();
				}
			}
		}
		// Specifies the Upper limit for rotation in the primary axis of this node
		public float PrimaryAxisMaxAngle {
			get {
				return _primaryAxisMaxAngle;
			}
			set {
				if (_primaryAxisMaxAngle != value) {
					_primaryAxisMaxAngle = value;
					SyncJointLimits();
				}
			}
		}
		// Specifies the limit for rotation in the secondary axis of this node.
		public float SecondaryAxisLimitAngle {
			get {
				return _secondaryAxisLimitAngle;
			}
			set {
				if (_secondaryAxisLimitAngle != value) {
					_secondaryAxisLimitAngle = value;
					// The secondary limit feeds the joint's angular Y axis only while the axes are
					// not swapped, so only that case warns. The value is kept either way.
					if (_secondaryAxisLimitAngle > 80 && !_swapSecondaryAndTwistAxis) {
						if (_twistAxisLimitAngle > 80) {
							UnityEngine.Debug.LogWarning("Both secondary and twist axis limit angle is set to more than 80 degrees. The secondary axis limit angle should not exceed 80 degrees since the secondary axis is subject to singularities at -90 and 90 degrees. Recommend setting secondary axis limit to 80 or less.");
						} else {
							UnityEngine.Debug.LogWarning("Secondary axis limit angle is set to more than 80 degrees. The secondary axis limit angle should not exceed 80 degrees since the secondary axis is subject to singularities at -90 and 90 degrees. Recommend checking option to swap secondary axis with twist axis.");
						}
					}
					SyncJointLimits();
				}
			}
		}
		// Specifies the limit for rotation in the twist axis of this node.
		public float TwistAxisLimitAngle {
			get {
				return _twistAxisLimitAngle;
			}
			set {
				if (_twistAxisLimitAngle != value) {
					_twistAxisLimitAngle = value;
					// When the axes are swapped, the twist limit feeds angular Y, so this mirrors
					// the secondary-limit warning for the swapped case.
					if (_twistAxisLimitAngle > 80 && _swapSecondaryAndTwistAxis) {
						if (_secondaryAxisLimitAngle > 80) {
							UnityEngine.Debug.LogWarning("Both secondary and twist axis limit angle is set to more than 80 degrees. The secondary axis limit angle should not exceed 80 degrees since the secondary axis is subject to singularities at -90 and 90 degrees. Recommend un-checking option to swap secondary and twist axis, and setting secondary axis limit to 80 or less.");
						} else {
							UnityEngine.Debug.LogWarning("Swap secondary and twist axis option is checked, and twist axis limit is set to more than 80 degrees. The secondary axis limit angle should not exceed 80 degrees since the secondary axis is subject to singularities at -90 and 90 degrees. Recommend un-checking option to swap secondary axis with twist axis.");
						}
					}
					SyncJointLimits();
				}
			}
		}
		// If true, swaps the secondary axis with the twist axis
		public bool SwapSecondaryAndTwistAxis {
			get {
				return _swapSecondaryAndTwistAxis;
			}
			set {
				if (_swapSecondaryAndTwistAxis != value) {
					// Only the limits are resynced here. Joint axes and bone limits follow the
					// swap at the next SyncJoint outside play mode.
					_swapSecondaryAndTwistAxis = value;
					SyncJointLimits();
				}
			}
		}
		
		// If true, applies hard limits so that bone pose can not exceed angular limits on each axis
		public bool UseHardJointLimits {
			get {
				return _useHardJointLimits;
			}
			set {
				if (_useHardJointLimits != value) {
					// Limit springs are set in SyncJointDrive, so that is the sync called for this
					// flag.
					_useHardJointLimits = value;
					SyncJointDrive();
				}
			}
		}
		// If true, modifies the mass of this node so that it is comparable to its parent node 
		public bool ScaleMassToParent {
			get {
				return _scaleMassToParent;
			}
			set {
				if (_scaleMassToParent != value) {
					// The mass scale is computed in SyncJoint, so the whole joint is resynced.
					_scaleMassToParent = value;
					SyncJoint();
				}
			}
		}
		// The rotation drive mode for this node. XYZ for independent axis control and Slerp for primary-secondary-twist axis control.
		public RotationDriveMode RotationDriveMode {
			get {
				return _rotationDriveMode;
			}
			set {
				if (_rotationDriveMode != value) {
					_rotationDriveMode = value;
					SyncJointDrive();
				}
			}
		}
		// Specifies a multiplier for the spring and damper settings of the joint drives for this node
		public float GlobalDriveMultiplier {
			get {
				return _globalDriveMultiplier;
			}
			set {
				if (_globalDriveMultiplier != value) {
					_globalDriveMultiplier = value;
					SyncJointDrive();
				}
			}
		}
		/// <summary>
		/// Specifies a relative multiplier for the spring and damper settings of the joint drives for this node.
		/// <para/>
		/// This variable is reset to 1 during CPR initialization.
		/// </summary>
		public float RelativeDriveMultiplier {
			get {
				return _relativeDriveMultiplier;
			}
			set {
				if (_relativeDriveMultiplier != value) {
					_relativeDriveMultiplier = value;
					SyncJointDrive();
				}
			}
		}
		/// Specifies the multiplier to scale the strength of the secondary and twist axis rotation force relative to that of the primary axis rotation force
		public float YZDriveMultiplier {
			get {
				return _yzDriveMultiplier;
			}
			set {
				if (_yzDriveMultiplier != value) {
					_yzDriveMultiplier = value;
					SyncJointDrive();
				}
			}
		}
		// The distance downward from this node to search for a physics rig pin (+1 for immediate child node only). Forces of the rig that are against a pin are reduced so that the pin has more immediate control over the rig. Applicable only in play mode.
		public int RelaxPinSearchDepth {
			get {
				return _relaxPinSearchDepth;
			}
			set {
				if (_relaxPinSearchDepth != value) {
					_relaxPinSearchDepth = value;
					// The relax search applies only in play mode, so other modes skip the resync.
					if (Application.isPlaying) {
						SyncJointDrive();
					}
				}
			}
		}
		/// <summary>
		/// Specifies a relative weight to use for the global spring setting for the angular drives on this node. 
		/// <para/>
		/// Set to 0 to ignore relative weight and use global spring setting as-is.
		/// </summary>
		public float OverrideGlobalDriveSpring {
			get {
				return _overrideGlobalDriveSpring;
			}
			set {
				if (_overrideGlobalDriveSpring != value) {
					_overrideGlobalDriveSpring = value;
					SyncJointDrive();
				}
			}
		}
		/// <summary>
		/// Specifies a relative weight to use for the global spring damper ratio setting for the angular drives on this node. 
		/// <para/>
		/// Set to 0 to ignore relative weight and use global spring damper setting as-is.
		/// </summary>
		public float OverrideGlobalDriveDamperRatio {
			get {
				return _overrideGlobalDriveDamperRatio;
			}
			set {
				if (_overrideGlobalDriveDamperRatio != value) {
					_overrideGlobalDriveDamperRatio = value;
					SyncJointDrive();
				}
			}
		}
		// Specifies a relative weight to use for the global springd maximum force setting for the angular drives on this node.
		public float OverrideGlobalDriveMaxForceRatio {
			get {
				return _overrideGlobalDriveMaxForceRatio;
			}
			set {
				if (_overrideGlobalDriveMaxForceRatio != value) {
					_overrideGlobalDriveMaxForceRatio = value;
					SyncJointDrive();
				}
			}
		}
		// Specifies a target for rotation on the primary axis of this node
		public float JointDriveTargetRotationPrimary {
			get {
				return _jointDriveTargetRotationPrimary;
			}
			set {
				// With a bone, this resync also rebuilds boneAnglesToSet and rotates the bone to
				// the new target.
				if (_jointDriveTargetRotationPrimary != value) {
					_jointDriveTargetRotationPrimary = value;
					SyncJointDrivePositionRotation();
				}
			}
		}
		// Specifies a target for rotation on the secondary axis of this node
		public float JointDriveTargetRotationSecondary {
			get {
				return _jointDriveTargetRotationSecondary;
			}
			set {
				if (_jointDriveTargetRotationSecondary != value) {
					_jointDriveTargetRotationSecondary = value;
					SyncJointDrivePositionRotation();
				}
			}
		}
		// Specifies a target for rotation on the twist axis of this node
		public float JointDriveTargetRotationTwist {
			get {
				return _jointDriveTargetRotationTwist;
			}
			set {
				if (_jointDriveTargetRotationTwist != value) {
					_jointDriveTargetRotationTwist = value;
					SyncJointDrivePositionRotation();
				}
			}
		}
		// Specifies the distance limit for linear drive 
		public float LinearLimit {
			get {
				return _linearLimit;
			}
			set {
				if (_linearLimit != value) {
					_linearLimit = value;
					SyncJointLimits();
				}
			}
		}
		// Specifies the spring for linear drive
		public float LinearDriveSpring {
			get {
				return _linearDriveSpring;
			}
			set {
				if (_linearDriveSpring != value) {
					_linearDriveSpring = value;
					SyncJointDrive();
				}
			}
		}
		// Specifies the damper for linear drive
		public float LinearDriveDamperRatio {
			get {
				return _linearDriveDamperRatio;
			}
			set {
				if (_linearDriveDamperRatio != value) {
					_linearDriveDamperRatio = value;
					SyncJointDrive();
				}
			}
		}
		// Specifies a multiplier for the spring for linear drive per local axis
		public Vector3 LinearJointDriveMultiplier {
			get {
				return _linearJointDriveMultiplier;
			}
			set {
				if (_linearJointDriveMultiplier != value) {
					_linearJointDriveMultiplier = value;
					SyncJointDrive();
				}
			}
		}
		
		// Specifies the target position for linear drive
		public Vector3 JointDriveTargetPosition {
			get {
				return _jointDriveTargetPosition;
			}
			set {
				if (_jointDriveTargetPosition != value) {
					_jointDriveTargetPosition = value;
					SyncJointDrivePositionRotation();
				}
			}
		}
		#endregion

		#region collider
		/// <summary>
		/// For the collider fields, a radius or height of 0 means the size is computed
		/// automatically, and an auto-size ratio of 0 means the rig's default ratio is used.
		/// </summary>
		[SerializeField]
		[HideInInspector]
		protected bool _addCollider = false;
		[SerializeField]
		[HideInInspector]
		protected Direction _colliderDirection = Direction.X;
		[SerializeField]
		[HideInInspector]
		protected bool _colliderSwapOrient = false;
		[SerializeField]
		[HideInInspector]
		protected float _colliderRadius = 0;
		[SerializeField]
		[HideInInspector]
		protected float _colliderHeight = 0;
		[SerializeField]
		[HideInInspector]
		protected CenterOffset _colliderCenterOffset = CenterOffset.None;
		[SerializeField]
		[HideInInspector]
		protected float _colliderAutoSizeRatio = 0;
		[SerializeField]
		[HideInInspector]
		protected bool _colliderAutoSizeSkipChild = false;
		/// <summary>
		/// These depths are copied into the IgnoreNearbyColliders component when a collider exists.
		/// </summary>
		[SerializeField]
		[HideInInspector]
		protected int _colliderIgnoreSearchUpDepth = 0;
		[SerializeField]
		[HideInInspector]
		protected int _colliderIgnoreSearchDownDepth = 0;

		// Gets the shortest distance between this node and its child/descendant nodes. Useful for generating capsule colliders that connects nodes.
		protected float GetClosestChildDistance(bool skipChild) {
			// Returns the world-space distance from this node's origin to its nearest child
			// transform, or to its nearest grandchild when skipChild is true. Every child
			// transform counts, not only nodes. For example, children at 0.3 and 0.4 give 0.3.
			// With no object connected, or nothing at the searched level, the result is 0.05.
			const float defaultDistance = 0.05f;
			float minDistance = defaultDistance;
			if (_connectedGameObject != null) {
				var closestDistance = 1000000f;
				bool hasChild = false;
				foreach (Transform t1 in _connectedGameObject.transform) {
					if (skipChild) {
						foreach (Transform t2 in t1.transform) {
							hasChild = true;
							float dist = Vector3.Distance(_connectedGameObject.transform.position, t2.position);
							if (dist < closestDistance) {
								closestDistance = dist;
							}
						}
					} else {
						hasChild = true;
						float dist = Vector3.Distance(_connectedGameObject.transform.position, t1.position);
						if (dist < closestDistance) {
							closestDistance = dist;
						}
					}
				}
				if (hasChild) {
					minDistance = closestDistance;
				}
			}
			return minDistance;
		}
		/// <summary>
		/// The ignore component exists while either a capsule or a prefab collider is wanted. Its
		/// search depths are refreshed on every call, and it is removed otherwise.
		/// </summary>
		protected void SyncIgnoreNearbyColliders() {
			if (_connectedGameObject != null) {
				var ignoreScript = _connectedGameObject.GetComponent<IgnoreNearbyColliders>();
				if (_addCollider || _colliderPrefab != null) {
					// add collider ignore component
					if (ignoreScript == null) {
						ignoreScript = AddComponent<IgnoreNearbyColliders>();
					}
					if (ignoreScript != null) {
						ignoreScript.searchUpDepth = _colliderIgnoreSearchUpDepth;
						ignoreScript.searchDownDepth = _colliderIgnoreSearchDownDepth;
					}
				} else {
					// remove collider ignore component
					if (ignoreScript != null) {
						DestroyComponent(ignoreScript);
					}
				}
			}
		}
		// Specifies if this node has an attached collider
		public bool AddCollider {
			get {
				return _addCollider;
			}
			set {
				// Every collider setter calls SyncCollider, which recomputes the whole capsule and
				// ends by updating the ignore component.
				if (_addCollider != value) {
					_addCollider = value;
					SyncCollider();
				}
			}
		}
		// Specifies the orientation of the collider
		public Direction ColliderDirection {
			get {
				return _colliderDirection;
			}
			set {
				if (_colliderDirection != value) {
					_colliderDirection = value;
					SyncCollider();
				}
			}
		}
		// If true, swaps the orientation of the collider relative to usual convention
		public bool ColliderSwapOrient {
			get {
				return _colliderSwapOrient;
			}
			set {
				if (_colliderSwapOrient != value) {
					_colliderSwapOrient = value;
					SyncCollider();
				}
			}
		}
		// Specifies the radius of the collider
		public float ColliderRadius {
			get {
				return _colliderRadius;
			}
			set {
				if (_colliderRadius != value) {
					_colliderRadius = value;
					SyncCollider();
				}
			}
		}
		// Specifies the height of the collider
		public float ColliderHeight {
			get {
				return _colliderHeight;
			}
			set {
				if (_colliderHeight != value) {
					_colliderHeight = value;
					SyncCollider();
				}
			}
		}
		// Specifies an offset for the collider positoin
		public CenterOffset ColliderCenterOffset {
			get {
				return _colliderCenterOffset;
			}
			set {
				if (_colliderCenterOffset != value) {
					_colliderCenterOffset = value;
					SyncCollider();
				}
			}
		}
		// Specifies the automatic sizing of collider's height and radius relative to child/descendant nodes
		public float ColliderAutoSizeRatio {
			get {
				return _colliderAutoSizeRatio;
			}
			set {
				if (_colliderAutoSizeRatio != value) {
					_colliderAutoSizeRatio = value;
					SyncCollider();
				}
			}
		}
		// If true, specifies that the descendants closer to this node than child is to be used for collider autosizing
		public bool ColliderAutoSizeSkipChild {
			get {
				return _colliderAutoSizeSkipChild;
			}
			set {
				if (_colliderAutoSizeSkipChild != value) {
					_colliderAutoSizeSkipChild = value;
					SyncCollider();
				}
			}
		}
		// Specifies the depth by which to search for additional collider objects upward in the heirarchy for the attached collider's IgnoreNearbyColliders script
		public int ColliderIgnoreSearchUpDepth {
			get {
				return _colliderIgnoreSearchUpDepth;
			}
			set {
				if (_colliderIgnoreSearchUpDepth != value) {
					_colliderIgnoreSearchUpDepth = value;
					SyncCollider();
				}
			}
		}
		// Specifies the depth by which to search for additional collider objects downward in the heirarchy for the attached collider's IgnoreNearbyColliders script 
		public int ColliderIgnoreSearchDownDepth {
			get {
				return _colliderIgnoreSearchDownDepth;
			}
			set {
				if (_colliderIgnoreSearchDownDepth != value) {
					_colliderIgnoreSearchDownDepth = value;
					SyncCollider();
				}
			}
		}

		// Synchronizes the CapsuleCollider attached to this node
		public void SyncCollider() {
			if (_connectedGameObject != null) {
				var bsc = _connectedGameObject.GetComponent<CapsuleCollider>();
				if (_addCollider) {
					// add capsule collider
					if (bsc == null) {
						bsc = AddComponent<CapsuleCollider>();
					}
					if (bsc != null) {
						// The effective ratio is twice the node's ratio. When the node ratio is 0,
						// the rig default is used, doubled in normal orientation and unchanged in
						// swapped orientation. For example, a default of 4 gives 8 normally and 4
						// when swapped.
						var autoSizeRatio = _colliderAutoSizeRatio * 2;
						if (_colliderAutoSizeRatio == 0) {
							if (_colliderSwapOrient) {
								autoSizeRatio = Rig.DefaultColliderAutoSizeRatio;
							} else {
								autoSizeRatio = Rig.DefaultColliderAutoSizeRatio * 2;
							}
						}
						bsc.direction = (int)_colliderDirection;

						// In swapped orientation, an automatic radius is 0.6 times the closest
						// child distance and an automatic height is radius × ratio. For example, a
						// distance of 0.4 with ratio 4 gives radius 0.24 and height 0.96. The
						// offset moves the centre sideways by ±radius.
						if (_colliderSwapOrient) {
							var radius = _colliderRadius;
							if (_colliderRadius == 0) {
								radius = GetClosestChildDistance(_colliderAutoSizeSkipChild) * 0.6f;
							}
							if (Round(bsc.radius) != Round(radius)) { 
								bsc.radius = radius; 
							}
							
							var height = _colliderHeight;
							if (_colliderHeight == 0) {
								height = radius * autoSizeRatio;
							}
							if (Round(bsc.height) != Round(height)) { 
								bsc.height = height; 
							}

							Vector3 center = Vector3.zero;
							float offsetVal = 0;
							switch (_colliderCenterOffset) {
							case CenterOffset.None:
								offsetVal = 0;
								break;
							case CenterOffset.Neg:
								offsetVal = -1f;
								break;
							case CenterOffset.Pos:
								offsetVal = 1f;
								break;
							}
							// The sideways offset goes to y for X and Z directions and to x for
							// the Y direction.
							switch (_colliderDirection) {
							case Direction.X:
								center.y = radius * offsetVal;
								break;
							case Direction.Y:
								center.x = radius * offsetVal;
								break;
							case Direction.Z:
								center.y = radius * offsetVal;
								break;
							}
							if (Round(bsc.center.x) != Round(center.x) 
								|| Round(bsc.center.y) != Round(center.y) 
								|| Round(bsc.center.z) != Round(center.z) ) { 
								bsc.center = center; 
							}
						} else {
							// In normal orientation, an automatic height is d × (1 + 2 / ratio)
							// and an automatic radius is height / ratio. For example, d = 0.4 and
							// ratio 8 give height 0.5 and radius 0.0625. The offset along the axis
							// of ±(height / 2 - radius), 0.1875 here, puts one end hemisphere's
							// centre on the node origin.
							var height = _colliderHeight;
							if (_colliderHeight == 0) {
								height = GetClosestChildDistance(_colliderAutoSizeSkipChild) * (1 + 2f / autoSizeRatio);
							}
							// Each value is written only when it differs after rounding, so
							// repeated syncs do not rewrite equal values.
							if (Round(bsc.height) != Round(height)) {
								bsc.height = height; 
							}
							
							var radius = _colliderRadius;
							if (_colliderRadius == 0) {
								radius = height / autoSizeRatio;
							}
							if (Round(bsc.radius) != Round(radius)) {
								bsc.radius = radius; 
							}
							
							Vector3 center = Vector3.zero; 
							float offsetVal = 0;
							switch (_colliderCenterOffset) {
							case CenterOffset.None:
								offsetVal = 0;
								break;
							case CenterOffset.Neg:
								offsetVal = -1f;
								break;
							case CenterOffset.Pos:
								offsetVal = 1f;
								break;
							}
							switch (_colliderDirection) {
							case Direction.X:
								center.x = (height * 0.5f - radius) * offsetVal;
								break;
							case Direction.Y:
								center.y = (height * 0.5f - radius) * offsetVal;
								break;
							case Direction.Z:
								center.z = (height * 0.5f - radius) * offsetVal;
								break;
							}
							if (Round(bsc.center.x) != Round(center.x) 
								|| Round(bsc.center.y) != Round(center.y) 
								|| Round(bsc.center.z) != Round(center.z) ) {
								bsc.center = center;
							}
						}
					}
				} else {
					// When no capsule is wanted, an existing capsule is removed. A prefab collider
					// is handled separately in SyncColliderPrefab.
					if (bsc != null) {
						// delete capsule collider
						DestroyComponent(bsc);
					}
				}
			}
			SyncIgnoreNearbyColliders();
		}
		#endregion

		#region debug
		// Synchronizes the CollisionDebug component attached to this node's game object
		public void SyncDebugCollision() {
			// The rig-wide DebugCollision flag decides whether the component exists. The material
			// is assigned only when the component is created, so later rig material changes do not
			// reach an existing one.
			if (_connectedGameObject != null) {
				// add or remove debug collision
				bool debugCollision = Rig.DebugCollision;
				var debugColl = _connectedGameObject.GetComponent<CollisionDebug>();
				if (debugCollision) {
					// add debug collision script
					if (debugColl == null) {
						debugColl = AddComponent<CollisionDebug>();
						debugColl.debugCubeMaterial = Rig.DebugCollisionMaterial;
					}
				} else {
					// remove debug collision script
					if (debugColl != null) {
						DestroyComponent(debugColl);
					}
				}
			}
		}
		#endregion
		
		#region jitter
		[SerializeField]
		[HideInInspector]
		protected bool _useJitter = false;
		[SerializeField]
		[HideInInspector]
		protected bool _linkJitterToParent = false;
		[SerializeField]
		[HideInInspector]
		protected float _jitterFrequencyMin = 2.0f;
		[SerializeField]
		[HideInInspector]
		protected float _jitterFrequencyMax = 2.0f;
		[SerializeField]
		[HideInInspector]
		protected float _jitterSpeed = 1.1f;
		[SerializeField]
		[HideInInspector]
		protected float _jitterMinimum = 1.1f;
		[SerializeField]
		[HideInInspector]
		protected float _jitterMagnitudePrimary = 1.1f;
		[SerializeField]
		[HideInInspector]
		protected float _jitterMagnitudeSecondary = 1.1f;

		// Synchronizes animation jitter parameters applicable to this node
		public void SyncJitter() {
			// Jitter runs only when the node, the rig and a disabled rig-wide comply mode all
			// allow it. The remaining parameters are copied whether jitter runs or not.
			if (_connectedGameObject != null) {
				var bone = this.ConnectedBone;
				if (bone != null) {
					bone.SetUseJitter(_useJitter && Rig.UseJitter && !Rig.ComplyEnabled);
					bone.linkJitterToParent = _linkJitterToParent;
					bone.jitterFrequencyMin = _jitterFrequencyMin;
					bone.jitterFrequencyMax = _jitterFrequencyMax;
					bone.jitterSpeed = _jitterSpeed;
					bone.jitterMinimum = _jitterMinimum;
					bone.jitterMagnitudePrimary = _jitterMagnitudePrimary;
					bone.jitterMagnitudeSecondary = _jitterMagnitudeSecondary;
				}
			}
		}

		// If true, adds jitter to animation motion to obscure the rigidity of the animation
		public bool UseJitter {
			get {
				return _useJitter;
			}
			set {
				// Each jitter setter pushes every jitter parameter to the bone, not only the
				// changed one.
				if (_useJitter != value) {
					_useJitter = value;
					SyncJitter();
				}
			}
		}
		// causes jitter effect to propagate to child nodes when jitter component of this node is active
		public bool LinkJitterToParent {
			get {
				return _linkJitterToParent;
			}
			set {
				if (_linkJitterToParent != value) {
					_linkJitterToParent = value;
					SyncJitter();
				}
			}
		}
		// Specifies the lower bound for frequency of delay for jitter
		public float JitterFrequencyMin {
			get {
				return _jitterFrequencyMin;
			}
			set {
				if (_jitterFrequencyMin != value) {
					_jitterFrequencyMin = value;
					SyncJitter();
				}
			}
		}
		// Specifies the upper bound for frequency of delay for jitter
		public float JitterFrequencyMax {
			get {
				return _jitterFrequencyMax;
			}
			set {
				if (_jitterFrequencyMax != value) {
					_jitterFrequencyMax = value;
					SyncJitter();
				}
			}
		}
		// Specifies a speed multiplier for the jitter perturbations
		public float JitterSpeed {
			get {
				return _jitterSpeed;
			}
			set {
				if (_jitterSpeed != value) {
					_jitterSpeed = value;
					SyncJitter();
				}
			}
		}
		// Specifies a minimum bound for jitter perturbation magnitude
		public float JitterMinimum {
			get {
				return _jitterMinimum;
			}
			set {
				if (_jitterMinimum != value) {
					_jitterMinimum = value;
					SyncJitter();
				}
			}
		}
		// Specifies the magnitude of jitter perturbations on this node's primary axis
		public float JitterMagnitudePrimary {
			get {
				return _jitterMagnitudePrimary;
			}
			set {
				if (_jitterMagnitudePrimary != value) {
					_jitterMagnitudePrimary = value;
					SyncJitter();
				}
			}
		}
		// Specifies the magnitude of jitter perturbations on this node's secondary axis
		public float JitterMagnitudeSecondary {
			get {
				return _jitterMagnitudeSecondary;
			}
			set {
				if (_jitterMagnitudeSecondary != value) {
					_jitterMagnitudeSecondary = value;
					SyncJitter();
				}
			}
		}
		#endregion
		
		#region misc 
		/// <summary>
		/// These two flags are only stored. Their setters trigger no sync, and other rig code reads
		/// them.
		/// </summary>
		[SerializeField]
		[HideInInspector]
		protected bool _isKeyNode = false;
		[SerializeField]
		[HideInInspector]
		protected bool _isSemiRootNode = false;
		/// <summary>
		/// Synchronizes all properties and components of this node and attached gameobject. Automatically handles attaching and deletion of required components.
		/// </summary>
		public override void Sync () {
			// The order matters. The Rigidbody must exist before SyncJoint reads its mass, and the
			// joint must be settled before SyncControl tests for the root through a null joint.
			// The capsule sync runs before the prefab sync, and both end by updating the ignore
			// component.
			SyncRigidbody();
			SyncJoint();
			SyncControl();
			SyncRigidbodyOverride();
			SyncCollider();
			SyncColliderPrefab();
			SyncDebugCollision();
			SyncJitter();
		}
		// If true, indicates that this node should be used for ConstrainPositionOnRootPlay.
		public bool IsKeyNode {
			get {
				return _isKeyNode;
			}
			set {
				if (_isKeyNode != value) {
					_isKeyNode = value;
				}
			}
		}
		// If true, indicates that ConstrainPositionOnRootPlay should stop if external object is found within search radius around this node
		public bool IsSemiRootNode {
			get {
				return _isSemiRootNode;
			}
			set {
				if (_isSemiRootNode != value) {
					_isSemiRootNode = value;
				}
			}
		}

		public override void PasteSettingsFrom(MultiGameObjectNode other) {
			// When other is not a PhysicsRigNode, the cast gives null and PasteFrom does nothing
			// for it.
			base.PasteSettingsFrom(other);
			var otherNode = other as PhysicsRigNode;
			PasteFrom(otherNode);
			if (otherNode != null) {
				PasteFrom(otherNode);
			}
		}
		public void PasteFrom(PhysicsRigNode otherNode, bool pasteCore = true,
			bool pasteRigidbody = true,
			bool pasteJoint = true,
			bool pasteJitter = true,
			bool pasteCollider = true) {
			// Fields are copied directly, which bypasses the setters and so their events, warnings
			// and per-field syncs. Each enabled group then syncs once. The flags allow pasting
			// only some groups, for example only the rigidbody values with every other flag false.
			if (otherNode != null) {
				if (pasteCore) {
					base.PasteSettingsFrom(otherNode);
					_pinPowerMultiplier = otherNode.PinPowerMultiplier;
					// After the base settings arrive, the connected object may differ, so it is
					// resynced before any component is touched.
					this.SyncConnectedGameObject();
				}
				
				if (pasteRigidbody) {
					_mass = otherNode.Mass;
					_drag = otherNode.Drag;
					_angularDrag = otherNode.AngularDrag;
					_useOverrideInertiaTensor = otherNode.UseOverrideInertiaTensor;
					_overrideInertiaTensor = otherNode.OverrideInertiaTensor;
					_useOverrideCenterOfMass = otherNode.UseOverrideCenterOfMass;
					_overrideCenterOfMass = otherNode.OverrideCenterOfMass;
					SyncRigidbody();
					SyncRigidbodyOverride();
				}

				if (pasteJoint) {
					_primaryAxisMinAngle = otherNode.PrimaryAxisMinAngle;
					_primaryAxisMaxAngle = otherNode.PrimaryAxisMaxAngle;
					_secondaryAxisLimitAngle = otherNode.SecondaryAxisLimitAngle;
					_twistAxisLimitAngle = otherNode.TwistAxisLimitAngle;
					_swapSecondaryAndTwistAxis = otherNode.SwapSecondaryAndTwistAxis;
					_scaleMassToParent = otherNode.ScaleMassToParent;
					_useHardJointLimits = otherNode.UseHardJointLimits;
					_rotationDriveMode = otherNode.RotationDriveMode;
					_globalDriveMultiplier = otherNode.GlobalDriveMultiplier;
					_yzDriveMultiplier = otherNode.YZDriveMultiplier;
					_relaxPinSearchDepth = otherNode.RelaxPinSearchDepth;
					_overrideGlobalDriveSpring = otherNode.OverrideGlobalDriveSpring;
					_overrideGlobalDriveDamperRatio = otherNode.OverrideGlobalDriveDamperRatio;
					_overrideGlobalDriveMaxForceRatio = otherNode.OverrideGlobalDriveMaxForceRatio;
					_jointDriveTargetRotationPrimary = otherNode.JointDriveTargetRotationPrimary;
					_jointDriveTargetRotationSecondary = otherNode.JointDriveTargetRotationSecondary;
					_jointDriveTargetRotationTwist = otherNode.JointDriveTargetRotationTwist;
					_linearLimit = otherNode.LinearLimit;
					_linearDriveSpring = otherNode.LinearDriveSpring;
					_linearDriveDamperRatio = otherNode.LinearDriveDamperRatio;
					_linearJointDriveMultiplier = otherNode.LinearJointDriveMultiplier;
					_jointDriveTargetPosition = otherNode.JointDriveTargetPosition;
					// Outside play mode, SyncJoint also pushes limits, drives and targets, so the
					// pasted joint values reach the joint there.
					SyncJoint();
				} 
			
				if (pasteCollider) {
					_addCollider = otherNode.AddCollider;
					_colliderDirection = otherNode.ColliderDirection;
					_colliderSwapOrient = otherNode.ColliderSwapOrient;
					_colliderRadius = otherNode.ColliderRadius;
					_colliderHeight = otherNode.ColliderHeight;
					_colliderCenterOffset = otherNode.ColliderCenterOffset;
					_colliderAutoSizeRatio = otherNode.ColliderAutoSizeRatio;
					_colliderAutoSizeSkipChild = otherNode.ColliderAutoSizeSkipChild;
					_colliderIgnoreSearchUpDepth = otherNode.ColliderIgnoreSearchUpDepth;
					_colliderIgnoreSearchDownDepth = otherNode.ColliderIgnoreSearchDownDepth;
					_colliderPrefab = otherNode.ColliderPrefab;
					// The capsule is synced before the prefab, and both refresh the ignore
					// component.
					SyncCollider();
					SyncColliderPrefab();
				} 
				
				if (pasteJitter) {
					_useJitter = otherNode.UseJitter;
					_linkJitterToParent = otherNode.LinkJitterToParent;
					_jitterFrequencyMin = otherNode.JitterFrequencyMin;
					_jitterFrequencyMax = otherNode.JitterFrequencyMax;
					_jitterSpeed = otherNode.JitterSpeed;
					_jitterMinimum = otherNode.JitterMinimum;
					_jitterMagnitudePrimary = otherNode.JitterMagnitudePrimary;
					_jitterMagnitudeSecondary = otherNode.JitterMagnitudeSecondary;
					SyncJitter();
				}
			}
		}
		/// <summary>
		/// Initialize variables of this PhysicsRigNode prior to physics rig initialization
		/// </summary>
		public virtual void InitVariables() {
			// Only the field is reset. Joint drives keep their old strength until the next
			// SyncJointDrive.
			_relativeDriveMultiplier = 1;
		}
		#endregion
	}
}

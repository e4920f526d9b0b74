/*
 * Stores rig-wide physics settings for a bone-pose manager whose node list holds PhysicsRigNode
 * entries. These cover joint drive, control joint spring and damper, drag, collider sizing, jitter
 * and collision, and every property setter pushes a change to all nodes through a Sync loop. The
 * class also creates control objects from a prefab under a container, registers pins by node name,
 * and runs a pose conversion spread over FixedUpdate steps. A Convert call freezes the current
 * angles, disables collision, adjusts controls, destroys pins and arms a cycle counter.
 * FixedUpdate then steps each node's alignment until the counter runs out, restores the settings
 * and fires onConvertedToBonePose. Serialization mirrors the linked node list into a plain list
 * and back.
 */
using System.Collections.Generic;
using UltimateUtilities;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UltimateSkin;

namespace UltimatePhysicsRig
{
    /// <summary>
    /// Because of ExecuteInEditMode, Awake, OnEnable and Update also run in the editor, which is
    /// why Start, Init and OnEnable check Application.isPlaying before initialising nodes or
    /// binding input.
    /// </summary>
    [ExecuteInEditMode]
    public class PhysicsRig : BonePoseManager
    {
        public bool providesCoreSettings = true;
        public bool providesRigidbodySettings = true;
        public bool providesJointSettings = true;
        public bool providesJitterSettings = true;
        public bool providesColliderSettings = true;

        /// <summary>
        /// These are backing fields for the global joint-drive settings. Change them through the
        /// matching properties so that SyncJointDrive reaches every node, because a direct field
        /// write leaves the nodes out of date.
        /// </summary>
        [SerializeField, HideInInspector]
        protected float _globalDriveSpring = 20f;
        [SerializeField, HideInInspector]
        protected float _globalDriveDamperRatio = 0.15f;
        [SerializeField, HideInInspector]
        protected float _globalDriveMaxForceRatio = 1.8f;
        [SerializeField, HideInInspector]
        protected float _globalDriveFactor = 5f;
        /// <summary>
        /// This is the floor applied to the drive factor while a conversion runs. With the defaults
        /// (factor 5, minimum 5) nothing changes, but a factor of 2 would be raised to 5 for the
        /// conversion and put back to 2 when it finishes.
        /// </summary>
        [SerializeField, HideInInspector]
        protected float _minimumDriveFactorDuringPoseConversion = 5f;
        [SerializeField, HideInInspector]
        protected float _softLimitMultiplier = 5f;

        /// <summary>
        /// These are the spring, damper and force limits for the control joints; their properties
        /// resync every node through SyncControl.
        /// </summary>
        [SerializeField, HideInInspector]
        protected float _controlPositionSpring = 2000f;
        [SerializeField, HideInInspector]
        protected float _controlPositionDamper = 35f;
        [SerializeField, HideInInspector]
        protected float _controlPositionMaxForce = 1000f;
        [SerializeField, HideInInspector]
        protected float _controlRotationSpring = 250f;
        [SerializeField, HideInInspector]
        protected float _controlRotationDamper = 5f;
        [SerializeField, HideInInspector]
        protected float _controlRotationMaxForce = 1000f;
        [SerializeField, HideInInspector]
        protected float _controlFactor = 1f;

        /// <summary>
        /// SetAllDrag and SetAllAngularDrag apply these values; editing them alone does not touch
        /// any node until one of those methods is called.
        /// </summary>
        [HideInInspector]
        public float setAllDragValue = .1f;
        [HideInInspector]
        public float setAllAngularDragValue = 1f;

        [SerializeField, HideInInspector]
        protected float _defaultColliderAutoSizeRatio = 4f;
        [SerializeField, HideInInspector]
        protected bool _useJointProjection = false;
        [SerializeField, HideInInspector]
        protected bool _debugCollision = false;
        [SerializeField, HideInInspector]
        protected Material _debugCollisionMaterial;

        [SerializeField, HideInInspector]
        protected bool _useJitter = true;
        [SerializeField, HideInInspector]
        protected bool _useInterpolation = false;
        [SerializeField, HideInInspector]
        protected bool _disableCollision = false;

        [SerializeField, HideInInspector]
        protected Transform _controlContainer; // container for generated Control objects for each node
        /// <summary>
        /// CreateControl instantiates this template, and it returns null unless both this and the
        /// container are set.
        /// </summary>
        [SerializeField, HideInInspector]
        protected Transform _controlPrefab;

        [HideInInspector]
        public bool showCore = true;
        [HideInInspector]
        public bool showRigidbody = true;
        [HideInInspector]
        public bool showJoint = true;
        [HideInInspector]
        public bool showJitter = true;
        [HideInInspector]
        public bool showCollider = true;

        public UnityEvent<PhysicsRigNode> onControlChange;

        /// <summary>
        /// This flag is true only when AddTempRootControl switched a root control on itself.
        /// RemoveTempRootControl checks it, so it never removes a control that was already there.
        /// </summary>
        protected bool didAddTempRootControl;

        /// <summary>
        /// This is the conversion counter. A value of -1 means idle, and a positive value is the
        /// number of FixedUpdate alignment steps still to run. At 0 the finishing step runs once
        /// and the counter drops back to -1.
        /// </summary>
        protected int tryCyclesLeft = -1;
        public bool usePidOnPoseConversion = true;
        /// <summary>
        /// This sets how many alignment steps a conversion takes. At the default 100 and a 0.02 s
        /// fixed timestep, that is about two seconds of physics time.
        /// </summary>
        public int pidCylces = 100;
        /// <summary>
        /// These gains are passed unchanged to each node's TryAlignToTargetAngles on every
        /// conversion step.
        /// </summary>
        public float pidPresentFactor = .2f;
        public float pidIntegralFactor = .05f;
        public float pidDerivFactor = 1f;

        [System.NonSerialized]
        public bool addControlJointsToNodes;

        public UnityEvent<PhysicsRig> onConvertedToBonePose = new UnityEvent<PhysicsRig>();
        public UnityEvent<PhysicsRig> onBeginConvertControlsAndPinsToBonePose = new UnityEvent<PhysicsRig>();
        public UnityEvent<PhysicsRig> onBeginConvertPinsToBonePose = new UnityEvent<PhysicsRig>();
        public UnityEvent<PhysicsRig> onControlVisibilityChanged = new UnityEvent<PhysicsRig>();

        [SerializeField, HideInInspector]
        protected bool _controlVisibility = true;

        /// <summary>
        /// OnEnable binds the performed callback to ConvertPinsToBonePoseAction, but only in play
        /// mode and only when useInputSystem is true.
        /// </summary>
        public InputActionReference convertToPoseActionReference;
        /// <summary>
        /// didUseInputSystem records that OnEnable subscribed, so OnDisable unsubscribes once and
        /// only if a subscription was made, even if useInputSystem has changed since.
        /// </summary>
        protected bool didUseInputSystem;
        protected bool useInputSystem;

        /// <summary>
        /// _saveGlobalDriveFactor keeps the drive factor from before a conversion so the finishing
        /// step can restore it. _saveToPose is the pose to write the result into, or null for none.
        /// </summary>
        protected float _saveGlobalDriveFactor = 0f;
        protected BonePoseManager.Pose _saveToPose;

        [SerializeField, HideInInspector]
        protected bool _complyEnabled;

        /// <summary>
        /// ZeroVelocity sets this flag and the next FixedUpdate consumes it, so velocities are
        /// cleared on a physics step rather than at the moment of the call.
        /// </summary>
        protected bool triggerZeroVelocityFixedUpdate           = false;

        /// <summary>
        /// This version of the PhysicsRigNode list is used to properly serialize/de-serialize
        /// the physics rig nodes.
        /// </summary>
        [HideInInspector]
        public List<PhysicsRigNode> physicsRigNodes;

        /// <summary>
        /// Every entry in nodes must be a PhysicsRigNode, because here and in every loop below the
        /// cast throws InvalidCastException for any other node type. Init calls this only in play
        /// mode.
        /// </summary>
        public void InitNodes()
        {
            foreach (var node in nodes)
            {
                ((PhysicsRigNode)node).InitVariables();
            }
        }

        // Sync methods for PhysicsRigNodes

        public void SyncRigidbodyComponents()
        {
            // For each node the base rigidbody sync runs first and then the override sync, one
            // node at a time.
            foreach (PhysicsRigNode node in nodes)
            {
                node.SyncRigidbody();
                node.SyncRigidbodyOverride();
            }
        }

        public void SyncRigidbodyCollision()
        {
            foreach (var node in nodes)
            {
                ((PhysicsRigNode)node).SyncRigidbodyCollision();
            }
        }

        public void SyncJoint()
        {
            foreach (var node in nodes)
            {
                ((PhysicsRigNode)node).SyncJoint();
            }
        }

        public void SyncJointDrive()
        {
            foreach (var node in nodes)
            {
                ((PhysicsRigNode)node).SyncJointDrive();
            }
        }

        public void SyncControl()
        {
            foreach (var node in nodes)
            {
                ((PhysicsRigNode)node).SyncControl();
            }
        }

        public void SyncJointAndControl()
        {
            foreach (PhysicsRigNode node in nodes)
            {
                node.SyncJoint();
                node.SyncControl();
            }
        }

        public void SyncDebugCollision()
        {
            foreach (var node in nodes)
            {
                ((PhysicsRigNode)node).SyncDebugCollision();
            }
        }

        /// <summary>
        /// Each node takes its joint drive target from its current angles, as opposed to the stored
        /// bone pose.
        /// </summary>
        public void SetJointDrivesFromCurrentAngles()
        {
            foreach (var node in nodes)
            {
                ((PhysicsRigNode)node).SetJointDriveFromCurrent();
            }
        }

        public void SyncCollider()
        {
            foreach (var node in nodes)
            {
                ((PhysicsRigNode)node).SyncCollider();
            }
        }

        public void SyncColliderPrefab()
        {
            foreach (var node in nodes)
            {
                ((PhysicsRigNode)node).SyncColliderPrefab();
            }
        }

        public void SyncJitter()
        {
            foreach (var node in nodes)
            {
                ((PhysicsRigNode)node).SyncJitter();
            }
        }

        /// <summary>
        /// Every setter below compares against the stored value first, so assigning an unchanged
        /// value skips the resync loop over all nodes.
        /// </summary>
        public float GlobalDriveSpring
        {
            get { return _globalDriveSpring; }
            set
            {
                if (_globalDriveSpring != value)
                {
                    _globalDriveSpring = value;
                    SyncJointDrive();
                }
            }
        }

        public float GlobalDriveDamperRatio
        {
            get { return _globalDriveDamperRatio; }
            set
            {
                if (_globalDriveDamperRatio != value)
                {
                    _globalDriveDamperRatio = value;
                    SyncJointDrive();
                }
            }
        }

        public float GlobalDriveMaxForceRatio
        {
            get { return _globalDriveMaxForceRatio; }
            set
            {
                if (_globalDriveMaxForceRatio != value)
                {
                    _globalDriveMaxForceRatio = value;
                    SyncJointDrive();
                }
            }
        }

        public float GlobalDriveFactor
        {
            get { return _globalDriveFactor; }
            set
            {
                if (_globalDriveFactor != value)
                {
                    _globalDriveFactor = value;
                    SyncJointDrive();
                }
            }
        }

        /// <summary>
        /// Unlike the other settings, this setter triggers no sync; StartTryAlignToTargetAngles
        /// reads the value only when a conversion begins.
        /// </summary>
        public float MinimumDriveFactorDuringPoseConversion
        {
            get { return _minimumDriveFactorDuringPoseConversion; }
            set
            {
                if (_minimumDriveFactorDuringPoseConversion != value)
                {
                    _minimumDriveFactorDuringPoseConversion = value;
                }
            }
        }

        /// <summary>
        /// Joint projection and the soft limit multiplier resync through the full SyncJoint, not
        /// SyncJointDrive.
        /// </summary>
        public bool UseJointProjection
        {
            get { return _useJointProjection; }
            set
            {
                if (_useJointProjection != value)
                {
                    _useJointProjection = value;
                    SyncJoint();
                }
            }
        }

        public float SoftLimitMultiplier
        {
            get { return _softLimitMultiplier; }
            set
            {
                if (_softLimitMultiplier != value)
                {
                    _softLimitMultiplier = value;
                    SyncJoint();
                }
            }
        }


        public float ControlPositionSpring
        {
            get { return _controlPositionSpring; }
            set
            {
                if (_controlPositionSpring != value)
                {
                    _controlPositionSpring = value;
                    SyncControl();
                }
            }
        }

        public float ControlPositionDamper
        {
            get { return _controlPositionDamper; }

            set
            {
                if (_controlPositionDamper != value)
                {
                    _controlPositionDamper = value;
                    SyncControl();
                }
            }
        }

        public float ControlPositionMaxForce
        {
            get { return _controlPositionMaxForce; }
            set
            {
                if (_controlPositionMaxForce != value)
                {
                    _controlPositionMaxForce = value;
                    SyncControl();
                }
            }
        }

        public float ControlRotationSpring
        {
            get { return _controlRotationSpring; }
            set
            {
                if (_controlRotationSpring != value)
                {
                    _controlRotationSpring = value;
                    SyncControl();
                }
            }
        }

        public float ControlRotationDamper
        {
            get { return _controlRotationDamper; }
            set
            {
                if (_controlRotationDamper != value)
                {
                    _controlRotationDamper = value;
                    SyncControl();
                }
            }
        }

        public float ControlRotationMaxForce
        {
            get { return _controlRotationMaxForce; }
            set
            {
                if (_controlRotationMaxForce != value)
                {
                    _controlRotationMaxForce = value;
                    SyncControl();
                }
            }
        }

        public float ControlFactor
        {
            get { return _controlFactor; }
            set
            {
                if (_controlFactor != value)
                {
                    _controlFactor = value;
                    SyncControl();
                }
            }
        }

        // Rigidbody drag commands

        public void SetAllDrag()
        {
            foreach (var node in nodes)
            {
                ((PhysicsRigNode)node).Drag = setAllDragValue;
            }
        }

        public void SetAllDragTo(float val)
        {
            foreach (var node in nodes)
            {
                ((PhysicsRigNode)node).Drag = val;
            }
        }

        public void SetAllAngularDrag()
        {
            foreach (var node in nodes)
            {
                ((PhysicsRigNode)node).AngularDrag = setAllAngularDragValue;
            }
        }

        public void SetAllAngularDragTo(float val)
        {
            foreach (var node in nodes)
            {
                ((PhysicsRigNode)node).AngularDrag = val;
            }
        }

        // collider methods

        public float DefaultColliderAutoSizeRatio
        {
            get { return _defaultColliderAutoSizeRatio; }
            set
            {
                if (_defaultColliderAutoSizeRatio != value)
                {
                    _defaultColliderAutoSizeRatio = value;
                    SyncCollider();
                }
            }
        }

        public bool DebugCollision
        {
            get { return _debugCollision; }
            set
            {
                if (_debugCollision != value)
                {
                    _debugCollision = value;
                    SyncDebugCollision();
                }
            }
        }


        public Material DebugCollisionMaterial
        {
            get { return _debugCollisionMaterial; }
            set
            {
                if (_debugCollisionMaterial != value)
                {
                    _debugCollisionMaterial = value;
                    SyncDebugCollision();
                }
            }
        }

        // jitter

        public bool UseJitter
        {
            get { return _useJitter; }
            set
            {
                if (_useJitter != value)
                {
                    _useJitter = value;
                    SyncJitter();
                }
            }
        }

        /// <summary>
        /// Interpolation is pushed through SyncRigidbodyComponents, so both the base and override
        /// rigidbody syncs run on each node.
        /// </summary>
        public bool UseInterpolation
        {
            get { return _useInterpolation; }
            set
            {
                if (_useInterpolation != value)
                {
                    _useInterpolation = value;
                    SyncRigidbodyComponents();
                }
            }
        }

        /// <summary>
        /// This is the persistent collision switch. It is separate from the write-only
        /// TempDisableCollision that conversions turn on and off.
        /// </summary>
        public bool DisableCollision
        {
            get { return _disableCollision; }
            set
            {
                if (_disableCollision != value)
                {
                    _disableCollision = value;
                    SyncRigidbodyCollision();
                }
            }
        }

        /// <summary>
        /// The base class sets _dirty, and the four broad syncs run only while it is set. The flag
        /// is cleared afterwards, so a second call does nothing until the rig is flagged again.
        /// </summary>
        public override void Clean()
        {
            if (_dirty)
            {
                SyncRigidbodyComponents();
                SyncJointAndControl();
                SyncCollider();
                SyncColliderPrefab();
                _dirty = false;
            }
        }

        // Control container methods 

        protected void ValidateControlContainer()
        {
            // Check if container is a descendant if the PhysicsRig transform hierarchy. If not, reset.
            if (_controlContainer != null)
            {
                // GetComponentInParent checks the container itself and then its ancestors, so the
                // nearest PhysicsRig found must be this one. A container under a nested rig, or
                // outside any rig, is rejected.
                PhysicsRig parentPhysicsRig = _controlContainer.GetComponentInParent<PhysicsRig>();
                if (parentPhysicsRig == null || parentPhysicsRig != this)
                {
                    Debug.LogError("Control container must be under the Physics Rig transform hierarchy. Setting to null. Please set to a valid transform under the Physics Rig hiearchy.");
                    _controlContainer = null;
                }
            }
        }

        /// <summary>
        /// A container for the physics rig control objects.
        /// </summary>
        public Transform ControlContainer
        {
            get { return _controlContainer; }
            set
            {
                if (_controlContainer != value)
                {
                    _controlContainer = value;

                    // clear the contents of the control container
                    if (_controlContainer != null)
                    {
                        // The children are collected into a list first, so the destroy loop does
                        // not enumerate the same child collection it is changing.
                        List<Transform> destroyTransforms = new List<Transform>();
                        foreach (Transform t in _controlContainer)
                        {
                            destroyTransforms.Add(t);
                        }

                        foreach (Transform t in destroyTransforms)
                        {
                            Rigidbody r = t.GetComponent<Rigidbody>();

                            // Only children that look like generated controls are removed: the
                            // name ends in "Control" and the child has a kinematic Rigidbody. Any
                            // other child of the new container is left in place.
                            if (t.name.EndsWith("Control") && r != null && r.isKinematic)
                            {
                                DestroyGameObject(t.gameObject);
                            }
                        }
                    }

                    // Validation can set the container back to null, and SyncControl then runs
                    // with whatever value remains.
                    ValidateControlContainer();
                    SyncControl();
                }
            }
        }

        public Transform ControlPrefab
        {
            get { return _controlPrefab; }
            set
            {
                if (_controlPrefab != value)
                {
                    _controlPrefab = value;
                    SyncControl();
                }
            }
        }

        /// <summary>
        /// Syncs the visibility ControlVisibility to the whole control game object
        /// (all child renderers are enabled/disabled).
        /// </summary>
        /// <param name="go"></param>
        protected void SyncControlGameObjectVisibility(GameObject go)
        {
            // In edit mode the renderers are always enabled so controls stay visible in the scene;
            // in play mode they follow ControlVisibility.
            bool enableRenderer = !Application.isPlaying || _controlVisibility;

            foreach(Renderer renderer in go.GetComponentsInChildren<Renderer>())
            {
                renderer.enabled = enableRenderer;
            }
        }

        public bool ControlVisibility
        {
            get { return _controlVisibility; }
            set
            {
                if (_controlVisibility != value)
                {
                    // Listeners of onControlVisibilityChanged run only after every existing
                    // control's renderers have been updated.
                    _controlVisibility = value;
                    SyncControlVisibility();
                    onControlVisibilityChanged.Invoke(this);
                }
            }
        }

        /// <summary>
        /// Sets each control's visibility to the global visibility.
        /// </summary>
        protected void SyncControlVisibility()
        {
            foreach (PhysicsRigNode node in nodes)
            {
                if (node.ControlGameObject != null)
                {
                    SyncControlGameObjectVisibility(node.ControlGameObject);
                }
            }
        }

        public UnityEvent<PhysicsRigNode, GameObject> OnPinRegistered
        {
            get { return onPinRegistered; }
        }

        protected UnityEvent<PhysicsRigNode, GameObject> onPinRegistered = new UnityEvent<PhysicsRigNode, GameObject>();

        /// <summary>
        /// The node is looked up by name, and an unknown name does nothing and fires no event.
        /// Otherwise the pin is added, joint drives resync across all nodes, and the event fires
        /// last. DeregisterPin follows the same order.
        /// </summary>
        public void RegisterPin(GameObject go, string onNodeName)
        {
            PhysicsRigNode node = (PhysicsRigNode)GetNodeByName(onNodeName);

            if (node != null)
            {
                node.RegisterPin(go);
                SyncJointDrive();
                onPinRegistered.Invoke(node, go);
            }
        }

        protected UnityEvent<PhysicsRigNode, GameObject> onPinDeregistered = new UnityEvent<PhysicsRigNode, GameObject>();

        public UnityEvent<PhysicsRigNode, GameObject> OnPinDeregistered
        {
            get { return onPinDeregistered; }
        }

        public void DeregisterPin(GameObject go, string onNodeName)
        {
            PhysicsRigNode node = (PhysicsRigNode)GetNodeByName(onNodeName);

            if (node != null)
            {
                node.DeregisterPin(go);
                SyncJointDrive();
                onPinDeregistered.Invoke(node, go);
            }
        }

        // Core commands

        public void NotifyControlChange(PhysicsRigNode node)
        {
            // Unlike the other events, onControlChange has no initializer, so it is checked for
            // null before invoking.
            if (onControlChange != null)
            {
                onControlChange.Invoke(node);
            }
        }

        /// <summary>
        /// The new control gets its renderer visibility set straight away, so a control created in
        /// play mode while controls are hidden starts hidden.
        /// </summary>
        public GameObject CreateControl()
        {
            if (_controlContainer != null && _controlPrefab != null)
            {
                GameObject go = CreateGameObject(_controlPrefab, _controlContainer);
                SyncControlGameObjectVisibility(go);

                return go;
            }
            return null;
        }

        /// <summary>
        /// Every node with a matching name changes, not just the first, and a name with no match
        /// changes nothing. ToggleNodeAddControl matches names the same way.
        /// </summary>
        public void SetNodeAddControl(string nodeName, bool on)
        {
            foreach (var node in nodes)
            {
                if (node.NodeName == nodeName)
                {
                    ((PhysicsRigNode)node).AddControl = on;
                }
            }
        }

        public void ToggleNodeAddControl(string nodeName)
        {
            foreach (var node in nodes)
            {
                if (node.NodeName == nodeName)
                {
                    var n = (PhysicsRigNode)node;
                    n.AddControl = !n.AddControl;
                }
            }
        }

        public void RemoveAllControls()
        {
            foreach (var node in nodes)
            {
                ((PhysicsRigNode)node).AddControl = false;
            }
        }

        /// <summary>
        /// Throughout this class, a node with no ConnectedJoint counts as a root; only non-root
        /// nodes lose their controls here.
        /// </summary>
        public void RemoveAllNonRootControls()
        {
            foreach (PhysicsRigNode node in nodes)
            {
                if (node.ConnectedJoint != null)
                {
                    ((PhysicsRigNode)node).AddControl = false;
                }
            }
        }

        /// <summary>
        /// Only non-root key nodes gain a control. Root nodes and non-key nodes keep whatever
        /// setting they already had.
        /// </summary>
        public void AddAllKeyNodeControls()
        {
            foreach (PhysicsRigNode node in nodes)
            {
                if (node.ConnectedJoint != null && node.IsKeyNode)
                {
                    ((PhysicsRigNode)node).AddControl = true;
                }
            }
        }

        /// <summary>
        /// If no root controllers, add one temporarily to the root node.
        /// </summary>
        protected void AddTempRootControl()
        {
            // Only the first root node in list order is considered. If it already has a control,
            // the loop stops; otherwise it gets one and the flag records that. With no root node
            // at all, nothing changes and the flag stays false.
            didAddTempRootControl = false;

            foreach (PhysicsRigNode node in nodes)
            {
                if (node.ConnectedJoint == null)
                {
                    if (node.AddControl) // if control has been added to root don't add one temporarily
                    {
                        break;
                    }
                    else
                    {
                        node.AddControl = true;
                        didAddTempRootControl = true;
                        return;
                    }
                }
            }
        }

        protected void RemoveTempRootControl()
        {
            // The first node without a ConnectedJoint loses its control, matching
            // AddTempRootControl, and the flag is cleared.
            if (didAddTempRootControl)
            {
                foreach (PhysicsRigNode node in nodes)
                {
                    if (node.ConnectedJoint != null)
                    {
                        continue;
                    }
                    node.AddControl = false;
                    didAddTempRootControl = false;
                    return;
                }
            }
        }

        /// <summary>
        /// This changes ControlOn only on non-root nodes that have a control, and leaves AddControl
        /// alone. TurnOnAllNonRootControls can therefore switch the same controls back on when a
        /// conversion finishes.
        /// </summary>
        public void TurnOffAllNonRootControls()
        {
            foreach (PhysicsRigNode node in nodes)
            {
                if (node.ConnectedJoint != null && node.AddControl)
                {
                    node.ControlOn = false;
                }
            }
        }

        public void TurnOnAllNonRootControls()
        {
            foreach (PhysicsRigNode node in nodes)
            {
                if (node.ConnectedJoint != null && node.AddControl)
                {
                    node.ControlOn = true;
                }
            }
        }

        /// <summary>
        /// This is a write-only switch forwarded to every node. A conversion sets it to true at its
        /// start and false in its finishing step.
        /// </summary>
        public bool TempDisableCollision
        {
            set
            {
                foreach (var node in nodes)
                {
                    ((PhysicsRigNode)node).TempDisableCollision = value;
                }
            }
        }

        protected void StartTryAlignToTargetAngles()
        {
            // The old factor is saved before any raise so the finishing step can restore it. The
            // raise goes through the property, so joint drives resync only when the factor
            // actually changes.
            _saveGlobalDriveFactor = _globalDriveFactor;

            if (_globalDriveFactor < _minimumDriveFactorDuringPoseConversion)
            {
                GlobalDriveFactor = _minimumDriveFactorDuringPoseConversion;
            }

            // Once the counter is armed, FixedUpdate drives the conversion, and
            // CheckReadToConvertToBonePose returns false until it ends.
            tryCyclesLeft = pidCylces;

            foreach (var node in nodes)
            {
                ((PhysicsRigNode)node).StartTryAlignToTargetAngles();
            }
        }

        protected void TryAlignToTargetAngles()
        {
            // A positive count runs one alignment step per node per fixed update, and zero runs
            // the finishing step exactly once before the counter falls to -1. For example,
            // pidCylces 3 gives steps at 3, 2 and 1, the finish at 0, then idle.
            if (tryCyclesLeft > 0)
            {
                tryCyclesLeft--;
                foreach (var node in nodes)
                {
                    ((PhysicsRigNode)node).TryAlignToTargetAngles(pidPresentFactor, pidIntegralFactor, pidDerivFactor);
                }
            }
            else if (tryCyclesLeft == 0)
            {
                tryCyclesLeft--;
                TempDisableCollision = false;

                // The target pose is written once and then cleared, so a later conversion started
                // without a pose leaves it untouched.
                if (_saveToPose != null)
                {
                    UpdatePose(_saveToPose, false);
                    _saveToPose = null;
                }

                // The saved factor is restored, which resyncs the drives if it was raised.
                // Controls switched off by ConvertPinsToBonePose come back on, and a temporary
                // root control is removed.
                GlobalDriveFactor = _saveGlobalDriveFactor;
                TurnOnAllNonRootControls();
                RemoveTempRootControl();

                foreach (var node in nodes)
                {
                    ((PhysicsRigNode)node).FinishTryAlignToTargetAngles();
                }

                // Listeners run after every node has finished its alignment, and by then the
                // counter is already -1.
                onConvertedToBonePose.Invoke(this);
            }
        }

        /// <summary>
        /// This returns true only while no conversion is running.
        /// </summary>
        public bool CheckReadToConvertToBonePose()
        {
            return tryCyclesLeft < 0;
        }

        /// <summary>
        /// Convert to pose by driving joints to bone pose angles. 
        /// 
        /// If a pose is given, the resulting pose is saved to it at the end of the conversion.
        /// </summary>
        public void ConvertControlsAndPinsToBonePose(BonePoseManager.Pose poseToSaveTo)
        {
            // A call made while a conversion is running is ignored, and its pose argument is
            // discarded.
            if (tryCyclesLeft < 0)
            {
                onBeginConvertControlsAndPinsToBonePose.Invoke(this);

                // Collision goes off and the current angles are applied before any controls
                // change. After that, each node's pins are destroyed, and only then does alignment
                // begin.
                TempDisableCollision = true;
                _saveToPose = poseToSaveTo;
                ApplyCurrentAngles();  // temp freeze in current pose
                // Non-root controls are removed outright here, unlike ConvertPinsToBonePose, which
                // only switches them off; AddTempRootControl then gives the root a control if it
                // lacks one.
                RemoveAllNonRootControls();
                AddTempRootControl();

                foreach (var node in nodes)
                {
                    // This is a static call on InteractionSystem, so it needs no reference to an
                    // interaction system instance.
                    InteractionSystem.DestroyAllPinsForPinnedGameObject(((PhysicsRigNode)node).ConnectedGameObject);
                }

                StartTryAlignToTargetAngles();
            }
        }

        /// <summary>
        /// Convert to pose by driving joints to bone pose angles. 
        /// 
        /// Will not perform save to pose at conclusion of method.
        /// </summary>
        public void ConvertControlsAndPinsToBonePose()
        {
            ConvertControlsAndPinsToBonePose(null);
        }

        /// <summary>
        /// Called by convert to pose input action command
        /// </summary>
        /// <param name="context"></param>
        protected void ConvertControlsAndPinsToBonePoseAction(InputAction.CallbackContext context)
        {
            ConvertControlsAndPinsToBonePose(null);
        }

        /// <summary>
        /// Convert to pose with root controller staying on.  
        /// </summary>
        public void ConvertPinsToBonePose()
        {
            // This is ignored while a conversion runs and saves to no pose. Non-root controls keep
            // AddControl but are switched off, and the finishing step turns them back on.
            if (tryCyclesLeft < 0)
            {
                onBeginConvertPinsToBonePose.Invoke(this);
                TempDisableCollision = true;
                ApplyCurrentAngles();  // temp freeze in current pose
                TurnOffAllNonRootControls();

                AddTempRootControl();

                foreach (var node in nodes)
                {
                    InteractionSystem.DestroyAllPinsForPinnedGameObject(((PhysicsRigNode)node).ConnectedGameObject);
                }

                StartTryAlignToTargetAngles();
            }          
        }

        /// <summary>
        /// Called by convert to pose input action command
        /// </summary>
        /// <param name="context"></param>
        protected void ConvertPinsToBonePoseAction(InputAction.CallbackContext context)
        {
            // The input action is ignored whenever UIUtilities reports an active input field.
            if (!UIUtilities.IsInputFieldActive())
            {
                ConvertPinsToBonePose();
            }
        }

        /// <summary>
        /// Compliance methods.
        /// </summary>
        public bool ComplyEnabled
        {
            get { return _complyEnabled; }
            set
            {
                // Compliance resyncs through SyncJitter rather than through a sync of its own.
                if (_complyEnabled != value)
                {
                    _complyEnabled = value;
                    SyncJitter();
                }
            }
        }

        protected void ProcessComply()
        {
            // Each node's compliance step runs once per fixed update, and only while compliance is
            // enabled.
            if (_complyEnabled)
            {
                foreach (var node in nodes)
                {
                    ((PhysicsRigNode)node).ProcessComply();
                }
            }
        }

        public void ZeroVelocity()
        {
            triggerZeroVelocityFixedUpdate = true;
        }

        protected void ZeroVelocityFixedUpdate()
        {
            if (triggerZeroVelocityFixedUpdate)
            {
                foreach(var node in nodes)
                {
                    ((PhysicsRigNode)node).ZeroVelocity();
                }

                triggerZeroVelocityFixedUpdate = false;
            }
        }

        /// <summary>
        /// New nodes are appended to the end of the list and bound to this rig.
        /// </summary>
        public override MultiGameObjectNode AddNode()
        {
            PhysicsRigNode node = new PhysicsRigNode(this);
            nodes.AddLast(node);
            return node;
        }

        public override MultiGameObjectNode DuplicateNode(MultiGameObjectNode node)
        {
            // LinkedList.Find returns the first entry equal to node, or null if the node is not in
            // this rig. The copy is inserted right after the original so list order is preserved.
            LinkedListNode<MultiGameObjectNode> ll = nodes.Find(node);

            if (ll != null)
            {
                PhysicsRigNode newNode = new PhysicsRigNode(node as PhysicsRigNode);
                nodes.AddAfter(ll, newNode);

                return newNode;
            }
            return null;
        }

        public override MultiGameObjectNode PasteNewNode()
        {
            // nodeCopy comes from the base class; the copy made from it is appended at the end of
            // the list.
            if (nodeCopy != null)
            {
                PhysicsRigNode newNode = new PhysicsRigNode(nodeCopy as PhysicsRigNode);

                if (newNode != null)
                {
                    nodes.AddLast(newNode);
                }
                return newNode;
            }
            return null;
        }

        /// <summary>
        /// This builds the name-to-GameObject lookup depth-first, skipping the control container
        /// and everything under it so generated controls never enter the lookup. With duplicate
        /// names, the later one visited wins; for example, with two children both named Hand, the
        /// second replaces the first.
        /// </summary>
        protected override void SyncDescendantLookupRecursive(Transform t)
        {
            foreach (Transform child in t)
            {
                if (child == _controlContainer)
                {
                    continue;
                }

                if (_descendantNameToGameObject.ContainsKey(child.name))
                {
                    _descendantNameToGameObject.Remove(child.name);
                }
                _descendantNameToGameObject.Add(child.name, child.gameObject);

                SyncDescendantLookupRecursive(child);
            }
        }

        /// <summary>
        /// Keeps track of each PhysicsRigNode, so that we can serialize 
        /// the nodes of this class.
        /// </summary>
        public override void OnBeforeSerialize()
        {
            // Unity serializes List but not LinkedList, so the nodes are copied in order into
            // physicsRigNodes before each save. RebuildNodesLinkedList performs the reverse copy.
            if (physicsRigNodes == null)
            {
                physicsRigNodes = new List<PhysicsRigNode>();
            }
            else
            {
                physicsRigNodes.Clear();
            }

            if (nodes != null)
            {
                foreach (PhysicsRigNode node in nodes)
                {
                    physicsRigNodes.Add(node);
                }
            }
        }

        /// <summary>
        /// Clean things up after object is de-serialized.
        /// </summary>
        protected override void CleanDeserialization()
        {
            // After loading, a stored container that is not under this rig is cleared.
            ValidateControlContainer();
        }

        protected override void RebuildNodesLinkedList()
        {
            // The list is cleared and refilled in the stored order. A null stored list leaves the
            // rig with no nodes.
            if (nodes == null)
            {
                nodes = new LinkedList<MultiGameObjectNode>();
            }
            else
            {
                nodes.Clear();
            }

            if (physicsRigNodes != null)
            {
                foreach (PhysicsRigNode node in physicsRigNodes)
                {
                    nodes.AddLast(node);
                }
            }
        }

        protected void FixControlJointsAfterEnable()
        {
            foreach (var node in nodes)
            {
                ((PhysicsRigNode)node).FixControlJointAfterEnable();
            }
        }

        /// <summary>
        /// In play mode the bone angles are applied once, in Start, after every Awake has run.
        /// </summary>
        protected void Start()
        {
            if (Application.isPlaying)
            {
                SetAllBoneAngles();

            }
        }

        public virtual void Init()
        {
            if (Application.isPlaying)
            {
                InitNodes();
            }
        }

        /// <summary>
        /// Init runs after the base Awake and initialises nodes only in play mode.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            Init();
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            if (Application.isPlaying)
            {
                if (useInputSystem)
                {
                    didUseInputSystem = true;

                    if (convertToPoseActionReference != null)
                    {
                        convertToPoseActionReference.action.performed += ConvertPinsToBonePoseAction;
                    }
                }

                // Each node's control joint is repaired every time the rig is enabled in play
                // mode.
                FixControlJointsAfterEnable();
            }
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            if (didUseInputSystem)
            {
                if (convertToPoseActionReference != null)
                {
                    convertToPoseActionReference.action.performed -= ConvertPinsToBonePoseAction;
                }
                didUseInputSystem = false;
            }
        }

        protected override void Update()
        {
            base.Update();
        }

        /// <summary>
        /// Each physics step runs the conversion step, then compliance, then any pending velocity
        /// reset. A ZeroVelocity request therefore clears velocities after that step's alignment
        /// and compliance.
        /// </summary>
        protected void FixedUpdate()
        {
            TryAlignToTargetAngles();
            ProcessComply();
            ZeroVelocityFixedUpdate();
        }
    }
}

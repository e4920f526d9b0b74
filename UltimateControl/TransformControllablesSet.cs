/*
 * Exposes a GameObject's world and local pose, and with a Rigidbody its velocities and physics
 * settings, as controllable params that can be stored, restored and edited with undo. Update
 * copies the transform into the params while live tracking is on, raising ignoreCallbacks so the
 * change handlers, which otherwise write edited values back to the transform or Rigidbody, stay
 * quiet. Interactive edits are bracketed by BeginInteractiveChange and EndInteractiveChange, which
 * route undo through GlobalPhysicsUndoManager or a reusable state object registered only when the
 * pose moved. An optional remote target follows a child tracker object each frame.
 */
using System.Collections.Generic;
using UnityEngine;
using UltimateCore;
using UltimatePhysicsRig;
using UltimateUtilities;

namespace UltimateControl
{

    /// <summary>
    /// Also acts as an object GlobalPhysicsUndoManager can snapshot:
    /// BeginGlobalInteractivePhysicsChange and EndGlobalInteractivePhysicsChange hand it
    /// state-change objects that match this set's current mode.
    /// </summary>
    public class TransformControllablesSet : ControllablesSet, IGlobalInteractivePhysicsObject
    {

        /// <summary>
        /// When true, the set registers with GlobalPhysicsUndoManager while enabled, and
        /// BeginInteractiveChange prefers the global undo path if that manager is enabled and this
        /// object is active in the hierarchy.
        /// </summary>
        [SerializeField] protected bool useGlobalPhysicsUndo = true;

        /// <summary>
        /// Decides at init whether the position, local position and velocity params exist; when
        /// false they stay null, and SyncLiveTracking, SyncPhysicsDriven, UpdateParamsFromTransform
        /// and the undo checks test this flag before touching them.
        /// </summary>
        [SerializeField] protected bool trackPosition = true;
        /// <summary>
        /// Same role for the rotation, local rotation and angular velocity params.
        /// </summary>
        [SerializeField] protected bool trackRotation = true;
        /// <summary>
        /// While true, Update refreshes the params whenever the transform has changed and the pose
        /// params are shown; when false the params go stale between saves, so StoreJSONInternal
        /// refreshes them just before writing.
        /// </summary>
        [SerializeField] protected bool liveTracking = true;
        /// <summary>
        /// When true, no velocity, angular velocity, Physics Driven or physics-setting params are
        /// created even if a Rigidbody exists.
        /// </summary>
        [SerializeField] protected bool disallowPhysicsDriven = false;
        /// <summary>
        /// Suppresses only the Physics Driven toggle param; the Rigidbody's kinematic state still
        /// decides physicsDriven in Awake.
        /// </summary>
        [SerializeField] protected bool disallowPhysicsDrivenChange = false;
        /// <summary>
        /// Suppresses the mass, drag, angular drag and gravity params.
        /// </summary>
        [SerializeField] protected bool disallowPhysicsParametersChange = false;

        public bool UseGlobalPhysicsUndo
        {
            get
            {
                return useGlobalPhysicsUndo;
            }
            set
            {
                // Acts only on an actual flip, so setting the same value again makes no manager
                // call.
                if (useGlobalPhysicsUndo != value)
                {
                    useGlobalPhysicsUndo = value;
                    if (useGlobalPhysicsUndo) GlobalPhysicsUndoManager.RegisterObject(this);
                    else GlobalPhysicsUndoManager.UnregisterObject(this);
                }
            }
        }

        public bool TrackPosition
        {
            get
            {
                return trackPosition;
            }
        }

        public bool TrackRotation
        {
            get
            {
                return trackRotation;
            }
        }

        public bool LiveTracking
        {
            get
            {
                return liveTracking;
            }
            set
            {
                // Once init has built the param, the value goes through it so its listener
                // LiveTrackingParamChanged updates the field and the param visibility; before init
                // only the field is written, and InitControllables then uses it as the param's
                // initial value.
                if (liveTrackingParam != null)
                    liveTrackingParam.Value = value;
                else
                    liveTracking = value;
            }
        }

        /// <summary>
        /// Optional object driven by this set: Awake snaps this transform onto it and creates the
        /// tracker, and while ControlAttached is true Update copies the tracker's world pose onto
        /// it each frame.
        /// </summary>
        public Transform remoteControlTarget;
        /// <summary>
        /// Child of this transform, created in Awake only when remoteControlTarget is set. Being
        /// parented, it moves and turns with this object, and its world pose is what gets copied to
        /// the target.
        /// </summary>
        protected Transform tracker;
        /// <summary>
        /// Starts attached; controlAttachedParam, created only when a remote target exists, carries
        /// this value to the UI.
        /// </summary>
        protected bool _controlAttached = true;
        protected ParamBool controlAttachedParam;

        /// <summary>
        /// When attaching, the tracker is moved onto the target but this transform is not, so the
        /// target stays where it is and from then on follows this object with whatever offset it
        /// had at that moment. If the target has its own set, its pose params become read-only
        /// while attached, since Update would overwrite them every frame. That branch reads all
        /// four pose params of the other set, so it needs that set initialised with position and
        /// rotation tracking; InitControllables calls its Awake first.
        /// </summary>
        protected void SyncControlAttached()
        {
            if (remoteControlTarget != null)
            {
                if (_controlAttached)
                {
                    tracker.position = remoteControlTarget.position;
                    tracker.rotation = remoteControlTarget.rotation;
                }
                var cs = remoteControlTarget.GetComponent<TransformControllablesSet>();
                if (cs != null)
                {
                    cs.positionParam.Interactable = !_controlAttached;
                    cs.localPositionParam.Interactable = !_controlAttached;
                    cs.rotationParam.Interactable = !_controlAttached;
                    cs.localRotationParam.Interactable = !_controlAttached;
                }
            }
        }

        /// <summary>
        /// Ignores unchanged values and otherwise reruns SyncControlAttached. The usual entry point
        /// is controlAttachedParam, whose listener OnControlAttachedChanged lands here.
        /// </summary>
        public bool ControlAttached
        {
            get
            {
                return _controlAttached;
            }
            set
            {
                if (_controlAttached != value)
                {
                    _controlAttached = value;
                    SyncControlAttached();
                }
            }
        }

        protected void OnControlAttachedChanged(ParamBool param)
        {
            ControlAttached = param.Value;
        }

        /// <summary>
        /// Performs the same copy Update does each frame, for callers that need the target current
        /// before the next Update.
        /// </summary>
        public void SyncTracker()
        {
            if (_controlAttached && remoteControlTarget != null)
            {
                remoteControlTarget.position = tracker.position;
                remoteControlTarget.rotation = tracker.rotation;
            }
        }

        /// <summary>
        /// Listener for the Reset Control action. Moves this object and the tracker onto the
        /// target's current pose, leaving the tracker at zero local offset, then sets
        /// controlAttachedParam so the attach goes through its listener and the param shows the new
        /// state.
        /// </summary>
        protected void ResetControl(Action action)
        {
            if (remoteControlTarget != null)
            {
                transform.position = remoteControlTarget.position;
                transform.rotation = remoteControlTarget.rotation;
                tracker.position = remoteControlTarget.position;
                tracker.rotation = remoteControlTarget.rotation;
                controlAttachedParam.Value = true;
            }
        }

        /// <summary>
        /// Calls Awake first so the params exist before flags are set on them; Awake's awakeCalled
        /// check keeps a second call from rebuilding anything. Needs both position and rotation
        /// tracking, since those params are otherwise null.
        /// </summary>
        public virtual void SetAlwaysStore()
        {
            Awake();
            positionParam.alwaysStore = true;
            rotationParam.alwaysStore = true;
        }

        /// <summary>
        /// Filled by the disconnect pass: each detached child set mapped to the transform it sat
        /// under, so the reconnect pass can put it back. Cleared before every restore, as
        /// Dictionary.Add throws on a key recorded twice.
        /// </summary>
        protected Dictionary<TransformControllablesSet, Transform> transformControllablesSetParentsMap = new Dictionary<TransformControllablesSet, Transform>();
        /// <summary>
        /// Local scale of each detached child, captured before unparenting and written back after
        /// reparenting.
        /// </summary>
        protected Dictionary<Transform, Vector3> transformToScale = new Dictionary<Transform, Vector3>();

        /// <summary>
        /// The parameter shadows the component's transform property, so here it is the node being
        /// scanned. Children are copied to a list first because SetParent(null) changes the child
        /// collection being enumerated. A child with its own set is detached whole, carrying its
        /// descendants, so recursion stops there; plain children are searched further. Example:
        /// this &gt; B (plain) &gt; C (set) &gt; D (set) detaches only C, recorded with parent B,
        /// and D stays under C.
        /// </summary>
        protected void TempDisconnectTransformControllableSetsInChildrenRecursive(Transform transform)
        {
            List<Transform> tl = new List<Transform>();
            foreach (Transform t in transform) tl.Add(t);
            foreach (Transform t in tl)
            {
                var tcs = t.GetComponent<TransformControllablesSet>();
                if (tcs != null)
                {
                    transformControllablesSetParentsMap.Add(tcs, transform);
                    transformToScale.Add(t, t.localScale);
                    t.SetParent(null);
                }
                else
                {
                    TempDisconnectTransformControllableSetsInChildrenRecursive(t);
                }
            }
        }

        /// <summary>
        /// Works from the recorded map rather than its argument. SetParent keeps world position and
        /// rotation by default, so each child set returns to its old parent without moving in world
        /// space, and its local scale is then reset from the saved value because reparenting
        /// recomputes it from the world scale.
        /// </summary>
        protected void TempReconnectTransformControllableSetsInChildrenRecursive(Transform transform)
        {
            foreach (var kvp in transformControllablesSetParentsMap)
            {
                kvp.Key.transform.SetParent(kvp.Value);
                kvp.Key.transform.localScale = transformToScale[kvp.Key.transform];
            }
        }
               
        /// <summary>
        /// Without live tracking Update does not refresh the params, so they are updated from the
        /// transform here, or the stored pose could lag the object's real one.
        /// </summary>
        protected override bool StoreJSONInternal(JSONClass jc, BooleanExpression tagMatchExpression, bool forceStore)
        {
            if (!liveTracking) UpdateParamsFromTransform();
            return base.StoreJSONInternal(jc, tagMatchExpression, forceStore);
        }
        
        /// <summary>
        /// Detach, restore and reattach must run in this order: the base restore can move this
        /// transform through the param change handlers, and child sets still attached would be
        /// carried along instead of keeping their own world pose.
        /// </summary>
        public override void RestoreFromJSON(JSONClass jc, BooleanExpression tagMatchExpression = null, bool setMissingToDefault = true)
        {
            transformControllablesSetParentsMap.Clear();
            transformToScale.Clear();
            TempDisconnectTransformControllableSetsInChildrenRecursive( transform );
            base.RestoreFromJSON(jc, tagMatchExpression, setMissingToDefault);
            TempReconnectTransformControllableSetsInChildrenRecursive( transform );
        }

        /// <summary>
        /// Created in InitControllables; null before that, which the LiveTracking setter checks.
        /// </summary>
        protected ParamBool liveTrackingParam;

        /// <summary>
        /// Does nothing before the params exist. Local params show only when there is an ancestor
        /// set to be local to, velocity params only while physics drives the body, and all of them
        /// are hidden when live tracking is off.
        /// </summary>
        protected void SyncLiveTracking()
        {
            if (ControllablesWereInit)
            {
                if (trackPosition)
                {
                    positionParam.Visible = liveTracking;
                    localPositionParam.Visible = (hasParent && liveTracking);
                    if (velocityParam != null) velocityParam.Visible = (physicsDriven && liveTracking);
                }
                if (trackRotation)
                {
                    rotationParam.Visible = liveTracking;
                    localRotationParam.Visible = (hasParent && liveTracking);
                    if (angularVelocityParam != null) angularVelocityParam.Visible = (physicsDriven && liveTracking);
                }
            }
        }

        /// <summary>
        /// The field is written before syncing because SyncLiveTracking reads it.
        /// </summary>
        protected void LiveTrackingParamChanged(ParamBool param)
        {
            liveTracking = param.Value;
            SyncLiveTracking();
        }

        /// <summary>
        /// Set by SyncToHierarchy: parentTransform is the nearest ancestor that has its own set,
        /// not necessarily the direct parent, and the local params are relative to it.
        /// </summary>
        protected bool hasParent;
        protected Transform parentTransform;
        protected ParamVector3 positionParam;
        protected ParamVector3 localPositionParam;
        protected ParamVector3 velocityParam;
        protected ParamQuaternion rotationParam;
        protected ParamQuaternion localRotationParam;
        protected ParamVector3 angularVelocityParam;

        /// <summary>
        /// Raised by UpdateParamsFromTransform while it writes param values, so the change handlers
        /// below do not push those same values back to the transform or Rigidbody.
        /// </summary>
        protected bool ignoreCallbacks = false;

        public ParamVector3 PositionParam
        {
            get { return positionParam; }
        }
        
        /// <summary>
        /// The tracker is a child, so it has already moved with this transform; its new position is
        /// copied to an attached target at once instead of waiting for Update.
        /// </summary>
        protected void PositionParamChanged(ParamVector3 param)
        {
            if (!ignoreCallbacks)
            {
                transform.position = param.Value;
                if (_controlAttached && remoteControlTarget != null) remoteControlTarget.position = tracker.position;
            }
        }

        /// <summary>
        /// World and local position params both route here, so a drag on either becomes one
        /// undoable pose change.
        /// </summary>
        protected void PositionParamBeginInteractiveValueChange(ParamVector3 param)
        {
            BeginInteractiveChange();
        }

        protected void PositionParamEndInteractiveValueChange(ParamVector3 param)
        {
            EndInteractiveChange();
        }

        public ParamVector3 LocalPositionParam
        {
            get { return localPositionParam; }
        }

        /// <summary>
        /// TransformPoint applies the ancestor's position, rotation and scale to turn the local
        /// value into a world position; with no ancestor set the value is used as a world position.
        /// </summary>
        protected void LocalPositionParamChanged(ParamVector3 param)
        {
            if (!ignoreCallbacks)
            {
                if (parentTransform != null)
                {
                    transform.position = parentTransform.TransformPoint(param.Value);
                }
                else
                {
                    transform.position = param.Value;
                }
                if (_controlAttached && remoteControlTarget != null) remoteControlTarget.position = tracker.position;
            }
        }

        public ParamVector3 VelocityParam
        {
            get { return velocityParam; }
        }

        /// <summary>
        /// Writes the Rigidbody's velocity directly; UpdateParamsFromTransform reads it back only
        /// while physicsDriven.
        /// </summary>
        protected void VelocityParamChanged(ParamVector3 param)
        {
            if (!ignoreCallbacks && rb != null)
            {
                rb.linearVelocity = param.Value;
            }
        }

        /// <summary>
        /// Velocity edits share the pose undo bracket, but the local undo path compares only
        /// position and rotation at the end, so there a velocity-only edit registers nothing.
        /// </summary>
        protected void VelocityParamBeginInteractiveValueChange(ParamVector3 param)
        {
            BeginInteractiveChange();
        }

        protected void VelocityParamEndInteractiveValueChange(ParamVector3 param)
        {
            EndInteractiveChange();
        }
                
        public ParamQuaternion RotationParam
        {
            get { return rotationParam; }
        }

        /// <summary>
        /// Same pattern as position: the tracker has turned with this transform, and its rotation
        /// goes to an attached target at once.
        /// </summary>
        protected void RotationParamChanged(ParamQuaternion param)
        {
            if (!ignoreCallbacks)
            {
                transform.rotation = param.Value;
                if (_controlAttached && remoteControlTarget != null) remoteControlTarget.rotation = tracker.rotation;
            }
        }

        protected void RotationParamBeginInteractiveChange(ParamQuaternion param)
        {
            BeginInteractiveChange();
        }

        protected void RotationParamEndInteractiveChange(ParamQuaternion param)
        {
            EndInteractiveChange();
        }

        public ParamQuaternion LocalRotationParam 
        {
            get { return localRotationParam; }
        }

        /// <summary>
        /// Composes the ancestor's world rotation with the local value; UpdateParamsFromTransform
        /// computes the inverse, Inverse(parent) * world, so a local value read back and written
        /// again gives the same world rotation.
        /// </summary>
        protected void LocalRotationParamChanged(ParamQuaternion param)
        {
            if (!ignoreCallbacks)
            {
                if (parentTransform != null)
                {
                    transform.rotation = parentTransform.rotation * param.Value;
                }
                else
                {
                    transform.rotation = param.Value;   
                }
                if (_controlAttached && remoteControlTarget != null) remoteControlTarget.rotation = tracker.rotation;
            }
        }
               
        public ParamVector3 AngularVelocityParam
        {
            get { return angularVelocityParam; }
        }

        /// <summary>
        /// Writes angular velocity straight to the Rigidbody when one exists.
        /// </summary>
        protected void AngularVelocityParamChanged(ParamVector3 param)
        {
            if (!ignoreCallbacks && rb != null)
            {
                rb.angularVelocity = param.Value;
            }
        }

        protected void AngularVelocityParamBeginInteractiveValueChange(ParamVector3 param)
        {
            BeginInteractiveChange();
        }

        protected void AngularVelocityParamEndInteractiveValueChange(ParamVector3 param)
        {
            EndInteractiveChange();
        }

        /// <summary>
        /// When true, BeginInteractiveChange and EndInteractiveChange skip all undo capture and
        /// only raise their events.
        /// </summary>
        public bool useCustomInteractiveUndo = false;

        /// <summary>
        /// Reused across drags: a new object is made only when none exists or the last one is
        /// marked used, which happens once it has been registered or handed back to the global
        /// manager.
        /// </summary>
        protected TransformControllablesSetStateChange _transformStateChange;
        protected TransformControllablesSetStateChangePhysics _transformStateChangePhysics;

        /// <summary>
        /// Raised at the end of BeginInteractiveChange in every undo mode, after any capture.
        /// </summary>
        protected UnityEngine.Events.UnityEvent<TransformControllablesSet> _onBeginInteractiveChange = new UnityEngine.Events.UnityEvent<TransformControllablesSet>();
        public UnityEngine.Events.UnityEvent<TransformControllablesSet> OnBeginInteractiveChange
        {
            get
            {
                return _onBeginInteractiveChange;
            }
        }
        
        /// <summary>
        /// Takes one of three paths: no capture with custom undo, the global manager when enabled
        /// and active, otherwise a local state object whose type matches physicsDriven.
        /// didStartGlobalPhysicsUndoChange records the global choice so EndInteractiveChange closes
        /// the same path.
        /// </summary>
        public void BeginInteractiveChange()
        {
            if (!useCustomInteractiveUndo)
            {
                if (useGlobalPhysicsUndo && GlobalPhysicsUndoManager.Enabled && gameObject.activeInHierarchy)
                {
                    didStartGlobalPhysicsUndoChange = true;
                    GlobalPhysicsUndoManager.BeginChange(this);
                }
                else
                {
                    if (physicsDriven)
                    {
                        if (_transformStateChangePhysics == null || _transformStateChangePhysics.used)
                            _transformStateChangePhysics = new TransformControllablesSetStateChangePhysics(this);
                        _transformStateChangePhysics.CaptureBeginState();
                    }
                    else
                    {
                        if (_transformStateChange == null || _transformStateChange.used)
                            _transformStateChange = new TransformControllablesSetStateChange(this);
                        _transformStateChange.CaptureBeginState();
                    }
                }
            }
            _onBeginInteractiveChange.Invoke(this);
        }

        protected UnityEngine.Events.UnityEvent<TransformControllablesSet> _onEndInteractiveChange = new UnityEngine.Events.UnityEvent<TransformControllablesSet>();
        public UnityEngine.Events.UnityEvent<TransformControllablesSet> OnEndInteractiveChange
        {
            get
            {
                return _onEndInteractiveChange;
            }
        }
        
        /// <summary>
        /// Mirrors BeginInteractiveChange: a global change is handed back to the manager, while a
        /// local one is registered with UndoManager only if the pose moved.
        /// </summary>
        public void EndInteractiveChange()
        {
            if (!useCustomInteractiveUndo)
            {
                if (didStartGlobalPhysicsUndoChange)
                {
                    didStartGlobalPhysicsUndoChange = false;
                    GlobalPhysicsUndoManager.EndChange(this, null, false);
                }
                else
                {
                    if (physicsDriven)
                    {
                        bool changePhysics = false;
                        // The captured begin position is rounded to the param's precision so it
                        // compares at the same precision as the param value; rotation uses
                        // IsQuaternionEqual.
                        if (trackPosition && positionParam.Value != ParamVector3.Round(_transformStateChangePhysics.beginPosition, positionParam.Precision))
                            changePhysics = true;
                        if (trackRotation && !ParamQuaternion.IsQuaternionEqual(rotationParam.Value, _transformStateChangePhysics.beginRotation))
                            changePhysics = true;
                        if (changePhysics)
                        {
                            _transformStateChangePhysics.CaptureEndState();
                            // Marking it used makes the next BeginInteractiveChange build a fresh
                            // object, so the registered step is not overwritten by a later drag.
                            _transformStateChangePhysics.used = true;
                            UndoManager.RegisterStateChange(_transformStateChangePhysics);
                        }
                    }
                    else
                    {
                        bool change = false;
                        if (trackPosition && positionParam.Value != ParamVector3.Round(_transformStateChange.beginPosition, positionParam.Precision))
                            change = true;
                        if (trackRotation && !ParamQuaternion.IsQuaternionEqual(rotationParam.Value, _transformStateChange.beginRotation))
                            change = true;
                        if (change)
                        {
                            _transformStateChange.CaptureEndState();
                            _transformStateChange.used = true;
                            UndoManager.RegisterStateChange(_transformStateChange);
                        }
                    }
                }
            }
            _onEndInteractiveChange.Invoke(this);
        }

        /// <summary>
        /// Mirrors BeginInteractiveChange's local path but returns the captured object to the
        /// caller instead of keeping it for registration, or null when the object is inactive in
        /// the hierarchy.
        /// </summary>
        public StateChange BeginGlobalInteractivePhysicsChange()
        {
            if (gameObject.activeInHierarchy)
            {
                if (physicsDriven)
                {
                    if (_transformStateChangePhysics == null || _transformStateChangePhysics.used)
                        _transformStateChangePhysics = new TransformControllablesSetStateChangePhysics(this);
                    _transformStateChangePhysics.CaptureBeginState();
                    return _transformStateChangePhysics;
                }
                else
                {
                    if (_transformStateChange == null || _transformStateChange.used)
                        _transformStateChange = new TransformControllablesSetStateChange(this);
                    _transformStateChange.CaptureBeginState();
                    return _transformStateChange;
                }
            }
            return null;
        }

        /// <summary>
        /// Dispatches on the state object's own type rather than the current physicsDriven, so a
        /// change begun before a mode switch is finished with its matching type. forceStateCapture
        /// skips the movement test. Returns the same object after capturing the end state, or null
        /// when nothing moved, the object is inactive, or the argument is null or of another type.
        /// </summary>
        public StateChange EndGlobalInteractivePhysicsChange( StateChange stateChange, bool forceStateCapture )
        {
            if (gameObject.activeInHierarchy && (stateChange != null))
            {
                if (stateChange is TransformControllablesSetStateChangePhysics)
                {
                    TransformControllablesSetStateChangePhysics tcsscp = stateChange as TransformControllablesSetStateChangePhysics;
                    bool changePhysics = forceStateCapture;
                    if (!forceStateCapture)
                    {
                        if (trackPosition && positionParam.Value != ParamVector3.Round(tcsscp.beginPosition, positionParam.Precision))
                            changePhysics = true;
                        if (trackRotation && !ParamQuaternion.IsQuaternionEqual(rotationParam.Value, tcsscp.beginRotation))
                            changePhysics = true;
                    }
                    if (changePhysics)
                    {
                        tcsscp.CaptureEndState();
                        tcsscp.used = true;
                        return stateChange;
                    }
                }
                else if (stateChange is TransformControllablesSetStateChange)
                {
                    TransformControllablesSetStateChange tcssc = stateChange as TransformControllablesSetStateChange;
                    bool change = forceStateCapture;
                    if (!forceStateCapture)
                    {
                        if (trackPosition && positionParam.Value != ParamVector3.Round(tcssc.beginPosition, positionParam.Precision))
                            change = true;
                        if (trackRotation && !ParamQuaternion.IsQuaternionEqual(rotationParam.Value, tcssc.beginRotation))
                            change = true;
                    }
                    if (change)
                    {
                        tcssc.CaptureEndState();
                        tcssc.used = true;
                        return stateChange;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Does nothing before init. Pose params are read-only while physics drives the body;
        /// velocity needs live tracking as well to show, and the physics settings show only in that
        /// mode.
        /// </summary>
        protected void SyncPhysicsDriven()
        {
            if (ControllablesWereInit)
            {
                if (trackPosition)
                {
                    positionParam.Interactable = !physicsDriven;
                    localPositionParam.Interactable = !physicsDriven;
                    if (velocityParam != null) velocityParam.Visible = (physicsDriven && liveTracking);
                }
                if (trackRotation)
                {
                    rotationParam.Interactable = !physicsDriven;
                    localRotationParam.Interactable = !physicsDriven;
                    if (angularVelocityParam != null) angularVelocityParam.Visible = (physicsDriven && liveTracking);
                }
                if (massParam != null) massParam.Visible = physicsDriven;
                if (dragParam != null) dragParam.Visible = physicsDriven;
                if (angularDragParam != null) angularDragParam.Visible = physicsDriven;
                if (useGravityParam != null) useGravityParam.Visible = physicsDriven;
            }
        }

        protected bool physicsDriven;
        /// <summary>
        /// The setter keeps the Rigidbody's kinematic flag opposite to this value, so true lets
        /// physics move the body; with no Rigidbody only the flag and param states change.
        /// </summary>
        public bool PhysicsDriven
        {
            get
            {
                return physicsDriven;
            }
            set
            {
                if (physicsDriven != value)
                {
                    physicsDriven = value;
                    if (rb != null) rb.isKinematic = !physicsDriven;
                    SyncPhysicsDriven();
                }
            }
        }

        /// <summary>
        /// Emptied at the start of each InitControllables call and returned as the set's
        /// controllables.
        /// </summary>
        protected List<Controllable> controllablesList = new List<Controllable>();
        protected ParamBoolPhysics physicsDrivenParam;
        protected ParamFloatPhysics massParam;
        protected ParamFloatPhysics dragParam;
        protected ParamFloatPhysics angularDragParam;
        protected ParamBoolPhysics useGravityParam;
        /// <summary>
        /// Set only when BeginInteractiveChange took the global path; cleared by
        /// EndInteractiveChange.
        /// </summary>
        protected bool didStartGlobalPhysicsUndoChange;
        /// <summary>
        /// Looked up in Awake; null when the object has no Rigidbody, in which case no physics
        /// params are built.
        /// </summary>
        protected Rigidbody rb;

        /// <summary>
        /// Centres the view on this object's world position without passing a distance; does
        /// nothing without position tracking or an InteractionSystem singleton.
        /// </summary>
        public virtual void Focus()
        {
            if (trackPosition && InteractionSystem.singleton != null)
            {
                InteractionSystem.singleton.SetFocusPoint(transform.position);
                InteractionSystem.singleton.AlignViewToFocusPoint();
            }
        }

        protected Action focusAction;

        /// <summary>
        /// Overload with the signature Action.OnTriggered listeners take.
        /// </summary>
        protected virtual void Focus(Action action)
        {
            Focus();
        }

        /// <summary>
        /// Same as Focus, but aligns the view at a distance of 2.5.
        /// </summary>
        public virtual void FocusAtDefaultDistance()
        {
            if (trackPosition && InteractionSystem.singleton != null)
            {
                InteractionSystem.singleton.SetFocusPoint(transform.position);
                InteractionSystem.singleton.AlignViewToFocusPoint(2.5f);
            }
        }

        protected Action focusAtDefaultDistanceAction;

        protected virtual void FocusAtDefaultDistance(Action action)
        {
            FocusAtDefaultDistance();
        }
        
        /// <summary>
        /// Rotation params are built before position params because the relative position params
        /// take the rotation param, yet they are added to the list after the position group, giving
        /// the order: live tracking, focus actions, position, rotation, physics, remote control.
        /// </summary>
        protected override List<Controllable> InitControllables()
        {
            controllablesList.Clear();

            liveTrackingParam = new ParamBool(this, "liveTracking", "Live Tracking", "Live Tracking", liveTracking);
            liveTrackingParam.OnValueChanged.AddListener(LiveTrackingParamChanged);
            controllablesList.Add(liveTrackingParam);

            if (trackPosition)
            {
                // The action named Focus triggers FocusAtDefaultDistance, and
                // FocusAtCurrentDistance triggers Focus; neither records undo.
                focusAtDefaultDistanceAction = new Action(this, "Focus", "Focus", "Focus");
                focusAtDefaultDistanceAction.undoEnabled = false;
                focusAtDefaultDistanceAction.OnTriggered.AddListener(FocusAtDefaultDistance);
                controllablesList.Add(focusAtDefaultDistanceAction);
                focusAction = new Action(this, "FocusAtCurrentDistance", "FocusAtCurrentDistance", "Focus At Current Distance", "", Controllable.LevelOption.Advanced);
                focusAction.undoEnabled = false;
                focusAction.OnTriggered.AddListener(Focus);
                controllablesList.Add(focusAction);
            }

            if (trackRotation)
            {
                rotationParam = new ParamQuaternion(this, "rotation", "Rotation", "Rotation", transform.rotation);
                rotationParam.Interactable = !physicsDriven;
                rotationParam.Visible = liveTracking;
                rotationParam.OnValueChanged.AddListener(RotationParamChanged);
                // Interactive drags are bracketed by this class's BeginInteractiveChange and
                // EndInteractiveChange instead of the param's own undo.
                rotationParam.useCustomInteractiveUndo = true;
                rotationParam.OnBeginInteractiveValueChange.AddListener(RotationParamBeginInteractiveChange);
                rotationParam.OnEndInteractiveValueChange.AddListener(RotationParamEndInteractiveChange);

                localRotationParam = new ParamQuaternion(this, "localRotation", "Local Rotation", "Local Rotation", transform.localRotation);
                // Local params depend on the current ancestor set, so only the world values are
                // stored and restored.
                localRotationParam.isStorable = false;
                localRotationParam.isRestorable = false;
                localRotationParam.Interactable = !physicsDriven;
                localRotationParam.Visible = liveTracking;
                localRotationParam.OnValueChanged.AddListener(LocalRotationParamChanged);
                localRotationParam.useCustomInteractiveUndo = true;
                localRotationParam.OnBeginInteractiveValueChange.AddListener(RotationParamBeginInteractiveChange);
                localRotationParam.OnEndInteractiveValueChange.AddListener(RotationParamEndInteractiveChange);

                if (rb != null && !disallowPhysicsDriven)
                {
                    angularVelocityParam = new ParamVector3(this, "angularVelocity", "Angular Velocity", "Angular Velocity", rb.angularVelocity, 3);
                    angularVelocityParam.Visible = (physicsDriven && liveTracking);
                    angularVelocityParam.OnValueChanged.AddListener(AngularVelocityParamChanged);
                    angularVelocityParam.useCustomInteractiveUndo = true;
                    angularVelocityParam.OnBeginInteractiveValueChange.AddListener(AngularVelocityParamBeginInteractiveValueChange);
                    angularVelocityParam.OnEndInteractiveValueChange.AddListener(AngularVelocityParamEndInteractiveValueChange);
                }
            }

            if (trackPosition)
            {
                // Rounds the transform to the param's three-decimal precision first, so the
                // param's initial value and the actual position agree.
                transform.position = ParamVector3.Round(transform.position, 3);
                // With rotation tracked, both position params are built as ParamVector3Relative,
                // linked to the matching rotation param.
                if (trackRotation) positionParam = new ParamVector3Relative(this, "position", "Position", "Position", rotationParam, transform.position, 3);
                else positionParam = new ParamVector3(this, "position", "Position", "Position", transform.position, 3);
                positionParam.Interactable = !physicsDriven;
                positionParam.Visible = liveTracking;
                positionParam.OnValueChanged.AddListener(PositionParamChanged);
                positionParam.useCustomInteractiveUndo = true;
                positionParam.OnBeginInteractiveValueChange.AddListener(PositionParamBeginInteractiveValueChange);
                positionParam.OnEndInteractiveValueChange.AddListener(PositionParamEndInteractiveValueChange);
                controllablesList.Add(positionParam);

                if (trackRotation) localPositionParam = new ParamVector3Relative(this, "localPosition", "Local Position", "Local Position", localRotationParam, transform.localPosition, 3);
                else localPositionParam = new ParamVector3(this, "localPosition", "Local Position", "Local Position", transform.localPosition, 3);
                localPositionParam.isStorable = false;
                localPositionParam.isRestorable = false;
                localPositionParam.Interactable = !physicsDriven;
                localPositionParam.Visible = liveTracking;
                localPositionParam.OnValueChanged.AddListener(LocalPositionParamChanged);
                localPositionParam.useCustomInteractiveUndo = true;
                localPositionParam.OnBeginInteractiveValueChange.AddListener(PositionParamBeginInteractiveValueChange);
                localPositionParam.OnEndInteractiveValueChange.AddListener(PositionParamEndInteractiveValueChange);
                controllablesList.Add(localPositionParam);

                if (rb != null && !disallowPhysicsDriven)
                {
                    velocityParam = new ParamVector3(this, "velocity", "Velocity", "Velocity", rb.linearVelocity, 3);
                    velocityParam.Visible = (physicsDriven && liveTracking);
                    velocityParam.OnValueChanged.AddListener(VelocityParamChanged);
                    velocityParam.useCustomInteractiveUndo = true;
                    velocityParam.OnBeginInteractiveValueChange.AddListener(VelocityParamBeginInteractiveValueChange);
                    velocityParam.OnEndInteractiveValueChange.AddListener(VelocityParamEndInteractiveValueChange);
                    controllablesList.Add(velocityParam);
                }
            }

            if (trackRotation)
            {
                controllablesList.Add(rotationParam);
                controllablesList.Add(localRotationParam);
                if (angularVelocityParam != null) controllablesList.Add(angularVelocityParam);
            }

            if (rb != null && !disallowPhysicsDriven)
            {
                if (!disallowPhysicsDrivenChange)
                {
                    physicsDrivenParam = new ParamBoolPhysics(this, this, "physicsDriven", "Physics Driven", "Physics Driven", physicsDriven);
                    // Goes through the PhysicsDriven setter so the Rigidbody's kinematic flag and
                    // param states follow.
                    physicsDrivenParam.OnValueChanged.AddListener(delegate (ParamBool param) { PhysicsDriven = param.Value; });
                    controllablesList.Add(physicsDrivenParam);
                }

                if (!disallowPhysicsParametersChange)
                {
                    massParam = new ParamFloatPhysics(this, this, "mass", "Mass", "Mass", rb.mass, 2);
                    massParam.Visible = physicsDriven;
                    massParam.OnValueChanged.AddListener( delegate(ParamFloat param) { rb.mass = param.Value; });
                    controllablesList.Add(massParam);

                    dragParam = new ParamFloatPhysics(this, this, "drag", "Drag", "Drag", rb.linearDamping, 2);
                    dragParam.Visible = physicsDriven;
                    dragParam.OnValueChanged.AddListener(delegate (ParamFloat param) { rb.linearDamping = param.Value; });
                    controllablesList.Add(dragParam);

                    angularDragParam = new ParamFloatPhysics(this, this, "angularDrag", "Angular Drag", "Angular Drag", rb.angularDamping, 2);
                    angularDragParam.Visible = physicsDriven;
                    angularDragParam.OnValueChanged.AddListener(delegate (ParamFloat param) { rb.angularDamping = param.Value; });
                    controllablesList.Add(angularDragParam);

                    useGravityParam = new ParamBoolPhysics(this, this, "useGravity", "Use Gravity", "Use Gravity", rb.useGravity);
                    useGravityParam.Visible = physicsDriven;
                    useGravityParam.OnValueChanged.AddListener(delegate (ParamBool param) { rb.useGravity = param.Value; });
                    controllablesList.Add(useGravityParam);
                }
            }

            // Runs after all params exist, since it sets the local params' visibility.
            SyncToHierarchy();

            if (remoteControlTarget != null)
            {
                TransformControllablesSet tcs = remoteControlTarget.GetComponent<TransformControllablesSet>();
                // Wakes the target's own set first so its pose params exist before
                // SyncControlAttached sets their interactability.
                if (tcs != null) tcs.Awake();
                SyncControlAttached();
                controlAttachedParam = new ParamBool(this, "controlAttached", "ControlAttached", "Control Attached", _controlAttached);
                controlAttachedParam.OnValueChanged.AddListener(OnControlAttachedChanged);
                controllablesList.Add(controlAttachedParam);
                Action resetControlAction = new Action(this, "ResetControl", "ResetControl", "Reset Control");
                resetControlAction.undoEnabled = false;
                resetControlAction.OnTriggered.AddListener(ResetControl);
                controllablesList.Add(resetControlAction);
            }

            return controllablesList;
        }

        protected virtual void SyncToHierarchy()
        {
            if (transform.parent != null)
            {
                var tcs = transform.parent.GetComponentInParent<TransformControllablesSet>();
                if (tcs != null)
                {
                    parentTransform = tcs.transform;
                    hasParent = true;
                }
                else
                {
                    parentTransform = null;
                    hasParent = false;
                }
            }
            else
            {
                parentTransform = null;
                hasParent = false;
            }
            if (localPositionParam != null) localPositionParam.Visible = (hasParent && liveTracking);
            if (localRotationParam != null) localRotationParam.Visible = (hasParent && liveTracking);
        }

        protected override void HierarchyChanged()
        {
            base.HierarchyChanged();
            SyncToHierarchy();
        }

        /// <summary>
        /// Unity calls Reset when the component is added or reset in the editor; an empty id gets
        /// the default.
        /// </summary>
        protected virtual void Reset()
        {
            if (string.IsNullOrEmpty(_id))
                _id = "Transform";
        }

        /// <summary>
        /// Guarded by awakeCalled, since SetAlwaysStore and other sets' InitControllables can call
        /// Awake directly. This object and the tracker start on the target's pose, so the tracker
        /// begins with zero local offset. rb and physicsDriven are set before base.Awake because
        /// the param setup in InitControllables reads both.
        /// </summary>
        public override void Awake()
        {
            if (!awakeCalled)
            {
                if (remoteControlTarget != null)
                {
                    transform.position = remoteControlTarget.position;
                    transform.rotation = remoteControlTarget.rotation;
                    GameObject trackerGo = new GameObject("Tracker");
                    tracker = trackerGo.transform;
                    tracker.SetParent(transform);
                    tracker.position = remoteControlTarget.position;
                    tracker.rotation = remoteControlTarget.rotation;
                }

                rb = GetComponent<Rigidbody>();
                // A present, non-kinematic Rigidbody means physics already drives the body.
                physicsDriven = (rb != null && !rb.isKinematic);

                base.Awake();
            }
        }

        /// <summary>
        /// Registration with the global undo manager follows the component's enabled state.
        /// </summary>
        protected virtual void OnEnable()
        {
            if (useGlobalPhysicsUndo) GlobalPhysicsUndoManager.RegisterObject(this);
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            if (useGlobalPhysicsUndo) GlobalPhysicsUndoManager.UnregisterObject(this);
        }

        /// <summary>
        /// Writes each tracked param from the transform and Rigidbody with ignoreCallbacks raised.
        /// Local values are refreshed only when there is an ancestor set, and velocities only while
        /// physics drives the body.
        /// </summary>
        protected virtual void UpdateParamsFromTransform()
        {
            ignoreCallbacks = true;
            if (trackPosition)
            {
                positionParam.Value = transform.position;
                if (parentTransform != null)
                {
                    // InverseTransformPoint undoes the TransformPoint used by
                    // LocalPositionParamChanged, including the ancestor's scale.
                    localPositionParam.Value = parentTransform.InverseTransformPoint(transform.position);
                }
                if (physicsDriven && velocityParam != null) velocityParam.Value = rb.linearVelocity;
            }
            if (trackRotation)
            {
                rotationParam.Value = transform.rotation;
                if (parentTransform != null)
                {
                    localRotationParam.Value = Quaternion.Inverse(parentTransform.rotation) * transform.rotation;
                }
                if (physicsDriven && angularVelocityParam != null) angularVelocityParam.Value = rb.angularVelocity;
            }
            ignoreCallbacks = false;
        }

        protected virtual void Update()
        {
            // The remote target is updated before the params are refreshed, each frame while
            // attached.
            if(_controlAttached && remoteControlTarget != null)
            {
                remoteControlTarget.position = tracker.position;
                remoteControlTarget.rotation = tracker.rotation;
            }

            if (liveTracking)
            {
                // Unity sets hasChanged whenever the transform is modified and does not clear it
                // itself, so it is reset here after reading; edits made through the param handlers
                // also set it and are read back here on the next frame.
                if (transform.hasChanged)
                {
                    UpdateParamsFromTransform();
                    transform.hasChanged = false;
                }
            }
        }

    }

}

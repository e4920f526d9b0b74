/*
 * Builds and keeps the user-facing params and actions that drive a PhysicsRig: rig-wide drive and
 * control settings, per-node joint targets, control handles and pins, saved bone poses and finger
 * grasp adjustment. InitControllables initialises the rig, creates the rig-wide controls, gives
 * each enabled connected node its own "Joints/..." group, then links joint-group power params and
 * hand grasp adjusters to the per-node params it gathered. Undo goes through
 * GlobalPhysicsUndoManager when useGlobalPhysicsUndo is on and the manager is enabled; otherwise
 * begin/end StateChange pairs are held in two maps. Update applies grasp adjustment and mirrors
 * bone angles every frame.
 */
using UnityEngine;
using System.Collections.Generic;
using UltimateControl;
using UltimateCore;
using UltimatePhysicsRig;
using UltimateSkin;
using UltimateUtilities;

namespace UltimateControl
{
    /// <summary>
    /// This class automatically gathers controllables from the <see cref="PhysicsRig"/> objet. This is used to facilitate global access to control functionality from the various menu systems, keyboard shortcuts, mapped motion events, and automation methods in <see cref="CADControlMgr"/>.
    /// </summary>
    public class PhysicsRigControllablesSet : ControllablesSet, IGlobalInteractivePhysicsObject
    {
        #region Public Member Properties

        /// <summary>
        /// If True, then use the state changes and undo manager.
        /// </summary>
        public bool UseGlobalPhysicsUndo
        {
            get
            {
                return useGlobalPhysicsUndo;
            }
            set
            {
                // The setter does nothing when the value is unchanged, so the manager never gets a
                // second RegisterObject or UnregisterObject call for the same state, and the
                // per-node loop below only runs on a real toggle.
                if (useGlobalPhysicsUndo != value)
                {
                    useGlobalPhysicsUndo = value;

                    // Registration with the global manager follows the flag, matching what Awake
                    // and OnDestroy do with the serialized value, so this object stays registered
                    // exactly while the flag is true.
                    if (useGlobalPhysicsUndo) GlobalPhysicsUndoManager.RegisterObject(this);
                    else GlobalPhysicsUndoManager.UnregisterObject(this);

                    // Pushes the new setting down to the transform controllables set of every node
                    // that currently shows a control, so dragging a node handle records undo the
                    // same way as the rig-wide params do. Nodes without a control, or whose
                    // control object has no TransformControllablesSet, are skipped.
                    foreach (PhysicsRigNode physicsRigNode in physicsRig.nodes)
                    {
                        if (physicsRigNode.AddControl && physicsRigNode.ControlGameObject != null)
                        {
                            TransformControllablesSet transformControllablesSet = physicsRigNode.ControlGameObject.GetComponent<TransformControllablesSet>();
                            if (transformControllablesSet != null)
                            {
                                transformControllablesSet.UseGlobalPhysicsUndo = useGlobalPhysicsUndo;
                            }
                        }

                    }
                }
            }
        }

        #endregion Public Member Properties

        #region Protected Member Properties

        /// <summary>
        /// Serialized backing field for UseGlobalPhysicsUndo; it defaults to true, so a freshly
        /// added component registers with GlobalPhysicsUndoManager in Awake unless this is cleared
        /// in the inspector.
        /// </summary>
        [SerializeField]
        protected bool useGlobalPhysicsUndo = true;
        /// <summary>
        /// Holds the StateChange begun for a controllable until its matching end callback runs. The
        /// float physics params store a PhysicsRigMoveNodesStateChange here; the finger grasp
        /// adjusters store either a PhysicsRigMultipleParamFloatStateChange or a StateChangeList,
        /// depending on which undo path was taken when the change began.
        /// </summary>
        protected Dictionary<Controllable, StateChange> controllableToStateChangeMap = new Dictionary<Controllable, StateChange>();
        /// <summary>
        /// Holds the two-entry StateChangeList (rig node move first, transform set second) begun
        /// when a control handle or pin drag starts without global undo, keyed by the transform set
        /// being dragged; the end listener reads it back by position and removes it.
        /// </summary>
        protected Dictionary<TransformControllablesSet, StateChange> transformControllablesSetStateChangeMap = new Dictionary<TransformControllablesSet, StateChange>();

        protected List<BonePoseManager.Pose> poses = new List<BonePoseManager.Pose>(); ///< Stores a list of poses created by user.
        protected Dictionary<BonePoseManager.Pose, List<Controllable>> poseToControllablesMap = new Dictionary<BonePoseManager.Pose, List<Controllable>>(); ///< Maps each pose to the controllables created for it.

        /// <summary>
        /// The list InitControllables fills and returns; it is cleared at the start of every init
        /// so a rebuild does not stack duplicates.
        /// </summary>
        protected List<Controllable> controllablesList = new List<Controllable>();

        /// <summary>
        /// Every per-node target rotation param (primary, secondary and twist where created); the
        /// reset-all and zero-all actions and the per-group reset action walk this list.
        /// </summary>
        protected List<Controllable> targetRotationParams = new List<Controllable>();

        // The following are used to animate blendShapePose
        protected List<Bone> bones = new List<Bone>();
        /// <summary>
        /// Read-only current-rotation params, three per entry in bones and in the same order
        /// (primary, secondary, twist); Update relies on this layout, indexing three slots per
        /// bone, so boneRotationParams.Count must stay three times bones.Count.
        /// </summary>
        protected List<ParamFloat> boneRotationParams = new List<ParamFloat>();

        /// <summary>
        /// Primary target rotation params of the nodes named in leftHandFingerNodeNames and
        /// rightHandFingerNodeNames; the grasp adjusters in Update and the reset-grasp actions act
        /// on these lists only.
        /// </summary>
        protected List<ParamFloat> leftHandFingerPrimaryRotationParams = new List<ParamFloat>();
        protected List<ParamFloat> rightHandFingerPrimaryRotationParams = new List<ParamFloat>();

        #endregion Protected Member Properties

        #region Public Member Fields

        /// <summary>
        /// The rig every control in this set reads from and writes to. When it is null,
        /// InitControllables creates nothing beyond what the base class provides and returns an
        /// empty list.
        /// </summary>
        [SerializeField] protected PhysicsRig physicsRig = null;

        public string leftHandNodeName = null; ///< Should set for IK to work!
        public string[] leftHandFingerNodeNames = null; ///< Needed to grip/ungrip fingers.

        public string rightHandNodeName = null; ///< Should set for IK to work!
        public string[] rightHandFingerNodeNames = null; ///< Needed to grip/ungrip fingers.

        public bool enableComply = false; ///< Enable comply feature for PhysicsRig.

        public bool leftHandFingersPositivePolarity = true;
        public bool rightHandFingersPositivePolarity = true;

        /// <summary>
        /// Pose counter used to name poses by default.
        /// </summary>
        int poseCount = 0;

        /// <summary>
        /// Inspector entry describing one joint group: a single param named from groupName drives
        /// the relative drive power of each listed node. Entries with an empty groupName or no
        /// nodeNames are skipped; minRelativePower and maxRelativePower become the param's Min and
        /// Max.
        /// </summary>
        [System.Serializable]
        public class JointGroupRelativeDrivePower
        {
            public string groupName;
            public string paramDisplayName;
            public string[] nodeNames;
            public float minRelativePower = .1f;
            public float maxRelativePower = 10f;
        }

        /// <summary>
        /// Each valid entry yields one group param in InitControllables; after the node loop each
        /// group param is linked to the per-node relative drive params whose node names it lists.
        /// </summary>
        public JointGroupRelativeDrivePower[] jointGroupRelativeDrivePowers = null;

        /// <summary>
        /// Created only when the matching hand node name is set and found in the rig; Update treats
        /// a null adjuster as "no grasp control" and skips that hand.
        /// </summary>
        protected ParamFloatAdjuster leftHandFingerGraspAdjusterParam;
        protected ParamFloatAdjuster rightHandFingerGraspAdjusterParam;

        #endregion Public Member Fields

        #region Public Serialization Methods

        /// <summary>
        /// Stores base state first, then appends every pose as an array under "poses". Returns true
        /// when either the base wrote something or at least one pose exists, so an empty pose list
        /// alone never forces a store.
        /// </summary>
        protected override bool StoreJSONInternal(JSONClass jc, BooleanExpression tagMatchExpression, bool forceStore)
        {
            bool ret = false;

            // The base call runs before the poses are written so base data and poses sit in the
            // same JSONClass; its result is kept and only ever promoted to true below.
            if (base.StoreJSONInternal(jc, tagMatchExpression, forceStore)) ret = true;

            // With no poses no "poses" key is written at all; on restore a missing key clears
            // poses only when setMissingToDefault is set.
            if (poses.Count > 0)
            {
                JSONArray posesArray = new JSONArray();
                foreach (BonePoseManager.Pose pose in poses)
                {
                    JSONClass poseJSONClass = pose.SaveToJSON();
                    posesArray.Add(poseJSONClass);
                }
                jc["poses"] = posesArray;
                ret = true;
            }

            return ret;
        }

        /// <summary>
        /// Restores base state, then rebuilds the pose list, but only during the PARAM_VALUES
        /// restore pass, so other passes never touch poses.
        /// </summary>
        protected override void RestoreFromJSONInternal(JSONClass jc, BooleanExpression tagMatchExpression, bool setMissingToDefault, Param.RestoreTime restoreTime)
        {
            base.RestoreFromJSONInternal(jc, tagMatchExpression, setMissingToDefault, restoreTime);

            // Limiting pose restore to one pass keeps a multi-pass restore from clearing and
            // rebuilding the pose list, with all its controllables, more than once.
            if (restoreTime == Param.RestoreTime.PARAM_VALUES)
            {
                JSONArray posesArray = null;
                // A null jc leaves posesArray null, which falls through to the setMissingToDefault
                // branch.
                if (jc != null) posesArray = jc["poses"].AsArray;

                if (posesArray != null)
                {
                    // Existing poses and their controllables are disposed first so the restored
                    // array replaces the list rather than appending to it.
                    RemoveAllPoses();

                    foreach (JSONClass poseJSONClass in posesArray)
                    {
                        // Each pose is built against the current rig and then filled from JSON;
                        // AddPoseAction is passed the pose itself, so the unique-naming step is
                        // skipped and the loaded name is kept.
                        BonePoseManager.Pose pose = new BonePoseManager.Pose(physicsRig, false);
                        pose.LoadFromJSON(poseJSONClass);
                        // Index -1 appends in array order and doSelect false keeps a restore from
                        // moving the global selection to each pose's Apply action.
                        AddPoseAction(pose, pose.name, -1, false);
                    }
                }
                else if (setMissingToDefault)
                {
                    // A restore that lacks "poses" but asks for defaults leaves the rig with no
                    // saved poses.
                    RemoveAllPoses();
                }
            }
        }

        #endregion Public Serialization Methods

        #region IGlobalInteractivePhysicsObject Implementation

        ///<inheritdoc/>
        public StateChange BeginGlobalInteractivePhysicsChange()
        {
            // An inactive object returns null instead of a captured change, so the global undo
            // manager gets nothing to record for this rig while it is disabled in the hierarchy.
            if (gameObject.activeInHierarchy)
            {
                PhysicsRigMoveNodesStateChange physicsRigMoveNodesStateChange = new PhysicsRigMoveNodesStateChange(physicsRig);
                physicsRigMoveNodesStateChange.CaptureBeginState();
                return physicsRigMoveNodesStateChange;
            }
            else
            {
                return null;
            }
        }

        ///<inheritdoc/>
        public StateChange EndGlobalInteractivePhysicsChange(StateChange stateChange, bool forceStateChange)
        {
            // Captures the end state only for the move-nodes change this object produced in
            // BeginGlobalInteractivePhysicsChange; any other StateChange type, or an inactive
            // object, yields null.
            if (gameObject.activeInHierarchy)
            {
                if (stateChange is PhysicsRigMoveNodesStateChange)
                {
                    PhysicsRigMoveNodesStateChange physicsRigMoveNodesStateChange = (PhysicsRigMoveNodesStateChange)stateChange;
                    physicsRigMoveNodesStateChange.CaptureEndState();
                    return physicsRigMoveNodesStateChange;
                }
            }
            // Reached when the object is inactive or the passed change is not a
            // PhysicsRigMoveNodesStateChange, including when it is null.
            return null;
        }

        #endregion IGlobalInteractivePhysicsObject Implementation

        #region Protected Methods

        /// <summary>
        /// Listener for one-shot physics actions: adds an instant snapshot of the rig's nodes to
        /// the list the action builds for undo. The snapshot is taken when this listener runs, not
        /// when the action ends.
        /// </summary>
        protected void FillManualPhysicsStateChangeList(ActionPhysics action, StateChangeList stateChangeList)
        {
            PhysicsRigNodesInstantStateChange physicsRigNodesInstantStateChange = new PhysicsRigNodesInstantStateChange(physicsRig);

            stateChangeList.Add(physicsRigNodesInstantStateChange);
        }

        /// <summary>
        /// Same instant rig snapshot as the action overload, for bool physics params such as
        /// comply, collision and control-on toggles.
        /// </summary>
        protected void FillManualPhysicsStateChangeList(ParamBoolPhysics param, StateChangeList stateChangeList)
        {
            PhysicsRigNodesInstantStateChange physicsRigNodesInstantStateChange = new PhysicsRigNodesInstantStateChange(physicsRig);

            stateChangeList.Add(physicsRigNodesInstantStateChange);
        }

        /// <summary>
        /// First half of a two-step capture for float physics params: the rig's node state is
        /// captured now, parked in controllableToStateChangeMap under the param, and also added to
        /// the caller's list so the list holds the change whose end state is filled in later.
        /// </summary>
        protected void BeginFillManualPhysicsStateChangeList(ParamFloatPhysics param, StateChangeList stateChangeList)
        {
            PhysicsRigMoveNodesStateChange physicsRigMoveNodesStateChange = new PhysicsRigMoveNodesStateChange(physicsRig);

            physicsRigMoveNodesStateChange.CaptureBeginState();

            // Indexer assignment replaces any earlier unfinished capture for the same param
            // instead of throwing on a duplicate key.
            controllableToStateChangeMap[param] = physicsRigMoveNodesStateChange;

            stateChangeList.Add(physicsRigMoveNodesStateChange);
        }

        /// <summary>
        /// Second half: fills in the end state of the change begun for this param and drops it from
        /// the map.
        /// </summary>
        protected void EndFillManualPhysicsStateChangeList(ParamFloatPhysics param)
        {
            // An end with no matching begin finds no entry and does nothing.
            if (controllableToStateChangeMap.ContainsKey(param))
            {
                ((PhysicsRigMoveNodesStateChange)controllableToStateChangeMap[param]).CaptureEndState();
                controllableToStateChangeMap.Remove(param);
            }
        }

        /// <summary>
        /// Ultities method which facilitates de-duplication of controls setup between Init and Reaad.
        /// </summary>
        protected void AddPhysicsRigNodeControlHandlers(PhysicsRigNode physicsRigNode, ControllablesSetGroup nodeGroup, ParamBool addControlParam)
        {
            // Runs only for nodes that currently show a control object; it is called from
            // InitControllables for nodes that start with a control and from the add-control param
            // each time it turns on.
            if (physicsRigNode.AddControl && physicsRigNode.ControlGameObject != null)
            {
                // We need to use non-physics-driven transform controllables so that the control doesn't get knocked around by dynamics!
                NonPhysicsDrivenTransformControllablesSet transformControllablesSet = physicsRigNode.ControlGameObject.GetComponent<NonPhysicsDrivenTransformControllablesSet>();
                // Reuses an existing NonPhysicsDrivenTransformControllablesSet on the control
                // object and adds one only when missing.
                if (transformControllablesSet == null)
                {
                    transformControllablesSet = physicsRigNode.ControlGameObject.AddComponent<NonPhysicsDrivenTransformControllablesSet>();
                }

                // The transform set always stores and handles its own interactive undo through the
                // listeners below; it takes the current useGlobalPhysicsUndo value so it matches
                // the rest of the rig.
                transformControllablesSet.SetAlwaysStore();
                transformControllablesSet.useCustomInteractiveUndo = true;
                transformControllablesSet.UseGlobalPhysicsUndo = useGlobalPhysicsUndo;

                // On drag start, either opens a global undo change for the transform set, or,
                // without global undo, captures the rig's nodes and the transform set into a
                // two-entry list kept in transformControllablesSetStateChangeMap. The lambdas use
                // the captured transformControllablesSet, not the event argument.
                transformControllablesSet.OnBeginInteractiveChange.AddListener((TransformControllablesSet controllablesSet) =>
                {
                    if (transformControllablesSet.UseGlobalPhysicsUndo && GlobalPhysicsUndoManager.Enabled)
                    {
                        GlobalPhysicsUndoManager.BeginChange(transformControllablesSet);
                    }
                    else
                    {
                        // Order matters: entry 0 must be the move-nodes change and entry 1 the
                        // transform change, since the end listener casts by position.
                        StateChangeList stateChangeList = new StateChangeList();

                        PhysicsRigMoveNodesStateChange physicsRigMoveNodesStateChange = new PhysicsRigMoveNodesStateChange(physicsRig);
                        physicsRigMoveNodesStateChange.CaptureBeginState();
                        stateChangeList.Add(physicsRigMoveNodesStateChange);

                        TransformControllablesSetStateChange transformControllablesSetStateChange = new TransformControllablesSetStateChange(transformControllablesSet);
                        transformControllablesSetStateChange.CaptureBeginState();
                        stateChangeList.Add(transformControllablesSetStateChange);

                        transformControllablesSetStateChangeMap[transformControllablesSet] = stateChangeList;
                    }
                });

                // On drag end, closes the global change, or completes both captured states and
                // registers the list with UndoManager. The global check is evaluated again here,
                // so a flag change mid-drag can route begin and end to different paths.
                transformControllablesSet.OnEndInteractiveChange.AddListener((TransformControllablesSet controllablesSet) =>
                {
                    if (transformControllablesSet.UseGlobalPhysicsUndo && GlobalPhysicsUndoManager.Enabled)
                    {
                        GlobalPhysicsUndoManager.EndChange(transformControllablesSet, null, false);
                    }
                    else
                    {
                        // Without a stored list there is nothing to finish; this covers an end
                        // that arrives after a global-path begin or without any begin.
                        if (!transformControllablesSetStateChangeMap.ContainsKey(transformControllablesSet)) return;

                        StateChangeList stateChangeList = (StateChangeList)transformControllablesSetStateChangeMap[transformControllablesSet];

                        ((PhysicsRigMoveNodesStateChange)stateChangeList[0]).CaptureEndState();
                        ((TransformControllablesSetStateChange)stateChangeList[1]).CaptureEndState();

                        // Only now is the drag recorded, so an unfinished drag leaves nothing on
                        // the undo stack.
                        UndoManager.RegisterStateChange(stateChangeList);

                        transformControllablesSetStateChangeMap.Remove(transformControllablesSet);
                    }
                });

                // "Select Node" on the control selects this node's joint group globally, so
                // picking the handle in the scene leads to the node's params.
                Action globalSelectControlAction = new Action("GlobalSelectNode", "GlobalSelectNode", "Select Node");
                globalSelectControlAction.useCustomInteractiveUndo = true;

                globalSelectControlAction.OnTriggeredNonInteractive.AddListener((Action action) =>
                {
                    nodeGroup.GlobalSelect();
                });

                globalSelectControlAction.OnTriggeredInteractive.AddListener((Action action) =>
                {
                    nodeGroup.GlobalSelectInteractive();
                });

                transformControllablesSet.RegisterAction(globalSelectControlAction);

                // "Remove Control" on the handle sets the node's add-control param to false; its
                // change listener then runs RemovePhysicsRigNodeControlInteractive, so removal
                // from the handle and from the param take the same path.
                Action removeControlAction = new Action("RemoveControl", "RemoveControl", "Remove Control");
                removeControlAction.useCustomInteractiveUndo = true;

                // The non-interactive path sets Value and the interactive path sets
                // ValueInteractive, so only a user-driven removal goes through the param's
                // interactive handling.
                removeControlAction.OnTriggeredNonInteractive.AddListener((Action action) =>
                {
                    addControlParam.Value = false;
                });

                removeControlAction.OnTriggeredInteractive.AddListener((Action action) =>
                {
                    addControlParam.ValueInteractive = false;
                });

                transformControllablesSet.RegisterAction(removeControlAction);

                // Reuses or adds a SelectRouter so that selecting the control object routes
                // selection to its transform controllables set.
                SelectRouter selectRouter = physicsRigNode.ControlGameObject.GetComponent<SelectRouter>();
                if (selectRouter == null)
                {
                    selectRouter = physicsRigNode.ControlGameObject.AddComponent<SelectRouter>();
                }
                selectRouter.controllablesSetGameObject = transformControllablesSet.gameObject;
                selectRouter.controllablesSet = transformControllablesSet;
            }
        }

        /// <summary>
        /// Disposes the transform controllables set on the node's control object through the
        /// interactive dispose path; nodes without a control object or without such a set are left
        /// untouched.
        /// </summary>
        protected void RemovePhysicsRigNodeControlInteractive(PhysicsRigNode physicsRigNode)
        {
            // remove the controllablesset
            if (physicsRigNode.ControlGameObject != null)
            {
                TransformControllablesSet transformControllablesSet = physicsRigNode.ControlGameObject.GetComponent<TransformControllablesSet>();
                if (transformControllablesSet != null)
                {
                    transformControllablesSet.DisposeInteractive();
                }
            }
        }

        /// <summary>
        /// Convenience method for adding a new pose to end of list with menu actions.
        /// </summary>
        protected internal BonePoseManager.Pose AddPoseAction(BonePoseManager.Pose usePose = null, string name = null, int addAtIndex = -1, bool doSelect = true)
        {
            // Creates or adopts a pose, places it in poses, builds its per-pose controllables
            // under "Poses/<name>", registers them and returns the pose. Names: a passed pose
            // keeps its own; otherwise a given name is made unique with a numeric suffix, and with
            // no name the pose counter supplies one.
            BonePoseManager.Pose pose;

            // A passed pose (from restore or undo) is used as is, so name is ignored for it.
            if (usePose != null)
            {
                pose = usePose;
            }
            else
            {
                // A new pose is captured from the current rig state.
                pose = new BonePoseManager.Pose(physicsRig, false);
                // Unique naming: with "Pose" and "Pose1" already taken, the loop tries "Pose1"
                // (taken) then "Pose2", which is used. A free name is used unchanged.
                if (name != null)
                {
                    HashSet<string> poseNames = new HashSet<string>();
                    foreach (BonePoseManager.Pose existingPose in poses)
                    {
                        poseNames.Add(existingPose.name);
                    }

                    // ensure unique name
                    if (poseNames.Contains(name))
                    {
                        int i = 1;
                        while (poseNames.Contains(name + i.ToString()))
                        {
                            ++i;
                        }
                        pose.name = name + i.ToString();
                    }
                    else
                    {
                        pose.name = name;
                    }
                }
                else
                {
                    // Counter names run "0", "1", "2" and so on for each unnamed pose added since
                    // this component was created; the counter is not checked against the existing
                    // pose names.
                    pose.name = poseCount.ToString();
                    ++poseCount;
                }
            }

            // An index inside the list inserts before that position; -1, or any index at or past
            // the end, appends.
            if (addAtIndex >= 0 && addAtIndex < poses.Count)
            {
                poses.Insert(addAtIndex, pose);
            }
            else
            {
                poses.Add(pose);
            }

            // All controllables made for this pose are collected so RemovePose can deregister and
            // dispose exactly this set later.
            List<Controllable> controllableActions = new List<Controllable>();

            // The pose name param drives the group path ("controlsPath"), so renaming it renames
            // the pose's "Poses/<name>" group. It is neither stored nor restored because the pose
            // JSON already carries the name.
            ParamString poseNameParam = new ParamString(this, "poseName", "PoseName", "Pose Name", pose.name, "Poses/" + pose.name);
            poseNameParam.isStorable = false;
            poseNameParam.isRestorable = false;
            poseNameParam.controlsPath = true;
            // Renaming applies the new text as the group's Id and checks whether it was accepted;
            // only then does the pose take the name, otherwise the param is set back to the pose's
            // current name, which fires this listener again with matching values and stops.
            poseNameParam.OnValueChanged.AddListener((ParamString param) =>
            {
                if (poseNameParam.Group.Id != poseNameParam.Value)
                {
                    poseNameParam.Group.Id = poseNameParam.Value;
                    if (poseNameParam.Group.Id == poseNameParam.Value)
                    {
                        pose.name = poseNameParam.Value;
                    }
                    else
                    {
                        poseNameParam.Value = pose.name;
                    }
                }
            });
            controllableActions.Add(poseNameParam);

            // Read-only multi-line summary of the pose's nonzero node angles, one line per node
            // such as "Elbow (12.5, 0.0, -3.0)" using one decimal; nodes whose angles are all zero
            // are omitted, and it is refreshed from OnPoseChanged below.
            ParamString poseDetailsParam = new ParamString(this, "poseDetails", "PoseDetails", "Pose Details", "", "Poses/" + pose.name);
            string detailText = "";
            for (int i = 0; i < pose.nodeNames.Count; ++i)
            {
                if (pose.nodeAngles[i] != Vector3.zero)
                {
                    detailText += pose.nodeNames[i] + " " + pose.nodeAngles[i].ToString("F1") + "\n";
                }
            }
            // ValueNoUndo fills the text without recording an undo step; the summary is derived
            // data, not a user edit.
            poseDetailsParam.ValueNoUndo = detailText;
            poseDetailsParam.requestMultiLineUI = true;
            poseDetailsParam.isStorable = false;
            poseDetailsParam.isRestorable = false;
            poseDetailsParam.SetNeverInteractable();
            controllableActions.Add(poseDetailsParam);

            // Applying the pose is a physics action, so an instant rig snapshot is added to its
            // undo list through the shared listener.
            ActionPhysics applyPoseAction = new ActionPhysics(this, this, "ApplyPose", "ApplyPose", "Apply Pose", "Poses/" + pose.name);
            applyPoseAction.OnTriggered.AddListener((Action action) =>
            {
                pose.Apply(physicsRig);
            });
            applyPoseAction.FillManualPhysicsStateChangeList.AddListener(FillManualPhysicsStateChangeList);
            controllableActions.Add(applyPoseAction);

            // Duplicating inserts the copy directly after the source, named from the source (for
            // example "Run" becomes "Run1" when "Run" is taken), then copies the pose data. The
            // interactive path also records the insertion at index + 1 for undo.
            Action duplicatePoseAction = new Action(this, "DuplicatePose", "DuplicatePose", "Duplicate Pose", "Poses/" + pose.name);
            duplicatePoseAction.useCustomInteractiveUndo = true;
            duplicatePoseAction.OnTriggeredNonInteractive.AddListener((Action action) =>
            {
                int index = poses.IndexOf(pose);
                BonePoseManager.Pose newPose = AddPoseAction(null, pose.name, index + 1);
                string newName = newPose.name;
                newPose.CopyFrom(pose);
                // CopyFrom also copies the source's name; the copy keeps its own unique name.
                newPose.name = newName;
            });
            // Same steps as the non-interactive duplicate; the undo record is made only here,
            // after the new pose is already in place.
            duplicatePoseAction.OnTriggeredInteractive.AddListener((Action action) =>
            {
                int index = poses.IndexOf(pose);
                BonePoseManager.Pose newPose = AddPoseAction(null, pose.name, index + 1);
                string newName = newPose.name;
                newPose.CopyFrom(pose);
                newPose.name = newName;
                UndoManager.RegisterStateChange(new PhysicsRigAddRemovePoseStateChange(this, newPose, true, index + 1));
            });
            controllableActions.Add(duplicatePoseAction);

            // Overwrite recaptures the rig's current state into this pose. Interactively, the
            // pose's state is captured before and after SetData so undo can restore the previous
            // pose data.
            Action overwritePoseAction = new Action(this, "OverwritePose", "OverwritePose", "Overwrite Pose", "Poses/" + pose.name);
            overwritePoseAction.useCustomInteractiveUndo = true;
            overwritePoseAction.OnTriggeredNonInteractive.AddListener((Action action) =>
            {
                pose.SetData(physicsRig, false);
            });
            overwritePoseAction.OnTriggeredInteractive.AddListener((Action action) =>
            {
                PhysicsRigPoseStateChange physicsRigPoseStateChange = new PhysicsRigPoseStateChange(pose);
                physicsRigPoseStateChange.CaptureBeginState();
                pose.SetData(physicsRig, false);
                physicsRigPoseStateChange.CaptureEndState();
                UndoManager.RegisterStateChange(physicsRigPoseStateChange);
            });
            controllableActions.Add(overwritePoseAction);

            // Removal disposes the pose's controllables; the interactive path reads the index
            // before removing so undo can reinsert the pose at its old position.
            Action removePoseAction = new Action(this, "RemovePose", "RemovePose", "Remove Pose", "Poses/" + pose.name);
            removePoseAction.useCustomInteractiveUndo = true;
            removePoseAction.OnTriggeredNonInteractive.AddListener((Action action) =>
            {
                RemovePose(pose);
            });
            removePoseAction.OnTriggeredInteractive.AddListener((Action action) =>
            {
                int index = poses.IndexOf(pose);
                RemovePoseInteractive(pose);
                UndoManager.RegisterStateChange(new PhysicsRigAddRemovePoseStateChange(this, pose, false, index));
            });
            controllableActions.Add(removePoseAction);

            // Keeps the details text in step with the pose whenever the pose data changes, for
            // example after Overwrite or CopyFrom.
            pose.OnPoseChanged.AddListener((BonePoseManager.Pose p) =>
            {
                string detailText = "";
                for (int i = 0; i < p.nodeNames.Count; ++i)
                {
                    if (p.nodeAngles[i] != Vector3.zero)
                    {
                        detailText += p.nodeNames[i] + " " + p.nodeAngles[i].ToString("F1") + "\n";
                    }
                }
                poseDetailsParam.ValueNoUndo = detailText;
            });

            // Indexer assignment means re-adding the same pose object replaces its recorded
            // controllable list.
            poseToControllablesMap[pose] = controllableActions;

            // The pose's controllables are registered with addAtIndex passed through, so a
            // duplicate's controls are placed the same way as its pose.
            RegisterControllablesFromList(controllableActions, addAtIndex);

            // Selection goes to the Apply action of the new pose, which is skipped during restore.
            if (doSelect)
            {
                applyPoseAction.GlobalSelect();
            }

            return pose;
        }

        /// <summary>
        /// Removes the pose from the list, then deregisters and disposes every controllable made
        /// for it. A pose with no recorded controllables is only removed from the list.
        /// </summary>
        protected internal void RemovePose(BonePoseManager.Pose pose)
        {
            // remove the pose
            poses.Remove(pose);

            // remove the pose controllablesSet
            List<Controllable> controllablesList;
            // TryGetValue guards against poses with no entry, so removing an unknown pose is
            // harmless.
            if (poseToControllablesMap.TryGetValue(pose, out controllablesList))
            {
                DeregisterControllablesFromList(controllablesList, true);
                poseToControllablesMap.Remove(pose);

                // make sure to dispose all controllables in pose controllables set
                foreach (Controllable controllableAction in controllablesList)
                {
                    controllableAction.Dispose();
                }
            }
        }

        /// <summary>
        /// Same as RemovePose but disposes each controllable through DisposeInteractive, used when
        /// the user removes the pose.
        /// </summary>
        protected internal void RemovePoseInteractive(BonePoseManager.Pose pose)
        {
            // remove the pose
            poses.Remove(pose);

            // remove the pose controllablesSet
            List<Controllable> controllablesList;
            if (poseToControllablesMap.TryGetValue(pose, out controllablesList))
            {
                DeregisterControllablesFromList(controllablesList, true);
                poseToControllablesMap.Remove(pose);

                // make sure to dispose all controllables in pose controllables set
                foreach (Controllable controllableAction in controllablesList)
                {
                    // Interactive dispose is the only difference from RemovePose.
                    controllableAction.DisposeInteractive();
                }
            }
        }

        /// <summary>
        /// Disposes the controllables of every pose, then empties the list in one Clear. Only the
        /// map is changed inside the loop, so the foreach over poses is never modified while it
        /// runs, which calling RemovePose here would do.
        /// </summary>
        protected void RemoveAllPoses()
        {
            foreach (BonePoseManager.Pose pose in poses)
            {
                // remove the pose controllablesSet
                List<Controllable> controllablesList;
                if (poseToControllablesMap.TryGetValue(pose, out controllablesList))
                {
                    DeregisterControllablesFromList(controllablesList, true);
                    poseToControllablesMap.Remove(pose);

                    // make sure to dispose all controllables in pose controllables set
                    foreach (Controllable controllableAction in controllablesList)
                    {
                        controllableAction.Dispose();
                    }
                }
            }
            // Cleared after the loop; the pose counter is left unchanged, so later unnamed poses
            // keep counting upward.
            poses.Clear();
        }

        /// <summary>
        /// Resets to default every target rotation param whose group name starts with the
        /// triggering action's group name, which covers the action's own node group and the node
        /// groups nested under it.
        /// </summary>
        protected void ResetTargetRotationParamsForSelfAndSubgroups(Action action)
        {
            foreach (ParamFloat param in targetRotationParams)
            {
                // A prefix test on the group path: from "Joints/UpperArm", the node
                // "Joints/UpperArm/Forearm" is reset too.
                if (param.GroupName.StartsWith(action.GroupName)) param.SetValueToDefault();
            }
        }

        #endregion Protected Methods

        #region Protected Virtual Methods

        /// <summary>
        /// Always requests the base class's "Active" params group; InitControllables also creates
        /// that group explicitly.
        /// </summary>
        protected override bool ShouldCreateActiveParamsGroup
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Builds a node's group path by prepending names while walking up the parent chain,
        /// stopping at a semi-root node or a node without a parent. Example: Hand under Forearm
        /// under semi-root UpperArm gives "Hand", then "Forearm/Hand", then
        /// "UpperArm/Forearm/Hand".
        /// </summary>
        protected void DetermineNodeGroupName(PhysicsRigNode node, ref string groupName)
        {
            // The first call starts from an empty string, so no leading slash is added for the
            // node itself.
            if (groupName != "") groupName = node.NodeName + "/" + groupName;
            else groupName = node.NodeName;
            // A semi-root node ends the path, so its own name is the first segment and its
            // ancestors are left out.
            if (!node.IsSemiRootNode)
            {
                if (node.ParentNode != null)
                {
                    DetermineNodeGroupName((PhysicsRigNode)node.ParentNode, ref groupName);
                }
            }
        }

        /// <summary>
        /// Builds every controllable for the rig in a fixed order: rig-wide params and actions,
        /// per-node groups, then the links from joint groups and hands to the per-node params.
        /// Later steps depend on lists filled by earlier ones, so the per-node loop must run before
        /// the group links and the hand setup.
        /// </summary>
        protected override List<Controllable> InitControllables()
        {
            // Re-running init starts from empty lists, so params are not added twice. The finger
            // grasp lists are cleared here too.
            controllablesList.Clear();
            leftHandFingerPrimaryRotationParams.Clear();
            rightHandFingerPrimaryRotationParams.Clear();

            targetRotationParams.Clear();

            // With no rig assigned, only the cleared (empty) list is returned.
            if (physicsRig != null)
            {
                // Parent-child links are synced before Init so the rig initialises with a
                // consistent hierarchy, and DetermineNodeGroupName below walks those parent links.
                physicsRig.SyncParentChildRelationships();
                physicsRig.Init();

                GetOrCreateGroup("Active");

                List<ParamFloatPhysics> groupRelativePowerParams = new List<ParamFloatPhysics>();

                // One group relative drive power param per valid entry, with a default of 1 and
                // the entry's min and max as bounds; the links to node params are wired after the
                // node loop, once the node params exist.
                if (jointGroupRelativeDrivePowers != null)
                {
                    foreach (var jointGroupRelativeDrivePower in jointGroupRelativeDrivePowers)
                    {
                        // An entry needs a group name and at least one node name; a skipped entry
                        // gets a null placeholder so groupRelativePowerParams[i] still matches
                        // jointGroupRelativeDrivePowers[i].
                        if (!string.IsNullOrEmpty(jointGroupRelativeDrivePower.groupName) && jointGroupRelativeDrivePower.nodeNames != null && jointGroupRelativeDrivePower.nodeNames.Length > 0)
                        {
                            ParamFloatPhysics param = new ParamFloatPhysics(this, this, jointGroupRelativeDrivePower.groupName + "RelativeJointDriveMultiplier", jointGroupRelativeDrivePower.groupName + "RelativeJointDriveMultiplier", jointGroupRelativeDrivePower.paramDisplayName, 1, 2, jointGroupRelativeDrivePower.groupName);
                            param.BeginFillManualPhysicsStateChangeList.AddListener(BeginFillManualPhysicsStateChangeList);
                            param.EndFillManualPhysicsStateChangeList.AddListener(EndFillManualPhysicsStateChangeList);
                            param.Min = jointGroupRelativeDrivePower.minRelativePower;
                            param.Max = jointGroupRelativeDrivePower.maxRelativePower;
                            controllablesList.Add(param);
                            groupRelativePowerParams.Add(param);
                        }
                        else
                        {
                            // keep indices aligned with jointGroupRelativeDrivePowers
                            groupRelativePowerParams.Add(null);
                        }
                    }
                }

                Action addPoseAction = new Action(this, "AddPose", "AddPose", "Add Pose", "Poses");
                addPoseAction.useCustomInteractiveUndo = true;
                addPoseAction.OnTriggeredNonInteractive.AddListener((Action action) =>
                {
                    AddPoseAction();
                });
                // AddPoseAction with defaults appends, so the new pose is at poses.Count - 1; that
                // index goes into the undo record.
                addPoseAction.OnTriggeredInteractive.AddListener((Action action) =>
                {
                    BonePoseManager.Pose pose = AddPoseAction();
                    int index = poses.Count - 1;
                    UndoManager.RegisterStateChange(new PhysicsRigAddRemovePoseStateChange(this, pose, true, index));
                });
                controllablesList.Add(addPoseAction);

                // Comply controls are only created when enableComply is set; the rig-wide param
                // mirrors ComplyEnabled, and per-node comply params are added in the node loop.
                if (enableComply)
                {
                    ParamBoolPhysics complyEnabledParam = new ParamBoolPhysics(this, this, "complyEnabled", "ComplyEnabled", "Comply Enabled", physicsRig.ComplyEnabled, "Joints");
                    complyEnabledParam.OnValueChanged.AddListener((ParamBool param) =>
                    {
                        physicsRig.ComplyEnabled = param.Value;
                    });
                    complyEnabledParam.BeginFillManualPhysicsStateChangeList.AddListener(FillManualPhysicsStateChangeList);
                    controllablesList.Add(complyEnabledParam);
                }

                // Rig-wide joint drive settings: each float param writes straight to the matching
                // PhysicsRig property and records undo through the begin/end move-nodes capture
                // pair.
                ParamFloatPhysics globalDriveSpringParam = new ParamFloatPhysics(this, this, "globalDriveSpring", "GlobalDriveSpring", "Global Drive Spring", physicsRig.GlobalDriveSpring, 2, "Joints", Controllable.LevelOption.ADVANCED);
                globalDriveSpringParam.OnValueChanged.AddListener((ParamFloat param) =>
                {
                    physicsRig.GlobalDriveSpring = param.Value;
                });
                globalDriveSpringParam.BeginFillManualPhysicsStateChangeList.AddListener(BeginFillManualPhysicsStateChangeList);
                globalDriveSpringParam.EndFillManualPhysicsStateChangeList.AddListener(EndFillManualPhysicsStateChangeList);
                controllablesList.Add(globalDriveSpringParam);

                ParamFloatPhysics globalDriveDamperRatioParam = new ParamFloatPhysics(this, this, "globalDriveDamperRatio", "GlobalDriveDamperRatio", "Global Drive Damper Ratio", physicsRig.GlobalDriveDamperRatio, 2, "Joints", Controllable.LevelOption.ADVANCED);
                globalDriveDamperRatioParam.OnValueChanged.AddListener((ParamFloat param) =>
                {
                    physicsRig.GlobalDriveDamperRatio = param.Value;
                });
                globalDriveDamperRatioParam.BeginFillManualPhysicsStateChangeList.AddListener(BeginFillManualPhysicsStateChangeList);
                globalDriveDamperRatioParam.EndFillManualPhysicsStateChangeList.AddListener(EndFillManualPhysicsStateChangeList);
                controllablesList.Add(globalDriveDamperRatioParam);

                ParamFloatPhysics globalDriveMaxForceRatioParam = new ParamFloatPhysics(this, this, "globalDriveMaxForceRatio", "GlobalDriveMaxForceRatio", "Global Drive Max Force Ratio", physicsRig.GlobalDriveMaxForceRatio, 2, "Joints", Controllable.LevelOption.EXPERT);
                globalDriveMaxForceRatioParam.OnValueChanged.AddListener((ParamFloat param) =>
                {
                    physicsRig.GlobalDriveMaxForceRatio = param.Value;
                });
                globalDriveMaxForceRatioParam.BeginFillManualPhysicsStateChangeList.AddListener(BeginFillManualPhysicsStateChangeList);
                globalDriveMaxForceRatioParam.EndFillManualPhysicsStateChangeList.AddListener(EndFillManualPhysicsStateChangeList);
                controllablesList.Add(globalDriveMaxForceRatioParam);

                ParamFloatPhysics globalDriveFactorParam = new ParamFloatPhysics(this, this, "globalDriveFactor", "GlobalDriveFactor", "Global Drive Power", physicsRig.GlobalDriveFactor, 2, "Joints");
                globalDriveFactorParam.OnValueChanged.AddListener((ParamFloat param) =>
                {
                    physicsRig.GlobalDriveFactor = param.Value;
                });
                globalDriveFactorParam.BeginFillManualPhysicsStateChangeList.AddListener(BeginFillManualPhysicsStateChangeList);
                globalDriveFactorParam.EndFillManualPhysicsStateChangeList.AddListener(EndFillManualPhysicsStateChangeList);
                controllablesList.Add(globalDriveFactorParam);

                // Unlike its neighbours this one is a plain ParamFloat, so it has no physics
                // begin/end capture.
                ParamFloat minimumDriveFactorDuringPoseConversionParam = new ParamFloat(this, "minimumDriveFactorDuringPoseConversion", "MinimumDriveFactorDuringPoseConversion", "Minimum Drive Factor During Pose Conversion", physicsRig.MinimumDriveFactorDuringPoseConversion, 2, "Joints", Controllable.LevelOption.EXPERT);
                minimumDriveFactorDuringPoseConversionParam.OnValueChanged.AddListener((ParamFloat param) =>
                {
                    physicsRig.MinimumDriveFactorDuringPoseConversion = param.Value;
                });
                controllablesList.Add(minimumDriveFactorDuringPoseConversionParam);

                ParamFloatPhysics softLimitMultiplierParam = new ParamFloatPhysics(this, this, "softLimitMultiplier", "SoftLimitMultiplier", "Soft Limit Multiplier", physicsRig.SoftLimitMultiplier, 2, "Joints", Controllable.LevelOption.ADVANCED);
                softLimitMultiplierParam.OnValueChanged.AddListener((ParamFloat param) =>
                {
                    physicsRig.SoftLimitMultiplier = param.Value;
                });
                softLimitMultiplierParam.BeginFillManualPhysicsStateChangeList.AddListener(BeginFillManualPhysicsStateChangeList);
                softLimitMultiplierParam.EndFillManualPhysicsStateChangeList.AddListener(EndFillManualPhysicsStateChangeList);
                controllablesList.Add(softLimitMultiplierParam);

                // Adding controls is a plain action with no physics capture, unlike the remove and
                // turn-on/off actions below, which each add an instant rig snapshot for undo.
                Action controlAddAll = new Action(this, "AddAllKeyNodeControls", "AddAllKeyNodeControls", "Add All Key Node Controls", "Control");
                controlAddAll.OnTriggered.AddListener((Action action) =>
                {
                    physicsRig.AddAllKeyNodeControls();
                });
                controllablesList.Add(controlAddAll);

                ActionPhysics controlRemoveAllAction = new ActionPhysics(this, this, "RemoveAllControls", "RemoveAllControls", "Remove All Controls", "Control");
                controlRemoveAllAction.OnTriggered.AddListener((Action action) =>
                {
                    physicsRig.RemoveAllControls();
                });
                controlRemoveAllAction.FillManualPhysicsStateChangeList.AddListener(FillManualPhysicsStateChangeList);
                controllablesList.Add(controlRemoveAllAction);

                ActionPhysics removeAllNonRootControlsAction = new ActionPhysics(this, this, "RemoveAllNonRootControls", "RemoveAllNonRootControls", "Remove All Non-Root Controls", "Control");
                removeAllNonRootControlsAction.OnTriggered.AddListener((Action action) =>
                {
                    physicsRig.RemoveAllNonRootControls();
                });
                removeAllNonRootControlsAction.FillManualPhysicsStateChangeList.AddListener(FillManualPhysicsStateChangeList);
                controllablesList.Add(removeAllNonRootControlsAction);

                ActionPhysics turnOffAllNonRootControlsAction = new ActionPhysics(this, this, "TurnOffAllNonRootControls", "TurnOffAllNonRootControls", "Turn Off All Non-Root Controls", "Control");
                turnOffAllNonRootControlsAction.OnTriggered.AddListener((Action action) =>
                {
                    physicsRig.TurnOffAllNonRootControls();
                });
                turnOffAllNonRootControlsAction.FillManualPhysicsStateChangeList.AddListener(FillManualPhysicsStateChangeList);
                controllablesList.Add(turnOffAllNonRootControlsAction);

                ActionPhysics turnOnAllNonRootControlsAction = new ActionPhysics(this, this, "TurnOnAllNonRootControls", "TurnOnAllNonRootControls", "Turn On All Non-Root Controls", "Control");
                turnOnAllNonRootControlsAction.OnTriggered.AddListener((Action action) =>
                {
                    physicsRig.TurnOnAllNonRootControls();
                });
                turnOnAllNonRootControlsAction.FillManualPhysicsStateChangeList.AddListener(FillManualPhysicsStateChangeList);
                controllablesList.Add(turnOnAllNonRootControlsAction);

                // Each time the rig registers a pin, the pin object gets (or keeps) a transform
                // controllables set, the same drag undo handling used for node controls, and a
                // SelectRouter. Unlike node controls, a set already present on the pin is kept
                // even if it is not the non-physics-driven type.
                physicsRig.OnPinRegistered.AddListener((PhysicsRigNode physicsRigNode, GameObject pinGO) =>
                {
                    // We need to use non-physics-driven transform controllables so that the control doesn't get knocked around by dynamics!
                    TransformControllablesSet transformControllablesSet = pinGO.GetComponent<TransformControllablesSet>();
                    if (transformControllablesSet == null)
                    {
                        transformControllablesSet = pinGO.AddComponent<NonPhysicsDrivenTransformControllablesSet>();
                    }
                    // The pin's set handles its own interactive undo through the listeners below;
                    // its global-undo flag is not set here, so it keeps whatever the set already
                    // holds.
                    transformControllablesSet.useCustomInteractiveUndo = true;

                    // Same begin logic as node controls: either a global change or a two-entry
                    // local list keyed by this set.
                    transformControllablesSet.OnBeginInteractiveChange.AddListener((TransformControllablesSet controllablesSet) =>
                    {
                        if (transformControllablesSet.UseGlobalPhysicsUndo && GlobalPhysicsUndoManager.Enabled)
                        {
                            GlobalPhysicsUndoManager.BeginChange(transformControllablesSet);
                        }
                        else
                        {
                            StateChangeList stateChangeList = new StateChangeList();

                            PhysicsRigMoveNodesStateChange physicsRigMoveNodesStateChange = new PhysicsRigMoveNodesStateChange(physicsRig);
                            physicsRigMoveNodesStateChange.CaptureBeginState();
                            stateChangeList.Add(physicsRigMoveNodesStateChange);

                            TransformControllablesSetStateChange transformControllablesSetStateChange = new TransformControllablesSetStateChange(transformControllablesSet);
                            transformControllablesSetStateChange.CaptureBeginState();
                            stateChangeList.Add(transformControllablesSetStateChange);

                            transformControllablesSetStateChangeMap[transformControllablesSet] = stateChangeList;
                        }
                    });

                    transformControllablesSet.OnEndInteractiveChange.AddListener((TransformControllablesSet controllablesSet) =>
                    {
                        if (transformControllablesSet.UseGlobalPhysicsUndo && GlobalPhysicsUndoManager.Enabled)
                        {
                            GlobalPhysicsUndoManager.EndChange(transformControllablesSet, null, false);
                        }
                        else
                        {
                            if (!transformControllablesSetStateChangeMap.ContainsKey(transformControllablesSet)) return;

                            StateChangeList stateChangeList = (StateChangeList)transformControllablesSetStateChangeMap[transformControllablesSet];

                            ((PhysicsRigMoveNodesStateChange)stateChangeList[0]).CaptureEndState();
                            ((TransformControllablesSetStateChange)stateChangeList[1]).CaptureEndState();

                            UndoManager.RegisterStateChange(stateChangeList);

                            transformControllablesSetStateChangeMap.Remove(transformControllablesSet);
                        }
                    });

                    SelectRouter selectRouter = pinGO.GetComponent<SelectRouter>();
                    if (selectRouter == null)
                    {
                        selectRouter = pinGO.AddComponent<SelectRouter>();
                    }
                    selectRouter.controllablesSetGameObject = transformControllablesSet.gameObject;
                    selectRouter.controllablesSet = transformControllablesSet;
                });

                // Both pose-conversion actions turn off undo recording for their trigger.
                Action convertControlsAndPinsToPoseAction = new Action(this, "ConvertControlsAndPinsToBonePose", "ConvertControlsAndPinsToBonePose", "Convert Controls and Pins to Bone Pose", "Control");
                convertControlsAndPinsToPoseAction.undoEnabled = false;
                convertControlsAndPinsToPoseAction.OnTriggered.AddListener((Action action) =>
                {
                    physicsRig.ConvertControlsAndPinsToBonePose();
                });
                controllablesList.Add(convertControlsAndPinsToPoseAction);

                Action convertPinsToPoseAction = new Action(this, "ConvertPinsToBonePose", "ConvertPinsToBonePose", "Convert Pins to Bone Pose", "Control");
                convertPinsToPoseAction.undoEnabled = false;
                convertPinsToPoseAction.OnTriggered.AddListener((Action action) =>
                {
                    physicsRig.ConvertPinsToBonePose();
                });
                controllablesList.Add(convertPinsToPoseAction);


                // this is used in case "undo" occurs which shows the control,
                // then we need to update the parameter.
                ParamBool controlVisibilityParam = new ParamBool(this, "controlVisibility", "controlVisibility", "Control Visibility", physicsRig.ControlVisibility, "Control");
                // Two-way link: the param writes ControlVisibility, and the rig's change event
                // writes the param back, so visibility changed elsewhere, such as by undo, shows
                // up in the param.
                controlVisibilityParam.OnValueChanged.AddListener((ParamBool param) =>
                {
                    physicsRig.ControlVisibility = param.Value;
                });
                // Setting the param from here fires its own listener, which writes the same value
                // back to the rig.
                physicsRig.onControlVisibilityChanged.AddListener((PhysicsRig value) =>
                {
                    controlVisibilityParam.Value = physicsRig.ControlVisibility;
                });
                controllablesList.Add(controlVisibilityParam);

                ParamFloatPhysics controlPositionSpring = new ParamFloatPhysics(this, this, "controlPositionSpring", "controlPositionSpring", "Control Position Spring", physicsRig.ControlPositionSpring, 1, "Control", Controllable.LevelOption.ADVANCED);
                controlPositionSpring.OnValueChanged.AddListener((ParamFloat param) =>
                {
                    physicsRig.ControlPositionSpring = param.Value;
                });
                controlPositionSpring.BeginFillManualPhysicsStateChangeList.AddListener(BeginFillManualPhysicsStateChangeList);
                controlPositionSpring.EndFillManualPhysicsStateChangeList.AddListener(EndFillManualPhysicsStateChangeList);
                controllablesList.Add(controlPositionSpring);

                ParamFloatPhysics controlPositionDamper = new ParamFloatPhysics(this, this, "controlPositionDamper", "controlPositionDamper", "Control Position Damper", physicsRig.ControlPositionDamper, 2, "Control", Controllable.LevelOption.ADVANCED);
                controlPositionDamper.OnValueChanged.AddListener((ParamFloat param) =>
                {
                    physicsRig.ControlPositionDamper = param.Value;
                });
                controlPositionDamper.BeginFillManualPhysicsStateChangeList.AddListener(BeginFillManualPhysicsStateChangeList);
                controlPositionDamper.EndFillManualPhysicsStateChangeList.AddListener(EndFillManualPhysicsStateChangeList);
                controllablesList.Add(controlPositionDamper);

                ParamFloatPhysics controlPositionMaxForce = new ParamFloatPhysics(this, this, "controlPositionMaxForce", "controlPositionMaxForce", "Control Position Max Force", physicsRig.ControlPositionMaxForce, 1, "Control", Controllable.LevelOption.EXPERT);
                controlPositionMaxForce.OnValueChanged.AddListener((ParamFloat param) =>
                {
                    physicsRig.ControlPositionMaxForce = param.Value;
                });
                controlPositionMaxForce.BeginFillManualPhysicsStateChangeList.AddListener(BeginFillManualPhysicsStateChangeList);
                controlPositionMaxForce.EndFillManualPhysicsStateChangeList.AddListener(EndFillManualPhysicsStateChangeList);
                controllablesList.Add(controlPositionMaxForce);

                ParamFloatPhysics controlRotationSpring = new ParamFloatPhysics(this, this, "controlRotationSpring", "controlRotationSpring", "Control Rotation Spring", physicsRig.ControlRotationSpring, 1, "Control", Controllable.LevelOption.ADVANCED);
                controlRotationSpring.OnValueChanged.AddListener((ParamFloat param) =>
                {
                    physicsRig.ControlRotationSpring = param.Value;
                });
                controlRotationSpring.BeginFillManualPhysicsStateChangeList.AddListener(BeginFillManualPhysicsStateChangeList);
                controlRotationSpring.EndFillManualPhysicsStateChangeList.AddListener(EndFillManualPhysicsStateChangeList);
                controllablesList.Add(controlRotationSpring);

                ParamFloatPhysics controlRotationDamper = new ParamFloatPhysics(this, this, "controlRotationDamper", "controlRotationDamper", "Control Rotation Damper", physicsRig.ControlRotationDamper, 2, "Control", Controllable.LevelOption.ADVANCED);
                controlRotationDamper.OnValueChanged.AddListener((ParamFloat param) =>
                {
                    physicsRig.ControlRotationDamper = param.Value;
                });
                controlRotationDamper.BeginFillManualPhysicsStateChangeList.AddListener(BeginFillManualPhysicsStateChangeList);
                controlRotationDamper.EndFillManualPhysicsStateChangeList.AddListener(EndFillManualPhysicsStateChangeList);
                controllablesList.Add(controlRotationDamper);

                ParamFloatPhysics controlRotationMaxForce = new ParamFloatPhysics(this, this, "controlRotationMaxForce", "controlRotationMaxForce", "Control Rotation Max Force", physicsRig.ControlRotationMaxForce, 1, "Control", Controllable.LevelOption.EXPERT);
                controlRotationMaxForce.OnValueChanged.AddListener((ParamFloat param) =>
                {
                    physicsRig.ControlRotationMaxForce = param.Value;
                });
                controlRotationMaxForce.BeginFillManualPhysicsStateChangeList.AddListener(BeginFillManualPhysicsStateChangeList);
                controlRotationMaxForce.EndFillManualPhysicsStateChangeList.AddListener(EndFillManualPhysicsStateChangeList);
                controllablesList.Add(controlRotationMaxForce);

                ParamFloatPhysics controlFactor = new ParamFloatPhysics(this, this, "controlFactor", "controlFactor", "Control Factor", physicsRig.ControlFactor, 2, "Control");
                controlFactor.OnValueChanged.AddListener((ParamFloat param) =>
                {
                    physicsRig.ControlFactor = param.Value;
                });
                controlFactor.BeginFillManualPhysicsStateChangeList.AddListener(BeginFillManualPhysicsStateChangeList);
                controlFactor.EndFillManualPhysicsStateChangeList.AddListener(EndFillManualPhysicsStateChangeList);
                controllablesList.Add(controlFactor);

                // The reset and zero actions each appear twice, under "Poses" and under "Joints",
                // sharing the same id but in different groups, so the same operation is reachable
                // from both menus.
                ActionPhysics resetAllTargetRotationsAction = new ActionPhysics(this, this, "ResetAllTargetRotations", "ResetAllTargetRotations", "Reset All Target Rotations", "Poses");
                resetAllTargetRotationsAction.OnTriggered.AddListener((Action action) =>
                {
                    // Resets every target rotation param collected in the node loop to its
                    // default.
                    foreach (Controllable controllable in targetRotationParams)
                    {
                        ((ParamFloat)controllable).SetValueToDefault();
                    }
                });
                resetAllTargetRotationsAction.FillManualPhysicsStateChangeList.AddListener(FillManualPhysicsStateChangeList);
                controllablesList.Add(resetAllTargetRotationsAction);

                ActionPhysics resetTargetRotationsAction = new ActionPhysics(this, this, "ResetAllTargetRotations", "ResetAllTargetRotations", "Reset All Target Rotations", "Joints");
                resetTargetRotationsAction.OnTriggered.AddListener((Action action) =>
                {
                    foreach (Controllable controllable in targetRotationParams)
                    {
                        ((ParamFloat)controllable).SetValueToDefault();
                    }
                });
                resetTargetRotationsAction.FillManualPhysicsStateChangeList.AddListener(FillManualPhysicsStateChangeList);
                controllablesList.Add(resetTargetRotationsAction);

                // Zeroing sets every target rotation to 0 rather than to each param's default
                // value.
                ActionPhysics zeroTargetRotationsAction = new ActionPhysics(this, this, "ZeroAllTargetRotations", "ZeroAllTargetRotations", "Zero All Target Rotations", "Poses");
                zeroTargetRotationsAction.OnTriggered.AddListener((Action action) =>
                {
                    foreach (Controllable controllable in targetRotationParams)
                    {
                        ((ParamFloat)controllable).Value = 0f;
                    }
                });
                zeroTargetRotationsAction.FillManualPhysicsStateChangeList.AddListener(FillManualPhysicsStateChangeList);
                controllablesList.Add(zeroTargetRotationsAction);

                ActionPhysics zeroAllTargetRotationsAction = new ActionPhysics(this, this, "ZeroAllTargetRotations", "ZeroAllTargetRotations", "Zero All Target Rotations", "Joints");
                zeroAllTargetRotationsAction.OnTriggered.AddListener((Action action) =>
                {
                    foreach (Controllable controllable in targetRotationParams)
                    {
                        ((ParamFloat)controllable).Value = 0f;
                    }
                });
                zeroAllTargetRotationsAction.FillManualPhysicsStateChangeList.AddListener(FillManualPhysicsStateChangeList);
                controllablesList.Add(zeroAllTargetRotationsAction);

                // Plain ParamBool: the jitter toggle has no physics undo capture.
                ParamBool useJitterParam = new ParamBool(this, "useJitter", "useJitter", "Use Jitter", physicsRig.UseJitter, "Joints");
                useJitterParam.OnValueChanged.AddListener((ParamBool param) =>
                {
                    physicsRig.UseJitter = param.Value;
                });
                controllablesList.Add(useJitterParam);

                // Collision toggling is a physics bool, so an instant rig snapshot goes into its
                // undo list; the debug toggle below is a plain ParamBool.
                ParamBoolPhysics disableCollisionParam = new ParamBoolPhysics(this, this, "disableCollision", "disableCollision", "Disable Collision", physicsRig.DisableCollision, "Collision");
                disableCollisionParam.OnValueChanged.AddListener((ParamBool param) =>
                {
                    physicsRig.DisableCollision = param.Value;
                });
                disableCollisionParam.BeginFillManualPhysicsStateChangeList.AddListener(FillManualPhysicsStateChangeList);
                controllablesList.Add(disableCollisionParam);

                ParamBool debugCollisionParam = new ParamBool(this, "debugCollision", "debugCollision", "Debug Collision", physicsRig.DebugCollision, "Collision", Controllable.LevelOption.EXPERT);
                debugCollisionParam.OnValueChanged.AddListener((ParamBool param) =>
                {
                    physicsRig.DebugCollision = param.Value;
                });
                controllablesList.Add(debugCollisionParam);

                // Bone lists are cleared here instead of at the top, right before the node loop
                // refills them, so the three-per-bone layout Update relies on starts fresh.
                bones.Clear();
                boneRotationParams.Clear();
                // Sets for fast finger-name lookup when sorting each node's primary target param
                // into a hand list.
                HashSet<string> leftHandFingersSet = new HashSet<string>(leftHandFingerNodeNames);
                HashSet<string> rightHandFingersSet = new HashSet<string>(rightHandFingerNodeNames);

                // Maps node names to their relative drive params so the joint-group links below
                // can find them by name.
                Dictionary<string, ParamFloatPhysics> nodeRelativePowerParamsDict = new Dictionary<string, ParamFloatPhysics>();

                // Each node that is enabled and has a connected game object gets a transform
                // controllables set, a SelectRouter and a "Joints/<path>" group with its controls;
                // other nodes get nothing.
                foreach (PhysicsRigNode physicsRigNode in physicsRig.physicsRigNodes)
                {
                    // set up pins

                    if (physicsRigNode.Enabled && physicsRigNode.ConnectedGameObject != null)
                    {
                        // We need to use non-physics-driven transform controllables so that the control doesn't get knocked around by dynamics!
                        PhysicsRigNodeTransformControllablesSet transformControllablesSet = physicsRigNode.ConnectedGameObject.AddComponent<PhysicsRigNodeTransformControllablesSet>();
                        transformControllablesSet.useCustomInteractiveUndo = true;
                        transformControllablesSet.UseGlobalPhysicsUndo = false;

                        SelectRouter selectRouter = physicsRigNode.ConnectedGameObject.AddComponent<SelectRouter>();
                        selectRouter.controllablesSetGameObject = transformControllablesSet.gameObject;
                        selectRouter.controllablesSet = transformControllablesSet;

                        // The group path comes from DetermineNodeGroupName, for example
                        // "Joints/UpperArm/Forearm/Hand", so child nodes nest under their parents
                        // in the menus.
                        string groupName = "";
                        DetermineNodeGroupName(physicsRigNode, ref groupName);
                        string group = "Joints/" + groupName;
                        ControllablesSetGroup controllableSetGroup = GetOrCreateGroup(group);
                        selectRouter.controllablesSetGroup = controllableSetGroup;

                        // Focus moves the interaction focus to the node object and aligns the view
                        // at distance 2.5; the variant below keeps the current distance. Neither
                        // records undo, and both do nothing without an InteractionSystem
                        // singleton.
                        Action focusAction = new Action(this, "Focus", "Focus", "Focus", group);
                        focusAction.undoEnabled = false;
                        focusAction.OnTriggered.AddListener((Action action) =>
                        {
                            if (InteractionSystem.singleton != null)
                            {
                                InteractionSystem.singleton.SetFocusPoint(physicsRigNode.ConnectedGameObject);
                                InteractionSystem.singleton.AlignViewToFocusPoint(2.5f);
                            }
                        });
                        controllablesList.Add(focusAction);

                        Action focusActionCurrentDistance = new Action(this, "FocusAtCurrentDistance", "FocusAtCurrentDistance", "Focus At Current Distance", group, Controllable.LevelOption.ADVANCED);
                        focusActionCurrentDistance.undoEnabled = false;
                        focusActionCurrentDistance.OnTriggered.AddListener((Action action) =>
                        {
                            if (InteractionSystem.singleton != null)
                            {
                                InteractionSystem.singleton.SetFocusPoint(physicsRigNode.ConnectedGameObject);
                                InteractionSystem.singleton.AlignViewToFocusPoint();
                            }
                        });
                        controllablesList.Add(focusActionCurrentDistance);

                        // Created before the add-control param so that param's listener can show
                        // or hide it; its handlers are filled in further down.
                        Action globalSelectControlAction = new Action(this, "GlobalSelectControl", "GlobalSelectControl", "Select Control", group);

                        // Turning this on sets AddControl, then installs the control handlers;
                        // turning it off removes the control's transform set. The select-control
                        // action's visibility follows the value.
                        ParamBoolPhysics addControlParam = new ParamBoolPhysics(this, this, "addControl", "PhysicsRigNodeAddControl", "Add Control", physicsRigNode.AddControl, group);
                        addControlParam.OnValueChanged.AddListener((ParamBool param) =>
                        {
                            physicsRigNode.AddControl = param.Value;
                            if (param.Value)
                            {
                                AddPhysicsRigNodeControlHandlers(physicsRigNode, controllableSetGroup, addControlParam);
                            }
                            else
                            {
                                RemovePhysicsRigNodeControlInteractive(physicsRigNode);
                            }
                            globalSelectControlAction.Visible = param.Value;
                        });
                        // Undo capture for the add-control toggle: an instant rig snapshot plus,
                        // when a control object already has a transform set, a capture of that set
                        // with begin and end taken back to back; the list is marked simultaneous
                        // so these changes are undone together.
                        addControlParam.BeginFillManualPhysicsStateChangeList.AddListener((ParamBoolPhysics param, StateChangeList stateChangeList) =>
                        {
                            PhysicsRigNodesInstantStateChange physicsRigNodesInstantStateChange = new PhysicsRigNodesInstantStateChange(physicsRig);
                            stateChangeList.Add(physicsRigNodesInstantStateChange);
                            stateChangeList.isSimultaneous = true;

                            if (param.Value && physicsRigNode.ControlGameObject != null)
                            {
                                TransformControllablesSet transformControllablesSet = physicsRigNode.ControlGameObject.GetComponent<TransformControllablesSet>();
                                if (transformControllablesSet != null)
                                {
                                    TransformControllablesSetStateChange transformControllablesSetStateChange = new TransformControllablesSetStateChange(transformControllablesSet);
                                    transformControllablesSetStateChange.CaptureBeginState();
                                    transformControllablesSetStateChange.CaptureEndState();
                                    stateChangeList.Add(transformControllablesSetStateChange);
                                }
                            }
                        });
                        // Nodes that already have a control at init get their handlers now, since
                        // the param listener only fires on later changes.
                        if (physicsRigNode.AddControl)
                        {
                            AddPhysicsRigNodeControlHandlers(physicsRigNode, controllableSetGroup, addControlParam);
                        }

                        // Keeps the param in step when AddControl is changed on the node itself,
                        // for example by Add All or Remove All; setting the param runs its
                        // listener, which then installs or removes the handlers.
                        physicsRigNode.OnAddControlChanged.AddListener((PhysicsRigNode value) =>
                        {
                            addControlParam.Value = physicsRigNode.AddControl;
                        });
                        controllablesList.Add(addControlParam);

                        // Control-on mirrors the node's ControlOn both ways: the param writes the
                        // node, and the node's change event writes the param.
                        ParamBoolPhysics controlOnParam = new ParamBoolPhysics(this, this, "controlOn", "PhysicsRigNodeControlOn", "Control On", physicsRigNode.ControlOn, group, Controllable.LevelOption.ADVANCED);
                        controlOnParam.OnValueChanged.AddListener((ParamBool param) =>
                        {
                            physicsRigNode.ControlOn = param.Value;
                        });
                        controlOnParam.BeginFillManualPhysicsStateChangeList.AddListener(FillManualPhysicsStateChangeList);
                        physicsRigNode.OnControlOnChanged.AddListener((PhysicsRigNode value) =>
                        {
                            controlOnParam.Value = physicsRigNode.ControlOn;
                        });
                        controllablesList.Add(controlOnParam);

                        // Selecting the control goes through the control object's SelectRouter;
                        // with no control object or no router the action does nothing.
                        globalSelectControlAction.useCustomInteractiveUndo = true;
                        globalSelectControlAction.OnTriggeredNonInteractive.AddListener((Action action) =>
                        {
                            if (physicsRigNode.ControlGameObject != null)
                            {
                                SelectRouter selectRouter = physicsRigNode.ControlGameObject.GetComponent<SelectRouter>();
                                if (selectRouter != null)
                                {
                                    selectRouter.GlobalSelect();
                                }
                            }
                        });
                        globalSelectControlAction.OnTriggeredInteractive.AddListener((Action action) =>
                        {
                            if (physicsRigNode.ControlGameObject != null)
                            {
                                SelectRouter selectRouter = physicsRigNode.ControlGameObject.GetComponent<SelectRouter>();
                                if (selectRouter != null)
                                {
                                    selectRouter.GlobalSelectInteractive();
                                }
                            }
                        });
                        controllablesList.Add(globalSelectControlAction);


                        // With comply enabled each node is forced to comply on, range 3 and speed
                        // 20 before the params are made, so those values become the params'
                        // initial values.
                        if (enableComply)
                        {
                            physicsRigNode.complyEnabled = true;
                            ParamBoolPhysics complyEnabledParam = new ParamBoolPhysics(this, this, "complyEnabled", "PhysicsRigNodeComplyEnabled", "Comply Enabled", physicsRigNode.complyEnabled, group, Controllable.LevelOption.ADVANCED);
                            complyEnabledParam.OnValueChanged.AddListener((ParamBool param) =>
                            {
                                physicsRigNode.complyEnabled = param.Value;
                            });
                            complyEnabledParam.BeginFillManualPhysicsStateChangeList.AddListener(FillManualPhysicsStateChangeList);
                            controllablesList.Add(complyEnabledParam);

                            physicsRigNode.complyRange = 3f;
                            ParamFloatPhysics complyRangeParam = new ParamFloatPhysics(this, this, "complyRange", "PhysicsRigNodeComplyRange", "Comply Range", physicsRigNode.complyRange, 1, group, Controllable.LevelOption.ADVANCED);
                            complyRangeParam.Min = -10f;
                            complyRangeParam.Max = 10f;
                            complyRangeParam.OnValueChanged.AddListener((ParamFloat param) =>
                            {
                                physicsRigNode.complyRange = param.Value;
                            });
                            complyRangeParam.BeginFillManualPhysicsStateChangeList.AddListener(BeginFillManualPhysicsStateChangeList);
                            complyRangeParam.EndFillManualPhysicsStateChangeList.AddListener(EndFillManualPhysicsStateChangeList);
                            controllablesList.Add(complyRangeParam);

                            physicsRigNode.complySpeed = 20f;
                            ParamFloatPhysics complySpeedParam = new ParamFloatPhysics(this, this, "complySpeed", "PhysicsRigNodeComplySpeed", "Comply Speed", physicsRigNode.complySpeed, 1, group, Controllable.LevelOption.ADVANCED);
                            complySpeedParam.Min = 0f;
                            complySpeedParam.Max = 120f;
                            complySpeedParam.OnValueChanged.AddListener((ParamFloat param) =>
                            {
                                physicsRigNode.complySpeed = param.Value;
                            });
                            complySpeedParam.BeginFillManualPhysicsStateChangeList.AddListener(BeginFillManualPhysicsStateChangeList);
                            complySpeedParam.EndFillManualPhysicsStateChangeList.AddListener(EndFillManualPhysicsStateChangeList);
                            controllablesList.Add(complySpeedParam);
                        }

                        // Relative drive power per node, limited to 0 to 5; it is also recorded by
                        // node name so joint-group params can drive it.
                        ParamFloatPhysics jointRelativeDriveMultiplierParam = new ParamFloatPhysics(this, this, "relativeDriveMultiplier", "PhysicsRigNodeRelativeDriveMultiplier", "Relative Drive Power", physicsRigNode.RelativeDriveMultiplier, 2, group);
                        jointRelativeDriveMultiplierParam.Min = 0;
                        jointRelativeDriveMultiplierParam.Max = 5f;
                        jointRelativeDriveMultiplierParam.OnValueChanged.AddListener((ParamFloat param) =>
                        {
                            physicsRigNode.RelativeDriveMultiplier = param.Value;
                        });
                        jointRelativeDriveMultiplierParam.BeginFillManualPhysicsStateChangeList.AddListener(BeginFillManualPhysicsStateChangeList);
                        jointRelativeDriveMultiplierParam.EndFillManualPhysicsStateChangeList.AddListener(EndFillManualPhysicsStateChangeList);
                        controllablesList.Add(jointRelativeDriveMultiplierParam);
                        nodeRelativePowerParamsDict[physicsRigNode.NodeName] = jointRelativeDriveMultiplierParam;

                        ParamFloatPhysics jointGlobalDriveMultiplierParam = new ParamFloatPhysics(this, this, "globalDriveMultiplier", "PhysicsRigNodeGlobalDriveMultiplier", "Global Drive Multiplier", physicsRigNode.GlobalDriveMultiplier, 2, group, Controllable.LevelOption.ADVANCED);
                        // The upper bound scales with the node's value at init: a multiplier of
                        // 1.5 allows up to 6.
                        jointGlobalDriveMultiplierParam.Max = physicsRigNode.GlobalDriveMultiplier * 4f;
                        jointGlobalDriveMultiplierParam.OnValueChanged.AddListener((ParamFloat param) =>
                        {
                            physicsRigNode.GlobalDriveMultiplier = param.Value;
                        });
                        jointGlobalDriveMultiplierParam.BeginFillManualPhysicsStateChangeList.AddListener(BeginFillManualPhysicsStateChangeList);
                        jointGlobalDriveMultiplierParam.EndFillManualPhysicsStateChangeList.AddListener(EndFillManualPhysicsStateChangeList);
                        controllablesList.Add(jointGlobalDriveMultiplierParam);

                        // The YZ drive multiplier is only offered for nodes whose rotation drive
                        // mode is XYAndZ.
                        if (physicsRigNode.RotationDriveMode == RotationDriveMode.XYAndZ)
                        {
                            ParamFloatPhysics yzDriveMultiplierParam = new ParamFloatPhysics(this, this, "yzDriveMultiplier", "PhysicsRigNodeYZDriveMultiplier", "YZ Drive Multiplier", physicsRigNode.YZDriveMultiplier, 2, group, Controllable.LevelOption.ADVANCED);
                            yzDriveMultiplierParam.Max = 2f;
                            yzDriveMultiplierParam.OnValueChanged.AddListener((ParamFloat param) =>
                            {
                                physicsRigNode.YZDriveMultiplier = param.Value;
                            });
                            yzDriveMultiplierParam.BeginFillManualPhysicsStateChangeList.AddListener(BeginFillManualPhysicsStateChangeList);
                            yzDriveMultiplierParam.EndFillManualPhysicsStateChangeList.AddListener(EndFillManualPhysicsStateChangeList);
                            controllablesList.Add(yzDriveMultiplierParam);
                        }

                        // Reset for this group and its subgroups, handled by
                        // ResetTargetRotationParamsForSelfAndSubgroups using the action's group
                        // name.
                        ActionPhysics resetTargetsPerGroupAction = new ActionPhysics(this, this, "ResetTargetRotationsForSelfAndSubGroups", "ResetTargetRotationsForSelfAndSubGroups", "Reset Target Rotations For Self And Sub Groups", group, Controllable.LevelOption.ADVANCED);
                        resetTargetsPerGroupAction.OnTriggered.AddListener(ResetTargetRotationParamsForSelfAndSubgroups);
                        resetTargetsPerGroupAction.FillManualPhysicsStateChangeList.AddListener(FillManualPhysicsStateChangeList);
                        controllablesList.Add(resetTargetsPerGroupAction);

                        // The three target params start null and stay null for axes that cannot
                        // move; the OnSetBoneAngles listener below checks each one.
                        ParamFloatPhysics jointDriveTargetRotationPrimary = null;
                        // A primary target exists only when the axis has a range (min differs from
                        // max); it is clamped to that range. Finger nodes also go into their
                        // hand's list, left checked before right.
                        if (physicsRigNode.PrimaryAxisMaxAngle != physicsRigNode.PrimaryAxisMinAngle)
                        {
                            jointDriveTargetRotationPrimary = new ParamFloatPhysics(this, this, "targetRotationPrimary", "PhysicsRigNodeTargetRotationPrimary", "Target Rotation Primary", physicsRigNode.JointDriveTargetRotationPrimary, 1, group);
                            jointDriveTargetRotationPrimary.Min = physicsRigNode.PrimaryAxisMinAngle;
                            jointDriveTargetRotationPrimary.Max = physicsRigNode.PrimaryAxisMaxAngle;
                            jointDriveTargetRotationPrimary.Constrained = true;
                            jointDriveTargetRotationPrimary.OnValueChanged.AddListener((ParamFloat param) =>
                            {
                                physicsRigNode.JointDriveTargetRotationPrimary = param.Value;
                            });
                            jointDriveTargetRotationPrimary.BeginFillManualPhysicsStateChangeList.AddListener(BeginFillManualPhysicsStateChangeList);
                            jointDriveTargetRotationPrimary.EndFillManualPhysicsStateChangeList.AddListener(EndFillManualPhysicsStateChangeList);
                            controllablesList.Add(jointDriveTargetRotationPrimary);
                            targetRotationParams.Add(jointDriveTargetRotationPrimary);

                            if (leftHandFingersSet.Contains(physicsRigNode.NodeName))
                            {
                                leftHandFingerPrimaryRotationParams.Add(jointDriveTargetRotationPrimary);
                            }
                            else if (rightHandFingersSet.Contains(physicsRigNode.NodeName))
                            {
                                rightHandFingerPrimaryRotationParams.Add(jointDriveTargetRotationPrimary);
                            }
                        }

                        // Secondary and twist targets exist only for a nonzero limit and range
                        // symmetrically over plus or minus that limit; a limit of 30 gives -30 to
                        // 30.
                        ParamFloatPhysics jointDriveTargetRotationSecondary = null;
                        if (physicsRigNode.SecondaryAxisLimitAngle != 0f)
                        {
                            jointDriveTargetRotationSecondary = new ParamFloatPhysics(this, this, "targetRotationSecondary", "PhysicsRigNodeTargetRotationSecondary", "Target Rotation Secondary", physicsRigNode.JointDriveTargetRotationSecondary, 1, group);
                            jointDriveTargetRotationSecondary.Min = -physicsRigNode.SecondaryAxisLimitAngle;
                            jointDriveTargetRotationSecondary.Max = physicsRigNode.SecondaryAxisLimitAngle;
                            jointDriveTargetRotationSecondary.Constrained = true;
                            jointDriveTargetRotationSecondary.OnValueChanged.AddListener((ParamFloat param) =>
                            {
                                physicsRigNode.JointDriveTargetRotationSecondary = param.Value;
                            });
                            jointDriveTargetRotationSecondary.BeginFillManualPhysicsStateChangeList.AddListener(BeginFillManualPhysicsStateChangeList);
                            jointDriveTargetRotationSecondary.EndFillManualPhysicsStateChangeList.AddListener(EndFillManualPhysicsStateChangeList);
                            controllablesList.Add(jointDriveTargetRotationSecondary);
                            targetRotationParams.Add(jointDriveTargetRotationSecondary);
                        }

                        ParamFloatPhysics jointDriveTargetRotationTwist = null;
                        if (physicsRigNode.TwistAxisLimitAngle != 0f)
                        {
                            jointDriveTargetRotationTwist = new ParamFloatPhysics(this, this, "targetRotationTwist", "PhysicsRigNodeTargetRotationTwist", "Target Rotation Twist", physicsRigNode.JointDriveTargetRotationTwist, 1, group);
                            jointDriveTargetRotationTwist.Min = -physicsRigNode.TwistAxisLimitAngle;
                            jointDriveTargetRotationTwist.Max = physicsRigNode.TwistAxisLimitAngle;
                            jointDriveTargetRotationTwist.Constrained = true;
                            jointDriveTargetRotationTwist.OnValueChanged.AddListener((ParamFloat param) =>
                            {
                                physicsRigNode.JointDriveTargetRotationTwist = param.Value;
                            });
                            jointDriveTargetRotationTwist.BeginFillManualPhysicsStateChangeList.AddListener(BeginFillManualPhysicsStateChangeList);
                            jointDriveTargetRotationTwist.EndFillManualPhysicsStateChangeList.AddListener(EndFillManualPhysicsStateChangeList);
                            controllablesList.Add(jointDriveTargetRotationTwist);
                            targetRotationParams.Add(jointDriveTargetRotationTwist);
                        }

                        // When the node's bone angles are set from elsewhere (for example by
                        // applying a pose), the node's current targets are copied back into the
                        // params.
                        physicsRigNode.OnSetBoneAngles.AddListener((PhysicsRigNode node) =>
                        {
                            if (jointDriveTargetRotationPrimary != null)
                            {
                                jointDriveTargetRotationPrimary.Value = physicsRigNode.JointDriveTargetRotationPrimary;
                            }
                            if (jointDriveTargetRotationSecondary != null)
                            {
                                jointDriveTargetRotationSecondary.Value = physicsRigNode.JointDriveTargetRotationSecondary;
                            }
                            if (jointDriveTargetRotationTwist != null)
                            {
                                jointDriveTargetRotationTwist.Value = physicsRigNode.JointDriveTargetRotationTwist;
                            }
                        });

                        // Nodes whose connected object has a Bone also get read-only blend shape
                        // pose and current rotation params, and the bone joins the bones list used
                        // by Update.
                        Bone bone = physicsRigNode.ConnectedGameObject.GetComponent<Bone>();
                        if (bone != null)
                        {
                            bones.Add(bone);
                            Vector3 bonePoseRotation = bone.BonePoseBlendShapeRotationOffset;
                            Vector3 bonePoseRotationXYZ = Vector3.zero;

                            // Reorders the bone's angles into primary, secondary and twist by
                            // rotation order. For XYZ, (10, 20, 30) becomes primary 30, secondary
                            // 20, twist 10; an unlisted order leaves all three at zero.
                            switch (bone.rotationOrder)
                            {
                                case QuaternionUtilities.RotationOrder.XYZ:
                                    bonePoseRotationXYZ.x = bonePoseRotation.z;
                                    bonePoseRotationXYZ.y = bonePoseRotation.y;
                                    bonePoseRotationXYZ.z = bonePoseRotation.x;
                                    break;
                                case QuaternionUtilities.RotationOrder.YZX:
                                    bonePoseRotationXYZ.x = bonePoseRotation.y;
                                    bonePoseRotationXYZ.y = bonePoseRotation.z;
                                    bonePoseRotationXYZ.z = bonePoseRotation.x;
                                    break;
                                case QuaternionUtilities.RotationOrder.ZXY:
                                    bonePoseRotationXYZ.x = bonePoseRotation.z;
                                    bonePoseRotationXYZ.y = bonePoseRotation.x;
                                    bonePoseRotationXYZ.z = bonePoseRotation.y;
                                    break;
                                case QuaternionUtilities.RotationOrder.XZY:
                                    bonePoseRotationXYZ.x = bonePoseRotation.x;
                                    bonePoseRotationXYZ.y = bonePoseRotation.z;
                                    bonePoseRotationXYZ.z = bonePoseRotation.y;
                                    break;
                                case QuaternionUtilities.RotationOrder.YXZ:
                                    bonePoseRotationXYZ.x = bonePoseRotation.y;
                                    bonePoseRotationXYZ.y = bonePoseRotation.x;
                                    bonePoseRotationXYZ.z = bonePoseRotation.z;
                                    break;
                                case QuaternionUtilities.RotationOrder.ZYX:
                                    bonePoseRotationXYZ.x = bonePoseRotation.x;
                                    bonePoseRotationXYZ.y = bonePoseRotation.y;
                                    bonePoseRotationXYZ.z = bonePoseRotation.z;
                                    break;
                                default:
                                    break;
                            }

                            // we need to keep these updated otherwise they will be out of date and get overwritten with defaults!
                            ParamFloat currentBonePoseRotationPrimary = new ParamFloat(this, "currentBonePoseRotationPrimary", "BonePoseRotationPrimary", "Blend Shape Pose Rotation Primary", bonePoseRotationXYZ.x, 1, group);
                            currentBonePoseRotationPrimary.isStorable = false;
                            currentBonePoseRotationPrimary.isRestorable = false;
                            currentBonePoseRotationPrimary.Min = physicsRigNode.PrimaryAxisMinAngle;
                            currentBonePoseRotationPrimary.Max = physicsRigNode.PrimaryAxisMaxAngle;
                            currentBonePoseRotationPrimary.SetNeverInteractable();
                            currentBonePoseRotationPrimary.undoEnabled = false;
                            controllablesList.Add(currentBonePoseRotationPrimary);

                            ParamFloat currentBonePoseRotationSecondary = new ParamFloat(this, "currentBonePoseRotationSecondary", "BonePoseRotationSecondary", "Blend Shape Pose Rotation Secondary", bonePoseRotationXYZ.y, 1, group);
                            currentBonePoseRotationSecondary.isStorable = false;
                            currentBonePoseRotationSecondary.isRestorable = false;
                            currentBonePoseRotationSecondary.Min = -physicsRigNode.SecondaryAxisLimitAngle;
                            currentBonePoseRotationSecondary.Max = physicsRigNode.SecondaryAxisLimitAngle;
                            currentBonePoseRotationSecondary.SetNeverInteractable();
                            currentBonePoseRotationSecondary.undoEnabled = false;
                            controllablesList.Add(currentBonePoseRotationSecondary);

                            ParamFloat currentBonePoseRotationTwist = new ParamFloat(this, "currentBonePoseRotationTwist", "BonePoseRotationTwist", "Blend Shape Pose Rotation Twist", bonePoseRotationXYZ.z, 1, group);
                            currentBonePoseRotationTwist.isStorable = false;
                            currentBonePoseRotationTwist.isRestorable = false;
                            currentBonePoseRotationTwist.Min = -physicsRigNode.TwistAxisLimitAngle;
                            currentBonePoseRotationTwist.Max = physicsRigNode.TwistAxisLimitAngle;
                            currentBonePoseRotationTwist.SetNeverInteractable();
                            currentBonePoseRotationTwist.undoEnabled = false;
                            controllablesList.Add(currentBonePoseRotationTwist);

                            // Recomputes the same reordering each time the bone's blend shape pose
                            // changes and writes the three display params.
                            bone.OnBonePoseBlendShapeChanged.AddListener((Bone bonePose) =>
                            {
                                Vector3 bonePoseRotation = bone.BonePoseBlendShapeRotationOffset;
                                Vector3 bonePoseRotationXYZ = Vector3.zero;
                                switch (bone.rotationOrder)
                                {
                                    case QuaternionUtilities.RotationOrder.XYZ:
                                        bonePoseRotationXYZ.x = bonePoseRotation.z;
                                        bonePoseRotationXYZ.y = bonePoseRotation.y;
                                        bonePoseRotationXYZ.z = bonePoseRotation.x;
                                        break;
                                    case QuaternionUtilities.RotationOrder.YZX:
                                        bonePoseRotationXYZ.x = bonePoseRotation.y;
                                        bonePoseRotationXYZ.y = bonePoseRotation.z;
                                        bonePoseRotationXYZ.z = bonePoseRotation.x;
                                        break;
                                    case QuaternionUtilities.RotationOrder.ZXY:
                                        bonePoseRotationXYZ.x = bonePoseRotation.z;
                                        bonePoseRotationXYZ.y = bonePoseRotation.x;
                                        bonePoseRotationXYZ.z = bonePoseRotation.y;
                                        break;
                                    case QuaternionUtilities.RotationOrder.XZY:
                                        bonePoseRotationXYZ.x = bonePoseRotation.x;
                                        bonePoseRotationXYZ.y = bonePoseRotation.z;
                                        bonePoseRotationXYZ.z = bonePoseRotation.y;
                                        break;
                                    case QuaternionUtilities.RotationOrder.YXZ:
                                        bonePoseRotationXYZ.x = bonePoseRotation.y;
                                        bonePoseRotationXYZ.y = bonePoseRotation.x;
                                        bonePoseRotationXYZ.z = bonePoseRotation.z;
                                        break;
                                    case QuaternionUtilities.RotationOrder.ZYX:
                                        bonePoseRotationXYZ.x = bonePoseRotation.x;
                                        bonePoseRotationXYZ.y = bonePoseRotation.y;
                                        bonePoseRotationXYZ.z = bonePoseRotation.z;
                                        break;
                                    default:
                                        break;
                                }
                                currentBonePoseRotationPrimary.Value = bonePoseRotationXYZ.x;
                                currentBonePoseRotationSecondary.Value = bonePoseRotationXYZ.y;
                                currentBonePoseRotationTwist.Value = bonePoseRotationXYZ.z;
                            });

                            // Current bone angles are reordered the same way for the initial
                            // values; Update refreshes them every frame afterwards.
                            Vector3 rotation = bone.CurrentAnglesDegrees;
                            Vector3 rotationXYZ = Vector3.zero;
                            switch (bone.rotationOrder)
                            {
                                case QuaternionUtilities.RotationOrder.XYZ:
                                    rotationXYZ.x = rotation.z;
                                    rotationXYZ.y = rotation.y;
                                    rotationXYZ.z = rotation.x;
                                    break;
                                case QuaternionUtilities.RotationOrder.YZX:
                                    rotationXYZ.x = rotation.y;
                                    rotationXYZ.y = rotation.z;
                                    rotationXYZ.z = rotation.x;
                                    break;
                                case QuaternionUtilities.RotationOrder.ZXY:
                                    rotationXYZ.x = rotation.z;
                                    rotationXYZ.y = rotation.x;
                                    rotationXYZ.z = rotation.y;
                                    break;
                                case QuaternionUtilities.RotationOrder.XZY:
                                    rotationXYZ.x = rotation.x;
                                    rotationXYZ.y = rotation.z;
                                    rotationXYZ.z = rotation.y;
                                    break;
                                case QuaternionUtilities.RotationOrder.YXZ:
                                    rotationXYZ.x = rotation.y;
                                    rotationXYZ.y = rotation.x;
                                    rotationXYZ.z = rotation.z;
                                    break;
                                case QuaternionUtilities.RotationOrder.ZYX:
                                    rotationXYZ.x = rotation.x;
                                    rotationXYZ.y = rotation.y;
                                    rotationXYZ.z = rotation.z;
                                    break;
                                default:
                                    break;
                            }

                            // we need to keep these updated otherwise they will be out of date and get overwritten with defaults!
                            ParamFloat currentPoseRotationPrimary = new ParamFloat(this, "currentRotationPrimary", "BoneCurrentRotationPrimary", "Current Rotation Primary", rotationXYZ.x, 1, group);
                            currentPoseRotationPrimary.isStorable = false;
                            currentPoseRotationPrimary.isRestorable = false;
                            currentPoseRotationPrimary.Min = physicsRigNode.PrimaryAxisMinAngle;
                            currentPoseRotationPrimary.Max = physicsRigNode.PrimaryAxisMaxAngle;
                            currentPoseRotationPrimary.SetNeverInteractable();
                            currentPoseRotationPrimary.undoEnabled = false;
                            controllablesList.Add(currentPoseRotationPrimary);
                            boneRotationParams.Add(currentPoseRotationPrimary);

                            ParamFloat currentPoseRotationSecondary = new ParamFloat(this, "currentRotationSecondary", "BoneCurrentRotationSecondary", "Current Rotation Secondary", rotationXYZ.y, 1, group);
                            currentPoseRotationSecondary.isStorable = false;
                            currentPoseRotationSecondary.isRestorable = false;
                            currentPoseRotationSecondary.Min = -physicsRigNode.SecondaryAxisLimitAngle;
                            currentPoseRotationSecondary.Max = physicsRigNode.SecondaryAxisLimitAngle;
                            currentPoseRotationSecondary.SetNeverInteractable();
                            currentPoseRotationSecondary.undoEnabled = false;
                            controllablesList.Add(currentPoseRotationSecondary);
                            boneRotationParams.Add(currentPoseRotationSecondary);

                            ParamFloat currentPoseRotationTwist = new ParamFloat(this, "currentRotationTwist", "BoneCurrentRotationTwist", "Current Rotation Twist", rotationXYZ.z, 1, group);
                            currentPoseRotationTwist.isStorable = false;
                            currentPoseRotationTwist.isRestorable = false;
                            currentPoseRotationTwist.Min = -physicsRigNode.TwistAxisLimitAngle;
                            currentPoseRotationTwist.Max = physicsRigNode.TwistAxisLimitAngle;
                            currentPoseRotationTwist.SetNeverInteractable();
                            currentPoseRotationTwist.undoEnabled = false;
                            controllablesList.Add(currentPoseRotationTwist);
                            boneRotationParams.Add(currentPoseRotationTwist);
                        }

                        // Linear limit, spring and damper params appear only for nodes with a
                        // nonzero linear limit; the spring is bounded 50 to 1000 and the limit and
                        // damper ratio 0 to 0.1.
                        if (physicsRigNode.LinearLimit != 0f)
                        {
                            ParamFloatPhysics linearLimitParam = new ParamFloatPhysics(this, this, "linearLimit", "PhysicsRigNodeLinearLimit", "Linear Limit", physicsRigNode.LinearLimit, 3, group, Controllable.LevelOption.ADVANCED);
                            linearLimitParam.Min = 0f;
                            linearLimitParam.Max = 0.1f;
                            linearLimitParam.OnValueChanged.AddListener((ParamFloat param) =>
                            {
                                physicsRigNode.LinearLimit = param.Value;
                            });
                            linearLimitParam.BeginFillManualPhysicsStateChangeList.AddListener(BeginFillManualPhysicsStateChangeList);
                            linearLimitParam.EndFillManualPhysicsStateChangeList.AddListener(EndFillManualPhysicsStateChangeList);
                            controllablesList.Add(linearLimitParam);

                            ParamFloatPhysics linearSpringParam = new ParamFloatPhysics(this, this, "linearSpring", "PhysicsRigNodeLinearSpring", "Linear Spring", physicsRigNode.LinearDriveSpring, 1, group, Controllable.LevelOption.ADVANCED);
                            linearSpringParam.Min = 50f;
                            linearSpringParam.Max = 1000f;
                            linearSpringParam.OnValueChanged.AddListener((ParamFloat param) =>
                            {
                                physicsRigNode.LinearDriveSpring = param.Value;
                            });
                            linearSpringParam.BeginFillManualPhysicsStateChangeList.AddListener(BeginFillManualPhysicsStateChangeList);
                            linearSpringParam.EndFillManualPhysicsStateChangeList.AddListener(EndFillManualPhysicsStateChangeList);
                            controllablesList.Add(linearSpringParam);

                            ParamFloatPhysics linearDamperRatioParam = new ParamFloatPhysics(this, this, "linearDamperRatio", "PhysicsRigNodeLinearDamperRatio", "Linear Damper Ratio", physicsRigNode.LinearDriveDamperRatio, 3, group, Controllable.LevelOption.ADVANCED);
                            linearDamperRatioParam.Min = 0f;
                            linearDamperRatioParam.Max = 0.1f;
                            linearDamperRatioParam.OnValueChanged.AddListener((ParamFloat param) =>
                            {
                                physicsRigNode.LinearDriveDamperRatio = param.Value;
                            });
                            linearDamperRatioParam.BeginFillManualPhysicsStateChangeList.AddListener(BeginFillManualPhysicsStateChangeList);
                            linearDamperRatioParam.EndFillManualPhysicsStateChangeList.AddListener(EndFillManualPhysicsStateChangeList);
                            controllablesList.Add(linearDamperRatioParam);
                        }
                    }
                }

                // Links each valid joint-group param to the relative drive params of its listed
                // nodes, using the same validity test as the creation loop so the param at index i
                // is never a null placeholder.
                if (jointGroupRelativeDrivePowers != null)
                {
                    // Setup the group relative power params to update the node power param values.
                    for (int i = 0; i < jointGroupRelativeDrivePowers.Length; ++i)
                    {
                        var jointGroupRelativeDrivePower = jointGroupRelativeDrivePowers[i];
                        if (!string.IsNullOrEmpty(jointGroupRelativeDrivePower.groupName) && jointGroupRelativeDrivePower.nodeNames != null && jointGroupRelativeDrivePower.nodeNames.Length > 0)
                        {
                            ParamFloatPhysics param = groupRelativePowerParams[i];
                            
                            // Nodes that had no connected object got no relative param and are
                            // therefore absent from the dictionary.
                            List<ParamFloatPhysics> nodeRelativePowerParams = new List<ParamFloatPhysics>();

                            foreach (string nodeName in jointGroupRelativeDrivePower.nodeNames)
                            {
                                ParamFloatPhysics nodeParam;
                                if (nodeRelativePowerParamsDict.TryGetValue(nodeName, out nodeParam))
                                {
                                    if (nodeParam != null)
                                        nodeRelativePowerParams.Add(nodeParam);
                                }
                                else
                                {
                                    // An unknown node name is logged and skipped; the group still
                                    // drives the nodes it did find.
                                    Debug.LogError("PhysicsRigEditor: Unable to find node name " + nodeName + " for joint group relative drive power " + jointGroupRelativeDrivePower.groupName);
                                }
                            }

                            // Setting the group param copies its value into each linked node
                            // param, whose own listener then updates the node's
                            // RelativeDriveMultiplier.
                            param.OnValueChanged.AddListener((ParamFloat param) =>
                            {
                                foreach (ParamFloatPhysics nodeParam in nodeRelativePowerParams)
                                {
                                    nodeParam.Value = param.Value;
                                }
                            });
                        }

                    }
                }

                // setup hand fingers
                if (!string.IsNullOrEmpty(leftHandNodeName))
                {
                    // Hand grasp controls are built only when the hand node name is set and
                    // resolves to a node in the rig.
                    PhysicsRigNode leftHandNode = (PhysicsRigNode)physicsRig.GetNodeByName(leftHandNodeName);
                    if (leftHandNode != null)
                    {
                        // The adjuster itself holds no angle; Update reads its value every frame
                        // and turns it into a rate of change for the finger primary targets.
                        leftHandFingerGraspAdjusterParam = new ParamFloatAdjuster(this, "fingerGraspAdjust", "LeftHandFingerGraspAdjust", "Finger Grasp Adjust", 2, "Joints/" + leftHandNodeName);

                        // On grab, the left finger targets' values are captured first. With global
                        // undo the capture is parked in the map and a global change is begun;
                        // otherwise a two-entry list (finger params, then rig node move) is parked
                        // instead.
                        leftHandFingerGraspAdjusterParam.OnBeginInteractiveValueChange.AddListener((ParamFloatAdjuster param) =>
                        {
                            PhysicsRigMultipleParamFloatStateChange physicsRigMultipleParamFloatStateChange = new PhysicsRigMultipleParamFloatStateChange(leftHandFingerPrimaryRotationParams);
                            physicsRigMultipleParamFloatStateChange.CaptureBeginState();

                            if (useGlobalPhysicsUndo && GlobalPhysicsUndoManager.Enabled)
                            {
                                GlobalPhysicsUndoManager.BeginChange(this);
                                controllableToStateChangeMap[leftHandFingerGraspAdjusterParam] = physicsRigMultipleParamFloatStateChange;
                            }
                            else
                            {
                                StateChangeList stateChangeList = new StateChangeList();

                                stateChangeList.Add(physicsRigMultipleParamFloatStateChange);

                                PhysicsRigMoveNodesStateChange physicsRigMoveNodesStateChange = new PhysicsRigMoveNodesStateChange(physicsRig);
                                physicsRigMoveNodesStateChange.CaptureBeginState();
                                stateChangeList.Add(physicsRigMoveNodesStateChange);

                                controllableToStateChangeMap[leftHandFingerGraspAdjusterParam] = stateChangeList;
                            }
                        });
                        // On release, completes whichever capture the begin stored, then hands it
                        // to the global manager or registers the list with UndoManager, and clears
                        // the map entry. It assumes the begin ran and took the same path.
                        leftHandFingerGraspAdjusterParam.OnEndInteractiveValueChange.AddListener((ParamFloatAdjuster param) =>
                        {
                            if (useGlobalPhysicsUndo && GlobalPhysicsUndoManager.Enabled)
                            {
                                PhysicsRigMultipleParamFloatStateChange physicsRigMultipleParamFloatStateChange = (PhysicsRigMultipleParamFloatStateChange)controllableToStateChangeMap[leftHandFingerGraspAdjusterParam];
                                physicsRigMultipleParamFloatStateChange.CaptureEndState();
                                GlobalPhysicsUndoManager.EndChange(this, physicsRigMultipleParamFloatStateChange, false);
                                controllableToStateChangeMap.Remove(leftHandFingerGraspAdjusterParam);
                            }
                            else
                            {
                                StateChangeList stateChangeList = (StateChangeList)controllableToStateChangeMap[leftHandFingerGraspAdjusterParam];

                                ((PhysicsRigMultipleParamFloatStateChange)stateChangeList[0]).CaptureEndState();
                                ((PhysicsRigMoveNodesStateChange)stateChangeList[1]).CaptureEndState();

                                UndoManager.RegisterStateChange(stateChangeList);

                                controllableToStateChangeMap.Remove(leftHandFingerGraspAdjusterParam);

                            }
                        });

                        controllablesList.Add(leftHandFingerGraspAdjusterParam);
                        // Resetting the grasp returns each left finger primary target to its
                        // default.
                        ActionPhysics leftHandFingerGraspResetAction = new ActionPhysics(this, this, "ResetFingerGrasp", "ResetFingerGrasp", "Reset Finger Grasp", "Joints/" + leftHandNodeName);
                        leftHandFingerGraspResetAction.OnTriggered.AddListener((Action action) =>
                        {
                            foreach (ParamFloat param in leftHandFingerPrimaryRotationParams)
                            {
                                param.SetValueToDefault();
                            }
                        });
                        leftHandFingerGraspResetAction.FillManualPhysicsStateChangeList.AddListener(FillManualPhysicsStateChangeList);
                        controllablesList.Add(leftHandFingerGraspResetAction);
                    }
                }

                // Right-hand setup mirrors the left: same param ids and steps, using the
                // right-hand finger list and node name.
                if (!string.IsNullOrEmpty(rightHandNodeName))
                {
                    PhysicsRigNode rightHandNode = (PhysicsRigNode)physicsRig.GetNodeByName(rightHandNodeName);
                    if (rightHandNode != null)
                    {
                        rightHandFingerGraspAdjusterParam = new ParamFloatAdjuster(this, "fingerGraspAdjust", "RightHandFingerGraspAdjust", "Finger Grasp Adjust", 2, "Joints/" + rightHandNodeName);

                        // Same begin logic as the left hand, capturing the right finger targets.
                        rightHandFingerGraspAdjusterParam.OnBeginInteractiveValueChange.AddListener((ParamFloatAdjuster param) =>
                        {
                            PhysicsRigMultipleParamFloatStateChange physicsRigMultipleParamFloatStateChange = new PhysicsRigMultipleParamFloatStateChange(rightHandFingerPrimaryRotationParams);
                            physicsRigMultipleParamFloatStateChange.CaptureBeginState();

                            if (useGlobalPhysicsUndo && GlobalPhysicsUndoManager.Enabled)
                            {
                                GlobalPhysicsUndoManager.BeginChange(this);
                                controllableToStateChangeMap[rightHandFingerGraspAdjusterParam] = physicsRigMultipleParamFloatStateChange;
                            }
                            else
                            {
                                StateChangeList stateChangeList = new StateChangeList();

                                stateChangeList.Add(physicsRigMultipleParamFloatStateChange);

                                PhysicsRigMoveNodesStateChange physicsRigMoveNodesStateChange = new PhysicsRigMoveNodesStateChange(physicsRig);
                                physicsRigMoveNodesStateChange.CaptureBeginState();
                                stateChangeList.Add(physicsRigMoveNodesStateChange);

                                controllableToStateChangeMap[rightHandFingerGraspAdjusterParam] = stateChangeList;
                            }
                        });
                        rightHandFingerGraspAdjusterParam.OnEndInteractiveValueChange.AddListener((ParamFloatAdjuster param) =>
                        {
                            if (useGlobalPhysicsUndo && GlobalPhysicsUndoManager.Enabled)
                            {
                                PhysicsRigMultipleParamFloatStateChange physicsRigMultipleParamFloatStateChange = (PhysicsRigMultipleParamFloatStateChange)controllableToStateChangeMap[rightHandFingerGraspAdjusterParam];
                                physicsRigMultipleParamFloatStateChange.CaptureEndState();
                                GlobalPhysicsUndoManager.EndChange(this, physicsRigMultipleParamFloatStateChange, false);
                                controllableToStateChangeMap.Remove(rightHandFingerGraspAdjusterParam);
                            }
                            else
                            {
                                StateChangeList stateChangeList = (StateChangeList)controllableToStateChangeMap[rightHandFingerGraspAdjusterParam];

                                ((PhysicsRigMultipleParamFloatStateChange)stateChangeList[0]).CaptureEndState();
                                ((PhysicsRigMoveNodesStateChange)stateChangeList[1]).CaptureEndState();

                                UndoManager.RegisterStateChange(stateChangeList);

                                controllableToStateChangeMap.Remove(rightHandFingerGraspAdjusterParam);
                            }
                        });

                        controllablesList.Add(rightHandFingerGraspAdjusterParam);
                        ActionPhysics rightHandFingerGraspResetAction = new ActionPhysics(this, this, "ResetFingerGrasp", "ResetFingerGrasp", "Reset Finger Grasp", "Joints/" + rightHandNodeName);
                        rightHandFingerGraspResetAction.OnTriggered.AddListener((Action action) =>
                        {
                            foreach (ParamFloat param in rightHandFingerPrimaryRotationParams)
                            {
                                param.SetValueToDefault();
                            }
                        });
                        rightHandFingerGraspResetAction.FillManualPhysicsStateChangeList.AddListener(FillManualPhysicsStateChangeList);
                        controllablesList.Add(rightHandFingerGraspResetAction);
                    }
                }
            }

            // Returns the same list instance held in controllablesList, which the next init clears
            // and refills.
            return controllablesList;
        }

        #endregion Protected Methods

        #region MonoBehaviour Methods

        /// <summary>
        /// Editor Reset gives a freshly added component the id "PhysicsRig" unless an id is already
        /// set.
        /// </summary>
        protected virtual void Reset()
        {
            if (string.IsNullOrEmpty(_id)) _id = "PhysicsRig";
        }

        /// <summary>
        /// The awakeCalled guard keeps a repeated Awake from running base setup or registering with
        /// the global manager twice.
        /// </summary>
        public override void Awake()
        {
            if (!awakeCalled)
            {
                base.Awake();

                if (useGlobalPhysicsUndo) GlobalPhysicsUndoManager.RegisterObject(this);
            }
        }

        /// <summary>
        /// Unregisters only if the flag is on, matching the registration made in Awake or the
        /// setter.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();

            if (useGlobalPhysicsUndo) GlobalPhysicsUndoManager.UnregisterObject(this);
        }

        /// <summary>
        /// Every frame: applies each hand's grasp adjuster to its finger targets, then copies every
        /// bone's current angles into its three display params.
        /// </summary>
        protected virtual void Update()
        {
            // Runs across boneRotationParams, three slots per bone.
            int index = 0;

            if (leftHandFingerGraspAdjusterParam != null)
            {
                // A zero adjuster value leaves the fingers alone.
                if (leftHandFingerGraspAdjusterParam.Value != 0)
                {
                    foreach (ParamFloat handFingerPrimaryRotationParam in leftHandFingerPrimaryRotationParams)
                    {
                        // The rate is signed and squared: a value of 0.5 gives 0.25 × 500 = 125
                        // degrees per second, about 2.1 per frame at 60 fps; -0.5 gives the same
                        // rate the other way. Unscaled time keeps it moving when the time scale is
                        // zero.
                        float delta = Mathf.Sign(leftHandFingerGraspAdjusterParam.Value) * Mathf.Pow(leftHandFingerGraspAdjusterParam.Value, 2f) * Time.unscaledDeltaTime * 500f;
                        // Negative polarity flips the direction, for a hand whose fingers close
                        // toward lower angles.
                        if (!leftHandFingersPositivePolarity)
                        {
                            delta = -delta;
                        }
                        handFingerPrimaryRotationParam.Value = handFingerPrimaryRotationParam.Value + delta;
                    }
                }
            }

            if (rightHandFingerGraspAdjusterParam != null)
            {
                if (rightHandFingerGraspAdjusterParam.Value != 0)
                {
                    foreach (ParamFloat handFingerPrimaryRotationParam in rightHandFingerPrimaryRotationParams)
                    {
                        float delta = Mathf.Sign(rightHandFingerGraspAdjusterParam.Value) * Mathf.Pow(rightHandFingerGraspAdjusterParam.Value, 2f) * Time.unscaledDeltaTime * 500f;
                        if (!rightHandFingersPositivePolarity)
                        {
                            delta = -delta;
                        }
                        handFingerPrimaryRotationParam.Value = handFingerPrimaryRotationParam.Value + delta;
                    }
                }
            }

            // Reads each bone's current angles and writes them into its three display params in
            // the same per-order mapping used at init; an unlisted order leaves the params
            // unchanged.
            foreach (Bone bone in bones)
            {
                Vector3 rotation = bone.CurrentAnglesDegrees;

                ParamFloat primaryRotationBoneParam = boneRotationParams[index];
                ++index;
                ParamFloat secondaryRotationBoneParam = boneRotationParams[index];
                ++index;
                ParamFloat twistRotationBoneParam = boneRotationParams[index];
                ++index;

                // For ZYX the mapping is direct: primary takes x, secondary y and twist z.
                switch (bone.rotationOrder)
                {
                    case QuaternionUtilities.RotationOrder.XYZ:
                        primaryRotationBoneParam.Value = rotation.z;
                        secondaryRotationBoneParam.Value = rotation.y;
                        twistRotationBoneParam.Value = rotation.x;
                        break;
                    case QuaternionUtilities.RotationOrder.YZX:
                        primaryRotationBoneParam.Value = rotation.y;
                        secondaryRotationBoneParam.Value = rotation.z;
                        twistRotationBoneParam.Value = rotation.x;
                        break;
                    case QuaternionUtilities.RotationOrder.ZXY:
                        primaryRotationBoneParam.Value = rotation.z;
                        secondaryRotationBoneParam.Value = rotation.x;
                        twistRotationBoneParam.Value = rotation.y;
                        break;
                    case QuaternionUtilities.RotationOrder.XZY:
                        primaryRotationBoneParam.Value = rotation.x;
                        secondaryRotationBoneParam.Value = rotation.z;
                        twistRotationBoneParam.Value = rotation.y;
                        break;
                    case QuaternionUtilities.RotationOrder.YXZ:
                        primaryRotationBoneParam.Value = rotation.y;
                        secondaryRotationBoneParam.Value = rotation.x;
                        twistRotationBoneParam.Value = rotation.z;
                        break;
                    case QuaternionUtilities.RotationOrder.ZYX:
                        primaryRotationBoneParam.Value = rotation.x;
                        secondaryRotationBoneParam.Value = rotation.y;
                        twistRotationBoneParam.Value = rotation.z;
                        break;
                    default:
                        break;
                }
            }
        }

        #endregion MonoBehaviour Methods
    }
}

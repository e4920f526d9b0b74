using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UltimateControl;
using UltimateCore;
using UltimatePhysicsRig;
using UltimateSkin;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

/// <summary>
/// The physics rig (001) over a small bone chain, and the interaction system as the start joins it.
/// </summary>
public class Part001Tests
{
    /// <summary>
    /// Figure (PhysicsRig) / Armature (RootBone) / Hips / Spine / Head, each a Bone with a node matched by
    /// name (as after deserialization), colliders on, and a control prefab on layer 3; one frame syncs it.
    /// </summary>
    static PhysicsRig BuildRig()
    {
        GameObject prefabs = new GameObject("Prefabs");
        prefabs.SetActive(false);
        GameObject controlPrefab = new GameObject("ControlPrefab") { layer = 3 };
        controlPrefab.transform.SetParent(prefabs.transform);
        controlPrefab.AddComponent<SphereCollider>().radius = 0.05f;

        PhysicsRig rig = new GameObject("Figure").AddComponent<PhysicsRig>();
        Transform parent = new GameObject("Armature").transform;
        parent.SetParent(rig.transform);
        parent.gameObject.AddComponent<RootBone>();
        var nodes = new List<PhysicsRigNode>();
        foreach (string name in new[] { "Hips", "Spine", "Head" })
        {
            Transform t = new GameObject(name).transform;
            t.SetParent(parent);
            t.localPosition = name == "Hips" ? Vector3.up : new Vector3(0f, 0.3f, 0f);
            t.gameObject.AddComponent<Bone>();
            parent = t;
        }
        Transform controls = new GameObject("Controls").transform;
        controls.SetParent(rig.transform);
        rig.ControlContainer = controls;
        rig.ControlPrefab = controlPrefab.transform;
        foreach (string name in new[] { "Hips", "Spine", "Head" })
        {
            var node = new PhysicsRigNode(rig) { AddCollider = true, ColliderIgnoreSearchUpDepth = name == "Spine" ? 1 : 0 };
            node.NodeName = name;
            nodes.Add(node);
        }
        rig.physicsRigNodes = nodes;
        rig.OnAfterDeserialize();
        EngineLoop.Step();
        // SyncJoint configures a joint only in the editor, so a scene holds each joint already
        // connected to its parent's body: that is set here.
        foreach (PhysicsRigNode node in nodes)
        {
            if (node.ConnectedJoint != null)
            {
                node.ConnectedJoint.connectedBody = node.ConnectedGameObject.transform.parent.GetComponent<Rigidbody>();
                node.ConnectedBone.InvalidateJointInit();
            }
        }
        return rig;
    }

    static PhysicsRigNode Node(PhysicsRig rig, string name) => (PhysicsRigNode)rig.GetNodeByName(name);

    [Fact]
    public void RigNodesGetBodyJointColliderAndControl()
    {
        EngineLoop.Reset();
        PhysicsRig rig = BuildRig();
        PhysicsRigNode hips = Node(rig, "Hips"), spine = Node(rig, "Spine");
        var changed = new List<PhysicsRigNode>();
        rig.onControlChange.AddListener(changed.Add);
        rig.SetNodeAddControl("Spine", true);
        EngineLoop.Step();

        Rigidbody hipsBody = hips.ConnectedGameObject.GetComponent<Rigidbody>();
        Assert.False(hipsBody.isKinematic);
        Assert.Null(hips.ConnectedJoint);
        Assert.Same(spine.ConnectedJoint, spine.ConnectedGameObject.GetComponent<ConfigurableJoint>());
        CapsuleCollider spineCollider = spine.ConnectedGameObject.GetComponent<CapsuleCollider>();
        Assert.NotNull(spineCollider);
        Assert.Equal("SpineControl", spine.ControlGameObject.name);
        Assert.True(spine.ControlGameObject.GetComponent<Rigidbody>().isKinematic);
        Assert.Same(spine.ConnectedGameObject.GetComponent<Rigidbody>(), spine.ControlGameObject.GetComponent<ConfigurableJoint>().connectedBody);
        Assert.Equal(new[] { spine }, changed);
        // Spine ignores its parent's collider (search up 1) but not its child's (search down 0).
        Assert.True(Physics.GetIgnoreCollision(spineCollider, hips.ConnectedGameObject.GetComponent<CapsuleCollider>()));
        Assert.False(Physics.GetIgnoreCollision(spineCollider, Node(rig, "Head").ConnectedGameObject.GetComponent<CapsuleCollider>()));
    }

    [Fact]
    public void ConvertToPoseSetsJointTargetsFromCurrentAnglesAndRemovesPins()
    {
        EngineLoop.Reset();
        Program.BuildScene();
        PhysicsRig rig = BuildRig();
        rig.pidCylces = 2;
        PhysicsRigNode spine = Node(rig, "Spine");
        spine.ConnectedBone.CurrentAnglesDegrees = new Vector3(10f, 20f, 30f);
        Rigidbody spineBody = spine.ConnectedGameObject.GetComponent<Rigidbody>();
        InteractionSystem.singleton.CreatePinNonInteractive(spineBody, spineBody.position, Vector3.zero, "Pin");
        bool converted = false;
        rig.onConvertedToBonePose.AddListener(r => converted = true);

        rig.ConvertControlsAndPinsToBonePose();

        // The bone's order is ZXY: secondary = x, primary = y, twist = z; the joint gets (y, x, z).
        Assert.Equal(20f, spine.JointDriveTargetRotationPrimary);
        Assert.Equal(QuaternionUtilities.EulerToQuaternion(new Vector3(20f, 10f, 30f), QuaternionUtilities.RotationOrder.XYZ), spine.ConnectedJoint.targetRotation);
        Assert.False(InteractionSystem.IsGameObjectPinned(spine.ConnectedGameObject));
        Assert.False(rig.CheckReadToConvertToBonePose());
        EngineLoop.Run(10);
        Assert.True(converted);
        Assert.True(rig.CheckReadToConvertToBonePose());
    }

    [Fact]
    public void ConvertToPoseRemovesTheTempRootControlWhenTheRootIsNotTheFirstNode()
    {
        EngineLoop.Reset();
        Program.BuildScene();
        PhysicsRig rig = BuildRig();
        rig.pidCylces = 2;
        PhysicsRigNode hips = Node(rig, "Hips");
        rig.nodes.Remove(hips);
        rig.nodes.AddLast(hips);

        rig.ConvertControlsAndPinsToBonePose();
        Assert.True(hips.AddControl);
        EngineLoop.Run(10);
        Assert.True(rig.CheckReadToConvertToBonePose());
        Assert.False(hips.AddControl);
    }

    [Fact]
    public void MouseGrabThroughCameraRayPinsTheBodyUnderThePointer()
    {
        EngineLoop.Reset();
        Program.BuildScene();
        PhysicsRig rig = BuildRig();
        InteractionSystem interaction = InteractionSystem.singleton;
        var events = new List<string>();
        interaction.OnCurrentHoverNameChanged.AddListener(i => events.Add("hover " + i.CurrentHoverName));
        interaction.onGameObjectSelect.AddListener(g => events.Add("select " + g.name));
        interaction.onControlGrabbed.AddListener(g => events.Add("grab " + g.name));
        interaction.onPinCreated.AddListener(p => events.Add("pin " + p.pinnedRigidbody.name));

        // The camera stands at (0, 1, -3) looking along +z: the screen's centre looks at the hips.
        interaction.mousePositionActionReference.action.SetValue(new Vector2(Screen.width / 2f, Screen.height / 2f));
        interaction.mouseButton0ActionReference.action.Raise(InputActionPhase.Performed);
        EngineLoop.Step();
        interaction.mouseButton0TapActionReference.action.Raise(InputActionPhase.Performed);
        interaction.mouseButton0HoldActionReference.action.Raise(InputActionPhase.Performed);
        EngineLoop.Step();

        Assert.Equal(new[] { "hover Hips", "select Hips", "pin Hips", "grab Pin:Hips" }, events);
        Assert.True(interaction.HasPin(Node(rig, "Hips").ConnectedGameObject));
        Assert.True(Node(rig, "Hips").IsPinned);
    }

    [Fact]
    public void ScaleWithCameraDistanceFollowsTheTrackedCameraElseTheMainOne()
    {
        EngineLoop.Reset();
        GameObject main = new GameObject("Main") { tag = "MainCamera" };
        main.AddComponent<Camera>().transform.position = new Vector3(0f, 0f, -10f);
        GameObject tracked = new GameObject("Tracked");
        tracked.AddComponent<Camera>().fieldOfView = 90f;
        tracked.transform.position = new Vector3(0f, 0f, 10f);
        CameraToTrack track = tracked.AddComponent<CameraToTrack>();
        ScaleWithCameraDistance scaler = new GameObject("Handle").AddComponent<ScaleWithCameraDistance>();
        scaler.distanceFactor = 0.1f;

        EngineLoop.Step();
        Assert.Equal(1.5f, scaler.transform.localScale.x, 4);
        track.enabled = false;
        EngineLoop.Step();
        Assert.Equal(1f, scaler.transform.localScale.x, 4);
    }

    [Fact]
    public void APinMadeByAGrabIsHoveredGrabbedAgainFollowedByItsLineAndDestroyedUnderTheMouse()
    {
        EngineLoop.Reset();
        UndoManager.ClearStateChanges();
        Program.BuildScene();
        PhysicsRig rig = BuildRig();
        InteractionSystem interaction = InteractionSystem.singleton;
        var grabbed = new List<string>();
        interaction.onControlGrabbed.AddListener(g => grabbed.Add(g.name));
        InputAction pointer = interaction.mousePositionActionReference.action, button = interaction.mouseButton0ActionReference.action;
        pointer.SetValue(new Vector2(Screen.width / 2f, Screen.height / 2f));
        void Press()
        {
            button.Raise(InputActionPhase.Performed);
            EngineLoop.Step();
            interaction.mouseButton0HoldActionReference.action.Raise(InputActionPhase.Performed);
            EngineLoop.Step();
        }
        Press();
        button.Raise(InputActionPhase.Canceled);
        EngineLoop.Step();
        Assert.Equal("Pin:Hips", interaction.CurrentHoverName);

        GameObject pin = GameObject.Find("Pin:Hips");
        Vector3 pinnedAt = pin.transform.position;
        Press();
        pointer.SetValue(new Vector2(Screen.width / 2f + 40f, Screen.height / 2f));
        EngineLoop.Step();
        button.Raise(InputActionPhase.Canceled);
        EngineLoop.Step();
        var line = (List<Vector3>)typeof(InteractionSystem).GetField("lineDrawerPoints", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(interaction);
        Assert.Equal(new[] { "Pin:Hips", "Pin:Hips" }, grabbed);
        Assert.NotEqual(pinnedAt, pin.transform.position);
        Assert.Equal(new[] { pin.transform.position, pinnedAt }, line);

        GameObject hips = Node(rig, "Hips").ConnectedGameObject;
        interaction.destroyPinUnderMouseActionReference.action.Raise(InputActionPhase.Performed);
        EngineLoop.Step();
        Assert.False(interaction.HasPin(hips));
        UndoManagerControllablesSet undo = GameObject.Find("System").GetComponent<ControllablesSetContainer>().ControllablesSets.OfType<UndoManagerControllablesSet>().Single();
        undo.UndoAction.Trigger();
        Assert.True(interaction.HasPin(hips));
        undo.RedoAction.Trigger();
        EngineLoop.Run(2);
        Assert.False(interaction.HasPin(hips));
    }

    [Fact]
    public void UndoAndRedoOfPinsWhoseFigureIsGoneDoNothing()
    {
        EngineLoop.Reset();
        UndoManager.ClearStateChanges();
        Program.BuildScene();
        PhysicsRig rig = BuildRig();
        InteractionSystem interaction = InteractionSystem.singleton;
        GameObject hips = Node(rig, "Hips").ConnectedGameObject;
        interaction.mousePositionActionReference.action.SetValue(new Vector2(Screen.width / 2f, Screen.height / 2f));
        interaction.mouseButton0ActionReference.action.Raise(InputActionPhase.Performed);
        EngineLoop.Step();
        interaction.mouseButton0HoldActionReference.action.Raise(InputActionPhase.Performed);
        EngineLoop.Step();
        interaction.mouseButton0ActionReference.action.Raise(InputActionPhase.Canceled);
        EngineLoop.Step();
        interaction.destroyPinUnderMouseActionReference.action.Raise(InputActionPhase.Performed);
        EngineLoop.Step();
        UndoManager.Undo();
        Assert.True(interaction.HasPin(hips));

        Object.Destroy(rig.gameObject);
        EngineLoop.Step();
        UndoManager.Redo();
        UndoManager.Undo();
        UndoManager.Undo();
        Assert.Null(GameObject.Find("Pin:Hips"));
    }
}

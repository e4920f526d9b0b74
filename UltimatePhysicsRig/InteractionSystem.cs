/*
 * Turns mouse, keyboard and XR controller input into camera navigation and object manipulation.
 * Each frame, Update reads Input System values and raycasts under the pointer, then drives drags,
 * orbit, pan, zoom and fly movement, while each XR controller tests a small overlap sphere for
 * grab and select. Control-layer objects and kinematic bodies are moved directly. Dynamic
 * rigidbodies are instead pulled by pins: kinematic GameObjects whose spring-driven
 * ConfigurableJoint drags the body toward the hand or pointer. Pins are kept in a dictionary keyed
 * by their GameObject, get per-rigidbody unique names, register with a PhysicsRig when one is
 * found, and are drawn as lines in LateUpdate. Button callbacks only set flags, which the
 * per-frame methods read and ResetBaseInteraction clears.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.InputSystem.UI;
using System.Collections.Generic;
using System;
using UnityEngine.UI;
using UltimateSkin;
using UltimateUtilities;

namespace UltimatePhysicsRig
{
  /// <summary>
  /// Meant to exist once per scene: Awake stores itself in singleton, and the static helpers go
  /// through whichever instance woke last.
  /// </summary>
  public class InteractionSystem : MonoBehaviour
  {
    /// <summary>
    /// Set in Awake and never cleared here; IsGameObjectPinned and
    /// DestroyAllPinsForPinnedGameObject read it and fall back to false or to doing nothing when it
    /// is null.
    /// </summary>
    public static InteractionSystem singleton;

    //assign components
    public Camera mouseCamera;
    /// <summary>
    /// When this camera's GameObject is active in the hierarchy, Update runs the controller overlap
    /// tests and XR locomotion; its forward and right vectors, flattened, steer the rig.
    /// </summary>
    public Camera xrCamera;
    public Transform xrRig;
    public Transform leftController;
    /// <summary>
    /// Filled in Awake from the first Renderer and Canvas found under each controller; they are
    /// hidden while that hand holds something and shown again on release.
    /// </summary>
    protected Renderer leftControllerRenderer;
    protected Canvas leftControllerCanvas;
    public Transform rightController;
    protected Renderer rightControllerRenderer;
    protected Canvas rightControllerCanvas;
    /// <summary>
    /// Optional; when null, CreatePin builds an empty GameObject instead. Either way it ends up
    /// with a kinematic Rigidbody and a ConfigurableJoint.
    /// </summary>
    public Transform pinPrefab;
    /// <summary>
    /// Awake creates the LineDrawer only when this is set, so leaving it null turns off the pin
    /// lines drawn in LateUpdate.
    /// </summary>
    public Material pinLineMaterial;

    /// <summary>
    /// The bitmask 0b1000 selects layer index 3 only. Raycasts and overlap tests look at this layer
    /// first and treat anything on it as a control, and SyncControlsVisible adds or removes the
    /// same bits from the camera culling masks.
    /// </summary>
    public LayerMask controlLayerMask = (LayerMask)0b1000;
    /// <summary>
    /// When false, every new pin is temporary, so no pin outlives the grab that made it.
    /// </summary>
    public bool enableStickyPins = true;

    //EXPERIMENTAL
    public bool enableLeftRightXRMovement = true;
    public bool enableDownUpXRMovement = true;

    //input system
    protected bool useInputSystem = true;
    /// <summary>
    /// Any reference may be left null: OnEnable, OnDisable and every reader skip null references,
    /// so a missing binding just turns off that feature.
    /// </summary>
    public InputActionReference mouseChangeActionReference;
    public InputActionReference mousePositionActionReference;
    public InputActionReference mouseButton0ActionReference;
    public InputActionReference mouseButton0HoldActionReference;
    public InputActionReference mouseButton0TapActionReference;
    public InputActionReference mouseButton1ActionReference;
    public InputActionReference mouseButton2ActionReference;
    public InputActionReference mouseScrollActionReference;
    public InputActionReference leftControlActionReference;
    public InputActionReference leftShiftActionReference;
    public InputActionReference moveBackwardForwardActionReference;
    public InputActionReference moveLeftRightActionReference;
    public InputActionReference moveDownUpActionReference;
    public InputActionReference moveBackwardForwardXRActionReference;
    public InputActionReference moveLeftRightXRActionReference;
    public InputActionReference moveDownUpXRActionReference;
    public InputActionReference turnLeftRightXRActionReference;
    public InputActionReference toggleControlsActionReference;
    public InputActionReference controlsVisibleActionReference;
    public InputActionReference destroyPinUnderMouseActionReference;
    public InputActionReference destroyAllPinsActionReference;
    public InputActionReference focusOnPointActionReference;
    public InputActionReference resetFocusActionReference;
    public InputActionReference toggleFreeLookModeActionReference;
    public InputActionReference grabLeftActionReference;
    public InputActionReference grabRightActionReference;
    public InputActionReference selectLeftActionReference;
    public InputActionReference selectRightActionReference;
    public InputActionReference destroyPinUnderLeftControllerActionReference;
    public InputActionReference destroyPinUnderRightControllerActionReference;
    public InputActionReference leftXRControllerTrackingActionReference;
    public InputActionReference leftXRControllerPositionActionReference;
    public InputActionReference leftXRControllerRotationActionReference;
    public InputActionReference rightXRControllerTrackingActionReference;
    public InputActionReference rightXRControllerPositionActionReference;
    public InputActionReference rightXRControllerRotationActionReference;

    /// <summary>
    /// Set by OnEnable when it subscribed, so OnDisable only tears down what was set up; OnDisable
    /// clears it again afterwards.
    /// </summary>
    protected bool didUseInputSystem = false;

    /// <summary>
    /// Base drive values for every pin joint on all three linear axes; CreatePin multiplies each
    /// one by the rig node's PinPowerMultiplier when that is non-zero.
    /// </summary>
    public float grabSpring = 20000f;
    public float grabDamper = 1000f;
    public float grabMaxForce = 1000f;


    //mouse properties
    public UnityEvent<GameObject> onGameObjectSelect = new UnityEvent<GameObject>();
    /// <summary>
    /// Degrees per second of yaw around the focus point while auto-rotate is on.
    /// </summary>
    public float autoRotateSpeed = 20f;

    public EventSystem eventSystem;

    public RectTransform currentHoverNameContainer;
    public RectTransform currentHoverNameContainerLeft;
    public RectTransform currentHoverNameContainerRight;
    public Text currentHoverNameText;
    public Text currentHoverNameTextLeft;
    public Text currentHoverNameTextRight;

    /// <summary>
    /// Copied from CurrentHoverName at the end of each pointer raycast pass, so the current hover
    /// name can be seen in the inspector.
    /// </summary>
    public string currentHoverNameDebug;

    protected UnityEvent<InteractionSystem> _onFreeLookModeChanged = new UnityEvent<InteractionSystem>();

    //focus point stuffs
    public Transform focusPointTransform; //optional, but good for visualization
    /// <summary>
    /// World point the mouse camera orbits, zooms toward and pans with. When focusPointTransform is
    /// set, Update overwrites this from that transform every frame, which is why each write below
    /// also moves the transform.
    /// </summary>
    protected Vector3 focusPoint;
    /// <summary>
    /// Depth of the focus point along the camera's forward axis, used by AlignViewToFocusPoint and
    /// to scale panning; it is negative if the point lies behind the camera.
    /// </summary>
    protected float focusPlaneDistance;
    /// <summary>
    /// Toggled by shift plus the focus action; while on, ProcessAutoRotate spins the camera and
    /// right-drag orbiting applies pitch only.
    /// </summary>
    protected bool autoRotateAroundFocusPoint = false;

    protected bool _freeLookMode = false;

    //pin and line stuffs
    protected Dictionary<GameObject, Pin> pinGameObjectToPin; //dictionary link these together
                                                              //recuperating "memory" based on rigidbody
    public UnityEvent<Pin> onPinCreated = new UnityEvent<Pin>();
    public UnityEvent<Pin> onPinWillBeDestroyed = new UnityEvent<Pin>();
    public UnityEvent<Pin> onPinDestroyed = new UnityEvent<Pin>();

    /// <summary>
    /// Record for one spring pin. The kinematic pin object carries the joint, and the joint's
    /// connected body is the pinned rigidbody. Records are stored in pinGameObjectToPin keyed by
    /// the pin object, not by the pinned body, so finding pins by body means scanning every entry.
    /// </summary>
    public class Pin
    {
      /// <summary>
      /// The kinematic object that callers move; the joint drags the pinned body after it.
      /// </summary>
      public GameObject pinGameObject;
      public Rigidbody pinnedRigidbody;
      /// <summary>
      /// Temporary pins are destroyed when the grab that made them ends, and they never raise the
      /// per-pin created or destroyed events.
      /// </summary>
      public bool isTemporary;
      public ConfigurableJoint joint;

      /// <summary>
      /// Set whenever a PhysicsRig is found above the pinned bone's root, even if that rig has no
      /// node for the bone.
      /// </summary>
      public PhysicsRig rig;
    }

    /// <summary>
    /// For each rigidbody, the pin names handed out by GetUniquePinName and not yet returned by
    /// ReleasePinName.
    /// </summary>
    protected Dictionary<Rigidbody, HashSet<string>> usedPinNames = new Dictionary<Rigidbody, HashSet<string>>();
    /// <summary>
    /// Scratch list reused by ValidatePinGameObjectToPin, so no list is allocated each frame.
    /// </summary>
    protected List<GameObject> toRemove; //used to validate dictionaries
    public UnityEvent<Pin[]> onPinsWillBeDestroyed = new UnityEvent<Pin[]>();
    public UnityEvent<Pin[]> onPinsDestroyed = new UnityEvent<Pin[]>();
    /// <summary>
    /// Shared with the LineDrawer created in Awake; SyncLineDrawer refills it in place with two
    /// points per pin.
    /// </summary>
    protected List<Vector3> lineDrawerPoints;
    protected LineDrawer lineDrawer;

    /// <summary>
    /// Applied in Awake through ControlsVisible. Because _controlsVisible starts true, a true value
    /// changes nothing and the cameras keep the culling masks they were set up with.
    /// </summary>
    public bool startingControlsVisible = true;
    protected UnityEvent<InteractionSystem> _onControlsVisibleChanged = new UnityEvent<InteractionSystem>();
    protected bool _controlsVisible = true;

    protected UnityEvent<InteractionSystem> _onCurrentHoverNameChanged = new UnityEvent<InteractionSystem>();
    protected UnityEvent<InteractionSystem> _onCurrentHoverNameChangedLeft = new UnityEvent<InteractionSystem>();
    protected UnityEvent<InteractionSystem> _onCurrentHoverNameChangedRight = new UnityEvent<InteractionSystem>();

    //state of mouse
    protected string _currentHoverName;
    protected string _currentHoverNameLeft;
    protected string _currentHoverNameRight;

    //condition vars of controllers
    public float controllerOverlapSize = 0.025f;

    //grab and release events
    public UnityEvent<GameObject> onGameObjectGrabbed = new UnityEvent<GameObject>();
    public UnityEvent<GameObject> onGameObjectGrabbedMouse = new UnityEvent<GameObject>();
    public UnityEvent<GameObject> onGameObjectGrabbedLeft = new UnityEvent<GameObject>();
    public UnityEvent<GameObject> onGameObjectGrabbedRight = new UnityEvent<GameObject>();
    public UnityEvent<GameObject> onGameObjectReleased = new UnityEvent<GameObject>();
    public UnityEvent<GameObject> onGameObjectReleasedMouse = new UnityEvent<GameObject>();
    public UnityEvent<GameObject> onGameObjectReleasedLeft = new UnityEvent<GameObject>();
    public UnityEvent<GameObject> onGameObjectReleasedRight = new UnityEvent<GameObject>();
    public UnityEvent<GameObject> onControlGrabbed = new UnityEvent<GameObject>();
    public UnityEvent<GameObject> onControlGrabbedMouse = new UnityEvent<GameObject>();
    public UnityEvent<GameObject> onControlGrabbedLeft = new UnityEvent<GameObject>();
    public UnityEvent<GameObject> onControlGrabbedRight = new UnityEvent<GameObject>();
    public UnityEvent<GameObject> onControlReleased = new UnityEvent<GameObject>();
    public UnityEvent<GameObject> onControlReleasedMouse = new UnityEvent<GameObject>();
    public UnityEvent<GameObject> onControlReleasedLeft = new UnityEvent<GameObject>();
    public UnityEvent<GameObject> onControlReleasedRight = new UnityEvent<GameObject>();

    /// <summary>
    /// Per-hand result of FindControllerColliderOverlaps. It is rebuilt every frame the XR camera
    /// is active and read by the grab, select and destroy handlers.
    /// </summary>
    public class ControllerOverlapState
    {
      public bool overlapIsControl;    //the + button on controllers causes objects to move without "grab"
      /// <summary>
      /// Rigidbody of the nearest qualifying collider, or null. A control collider with no attached
      /// rigidbody can leave this null while overlapIsControl is true, and the grab and select
      /// handlers then ignore the hand.
      /// </summary>
      public Rigidbody currentOverlap; // this need to be a rigidbody
      /// <summary>
      /// All control-layer colliders inside the sphere this frame, empty when there are none; the
      /// destroy-pin handlers walk this array.
      /// </summary>
      public Collider[] controlOverlaps; // loaded each step
    }

    protected ControllerOverlapState controllerOverlapStateLeft;
    protected ControllerOverlapState controllerOverlapStateRight;

    //state of drag
    protected GameObject dragGameObjectLeft; //used to drag with spring joint -- if not empty, release?
    /// <summary>
    /// Parent the held object had before it was reparented under the controller. Release restores
    /// it unless the object was a temporary pin.
    /// </summary>
    protected Transform dragGameObjectLeftSaveParent;
    protected bool dragGameObjectLeftIsControl; //use to invoke
    /// <summary>
    /// Non-null only while this hand holds a temporary pin, which release destroys.
    /// </summary>
    protected GameObject temporaryPinLeft; //hold a temporary pin

    protected GameObject dragGameObjectRight; //used to drag with spring joint -- if not empty, release?
    protected Transform dragGameObjectRightSaveParent;
    protected bool dragGameObjectRightIsControl; //use to invoke
    protected GameObject temporaryPinRight;

    //state of application
    protected bool applicationWasFocused;

    //cache the 
    protected Vector2 mousePosition; //from input system
    protected Vector2 mouseChange; //from input system
    protected Vector2 mouseScroll; //from input system

    //use these when the application is focused to keep track of these "buttons"
    protected bool leftControlPressed;
    /// <summary>
    /// Together with leftControlPressed, these act as modifiers. Control makes new pins temporary,
    /// enables focus picking with right click or scroll, and turns shift-drag rotation into twist.
    /// Shift doubles fly speed, turns drags into rotation and makes the focus action toggle
    /// auto-rotate.
    /// </summary>
    protected bool leftShiftPressed;

    //notice that these are all used for input system, saved here to be cross-platform friendly
    protected bool mouseButton0Down;
    /// <summary>
    /// Down and Up are one-frame edges raised by callbacks and cleared by ResetBaseInteraction at
    /// the end of the mouse pass; Pressed stays set until the cancel callback. For button 0,
    /// Pressed and Hold are raised only by the hold action, never by the plain press.
    /// </summary>
    protected bool mouseButton0Pressed;
    protected bool mouseButton0Up;
    protected bool mouseButton0Hold;
    protected bool mouseButton1Down;
    protected bool mouseButton1Pressed;
    protected bool mouseButton1Up;
    protected bool mouseButton2Down;
    protected bool mouseButton2Pressed;
    protected bool mouseButton2Up;

    //used for processing mouse raycasts
    protected RaycastHit[] controlHits;
    /// <summary>
    /// Nearest hits of the latest pointer raycast. Controls are tried first, and the rigidbody
    /// results are only refreshed when no control was hit.
    /// </summary>
    protected RaycastHit controlHit;
    protected bool didHitControl;

    protected RaycastHit[] rigidbodyHits;
    protected RaycastHit rigidbodyHit;
    protected bool didHitRigidbody;

    protected Ray currentMouseRay;
    /// <summary>
    /// Length of pointer rays and, squared, the starting nearest-distance bound in the controller
    /// overlap searches.
    /// </summary>
    protected float maxDistance = 100f;

    /// <summary>
    /// Hit captured on the frame button 0 went down. A hold recognised later therefore grabs what
    /// was under the pointer at press time, not where the pointer is now.
    /// </summary>
    protected RaycastHit potentialMouseRaycastHit;
    protected bool hasPotentialMouseRaycastHit;
    protected bool potentialMouseRaycastHitIsControl;

    /// <summary>
    /// The object MoveDragObjectMouse moves: either the control or kinematic body itself, or the
    /// kinematic pin that pulls a dynamic body through its joint.
    /// </summary>
    protected GameObject dragGameObjectMouse; //GameObject that is being dragged
    protected bool dragGameObjectMouseIsControl;
    protected GameObject temporaryPinMouse; //hold a temporary pin

    //state varaibles for processing axis constraints of dragging kinematic rigidbodies
    protected enum Axis
    {
      Right,
      Left,
      Up,
      Down,
      Forward,
      Back
    }

    /// <summary>
    /// Signed local axes of the dragged object, chosen once per drag. Vertical mouse motion rotates
    /// about dragUpDownAxis; horizontal motion rotates about dragRightLeftAxis, or about
    /// dragTwistAxis when control is also held.
    /// </summary>
    protected Axis dragRightLeftAxis;
    protected Axis dragUpDownAxis;
    protected Axis dragTwistAxis;

    /// <summary>
    /// Depth of the grab point along camera forward at grab time; MoveDragObjectMouse keeps the
    /// dragged point on a camera-facing plane at this depth.
    /// </summary>
    protected float mouseDownDistance; //distance measured along forward vector
    protected Vector3 mouseDownLastWorldPosition; //keep track of last position so we can move dragged objects around
    /// <summary>
    /// Recomputed on each mouse pass outside free-look; while true it blocks new grabs, selection,
    /// focus picking and scroll zoom.
    /// </summary>
    protected bool pointerOverUI;



    //focus
    public void SetFocusPoint(Vector3 point)
    {
      // Stores the point and its depth along camera forward; the camera itself does not move until
      // AlignViewToFocusPoint runs. Example: a camera at the origin looking along +Z and the point
      // (1, 0, 3) give a plane distance of 3.
      focusPoint = point;
      if (focusPointTransform != null)
      {
        focusPointTransform.position = point; //the mouse camera tracks this point or you can just use the point by itself
      }
      focusPlaneDistance = Vector3.Dot(point - mouseCamera.transform.position, mouseCamera.transform.forward);
    }

    /// <summary>
    /// A null GameObject, or a null Rigidbody in the overload below, is ignored and leaves the
    /// focus unchanged.
    /// </summary>
    public void SetFocusPoint(GameObject go)
    {
      if (go != null)
      {
        SetFocusPoint(go.transform.position);
      }
    }

    public void SetFocusPoint(Rigidbody rb)
    {
      if (rb != null)
      {
        SetFocusPoint(rb.position);
      }
    }

    //map focus point to focus plane
    public void AlignViewToFocusPoint()
    {
      // Translates the camera without rotating it, so the point focusPlaneDistance ahead lands on
      // the focus point. Example: camera at the origin looking along +Z, distance 2.5, focus (1,
      // 0, 3): the current focal point is (0, 0, 2.5), the shift is (1, 0, 0.5), and the camera
      // ends at (1, 0, 0.5).
      Vector3 currentFocalPoint = mouseCamera.transform.position + mouseCamera.transform.forward * focusPlaneDistance;
      Vector3 shift = focusPoint - currentFocalPoint;
      mouseCamera.transform.position += shift;
    }

    public void AlignViewToFocusPoint(float distance)
    {
      // Same alignment, but the stored depth is replaced first, so the camera ends exactly that
      // far in front of the focus point.
      focusPlaneDistance = distance;
      Vector3 currentFocalPoint = mouseCamera.transform.position + mouseCamera.transform.forward * focusPlaneDistance;
      Vector3 shift = focusPoint - currentFocalPoint;
      mouseCamera.transform.position += shift;
    }

    protected void FocusOnPointUnderMouse()
    {
      // Uses the hit rigidbody's position rather than the hit point, and prefers a control over a
      // plain rigidbody; nothing happens when the last raycast hit neither.
      if (didHitControl)
      {
        SetFocusPoint(controlHit.rigidbody.position);
        AlignViewToFocusPoint();
      }
      else if (didHitRigidbody)
      {
        SetFocusPoint(rigidbodyHit.rigidbody.position);
        AlignViewToFocusPoint();
      }

    }

    protected void FocusOnPointUnderMouseAction(InputAction.CallbackContext context)
    {
      // Shortcut actions are ignored while a text input field has focus, so typing does not move
      // the view or change state.
      if (UIUtilities.IsInputFieldActive())
      {
        return;
      }
      // With shift held, the same action toggles auto-rotate instead of refocusing.
      if (leftShiftPressed)
      {
        ToggleAutoRotateAroundFocusPoint();
      }
      else
      {
        FocusOnPointUnderMouse();
      }
    }

    protected void ToggleAutoRotateAroundFocusPoint()
    {
      autoRotateAroundFocusPoint = !autoRotateAroundFocusPoint;
    }

    public void ResetFocusPoint()
    {
      // Puts the focus 2.5 units straight ahead and sets the matching depth, so a following
      // AlignViewToFocusPoint leaves the camera where it is.
      focusPoint = mouseCamera.transform.position + mouseCamera.transform.forward * 2.5f;
      if (focusPointTransform != null)
      {
        focusPointTransform.position = focusPoint; //the mouse camera tracks this point or you can just use the point by itself
      }
      focusPlaneDistance = 2.5f;
    }

    protected void ResetFocusPointAction(InputAction.CallbackContext context)
    {
      if (UIUtilities.IsInputFieldActive())
      {
        return;
      }
      ResetFocusPoint();
    }

    protected void SelectObjectUnderMouse()
    {
      // Called from the tap action with the hits left by the last Update; controls come first.
      // When nothing was hit, the event is invoked with null so listeners can clear a selection.
      // Nothing is sent at all while the pointer is over UI.
      if (!pointerOverUI)
      {
        if (didHitControl && controlHit.transform != null)
        {
          onGameObjectSelect?.Invoke(controlHit.transform.gameObject);
        }
        else if (didHitRigidbody && rigidbodyHit.transform != null)
        {
          onGameObjectSelect?.Invoke(rigidbodyHit.transform.gameObject);
        }
        else
        {
          onGameObjectSelect?.Invoke(null);
        }
      }
    }
    protected void SyncFreeLook()
    {
      // Free-look hides and locks the cursor, so mouse deltas turn the camera and the pointer does
      // not drift across the window.
      Cursor.visible = !_freeLookMode;
      if (_freeLookMode)
      {
        Cursor.lockState = CursorLockMode.Locked;
      }
      else
      {
        Cursor.lockState = CursorLockMode.None;
      }
    }
    public UnityEvent<InteractionSystem> OnFreeLookModeChanged
    {
      get
      {
        return _onFreeLookModeChanged;
      }
    }
    public bool FreeLookMode
    {
      get
      {
        return _freeLookMode;
      }
      set
      {
        // Only a real change reapplies the cursor state and raises the event; assigning the
        // current value does nothing.
        if (_freeLookMode != value)
        {
          _freeLookMode = value;
          SyncFreeLook();
          _onFreeLookModeChanged.Invoke(this);
        }

      }
    }

    protected void ToggleFreeLookMode()
    {
      FreeLookMode = !_freeLookMode;
    }

    protected void ToggleFreeLookModeAction(InputAction.CallbackContext context)
    {
      if (UIUtilities.IsInputFieldActive())
      {
        return;
      }
      ToggleFreeLookMode();
    }


    //method to process movement
    protected void ProcessMovementXR()
    {
      // Moves the rig rather than the camera, so head tracking stays relative to the rig. Axis
      // values inside ±0.05 count as zero.
      if (xrRig != null)
      {
        bool didMove = false;
        Vector3 movement = Vector3.zero; //will accumulate then apply

        if (moveBackwardForwardXRActionReference != null)
        {
          float upDown = moveBackwardForwardXRActionReference.action.ReadValue<float>();
          if (Mathf.Abs(upDown) > 0.05f)
          {
            // Forward is flattened to the horizontal plane before normalizing, so looking up or
            // down does not make the rig climb or sink. Full stick moves 1 unit per second; strafe
            // and vertical movement below use half that speed.
            Vector3 forward = xrCamera.transform.forward;
            forward.y = 0;
            forward.Normalize();
            movement += forward * upDown * Time.deltaTime;
            didMove = true;
          }
        }

        if ((enableLeftRightXRMovement == true) && (moveLeftRightXRActionReference != null))
        {
          float leftRight = moveLeftRightXRActionReference.action.ReadValue<float>();
          if (Mathf.Abs(leftRight) > 0.05f)
          {
            Vector3 right = xrCamera.transform.right;
            right.y = 0;
            right.Normalize();
            movement += right * leftRight * Time.deltaTime * 0.5f;
            didMove = true;
          }
        }

        if ((enableDownUpXRMovement == true) && (moveDownUpXRActionReference != null))
        {
          float downUp = moveDownUpXRActionReference.action.ReadValue<float>();
          if (Mathf.Abs(downUp) > 0.05f)
          {
            movement += Vector3.up * downUp * Time.deltaTime * 0.5f;
            didMove = true;
          }
        }
        if (didMove == true)
        {
          xrRig.position += movement;
        }

        // Turning spins the rig about a vertical axis through the headset position, so the view
        // pivots in place; full deflection gives 25 degrees per second.
        if (turnLeftRightXRActionReference != null)
        {
          float turnLeftRight = turnLeftRightXRActionReference.action.ReadValue<float>();
          if (Mathf.Abs(turnLeftRight) > 0.05f)
          {
            xrRig.RotateAround(xrCamera.transform.position, Vector3.up, turnLeftRight * Time.deltaTime * 25f);
          }
        }
      }
    }
    /// <summary>
    /// Keyboard fly movement is skipped while a text field is focused. Unlike the XR path, it moves
    /// along the camera's full forward vector, pitch included.
    /// </summary>
    protected void ProcessMovementMouse()
    {
      if (UIUtilities.IsInputFieldActive() == false)
      {
        bool didMove = false;
        Vector3 movement = Vector3.zero; //will accumulate then apply                            
        if (moveBackwardForwardActionReference != null)
        {
          float backwardForward = moveBackwardForwardActionReference.action.ReadValue<float>();
          if (Mathf.Abs(backwardForward) > 0.05f)
          {
            // Forward speed is 1 unit per second at full input, or 2 with shift; strafe and
            // vertical movement below use 0.5, or 1 with shift.
            float shiftMultiplier = 1f;
            if (leftShiftPressed == true)
            {
              shiftMultiplier = 2f;
            }
            Vector3 mouseForward = mouseCamera.transform.forward;
            movement += mouseForward * backwardForward * Time.deltaTime * shiftMultiplier;
            didMove = true;
          }
        }
        if (moveLeftRightActionReference != null)
        {
          float leftRight = moveLeftRightActionReference.action.ReadValue<float>();
          if (Mathf.Abs(leftRight) > 0.05f)
          {
            float shiftMultiplier = 0.5f;
            if (leftShiftPressed == true)
            {
              shiftMultiplier = 1f;
            }
            Vector3 mouseRight = mouseCamera.transform.right;
            movement += mouseRight * leftRight * Time.deltaTime * shiftMultiplier;
            didMove = true;
          }
        }
        if (moveDownUpActionReference != null)
        {
          float downUp = moveDownUpActionReference.action.ReadValue<float>();
          if (Mathf.Abs(downUp) > 0.05f)
          {
            float shiftMultiplier = 0.5f;
            if (leftShiftPressed == true)
            {
              shiftMultiplier = 1f;
            }
            Vector3 mouseUp = mouseCamera.transform.up;
            movement += mouseUp * downUp * Time.deltaTime * shiftMultiplier;
            didMove = true;
          }
        }
        if (didMove == true)
        {
          mouseCamera.transform.position += movement;
        }
      }


      // Free-look turns the camera in place at 0.1 degrees per unit of mouse delta. Yaw about
      // world up is applied first, so the pitch step rotates about the already yawed right vector.
      if (_freeLookMode == true)
      {
        //rotate around origin of mouse camera
        Vector3 pos = mouseCamera.transform.position;
        mouseCamera.transform.RotateAround(pos, Vector3.up, mouseChange.x * 0.1f);
        mouseCamera.transform.RotateAround(pos, mouseCamera.transform.right, -mouseChange.y * 0.1f);
      }
    }

    //finds up axis
    protected Vector3 GetAxis(Transform trans, Axis axis)
    {
      // Converts an Axis value to the matching world-space direction of the transform; the final
      // Vector3.up is returned only for values outside the six members.
      switch (axis)
      {
        case Axis.Right:
          return trans.right;
        case Axis.Left:
          return -trans.right;
        case Axis.Up:
          return trans.up;
        case Axis.Down:
          return -trans.up;
        case Axis.Forward:
          return trans.forward;
        case Axis.Back:
          return -trans.forward;
      }
      return Vector3.up;
    }

    //returns oposite axis
    protected Axis GetOppositeAxis(Axis axis)
    {
      // Pairs each axis with its negation; Back is returned for values outside the six members.
      switch (axis)
      {
        case Axis.Right:
          return Axis.Left;
        case Axis.Left:
          return Axis.Right;
        case Axis.Up:
          return Axis.Down;
        case Axis.Down:
          return Axis.Up;
        case Axis.Forward:
          return Axis.Back;
        case Axis.Back:
          return Axis.Forward;
      }
      return Axis.Back;
    }

    //finds axis that aligns closest to mouse axis 
    protected Axis GetBestAlignedAxis(Vector3 referenceAxis, Vector3 axisRight, Vector3 axisUp, Vector3 axisForward)
    {
      // Picks the signed object axis with the largest absolute dot product against the reference
      // direction. Example: reference (0, 0, 1) with right (0.6, 0, -0.8), up (0, 1, 0) and
      // forward (0.8, 0, 0.6) gives dots of -0.8, 0 and 0.6. Right wins by magnitude, and its
      // negative sign yields Left.
      float right = Vector3.Dot(axisRight, referenceAxis);
      float up = Vector3.Dot(axisUp, referenceAxis);
      float forward = Vector3.Dot(axisForward, referenceAxis);

      float rightAbsolute = Mathf.Abs(right);
      float upAbsolute = Mathf.Abs(up);
      float forwardAbsolute = Mathf.Abs(forward);

      // Ties fall through: equal right and up magnitudes go to the up-or-forward branch, and equal
      // up and forward magnitudes choose forward.
      if (rightAbsolute > upAbsolute) //is right axis better
      {
        if (rightAbsolute > forwardAbsolute) //right is better than up or forward
        {
          if (right < 0) //negitive
          {
            return Axis.Left;
          }
          else //positive
          {
            return Axis.Right;
          }
        }
        else //forward is better
        {
          if (forward < 0) //negitive
          {
            return Axis.Back;
          }
          else
          {
            return Axis.Forward;
          }
        }
      }
      else //not right, so up or forward
      {
        if (upAbsolute > forwardAbsolute) //up is better than forward
        {
          if (up < 0)
          {
            return Axis.Down;
          }
          else //up positive
          {
            return Axis.Up;
          }
        }
        else //forward is better
        {
          if (forward < 0) //negitive
          {
            return Axis.Back;
          }
          else
          {
            return Axis.Forward;
          }
        }
      }
    }

    //useful method
    protected void ValidatePinGameObjectToPin()
    {
      // Pin objects destroyed elsewhere compare equal to null through Unity's overloaded equality.
      // They are gathered first and removed afterwards, because a dictionary cannot be modified
      // while it is enumerated.
      if (pinGameObjectToPin != null)
      {
        toRemove.Clear();
        foreach (var item in pinGameObjectToPin)
        {
          if (item.Key == null)
          {
            toRemove.Add(item.Key); //look at later
          }
        }

        foreach (var item in toRemove)
        {
          Pin pin;
          if (pinGameObjectToPin.TryGetValue(item, out pin))
          {
            pinGameObjectToPin.Remove(item);
            Destroy(pin.joint); //not sure if I need to do this??
            Destroy(pin.pinGameObject);
          }
        }
      }
    }

    //support method for next method (same on physics, static?)
    protected string GetUniquePinName(Rigidbody rigidbody, string tryName)
    {
      // Reserves a name per rigidbody. The first request gets tryName; later ones get the lowest
      // free suffix from _1 upward. Example: with "Pin:Arm" and "Pin:Arm_1" taken, the next
      // request returns "Pin:Arm_2"; once "Pin:Arm_1" is released, the following request gets
      // "Pin:Arm_1" again.
      if (usedPinNames.TryGetValue(rigidbody, out HashSet<string> hashSet))
      {
        if (!hashSet.Contains(tryName))
        {
          hashSet.Add(tryName);
          return tryName;
        }
        else
        {
          int i = 1;
          string newName = tryName + "_" + i.ToString();
          while (hashSet.Contains(newName))
          {
            i++;
            newName = tryName + "_" + i.ToString();
          }
          hashSet.Add(newName);
          return newName;
        }
      }
      else
      {
        HashSet<string> newHashSet = new HashSet<string> { tryName };
        usedPinNames.Add(rigidbody, newHashSet);
        return tryName;
      }
    }

    protected string ReleasePinName(Rigidbody rigidbody, string name)
    {
      // Frees a name so GetUniquePinName can hand it out again; an unknown rigidbody or name is
      // ignored, and the name comes back unchanged.
      if (usedPinNames.TryGetValue(rigidbody, out HashSet<string> hashSet))
      {
        hashSet.Remove(name);
      }
      return name;
    }

    //create and destroy pins
    protected Pin CreatePin(Rigidbody onRigidbody, Vector3 atPosition, bool doCallbacks = true)
    {
      // Builds a kinematic pin object at atPosition, joins it to the rigidbody with a
      // spring-driven ConfigurableJoint, and records it in pinGameObjectToPin. Callers then move
      // the pin object, and the joint drive pulls the body after it.
      Pin pin = new Pin();
      pin.pinnedRigidbody = onRigidbody;

      //1) create pin prefab
      //2) parent pin prefab to same parent as the pinned rigidbody
      //3) setup anchor
      //4) add configure joint
      //5) connect configure joint to rigidbody

      //1 - create pin prefab -- need to make sure this isn't the top of the root bone!! Else MobilityMode get's bakced on pin and that creates a lot of issues!
      GameObject pinGameObject;
      //2
      Bone bone = onRigidbody.GetComponent<Bone>();
      // The pin is parented to the bone's root transform when the rigidbody has a Bone with a
      // root; otherwise its parent is null and it sits at the scene root.
      Transform root = null;
      if (bone != null)
      {
        if (bone.Root != null)
        {
          root = bone.Root.transform;
        }
      }

      if (pinPrefab != null)
      {
        //if we use the prefab we should parent to the pinned rigidbody, just to make sure we have everything going - and wait for physics to synchronize it that way!
        pinGameObject = Instantiate(pinPrefab, atPosition, onRigidbody.rotation, root).gameObject;
      }
      else
      {
        //2 -- parent directly if we have to create an empty GameObject
        pinGameObject = new GameObject();
        pinGameObject.transform.SetParent(root);
        pinGameObject.transform.position = atPosition;
        pinGameObject.transform.rotation = onRigidbody.rotation;
      }

      pin.pinGameObject = pinGameObject;
      pinGameObject.name = GetUniquePinName(onRigidbody, "Pin:" + onRigidbody.name);
      // Drive multiplier taken from the rig node for this bone; a node value of 0 keeps the base
      // of 1. Example: a multiplier of 2 with the default fields gives spring 40000, damper 2000
      // and maximum force 2000.
      float powerMultiplier = 1f; //base power
      //we should also check to see if there is a physics rig up the heirarchy, this will help the joint come to life faster if we are near by!
      if (bone != null)
      {
        if (bone.Root != null)
        {
          PhysicsRig rig = bone.Root.GetComponentInParent<PhysicsRig>();
          if (rig != null)
          {
            pin.rig = rig;
            PhysicsRigNode physicsRigNode = (PhysicsRigNode)rig.GetNodeByName(onRigidbody.name);
            if (physicsRigNode != null) //even though it should not be null, it could be - do a test on that bone to see if it has an implementation to a node!
            {
              if (physicsRigNode.PinPowerMultiplier != 0) //only set if non zeor?
              {
                powerMultiplier = physicsRigNode.PinPowerMultiplier;
              }
              rig.RegisterPin(pinGameObject, onRigidbody.name); //do this before body, because it will need to come alive
            }
          }
        }
      }

      // The pin must be kinematic so that moving its transform drives the joint rather than the
      // joint pushing the pin; a Rigidbody already on the prefab is reused.
      Rigidbody rb = pinGameObject.GetComponent<Rigidbody>();
      if (rb == null)
      {
        rb = pinGameObject.AddComponent<Rigidbody>();
      }
      rb.isKinematic = true;

      ConfigurableJoint joint = pinGameObject.gameObject.AddComponent<ConfigurableJoint>();
      pin.joint = joint;
      // Automatic anchor setup is off, so the connected anchor stays at the grab point in the
      // body's local space and the body is pulled by that point rather than by its centre.
      joint.autoConfigureConnectedAnchor = false;
      joint.connectedBody = onRigidbody;
      joint.connectedAnchor = onRigidbody.transform.InverseTransformPoint(atPosition);


      JointDrive drive = new JointDrive();
      drive.positionSpring = grabSpring * powerMultiplier;
      drive.positionDamper = grabDamper * powerMultiplier; //like drag
      drive.maximumForce = grabMaxForce * powerMultiplier; //wow - from like 1000N to almost 100,000 is kinda the difference, maybe those units are different!!!
      joint.xDrive = drive;
      joint.yDrive = drive;
      joint.zDrive = drive;

      //add it to the dictionary!
      //Control + Mouse - Grab - Sticky
      //Control + ! Mouse - Grab - Temporary 
      //! Control + Mouse - Normal
      //! Control + ! Mouse - Normal

      //Sticky + ! Control = nonTemporary
      //Sticky + Control = isTemporary
      //! Sticky + Control = isTemporary
      //! Sticky + ! Control = isTemporary

      //! Control or ! Sticky
      if (enableStickyPins == false || leftControlPressed == true || _controlsVisible == false)
      {
        // A pin is temporary when sticky pins are off, control is held, or controls are hidden; a
        // sticky pin needs sticky pins on, controls visible and control released.
        pin.isTemporary = true;
      }
      else
      {
        pin.isTemporary = false;
      }

      // Only sticky pins announce themselves through onPinCreated, and only when callbacks are
      // requested.
      pinGameObjectToPin.Add(pinGameObject, pin);
      if (pin.isTemporary == false && doCallbacks == true)
      {
        onPinCreated.Invoke(pin); //"fire and forget"
      }
      return pin;
    }

    public Pin CreatePinNonInteractive(Rigidbody onRigidbody, Vector3 atPosition, Vector3 connectedAnchor, string name)
    {
      // Creates a pin without events, then replaces the generated name and the hit-point anchor
      // with the given values. Whether it is temporary still depends on the current sticky,
      // control and visibility state.
      Pin pin = CreatePin(onRigidbody, atPosition, doCallbacks: false);
      pin.pinGameObject.name = name;
      pin.joint.connectedAnchor = connectedAnchor;
      return pin;
    }

    /// <summary>
    /// Does not remove the entry from pinGameObjectToPin. DestroyPinForGameObject removes it
    /// afterwards and DestroyAllPins clears the whole dictionary, so a new caller must do one of
    /// these itself.
    /// </summary>
    protected void DestroyPin(Pin pin, bool doCallbacks = true)
    {
      //while we are still alive
      if (pin.isTemporary == false && doCallbacks == true)
      {
        onPinWillBeDestroyed.Invoke(pin);
      }

      //here just to make sure that we clean up the memory on the physics rig if we were created with rig data
      Bone bone = pin.pinnedRigidbody.GetComponent<Bone>();
      if (bone != null)
      {
        if (bone.Root != null)
        {
          PhysicsRig rig = bone.Root.GetComponentInParent<PhysicsRig>();
          if (rig != null)
          {
            rig.DeregisterPin(pin.pinGameObject, pin.pinnedRigidbody.name); //register with that name - this was important
          }
        }
      }
      ReleasePinName(pin.pinnedRigidbody, pin.pinGameObject.name);
      Destroy(pin.joint);
      Destroy(pin.pinGameObject);

      // Only the pin's GameObject and joint are scheduled for destruction; the Pin record passed
      // to listeners keeps its fields.
      if (pin.isTemporary == false && doCallbacks == true)
      {
        onPinDestroyed.Invoke(pin); //allows load node to survive
      }
    }

    public void DestroyPinNonInteractive(Pin pin)
    {
      DestroyPin(pin, doCallbacks: false);
    }

    /// <summary>
    /// Returns true only when the object is a known pin key. The entry is removed after DestroyPin,
    /// so the record is still in the dictionary while its callbacks run.
    /// </summary>
    public bool DestroyPinForGameObject(GameObject pinGameObject, bool doCallbacks = true)
    {
      if (pinGameObject != null)
      {
        if (pinGameObjectToPin.TryGetValue(pinGameObject, out Pin pin))
        {
          DestroyPin(pin, doCallbacks);
          pinGameObjectToPin.Remove(pinGameObject);
          return true;

        }
      }
      return false;
    }

    /// <summary>
    /// Answers whether go is the pinned body of any pin, not whether it is a pin object, by
    /// scanning every entry.
    /// </summary>
    public bool HasPin(GameObject go)
    {
      if (go != null)
      {
        var pinGameObjectToPinEnum = pinGameObjectToPin.GetEnumerator();
        while (pinGameObjectToPinEnum.MoveNext())
        {
          if (pinGameObjectToPinEnum.Current.Value.pinnedRigidbody.gameObject == go)
          {
            return true;
          }
        }
      }
      return false;
    }

    /// <summary>
    /// Looks up by pin object; returns null for null input or for objects that are not pins.
    /// </summary>
    public Pin GetPin(GameObject pinGameObject)
    {
      if (pinGameObject != null)
      {
        if (pinGameObjectToPin.TryGetValue(pinGameObject, out Pin pin))
        {
          return pin;
        }
      }
      return null;
    }

    public static bool IsGameObjectPinned(GameObject go)
    {
      if (singleton != null)
      {
        return singleton.HasPin(go);
      }
      else
      {
        return false;
      }
    }

    /// <summary>
    /// Collects matching keys first, because DestroyPinForGameObject removes entries and would
    /// break the enumeration. Per-pin events fire for each sticky pin removed.
    /// </summary>
    public void DestroyPinsForPinnedGameObject(GameObject go)
    {
      if (go != null)
      {
        List<GameObject> toRemove = new List<GameObject>();
        foreach (var item in pinGameObjectToPin)
        {
          if (item.Value.pinnedRigidbody.gameObject == go)
          {
            toRemove.Add(item.Key);
          }
        }

        foreach (var remove in toRemove)
        {
          DestroyPinForGameObject(remove, true);
        }
      }
    }

    public static void DestroyAllPinsForPinnedGameObject(GameObject go)
    {
      if (singleton != null)
      {
        singleton.DestroyPinsForPinnedGameObject(go);
      }
    }

    /// <summary>
    /// Snapshots every pin, temporary ones included, into an array for the batch events. Each pin
    /// is then destroyed without per-pin events and the dictionary is cleared in one step.
    /// DestroyPin never touches the dictionary, so enumerating it meanwhile is fine.
    /// </summary>
    public void DestroyAllPins()
    {
      Pin[] pins = new Pin[pinGameObjectToPin.Count];
      pinGameObjectToPin.Values.CopyTo(pins, 0);
      onPinsWillBeDestroyed.Invoke(pins);
      var pinGameObjectToPinEnum = pinGameObjectToPin.GetEnumerator();
      while (pinGameObjectToPinEnum.MoveNext())
      {
        DestroyPin(pinGameObjectToPinEnum.Current.Value, false);
      }
      pinGameObjectToPin.Clear();
      onPinsDestroyed.Invoke(pins);
    }

    protected void DestroyAllPinsAction(InputAction.CallbackContext context)
    {
      if (UIUtilities.IsInputFieldActive())
      {
        return;
      }
      DestroyAllPins();
    }

    //syncs lineDrawer Points
    protected void SyncLineDrawer()
    {
      // Rebuilds the shared point list as segment pairs: the pin position, then the grab point on
      // the body mapped back to world space from the joint's connected anchor. Inactive pin
      // objects and pins whose body is null add no segment.
      if (lineDrawer != null)
      {
        lineDrawerPoints.Clear();
        var pinGameObjectToPinEnum = pinGameObjectToPin.GetEnumerator();
        while (pinGameObjectToPinEnum.MoveNext())
        {
          //anchor
          GameObject pinGameObject = pinGameObjectToPinEnum.Current.Key;
          if (pinGameObject.activeInHierarchy == true)
          {
            Pin pin = pinGameObjectToPinEnum.Current.Value;
            //pinned rigidbody
            Rigidbody pinnedRigidbody = pin.pinnedRigidbody;
            if (pinnedRigidbody != null)
            {
              lineDrawerPoints.Add(pinGameObject.transform.position);
              lineDrawerPoints.Add(pinnedRigidbody.transform.TransformPoint(pin.joint.connectedAnchor));
            }
          }
        }

        lineDrawer.Update();
      }
    }

    //toggle controls visibility
    protected void SyncControlsVisible()
    {
      // Adds or removes the control layer bits in each camera's culling mask and leaves every
      // other layer alone. Example: a mask of 0b11111 becomes 0b10111 when controls are hidden and
      // returns to 0b11111 when they are shown.
      if (mouseCamera != null)
      {
        if (_controlsVisible == true)
        {
          mouseCamera.cullingMask = mouseCamera.cullingMask | controlLayerMask.value;
        }
        else
        {
          mouseCamera.cullingMask = mouseCamera.cullingMask & ~controlLayerMask.value;
        }
      }

      if (xrCamera != null)
      {
        if (_controlsVisible == true)
        {
          xrCamera.cullingMask = xrCamera.cullingMask | controlLayerMask.value;
        }
        else
        {
          xrCamera.cullingMask = xrCamera.cullingMask & ~controlLayerMask.value;
        }
      }
    }

    public UnityEvent<InteractionSystem> OnControlsVisibleChanged
    {
      get
      {
        return _onControlsVisibleChanged;
      }
    }

    public bool ControlsVisible
    {
      get
      {
        return _controlsVisible;
      }
      set
      {
        // Only a real change updates the cameras and raises the event. Hiding controls also makes
        // new pins temporary in CreatePin and stops LateUpdate drawing pin lines.
        if (_controlsVisible != value)
        {
          _controlsVisible = value;
          SyncControlsVisible();
          _onControlsVisibleChanged.Invoke(this);
        }
      }
    }

    public void ToggleControlsVisible() //exposed
    {
      ControlsVisible = !_controlsVisible;
    }

    public void ToggleControlsVisibleAction(InputAction.CallbackContext context) //exposed
    {
      if (UIUtilities.IsInputFieldActive())
      {
        return;
      }
      ToggleControlsVisible();
    }

    /// <summary>
    /// OnEnable binds this to performed and the hide handler below to canceled of the same action,
    /// so holding that binding shows the controls and releasing it hides them.
    /// </summary>
    public void ShowControlsAction(InputAction.CallbackContext context)
    {
      if (UIUtilities.IsInputFieldActive())
      {
        return;
      }
      ControlsVisible = true;
    }

    public void HideControlsAction(InputAction.CallbackContext context)
    {
      if (UIUtilities.IsInputFieldActive())
      {
        return;
      }
      ControlsVisible = false;
    }


    public UnityEvent<InteractionSystem> OnCurrentHoverNameChanged
    {
      get
      {
        return _onCurrentHoverNameChanged;
      }
    }

    public string CurrentHoverName
    {
      get
      {
        return _currentHoverName;
      }
      set
      {
        // Only a change updates the label and raises the event. An empty string hides the
        // container; any other value, null included, shows it.
        if (_currentHoverName != value)
        {
          _currentHoverName = value;
          if (currentHoverNameContainer != null)
          {
            currentHoverNameContainer.gameObject.SetActive(_currentHoverName != "");
          }
          if (currentHoverNameText != null)
          {
            currentHoverNameText.text = _currentHoverName;
          }
          _onCurrentHoverNameChanged.Invoke(this);
        }
      }
    }

    public UnityEvent<InteractionSystem> OnCurrentHoverNameChangedLeft
    {
      get
      {
        return _onCurrentHoverNameChangedLeft;
      }
    }

    public string CurrentHoverNameLeft
    {
      get
      {
        return _currentHoverNameLeft;
      }
      set
      {
        // Same change-only behaviour as CurrentHoverName, set in Update from the left controller's
        // nearest overlap.
        if (_currentHoverNameLeft != value)
        {
          _currentHoverNameLeft = value;
          if (currentHoverNameContainerLeft != null)
          {
            currentHoverNameContainerLeft.gameObject.SetActive(_currentHoverNameLeft != "");
          }
          if (currentHoverNameTextLeft != null)
          {
            currentHoverNameTextLeft.text = _currentHoverNameLeft;
          }
          _onCurrentHoverNameChangedLeft.Invoke(this);
        }
      }
    }

    public UnityEvent<InteractionSystem> OnCurrentHoverNameChangedRight
    {
      get
      {
        return _onCurrentHoverNameChangedRight;
      }
    }

    public string CurrentHoverNameRight
    {
      get
      {
        return _currentHoverNameRight;
      }
      set
      {
        // Same change-only behaviour as CurrentHoverName, set in Update from the right
        // controller's nearest overlap.
        if (_currentHoverNameRight != value)
        {
          _currentHoverNameRight = value;
          if (currentHoverNameContainerRight != null)
          {
            currentHoverNameContainerRight.gameObject.SetActive(_currentHoverNameRight != "");
          }
          if (currentHoverNameTextRight != null)
          {
            currentHoverNameTextRight.text = _currentHoverNameRight;
          }
          _onCurrentHoverNameChangedRight.Invoke(this);
        }
      }
    }

    // VR START

    protected void FindControllerColliderOverlaps(Transform controller, ControllerOverlapState controllerOverlapState)
    {
      // Resets the state, then searches a sphere of radius controllerOverlapSize in two tiers:
      // control-layer colliders first and, only if none overlap, every collider whose rigidbody
      // lacks InteractionSystemIgnore. The nearest collider transform wins, compared by squared
      // distance against a starting bound of 100 * 100.
      controllerOverlapState.overlapIsControl = false;
      controllerOverlapState.currentOverlap = null;
      controllerOverlapState.controlOverlaps = Physics.OverlapSphere(controller.position, controllerOverlapSize, controlLayerMask); //only finds controls
      if (controllerOverlapState.controlOverlaps.Length > 0)
      {
        float shortestDistance = maxDistance * maxDistance;
        foreach (Collider overlap in controllerOverlapState.controlOverlaps)
        {
          float distance = (overlap.transform.position - controller.position).sqrMagnitude;
          if (distance < shortestDistance)
          {
            shortestDistance = distance;
            controllerOverlapState.overlapIsControl = true;
            controllerOverlapState.currentOverlap = overlap.attachedRigidbody;
          }
        }
      }
      else
      {
        // This sphere ignores the layer mask, but it is only reached when no control was in range.
        Collider[] overlaps = Physics.OverlapSphere(controller.position, controllerOverlapSize);
        float shortestDistance = maxDistance * maxDistance;
        foreach (Collider overlap in overlaps)
        {
          if (overlap.attachedRigidbody != null)
          {
            if (overlap.attachedRigidbody.GetComponent<InteractionSystemIgnore>() == null)
            {
              float distance = (overlap.transform.position - controller.position).sqrMagnitude;
              if (distance < shortestDistance)
              {
                shortestDistance = distance;
                controllerOverlapState.overlapIsControl = false;
                controllerOverlapState.currentOverlap = overlap.attachedRigidbody;
              }
            }
          }
        }
      }
    }

    protected void GrabLeftAction(InputAction.CallbackContext callbackContext)
    {
      // Controls and kinematic bodies are held directly: reparented under the controller, they
      // follow the hand rigidly. Dynamic bodies instead get a pin at the controller position, and
      // the pin is reparented so its joint pulls the body along.
      if (controllerOverlapStateLeft.currentOverlap != null)
      {
        dragGameObjectLeftIsControl = false;
        if ((controllerOverlapStateLeft.overlapIsControl == true) || (controllerOverlapStateLeft.currentOverlap.isKinematic == true))
        {
          // An object already held by the right hand is not taken; in that case dragGameObjectLeft
          // is left unchanged.
          if (controllerOverlapStateLeft.currentOverlap.gameObject != dragGameObjectRight)
          {
            dragGameObjectLeft = controllerOverlapStateLeft.currentOverlap.gameObject;
            if (controllerOverlapStateLeft.overlapIsControl == true)
            {
              dragGameObjectLeftIsControl = true;
              onControlGrabbed.Invoke(dragGameObjectLeft);
              onControlGrabbedLeft.Invoke(dragGameObjectLeft);
            }
            onGameObjectGrabbed.Invoke(dragGameObjectLeft);
            onGameObjectGrabbedLeft.Invoke(dragGameObjectLeft);
          }
        }
        else
        {
          // Grabbing through a pin raises none of the grabbed events here; CreatePin's
          // onPinCreated is the only notice, and only for sticky pins.
          Pin pin = CreatePin(controllerOverlapStateLeft.currentOverlap, leftController.position);
          dragGameObjectLeft = pin.pinGameObject;
          if (pin.isTemporary == true)
          {
            temporaryPinLeft = dragGameObjectLeft;
          }
          else
          {
            temporaryPinLeft = null;
          }
        }
        if (dragGameObjectLeft != null)
        {
          // The parent is saved before reparenting so release can put the object back; the
          // controller's renderer and canvas are hidden while it holds something.
          dragGameObjectLeftSaveParent = dragGameObjectLeft.transform.parent;
          dragGameObjectLeft.transform.SetParent(leftController);
          if (leftControllerRenderer != null)
          {
            leftControllerRenderer.enabled = false;
          }
          if (leftControllerCanvas != null)
          {
            leftControllerCanvas.enabled = false;
          }
        }
      }
    }

    protected void ReleaseLeftAction(InputAction.CallbackContext callbackContext)
    {
      // A temporary pin is destroyed and skips both the parent restore and the release events. Any
      // other held object goes back under its saved parent at the spot where the hand left it,
      // which is how a sticky pin stays in place.
      bool releasedTemporaryPin = false;
      if (temporaryPinLeft != null)
      {
        DestroyPinForGameObject(temporaryPinLeft);
        temporaryPinLeft = null;
        releasedTemporaryPin = true;
      }

      if (dragGameObjectLeft != null)
      {
        if (releasedTemporaryPin == false)
        {
          dragGameObjectLeft.transform.SetParent(dragGameObjectLeftSaveParent);
          if (dragGameObjectLeftIsControl == true)
          {
            onControlReleased.Invoke(dragGameObjectLeft);
            onControlReleasedLeft.Invoke(dragGameObjectLeft);
          }
          onGameObjectReleased.Invoke(dragGameObjectLeft);
          onGameObjectReleasedLeft.Invoke(dragGameObjectLeft);
        }
        // In both cases the held reference is cleared and the controller visuals are shown again.
        dragGameObjectLeft = null;
        if (leftControllerRenderer != null)
        {
          leftControllerRenderer.enabled = true;
        }
        if (leftControllerCanvas != null)
        {
          leftControllerCanvas.enabled = true;
        }
      }
    }


    /// <summary>
    /// Mirror of GrabLeftAction for the right controller; it refuses an object the left hand
    /// already holds.
    /// </summary>
    protected void GrabRightAction(InputAction.CallbackContext callbackContext)
    {
      if (controllerOverlapStateRight.currentOverlap != null)
      {
        dragGameObjectRightIsControl = false;
        if ((controllerOverlapStateRight.overlapIsControl == true) || (controllerOverlapStateRight.currentOverlap.isKinematic == true))
        {
          if (controllerOverlapStateRight.currentOverlap.gameObject != dragGameObjectLeft)
          {
            dragGameObjectRight = controllerOverlapStateRight.currentOverlap.gameObject;
            if (controllerOverlapStateRight.overlapIsControl == true)
            {
              dragGameObjectRightIsControl = true;
              onControlGrabbed.Invoke(dragGameObjectRight);
              onControlGrabbedRight.Invoke(dragGameObjectRight);
            }
            onGameObjectGrabbed.Invoke(dragGameObjectRight);
            onGameObjectGrabbedRight.Invoke(dragGameObjectRight);
          }
        }
        else
        {
          Pin pin = CreatePin(controllerOverlapStateRight.currentOverlap, rightController.position);
          dragGameObjectRight = pin.pinGameObject;
          if (pin.isTemporary == true)
          {
            temporaryPinRight = dragGameObjectRight;
          }
          else
          {
            temporaryPinRight = null;
          }
        }
        if (dragGameObjectRight != null)
        {
          dragGameObjectRightSaveParent = dragGameObjectRight.transform.parent;
          dragGameObjectRight.transform.SetParent(rightController);
          if (rightControllerRenderer != null)
          {
            rightControllerRenderer.enabled = false;
          }
          if (rightControllerCanvas != null)
          {
            rightControllerCanvas.enabled = false;
          }
        }
      }
    }

    /// <summary>
    /// Mirror of ReleaseLeftAction for the right controller.
    /// </summary>
    protected void ReleaseRightAction(InputAction.CallbackContext callbackContext)
    {
      bool releasedTemporaryPin = false;
      if (temporaryPinRight != null)
      {
        DestroyPinForGameObject(temporaryPinRight);
        temporaryPinRight = null;
        releasedTemporaryPin = true;
      }

      if (dragGameObjectRight != null)
      {
        if (releasedTemporaryPin == false)
        {
          dragGameObjectRight.transform.SetParent(dragGameObjectRightSaveParent);
          if (dragGameObjectRightIsControl == true)
          {
            onControlReleased.Invoke(dragGameObjectRight);
            onControlReleasedRight.Invoke(dragGameObjectRight);
          }
          onGameObjectReleased.Invoke(dragGameObjectRight);
          onGameObjectReleasedRight.Invoke(dragGameObjectRight);
        }
        dragGameObjectRight = null;
        if (rightControllerRenderer != null)
        {
          rightControllerRenderer.enabled = true;
        }
        if (rightControllerCanvas != null)
        {
          rightControllerCanvas.enabled = true;
        }
      }
    }

    /// <summary>
    /// Selects the nearest overlapped rigidbody's object; unlike mouse selection, it sends nothing
    /// when the hand touches nothing.
    /// </summary>
    protected void SelectLeftAction(InputAction.CallbackContext context)
    {
      if (controllerOverlapStateLeft.currentOverlap != null)
      {
        onGameObjectSelect?.Invoke(controllerOverlapStateLeft.currentOverlap.gameObject);
      }
    }

    protected void SelectRightAction(InputAction.CallbackContext context)
    {
      if (controllerOverlapStateRight.currentOverlap != null)
      {
        onGameObjectSelect?.Invoke(controllerOverlapStateRight.currentOverlap.gameObject);
      }
    }

    /// <summary>
    /// Tries only this frame's control overlaps, in the order returned, and stops at the first one
    /// that was a pin object. Other controls are passed over because DestroyPinForGameObject
    /// returns false for them.
    /// </summary>
    protected void DestroyPinUnderLeftController()
    {
      foreach (Collider overlap in controllerOverlapStateLeft.controlOverlaps)
      {
        if (overlap.attachedRigidbody != null)
        {
          if (DestroyPinForGameObject(overlap.attachedRigidbody.gameObject) == true)
          {
            break;
          }
        }
      }
    }

    protected void DestroyPinUnderLeftControllerAction(InputAction.CallbackContext context)
    {
      DestroyPinUnderLeftController();
    }

    /// <summary>
    /// Same as the left version, using the right controller's overlap state.
    /// </summary>
    protected void DestroyPinUnderRightController()
    {
      foreach (Collider overlap in controllerOverlapStateRight.controlOverlaps)
      {
        if (overlap.attachedRigidbody != null)
        {
          if (DestroyPinForGameObject(overlap.attachedRigidbody.gameObject) == true)
          {
            break;
          }
        }
      }
    }

    protected void DestroyPinUnderRightControllerAction(InputAction.CallbackContext context)
    {
      DestroyPinUnderRightController();
    }
    // VR END

    protected void MouseButton0Performed(InputAction.CallbackContext context)
    {
      mouseButton0Down = true;
    }

    protected void MouseButton0Cancelled(InputAction.CallbackContext context)
    {
      // Cancel raises the release edge and ends the press, whether or not a hold was ever
      // recognised.
      mouseButton0Up = true;
      mouseButton0Pressed = false;
    }

    protected void MouseButton0HoldPerformed(InputAction.CallbackContext context)
    {
      // The hold action is what starts a drag: Hold is the one-frame edge ProcessMouseInteraction
      // checks, and Pressed records the ongoing press.
      mouseButton0Hold = true;
      mouseButton0Pressed = true;
    }

    protected void MouseButton0TapPerformed(InputAction.CallbackContext context)
    {
      // A tap selects right away from the callback, using the raycast results left by the last
      // Update.
      SelectObjectUnderMouse();
    }

    protected void MouseButton1Performed(InputAction.CallbackContext context)
    {
      mouseButton1Down = true;
      mouseButton1Pressed = true;
    }

    protected void MouseButton1Cancelled(InputAction.CallbackContext context)
    {
      mouseButton1Up = true;
      mouseButton1Pressed = false;
    }

    //process and procout mouse down
    protected void MouseButton2Performed(InputAction.CallbackContext context)
    {
      mouseButton2Down = true;
      mouseButton2Pressed = true;
    }

    protected void MouseButton2Cancelled(InputAction.CallbackContext context)
    {
      mouseButton2Up = true;
      mouseButton2Pressed = false;
    }

    protected void LeftControlPerformed(InputAction.CallbackContext context)
    {
      if (UIUtilities.IsInputFieldActive())
      {
        return;
      }
      // A press is ignored while a text field is focused, but release always clears the flag, so
      // typing cannot leave a modifier stuck on; shift below works the same way.
      leftControlPressed = true;
    }

    protected void LeftControlCancelled(InputAction.CallbackContext context)
    {
      leftControlPressed = false;
    }

    protected void LeftShiftPerformed(InputAction.CallbackContext context)
    {
      if (UIUtilities.IsInputFieldActive())
      {
        return;
      }
      leftShiftPressed = true;
    }

    protected void LeftShiftCancelled(InputAction.CallbackContext context)
    {
      leftShiftPressed = false;
    }

    //method to process input
    protected void ProcessBaseInteraction()
    {
      // Samples pointer position, delta and scroll once per frame for the rest of the mouse pass.
      if (useInputSystem == true)
      {
        if (mousePositionActionReference != null)
        {
          mousePosition = mousePositionActionReference.action.ReadValue<Vector2>();
        }
        if (mouseChangeActionReference != null)
        {
          mouseChange = mouseChangeActionReference.action.ReadValue<Vector2>();
        }

        if (mouseScrollActionReference != null)
        {
          mouseScroll = mouseScrollActionReference.action.ReadValue<Vector2>();
        }
      }

      // applicationWasFocused still holds last frame's value here. The first focused frame after a
      // focus loss therefore drops its delta, and so it does not turn the view by motion from
      // before focus returned.
      if (applicationWasFocused == false) //similar to MouseUtilities - we are freezing mouse mightion while the focus while zero out movement data
      {
        mouseChange = Vector2.zero;
      }
    }

    protected void ResetBaseInteraction()
    {
      // Clears only the edge flags at the end of each mouse pass; Pressed flags last across frames
      // until their cancel callbacks.
      mouseButton0Down = false;
      mouseButton0Up = false;
      mouseButton0Hold = false;
      mouseButton1Down = false;
      mouseButton1Up = false;
      mouseButton2Down = false;
      mouseButton2Up = false;
    }

    //finds the drag axes used for constrained rigidbody drag
    protected void DetermineDragAxisFromDragGameObjectMouse()
    {
      // Chooses, once per drag, which local axis of the dragged object each mouse direction
      // rotates about. Vertical motion uses the axis nearest the camera's left, horizontal motion
      // the one nearest camera up, and twist the one nearest the direction toward the viewer.
      // Fixing them at grab time keeps the mapping stable while the object turns.
      Vector3 mouseRight = mouseCamera.transform.right;
      Vector3 mouseUp = mouseCamera.transform.up;
      Vector3 mouseForward = mouseCamera.transform.forward;

      Vector3 axisRight = dragGameObjectMouse.transform.right;
      Vector3 axisUp = dragGameObjectMouse.transform.up;
      Vector3 axisForward = dragGameObjectMouse.transform.forward;

      dragUpDownAxis = GetBestAlignedAxis(-mouseRight, axisRight, axisUp, axisForward);
      dragRightLeftAxis = GetBestAlignedAxis(mouseUp, axisRight, axisUp, axisForward);
      dragTwistAxis = GetBestAlignedAxis(-mouseForward, axisRight, axisUp, axisForward);
    }

    //creates joint constraint
    protected void CreatePinControlFromMouseRaycast(RaycastHit hit)
    {
      if (hit.rigidbody != null)
      {
        // A temporary pin raises only the generic grab events. A sticky pin is treated as a
        // control: it raises the control grab events now and the control release events later.
        Pin pin = CreatePin(hit.rigidbody, hit.point);
        dragGameObjectMouse = pin.pinGameObject;
        //setup for callback
        if (pin.isTemporary == true)
        {
          temporaryPinMouse = dragGameObjectMouse;
          onGameObjectGrabbed.Invoke(dragGameObjectMouse); //temporary grab (not control, this is so each application can use temporary grabs in their own way)
          onGameObjectGrabbedMouse.Invoke(dragGameObjectMouse);
        }
        else
        {
          temporaryPinMouse = null;
          dragGameObjectMouseIsControl = true;
          onControlGrabbed.Invoke(dragGameObjectMouse);
          onControlGrabbedMouse.Invoke(dragGameObjectMouse);
          onGameObjectGrabbed.Invoke(dragGameObjectMouse);
          onGameObjectGrabbedMouse.Invoke(dragGameObjectMouse);
        }

        DetermineDragAxisFromDragGameObjectMouse();
      }
    }

    protected void DestroyPinUnderMouse()
    {
      // Walks only the control-layer hits from the last raycast, in the unordered order RaycastAll
      // returns them, and stops at the first hit that was a pin object.
      foreach (RaycastHit hit in controlHits)
      {
        if (DestroyPinForGameObject(hit.rigidbody.gameObject) == true)
        {
          break; //only destroy one
        }
      }
    }

    protected void DestroyPinUnderMouseAction(InputAction.CallbackContext context)
    {
      if (UIUtilities.IsInputFieldActive())
      {
        return;
      }
      DestroyPinUnderMouse();
    }

    //starts the drag
    protected void StartDragMouseKinematic(RaycastHit hit)
    {
      // Kinematic bodies are moved by transform, so no pin is made and only the generic grab
      // events fire; the caller has already cleared dragGameObjectMouseIsControl.
      dragGameObjectMouse = hit.rigidbody.gameObject;
      onGameObjectGrabbed.Invoke(dragGameObjectMouse);
      onGameObjectGrabbedMouse.Invoke(dragGameObjectMouse);
      DetermineDragAxisFromDragGameObjectMouse();
    }

    //raycast and start an axis constrained drag, or joint contrained drag
    protected void TryGrabRigidbodyMouse(RaycastHit hit)
    {
      if (hit.rigidbody != null)
      {
        // Depth is measured along camera forward rather than along the ray, so it matches the
        // plane MoveDragObjectMouse rebuilds each frame.
        mouseDownDistance = Vector3.Dot(hit.point - mouseCamera.transform.position, mouseCamera.transform.forward); //need to also drag constraint to camera!
        mouseDownLastWorldPosition = hit.point;
        if (hit.rigidbody.isKinematic == true)
        {
          StartDragMouseKinematic(hit);
        }
        else
        {
          CreatePinControlFromMouseRaycast(hit);
        }
      }
    }

    //moves the grabbed object
    protected void MoveDragObjectMouse(Ray ray)
    {
      if (dragGameObjectMouse != null)
      {
        // The pointer ray meets a camera-facing plane at the grab depth. The plane is rebuilt from
        // the current camera pose every frame, so the grabbed point keeps its depth even while the
        // camera flies. If the ray misses the plane, the last position is reused and the object
        // stays put.
        Plane mouseDownPlane = new Plane(-mouseCamera.transform.forward, mouseCamera.transform.position + mouseCamera.transform.forward * mouseDownDistance);
        float distance;
        Vector3 mouseWorld = mouseDownLastWorldPosition;
        if (mouseDownPlane.Raycast(ray, out distance))
        {
          mouseWorld = ray.origin + ray.direction * distance;
        }


        // Shift rotates the object about its own position instead of moving it, at 0.2 degrees per
        // unit of mouse delta.
        if (leftShiftPressed == true)
        {
          dragGameObjectMouse.transform.RotateAround(dragGameObjectMouse.transform.position, GetAxis(dragGameObjectMouse.transform, dragUpDownAxis), mouseChange.y * -0.2f); //up/down
          if (leftControlPressed == true)
          {
            dragGameObjectMouse.transform.RotateAround(dragGameObjectMouse.transform.position, GetAxis(dragGameObjectMouse.transform, dragTwistAxis), mouseChange.x * 0.2f); //twist
          }
          else
          {
            dragGameObjectMouse.transform.RotateAround(dragGameObjectMouse.transform.position, GetAxis(dragGameObjectMouse.transform, dragRightLeftAxis), mouseChange.x * -0.2f); //left-right
          }
        }
        else
        {
          // Only the change since the last frame is applied, so the offset between the grab point
          // and the object's origin is kept. Example: last point (0, 1, 5) and new point (0.2, 1,
          // 5) move the object 0.2 along X.
          Vector3 change = mouseWorld - mouseDownLastWorldPosition;
          dragGameObjectMouse.transform.position += change; //not good/native enough for physics engine
        }
        // Updated during rotation too, so releasing shift mid-drag does not make the object jump.
        mouseDownLastWorldPosition = mouseWorld;
      }
    }

    protected void FindRaycastHitsUnderMousePointer()
    {
      // Raycasts the control layer first. Only when no control is hit does it cast against
      // everything and keep the nearest hit on a rigidbody without InteractionSystemIgnore.
      // RaycastAll returns hits unordered, hence the manual nearest search starting from
      // maxDistance.
      currentMouseRay = mouseCamera.ScreenPointToRay(mousePosition);
      didHitControl = false;
      didHitRigidbody = false;
      controlHits = Physics.RaycastAll(currentMouseRay, maxDistance, controlLayerMask); //only accept controls
      if (controlHits.Length > 0)
      {
        float closestDistance = maxDistance;
        foreach (RaycastHit hit in controlHits)
        {
          if (hit.distance < closestDistance)
          {
            closestDistance = hit.distance;
            didHitControl = true;
            controlHit = hit;
            // The hover name is set each time a nearer hit is found, so with several hits its
            // change event can fire more than once in one frame.
            CurrentHoverName = controlHit.rigidbody.name;
          }
        }
      }
      else
      {
        rigidbodyHits = Physics.RaycastAll(currentMouseRay, maxDistance); //accept all rigidbodies
        float closestDistance = maxDistance;
        foreach (RaycastHit hit in rigidbodyHits)
        {
          if (hit.rigidbody != null)
          {
            if (hit.rigidbody.GetComponent<InteractionSystemIgnore>() == null) //we are not to ignore - we did have a rigidbody for this to count as a hit
            {
              if (hit.distance < closestDistance)
              {
                closestDistance = hit.distance;
                didHitRigidbody = true;
                rigidbodyHit = hit;
                CurrentHoverName = rigidbodyHit.rigidbody.name;
              }
            }
          }
        }
      }

      // When nothing is hit, the empty string clears the hover label and hides its container.
      if ((didHitControl == false) && (didHitRigidbody == false))
      {
        CurrentHoverName = "";
      }
      currentHoverNameDebug = CurrentHoverName;
    }

    protected void ProcessAutoRotate()
    {
      // Called from Update before the focus check, so the view keeps spinning while the
      // application is in the background. It yaws about world up through the focus point and is
      // paused during free-look.
      if ((mouseCamera != null) && (mouseCamera.gameObject.activeInHierarchy == true))
      {
        if (_freeLookMode == false)
        {
          if (autoRotateAroundFocusPoint == true)
          {
            //rotate around origin of mouse camera
            Vector3 pos = focusPoint;

            mouseCamera.transform.RotateAround(pos, Vector3.up, autoRotateSpeed * Time.deltaTime);
          }
        }
      }
    }

    //method to process logic for mouse
    protected void ProcessMouseInteraction()
    {
      // Free-look suspends all pointer interaction here: no UI test, grab, orbit, pan or zoom.
      // ProcessMovementMouse turns the camera instead.
      if (_freeLookMode == false)
      {
        // The pointer counts as over UI unless the UI object under it carries
        // InteractionSystemIgnore; any case where that cannot be checked is treated as over UI.
        if ((eventSystem != null) && (eventSystem.IsPointerOverGameObject() == true))
        {
          InputSystemUIInputModule input = eventSystem.currentInputModule as InputSystemUIInputModule;
          if (input != null)
          {
            RaycastResult raycastResult = input.GetLastRaycastResult(Mouse.current.deviceId);

            //if there is a positive raycastResult, then we are hovering over UI, let's continue to ignore that
            if (raycastResult.isValid == true)
            {
              if (raycastResult.gameObject != null)
              {
                if (raycastResult.gameObject.GetComponent<InteractionSystemIgnore>() != null)
                {
                  pointerOverUI = false;
                }
                else
                {
                  pointerOverUI = true;
                }
              }
              else
              {
                pointerOverUI = true;
              }
            }
            else
            {
              pointerOverUI = true;
            }
          }
          else
          {
            pointerOverUI = true;
          }
        }
        else
        {
          pointerOverUI = false;
        }

        //pinned/controls
        if (mouseButton0Down == true)
        {
          // A press records the hit under the pointer, controls first. Pressing over UI or empty
          // space clears it, so a later hold grabs nothing.
          hasPotentialMouseRaycastHit = false;
          if (pointerOverUI == false)
          {
            if (didHitControl == true)
            {
              hasPotentialMouseRaycastHit = true;
              potentialMouseRaycastHitIsControl = true;
              potentialMouseRaycastHit = controlHit;
            }
            else if (didHitRigidbody == true)
            {
              hasPotentialMouseRaycastHit = true;
              potentialMouseRaycastHitIsControl = false;
              potentialMouseRaycastHit = rigidbodyHit;
            }
          }
        }

        // Starts the grab. A control is dragged directly and counts as a control for events; a
        // plain rigidbody goes through TryGrabRigidbodyMouse, which picks a direct kinematic drag
        // or a pin.
        if (mouseButton0Hold == true && hasPotentialMouseRaycastHit == true)
        {
          dragGameObjectMouseIsControl = false;
          if (potentialMouseRaycastHitIsControl == true)
          {
            mouseDownDistance = Vector3.Dot(potentialMouseRaycastHit.point - mouseCamera.transform.position, mouseCamera.transform.forward); //need to also drag constraint to camera!
            mouseDownLastWorldPosition = potentialMouseRaycastHit.point;
            dragGameObjectMouse = potentialMouseRaycastHit.rigidbody.gameObject;
            dragGameObjectMouseIsControl = true;
            onControlGrabbed.Invoke(dragGameObjectMouse);
            onControlGrabbedMouse.Invoke(dragGameObjectMouse);
            onGameObjectGrabbed.Invoke(dragGameObjectMouse);
            onGameObjectGrabbedMouse.Invoke(dragGameObjectMouse);
            DetermineDragAxisFromDragGameObjectMouse();
          }
          else
          {
            TryGrabRigidbodyMouse(potentialMouseRaycastHit);
          }
        }

        //move mouse drag object
        MoveDragObjectMouse(currentMouseRay);

        // On release, a temporary pin is destroyed and the control release events are skipped, but
        // the generic release events still fire with the pin object as their argument.
        if (mouseButton0Up == true)
        {
          bool releasedTemporaryPin = false;
          if (temporaryPinMouse != null)
          {
            DestroyPinForGameObject(temporaryPinMouse);
            temporaryPinMouse = null;
            releasedTemporaryPin = true;
          }
          hasPotentialMouseRaycastHit = false;
          if (dragGameObjectMouse != null)
          {
            if (releasedTemporaryPin == false && dragGameObjectMouseIsControl == true)
            {
              onControlReleased.Invoke(dragGameObjectMouse);
              onControlReleasedMouse.Invoke(dragGameObjectMouse);
            }
            onGameObjectReleased.Invoke(dragGameObjectMouse);
            onGameObjectReleasedMouse.Invoke(dragGameObjectMouse);
            dragGameObjectMouse = null;
          }
        }

        // Control plus right click moves the focus to the exact hit point without moving the
        // camera.
        if (pointerOverUI == false && leftControlPressed == true && mouseButton1Down == true)
        {
          if (didHitControl == true)
          {
            SetFocusPoint(controlHit.point);
          }
          else if (didHitRigidbody == true)
          {
            SetFocusPoint(rigidbodyHit.point);
          }
        }

        // Right drag orbits the camera about the focus point at 0.2 degrees per unit of delta; yaw
        // is skipped while auto-rotate is on, leaving pitch only.
        if (mouseButton1Pressed == true)
        {
          //rotate around origin of mouse camera
          Vector3 pos = focusPoint;
          if (autoRotateAroundFocusPoint == false)
          {
            mouseCamera.transform.RotateAround(pos, Vector3.up, mouseChange.x * 0.2f);
          }
          mouseCamera.transform.RotateAround(pos, mouseCamera.transform.right, -mouseChange.y * 0.2f);
        }

        if (mouseButton2Pressed == true)
        {
          // Middle drag pans the camera and the focus point together, scaled by the focus depth,
          // which therefore stays the same. Example: depth 2.5 and a delta of 100 on X move both
          // 0.25 units to the camera's left.
          Vector3 changeXDir = (mouseChange.x * -0.001f * focusPlaneDistance) * mouseCamera.transform.right;
          Vector3 changeYDir = (mouseChange.y * -0.001f * focusPlaneDistance) * mouseCamera.transform.up;

          Vector3 move = changeXDir + changeYDir;
          focusPoint += move;
          if (focusPointTransform != null)
          {
            focusPointTransform.position = focusPoint; //the mouse camera tracks this point or you can just use the point by itself
          }
          mouseCamera.transform.position += move;
        }

        // Scroll zoom needs a magnitude above 0.5 and is skipped on the first frame after focus
        // returns.
        if (pointerOverUI == false && applicationWasFocused == true)
        {
          if (mouseScroll.y > 0.5f || mouseScroll.y < -0.5f)
          {
            // With control held, the zoom target first moves to the hit under the pointer, or to a
            // point 2.5 units along the pointer ray when nothing is hit.
            if (leftControlPressed == true)
            {
              if (didHitControl == true)
              {
                SetFocusPoint(controlHit.point);
              }
              else if (didHitRigidbody == true)
              {
                SetFocusPoint(rigidbodyHit.point);
              }
              else
              {
                focusPoint = currentMouseRay.origin + currentMouseRay.direction * 2.5f;
                if (focusPointTransform != null)
                {
                  focusPointTransform.position = focusPoint; //the mouse camera tracks this point or you can just use the point by itself
                }
                focusPlaneDistance = 2.5f;
              }
            }
            //mouse scroll has gotta be normlized per OS - this is 15 on Windows and 0.5 on Mac...
            Vector3 difference = focusPoint - mouseCamera.transform.position;
            // Moves the camera toward the focus point by 5% of the current distance per unit of
            // scroll, so each step gets shorter as the camera closes in. Example: distance 10 and
            // scroll 1 move the camera 0.5 closer; a scroll of 20 would land exactly on the focus
            // point. The depth is recomputed afterwards.
            float magnitude = difference.magnitude;
            mouseCamera.transform.position += difference.normalized * mouseScroll.y * 0.05f * magnitude;
            focusPlaneDistance = Vector3.Dot(focusPoint - mouseCamera.transform.position, mouseCamera.transform.forward);
          }
        }
      }
    }

    protected void ProcessKeyboardInteractionLegacy()
    {
    }

    //unity methods
    void Awake()
    {
      // Creates the pin dictionary and the per-hand overlap state before OnEnable attaches any
      // callback that uses them. It then caches controller visuals, resets the focus 2.5 units
      // ahead and applies the starting control visibility.
      singleton = this;

      pinGameObjectToPin = new Dictionary<GameObject, Pin>();
      toRemove = new List<GameObject>();

      if (leftController != null)
      {
        leftControllerRenderer = leftController.GetComponentInChildren<Renderer>();
        leftControllerCanvas = leftController.GetComponentInChildren<Canvas>();
      }

      if (rightController != null)
      {
        rightControllerRenderer = rightController.GetComponentInChildren<Renderer>();
        rightControllerCanvas = rightController.GetComponentInChildren<Canvas>();
      }

      controllerOverlapStateLeft = new ControllerOverlapState();
      controllerOverlapStateRight = new ControllerOverlapState();

      if (pinLineMaterial != null)
      {
        lineDrawerPoints = new List<Vector3>();
        lineDrawer = new LineDrawer(LineDrawer.LineType.Lines, lineDrawerPoints, pinLineMaterial);
      }
      ResetFocusPoint();
      ControlsVisible = startingControlsVisible;
    }

    //added for input system
    void OnEnable()
    {
      // Enables each assigned action and attaches its handlers. Actions that only carry values,
      // such as pointer position, scroll and the movement axes, are just enabled and then polled
      // each frame.
      if (useInputSystem == true)
      {
        didUseInputSystem = true;
        if (mouseChangeActionReference != null)
        {
          mouseChangeActionReference.action.Enable();
        }

        if (mousePositionActionReference != null)
        {
          mousePositionActionReference.action.Enable();
        }

        if (mouseButton0ActionReference != null)
        {
          mouseButton0ActionReference.action.Enable();
          mouseButton0ActionReference.action.performed += MouseButton0Performed;
          mouseButton0ActionReference.action.canceled += MouseButton0Cancelled;
        }

        if (mouseButton0HoldActionReference != null)
        {
          mouseButton0HoldActionReference.action.Enable();
          mouseButton0HoldActionReference.action.performed += MouseButton0HoldPerformed;
        }

        if (mouseButton0TapActionReference != null)
        {
          mouseButton0TapActionReference.action.Enable();
          mouseButton0TapActionReference.action.performed += MouseButton0TapPerformed;
        }

        if (mouseButton1ActionReference != null)
        {
          mouseButton1ActionReference.action.Enable();
          mouseButton1ActionReference.action.performed += MouseButton1Performed;
          mouseButton1ActionReference.action.canceled += MouseButton1Cancelled;
        }

        if (mouseButton2ActionReference != null)
        {
          mouseButton2ActionReference.action.Enable();
          mouseButton2ActionReference.action.performed += MouseButton2Performed;
          mouseButton2ActionReference.action.canceled += MouseButton2Cancelled;
        }

        if (mouseScrollActionReference != null)
        {
          mouseScrollActionReference.action.Enable();
        }

        if (leftControlActionReference != null)
        {
          leftControlActionReference.action.Enable();
          leftControlActionReference.action.performed += LeftControlPerformed;
          leftControlActionReference.action.canceled += LeftControlCancelled;
        }

        if (leftShiftActionReference != null)
        {
          leftShiftActionReference.action.Enable();
          leftShiftActionReference.action.performed += LeftShiftPerformed;
          leftShiftActionReference.action.canceled += LeftShiftCancelled;
        }

        if (moveBackwardForwardActionReference != null)
        {
          moveBackwardForwardActionReference.action.Enable();
        }

        if (moveLeftRightActionReference != null)
        {
          moveLeftRightActionReference.action.Enable();
        }

        if (moveDownUpActionReference != null)
        {
          moveDownUpActionReference.action.Enable();
        }

        if (moveBackwardForwardXRActionReference != null)
        {
          moveBackwardForwardXRActionReference.action.Enable();
        }

        if (moveLeftRightXRActionReference != null)
        {
          moveLeftRightXRActionReference.action.Enable();
        }

        if (moveDownUpXRActionReference != null)
        {
          moveDownUpXRActionReference.action.Enable();
        }

        if (turnLeftRightXRActionReference != null)
        {
          turnLeftRightXRActionReference.action.Enable();
        }

        if (toggleControlsActionReference != null)
        {
          toggleControlsActionReference.action.Enable();
          toggleControlsActionReference.action.performed += ToggleControlsVisibleAction;
        }

        if (controlsVisibleActionReference != null)
        {
          controlsVisibleActionReference.action.Enable();
          controlsVisibleActionReference.action.performed += ShowControlsAction;
          controlsVisibleActionReference.action.canceled += HideControlsAction;
        }

        if (destroyPinUnderMouseActionReference != null)
        {
          destroyPinUnderMouseActionReference.action.Enable();
          destroyPinUnderMouseActionReference.action.performed += DestroyPinUnderMouseAction;
        }

        if (destroyAllPinsActionReference != null)
        {
          destroyAllPinsActionReference.action.Enable();
          destroyAllPinsActionReference.action.performed += DestroyAllPinsAction;
        }

        if (focusOnPointActionReference != null)
        {
          focusOnPointActionReference.action.Enable();
          focusOnPointActionReference.action.performed += FocusOnPointUnderMouseAction;
        }

        if (resetFocusActionReference != null)
        {
          resetFocusActionReference.action.Enable();
          resetFocusActionReference.action.performed += ResetFocusPointAction;
        }

        if (toggleFreeLookModeActionReference != null)
        {
          toggleFreeLookModeActionReference.action.Enable();
          toggleFreeLookModeActionReference.action.performed += ToggleFreeLookModeAction;
        }

        if (grabLeftActionReference != null)
        {
          grabLeftActionReference.action.Enable();
          // Each hand's grab and release share one action: performed grabs and canceled releases.
          grabLeftActionReference.action.performed += GrabLeftAction;
          grabLeftActionReference.action.canceled += ReleaseLeftAction;
        }

        if (grabRightActionReference != null)
        {
          grabRightActionReference.action.Enable();
          grabRightActionReference.action.performed += GrabRightAction;
          grabRightActionReference.action.canceled += ReleaseRightAction;
        }

        if (selectLeftActionReference != null)
        {
          selectLeftActionReference.action.Enable();
          selectLeftActionReference.action.performed += SelectLeftAction;
        }

        if (selectRightActionReference != null)
        {
          selectRightActionReference.action.Enable();
          selectRightActionReference.action.performed += SelectRightAction;
        }

        if (destroyPinUnderLeftControllerActionReference != null)
        {
          destroyPinUnderLeftControllerActionReference.action.Enable();
          destroyPinUnderLeftControllerActionReference.action.performed += DestroyPinUnderLeftControllerAction;
        }

        if (destroyPinUnderRightControllerActionReference != null)
        {
          destroyPinUnderRightControllerActionReference.action.Enable();
          destroyPinUnderRightControllerActionReference.action.performed += DestroyPinUnderRightControllerAction;
        }

        if (leftXRControllerTrackingActionReference != null)
        {
          leftXRControllerTrackingActionReference.action.Enable();
        }

        if (leftXRControllerPositionActionReference != null)
        {
          leftXRControllerPositionActionReference.action.Enable();
        }

        if (leftXRControllerRotationActionReference != null)
        {
          leftXRControllerRotationActionReference.action.Enable();
        }

        if (rightXRControllerTrackingActionReference != null)
        {
          rightXRControllerTrackingActionReference.action.Enable();
        }

        if (rightXRControllerPositionActionReference != null)
        {
          rightXRControllerPositionActionReference.action.Enable();
        }

        if (rightXRControllerRotationActionReference != null)
        {
          rightXRControllerRotationActionReference.action.Enable();
        }
      }
    }

    //added for input system
    void OnDisable()
    {
      // Runs only if OnEnable actually subscribed, and removes the same handlers, so re-enabling
      // does not attach them twice.
      if (didUseInputSystem == true)
      {
        if (mouseChangeActionReference != null)
        {
          mouseChangeActionReference.action.Disable();
        }

        if (mousePositionActionReference != null)
        {
          mousePositionActionReference.action.Disable();
        }

        if (mouseButton0ActionReference != null)
        {
          mouseButton0ActionReference.action.Disable();
          mouseButton0ActionReference.action.performed -= MouseButton0Performed;
          mouseButton0ActionReference.action.canceled -= MouseButton0Cancelled;
        }

        if (mouseButton0HoldActionReference != null)
        {
          mouseButton0HoldActionReference.action.Disable();
          mouseButton0HoldActionReference.action.performed -= MouseButton0HoldPerformed;
        }

        if (mouseButton0TapActionReference != null)
        {
          mouseButton0TapActionReference.action.Disable();
          mouseButton0TapActionReference.action.performed -= MouseButton0TapPerformed;
        }

        if (mouseButton1ActionReference != null)
        {
          mouseButton1ActionReference.action.Disable();
          mouseButton1ActionReference.action.performed -= MouseButton1Performed;
          mouseButton1ActionReference.action.canceled -= MouseButton1Cancelled;
        }

        if (mouseButton2ActionReference != null)
        {
          mouseButton2ActionReference.action.Disable();
          mouseButton2ActionReference.action.performed -= MouseButton2Performed;
          mouseButton2ActionReference.action.canceled -= MouseButton2Cancelled;
        }

        if (mouseScrollActionReference != null)
        {
          mouseScrollActionReference.action.Disable();
        }

        if (leftControlActionReference != null)
        {
          leftControlActionReference.action.Disable();
          leftControlActionReference.action.performed -= LeftControlPerformed;
          leftControlActionReference.action.canceled -= LeftControlCancelled;
        }

        if (leftShiftActionReference != null)
        {
          leftShiftActionReference.action.Disable();
          leftShiftActionReference.action.performed -= LeftShiftPerformed;
          leftShiftActionReference.action.canceled -= LeftShiftCancelled;
        }

        if (moveBackwardForwardActionReference != null)
        {
          moveBackwardForwardActionReference.action.Disable();
        }

        if (moveLeftRightActionReference != null)
        {
          moveLeftRightActionReference.action.Disable();
        }

        if (moveDownUpActionReference != null)
        {
          moveDownUpActionReference.action.Disable();
        }

        if (moveBackwardForwardXRActionReference != null)
        {
          moveBackwardForwardXRActionReference.action.Disable();
        }

        if (moveLeftRightXRActionReference != null)
        {
          moveLeftRightXRActionReference.action.Disable();
        }

        if (moveDownUpXRActionReference != null)
        {
          moveDownUpXRActionReference.action.Disable();
        }

        if (turnLeftRightXRActionReference != null)
        {
          turnLeftRightXRActionReference.action.Disable();
        }

        if (toggleControlsActionReference != null)
        {
          toggleControlsActionReference.action.Disable();
          toggleControlsActionReference.action.performed -= ToggleControlsVisibleAction;
        }

        if (controlsVisibleActionReference != null)
        {
          controlsVisibleActionReference.action.Disable();
          controlsVisibleActionReference.action.performed -= ShowControlsAction;
          controlsVisibleActionReference.action.canceled -= HideControlsAction;
        }

        if (destroyPinUnderMouseActionReference != null)
        {
          destroyPinUnderMouseActionReference.action.Disable();
          destroyPinUnderMouseActionReference.action.performed -= DestroyPinUnderMouseAction;
        }

        if (destroyAllPinsActionReference != null)
        {
          destroyAllPinsActionReference.action.Disable();
          destroyAllPinsActionReference.action.performed -= DestroyAllPinsAction;
        }

        if (focusOnPointActionReference != null)
        {
          focusOnPointActionReference.action.Disable();
          focusOnPointActionReference.action.performed -= FocusOnPointUnderMouseAction;
        }

        if (resetFocusActionReference != null)
        {
          resetFocusActionReference.action.Disable();
          resetFocusActionReference.action.performed -= ResetFocusPointAction;
        }

        if (toggleFreeLookModeActionReference != null)
        {
          toggleFreeLookModeActionReference.action.Disable();
          toggleFreeLookModeActionReference.action.performed -= ToggleFreeLookModeAction;
        }

        if (grabLeftActionReference != null)
        {
          grabLeftActionReference.action.Disable();
          grabLeftActionReference.action.performed -= GrabLeftAction;
          grabLeftActionReference.action.canceled -= ReleaseLeftAction;
        }

        if (grabRightActionReference != null)
        {
          grabRightActionReference.action.Disable();
          grabRightActionReference.action.performed -= GrabRightAction;
          grabRightActionReference.action.canceled -= ReleaseRightAction;
        }

        if (selectLeftActionReference != null)
        {
          selectLeftActionReference.action.Disable();
          selectLeftActionReference.action.performed -= SelectLeftAction;
        }

        if (selectRightActionReference != null)
        {
          selectRightActionReference.action.Disable();
          selectRightActionReference.action.performed -= SelectRightAction;
        }

        if (destroyPinUnderLeftControllerActionReference != null)
        {
          destroyPinUnderLeftControllerActionReference.action.Disable();
          destroyPinUnderLeftControllerActionReference.action.performed -= DestroyPinUnderLeftControllerAction;
        }

        if (destroyPinUnderRightControllerActionReference != null)
        {
          destroyPinUnderRightControllerActionReference.action.Disable();
          destroyPinUnderRightControllerActionReference.action.performed -= DestroyPinUnderRightControllerAction;
        }

        if (leftXRControllerTrackingActionReference != null)
        {
          leftXRControllerTrackingActionReference.action.Disable();
        }

        if (leftXRControllerPositionActionReference != null)
        {
          leftXRControllerPositionActionReference.action.Disable();
        }

        if (leftXRControllerRotationActionReference != null)
        {
          leftXRControllerRotationActionReference.action.Disable();
        }

        if (rightXRControllerTrackingActionReference != null)
        {
          rightXRControllerTrackingActionReference.action.Disable();
        }

        if (rightXRControllerPositionActionReference != null)
        {
          rightXRControllerPositionActionReference.action.Disable();
        }

        if (rightXRControllerRotationActionReference != null)
        {
          rightXRControllerRotationActionReference.action.Disable();
        }
        // Cleared so that a second OnDisable without an OnEnable in between does nothing.
        didUseInputSystem = false;
      }
    }


    /// <summary>
    /// Order matters. The focus transform is read first so every later step sees it. The mouse pass
    /// reads input, raycasts, acts, moves and then clears edge flags. applicationWasFocused is
    /// written last so the next frame can detect that focus has just returned.
    /// </summary>
    void Update()
    {
      if (focusPointTransform != null)
      {
        focusPoint = focusPointTransform.position; //we are using this point as the focus point, only when we have non-null
      }

      ProcessAutoRotate();

      if (Application.isFocused == true)
      {
        //using mouse
        if (mouseCamera != null && mouseCamera.gameObject.activeInHierarchy == true)
        {
          ProcessBaseInteraction();

          FindRaycastHitsUnderMousePointer();

          ProcessMouseInteraction();

          ProcessKeyboardInteractionLegacy();

          ProcessMovementMouse();

          ResetBaseInteraction();

        }

        applicationWasFocused = true;
      }
      else
      {
        applicationWasFocused = false;
      }

      //using xr
      if (xrCamera != null && xrCamera.gameObject.activeInHierarchy == true)
      {
        // The XR pass runs even without application focus, refreshing each hand's overlap state
        // and hover label before locomotion.
        if (leftController != null)
        {
          FindControllerColliderOverlaps(leftController, controllerOverlapStateLeft);
          if (controllerOverlapStateLeft.currentOverlap != null)
          {
            CurrentHoverNameLeft = controllerOverlapStateLeft.currentOverlap.name;
          }
          else
          {
            CurrentHoverNameLeft = "";
          }
        }

        if (rightController != null)
        {
          FindControllerColliderOverlaps(rightController, controllerOverlapStateRight);
          if (controllerOverlapStateRight.currentOverlap != null)
          {
            CurrentHoverNameRight = controllerOverlapStateRight.currentOverlap.name;
          }
          else
          {
            CurrentHoverNameRight = "";
          }
        }

        ProcessMovementXR();
      }
    }

    /// <summary>
    /// Runs after all Update work. Destroyed pins are pruned first so the line pass never reads a
    /// destroyed pin object, and lines are drawn only while controls are visible.
    /// </summary>
    void LateUpdate()
    {
      ValidatePinGameObjectToPin();
      if (lineDrawer != null && _controlsVisible == true)
      {
        SyncLineDrawer();
        lineDrawer.Draw();
      }
    }
  }
}

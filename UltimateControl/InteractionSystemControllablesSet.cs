/*
 * Mirrors an InteractionSystem's state as controllables: three read-only strings that follow the
 * hover target of the mouse and of the left and right XR controllers, and two booleans, controls
 * visibility and free look mode, each bound in both directions and paired with a toggle action.
 * Every param is fed by a listener on one of the system's change events, and the two booleans also
 * push their own changes back to the system. interactionSystem must be assigned before
 * InitControllables runs, and each run adds another set of listeners to its events.
 */
using UnityEngine.Events;
using UltimatePhysicsRig;
using UltimateCore;
using System.Collections.Generic;

namespace UltimateControl
{
    public class InteractionSystemControllablesSet : ControllablesSet
    {
        public InteractionSystem interactionSystem;

        /// <summary>
        /// Replaced with a new list on each InitControllables call.
        /// </summary>
        protected List<Controllable> controllables = null;
        protected override List<Controllable> InitControllables()
        {
            // Create the controllables
            controllables = new List<Controllable>();

            // Current Mouse Hover
            ParamString currentMouseHoverParam = new ParamString("currentMouseHover", "Current Mouse Hover", "Current Mouse Hover", "");
            currentMouseHoverParam.isStorable = false;
            currentMouseHoverParam.isRestorable = false;
            // Display-only: never interactable and not stored, restored or undoable, since they
            // just report what the pointer is over.
            currentMouseHoverParam.SetNeverInteractable();
            currentMouseHoverParam.undoEnabled = false;
            // The lambda's parameter shadows the field; it is the system passed in by the event.
            interactionSystem.OnCurrentHoverNameChanged.AddListener((interactionSystem) =>
            {
                currentMouseHoverParam.Value = interactionSystem.CurrentHoverName;
            });
            controllables.Add(currentMouseHoverParam);

            // Current Left XR Controller Hover
            ParamString currentLeftXRControllerHoverParam = new ParamString("currentLeftXRControllerHover", "Current Left XR Controller Hover", "Current Left XR Controller Hover", "");
            currentLeftXRControllerHoverParam.isStorable = false;
            currentLeftXRControllerHoverParam.isRestorable = false;
            currentLeftXRControllerHoverParam.SetNeverInteractable();
            currentLeftXRControllerHoverParam.undoEnabled = false;
            interactionSystem.OnCurrentHoverNameChangedLeft.AddListener((interactionSystem) =>
            {
                currentLeftXRControllerHoverParam.Value = interactionSystem.CurrentHoverNameLeft;
            });
            controllables.Add(currentLeftXRControllerHoverParam);

            // Current Right XR Controller Hover
            ParamString currentRightXRControllerHoverParam = new ParamString("currentRightXRControllerHover", "Current Right XR Controller Hover", "Current Right XR Controller Hover", "");
            currentRightXRControllerHoverParam.isStorable = false;
            currentRightXRControllerHoverParam.isRestorable = false;
            currentRightXRControllerHoverParam.SetNeverInteractable();
            currentRightXRControllerHoverParam.undoEnabled = false;
            interactionSystem.OnCurrentHoverNameChangedRight.AddListener((interactionSystem) =>
            {
                currentRightXRControllerHoverParam.Value = interactionSystem.CurrentHoverNameRight;
            });
            controllables.Add(currentRightXRControllerHoverParam);

            // Controls Visible
            ParamBool controlsVisibleParam = new ParamBool("controlsVisible", "Controls Visible", "Controls Visible", interactionSystem.ControlsVisible);
            controlsVisibleParam.isStorable = false;
            controlsVisibleParam.isRestorable = false;
            controlsVisibleParam.undoEnabled = false;
            // These two listeners form the two-way link: a change on the param sets
            // ControlsVisible on the system, and a change made on the system side is copied into
            // the param.
            controlsVisibleParam.OnValueChanged.AddListener((param) =>
            {
                interactionSystem.ControlsVisible = controlsVisibleParam.Value;
            });
            interactionSystem.OnControlsVisibleChanged.AddListener((interactionSystem) =>
            {
                controlsVisibleParam.Value = interactionSystem.ControlsVisible;
            });
            controllables.Add(controlsVisibleParam);
            // The toggle flips the param rather than the system, so the change reaches the system
            // through the param's listener.
            Action toggleControlsVisibleAction = new Action(this, "ToggleControlsVisible", "ToggleControlsVisible", "Toggle Controls Visible");
            toggleControlsVisibleAction.undoEnabled = false;
            toggleControlsVisibleAction.OnTriggered.AddListener((action) =>
            {
                controlsVisibleParam.Value = !controlsVisibleParam.Value;
            });
            controllables.Add(toggleControlsVisibleAction);

            // Free Look Mode
            ParamBool freeLookModeParam = new ParamBool("freeLookMode", "Free Look Mode", "Free Look Mode", interactionSystem.FreeLookMode);
            freeLookModeParam.isStorable = false;
            freeLookModeParam.isRestorable = false;
            freeLookModeParam.undoEnabled = false;
            freeLookModeParam.OnValueChanged.AddListener((param) =>
            {
                interactionSystem.FreeLookMode = freeLookModeParam.Value;
            });
            interactionSystem.OnFreeLookModeChanged.AddListener((interactionSystem) =>
            {
                freeLookModeParam.Value = interactionSystem.FreeLookMode;
            });
            controllables.Add(freeLookModeParam);
            Action toggleFreeLookModeAction = new Action(this, "ToggleFreeLookMode", "ToggleFreeLookMode", "Toggle Free Look Mode");
            toggleFreeLookModeAction.undoEnabled = false;
            toggleFreeLookModeAction.OnTriggered.AddListener((action) =>
            {
                freeLookModeParam.Value = !freeLookModeParam.Value;
            });
            controllables.Add(toggleFreeLookModeAction);

            return controllables;
        }
    }
}

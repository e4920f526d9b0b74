/*
 * Offers show/hide and scale controls for the desktop UI as controllables: one hidden flag, three
 * actions that set or flip it, and a scale factor applied to the canvas. Every route to hiding,
 * whether an action, the bound input action or a direct value change, goes through
 * desktopUIHiddenParam, whose listener alone switches the GameObjects on and off. OnEnable hooks
 * the input action and OnDisable unhooks it, and the input is ignored while a text field has
 * focus.
 */
using System.Collections.Generic;
using UltimateCore;
using UltimateUtilities;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace UltimateControl
{
    public class DesktopCoreUIControllablesSet : ControllablesSet
    {
        /// <summary>
        /// desktopUIContainer and desktopCoreUINormal are used by the hidden param's listener
        /// without a null check, so both need to be assigned; desktopCoreUIHidden is optional.
        /// </summary>
        public Canvas desktopUICanvas;
        public RectTransform desktopUIContainer;
        public RectTransform desktopCoreUINormal;
        public RectTransform desktopCoreUIHidden;

        protected ParamBool desktopUIHiddenParam;
        public ParamBool DesktopUIHiddenParam
        {
            get { return desktopUIHiddenParam; }
        }
        protected Action desktopUIHideAction;
        public Action DesktopUIHideAction
        {
            get { return desktopUIHideAction; }
        }
        protected Action desktopUIShowAction;
        public Action DesktopUIShowAction
        {
            get { return desktopUIShowAction; }
        }
        protected Action desktopUIToggleAction;
        public Action DesktopUIToggleAction
        {
            get { return desktopUIToggleAction; }
        }
        public InputActionReference toggleDesktopUIActionReference;
        /// <summary>
        /// Handler for the bound input action; skipped while an input field is active so pressing
        /// the bound key while typing does not hide the UI, and does nothing before
        /// InitControllables has created the param.
        /// </summary>
        protected void ToggleDesktopUIAction(InputAction.CallbackContext ctx)
        {
            if(UIUtilities.IsInputFieldActive())
            {
                return;
            }
            if(desktopUIHiddenParam != null)
            {
                desktopUIHiddenParam.Value = !desktopUIHiddenParam.Value;
            }
        }
        protected ParamFloat desktopUIScaleParam;
        public ParamFloat DesktopUIScaleParam
        {
            get { return desktopUIScaleParam; }
        }

        protected override List<Controllable> InitControllables()
        {
            // Clearing first lets InitControllables run again without duplicating entries in the
            // shared list.
            controllablesList.Clear();

            desktopUIHiddenParam = new ParamBool("desktopUIHidden", "DesktopUIHidden", "Desktop UI Hidden", false);
            desktopUIHiddenParam.isStorable = false;
            desktopUIHiddenParam.isRestorable = false;
            // Hiding turns off the container and the normal core UI and turns on the optional
            // hidden variant; showing does the reverse.
            desktopUIHiddenParam.OnValueChanged.AddListener((param) =>
            {
                desktopUIContainer.gameObject.SetActive(!param.Value);
                desktopCoreUINormal.gameObject.SetActive(!param.Value);
                if (desktopCoreUIHidden != null)
                {
                    desktopCoreUIHidden.gameObject.SetActive(param.Value);
                }
            });
            controllablesList.Add(desktopUIHiddenParam);

            // The three actions only change desktopUIHiddenParam.Value and rely on its listener to
            // update the UI.
            desktopUIHideAction = new Action("Hide UI", "Hide UI", "Hide UI");
            desktopUIHideAction.OnTriggered.AddListener((action) =>
            {
                desktopUIHiddenParam.Value = true;
            });
            controllablesList.Add(desktopUIHideAction);

            desktopUIShowAction = new Action("Show UI", "Show UI", "Show UI");
            desktopUIShowAction.OnTriggered.AddListener((action) =>
            {
                desktopUIHiddenParam.Value = false;
            });
            controllablesList.Add(desktopUIShowAction);

            desktopUIToggleAction = new Action("Toggle UI", "Toggle UI", "Toggle UI");
            desktopUIToggleAction.OnTriggered.AddListener((action) =>
            {
                desktopUIHiddenParam.Value = !desktopUIHiddenParam.Value;
            });
            controllablesList.Add(desktopUIToggleAction);
            
            desktopUIScaleParam = new ParamFloat("desktopUIScale", "DesktopUIScale", "Desktop UI Scale", 1);
            desktopUIScaleParam.isStorable = false;
            desktopUIScaleParam.isRestorable = false;
            desktopUIScaleParam.undoEnabled = false;
            // Typed in rather than dragged, with a 0.5 to 2 range; the listener copies the value
            // to the canvas scaleFactor as is, so 1.5 draws the UI at one and a half times its
            // size.
            desktopUIScaleParam.disableSliders = true;
            desktopUIScaleParam.Constrained = true;
            desktopUIScaleParam.Min = 0.5f;
            desktopUIScaleParam.Max = 2f;
            desktopUIScaleParam.OnValueChanged.AddListener((param) =>
            {
                desktopUICanvas.scaleFactor = param.Value;
            });
            controllablesList.Add(desktopUIScaleParam);

            return controllablesList;
        }

        protected virtual void OnEnable()
        {
            if(toggleDesktopUIActionReference != null)
            {
                toggleDesktopUIActionReference.action.Enable();
                // Enables the referenced action before subscribing; OnDisable disables it and
                // removes the same handler.
                toggleDesktopUIActionReference.action.performed += ToggleDesktopUIAction;
            }
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            if (toggleDesktopUIActionReference != null)
            {
                toggleDesktopUIActionReference.action.Disable();
                toggleDesktopUIActionReference.action.performed -= ToggleDesktopUIAction;
            }
        }

        /// <summary>
        /// Shared list that InitControllables clears, fills and returns.
        /// </summary>
        protected List<Controllable> controllablesList = new List<Controllable>();
    }
}
